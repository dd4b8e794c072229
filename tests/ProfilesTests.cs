/*
 * Drives the profile-related screens through path-based UI commands (type, pick, click, toggle,
 * slide, call) and checks the resulting texts, sprites, active flags, scales and PlayerPrefs
 * values. Each test opens an app run with Main, sometimes seeded with stored preferences written
 * as a JSON object, and disposes it through using. Several tests call RestartToMain so that values
 * saved in one start are checked as loaded in the next. The small helpers below keep each
 * assertion on one line by turning a scene path into the value under test.
 */
using I2.Loc;
using Photon.Pun;

namespace Tests
{
    /// <summary>Profiles, the other profile screens, language, achievement screens, chat connect and the user list.</summary>
    public class ProfilesTests
    {
        /// <summary>
        /// Scene path prefixes: M is nested inside P, while L and S are separate roots, so a path
        /// like M + "Chat/Name" expands to "Canvas/Profile/Main/Chat/Name".
        /// </summary>
        private const string P = "Canvas/Profile/", M = P + "Main/", L = "Canvas/Layouts/", S = "Canvas/ProfileSystems/";

        /// <summary>
        /// Runs the commands one after another with the same 0.1f argument, so a later command sees
        /// the state left by the earlier ones; an empty list runs nothing.
        /// </summary>
        private static void Do(AppRun run, params string[] commands)
        {
            foreach (string c in commands)
            {
                run.Run(c, 0.1f);
            }
        }

        private static string Input(string path) => Get<TMP_InputField>(path).text;

        private static string Sprite(string path) => Get<Image>(path).sprite.name;

        private static bool Active(string path) => Find(path).activeSelf;

        /// <summary>
        /// Only the x component is read; the avatar tests expect 1.2 for the selected avatar and 1
        /// for every other one.
        /// </summary>
        private static float Scale(string path) => Find(path).transform.localScale.x;

        /// <summary>Clicks the n-th of the generated buttons (they share one name).</summary>
        private static void ClickChild(string path, int index) => Find(path).transform.GetChild(index).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void CreatingAProfileOnTheLoginScreenOpensTheMainScreenAndTheNextStartLogsIn()
        {
            using AppRun run = Main();
            // A fresh run with no stored profile must start on the login screen.
            Assert.True(Active(P + "Login") && !Active(P + "Main"));
            // Gender index 1 is later shown as "Female", and the date stored is today's, which
            // yields "0 days on duty".
            Do(run, "type " + P + "Login/Name Mia", "type " + P + "Login/Age 31", "type " + P + "Login/DutyTime 2y", "pick " + P + "Login/Gender 1");
            // Child index 2 is saved as AVATAR 2 and shown as sprite "Avatar3", so sprite names
            // count from one while indices count from zero.
            ClickChild(P + "Login/Avatars", 2);
            Do(run, "click " + P + "Login/Create");
            Assert.True(Active(P + "Main") && !Active(P + "Login") && AchievementSystem.Instance.IsUnlocked("WELCOME"));
            // The stored values are joined with "|" so that a single assertion compares all six
            // keys, including the first login date in yyyy-MM-dd form.
            Assert.Equal("Mia|31|2y|1|2|" + DateTime.Now.ToString("yyyy-MM-dd"), string.Join("|", PlayerPrefs.GetString("USERNAME"), PlayerPrefs.GetString("AGE"),
                PlayerPrefs.GetString("DUTYTIME"), PlayerPrefs.GetInt("GENDER"), PlayerPrefs.GetInt("AVATAR"), PlayerPrefs.GetString("FIRST_LOGIN_DATE")));
            Assert.True(Text(L + "Studio/Profile/GenderText") == "Female" && Text(L + "Studio/Profile/DutyText") == "0 days on duty");

            // After the restart the stored profile alone must open the main screen and fill the
            // chat name, the avatar and the Neon layout.
            run.RestartToMain();
            Assert.True(Active(P + "Main") && !Active(P + "Login"));
            Assert.True(Text(M + "Chat/Name") == "Mia" && Sprite(M + "Chat/Avatar") == "Avatar3" && Text(L + "Neon/Profile/NameText") == "Mia");
        }

        [Fact]
        public void LayoutsChooseAvatarPreviewLiveSaveTheirOwnFieldsResetAndDeleteWithTheChatClosed()
        {
            using AppRun run = Main("{\"PROFILE_CREATED\":1,\"USERNAME\":\"Mia\"}");
            // Choosing an avatar in the Neon layout must update the Classic preview and the Studio
            // avatar at once, before anything is saved.
            ClickChild(L + "Neon/Profile/Avatars", 3);
            Assert.True(Sprite(L + "Classic/Profile/Preview") == "Avatar4" && Sprite(L + "Studio/Profile/Avatar") == "Avatar4");
            Do(run, "type " + L + "Classic/Profile/Name Lena", "pick " + L + "Classic/Profile/Gender 2");
            Assert.True(Text(L + "Studio/Profile/NameText") == "Lena" && Text(L + "Neon/Profile/GenderText") == "Diverse");
            // The live preview must not write to PlayerPrefs; only Save does.
            Assert.Equal("Mia", PlayerPrefs.GetString("USERNAME"));
            Do(run, "click " + L + "Classic/Profile/Save");
            Assert.True(PlayerPrefs.GetString("USERNAME") == "Lena" && PlayerPrefs.GetInt("AVATAR") == 3 && PlayerPrefs.GetInt("GENDER") == 2);
            // Nina is typed but never saved in Classic before switching layout; the Neon Save then
            // must keep "Lena", which shows that each layout saves only its own fields.
            Do(run, "type " + L + "Classic/Profile/Name Nina", "click " + L + "Classic/Next");
            Host.Run(1f);
            Do(run, "click " + L + "Neon/Profile/Save");
            Assert.True(PlayerPrefs.GetString("USERNAME") == "Lena" && Input(L + "Classic/Profile/Name") == "Lena");

            Do(run, "click " + M + "Chat/Connect");
            Assert.True(Active(L + "Neon/Chat") && PhotonNetwork.IsConnected);
            Do(run, "click " + L + "Neon/Profile/Reset");
            Assert.False(Active(L + "Neon/Chat") || PhotonNetwork.IsConnected);
            // The default "x" would come back if the key were missing, so getting "" proves that
            // Reset keeps USERNAME with an empty value, unlike Delete below.
            Assert.True(PlayerPrefs.GetString("USERNAME", "x") == "" && Text(L + "Classic/Profile/NameText") == "" && Active(P + "Main"));

            // Delete is clicked while connected; it must disconnect and remove the profile keys,
            // sending the run back to the login screen.
            Do(run, "click " + M + "Chat/Connect", "click " + L + "Neon/Profile/Delete");
            Assert.False(PhotonNetwork.IsConnected || PlayerPrefs.HasKey("PROFILE_CREATED") || PlayerPrefs.HasKey("AVATAR") || PlayerPrefs.HasKey("FIRST_LOGIN_DATE"));
            Assert.True(Active(P + "Login") && !Active(P + "Main"));
        }

        [Fact]
        public void GenderAndDutyTimeFollowTheLanguageAndCountDays()
        {
            using AppRun run = Main("{\"PROFILE_CREATED\":1,\"GENDER\":1,\"FIRST_LOGIN_DATE\":\"" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd") + "\"}");
            Assert.True(Text(L + "Classic/Profile/GenderText") == "Female" && Text(L + "Classic/Profile/DutyText") == "3 days on duty");
            Do(run, "click " + P + "Language/German");
            Assert.True(Text(L + "Neon/Profile/GenderText") == "Weiblich" && Text(L + "Neon/Profile/DutyText") == "3 Tage im Dienst");
            // Moving the date to yesterday and refreshing by hand checks the German singular form
            // "1 Tag".
            PlayerPrefs.SetString("FIRST_LOGIN_DATE", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            ProfileManager.Instance.RefreshLocalizedTexts();
            Assert.Equal("1 Tag im Dienst", Text(L + "Studio/Profile/DutyText"));
        }

        [Fact]
        public void CompleteProfileSystemSavesSkipsEditsResetsAnimatesTheAvatarAndLogsInByItself()
        {
            const string C = S + "Complete/";
            using AppRun run = Main();
            Assert.True(Active(C + "Login") && !Active(C + "Main"));
            // The quoted name keeps its spaces through the command; the main screen later shows
            // "Tom", so the name is trimmed. Gender index 3 maps to "None of your business".
            Do(run, "type " + C + "Login/Name \"  Tom  \"", "pick " + C + "Login/Gender 3", "click " + C + "Login/Avatar2");
            // The one-second wait after the last avatar click lets the scale animation finish
            // before the scales are compared.
            run.Run("click " + C + "Login/Avatar3");
            Host.Run(1f);
            Assert.True(Scale(C + "Login/Avatar3") == 1.2f && Scale(C + "Login/Avatar2") == 1f && Scale(C + "Login/Avatar1") == 1f);
            Do(run, "click " + C + "Login/Save");
            Assert.True(Active(C + "Main") && !Active(C + "Login"));
            Assert.Equal("Tom|None of your business|Avatar3", Text(C + "Main/Name") + "|" + Text(C + "Main/Gender") + "|" + Sprite(C + "Main/Avatar"));

            run.RestartToMain();
            Host.Run(1f);
            // After the restart the system logs in by itself, and the login avatars are back at
            // scale 1.
            Assert.True(Active(C + "Main") && Input(C + "Login/Name") == "Tom" && Scale(C + "Login/Avatar1") == 1f);
            Do(run, "click " + C + "Main/Edit");
            Assert.True(Active(C + "Login") && !Active(C + "Main"));
            Do(run, "click " + C + "Login/Skip");
            // Skip fills a guest profile: name "Guest", "-" for age and duty time, and the first
            // avatar.
            Assert.Equal("Guest|-|-|Avatar1", Text(C + "Main/Name") + "|" + Text(C + "Main/Age") + "|" + Text(C + "Main/DutyTime") + "|" + Sprite(C + "Main/Avatar"));
            Do(run, "click " + C + "Main/Reset");
            // Reset clears the input and removes PROFILE_CREATED, so the login screen is shown
            // again.
            Assert.True(Active(C + "Login") && Input(C + "Login/Name") == "" && !PlayerPrefs.HasKey("PROFILE_CREATED"));
        }

        [Fact]
        public void AdvancedProfileManagerSavesNameAndAvatarUnderTheProfileKeysLoadsThemAndResets()
        {
            const string A = S + "Advanced/";
            using AppRun run = Main();
            // With nothing stored, the name field starts as "Player".
            Assert.Equal("Player", Input(A + "Name"));
            Do(run, "type " + A + "Name Kai", "click " + A + "Avatar2");
            run.Run("click " + A + "Avatar4");
            Host.Run(1f);
            Assert.True(Scale(A + "Avatar4") == 1.2f && Scale(A + "Avatar2") == 1f && Scale(A + "Avatar1") == 1f);
            Do(run, "click " + A + "Save", "click " + A + "Gallery");
            Assert.True(Text(A + "DisplayName") == "Kai" && Sprite(A + "DisplayAvatar") == "Avatar4" && Logged("Gallery only works on mobile devices."));
            // The fourth avatar is stored as index 3, the same zero-based count used by the sprite
            // names minus one.
            Assert.True(ProfileManager.Instance.GetPlayerName() == "Kai" && ProfileManager.Instance.GetAvatarIndex() == 3);

            run.RestartToMain();
            Assert.True(Input(A + "Name") == "Kai" && Sprite(A + "Avatar") == "Avatar4" && Text(A + "DisplayName") == "Kai");
            Do(run, "click " + A + "Reset");
            Assert.True(Input(A + "Name") == "" && Sprite(A + "Avatar") == "Avatar1" && !PlayerPrefs.HasKey("USERNAME"));
        }

        [Fact]
        public void LoginScreenManagerLoadsSavesABlankNameAsPlayerAndResets()
        {
            const string N = S + "Simple/";
            using AppRun run = Main("{\"USERNAME\":\"Ada\",\"AVATAR\":1}");
            Assert.True(Input(N + "Name") == "Ada" && Text(N + "DisplayName") == "Ada" && Sprite(N + "DisplayAvatar") == "Avatar2");
            // A name of only spaces is saved as "Player"; the "Avatar3" click becomes index 2.
            Do(run, "type " + N + "Name \"  \"", "click " + N + "Avatar3", "click " + N + "Save");
            Assert.True(Text(N + "DisplayName") == "Player" && Sprite(N + "DisplayAvatar") == "Avatar3");
            Assert.True(ProfileManager.Instance.GetPlayerName() == "Player" && ProfileManager.Instance.GetAvatarIndex() == 2);
            Do(run, "click " + N + "Reset");
            // After Reset the input is empty while the display falls back to "Player" and
            // "Avatar1".
            Assert.True(Input(N + "Name") == "" && Text(N + "DisplayName") == "Player" && Sprite(N + "DisplayAvatar") == "Avatar1" && !PlayerPrefs.HasKey("AVATAR"));
        }

        [Fact]
        public void LanguageSwitchesOnlyToKnownLanguagesAndRetranslatesDropdownsCallbacksAndParameters()
        {
            using AppRun run = Main();
            const string G = P + "Language/";
            Assert.True(Text(G + "PlayerColor") == "Your colour is red." && Text(G + "Winner") == "Morgan won, 5 players took part.");
            // French comes between German and Debug, yet the current language stays German, so a
            // switch to an unknown language is ignored; Debug only logs the current one.
            Do(run, "click " + G + "German", "click " + G + "French", "click " + G + "Debug");
            Assert.True(LocalizationManager.CurrentLanguage == "German" && Logged("Current Language = German"));
            Assert.True(Text(G + "PlayerColor") == "Deine Farbe ist rot." && Text(G + "Winner") == "Morgan hat gewonnen, 5 Spieler haben teilgenommen.");
            // The gender dropdown options and its visible label must be retranslated as well, not
            // just plain texts.
            Assert.Equal("Männlich|Weiblich|Divers|Geht dich nichts an", string.Join("|", Get<TMP_Dropdown>(P + "Login/Gender").options.ConvertAll(o => o.text)));
            Assert.Equal("Männlich", Text(P + "Login/Gender/Label"));
        }

        [Fact]
        public void AchievementScreensListEveryAchievementShowDetailsAndCountTheirTriggers()
        {
            const string A = M + "Achievements/", T = A + "Triggers/";
            using AppRun run = Main("{\"PROFILE_CREATED\":1}");
            AchievementSystem system = AchievementSystem.Instance;
            int progress = 0;
            // Runs one command and checks that the LAYOUT_SWITCH150 progress grew by exactly "by",
            // carrying the running total in progress.
            void Counts(string command, int by)
            {
                Do(run, command);
                Assert.Equal(progress += by, system.GetProgress("LAYOUT_SWITCH150"));
            }

            // Opening the achievements screen adds 2 to the count.
            Counts("click " + M + "AchievementsButton", 2);
            Transform content = Find(A + "Content").transform;
            // Nine achievement rows are generated under Content.
            Assert.Equal(9, content.childCount);
            Do(run, "click " + A + "Content/Achievement(Clone)");
            Assert.Equal("Welcome aboard|Start the radio for the first time.|Nicht freigeschaltet|0 / 1", string.Join("|", Text(A + "Detail/Title"), Text(A + "Detail/Description"), Text(A + "Detail/Status"), Text(A + "Detail/Progress")));
            // The fourth row is the one whose detail tracks LAYOUT_SWITCH150; after the button
            // trigger its total is 2 + 1 = 3, shown as "3 / 150" with the bar at 3 of 150.
            ClickChild(A + "Content", 3);
            Counts("click " + T + "Button", 1);
            Assert.True(Text(A + "Detail/Progress") == "3 / 150" && Get<Slider>(A + "Detail/Bar").value == 3f && Get<Slider>(A + "Detail/Bar").maxValue == 150f);
            Counts("toggle " + T + "Toggle", 1);
            Counts("slide " + T + "Slider 0.5", 1);
            // This assignment sits between two checks, and the next check allows only the pick's
            // single count, so a value set from code must not add progress.
            Get<Slider>(T + "Slider").value = 0.2f;
            Counts("pick " + T + "Dropdown 1", 1);
            // Typing alone adds nothing; only submitting the input counts.
            Counts("type " + T + "Input hi", 0);
            Counts("submit " + T + "Input", 1);
            Counts("slide " + T + "Scrollbar 0.3", 1);
            Counts("slide " + T + "ScrollView/Bar 0.6", 1);
            Counts("click " + A + "Close", 0);
            Counts("click " + M + "AchievementsButton", 1);
            // Two drags of the knob may count a varying number of events, so only a range of 3 to
            // 6 is required.
            Do(run, "drag " + T + "Knob 0.5 0.2", "drag " + T + "Knob 0 0.2");
            Assert.InRange(system.GetProgress("LAYOUT_SWITCH150") - progress, 3, 6);
            Assert.Equal($"{system.GetProgress("LAYOUT_SWITCH150")} / 150", Text(A + "Detail/Progress"));

            // Unlocking WELCOME must refresh the list without adding rows: the first row loses its
            // lock mark while the second keeps it.
            system.UnlockAchievement("WELCOME");
            Host.Run(0.1f);
            Assert.True(content.childCount == 9 && !content.GetChild(0).Find("Locked").gameObject.activeSelf && content.GetChild(1).Find("Locked").gameObject.activeSelf);
        }

        [Fact]
        public void ConnectingToChatNeedsANameSetsThePlayerAndOpensTheChatOrShowsWhyNot()
        {
            using AppRun run = Main();
            // Connecting after Skip, with no profile name, must show the popup message and stay
            // disconnected.
            Do(run, "click " + P + "Login/Skip", "click " + M + "Chat/Connect");
            Host.Run(4f);
            Assert.True(Active(M + "Chat") && Text(L + "Classic/Popup/Normal/Message") == "Please create a profile first." && !PhotonNetwork.IsConnected);

            Do(run, "type " + L + "Classic/Profile/Name Ada", "click " + L + "Classic/Profile/Save", "click " + M + "Chat/Connect");
            var props = PhotonNetwork.LocalPlayer.CustomProperties;
            string color = PlayerPrefs.GetString("CHAT_COLOR");
            // The chat colour is stored in PlayerPrefs as a 7-character string like "#112233" and
            // copied into the player properties, along with the DJ flag and avatar index.
            Assert.True(PhotonNetwork.NickName == "Ada" && (string)props["NameColor"] == color && color.Length == 7 && (bool)props["IsDJ"] == false && (int)props["AvatarIndex"] == 0);
            Assert.True(Active(L + "Classic/Chat") && PhotonNetwork.PlayerList.Length == 1);

            // Limiting the room to one guest and letting Zoe join fills it, so Ute stays outside
            // and the next connect fails with the "Game full" reason.
            Do(run, "call Canvas/ChatSession CloseChat", "call Guests Limit 1", "call Guests Join Zoe", "call Guests Join Ute", "click " + M + "Chat/Connect");
            Host.Run(4f);
            Assert.True(Logged("The room is full: Ute stays outside.") && !Active(L + "Classic/Chat"));
            Assert.Equal("Chatraum konnte nicht betreten werden.\n\nGame full", Text(L + "Classic/Popup/Normal/Message"));
            // A failed connect must keep the stored colour in the local player's properties.
            Assert.Equal(color, PhotonNetwork.LocalPlayer.CustomProperties["NameColor"]);
        }

        [Fact]
        public void UserListShowsEveryoneInTheRoomWithMarksColoursAvatarsAndFollowsArrivalsAndDepartures()
        {
            using AppRun run = Main("{\"PROFILE_CREATED\":1,\"USERNAME\":\"Ada\",\"AVATAR\":2,\"CHAT_COLOR\":\"#112233\"}");
            Transform content = Find(M + "Users/Content").transform;
            // A row is read as its name text followed by its avatar sprite name.
            string Row(int i) => content.GetChild(i).Find("Name").GetComponent<TMP_Text>().text + " " + content.GetChild(i).Find("Avatar").GetComponent<Image>().sprite.name;

            Do(run, "call Guests Join Alice", "click " + M + "Chat/Connect");
            Assert.True(Text(M + "Users/Online") == "🎧 Online: 2" && content.childCount == 2);
            // Row 1 is Ada, wrapped in the stored colour with the 👤 mark; AVATAR 2 shows as
            // "Avatar3".
            Assert.Equal("👤 <color=#112233>Ada</color> Avatar3", Row(1));
            Do(run, "call Guests JoinDJ Max");
            // A guest who joins as DJ gets the 📻 mark and the colour #FFAA00.
            Assert.True(Text(M + "Users/Online") == "🎧 Online: 3" && Row(2) == "📻 <color=#FFAA00>Max</color> Avatar3");
            Do(run, "call Guests Leave Alice");
            // After Alice leaves, the list shrinks to two rows and Ada moves up to row 0.
            Assert.True(Text(M + "Users/Online") == "🎧 Online: 2" && content.childCount == 2 && Row(0).Contains("Ada"));
        }
    }
}
