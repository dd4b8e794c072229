/*
 * Runs the boot scene against a local server whose update manifest each test edits through plain
 * text replacement. The tests check the startup update panel, the update panel opened by a check
 * by hand, skipping, the installer download, and the cases that go on to the main menu.
 * ToStartupPanel boots with a newer version offered and returns once the startup panel is shown
 * and no web request is pending. Settle is used after each later check for the same reason. The
 * skipped version is kept in one PlayerPrefs key, which several tests set or read.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>The update check in the boot scene against the local server's manifest.</summary>
    public class UpdateTests
    {
        private const string Startup = "Canvas/StartupUpdatePanel/";
        private const string Panel = "Canvas/UpdateCheck/UpdatePanel/";
        private const string Skipped = "SKIPPED_UPDATE_VERSION";

        /// <summary>Sets the server's manifest: 1.1.0 (newer than the installed 1.0.0), mandatory or not.</summary>
        private static void Offer(Settings s, bool mandatory = false)
        {
            // The first replacement offers 1.1.0. The second turns the manifest's false into true
            // when mandatory, or leaves it as it is.
            Manifest(s, "\"1.0.0\"", "\"1.1.0\"");
            Manifest(s, "false", mandatory ? "true" : "false");
        }

        /// <summary>Replaces a part of the server's manifest.</summary>
        private static void Manifest(Settings s, string from, string to)
        {
            string path = Path.Combine(s.ServerDataDir, "update", "version.json");
            // Replaces every occurrence of the given text in the whole file.
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        private static AppRun ToStartupPanel(Action<Settings> configure = null, Action booted = null)
        {
            // Without a configure action, the server offers a non-mandatory 1.1.0.
            var run = new AppRun(configure ?? (s => Offer(s)), withServer: true);
            // Runs before the boot scene, so PlayerPrefs set here are in place when the check
            // starts.
            booted?.Invoke();
            run.RunToScene("Boot");
            Until(() => Host.FindPath("Canvas/StartupUpdatePanel").activeSelf, "no update panel");
            Settle();
            return run;
        }

        /// <summary>Runs frames until no web request is under way, and a few more for the coroutine to go on.</summary>
        private static void Settle()
        {
            Until(() => !Host.WaitingOnIo);
            Host.Run(0.1f);
        }

        /// <summary>
        /// Uses activeInHierarchy, so an element counts as shown only if its parents are active
        /// too.
        /// </summary>
        private static bool Active(string path) => Find(path).activeInHierarchy;

        /// <summary>
        /// Compares the panel's texts with the offered manifest and the installed 1.0.0.
        /// </summary>
        private static void AssertFacts(string panel, string title)
        {
            Assert.Equal(title, Text(panel + "Title"));
            Assert.Equal("Installed Version: 1.0.0", Text(panel + "InstalledVersion"));
            Assert.Equal("Available Version: 1.1.0", Text(panel + "AvailableVersion"));
            Assert.Equal("Release Date: 2025-12-01", Text(panel + "ReleaseDate"));
            Assert.Equal("Feature Update", Text(panel + "UpdateType"));
            Assert.StartsWith("Version 1.1.0\n- Song requests", Text(panel + "Changelog"));
        }

        [Fact]
        public void Launch_NewerVersion_ShowsTheStartupPanel()
        {
            using AppRun run = ToStartupPanel();
            AssertFacts(Startup, "Update Available");
            // An optional update can be skipped, and the app waits in Boot instead of going on.
            Assert.True(Active(Startup + "SkipButton"));
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);

            // A check by hand that finds the installed version current opens no update panel.
            Manifest(run.Settings, "\"1.1.0\"", "\"1.0.0\"");
            run.Do("click Canvas/UpdateCheck/CheckButton");
            Settle();
            Assert.False(Active(Panel));
        }

        [Fact]
        public void Launch_CyclesCheckingWhileTheManifestLoads_ThenGoesOnWhenTheRequestFails()
        {
            // A server that takes the connection and never answers, until it goes away.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using var run = new AppRun(s => s.ServerUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
            run.RunToScene("Boot");
            var shown = new HashSet<string>();
            // 60 steps of 1/30 s make two seconds, and both checking labels are collected at each
            // step.
            for (int i = 0; i < 60; i++)
            {
                Host.Step(1f / 30f);
                shown.Add(Text("Canvas/CheckingText"));
                shown.Add(Text("Canvas/UpdateCheck/Checking"));
            }
            // The set must hold exactly the four dot counts, which shows the labels cycle while
            // the request hangs.
            Assert.Equal(new[] { "Checking", "Checking.", "Checking..", "Checking..." }, shown.OrderBy(x => x.Length));
            // Stopping the listener makes the pending request fail, and boot goes on to the main
            // menu.
            silent.Stop();
            run.RunToScene("MainMenu");
            Assert.True(Logged("HTTP Status: 0"));
        }

        [Theory]
        [InlineData("equal", "latestVersion = 1.0.0")]
        [InlineData("failed", "Cannot connect to destination host")]
        [InlineData("bad manifest", "JSON Parse Error")]
        [InlineData("installed 1", "latestVersion = 1.0.0")]
        [InlineData("1.0.0-beta", "latestVersion = 1.0.0-beta")]
        public void Launch_WithoutANewerVersion_OpensTheMainMenu(string branch, string logged)
        {
            // "equal" keeps the manifest at the installed 1.0.0, and "failed" points at port 1
            // with no server. "bad manifest" serves HTML, and "installed 1" sets the installed
            // version to "1". Any other branch becomes the manifest version. Every case must end
            // in the main menu with its message logged.
            using var run = new AppRun(s =>
            {
                if (branch == "failed")
                {
                    s.ServerUrl = "http://127.0.0.1:1";
                }
                else if (branch == "bad manifest")
                {
                    File.WriteAllText(Path.Combine(s.ServerDataDir, "update", "version.json"), "<html>Maintenance</html>");
                }
                else if (branch == "installed 1")
                {
                    s.AppVersion = "1";
                }
                else if (branch != "equal")
                {
                    Manifest(s, "\"1.0.0\"", "\"" + branch + "\"");
                }
            }, withServer: branch != "failed");
            run.RunToScene("MainMenu");
            Assert.True(Logged(logged));
        }

        [Fact]
        public void CheckByHand_ShowsTheFactsInTheUpdatePanel_AlsoForASkippedVersion()
        {
            using AppRun run = ToStartupPanel();
            // The check by hand opens the separate update panel while the startup panel is up.
            run.Do("click Canvas/UpdateCheck/CheckButton");
            Settle();
            run.Do("click " + Panel + "SkipButton");
            // Skipping saves the offered version and closes both panels.
            Assert.Equal("1.1.0", PlayerPrefs.GetString(Skipped));
            Assert.False(Active(Panel) || Active("Canvas/StartupUpdatePanel"));

            // A later check by hand still shows the skipped version, with its skip button.
            run.Do("click Canvas/UpdateCheck/CheckButton");
            Settle();
            Assert.True(Active(Panel) && Active(Panel + "SkipButton"));
            AssertFacts(Panel, "Update Available");
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Update_DownloadsThePlatformsInstallerBesideTheDataFolderWithProgress_ThenStartsIt()
        {
            // 8 MiB of random bytes come from a fixed seed, so the downloaded copy can be compared
            // byte for byte.
            byte[] installer = new byte[8 * 1024 * 1024];
            new System.Random(3).NextBytes(installer);
            using AppRun run = ToStartupPanel(s =>
            {
                Offer(s);
                // Points the Linux entry at a tar.gz file placed on the server, which the download
                // that follows fetches.
                Manifest(s, "\"linuxUrl\": \"files/AppSetup-1.1.0.exe\"", "\"linuxUrl\": \"files/app-1.1.0.tar.gz\"");
                File.WriteAllBytes(Path.Combine(s.ServerDataDir, "update", "files", "app-1.1.0.tar.gz"), installer);
            });
            string target = Path.Combine(run.Settings.AppDir, "app-1.1.0.tar.gz");
            var progress = new List<string>();
            run.Do("click " + Startup + "UpdateButton");
            // Records the progress text every frame until the installer start is logged with the
            // target path in the app folder.
            Until(() =>
            {
                progress.Add(Text(Startup + "Progress"));
                return Logged("Starting update installer: " + target);
            });
            Assert.Equal(installer, File.ReadAllBytes(target));
            // At least one sample must read like "42%\n3.4 MB / 8.0 MB".
            Assert.Contains(progress, p => Regex.IsMatch(p, @"^\d{1,3}%\n\d+\.\d MB / 8\.0 MB$"));
            // The update panel's progress text matches the last one shown on the startup panel.
            Assert.Equal(progress.Last(), Text(Panel + "Progress"));
            Assert.True(Active(Startup + "ProgressBar") && Active(Startup + "Progress"));
        }

        [Fact]
        public void Skip_SavesTheVersionAndOpensTheMainMenu_TheNextLaunchGoesStraightOn()
        {
            using AppRun run = ToStartupPanel();
            run.Do("click " + Startup + "SkipButton");
            run.RunToScene("MainMenu");
            Assert.Equal("1.1.0", PlayerPrefs.GetString(Skipped));

            // On the next launch the version is already skipped, so the panel must not appear even
            // for one frame before the main menu.
            run.Restart();
            run.RunToScene("Boot");
            bool panelShown = false;
            Until(() =>
            {
                // FindPath may return null, which counts as not shown.
                panelShown |= Host.FindPath("Canvas/StartupUpdatePanel")?.activeSelf == true;
                return SceneManager.GetActiveScene().name == "MainMenu";
            });
            Assert.False(panelShown);
        }

        [Fact]
        public void Mandatory_ShowsUpdateRequired_AndCannotBeSkipped()
        {
            // An earlier skip of the same version does not hide a mandatory update.
            using AppRun run = ToStartupPanel(s => Offer(s, mandatory: true), () => PlayerPrefs.SetString(Skipped, "1.1.0"));
            // Even with 1.1.0 marked skipped before boot, the mandatory update shows as required
            // and without a skip button.
            AssertFacts(Startup, "Update Required");
            Assert.False(Active(Startup + "SkipButton"));
            // With the key cleared, calling SkipUpdate directly neither saves the version nor
            // leaves Boot.
            PlayerPrefs.DeleteKey(Skipped);
            run.Do("call Canvas/UpdateChecker SkipUpdate");
            Host.Run(0.5f);
            Assert.Equal("", PlayerPrefs.GetString(Skipped, ""));
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);

            // The check by hand also shows the update as required and without a skip button.
            run.Do("click Canvas/UpdateCheck/CheckButton");
            Settle();
            AssertFacts(Panel, "Update Required");
            Assert.False(Active(Panel + "SkipButton"));
        }
    }
}
