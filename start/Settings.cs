/*
 * Reads the start's settings into one object, each taken from a NAME=value program argument, else
 * the environment variable NAME, else the field's default. FromArgs builds on the defaults in
 * order, so the server data folder is placed under the already resolved app folder. RepoRoot finds
 * the folder above the program that holds App.csproj.
 */
using System;
using System.IO;

namespace Start
{
    /// <summary>
    /// The start's settings: an argument NAME=value or else the environment variable NAME.
    /// </summary>
    public sealed class Settings
    {
        public string ServerUrl = "http://127.0.0.1:5080";
        public bool StartServer = true;
        public string AppDir = Path.GetFullPath("run");
        /// <summary>
        /// RepoRoot runs for each new Settings, so every instance starts from the same search up
        /// from the program's folder.
        /// </summary>
        public string StreamingAssets = Path.Combine(RepoRoot(), "StreamingAssets");
        public string ServerDataDir;
        public string FileDialogAnswers;
        public int ScreenWidth = 1920;
        public int ScreenHeight = 1080;
        public string AppVersion = "1.0.0";

        public string PersistentDataPath => Path.Combine(AppDir, "persistent");

        public string DataPath => Path.Combine(AppDir, "Data");

        public static Settings FromArgs(string[] args)
        {
            // The first argument starting with "NAME=" wins. An argument "NAME=" gives the empty
            // string rather than null, so the default is not used.
            string Get(string name)
            {
                foreach (string a in args)
                {
                    if (a.StartsWith(name + "=", StringComparison.Ordinal))
                    {
                        return a.Substring(name.Length + 1);
                    }
                }
                return Environment.GetEnvironmentVariable(name);
            }

            var s = new Settings();
            s.ServerUrl = (Get("APP_SERVER_URL") ?? s.ServerUrl).TrimEnd('/');
            // Only the exact value "0" turns the server off; unset or any other value leaves it
            // on.
            s.StartServer = Get("APP_START_SERVER") != "0";
            s.AppDir = Path.GetFullPath(Get("APP_DIR") ?? s.AppDir);
            s.StreamingAssets = Get("APP_STREAMING_ASSETS") ?? s.StreamingAssets;
            // This comes after AppDir is set, so the default follows a changed APP_DIR.
            s.ServerDataDir = Get("APP_SERVER_DATA") ?? Path.Combine(s.AppDir, "server");
            s.FileDialogAnswers = Get("APP_FILE_DIALOG_ANSWERS");
            // A value that is not a whole number makes int.Parse throw a FormatException.
            s.ScreenWidth = int.Parse(Get("APP_SCREEN_WIDTH") ?? s.ScreenWidth.ToString());
            s.ScreenHeight = int.Parse(Get("APP_SCREEN_HEIGHT") ?? s.ScreenHeight.ToString());
            s.AppVersion = Get("APP_VERSION") ?? s.AppVersion;
            return s;
        }

        /// <summary>The repository root: the first folder upwards that holds App.csproj.</summary>
        public static string RepoRoot()
        {
            // Path.GetDirectoryName gives null above the file system root, which ends the walk.
            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, "App.csproj")))
                {
                    return dir;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
