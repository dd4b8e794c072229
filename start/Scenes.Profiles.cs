/*
 * Builds the profile UI and its helpers, all sharing one avatar sprite array. These are
 * ProfileManager's login and main screens, one ProfileUIGroup per layout made by BuildLayouts, the
 * achievement list, detail and trigger controls, the language examples, and three more profile
 * components under ProfileSystems. Counted attaches an AchievementTrigger to a control so that
 * using it adds progress to an achievement. WiredClick hooks a button to a named method through
 * SendMessage when it wakes. ChatGuests keeps a name-to-Player dictionary and adds or removes
 * remote players in LocalGameServer's room as its public methods are called. BuildProfiles has to
 * run after BuildLayouts, because it reads the LayoutManager's layouts from the canvas.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using I2.Loc;
using KnobUI;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Four localization terms go to the LocalizedDropdown on every dropdown that Gender
        /// builds.
        /// </summary>
        private static readonly string[] GenderTerms = { "Male", "Female", "Divers", "notyourbusiness" };

        /// <summary>
        /// The profile under Canvas/Profile: the login screen, the main screen (chat connect, user list,
        /// achievement list and detail with their triggers) and the language examples; a profile group in
        /// every layout (Canvas/Layouts/name/Profile); the other profile screens under
        /// Canvas/ProfileSystems; the root "Guests" stands in for the other people in the chat.
        /// </summary>
        private static void BuildProfiles(GameObject canvas, GameObject world)
        {
            // One array is shared by ProfileManager and the three components under ProfileSystems,
            // and its length, four here, also sets how many buttons AvatarButtons makes.
            Sprite[] avatars = { Placeholders.Sprite("Avatar1"), Placeholders.Sprite("Avatar2"), Placeholders.Sprite("Avatar3"), Placeholders.Sprite("Avatar4") };
            ProfileManager profile = Ui.Add<ProfileManager>("Profile", canvas.transform);
            profile.avatarOptions = avatars;
            // The avatar button prefab gets a Button and then an Image on the same object.
            profile.avatarButtonPrefab = Host.Prefab("AvatarButton").AddComponent<Button>();
            profile.avatarButtonPrefab.gameObject.AddComponent<Image>();

            Transform login = Ui.Obj("Login", profile.transform).transform;
            profile.loginScreen = login.gameObject;
            profile.usernameInput = Ui.Add<TMP_InputField>("Name", login);
            profile.ageInput = Ui.Add<TMP_InputField>("Age", login);
            profile.dutyTimeInput = Ui.Add<TMP_InputField>("DutyTime", login);
            profile.genderDropdown = Gender(login);
            profile.avatarPreview = Ui.Add<Image>("Avatar", login);
            // The login screen doubles as a ProfileUIGroup with only an avatar button container
            // set.
            ProfileUIGroup grid = login.gameObject.AddComponent<ProfileUIGroup>();
            grid.avatarButtonContainers = new[] { Ui.Obj("Avatars", login).transform };
            // Create and Skip both trigger WELCOME with TriggerMode.Single instead of Counted's
            // defaults.
            profile.createProfileButton = Counted<Button>("Create", login, "WELCOME", AchievementTrigger.TriggerMode.Single);
            profile.skipButton = Counted<Button>("Skip", login, "WELCOME", AchievementTrigger.TriggerMode.Single);
            // The login group comes first, then one group per layout. With the three layouts from
            // BuildLayouts, profile.layouts has four entries and index 0 is the login group.
            var groups = new List<ProfileUIGroup> { grid };
            // Passing true lets GetComponentInChildren find the manager even on an inactive
            // object; if BuildLayouts had not run, it would return null and reading layouts would
            // throw.
            foreach (GameObject layout in canvas.GetComponentInChildren<LayoutManager>(true).layouts)
            {
                groups.Add(ProfileGroup(layout.transform));
            }
            profile.layouts = groups.ToArray();

            Transform main = Ui.Obj("Main", profile.transform).transform;
            profile.mainScreen = main.gameObject;
            PlayerSetup chat = Ui.Add<PlayerSetup>("Chat", main);
            Ui.Set(chat, "currentPlayerNameText", Ui.Tmp("Name", chat.transform));
            Ui.Set(chat, "currentAvatarImage", Ui.Add<Image>("Avatar", chat.transform));
            Ui.Button("Connect", chat.transform, chat.ConnectToChat);

            // The entry prefab carries its own name text and avatar image; UserListUI receives it
            // along with the Online count text and a Content parent.
            UserListEntry entry = Host.Prefab("UserEntry").AddComponent<UserListEntry>();
            Ui.Set(entry, "userNameText", Ui.Tmp("Name", entry.transform));
            Ui.Set(entry, "avatarImage", Ui.Add<Image>("Avatar", entry.transform));
            UserListUI users = Ui.Add<UserListUI>("Users", main);
            Ui.Set(users, "onlineCountText", Ui.Tmp("Online", users.transform));
            Ui.Set(users, "contentRoot", Ui.Obj("Content", users.transform).transform);
            Ui.Set(users, "userEntryPrefab", entry);

            BuildAchievementScreens(main);
            BuildLanguage(profile.transform);
            // ProfileSystems is a second child of the canvas, beside Profile, and gets the same
            // avatar array.
            BuildProfileSystems(Ui.Obj("ProfileSystems", canvas.transform).transform, avatars);
            // Guests is a root object, and its ChatGuests methods take names as strings.
            Ui.Add<ChatGuests>("Guests");
        }

        private static TMP_Dropdown Gender(Transform parent)
        {
            // The dropdown's caption is a TMP Label child, and its LocalizedDropdown gets
            // GenderTerms.
            TMP_Dropdown gender = Ui.Add<TMP_Dropdown>("Gender", parent);
            gender.captionText = Ui.Tmp("Label", gender.transform);
            Ui.Set(gender.gameObject.AddComponent<LocalizedDropdown>(), "localizationTerms", GenderTerms);
            return gender;
        }

        private static ProfileUIGroup ProfileGroup(Transform layout)
        {
            // Each field gets a one-element array holding a control created here; the Save, Reset
            // and Delete buttons get no listeners in this method.
            ProfileUIGroup g = Ui.Add<ProfileUIGroup>("Profile", layout);
            Transform t = g.transform;
            g.usernameInputs = new[] { Ui.Add<TMP_InputField>("Name", t) };
            g.ageInputs = new[] { Ui.Add<TMP_InputField>("Age", t) };
            g.dutyTimeInputs = new[] { Ui.Add<TMP_InputField>("DutyTime", t) };
            g.genderDropdowns = new[] { Gender(t) };
            g.usernameTexts = new TMP_Text[] { Ui.Tmp("NameText", t) };
            g.ageTexts = new TMP_Text[] { Ui.Tmp("AgeText", t) };
            g.genderTexts = new TMP_Text[] { Ui.Tmp("GenderText", t) };
            g.dutyTimeTexts = new TMP_Text[] { Ui.Tmp("DutyText", t) };
            g.selectedAvatarPreviews = new[] { Ui.Add<Image>("Preview", t) };
            g.avatarButtonContainers = new[] { Ui.Obj("Avatars", t).transform };
            g.currentAvatarDisplays = new[] { Ui.Add<Image>("Avatar", t) };
            g.saveProfileButtons = new[] { Ui.Button("Save", t) };
            g.resetButtons = new[] { Ui.Button("Reset", t) };
            g.deleteProfileButtons = new[] { Ui.Button("Delete", t) };
            return g;
        }

        /// <summary>A control whose use adds progress to an achievement (the demo controls count towards LAYOUT_SWITCH150).</summary>
        private static T Counted<T>(string name, Transform parent, string id = "LAYOUT_SWITCH150", AchievementTrigger.TriggerMode mode = AchievementTrigger.TriggerMode.Repeat) where T : Component
        {
            // Buttons come from Ui.Button rather than Ui.Add. The double cast through Component is
            // needed because a generic T cannot be converted to Button directly.
            T control = typeof(T) == typeof(Button) ? (T)(Component)Ui.Button(name, parent) : Ui.Add<T>(name, parent);
            // Ui.Set returns the trigger, so the calls chain: achievementID first, then mode. With
            // the defaults, a control counts towards LAYOUT_SWITCH150 in Repeat mode.
            Ui.Set(Ui.Set(control.gameObject.AddComponent<AchievementTrigger>(), "achievementID", id), "mode", mode);
            return control;
        }

        /// <summary>
        /// Main/AchievementsButton opens Main/Achievements: the list (a row's click opens the detail),
        /// the detail, and controls that count towards an achievement; opening the screen counts too.
        /// </summary>
        private static void BuildAchievementScreens(Transform main)
        {
            // The row prefab uses the Image on its own object as its icon, with TMP title and
            // description texts and a Locked child as its overlay.
            AchievementItemUI row = Host.Prefab("Achievement").AddComponent<AchievementItemUI>();
            Ui.Set(row, "icon", row.gameObject.AddComponent<Image>());
            Ui.Set(row, "title", Ui.Tmp("Title", row.transform));
            Ui.Set(row, "description", Ui.Tmp("Description", row.transform));
            Ui.Set(row, "lockedOverlay", Ui.Obj("Locked", row.transform));
            // The Button is added before WiredClick because WiredClick looks it up in Awake, which
            // can run as soon as the component is added to an active object.
            row.gameObject.AddComponent<Button>();
            // target and method are stored as fields. A copy made by Instantiate refers to its own
            // AchievementItemUI, so clicking that copy calls OnClick on the copy.
            WiredClick click = row.gameObject.AddComponent<WiredClick>();
            click.target = row;
            click.method = nameof(AchievementItemUI.OnClick);

            AchievementListUI list = Ui.Add<AchievementListUI>("Achievements", main, false);
            Ui.Set(list, "achievementPrefab", row);
            Ui.Set(list, "content", Ui.Obj("Content", list.transform).transform);
            // The list carries two triggers for LAYOUT_SWITCH150: one with source OnEnable, and
            // one with source Start in Single mode.
            Ui.Set(Ui.Set(list.gameObject.AddComponent<AchievementTrigger>(), "achievementID", "LAYOUT_SWITCH150"), "triggerSource", AchievementTrigger.TriggerSource.OnEnable);
            Ui.Set(Ui.Set(Ui.Set(list.gameObject.AddComponent<AchievementTrigger>(), "achievementID", "LAYOUT_SWITCH150"), "triggerSource", AchievementTrigger.TriggerSource.Start), "mode", AchievementTrigger.TriggerMode.Single);
            // AchievementsButton shows the list, and the Close button inside it hides it; each
            // show enables the list's object again.
            Ui.Button("AchievementsButton", main, () => list.gameObject.SetActive(true));
            Ui.Button("Close", list.transform, () => list.gameObject.SetActive(false));

            // The detail is a child of the list, so it is inactive whenever the list's object is.
            AchievementDetailUI detail = Ui.Add<AchievementDetailUI>("Detail", list.transform);
            foreach (string field in new[] { "title", "description", "progress", "status" })
            {
                // Each field name with its first letter raised names the text object, so progress
                // becomes Progress, and the field of the same name gets that text.
                Ui.Set(detail, field, Ui.Tmp(char.ToUpperInvariant(field[0]) + field.Substring(1), detail.transform));
            }
            Ui.Set(detail, "progressBar", Ui.Add<Slider>("Bar", detail.transform));

            Transform t = Ui.Obj("Triggers", list.transform).transform;
            // Seven controls count towards LAYOUT_SWITCH150 with the Repeat default.
            Counted<Button>("Button", t);
            Counted<Toggle>("Toggle", t);
            Counted<Slider>("Slider", t);
            // Counted returns the dropdown, so its two options are added in the same expression.
            Counted<TMP_Dropdown>("Dropdown", t).AddOptions(new List<string> { "One", "Two" });
            Counted<TMP_InputField>("Input", t);
            Counted<Scrollbar>("Scrollbar", t);
            ScrollRect scroll = Counted<ScrollRect>("ScrollView", t);
            // The scroll view moves with its scrollbar, as the engine's ScrollRect does with its verticalScrollbar.
            Ui.Add<Scrollbar>("Bar", scroll.transform).onValueChanged.AddListener(v => scroll.onValueChanged.Invoke(new Vector2(0f, v)));
            // The knob instead gets a KnobAchievementTrigger, with only its achievementID set.
            Knob knob = Ui.Add<Knob>("Knob", t);
            Ui.Set(knob.gameObject.AddComponent<KnobAchievementTrigger>(), "achievementID", "LAYOUT_SWITCH150");
        }

        /// <summary>Language buttons, the language log, a callback that fills in a colour and global parameters.</summary>
        private static void BuildLanguage(Transform profile)
        {
            // LanguageDebug and GlobalParametersExample are added to the same object as the
            // language component.
            Example_ChangeLanguage language = Ui.Add<Example_ChangeLanguage>("Language", profile);
            LanguageDebug debug = language.gameObject.AddComponent<LanguageDebug>();
            language.gameObject.AddComponent<GlobalParametersExample>();
            Ui.Button("English", language.transform, language.SetLanguage_English);
            // German goes through SetLanguage with the language name, while English and French use
            // the component's own methods.
            Ui.Button("German", language.transform, () => language.SetLanguage("German"));
            Ui.Button("French", language.transform, language.SetLanguage_French);
            Ui.Button("Debug", language.transform, debug.TestLanguage);

            Localize color = Ui.Tmp("PlayerColor", language.transform).gameObject.AddComponent<Localize>();
            // mTerm is set by field name, and the CallbackNotification on the same object handles
            // LocalizeEvent.
            Ui.Set(color, "mTerm", "Example/PlayerColor");
            color.LocalizeEvent.AddListener(color.gameObject.AddComponent<CallbackNotification>().OnModifyLocalization);
            // Winner gets a Localize with its term and no callback.
            Ui.Set(Ui.Tmp("Winner", language.transform).gameObject.AddComponent<Localize>(), "mTerm", "Example/Winner");
        }

        /// <summary>The other profile screens: CompleteProfileSystem, AdvancedProfileManager and LoginScreenManager.</summary>
        private static void BuildProfileSystems(Transform parent, Sprite[] avatars)
        {
            // This local helper captures avatars and makes one button per avatar, numbered from 1,
            // so four avatars give Avatar1 to Avatar4.
            Button[] AvatarButtons(Transform t)
            {
                var buttons = new Button[avatars.Length];
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i] = Ui.Button("Avatar" + (i + 1), t);
                }
                return buttons;
            }

            CompleteProfileSystem complete = Ui.Add<CompleteProfileSystem>("Complete", parent);
            Transform login = Ui.Obj("Login", complete.transform).transform;
            Transform main = Ui.Obj("Main", complete.transform).transform;
            complete.loginScreen = login.gameObject;
            complete.mainAppScreen = main.gameObject;
            complete.avatarOptions = avatars;
            // Every list field gets a one-element array; login and main are separate children of
            // Complete, and the display fields sit under main.
            complete.usernameInputs = new[] { Ui.Add<TMP_InputField>("Name", login) };
            complete.ageInputs = new[] { Ui.Add<TMP_InputField>("Age", login) };
            complete.dutyTimeInputs = new[] { Ui.Add<TMP_InputField>("DutyTime", login) };
            complete.genderDropdowns = new[] { Gender(login) };
            complete.selectedAvatarPreviews = new[] { Ui.Add<Image>("Avatar", login) };
            complete.avatarButtons = AvatarButtons(login);
            complete.saveButtons = new[] { Ui.Button("Save", login) };
            complete.skipButton = Ui.Button("Skip", login);
            complete.displayUsernames = new TMP_Text[] { Ui.Tmp("Name", main) };
            complete.displayAges = new TMP_Text[] { Ui.Tmp("Age", main) };
            complete.displayGenders = new TMP_Text[] { Ui.Tmp("Gender", main) };
            complete.displayDutyTimes = new TMP_Text[] { Ui.Tmp("DutyTime", main) };
            complete.displayAvatars = new[] { Ui.Add<Image>("Avatar", main) };
            complete.editProfileButtons = new[] { Ui.Button("Edit", main) };
            complete.resetProfileButtons = new[] { Ui.Button("Reset", main) };

            // AdvancedProfileManager and LoginScreenManager each get avatar buttons under their
            // own object, plus a Reset button bound to ResetProfile.
            AdvancedProfileManager advanced = Ui.Add<AdvancedProfileManager>("Advanced", parent);
            advanced.avatarOptions = avatars;
            advanced.usernameInput = Ui.Add<TMP_InputField>("Name", advanced.transform);
            advanced.selectedAvatarPreview = Ui.Add<Image>("Avatar", advanced.transform);
            advanced.avatarButtons = AvatarButtons(advanced.transform);
            advanced.saveButton = Ui.Button("Save", advanced.transform);
            advanced.galleryButton = Ui.Button("Gallery", advanced.transform);
            advanced.displayUsername = Ui.Tmp("DisplayName", advanced.transform);
            advanced.displayAvatar = Ui.Add<Image>("DisplayAvatar", advanced.transform);
            Ui.Button("Reset", advanced.transform, advanced.ResetProfile);

            LoginScreenManager simple = Ui.Add<LoginScreenManager>("Simple", parent);
            simple.avatarOptions = avatars;
            simple.usernameInput = Ui.Add<TMP_InputField>("Name", simple.transform);
            simple.selectedAvatarPreview = Ui.Add<Image>("Avatar", simple.transform);
            // LoginScreenManager takes Images, so each avatar button is mapped to the Image on its
            // own object, keeping the avatar order.
            simple.avatarButtons = System.Array.ConvertAll(AvatarButtons(simple.transform), b => b.GetComponent<Image>());
            simple.saveButton = Ui.Button("Save", simple.transform);
            simple.displayUsername = Ui.Tmp("DisplayName", simple.transform);
            simple.displayAvatar = Ui.Add<Image>("DisplayAvatar", simple.transform);
            Ui.Button("Reset", simple.transform, simple.ResetProfile);
        }
    }

    /// <summary>
    /// A button's OnClick wired in the inspector to a method of its own prefab: Instantiate keeps it in
    /// the copy, where listeners added in code are not copied.
    /// </summary>
    public sealed class WiredClick : MonoBehaviour
    {
        /// <summary>
        /// target is the component whose GameObject receives the message, and method is the method
        /// name sent.
        /// </summary>
        public MonoBehaviour target;
        public string method;

        /// <summary>
        /// target and method are read at click time, not in Awake, so they can be set after the
        /// component is added. SendMessage calls the named method on every MonoBehaviour of
        /// target's GameObject.
        /// </summary>
        private void Awake() => GetComponent<Button>().onClick.AddListener(() => target.SendMessage(method));
    }

    /// <summary>
    /// The other people in the chat room (there is no network here), typed as `call Guests Join name`,
    /// `JoinDJ name`, `Leave name`, and `Limit n` for the size of a room that a guest opens.
    /// </summary>
    public sealed class ChatGuests : MonoBehaviour
    {
        /// <summary>
        /// Every guest goes into this one room.
        /// </summary>
        private const string Room = "RadioRoom";

        /// <summary>
        /// The dictionary maps nick names to players. A repeated name replaces the stored player,
        /// so a later Leave removes only the most recent one from LocalGameServer.
        /// </summary>
        private readonly Dictionary<string, Player> guests = new Dictionary<string, Player>();
        /// <summary>
        /// This is the room size passed when a guest opens the room, and it stays 0 until Limit is
        /// called.
        /// </summary>
        private byte limit;

        public void Join(string nickName) => Add(nickName, false);

        public void JoinDJ(string nickName) => Add(nickName, true);

        /// <summary>
        /// In the default unchecked context, the byte cast keeps the low eight bits, so 300 becomes
        /// 44.
        /// </summary>
        public void Limit(int players) => limit = (byte)players;

        public void Leave(string nickName)
        {
            // Remove with out hands back the stored player; an unknown name does nothing.
            if (guests.Remove(nickName, out Player player))
            {
                LocalGameServer.RemoveRemotePlayer(player);
            }
        }

        private void Add(string nickName, bool isDJ)
        {
            // DJs get #FFAA00 and others #33AAFF. AvatarIndex is the stored count plus one, so
            // with A and B stored as 1 and 2, leaving A and then joining C gives C the index 2,
            // the same as B.
            var properties = new Hashtable { ["NameColor"] = isDJ ? "#FFAA00" : "#33AAFF", ["IsDJ"] = isDJ, ["AvatarIndex"] = guests.Count + 1 };
            Player player = LocalGameServer.AddRemotePlayer(Room, nickName, properties, limit);
            // A null result stores nothing, so a later Leave for that name does nothing.
            if (player == null)
            {
                Debug.Log("The room is full: " + nickName + " stays outside.");
                return;
            }
            guests[nickName] = player;
        }
    }
}
