using System;
using System.IO;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The start: sets the app's paths and server URLs from the settings, starts the local server,
    /// registers the app's scenes, loads the first one, runs the frame loop and reads typed commands.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Settings settings = Settings.FromArgs(args);
            IDisposable server = null;
            if (settings.StartServer)
            {
                server = ServerHost.Start(settings);
                Console.WriteLine("Server: " + settings.ServerUrl);
            }
            Boot(settings);
            Host.RunConsole(Console.In, Console.Out, 1f / 30f);
            server?.Dispose();
            return 0;
        }

        /// <summary>Applies the settings to the engine, registers the scenes and loads the first.</summary>
        public static void Boot(Settings settings)
        {
            Host.Reset();
            Directory.CreateDirectory(settings.PersistentDataPath);
            Directory.CreateDirectory(settings.DataPath);
            Application.persistentDataPath = settings.PersistentDataPath;
            Application.dataPath = settings.DataPath;
            Application.streamingAssetsPath = settings.StreamingAssets;
            Application.version = settings.AppVersion;
            Screen.width = settings.ScreenWidth;
            Screen.height = settings.ScreenHeight;
            SFB.StandaloneFileBrowser.AnswerFile = settings.FileDialogAnswers;
            Scenes.Register(settings);
            Host.LoadFirstScene();
        }
    }
}
