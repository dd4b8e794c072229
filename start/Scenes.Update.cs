using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The boot scene's update check: the startup update panel with the "Checking" text beside it,
        /// and a check-for-updates area (a check button, its "Checking" text and one additional update
        /// panel). The manifest comes from the local server.
        /// </summary>
        private static void BuildUpdate(GameObject canvas)
        {
            Button Labelled(string name, Transform parent, string label)
            {
                Button b = Ui.Button(name, parent);
                Ui.Tmp("Label", b.transform, label);
                return b;
            }

            AppUpdateChecker checker = Ui.Add<AppUpdateChecker>("UpdateChecker", canvas.transform);
            Ui.Set(checker, "manifestUrl", settings.ServerUrl + "/update/version.json");

            Transform startup = Ui.Obj("StartupUpdatePanel", canvas.transform, false).transform;
            Transform area = Ui.Obj("UpdateCheck", canvas.transform).transform;
            Transform panel = Ui.Obj("UpdatePanel", area, false).transform;
            Ui.Set(checker, "startupUpdatePanel", startup.gameObject);
            Ui.Set(checker, "additionalUpdatePanels", new[] { panel.gameObject });

            // Each panel holds one text of each kind: startup<Part>Text and the one element of <part>Texts.
            foreach (string part in new[] { "Title", "InstalledVersion", "AvailableVersion", "ReleaseDate", "UpdateType", "Changelog", "Progress" })
            {
                Ui.Set(checker, "startup" + part + "Text", Ui.Tmp(part, startup));
                Ui.Set(checker, char.ToLowerInvariant(part[0]) + part.Substring(1) + "Texts", new TMP_Text[] { Ui.Tmp(part, panel) });
            }
            Ui.Set(checker, "startupProgressBar", Ui.Add<Slider>("ProgressBar", startup));
            Ui.Set(checker, "progressBars", new[] { Ui.Add<Slider>("ProgressBar", panel) });
            Ui.Set(checker, "startupUpdateButton", Labelled("UpdateButton", startup, "Update"));
            Ui.Set(checker, "updateButtons", new[] { Labelled("UpdateButton", panel, "Update") });
            Ui.Set(checker, "startupSkipButton", Labelled("SkipButton", startup, "Skip this version"));
            Ui.Set(checker, "skipButtons", new[] { Labelled("SkipButton", panel, "Skip this version") });

            Ui.Set(checker, "startupCheckingText", Ui.Tmp("CheckingText", canvas.transform));
            Ui.Set(checker, "checkUpdateButtons", new[] { Labelled("CheckButton", area, "Check for Updates") });
            Ui.Set(checker, "checkingTexts", new TMP_Text[] { Ui.Tmp("Checking", area) });
        }
    }
}
