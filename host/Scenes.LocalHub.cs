using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DORVILIN.LocalHub.Connection;

namespace DORVILIN.Host
{
    // The LAN connection screen (a player build's first scene) and the scene it loads once connected (empty, as the room's content scene is).
    public static partial class Scenes
    {
        static partial void RegisterLocalHubScenes()
        {
            SceneManager.RegisterScene("LocalHub", LocalHub);
            SceneManager.RegisterScene("OutdoorsScene", () => new GameObject("Outdoors"));
        }

        // The controller with its controls: the mode dropdown's choices in ConnectionMode's order, the address field's loopback, the connect button's label.
        static void LocalHub()
        {
            var controller = new GameObject("Connection", typeof(RectTransform)).AddComponent<ConnectionController>();
            var mode = (TMP_Dropdown)Service(controller.gameObject, typeof(TMP_Dropdown), "modeDropdown");
            foreach (var m in System.Enum.GetNames(typeof(ConnectionMode))) mode.options.Add(new TMP_Dropdown.OptionData(m));
            Set(controller, "modeDropdown", mode);
            var address = (TMP_InputField)Service(controller.gameObject, typeof(TMP_InputField), "serverAddress");
            address.text = "127.0.0.1";
            Set(controller, "serverAddress", address);
            var connect = (Button)Service(controller.gameObject, typeof(Button), "connectButton");
            Service(connect.gameObject, typeof(TextMeshProUGUI), "Label");
            Set(controller, "connectButton", connect);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        }
    }
}
