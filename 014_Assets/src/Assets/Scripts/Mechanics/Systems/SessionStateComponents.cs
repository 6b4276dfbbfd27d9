using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Components
{
    // Handshake of entering a room: the client's scenes are set up (ContentLoadService), the room's scene sections are loaded (SceneLoadedSystem),
    // and who the local user is (name, customization colour) for the entry request.
    public struct ClientSceneInitDone : IComponentData { public bool isDone; }
    public struct SceneLoaded : IComponentData { public bool isLoaded; }
    public struct UserInfo : IComponentData
    {
        public FixedString32Bytes userName;
        public FixedString32Bytes userCustomizationColor;
    }
}
