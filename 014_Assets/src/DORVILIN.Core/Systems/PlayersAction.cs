/*
 * Builds the player's input actions in code rather than from an asset: WASD as a 2D vector
 * composite for movement, space, T, left shift, both mouse buttons, mouse delta and scroll. The
 * actions are grouped in the Player struct for reading and also collected in one array, so Enable
 * and Disable switch all of them together. Input System actions start disabled, so nothing reports
 * input until Enable is called.
 */
using UnityEngine.InputSystem;

// The project's input actions (Input System generated class; its .inputactions asset is not in the repository).
public class PlayersAction
{
    /// <summary>
    /// Holds the same eight actions as Player. Any new action must be added here too, or Enable and
    /// Disable will not reach it.
    /// </summary>
    readonly InputAction[] m_All;

    public PlayersAction()
    {
        var move = new InputAction("Movement");
        move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        // The argument order must match the PlayerActions constructor. Every argument is an
        // InputAction, so a swapped pair would still compile.
        Player = new PlayerActions(new InputAction("Jump", "<Keyboard>/space"), new InputAction("Teleport", "<Keyboard>/t"), new InputAction("ClickLeft", "<Mouse>/leftButton"),
            new InputAction("ClickRight", "<Mouse>/rightButton"), new InputAction("Shift", "<Keyboard>/leftShift"), move, new InputAction("MouseLook", "<Mouse>/delta"), new InputAction("MouseScroll", "<Mouse>/scroll"));
        m_All = new[] { Player.Jump, Player.Teleport, Player.ClickLeft, Player.ClickRight, Player.Shift, Player.Movement, Player.MouseLook, Player.MouseScroll };
    }

    public PlayerActions Player { get; }

    public void Enable() { foreach (var a in m_All) a.Enable(); }
    public void Disable() { foreach (var a in m_All) a.Disable(); }

    public readonly struct PlayerActions
    {
        public readonly InputAction Jump, Teleport, ClickLeft, ClickRight, Shift, Movement, MouseLook, MouseScroll;

        public PlayerActions(InputAction jump, InputAction teleport, InputAction clickLeft, InputAction clickRight, InputAction shift, InputAction movement, InputAction mouseLook, InputAction mouseScroll)
        {
            (Jump, Teleport, ClickLeft, ClickRight, Shift, Movement, MouseLook, MouseScroll) = (jump, teleport, clickLeft, clickRight, shift, movement, mouseLook, mouseScroll);
        }
    }
}
