// Stand-in for Unity's Input and KeyCode (UnityEngine): keys, buttons and axes that UnityHost sets for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        JoystickButton0 = 330, JoystickButton14 = 344,
    }

    public static class Input
    {
        static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static HashSet<string> pendingButtons = new HashSet<string>(), buttons = new HashSet<string>();
        static Dictionary<string, float> pendingAxes = new Dictionary<string, float>(), axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// Same as GetKey here, as keys are held one frame; Unity's GetKeyDown is true only on a
        /// hold's first frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetButton(string name) => buttons.Contains(name);
        public static bool GetButtonDown(string name) => buttons.Contains(name);
        /// <summary>
        /// An unset axis reads 0 here; Unity throws ArgumentException for an axis not defined in
        /// its input settings.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static void ResetInputAxes() { keys.Clear(); buttons.Clear(); axes.Clear(); }

        internal static void Press(KeyCode key) => pendingKeys.Add(key);
        internal static void PressButton(string name) => pendingButtons.Add(name);
        internal static void SetAxis(string name, float value) => pendingAxes[name] = value;

        // A key pressed by the host is down (and held) for one frame, and up the frame after.
        internal static void BeginFrame()
        {
            keysUp = keys; keys = pendingKeys; pendingKeys = new HashSet<KeyCode>();
            buttons = pendingButtons; pendingButtons = new HashSet<string>();
            axes = pendingAxes; pendingAxes = new Dictionary<string, float>();
        }
        internal static void EndFrame() => axes.Clear();
        internal static void Clear()
        {
            pendingKeys.Clear(); keys.Clear(); keysUp.Clear();
            pendingButtons.Clear(); buttons.Clear();
            pendingAxes.Clear(); axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
