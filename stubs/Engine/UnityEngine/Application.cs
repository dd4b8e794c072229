// Stand-in for UnityEngine.Application and SystemInfo (the engine is not available here): the paths
// and version are set by the host program from its settings; OpenURL records the URL, Quit ends the loop.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer }

    public enum SystemLanguage { English, German, Unknown }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "app-data");

        public static string streamingAssetsPath { get; set; } = "StreamingAssets";

        public static string dataPath { get; set; } = "Data";

        public static string version { get; set; } = "1.0.0";

        /// <summary>
        /// A fixed text in this stub, where Unity gives the version of the running engine.
        /// </summary>
        public static string unityVersion => "stand-in";

        public static bool isPlaying => true;

        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Always English in this stub; Unity reports the language the operating system is set to.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void OpenURL(string url)
        {
            Host.OpenedUrls.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit() => Host.Quit();
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();

        public static string deviceModel => "PC";

        public static string deviceName => Environment.MachineName;

        public static string processorType => Environment.ProcessorCount + " cores";

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static string graphicsDeviceName => "none";
    }
}
