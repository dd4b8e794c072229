// Stand-in for UnityEngine.Input and KeyCode (the engine is not available here): keys, mouse buttons,
// axes and the mouse position are set by the host. A key the host presses is down for exactly the
// next frame; the frame number tells it, so nothing has to be cleared between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The key codes the app uses, with the engine's values.</summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        R = 114,
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> keyDownFrames = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<int, int> buttonDownFrames = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> buttonUpFrames = new Dictionary<int, int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>The mouse position in screen pixels; set by the host.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => keyDownFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;

        public static bool GetKey(KeyCode key) => GetKeyDown(key);

        public static bool GetKeyUp(KeyCode key) => keyDownFrames.TryGetValue(key, out int frame) && frame + 1 == Time.frameCount;

        public static bool GetMouseButtonDown(int button) => buttonDownFrames.TryGetValue(button, out int frame) && frame == Time.frameCount;

        public static bool GetMouseButtonUp(int button) => buttonUpFrames.TryGetValue(button, out int frame) && frame == Time.frameCount;

        /// <summary>The value the host set for the axis ("Horizontal", "Vertical", "Mouse Y", ...), else 0.</summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>Host: the key is down (GetKeyDown, GetKey) in the next frame and up (GetKeyUp) in the one after.</summary>
        public static void PressKey(KeyCode key) => keyDownFrames[key] = Time.frameCount + 1;

        /// <summary>Host: the mouse button goes down (or up) in the next frame.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (down)
            {
                buttonDownFrames[button] = Time.frameCount + 1;
            }
            else
            {
                buttonUpFrames[button] = Time.frameCount + 1;
            }
        }

        /// <summary>Host: the axis keeps this value until it is set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void ResetState()
        {
            keyDownFrames.Clear();
            buttonDownFrames.Clear();
            buttonUpFrames.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
