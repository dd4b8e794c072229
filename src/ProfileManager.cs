/*
 * Drives a first-run login screen and any number of ProfileUIGroup layouts from one set of
 * PlayerPrefs keys. Awake makes this the single Instance and collects the layouts. Start then
 * spawns avatar buttons into the layouts, hooks their buttons and live-preview listeners, and lets
 * CheckProfile show the main screen if a profile was created before. Typing in any input pushes a
 * preview into every layout's display texts. CreateProfile or SaveProfileChanges write values to
 * PlayerPrefs, and LoadProfile copies them back into all inputs and displays. Duty time is counted
 * in days from a stored first-login date, and a language change re-renders the translated texts.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static ProfileManager Instance;

    [Header("Screens")]
    public GameObject loginScreen;
    public GameObject mainScreen;

    [Header("Login Inputs")]
    public TMP_InputField usernameInput;
    public TMP_InputField ageInput;
    public TMP_InputField dutyTimeInput;
    public TMP_Dropdown genderDropdown;

    [Header("Login Avatar Preview")]
    public Image avatarPreview;

    [Header("Avatar System")]
    public Button avatarButtonPrefab;
    public Sprite[] avatarOptions;
    private int selectedAvatarIndex = 0;

    [Header("Login Buttons")]
    public Button createProfileButton;
    public Button skipButton;

    [Header("Layouts")]
    public ProfileUIGroup[] layouts;

    // Player prefs keys
    private const string USERNAME = "USERNAME";
    private const string AGE = "AGE";
    private const string DUTYTIME = "DUTYTIME";
    private const string GENDER = "GENDER";
    private const string AVATAR = "AVATAR";
    private const string PROFILE_CREATED = "PROFILE_CREATED";
    private const string FIRST_LOGIN_DATE = "FIRST_LOGIN_DATE";

    /// <summary>
    /// Subscribed while enabled so a language change re-renders the translated duty and gender
    /// texts.
    /// </summary>
    void OnEnable() => I2.Loc.LocalizationManager.OnLocalizeEvent += RefreshLocalizedTexts;
    void OnDisable() => I2.Loc.LocalizationManager.OnLocalizeEvent -= RefreshLocalizedTexts;

    void Awake()
    {
        
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Fills layouts only when none are assigned in the inspector, and includes inactive
        // objects so hidden panels are found too. This must happen before Start, which loops over
        // layouts.
        if (layouts == null || layouts.Length == 0)
        {
            layouts = FindObjectsByType<ProfileUIGroup>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }
    }

    void Start()
    {
        GenerateAvatarButtons();

        if (createProfileButton != null)
            createProfileButton.onClick.AddListener(CreateProfile);

        // Skip runs the same CreateProfile path, so it saves whatever the login inputs hold,
        // possibly empty, and still marks the profile created.
        if (skipButton != null)
            skipButton.onClick.AddListener(CreateProfile);

        RegisterLayoutButtons();
        RegisterLivePreview();

        // Runs last so layout buttons and listeners exist before stored values are loaded into the
        // fields.
        CheckProfile();
    }

    /// <summary>
    /// Each listener rebuilds the whole preview from the source that fired. Login-screen changes
    /// read the other login fields, and a layout's changes read the first non-null sibling fields
    /// of that same layout, both at the moment of the change.
    /// </summary>
    void RegisterLivePreview()
    {
        // Login screen listeners
        if (usernameInput != null)
            usernameInput.onValueChanged.AddListener(_ => PushPreview(
                usernameInput.text,
                ageInput      != null ? ageInput.text          : "",
                genderDropdown != null ? genderDropdown.value  : 0));

        if (ageInput != null)
            ageInput.onValueChanged.AddListener(_ => PushPreview(
                usernameInput  != null ? usernameInput.text   : "",
                ageInput.text,
                genderDropdown != null ? genderDropdown.value : 0));

        if (genderDropdown != null)
            genderDropdown.onValueChanged.AddListener(v => PushPreview(
                usernameInput != null ? usernameInput.text : "",
                ageInput      != null ? ageInput.text      : "",
                v));

        // Edit panel listeners
        foreach (var layout in layouts)
        {
            if (layout == null) continue;

            // The foreach variables layout and field are captured per iteration, so each listener
            // stays bound to its own layout and field.
            foreach (var field in layout.usernameInputs)
                if (field != null)
                    field.onValueChanged.AddListener(_ => PushPreview(
                        field.text,
                        GetFirstInput(layout.ageInputs),
                        GetFirstDropdown(layout.genderDropdowns)));

            foreach (var field in layout.ageInputs)
                if (field != null)
                    field.onValueChanged.AddListener(_ => PushPreview(
                        GetFirstInput(layout.usernameInputs),
                        field.text,
                        GetFirstDropdown(layout.genderDropdowns)));

            foreach (var drop in layout.genderDropdowns)
                if (drop != null)
                    drop.onValueChanged.AddListener(v => PushPreview(
                        GetFirstInput(layout.usernameInputs),
                        GetFirstInput(layout.ageInputs),
                        v));
        }
    }

    /// <summary>
    /// Writes into the display texts of every layout, not only the one being edited, so all panels
    /// mirror what is being typed.
    /// </summary>
    void PushPreview(string username, string age, int gender)
    {
        string genderText = GetGenderText(gender);
        foreach (var layout in layouts)
        {
            if (layout == null) continue;

            foreach (var t in layout.usernameTexts)
                if (t != null) t.text = username;

            foreach (var t in layout.ageTexts)
                if (t != null) t.text = age;

            foreach (var t in layout.genderTexts)
                if (t != null) t.text = genderText;

            foreach (var t in layout.dutyTimeTexts)
                if (t != null) t.text = GetDutyTime();
        }
    }

    private string GetDutyTime()
    {
        // Compute fresh from date on every call — independent of UI component state,
        // so it works for both login screen and edit screen without needing a field set first.
        if (!PlayerPrefs.HasKey(FIRST_LOGIN_DATE))
            return "";

        // CreateProfile stores the date as yyyy-MM-dd, and it is parsed back here. Only the date
        // parts are compared, so the time of day does not matter.
        DateTime firstLogin = DateTime.Parse(PlayerPrefs.GetString(FIRST_LOGIN_DATE));
        int days = (DateTime.Now.Date - firstLogin.Date).Days;
        // A difference of exactly one day uses the singular key; zero and larger counts use the
        // plural one, so a profile created today shows 0 with the plural term.
        string key = days == 1 ? "Profile/DutyDay" : "Profile/DutyDays";
        string format = I2.Loc.LocalizationManager.GetTranslation(key);
        // The translation is used as a format string, with the day count substituted wherever it
        // contains {0}.
        return string.Format(format, days);
    }

    private string GetGenderText(int genderIndex)
    {
        // Indices 0 to 3 must match the order of the gender dropdown's options; any other value
        // yields an empty string.
        switch (genderIndex)
        {
            case 0: return I2.Loc.LocalizationManager.GetTranslation("Male");
            case 1: return I2.Loc.LocalizationManager.GetTranslation("Female");
            case 2: return I2.Loc.LocalizationManager.GetTranslation("Divers");
            case 3: return I2.Loc.LocalizationManager.GetTranslation("notyourbusiness");
            default: return "";
        }
    }

    public void RefreshLocalizedTexts()
    {
        // Duty time gets recomputed fresh on every push for all static texts,
        // so a language switch just needs to re-push to get the updated string.
        string dutyTime = GetDutyTime();
        foreach (var layout in layouts)
        {
            if (layout == null) continue;
            foreach (var t in layout.dutyTimeTexts)
                if (t != null) t.text = dutyTime;

            // Gender comes from the saved value, not the live dropdown, so an unsaved gender
            // preview reverts to the saved one after a language switch.
            int genderIndex = PlayerPrefs.GetInt(GENDER, 0);
            string genderText = GetGenderText(genderIndex);
            foreach (var t in layout.genderTexts)
                if (t != null) t.text = genderText;
        }
    }

    void RegisterLayoutButtons()
    {
        // Save buttons pass their own layout to SaveProfileChanges, so each saves only that
        // layout's fields. Reset and delete act on the whole profile whatever layout they sit in.
        foreach (var layout in layouts)
        {
            if (layout == null) continue;

            // All Save Profile buttons in this layout
            foreach (var btn in layout.saveProfileButtons)
                if (btn != null)
                    btn.onClick.AddListener(() => SaveProfileChanges(layout));

            // All Reset buttons in this layout
            foreach (var btn in layout.resetButtons)
                if (btn != null)
                    btn.onClick.AddListener(ResetProfile);

            // All Delete Profile buttons in this layout
            foreach (var btn in layout.deleteProfileButtons)
                if (btn != null)
                    btn.onClick.AddListener(DeleteProfile);
        }
    }

    /// <summary>
    /// Runs once from Start. Every container in every layout gets one button per sprite, and all of
    /// them set the same shared selectedAvatarIndex.
    /// </summary>
    void GenerateAvatarButtons()
    {
        // Spawn the same avatar buttons into every layout that has containers
        foreach (var layout in layouts)
        {
            if (layout == null) continue;

            foreach (var container in layout.avatarButtonContainers)
            {
                if (container == null) continue;

                for (int i = 0; i < avatarOptions.Length; i++)
                {
                    Button btn = Instantiate(avatarButtonPrefab, container);

                    Image img = btn.GetComponent<Image>();
                    if (img != null)
                        img.sprite = avatarOptions[i];

                    // Copied because the for-loop variable is shared across iterations; capturing
                    // i would make every button select avatarOptions.Length.
                    int index = i;
                    btn.onClick.AddListener(() => SelectAvatar(index));
                }
            }
        }
    }

    /// <summary>
    /// Changes only the in-memory selection and visuals; the next CreateProfile or
    /// SaveProfileChanges persists it.
    /// </summary>
    public void SelectAvatar(int index)
    {
        selectedAvatarIndex = index;
        RefreshAvatarUI();
    }

    void RefreshAvatarUI()
    {
        // An out-of-range index leaves every image unchanged instead of reading past the array.
        if (selectedAvatarIndex < 0 || selectedAvatarIndex >= avatarOptions.Length)
            return;

        // Login screen avatar preview
        if (avatarPreview != null)
            avatarPreview.sprite = avatarOptions[selectedAvatarIndex];

        // All layout selected avatar previews and current avatar displays
        foreach (var layout in layouts)
        {
            if (layout == null) continue;

            foreach (var preview in layout.selectedAvatarPreviews)
                if (preview != null) preview.sprite = avatarOptions[selectedAvatarIndex];

            // Current avatar displays change right away too, before the choice is saved.
            foreach (var display in layout.currentAvatarDisplays)
                if (display != null) display.sprite = avatarOptions[selectedAvatarIndex];
        }
    }

    public void CreateProfile()
    {
        SaveLoginData();

        PlayerPrefs.SetInt(PROFILE_CREATED, 1);

        // Set only once, so the duty-day count keeps running from the first profile creation
        // through later saves and resets. Only the DeleteAll in DeleteProfile clears it.
        if (!PlayerPrefs.HasKey(FIRST_LOGIN_DATE))
            PlayerPrefs.SetString(FIRST_LOGIN_DATE, DateTime.Now.ToString("yyyy-MM-dd"));

        PlayerPrefs.Save();
        // Reloading after the save copies the login values into every layout before the main
        // screen is shown.
        LoadProfile();
        OpenMainScreen();
    }

    public void SaveProfileChanges(ProfileUIGroup sourceLayout)
    {
        if (sourceLayout == null) return;

        // Each key takes the first non-null field of the source layout's array, so several fields
        // for one value within a layout are treated as copies.
        PlayerPrefs.SetString(USERNAME, GetFirstInput(sourceLayout.usernameInputs));
        PlayerPrefs.SetString(AGE, GetFirstInput(sourceLayout.ageInputs));
        PlayerPrefs.SetString(DUTYTIME, GetFirstInput(sourceLayout.dutyTimeInputs));
        PlayerPrefs.SetInt(GENDER, GetFirstDropdown(sourceLayout.genderDropdowns));
        PlayerPrefs.SetInt(AVATAR, selectedAvatarIndex);
        PlayerPrefs.Save();

        // Reloading spreads the saved values to the login screen and to all other layouts.
        LoadProfile();
    }

    /// <summary>
    /// An empty array, or one holding only nulls, gives an empty string, matching the blank
    /// defaults used elsewhere.
    /// </summary>
    string GetFirstInput(TMP_InputField[] fields)
    {
        foreach (var f in fields)
            if (f != null) return f.text;
        return "";
    }

    /// <summary>
    /// Falls back to 0, the index that GetGenderText maps to its first term.
    /// </summary>
    int GetFirstDropdown(TMP_Dropdown[] fields)
    {
        foreach (var f in fields)
            if (f != null) return f.value;
        return 0;
    }

    /// <summary>
    /// Writes without calling Save; CreateProfile saves after adding its own keys.
    /// </summary>
    void SaveLoginData()
    {
        PlayerPrefs.SetString(USERNAME,  usernameInput  != null ? usernameInput.text         : "");
        PlayerPrefs.SetString(AGE,       ageInput        != null ? ageInput.text              : "");
        PlayerPrefs.SetString(DUTYTIME,  dutyTimeInput   != null ? dutyTimeInput.text         : "");
        PlayerPrefs.SetInt(GENDER,       genderDropdown  != null ? genderDropdown.value       : 0);
        PlayerPrefs.SetInt(AVATAR,       selectedAvatarIndex);
    }

    void LoadProfile()
    {
        string username = PlayerPrefs.GetString(USERNAME, "");
        string age      = PlayerPrefs.GetString(AGE, "");
        // Duty fields get the computed day count from GetDutyTime rather than the stored DUTYTIME
        // value.
        string dutyTime = GetDutyTime();
        int    gender   = PlayerPrefs.GetInt(GENDER, 0);

        if (usernameInput  != null) usernameInput.text      = username;
        if (ageInput       != null) ageInput.text           = age;
        if (dutyTimeInput  != null) dutyTimeInput.text      = dutyTime;
        if (genderDropdown != null) genderDropdown.value    = gender;

        foreach (var layout in layouts)
        {
            if (layout == null) continue;

            foreach (var f in layout.usernameInputs) if (f != null) f.text      = username;
            foreach (var f in layout.ageInputs)      if (f != null) f.text      = age;
            foreach (var f in layout.dutyTimeInputs) if (f != null) f.text      = dutyTime;
            foreach (var f in layout.genderDropdowns)if (f != null) f.value     = gender;

            string genderText = GetGenderText(gender);
            foreach (var t in layout.usernameTexts)  if (t != null) t.text      = username;
            foreach (var t in layout.ageTexts)        if (t != null) t.text      = age;
            foreach (var t in layout.dutyTimeTexts)   if (t != null) t.text      = dutyTime;
            foreach (var t in layout.genderTexts)     if (t != null) t.text      = genderText;
        }

        // The avatar is applied last through RefreshAvatarUI, which ignores a stored index that no
        // longer fits avatarOptions.
        selectedAvatarIndex = PlayerPrefs.GetInt(AVATAR, 0);
        RefreshAvatarUI();
    }

    /// <summary>
    /// Blanks the profile values but keeps PROFILE_CREATED and FIRST_LOGIN_DATE, so the main screen
    /// stays open and the duty count continues.
    /// </summary>
    public void ResetProfile()
    {
        // Chat is closed first, before the stored name and avatar are cleared.
        DisconnectChat();
        PlayerPrefs.SetString(USERNAME, "");
        PlayerPrefs.SetString(AGE, "");
        PlayerPrefs.SetString(DUTYTIME, "");
        PlayerPrefs.SetInt(GENDER, 0);
        PlayerPrefs.SetInt(AVATAR, 0);
        PlayerPrefs.Save();

        selectedAvatarIndex = 0;
        LoadProfile();
    }

    public void DeleteProfile()
    {
        DisconnectChat();
        // Removing every key, PROFILE_CREATED included, makes the next CheckProfile show the login
        // screen again.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();

        if (loginScreen != null) loginScreen.SetActive(true);
        if (mainScreen  != null) mainScreen.SetActive(false);
    }

    private void DisconnectChat()
    {
        // When a ChatSessionManager instance exists, its CloseChat is used and the direct Photon
        // disconnect is skipped. Otherwise the Photon connection is dropped only if one is open.
        if (ChatSessionManager.Instance != null)
        {
            ChatSessionManager.Instance.CloseChat();
            return;
        }
        if (Photon.Pun.PhotonNetwork.IsConnected)
            Photon.Pun.PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// The PROFILE_CREATED flag, set by CreateProfile, decides which screen is shown at startup.
    /// </summary>
    void CheckProfile()
    {
        if (PlayerPrefs.GetInt(PROFILE_CREATED, 0) == 1)
        {
            LoadProfile();
            OpenMainScreen();
        }
        else
        {
            if (loginScreen != null) loginScreen.SetActive(true);
            if (mainScreen  != null) mainScreen.SetActive(false);
        }
    }

    void OpenMainScreen()
    {
        if (loginScreen != null) loginScreen.SetActive(false);
        if (mainScreen  != null) mainScreen.SetActive(true);
    }

    /// <summary>
    /// Both getters read saved PlayerPrefs values, so they ignore unsaved edits, including an
    /// avatar picked but not yet saved.
    /// </summary>
    public string GetPlayerName()
    {
        return PlayerPrefs.GetString(USERNAME, "");
    }

    public int GetAvatarIndex()
    {
        return PlayerPrefs.GetInt(AVATAR, 0);
    }
}
