// Stand-in for Unity's legacy Input manager and KeyCode, reading the keyboard and mouse that StandIn sets: no Unity engine can run here.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftBracket = 91, Backslash = 92, RightBracket = 93,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => StandIn.keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => StandIn.keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => StandIn.keysUp.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => StandIn.MousePosition;
        /// <summary>
        /// An unknown axis gives 0 here; Unity throws an ArgumentException for an axis that is not
        /// set up.
        /// </summary>
        public static float GetAxisRaw(string axisName) => StandIn.axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetButton(string buttonName) => StandIn.buttonsHeld.Contains(buttonName);
    }
}
