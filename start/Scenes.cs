using UnityEngine;

namespace Start
{
    /// <summary>
    /// The app's scenes, built in code in place of scene files. Build index 0 is the splash, 1 the
    /// boot scene, 2 "MainMenu" and 3 the app's main scene, where each part of the app is joined.
    /// </summary>
    public static partial class Scenes
    {
        public const string Main = "STO Radio-Consolesonly";

        private static Settings settings;

        public static void Register(Settings s)
        {
            settings = s;
            Host.RegisterScene("Splash", BuildSplash);
            Host.RegisterScene("Boot", BuildBoot);
            Host.RegisterScene("MainMenu", BuildMainMenu);
            Host.RegisterScene(Main, BuildMain);
        }

        private static void BuildSplash()
        {
            GameObject splash = Ui.Obj("Splash");
            splash.AddComponent<NextSceneLoader>();
            splash.AddComponent<DestroyLogger>();
        }

        private static void BuildBoot()
        {
            GameObject canvas = Ui.Canvas("Canvas");
            BuildUpdate(canvas);
            Wire.Fill(canvas);
        }

        private static void BuildMainMenu()
        {
            Ui.Obj("Logo").AddComponent<Logo>();
        }

        private static void BuildMain()
        {
            GameObject canvas = Ui.Canvas("Canvas");
            GameObject world = Ui.Obj("World");
            BuildEffects(canvas, world);
            BuildPanels(canvas, world);
            BuildFeedback(canvas, world);
            BuildLayouts(canvas, world);
            BuildProfiles(canvas, world);
            BuildImages(canvas, world);
            BuildProgramme(canvas, world);
            BuildRanks(canvas, world);
            BuildRequests(canvas, world);
            BuildGallery(canvas, world);
            BuildAudio(canvas, world);
            Wire.Fill(canvas, world);
        }
    }
}
