using System;
using System.IO;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the program from the start, in frame time, with its own data folders.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public readonly Settings Settings;

        private readonly IDisposable server;

        /// <summary>Boots the program; with server, the local server first starts on a free loopback port.</summary>
        public AppRun(Action<Settings> configure = null, bool withServer = false)
        {
            string dir = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
            Settings = new Settings { AppDir = dir, ServerDataDir = Path.Combine(dir, "server"), StartServer = false };
            if (withServer)
            {
                Settings.ServerUrl = "http://127.0.0.1:0";
                server = ServerHost.Start(Settings);
            }
            configure?.Invoke(Settings);
            Host.EchoLog = false;
            Program.Boot(Settings);
        }

        /// <summary>Boots again on the same folders: the next launch of the program.</summary>
        public void Restart() => Program.Boot(Settings);

        /// <summary>Runs frames until the named scene is active.</summary>
        public void RunToScene(string name, float maxSeconds = 20f)
            => Assert.True(Host.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name, maxSeconds), "scene " + name + " not reached");

        public string Do(string command) => Host.Execute(command);

        public static GameObject Find(string path)
        {
            GameObject go = Host.FindPath(path);
            Assert.True(go != null, "no object at " + path);
            return go;
        }

        public static T Get<T>(string path) => Find(path).GetComponent<T>();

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
