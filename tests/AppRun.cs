global using System;
global using System.IO;
global using System.Linq;
global using Start;
global using TMPro;
global using UnityEngine;
global using UnityEngine.UI;
global using Xunit;
global using static Tests.AppRun;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the program from the start, in frame time, with its own data folders; file dialogs
    /// are answered from answers.txt in them.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public readonly Settings Settings;

        private readonly IDisposable server;

        /// <summary>Boots the program; with server, the local server first starts on a free loopback port (else no server answers).</summary>
        public AppRun(Action<Settings> configure = null, bool withServer = false)
        {
            string dir = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
            Settings = new Settings { AppDir = dir, ServerDataDir = Path.Combine(dir, "server"), StartServer = false, FileDialogAnswers = Path.Combine(dir, "answers.txt") };
            if (withServer)
            {
                Settings.ServerUrl = "http://127.0.0.1:0";
                server = ServerHost.Start(Settings);
            }
            else
            {
                Settings.ServerUrl = "http://127.0.0.1:1";
            }
            configure?.Invoke(Settings);
            Host.EchoLog = false;
            Program.Boot(Settings);
        }

        /// <summary>
        /// Boots to the main scene with the given PlayerPrefs (JSON, "{server}" is the server's URL) already
        /// saved, then runs the given seconds (none at 0).
        /// </summary>
        public static AppRun Main(string prefs = null, Action<Settings> configure = null, bool withServer = false, float seconds = 0.5f)
        {
            var run = new AppRun(s =>
            {
                if (prefs != null)
                {
                    Directory.CreateDirectory(s.PersistentDataPath);
                    File.WriteAllText(Path.Combine(s.PersistentDataPath, "PlayerPrefs.json"), prefs.Replace("{server}", s.ServerUrl));
                }
                configure?.Invoke(s);
            }, withServer);
            run.ToMain(seconds);
            return run;
        }

        /// <summary>Boots again on the same folders: the next launch of the program.</summary>
        public void Restart() => Program.Boot(Settings);

        /// <summary>The next launch, run to the main scene and then the given seconds (none at 0).</summary>
        public void RestartToMain(float seconds = 0.5f)
        {
            Restart();
            ToMain(seconds);
        }

        private void ToMain(float seconds)
        {
            RunToScene(Scenes.Main);
            if (seconds > 0f)
            {
                Host.Run(seconds);
            }
        }

        /// <summary>Runs frames until the named scene is active.</summary>
        public void RunToScene(string name, float maxSeconds = 20f)
            => Assert.True(Host.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name, maxSeconds), "scene " + name + " not reached");

        public string Do(string command) => Host.Execute(command);

        /// <summary>Runs the typed commands, each of which must answer nothing.</summary>
        public void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Assert.Equal("", Do(command));
            }
        }

        /// <summary>Runs the typed command, which must answer nothing, then frames for the given seconds.</summary>
        public void Run(string command, float seconds)
        {
            Run(command);
            Host.Run(seconds);
        }

        public static void Until(Func<bool> condition, string what = null, float seconds = 10f) => Assert.True(Host.RunUntil(condition, seconds), what);

        public static GameObject Find(string path)
        {
            GameObject go = Host.FindPath(path);
            Assert.True(go != null, "no object at " + path);
            return go;
        }

        public static T Get<T>(string path) => Find(path).GetComponent<T>();

        public static string Text(string path) => Get<TMP_Text>(path).text;

        public static bool Logged(string text) => Host.Log.Any(l => l.Contains(text));

        public void Dispose()
        {
            server?.Dispose();
            try
            {
                Directory.Delete(Settings.AppDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
