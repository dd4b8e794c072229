/*
 * Checks the layout switcher and the systems that follow it in the main scene: help overlays, the
 * queued popup, achievements with statistics, knobs, the audio controller and the chat panel. Each
 * test boots with optional saved PlayerPrefs given as JSON. It then drives the UI with commands
 * such as click, hover, drag and slide, or calls the singletons directly. Most steps run the host
 * for a set time afterwards so that fades and queued popups can finish before the next check.
 * Popups and chat are looked up inside whichever layout is current.
 */
using KnobUI;
using Photon.Pun;
using Photon.Realtime;

namespace Tests
{
    /// <summary>Layouts, layout help, popups, achievements, statistics, knobs, the audio controller and the chat session.</summary>
    public class LayoutsTests
    {
        private const string L = "Canvas/Layouts/";
        /// <summary>
        /// The layout bar's first created button; in these tests it points at Classic.
        /// </summary>
        private const string Button = "Canvas/LayoutBar/LayoutButton(Clone)";

        /// <summary>Boots to the main scene with the given PlayerPrefs (JSON) already saved.</summary>
        private static AppRun Boot(string prefs = null) => Main(prefs, seconds: 1f);

        /// <summary>
        /// Paths that already start at Canvas pass through unchanged; any other path is taken as
        /// relative to the Layouts object.
        /// </summary>
        private static GameObject Go(string path) => Find(path.StartsWith("Canvas") ? path : L + path);

        private static bool Active(string path) => Go(path).activeSelf;

        private static float Alpha(string path) => Go(path).GetComponent<CanvasGroup>().alpha;

        private static string Text(string path) => Go(path).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Index of the shown layout; in these tests 0 is Classic, 1 is Neon and 2 is Studio.
        /// </summary>
        private static int Current => Get<LayoutManager>("Canvas/Layouts").CurrentLayoutIndex;

        /// <summary>
        /// Runs a command and then the host for the given time, 0.6 seconds by default.
        /// </summary>
        private static void Do(AppRun run, string command, float seconds = 0.6f) => run.Run(command, seconds);

        /// <summary>
        /// Name of the clip most recently played as a one-shot on the popup audio source, or null
        /// before any has played.
        /// </summary>
        private static string LastSound => Get<AudioSource>("Canvas/Popups").PlayedOneShots is var s && s.Count > 0 ? s[s.Count - 1].name : null;

        [Fact]
        public void LayoutsRestoreSwitchWithFadeWrapShowHoverNamesResetAndTakeTheChatAlong()
        {
            using AppRun run = Boot("{\"LastSelectedLayout\":2}");
            // A saved LastSelectedLayout of 2 restores Studio at start and keeps Classic hidden.
            Assert.True(Current == 2 && Active("Studio") && !Active("Classic"));
            Do(run, "call Canvas/ChatSession OpenChat", 0f);
            Assert.True(Active("Studio/Chat"));

            // Hovering a bar button writes its target layout's name into the current layout's
            // hover label; leaving clears the label to empty.
            Do(run, "hover " + Button);
            Assert.Equal("Classic", Text("Studio/HoverLabel"));
            Do(run, "leave " + Button);
            Assert.Equal("", Text("Studio/HoverLabel"));

            // 0.15 seconds into the switch both layouts are partly faded, so it is a crossfade;
            // 0.5 seconds later Studio is inactive and the open chat has moved to Classic.
            Do(run, "click " + Button, 0.15f);
            Assert.InRange(Alpha("Classic"), 0.1f, 0.9f);
            Assert.InRange(Alpha("Studio"), 0.1f, 0.9f);
            Host.Run(0.5f);
            Assert.True(Current == 0 && Alpha("Classic") == 1f && !Active("Studio"));
            Assert.Equal("Classic", Text("Classic/CurrentLayout"));
            Assert.True(Active("Classic/Chat") && !Active("Studio/Chat"));

            // Previous from 0 wraps to 2 and Next from 2 wraps to 0, and each switch saves the new
            // index.
            Do(run, "click " + L + "Classic/Previous");
            Assert.Equal(2, Current);
            Do(run, "click " + L + "Studio/Next");
            Assert.Equal(0, Current);
            Assert.Equal(0, PlayerPrefs.GetInt("LastSelectedLayout", -1));
            // ResetLayout deletes the saved key instead of writing a default.
            Do(run, "click " + L + "ResetLayout", 0f);
            Assert.False(PlayerPrefs.HasKey("LastSelectedLayout"));

            // A closed chat stays closed when the layout changes later.
            Do(run, "call Canvas/ChatSession CloseChat", 0f);
            Assert.False(Active("Classic/Chat"));
            Do(run, "click " + L + "Classic/Next");
            Assert.False(Active("Neon/Chat"));
        }

        [Fact]
        public void ChatSessionOpensInTheCurrentLayoutOnceTheRoomIsJoinedAndClosesWithTheConnection()
        {
            using AppRun run = Boot();
            // The host runs briefly after each network call, so the connect and join callbacks
            // arrive before the chat is opened.
            PhotonNetwork.ConnectUsingSettings();
            Host.Run(0.1f);
            PhotonNetwork.JoinOrCreateRoom("RadioRoom", new RoomOptions(), TypedLobby.Default);
            Host.Run(0.1f);
            ChatSessionManager.Instance.OpenChat();
            Assert.True(Active("Classic/Chat") && !Active("Neon/Chat"));
            // Closing the chat also ends the network connection.
            ChatSessionManager.Instance.CloseChat();
            Assert.False(Active("Classic/Chat") || PhotonNetwork.IsConnected);
        }

        [Fact]
        public void LayoutHelpShowsOnFirstVisitOnDemandAndAfterResetAndHelpScreenOpensOnceEver()
        {
            using AppRun run = Boot();
            // The first visit to Classic shows its help fully faded in.
            Assert.True(Active("Classic/Help") && Alpha("Classic/Help") == 1f);
            Do(run, "click " + L + "Classic/Help/Close");
            Assert.False(Active("Classic/Help") || Get<LayoutHelpManager>("Canvas/LayoutHelp").IsHelpOpen);
            Do(run, "click " + L + "Classic/ShowHelp");
            Assert.True(Active("Classic/Help"));
            Do(run, "click " + L + "Classic/Next");
            // The first visit to Neon shows its help and marks it as seen under a key that ends in
            // the layout index, 1.
            Assert.True(Active("Neon/Help") && PlayerPrefs.GetInt("LayoutHelpShown_1") == 1);
            Do(run, "click " + L + "Neon/Help/Close");
            Assert.False(Active("Neon/Help"));
            // Coming back to Neon once its help is marked seen shows nothing.
            Do(run, "click " + L + "Neon/Previous");
            Do(run, "click " + L + "Classic/Next");
            Assert.False(Active("Neon/Help"));
            // ResetTutorials clears the seen marks, so reaching Neon again, this time from Studio,
            // shows its help.
            Do(run, "click Canvas/LayoutHelp/ResetTutorials", 0f);
            Do(run, "click " + L + "Neon/Next");
            Do(run, "click " + L + "Studio/Previous");
            Assert.True(Active("Neon/Help"));

            // OpenOnce opens the screen only the first time. After it is closed, neither another
            // click nor a restart reopens it, while Open still does, and Reset makes OpenOnce work
            // again.
            const string S = "Canvas/HelpScreen/";
            Do(run, "click " + S + "OpenOnce");
            Assert.True(Active(S + "Screen") && Alpha(S + "Screen") == 1f);
            Do(run, "click " + S + "Screen/Close");
            Assert.False(Active(S + "Screen"));
            Do(run, "click " + S + "OpenOnce");
            Assert.False(Active(S + "Screen"));
            run.RestartToMain(0f);
            Do(run, "click " + S + "OpenOnce");
            Assert.False(Active(S + "Screen"));
            Do(run, "click " + S + "Open");
            Assert.True(Active(S + "Screen"));
            Do(run, "click " + S + "Screen/Close");
            Do(run, "click " + S + "Reset", 0f);
            Do(run, "click " + S + "OpenOnce");
            Assert.True(Active(S + "Screen") && PlayerPrefs.GetInt("MIDEBEX_HELP_ONCE_MainHelp") == 1);
        }

        [Fact]
        public void PopupsQueueFadeInPlayTheirSoundAndCloseThemselvesOrOnClose()
        {
            using AppRun run = Boot();
            ErrorPopupUI popups = ErrorPopupUI.Instance;
            // Six messages queued at once show one after another in the current layout's popup,
            // each with its own sound.
            popups.ShowError("Boom");
            popups.ShowSuccess("Saved");
            popups.ShowDJ("Live", "Radio One", "Tonight", "Big show", "warning");
            popups.ShowEvent("Party", "Hall", "20:00", "Bring friends");
            popups.ShowLocalizedInfo("RANK_MAX_REACHED");
            popups.ShowLocalized("REQUEST_PROFILE_REQUIRED");
            Host.Run(0.1f);
            // 0.1 seconds in, the first popup is still fading in.
            Assert.InRange(Alpha("Classic/Popup"), 0.1f, 0.9f);
            Assert.True(Text("Classic/Popup/Normal/Message") == "Boom" && LastSound == "errorSound");
            // The error closes by itself, and 3.3 seconds later the success message has taken its
            // place.
            Host.Run(3.3f);
            Assert.True(Text("Classic/Popup/Normal/Message") == "✔ Saved" && LastSound == "successSound");
            // Close moves on to the DJ popup, which uses its own panel instead of the normal one
            // and plays the sound named by its last argument.
            Do(run, "click " + L + "Classic/Popup/Close");
            Assert.True(Active("Classic/Popup/DJ") && !Active("Classic/Popup/Normal") && LastSound == "djWarningSound");
            Assert.Equal("Live|Radio One|Tonight|Big show", string.Join("|", Text("Classic/Popup/DJ/Type"), Text("Classic/Popup/DJ/Station"), Text("Classic/Popup/DJ/Title"), Text("Classic/Popup/DJ/Message")));
            // Close plus 0.5 seconds brings the event popup, then the localized info, whose key
            // resolves to its English text.
            popups.Close();
            Host.Run(0.5f);
            Assert.True(Active("Classic/Popup/Event") && Text("Classic/Popup/Event/Location") == "Hall" && LastSound == "infoSound");
            popups.Close();
            Host.Run(0.5f);
            Assert.Equal("Highest rank reached", Text("Classic/Popup/Normal/Message"));
            // The info closes by itself, and the localized error that follows plays the error
            // sound.
            Host.Run(3.5f);
            Assert.True(Text("Classic/Popup/Normal/Message") == "Please create a profile first." && LastSound == "errorSound");
            popups.Close();
            Host.Run(0.5f);
            // Once the queue is empty, the popup object is turned off.
            Assert.False(Active("Classic/Popup"));

            // Counting one-shots before and after shows that, once muted, the popup plays nothing,
            // and the mute is saved as 0 under POPUP_SOUND_ENABLED.
            int played = Get<AudioSource>("Canvas/Popups").PlayedOneShots.Count;
            Do(run, "click Canvas/Popups/ToggleSound", 0f);
            popups.ShowInfo("Quiet");
            Host.Run(0.5f);
            Assert.True(Text("Classic/Popup/Normal/Message") == "Quiet" && PlayerPrefs.GetInt("POPUP_SOUND_ENABLED") == 0);
            Assert.Equal(played, Get<AudioSource>("Canvas/Popups").PlayedOneShots.Count);

            // An event left showing in a layout does not stay beside a later achievement there.
            popups.Close();
            Host.Run(0.5f);
            // The event popup is shown in Classic and closed while Neon is current. After
            // switching back, the achievement must not appear beside Classic's old event panel;
            // the message argument dumps the popup tree when the check fails.
            popups.ShowEvent("Quiz", "Studio", "21:00", "");
            Host.Run(0.5f);
            Do(run, "click " + L + "Classic/Next", 1f);
            popups.Close();
            Do(run, "click " + L + "Neon/Previous", 1f);
            popups.ShowAchievement(null, "Won", "A prize");
            Host.Run(1f);
            Assert.True(Active("Classic/Popup/Achievement") && !Active("Classic/Popup/Event"), run.Do("show " + L + "Classic/Popup"));
        }

        [Fact]
        public void AchievementsKeepProgressUnlockWithTheirPopupAndFollowStatisticAndAllOthersRules()
        {
            using AppRun run = Boot("{\"PROFILE_CREATED\":1}");
            AchievementSystem a = AchievementSystem.Instance;
            Do(run, "click " + L + "Classic/Next");
            Assert.True(a.IsUnlocked("LAYOUT_SWITCH1") && a.GetProgress("LAYOUT_SWITCH50") == 1);
            Assert.Equal("New look", Text("Neon/Popup/Achievement/Title"));
            // Starting from 1: AddProgressOnce counts only once per id (2), AddUniqueProgress
            // counts each distinct key once, a and b (4), and AddProgress 10 gives 14.
            a.AddProgressOnce("LAYOUT_SWITCH50");
            a.AddProgressOnce("LAYOUT_SWITCH50");
            a.AddUniqueProgress("LAYOUT_SWITCH50", "a");
            a.AddUniqueProgress("LAYOUT_SWITCH50", "a");
            a.AddUniqueProgress("LAYOUT_SWITCH50", "b");
            a.AddProgress("LAYOUT_SWITCH50", 10);
            Assert.Equal(14, PlayerPrefs.GetInt("ACH_PROGRESS_LAYOUT_SWITCH50"));
            // Setting the progress to the target of 50 unlocks the achievement.
            a.SetProgress("LAYOUT_SWITCH50", 50);
            a.UnlockAchievement("WELCOME");
            // A StationsPlayed of 4 does not reach STATIONS5; one more makes 5 and unlocks it.
            StatsManager.Instance.AddStat(StatType.StationsPlayed, 4);
            Assert.False(a.IsUnlocked("STATIONS5"));
            StatsManager.Instance.AddStat(StatType.StationsPlayed);
            Assert.True(a.IsUnlocked("LAYOUT_SWITCH50") && a.IsUnlocked("WELCOME") && a.IsUnlocked("STATIONS5"));
            // COLLECTOR is still locked here and is stored as 1 under ACH_COLLECTOR once the
            // remaining achievements below are unlocked.
            Assert.False(a.IsUnlocked("COLLECTOR"));
            foreach (string radio in new[] { "ALL_RADIOS", "RADIO_PLAYS10", "SUNRISE10" })
            {
                a.UnlockAchievement(radio);
            }
            a.SetProgress("LAYOUT_SWITCH150", 150);
            Assert.Equal(1, PlayerPrefs.GetInt("ACH_COLLECTOR"));

            // Resetting one achievement clears its unlock, its once-marker and its progress.
            a.ResetAchievement("LAYOUT_SWITCH50");
            Assert.False(a.IsUnlocked("LAYOUT_SWITCH50") || PlayerPrefs.HasKey("ACH_ONCE_LAYOUT_SWITCH50"));
            Assert.Equal(0, a.GetProgress("LAYOUT_SWITCH50"));
            a.ResetAllAchievements();
            Assert.False(a.IsUnlocked("COLLECTOR") || a.IsUnlocked("WELCOME"));
        }

        [Fact]
        public void WithoutProfileOnlyBootstrapAchievementsCountAndAProfileMadeLaterLetsStatisticsUnlock()
        {
            using AppRun run = Boot();
            // With no profile, progress of 60 does not unlock LAYOUT_SWITCH50 and the statistic is
            // not stored, yet WELCOME still unlocks.
            AchievementSystem.Instance.AddProgress("LAYOUT_SWITCH50", 60);
            AchievementSystem.Instance.UnlockAchievement("WELCOME");
            StatsManager.Instance.AddStat(StatType.StationsPlayed, 5);
            Assert.True(AchievementSystem.Instance.IsUnlocked("WELCOME"));
            Assert.False(AchievementSystem.Instance.IsUnlocked("LAYOUT_SWITCH50") || PlayerPrefs.HasKey("STAT_StationsPlayed"));
            // Setting the key mid-run is enough: the first 5 was never stored, so the next AddStat
            // of 5 gives 5 and unlocks STATIONS5.
            PlayerPrefs.SetInt("PROFILE_CREATED", 1);
            StatsManager.Instance.AddStat(StatType.StationsPlayed, 5);
            Assert.True(AchievementSystem.Instance.IsUnlocked("STATIONS5"));
        }

        [Fact]
        public void AnAchievementAtStartShowsOnceTheLayoutIsThereAndLaterPopupsStillFollow()
        {
            using AppRun run = Boot("{\"PROFILE_CREATED\":1,\"STAT_StationsPlayed\":5}");
            Assert.True(AchievementSystem.Instance.IsUnlocked("STATIONS5"));
            Assert.Equal("Channel surfer", Text("Classic/Popup/Achievement/Title"));
            Host.Run(3f);
            ErrorPopupUI.Instance.ShowError("Later");
            Host.Run(0.5f);
            Assert.Equal("Later", Text("Classic/Popup/Normal/Message"));
        }

        [Fact]
        public void StatisticsAddSetReadAndResetPerTypeWhenAProfileExists()
        {
            using AppRun run = Boot();
            StatsManager s = StatsManager.Instance;
            // Without a profile, SetStat is ignored and the value reads back as 0.
            s.SetStat(StatType.SongRequests, 3);
            Assert.Equal(0, s.GetStat(StatType.SongRequests));
            PlayerPrefs.SetInt("PROFILE_CREATED", 1);
            // 1 + 4 is stored as 5, so HasReached is true at 5 and false at 6.
            s.AddStat(StatType.SongRequests);
            s.AddStat(StatType.SongRequests, 4);
            s.SetStat(StatType.StationsPlayed, 2);
            Assert.True(PlayerPrefs.GetInt("STAT_SongRequests") == 5 && s.GetStat(StatType.StationsPlayed) == 2);
            Assert.True(s.HasReached(StatType.SongRequests, 5) && !s.HasReached(StatType.SongRequests, 6));
            // ResetStatistic clears only its own type, and ResetAllStatistics removes the stored
            // keys.
            s.ResetStatistic(StatType.SongRequests);
            Assert.True(s.GetStat(StatType.SongRequests) == 0 && s.GetStat(StatType.StationsPlayed) == 2);
            s.ResetAllStatistics();
            Assert.False(PlayerPrefs.HasKey("STAT_StationsPlayed"));
        }

        [Fact]
        public void DraggingAKnobChangesItsValueFillRotationLabelAndBarAndFiresItsEvent()
        {
            using AppRun run = Boot();
            const string K = "Canvas/Audio/VolumeKnob";
            Knob knob = Get<Knob>(K);
            float reported = -1f;
            knob.OnValueChanged.AddListener(v => reported = v);
            // After the two drags the knob value is 0.7, and the listener got the same value.
            run.Run("drag " + K + " -0.1 0.3");
            Do(run, "drag " + K + " -0.1 0.3", 0.1f);
            Assert.Equal(0.7f, knob.getKnobValue(), 2);
            Assert.Equal(knob.getKnobValue(), reported);
            // Full value fills 270 of 360 degrees, so 0.7 fills 0.7 × 270 / 360 = 0.525; the
            // control's 306 degrees is −54 read back in the 0 to 360 range.
            Assert.Equal(0.7f * 270f / 360f, Go(K + "/Knob_fill").GetComponent<Image>().fillAmount, 0.01f);
            Assert.Equal(360f - 54f, Go(K + "/Knob_control").transform.rotation.eulerAngles.z, 0.5f);
            // The label shows the value as a whole percentage, and the bar takes the raw value.
            Assert.Equal("70", Text(K + "/Value"));
            Assert.Equal(0.7f, Go(K + "/Bar").GetComponent<Image>().fillAmount, 2);

            // After leaving, mouse movement with the button held no longer turns the knob.
            Do(run, "leave " + K, 0f);
            Input.SetAxis("Mouse Y", 1f);
            Input.SetMouseButton(0, true);
            Host.Run(0.2f);
            Assert.Equal(0.7f, knob.getKnobValue(), 2);
        }

        [Fact]
        public void AudioControllerSendsVolumePitchPanMuteAndLoopToItsSourceAndTheMasterWithLabelsAndSavedValues()
        {
            using AppRun run = Boot();
            const string A = "Canvas/Audio/";
            AudioSource player = Get<AudioSource>(A + "Player");
            AudioSource popup = Get<AudioSource>("Canvas/Popups");
            // Volume 0.4 and pan 0.5 pass through unchanged, a pitch slider of 0.6 gives a pitch
            // of 2, and every setting reaches both the player and the popup source.
            Do(run, "slide " + A + "VolumeSlider 0.4");
            Do(run, "slide " + A + "PitchSlider 0.6");
            Do(run, "slide " + A + "PanSlider 0.5");
            Do(run, "toggle " + A + "Mute");
            Do(run, "toggle " + A + "Loop");
            foreach (AudioSource s in new[] { player, popup })
            {
                Assert.True(s.volume == 0.4f && s.panStereo == 0.5f && s.mute && s.loop);
                Assert.Equal(2f, s.pitch, 3);
            }
            // The −1 to 1 pan is shown from 0 to 100 percent, so 0.5 becomes (0.5 + 1) / 2 = 75%,
            // which matches the pan knob's 0.75.
            Assert.Equal("40%|200%|75%", string.Join("|", Get<Text>(A + "VolumeText").text, Get<Text>(A + "PitchText").text, Get<Text>(A + "PanText").text));
            Assert.Equal(0.5f, Get<Slider>(A + "PanSlider").value);
            Assert.Equal(0.75f, Get<Knob>(A + "PanKnob").getKnobValue());
            Do(run, "drag " + A + "PanKnob -0.1 0.5");
            Assert.Equal(0f, player.panStereo, 2);

            // After a restart the volume, mute and knob-set pan come back, and the pitch slider's
            // value is kept under MasterPitch.
            run.RestartToMain(0f);
            Host.Run(0.2f);
            player = Get<AudioSource>(A + "Player");
            Assert.True(player.volume == 0.4f && player.mute && PlayerPrefs.GetFloat("MasterPitch") == 0.6f);
            Assert.Equal(0f, player.panStereo, 2);
        }
    }
}
