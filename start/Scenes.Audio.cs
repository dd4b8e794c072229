/*
 * Builds the audio part of the scene. It creates objects under the canvas, under the world or at
 * root, wires each button to a component method and hands every component the controls it needs.
 * BuildAudio runs top to bottom: music player, stream radio, radio manager, station player with
 * its achievements and toast, then BuildAudioSettings, then the knob source, chat sounds,
 * visualizer, equaliser and video. The station addresses set here all share the prefix built from
 * settings.ServerUrl. StatsManager and ChatAudioManager are looked up through Instance when an
 * event fires, not while the scene is built. The three small MonoBehaviours at the end do wiring
 * that needs a runtime callback: the chat controls read saved values in Start, ShowOnStart delays
 * showing a view, and SeekTrigger turns pointer presses into the start and end of a seek.
 */
using System.Collections.Generic;
using System.Linq;
using Crosstales.Radio;
using Crosstales.Radio.Model;
using Crosstales.UI.Audio;
using KnobUI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The audio side: the music player (Canvas/Music, its folder tree and the 3D bars World/MusicBars),
        /// the stream radio (Canvas/Radio), the radio manager (Canvas/RadioManager), the station player
        /// with its achievements and toast (Canvas/Stations, Canvas/Toast), the master audio settings
        /// (root AudioManager, the window Canvas/AudioSettings opened by Canvas/AudioSettingsButton), the
        /// knob source (Canvas/AudioKnobs), chat sounds (root ChatAudio, kept across loads, with its
        /// controls in Canvas/ChatSounds), the spectrum visualizer (World/Visualizer, Canvas/Spectrum,
        /// World/MusicParticles), the mixer equaliser (Canvas/Equalizer) and the video playlist
        /// (Canvas/Video).
        /// </summary>
        private static void BuildAudio(GameObject canvas, GameObject world)
        {
            // Every object below hangs under this canvas transform unless a line passes
            // world.transform or no parent at all.
            Transform ui = canvas.transform;
            // This is the prefix for the stream addresses below. Appending "sunrise" gives the
            // address used by the radio manager's default, the first station and the SUNRISE10
            // achievement, so all three are the same string.
            string streams = settings.ServerUrl + "/streams/";

            // ---- music player
            AdvancedAudioPlayer music = Ui.Add<AudioSource>("Music", ui).gameObject.AddComponent<AdvancedAudioPlayer>();
            Transform m = music.transform;
            // playOnAwake is turned off so the music source does not start on its own when it
            // wakes; playback begins only through the player's methods.
            music.GetComponent<AudioSource>().playOnAwake = false;
            // Title, Time and Duration each get their own text object under the Music transform m,
            // matched to the player's track title, current time and duration fields.
            Ui.Set(music, "trackTitleText", Ui.Tmp("Title", m));
            Ui.Set(music, "currentTimeText", Ui.Tmp("Time", m));
            Ui.Set(music, "durationText", Ui.Tmp("Duration", m));
            // The seek slider is hooked twice. Value changes go to OnSeekChanged, and the
            // SeekTrigger at the end of this file turns pointer down and up on the same slider
            // into BeginSeek and EndSeek.
            Slider seek = Ui.Add<Slider>("Seek", m);
            seek.onValueChanged.AddListener(music.OnSeekChanged);
            seek.gameObject.AddComponent<SeekTrigger>().player = music;
            Ui.Set(music, "seekSlider", seek);
            Ui.Set(music, "volumeSlider", Ui.Add<Slider>("Volume", m));
            Ui.Set(music, "searchInput", Ui.Add<TMP_InputField>("Search", m));
            Ui.Set(music, "playlistContainer", Ui.Obj("Playlist", m).transform);
            // Track is a row template. It gets its button, background image and title text here
            // and is then handed to the player as playlistItemPrefab.
            GameObject row = Host.Prefab("Track");
            PlaylistItemUI item = row.AddComponent<PlaylistItemUI>();
            Ui.Set(item, "button", row.AddComponent<Button>());
            Ui.Set(item, "backgroundImage", row.AddComponent<Image>());
            Ui.Set(item, "titleText", Ui.Tmp("Title", row.transform));
            Ui.Set(music, "playlistItemPrefab", item);
            // The Repeat button cycles the repeat mode, and its own Label becomes the player's
            // repeatModeText. Likewise the Shuffle button's Image becomes shuffleButtonImage.
            Ui.Set(music, "repeatModeText", Ui.Tmp("Label", Ui.Button("Repeat", m, music.CycleRepeatMode).transform));
            Ui.Set(music, "shuffleButtonImage", Ui.Button("Shuffle", m, music.ToggleShuffle).GetComponent<Image>());
            Ui.Set(music, "loadingIndicator", Ui.Obj("Loading", m, false));
            Ui.Button("Browse", m, music.BrowseFolder);
            Ui.Button("Play", m, music.Play);
            Ui.Button("Pause", m, music.Pause);
            Ui.Button("Stop", m, music.Stop);
            Ui.Button("Next", m, music.NextTrack);
            Ui.Button("Previous", m, music.PreviousTrack);

            // The folder tree drives the same music player through its player field. Its drive
            // buttons come from the DriveButton template, which gets a Button and a Label child
            // here, and ShowDrives calls BuildDrives.
            FolderTreeUI folders = Ui.Add<FolderTreeUI>("Folders", m);
            folders.player = music;
            folders.container = Ui.Obj("Drives", folders.transform).transform;
            folders.folderButtonPrefab = Host.Prefab("DriveButton");
            folders.folderButtonPrefab.AddComponent<Button>();
            Ui.Tmp("Label", folders.folderButtonPrefab.transform);
            Ui.Button("ShowDrives", folders.transform, folders.BuildDrives);

            // The MusicEqualizer component lives on the music object, but its bars sit in the
            // world under MusicBars. Range(1, 8) yields Bar1 to Bar8 in order.
            MusicEqualizer bars = music.gameObject.AddComponent<MusicEqualizer>();
            Transform barRow = Ui.Obj("MusicBars", world.transform).transform;
            bars.bars = Enumerable.Range(1, 8).Select(i => Ui.Obj("Bar" + i, barRow).transform).ToArray();

            // ---- stream radio with its saved stations
            RadioPlayer radio = Ui.Add<AudioSource>("Radio", ui).gameObject.AddComponent<RadioPlayer>();
            Transform r = radio.transform;
            // As with the music source, the radio's AudioSource does not play on wake.
            radio.GetComponent<AudioSource>().playOnAwake = false;
            Ui.Set(radio, "aliasInput", Ui.Add<TMP_InputField>("Alias", r));
            Ui.Set(radio, "streamUrlInput", Ui.Add<TMP_InputField>("Url", r));
            Ui.Set(radio, "statusText", Ui.Tmp("Status", r));
            Ui.Set(radio, "stationInfoText", Ui.Tmp("Info", r));
            Ui.Set(radio, "stationListParent", Ui.Obj("Stations", r).transform);
            // StationRow is the template for saved-station rows. Its PlayButton and DeleteButton
            // get no handler here, and the finished template is given to the radio as
            // stationRowPrefab.
            GameObject stationRow = Host.Prefab("StationRow");
            stationRow.AddComponent<Image>();
            Ui.Tmp("StationNameText", stationRow.transform);
            Ui.Button("PlayButton", stationRow.transform);
            Ui.Button("DeleteButton", stationRow.transform);
            Ui.Set(radio, "stationRowPrefab", stationRow);
            Ui.Button("Play", r, radio.PlayEnteredStream);
            Ui.Button("Save", r, radio.SaveCurrentStream);
            Ui.Button("Stop", r, radio.StopRadio);
            Ui.Button("Export", r, radio.ExportStations);
            Ui.Button("Import", r, radio.ImportStations);
            Ui.Button("RestoreBackup", r, radio.RestoreBackup);

            // ---- radio manager: its stations and favourites are named in the Name field
            UnityRadioManager manager = Ui.Add<AudioSource>("RadioManager", ui).gameObject.AddComponent<UnityRadioManager>();
            manager.defaultStationURL = streams + "sunrise";
            // Both fields are read when a button is clicked, not now. Each lambda below reads
            // stationName.text, and Add also reads stationUrl.text, at that moment, so the one
            // Name field selects the station for Remove, Play and both favourite actions.
            TMP_InputField stationName = Ui.Add<TMP_InputField>("Name", manager.transform);
            TMP_InputField stationUrl = Ui.Add<TMP_InputField>("Url", manager.transform);
            Ui.Button("Add", manager.transform, () => manager.AddStation(stationName.text, stationUrl.text));
            Ui.Button("Remove", manager.transform, () => manager.RemoveStation(stationName.text));
            Ui.Button("Play", manager.transform, () => manager.PlayStation(stationName.text));
            Ui.Button("Favorite", manager.transform, () => manager.AddToFavorites(stationName.text));
            Ui.Button("Unfavorite", manager.transform, () => manager.RemoveFromFavorites(stationName.text));
            Ui.Button("Stop", manager.transform, manager.Stop);

            // ---- station player, its achievements and the toast of its status
            SimplePlayer stations = Ui.Add<AudioSource>("Stations", ui).gameObject.AddComponent<SimplePlayer>();
            // Two stations are added. ALL_RADIOS below has targetValue 2, which matches this
            // count.
            stations.Stations.Add(new RadioStation("Radio Sunrise", streams + "sunrise"));
            stations.Stations.Add(new RadioStation("Night Lounge", streams + "lounge"));
            Ui.Button("Play", stations.transform, stations.Play);
            Ui.Button("Stop", stations.transform, stations.Stop);
            Ui.Button("Next", stations.transform, stations.Next);
            Ui.Button("Previous", stations.transform, stations.Previous);
            // Each station change adds one to StationsPlayed. StatsManager.Instance is looked up
            // when the event fires, so it need not exist while this scene is built.
            stations.OnStationChange += station => StatsManager.Instance.AddStat(StatType.StationsPlayed);
            RadioAchievementTracker tracker = stations.gameObject.AddComponent<RadioAchievementTracker>();
            // The tracker watches this station player. total10Achievement and the per-station list
            // name achievement ids that are added to the scene's AchievementSystem below.
            Ui.Set(tracker, "player", stations);
            Ui.Set(tracker, "total10Achievement", "RADIO_PLAYS10");
            // Only Radio Sunrise has a station achievement. Its stationUrl is built from the same
            // streams + "sunrise" string as that station's address.
            Ui.Set(tracker, "stationAchievements", new List<RadioAchievementTracker.StationAchievement>
            {
                new RadioAchievementTracker.StationAchievement { stationUrl = streams + "sunrise", achievement10 = "SUNRISE10" },
            });
            // The radio achievements join the scene's list: ALL_RADIOS counts both stations, the others unlock at once.
            AchievementSystem achievements = Object.FindFirstObjectByType<AchievementSystem>();
            // Without an AchievementSystem in the scene, the three radio achievements are not
            // added, although the tracker still names their ids.
            if (achievements != null)
            {
                // The achievements field is private, so it is read by reflection. The new array
                // holds the existing entries followed by the three radio ones. Title and
                // description are key strings built from the id, for example
                // "Achievement/SUNRISE10/Title". targetValue is 2 for ALL_RADIOS and 1 for the
                // other two.
                var list = (Achievement[])typeof(AchievementSystem).GetField("achievements", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(achievements);
                Ui.Set(achievements, "achievements", list.Concat(new[] { "ALL_RADIOS", "RADIO_PLAYS10", "SUNRISE10" }.Select(id => new Achievement
                {
                    id = id, title = "Achievement/" + id + "/Title", description = "Achievement/" + id + "/Description", targetValue = id == "ALL_RADIOS" ? 2 : 1,
                })).ToArray());
            }
            // The toast follows the same station player. Its panel and message text are nested as
            // Toast/Panel/Message.
            ToastMessageUI toast = Ui.Add<ToastMessageUI>("Toast", ui);
            Ui.Set(toast, "player", stations);
            GameObject toastPanel = Ui.Obj("Panel", toast.transform);
            Ui.Set(toast, "messagePanel", toastPanel);
            Ui.Set(toast, "messageText", Ui.Tmp("Message", toastPanel.transform));

            // The audio settings are built at this point, after the players above exist and before
            // the knob source, chat sounds and visualizer below.
            BuildAudioSettings(ui);

            // ---- one source's own knobs
            AudioClass knobs = Ui.Add<AudioSource>("AudioKnobs", ui).gameObject.AddComponent<AudioClass>();
            knobs.GetComponent<AudioSource>().playOnAwake = false;
            // The knob source has its own volume and pitch knobs and legacy Text labels, separate
            // from the master settings window.
            Ui.Set(knobs, "volume_knob", Ui.Add<Knob>("VolumeKnob", knobs.transform));
            Ui.Set(knobs, "pitch_knob", Ui.Add<Knob>("PitchKnob", knobs.transform));
            Ui.Set(knobs, "volumeText", Ui.Text("VolumeText", knobs.transform));
            Ui.Set(knobs, "pitchText", Ui.Text("PitchText", knobs.transform));

            // ---- chat sounds
            ChatAudioManager chat = Ui.Add<ChatAudioManager>("ChatAudio");
            // Each name is used twice: as the field to set on the manager and as the argument to
            // Placeholders.Clip.
            foreach (string clip in new[] { "messageSound", "djMessageSound", "mentionSound", "systemSound", "requestPopupSound" })
            {
                Ui.Set(chat, clip, Placeholders.Clip(clip));
            }
            // The manager of this scene is a duplicate after a reload: the controls reach the living one.
            Transform c = Ui.Obj("ChatSounds", ui).transform;
            Ui.Button("Message", c, () => ChatAudioManager.Instance.PlayMessage());
            Ui.Button("DJMessage", c, () => ChatAudioManager.Instance.PlayDJMessage());
            Ui.Button("Mention", c, () => ChatAudioManager.Instance.PlayMention());
            Ui.Button("System", c, () => ChatAudioManager.Instance.PlaySystem());
            Ui.Button("RequestPopup", c, () => ChatAudioManager.Instance.PlayRequestPopup());
            Ui.Button("Reset", c, () => ChatAudioManager.Instance.ResetAudioSettings());
            // Volume and Mute are not wired here. ChatSoundControls reads their start values from
            // the living manager in its Start and adds their listeners there.
            ChatSoundControls controls = c.gameObject.AddComponent<ChatSoundControls>();
            controls.volume = Ui.Add<Slider>("Volume", c);
            controls.mute = Ui.Add<Toggle>("Mute", c);

            // ---- spectrum of everything heard: 3D bars in a circle with peaks, UI bars, particles
            AdvancedMusicEqualizer visualizer = Ui.Add<AdvancedMusicEqualizer>("Visualizer", world.transform);
            // Bars, peaks and UI bars each come from Range(1, 8), so the three arrays line up at 8
            // entries each.
            visualizer.bars3D = Enumerable.Range(1, 8).Select(i => Ui.Add<MeshRenderer>("Bar" + i, visualizer.transform).transform).ToArray();
            visualizer.peakIndicators = Enumerable.Range(1, 8).Select(i => Ui.Obj("Peak" + i, visualizer.transform).transform).ToArray();
            Transform spectrum = Ui.Obj("Spectrum", ui).transform;
            visualizer.uiBars = Enumerable.Range(1, 8).Select(i => Ui.Add<Image>("Bar" + i, spectrum)).ToArray();
            // The gradient runs from cyan at position 0 to red at 1 and is built by the Gradient
            // helper at the end of this class.
            visualizer.colorGradient = Gradient(Color.cyan, Color.red);
            visualizer.circularLayout = true;
            visualizer.flashCameraOnBeat = true;
            visualizer.showDebug = true;
            // The particles react through their visualizer field, which points at the visualizer
            // set up just above.
            MusicReactiveParticles particles = Ui.Add<ParticleSystem>("MusicParticles", world.transform).gameObject.AddComponent<MusicReactiveParticles>();
            particles.visualizer = visualizer;
            particles.musicGradient = Gradient(Color.white, Color.yellow);

            // ---- mixer equaliser
            Unity2022Equalizer eq = Ui.Add<Unity2022Equalizer>("Equalizer", ui);
            // A new mixer named MusicMixer is given to the equaliser here, rather than one found
            // in the scene.
            Ui.Set(eq, "mixer", new AudioMixer { name = "MusicMixer" });
            foreach (string band in new[] { "subBass", "bass", "lowMid", "mid", "upperMid", "presence", "treble", "air" })
            {
                // Each band name becomes both the slider's object name, with a capital first
                // letter, and the field name with "Slider" appended: "subBass" gives the object
                // SubBass and the field subBassSlider. Every band slider spans 0.05 to 3.
                Slider slider = Ui.Add<Slider>(char.ToUpperInvariant(band[0]) + band.Substring(1), eq.transform);
                slider.minValue = 0.05f;
                slider.maxValue = 3f;
                Ui.Set(eq, band + "Slider", slider);
            }
            Ui.Button("Reset", eq.transform, eq.ResetEQ);
            Ui.Button("DeleteSaved", eq.transform, eq.DeleteSavedEQ);
            Ui.Button("BassBoost", eq.transform, eq.PresetBassBoost);
            Ui.Button("VShape", eq.transform, eq.PresetVShape);
            Ui.Button("VocalBoost", eq.transform, eq.PresetVocalBoost);
            Ui.Button("TrebleBoost", eq.transform, eq.PresetTrebleBoost);

            // ---- video playlist
            GameObject video = Ui.Obj("Video", ui);
            video.AddComponent<VideoPlayer>();
            video.AddComponent<AudioSource>().playOnAwake = false;
            UIVideoPlaylistPlayer playlist = video.AddComponent<UIVideoPlaylistPlayer>();
            playlist.targetImage = Ui.Add<RawImage>("Screen", video.transform);
            // The playlist holds three clips in the order Intro, Studio, Outro.
            playlist.videoClips = new List<VideoClip> { new VideoClip("Intro", 3), new VideoClip("Studio", 4), new VideoClip("Outro", 2) };
            // The Play button is wired to ResumeVideo.
            Ui.Button("Play", video.transform, playlist.ResumeVideo);
            Ui.Button("Pause", video.transform, playlist.PauseVideo);
            Ui.Button("Stop", video.transform, playlist.StopVideo);
        }

        /// <summary>
        /// The master audio settings: the AudioManager (a root object kept across loads) and its view in
        /// the settings window, which registers when the window opens. A second view
        /// (AudioControllerLink/View) is the audio controller's knobs, sliders and toggles: the controller
        /// sets every source each frame, so it must hold the master values, and its knobs and toggles
        /// report back to the manager. That view registers once the controller has started, so what it
        /// pushes into the controller is not saved over the controller's own loaded values.
        /// </summary>
        private static void BuildAudioSettings(Transform ui)
        {
            // The AudioManager is created before its views and with no parent, so it is a root
            // object.
            Ui.Add<AudioManager>("AudioManager");
            GameObject window = Ui.Obj("AudioSettings", ui, false);
            // The settings window is shown only by this button and hidden by its Close button.
            Ui.Button("AudioSettingsButton", ui, () => window.SetActive(true));
            Transform w = window.transform;
            AudioUI view = window.AddComponent<AudioUI>();
            // These are local helpers for this window. Each one puts the control under w and adds
            // its change listener. Slider sets only the minimum: pan gets -1 so it can go left of
            // centre, while volume and pitch start at 0.
            Slider Slider(string name, float min, UnityEngine.Events.UnityAction<float> changed)
            {
                Slider slider = Ui.Add<Slider>(name, w);
                slider.minValue = min;
                slider.onValueChanged.AddListener(changed);
                return slider;
            }
            Knob Knob(string name, UnityEngine.Events.UnityAction<float> changed)
            {
                Knob knob = Ui.Add<Knob>(name, w);
                knob.OnValueChanged.AddListener(changed);
                return knob;
            }
            // Every slider and knob is paired with the matching view handler, so a slider and a
            // knob for the same value both report to the view.
            view.volumeSlider = Slider("VolumeSlider", 0f, view.OnVolumeSliderChanged);
            view.pitchSlider = Slider("PitchSlider", 0f, view.OnPitchSliderChanged);
            view.panSlider = Slider("PanSlider", -1f, view.OnPanSliderChanged);
            view.volumeKnob = Knob("VolumeKnob", view.OnVolumeKnobChanged);
            view.pitchKnob = Knob("PitchKnob", view.OnPitchKnobChanged);
            view.panKnob = Knob("PanKnob", view.OnPanKnobChanged);
            // Each value has two labels, a TMP one and a legacy Text one.
            view.volumeTMP = Ui.Tmp("VolumeLabel", w);
            view.pitchTMP = Ui.Tmp("PitchLabel", w);
            view.panTMP = Ui.Tmp("PanLabel", w);
            view.volumeText = Ui.Text("VolumeText", w);
            view.pitchText = Ui.Text("PitchText", w);
            view.panText = Ui.Text("PanText", w);
            view.muteToggle = Ui.Add<Toggle>("Mute", w);
            view.muteToggle.onValueChanged.AddListener(view.OnMuteChanged);
            view.loopToggle = Ui.Add<Toggle>("Loop", w);
            view.loopToggle.onValueChanged.AddListener(view.OnLoopChanged);
            Ui.Button("VolumeUp", w, view.VolumeUp);
            Ui.Button("VolumeDown", w, view.VolumeDown);
            Ui.Button("PitchUp", w, view.PitchUp);
            Ui.Button("PitchDown", w, view.PitchDown);
            Ui.Button("PanLeft", w, view.PanLeft);
            Ui.Button("PanRight", w, view.PanRight);
            Ui.Button("ToggleMute", w, view.ToggleMute);
            Ui.Button("ToggleLoop", w, view.ToggleLoop);
            Ui.Button("Reset", w, view.ResetAudio);
            Ui.Button("RefreshSources", w, view.RefreshAudioSources);
            Ui.Button("Close", w, () => window.SetActive(false));

            // The search includes inactive children, so a hidden controller is still found. If no
            // controller is under the canvas at this point, the link view is not built.
            AudioSourceController controller = ui.GetComponentInChildren<AudioSourceController>(true);
            if (controller != null)
            {
                // AudioControllerLink has no parent, so it is a root object. Its View becomes
                // active only through ShowOnStart.
                GameObject linkRoot = Ui.Obj("AudioControllerLink");
                AudioUI link = Ui.Add<AudioUI>("View", linkRoot.transform, false);
                // ShowOnStart shows View from its own Start. It is made after the controller, so
                // the controller's Start runs first and the view's registration follows the
                // controller's own loaded values.
                linkRoot.AddComponent<ShowOnStart>().target = link.gameObject;
                // The link view takes the first entry of each of the controller's knob and slider
                // arrays, so it acts on the controller's existing controls instead of creating new
                // ones.
                link.volumeKnob = controller.VolumeKnobs[0];
                link.pitchKnob = controller.PitchKnobs[0];
                link.panKnob = controller.PanKnobs[0];
                link.volumeSlider = controller.VolumeSliders[0];
                link.pitchSlider = controller.PitchSliders[0];
                link.panSlider = controller.PanSliders[0];
                // Listeners are added here for the knobs only, so turning a controller knob
                // reports back through the link view.
                link.volumeKnob.OnValueChanged.AddListener(link.OnVolumeKnobChanged);
                link.pitchKnob.OnValueChanged.AddListener(link.OnPitchKnobChanged);
                link.panKnob.OnValueChanged.AddListener(link.OnPanKnobChanged);
                // Mute and Loop are found by name among the controller's direct children.
                link.muteToggle = controller.transform.Find("Mute").GetComponent<Toggle>();
                link.loopToggle = controller.transform.Find("Loop").GetComponent<Toggle>();
                link.muteToggle.onValueChanged.AddListener(link.OnMuteChanged);
                link.loopToggle.onValueChanged.AddListener(link.OnLoopChanged);
            }
        }

        /// <summary>
        /// The helper builds a gradient from two colour keys: from at 0 and to at 1.
        /// </summary>
        private static Gradient Gradient(Color from, Color to)
            => new Gradient { colorKeys = new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) } };
    }

    /// <summary>The chat volume slider and mute toggle: they show the saved values of the living ChatAudioManager (awake by Start), then set them.</summary>
    public sealed class ChatSoundControls : MonoBehaviour
    {
        public Slider volume;
        public Toggle mute;

        /// <summary>
        /// The saved values are shown before any listener is added, so setting them here does not
        /// call SetVolume or SetMuted back with the values just read.
        /// </summary>
        private void Start()
        {
            volume.value = ChatAudioManager.Instance.GetVolume();
            mute.isOn = ChatAudioManager.Instance.IsMuted();
            // Each call goes through ChatAudioManager.Instance at that moment, so it reaches
            // whichever manager is living and not the duplicate built by this scene.
            volume.onValueChanged.AddListener(v => ChatAudioManager.Instance.SetVolume(v));
            mute.onValueChanged.AddListener(m => ChatAudioManager.Instance.SetMuted(m));
        }
    }

    /// <summary>Shows its target in its Start, after the Starts of the objects made before it.</summary>
    public sealed class ShowOnStart : MonoBehaviour
    {
        public GameObject target;

        /// <summary>
        /// The target stays inactive until this runs, so it is enabled only at this point.
        /// </summary>
        private void Start() => target.SetActive(true);
    }

    /// <summary>The music player's seek bar EventTrigger: pointer down begins seeking, pointer up ends it.</summary>
    public sealed class SeekTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public AdvancedAudioPlayer player;

        /// <summary>
        /// Pressing on the seek bar begins a seek and releasing ends it, bracketing the value
        /// changes that reach OnSeekChanged.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) => player.BeginSeek();

        public void OnPointerUp(PointerEventData eventData) => player.EndSeek();
    }
}
