// Stand-in for UnityEngine's ColorUtility (engine not available here): only the members the app
// calls.
namespace UnityEngine
{
    public static class ColorUtility
    {
        // Six upper-case hex digits, no '#'.
        public static string ToHtmlStringRGB(Color color)
        {
            int r = Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255);
            int g = Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255);
            int b = Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255);
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }
    }
}
