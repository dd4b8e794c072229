/*
 * Checks the scene flow from startup to the main scene and the small per-frame effects of the main
 * scene, each against a fresh AppRun disposed by using. Most tests boot straight into the main
 * scene through the local Main wrapper, change one input such as a field, the screen size or a
 * scale factor, advance host time with Host.Step or Host.Run, then read back transforms, materials
 * or UI values. Angles are compared through DeltaAngle, so a wrap at 360 degrees cannot break the
 * range checks.
 */
using EasyAspectRatio;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>The start's scene flow and the small effects of the main scene.</summary>
    public class FoundationTests
    {
        /// <summary>
        /// Signed shortest turn from a to b, in [-180, 180). Adding 540 keeps the value positive
        /// even though C# % keeps the dividend's sign. Example: a = 350, b = 10 gives -340 % 360 =
        /// -340, plus 540 = 200, % 360 = 200, minus 180 = 20.
        /// </summary>
        private static float DeltaAngle(float a, float b) => ((b - a) % 360f + 540f) % 360f - 180f;

        /// <summary>
        /// Hides the static AppRun.Main and passes fixed values for its other parameters, so each
        /// test only chooses the settings hook.
        /// </summary>
        private static AppRun Main(Action<Settings> configure = null) => AppRun.Main(null, configure, false, 1f / 30f);

        [Fact]
        public void ScenesFollowEachOtherFromTheSplashToTheMainScene()
        {
            using var run = new AppRun();
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
            // At 2.9 seconds the splash is still active; RunToScene then advances until MainMenu
            // loads, and by that point the splash's destruction line must be logged.
            Host.Run(2.9f);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
            run.RunToScene("MainMenu");
            Assert.True(Logged("ZERSTÖRT: Splash"));
            // Two more frames after MainMenu loads, the main scene is already active.
            Host.Step(1f / 30f);
            Host.Step(1f / 30f);
            Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
            Assert.Contains("Stargate", run.Do("show Canvas"));
        }

        [Fact]
        public void NextSceneLoaderAtTheLastSceneLogsThatThereIsNone()
        {
            using var run = Main();
            // The loader is added while the run is already on the last scene. About three seconds
            // later it has logged that there is no next scene, and the active scene is unchanged.
            Find("World").AddComponent<NextSceneLoader>();
            Host.Run(3.1f);
            Assert.True(Logged("No next scene found."));
            Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void RotatorsTurnBySpeedTimesDeltaTime()
        {
            using var run = Main();
            Transform spinner = Find("Canvas/Spinner").transform;
            Transform rotator = Find("World/Rotator").transform;
            Quaternion before = spinner.localRotation;
            Host.Run(1f);
            // Measuring relative to the start rotation isolates the turn over one second; the 9.5
            // to 10.5 degree range means the spinner turns about 10 degrees per second.
            float z = (spinner.localRotation * Quaternion.Inverse(before)).eulerAngles.z;
            Assert.InRange(z, 9.5f, 10.5f);
            // With the X and Z turns off, the Euler y difference over the next second measures the
            // Y turn alone, about 45 degrees.
            rotator.GetComponent<ObjectRotator>().rotateX = false;
            rotator.GetComponent<ObjectRotator>().rotateZ = false;
            float y = rotator.eulerAngles.y;
            Host.Run(1f);
            Assert.InRange(DeltaAngle(y, rotator.eulerAngles.y), 44f, 46f);
        }

        [Fact]
        public void AnimatedDashMovesItsTextureOffset()
        {
            using var run = Main();
            Material m = Get<LineRenderer>("World/Dash").material;
            float x = m.mainTextureOffset.x;
            Host.Run(2f);
            // About one unit of offset over two seconds, so the dash scrolls about 0.5 per second.
            Assert.InRange(m.mainTextureOffset.x - x, 0.95f, 1.05f);
        }

        [Fact]
        public void ProgressDisplaysFillAndShowPercent()
        {
            using var run = Main();
            Host.Run(1f);
            // After one second the fills sit between 0.45 and 0.6, and both labels show the
            // matching whole percent; the pattern accepts 45% through 60%.
            Assert.InRange(Get<Image>("Canvas/Progress").fillAmount, 0.45f, 0.6f);
            Assert.InRange(Get<Slider>("Canvas/Slider").value, 0.45f, 0.6f);
            Assert.Matches("^(4[5-9]|5[0-9]|60)%$", Get<Text>("Canvas/SliderLabel").text);
            Assert.Matches("^(4[5-9]|5[0-9]|60)%$", Get<Text>("Canvas/Circle/Percent").text);
            Host.Run(1.5f);
            // At 2.5 seconds in total, a rate of about 0.5 per second gives about 1.25, so the
            // circle has wrapped and is back below half.
            Assert.True(Get<Image>("Canvas/Circle").fillAmount < 0.5f, "the fill loops back to 0");
            run.Do("call Canvas/SliderLabel UpdateProgress 0.456");
            // 0.456 is 45.6 percent and shows as 46%, so the label rounds instead of truncating to
            // 45%.
            Assert.Equal("46%", Get<Text>("Canvas/SliderLabel").text);
        }

        [Fact]
        public void StargateLightsChevronsOneAfterAnotherAndResets()
        {
            using var run = Main();
            // The Dial click lights chevron 1 at once and chevron 2 after about half a second; by
            // 3.75 seconds in total all seven are lit.
            run.Do("click Canvas/Stargate/Dial");
            Assert.True(Find("Canvas/Stargate/Chevron1").activeSelf);
            Assert.False(Find("Canvas/Stargate/Chevron2").activeSelf);
            Host.Run(0.55f);
            Assert.True(Find("Canvas/Stargate/Chevron2").activeSelf);
            Assert.False(Find("Canvas/Stargate/Chevron3").activeSelf);
            Host.Run(3.2f);
            Assert.True(Find("Canvas/Stargate/Chevron7").activeSelf);
            run.Do("click Canvas/Stargate/Reset");
            // Reset turns all seven chevrons off straight away, with no time stepped.
            Assert.DoesNotContain(Enumerable.Range(1, 7), i => Find("Canvas/Stargate/Chevron" + i).activeSelf);
        }

        [Fact]
        public void TitleEffectFollowsTransitionValue()
        {
            using var run = Main();
            Get<TitleFXControls>("Canvas/Title").TransitionValue = 0.7f;
            // One frame after TransitionValue is set, the title material's animation factor holds
            // exactly the same value.
            Host.Step(1f / 30f);
            Assert.Equal(0.7f, Get<Image>("Canvas/Title").material.GetFloat("_Animation_Factor"));
        }

        [Fact]
        public void CamerasFollowTheScreenAspect()
        {
            using var run = Main(s => { s.ScreenWidth = 1024; s.ScreenHeight = 768; });
            Camera cam = Get<Camera>("World/Main Camera");
            // At 1024x768 (4:3) the base size 5 is scaled by (16/9)/(4/3) = 4/3, giving about
            // 6.667. The viewport is 0.75 high, starting at 0.125, which leaves equal bands above
            // and below.
            Assert.Equal(5f * (16f / 9f) / (4f / 3f), cam.orthographicSize, 3);
            Assert.Equal(0.75f, cam.rect.height, 3);
            Assert.Equal(0.125f, cam.rect.y, 3);
            // A culling mask of 0 means the black bar camera renders no layers.
            Assert.Equal(0, Get<Camera>("World/Main Camera/BlackBar Camera").cullingMask);
            // Once the screen is 16:9, a single frame brings the orthographic size back to exactly
            // the base 5.
            Screen.width = 1920;
            Screen.height = 1080;
            Host.Step(1f / 30f);
            Assert.Equal(5f, cam.orthographicSize);
        }

        [Fact]
        public void ScalersFollowTheCanvasScaleFactor()
        {
            using var run = Main();
            // Doubling the scaler factor doubles the local scale of both scaled objects after one
            // frame.
            Get<CanvasScaler>("Canvas").scaleFactor = 2f;
            Host.Step(1f / 30f);
            Assert.Equal(2f, Find("Canvas/ScaledIcon").transform.localScale.x);
            Assert.Equal(2f, Find("Canvas/ScaledParticles").transform.localScale.x);
        }

        [Fact]
        public void CameraRigTurnsWithTheAxesAndResetsOnR()
        {
            using var run = Main();
            Transform pivot = Find("World/ForceFieldsRig/Pivot").transform;
            // The Horizontal axis input turns the pivot by more than 10 degrees; after R, three
            // seconds bring it back to within a degree of 0.
            run.Do("axis Horizontal 1 1");
            float turned = DeltaAngle(0f, pivot.localEulerAngles.y);
            Assert.True(turned > 10f, "turned " + turned);
            run.Do("key R");
            Host.Run(3f);
            Assert.InRange(DeltaAngle(0f, pivot.localEulerAngles.y), -1f, 1f);
        }

        [Fact]
        public void BillboardFacesTheMainCamera()
        {
            using var run = Main();
            // With the camera turned 90 degrees its forward is +X. A billboard forward x of -1
            // points the opposite way, back toward the camera.
            Find("World/Main Camera").transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Host.Step(1f / 30f);
            Vector3 f = Find("World/Billboard").transform.forward;
            Assert.Equal(-1f, f.x, 3);
        }

        [Fact]
        public void ParticleSystemsPlayRewindAndShowAsImages()
        {
            using var run = Main();
            var ps = Get<ParticleSystem>("Canvas/Particles");
            Assert.True(ps.isPlaying);
            Host.Run(1f);
            Assert.True(ps.particleCount > 0);
            // Each live particle is drawn as one image named UIParticle under the canvas, so the
            // two counts must match.
            Assert.Equal(ps.particleCount, Find("Canvas").GetComponentsInChildren<Image>().Count(i => i.name == "UIParticle"));
            run.Do("call Canvas/Particles SetActive false");
            Find("Canvas/Particles").SetActive(false);
            // Deactivating the particles' object leaves the system holding no particles.
            Assert.Equal(0, ps.particleCount);
            var burst = Get<ParticleSystem>("Canvas/Rewind/Burst");
            float t = burst.time;
            Host.Run(0.5f);
            // The rewind burst's simulated time falls while host time moves forward, and two
            // seconds later it has no particles left.
            Assert.True(burst.time < t, "the simulated time falls");
            Host.Run(2f);
            Assert.Equal(0, burst.particleCount);
        }

        [Fact]
        public void ModelViewerShowsACopyOfThePrefabOnItsRenderTexture()
        {
            using var run = Main();
            var image = Get<RawImage>("Canvas/ModelViewer");
            Assert.IsType<RenderTexture>(image.texture);
            // The viewer places its prefab copy at the origin and its camera at negative z.
            GameObject model = GameObject.Find("Model(Clone)");
            Assert.NotNull(model);
            Assert.Equal(Vector3.zero, model.transform.position);
            float near = GameObject.Find("ViewerCamera").transform.position.z;
            Assert.True(near < 0f);
            // ShowModel 1 swaps in the second prefab after one frame, destroys the first copy, and
            // moves the camera to a more negative z.
            run.Do("call Canvas/ModelViewer ShowModel 1");
            Host.Step(1f / 30f);
            Assert.Null(GameObject.Find("Model(Clone)"));
            Assert.NotNull(GameObject.Find("LargeModel(Clone)"));
            Assert.True(GameObject.Find("ViewerCamera").transform.position.z < near);
        }

        [Fact]
        public void SmallHelpersFollowPanelsPlaySoundsAndSetTheCursor()
        {
            using var run = Main();
            Assert.True(Find("Canvas/Companion1").activeSelf);
            // Deactivating the panel hides both companions within the same call, with no frame
            // stepped.
            Find("Canvas/Panel").SetActive(false);
            Assert.False(Find("Canvas/Companion1").activeSelf);
            Assert.False(Find("Canvas/Companion2").activeSelf);
            run.Do("click Canvas/ErrorSound/PlayError");
            var source = Get<AudioSource>("Canvas/ErrorSound");
            // PlayedOneShots records every one-shot call, so the click must play the component's
            // error clip exactly once.
            Assert.Single(source.PlayedOneShots);
            Assert.Same(Get<PlayErrorSound>("Canvas/ErrorSound").errorClip, source.PlayedOneShots[0]);
            // The cursor texture is already set after boot, with no input needed.
            Assert.Same(Get<SetCursor>("Canvas/Cursor").CursorTexture, Cursor.Texture);
        }

        [Fact]
        public void WindowWrapperWrapsAHandleForWindowsForms()
        {
            // The wrapper is built directly without a scene, and the handle passed in comes back
            // unchanged through the Windows Forms interface.
            System.Windows.Forms.IWin32Window window = new SFB.WindowWrapper(new IntPtr(42));
            Assert.Equal(new IntPtr(42), window.Handle);
        }
    }
}
