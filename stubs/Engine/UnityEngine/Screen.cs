// Stand-in for UnityEngine.Screen and Cursor (the engine is not available here): the host sets the
// screen size; the cursor that the app sets is kept so that it can be read back.
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }

    public static class Screen
    {
        /// <summary>Width of the screen in pixels; set by the host (1920 by default).</summary>
        public static int width { get; set; } = 1920;

        /// <summary>Height of the screen in pixels; set by the host (1080 by default).</summary>
        public static int height { get; set; } = 1080;

        internal static void ResetState()
        {
            width = 1920;
            height = 1080;
        }
    }

    public static class Cursor
    {
        /// <summary>Host: the texture last given to SetCursor (null is the system cursor).</summary>
        public static Texture2D Texture { get; private set; }

        /// <summary>Host: the hotspot last given to SetCursor.</summary>
        public static Vector2 Hotspot { get; private set; }

        /// <summary>Host: the mode last given to SetCursor.</summary>
        public static CursorMode Mode { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            Hotspot = hotspot;
            Mode = cursorMode;
        }

        internal static void ResetState() => SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
