/*
 * Builds the scene's cameras and small visual pieces. In the world these are an orthographic main
 * camera with aspect ratio control, two particle camera rigs each with its own pivot, a billboard,
 * a rotator and a dashed line. On the canvas they are progress and slider widgets, a dial, a
 * shader-driven title, scaled icon and particles, a 3D model viewer, a panel with companions, an
 * error sound and the cursor. Each object is created and given its references right away.
 */
using BrataVex.CasualGame;
using BrateLor.Demos.ParticlePlayground;
using EasyAspectRatio;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>The main scene's cameras, effects, progress displays and small helpers.</summary>
        private static void BuildEffects(GameObject canvas, GameObject world)
        {
            var camera = Ui.Add<Camera>("Main Camera", world.transform);
            // The MainCamera tag makes this the camera that Camera.main returns.
            // AspectRatioControl's Start uses Camera.main for the black-bar camera's depth and
            // parent, while the viewport it shrinks is this camera's own.
            camera.tag = "MainCamera";
            camera.orthographic = true;
            camera.gameObject.AddComponent<AutoResizeCamera>();
            camera.gameObject.AddComponent<AspectRatioControl>();

            GameObject rig = Ui.Obj("ForceFieldsRig", world.transform);
            rig.AddComponent<ParticleForceFieldsDemo_CameraRig>().pivot = Ui.Obj("Pivot", rig.transform).transform;
            GameObject plexus = Ui.Obj("PlexusRig", world.transform);
            plexus.AddComponent<ParticlePlexusDemo_CameraRig>().pivot = Ui.Obj("Pivot", plexus.transform).transform;
            Ui.Add<BillboardCameraPlaneUVFX>("Billboard", world.transform);
            Ui.Add<ObjectRotator>("Rotator", world.transform);
            GameObject dash = Ui.Obj("Dash", world.transform);
            dash.AddComponent<LineRenderer>();
            dash.AddComponent<AnimatedDash>().Speed = 0.5f;

            Transform ui = canvas.transform;
            // The canvas scaler is fetched once and shared by the scaled icon and the scaled
            // particles below.
            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            Ui.Add<JustRotate>("Spinner", ui);
            Ui.Add<Image>("Progress", ui).gameObject.AddComponent<SimpleProgress1>().speed = 0.5f;
            Slider slider = Ui.Add<Slider>("Slider", ui);
            slider.gameObject.AddComponent<SliderRunTo1>();
            SliderValuePass pass = Ui.Text("SliderLabel", ui).gameObject.AddComponent<SliderValuePass>();
            // Every slider change is passed to the label's UpdateProgress.
            slider.onValueChanged.AddListener(pass.UpdateProgress);
            CircleSlider circle = Ui.Add<Image>("Circle", ui).gameObject.AddComponent<CircleSlider>();
            circle.progress = Ui.Text("Percent", circle.transform);

            StargateDial dial = Ui.Add<StargateDial>("Stargate", ui);
            // There are seven chevrons, named Chevron1 to Chevron7 as i runs from 0 to 6.
            dial.chevrons = new GameObject[7];
            for (int i = 0; i < dial.chevrons.Length; i++)
            {
                dial.chevrons[i] = Ui.Obj("Chevron" + (i + 1), dial.transform, false);
            }
            Ui.Button("Dial", dial.transform, dial.StartDialSequence);
            Ui.Button("Reset", dial.transform, dial.ResetChevrons);

            Image title = Ui.Add<Image>("Title", ui);
            // The title's material uses the shader named UI/TitleFX, and TitleFXControls sits on
            // the same object.
            title.material = new Material(Shader.Find("UI/TitleFX"));
            title.gameObject.AddComponent<TitleFXControls>();

            Ui.Add<ScaleWithCanvasScaler>("ScaledIcon", ui).canvasScaler = scaler;
            Ui.Set(Ui.Add<ParticleCanvasScaler>("ScaledParticles", ui), "canvasScaler", scaler);
            GameObject particles = Ui.Obj("Particles", ui);
            particles.AddComponent<ParticleSystem>();
            particles.AddComponent<CanvasParticleAutoPlay>();
            // The particle renderer is given the Canvas component of this canvas.
            particles.AddComponent<UIParticleRenderer>().canvas = canvas.GetComponent<Canvas>();
            GameObject rewind = Ui.Obj("Rewind", ui);
            Ui.Obj("Burst", rewind.transform).AddComponent<ParticleSystem>();
            rewind.AddComponent<RewindParticleSystemSuperSimple>();

            // There are two model templates: Model at normal scale and LargeModel scaled by 4 on
            // each axis. The viewer gets them as an array in that order.
            GameObject model = Host.Prefab("Model");
            model.AddComponent<MeshRenderer>();
            GameObject largeModel = Host.Prefab("LargeModel");
            largeModel.AddComponent<MeshRenderer>();
            largeModel.transform.localScale = Vector3.one * 4f;
            UI3DModelViewer viewer = Ui.Add<RawImage>("ModelViewer", ui).gameObject.AddComponent<UI3DModelViewer>();
            Ui.Set(viewer, "modelPrefabs", new[] { model, largeModel });

            PanelView panel = Ui.Add<PanelView>("Panel", ui);
            Ui.Set(panel, "otherPanels", new[] { Ui.Obj("Companion1", ui), Ui.Obj("Companion2", ui) });
            var sound = Ui.Add<PlayErrorSound>("ErrorSound", ui);
            // The error sound plays through an AudioSource added to its own object.
            sound.audioSource = sound.gameObject.AddComponent<AudioSource>();
            Ui.Button("PlayError", sound.transform, sound.PlaySound);
            Ui.Add<SetCursor>("Cursor", ui);
        }
    }
}
