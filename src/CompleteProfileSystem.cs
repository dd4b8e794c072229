/*
 * Keeps one local user profile (name, age, duty time, gender choice, avatar) in PlayerPrefs and
 * mirrors it across several UI copies of each field. On Start it wires the avatar and action
 * buttons, then picks the first screen from the stored created flag. Saving reads only the first
 * element of each input array, while loading writes the stored values into every input and every
 * output, so each array can hold several views of the same field. The selected avatar index is the
 * shared state: avatar buttons set it, previews and scale coroutines follow it, and saving
 * persists it. Skip stores the configured defaults, and reset wipes storage and returns to the
 * login screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The login screen doubles as the profile editor, and the main screen shows the saved values.
/// </summary>
public class CompleteProfileSystem : MonoBehaviour
{
    [Header("Screens")]
    public GameObject loginScreen;
    public GameObject mainAppScreen;

    [Header("Profile Inputs")]
    public TMP_InputField[] usernameInputs;
    public TMP_InputField[] ageInputs;
    public TMP_InputField[] dutyTimeInputs;
    public TMP_Dropdown[] genderDropdowns;

    [Header("Avatar Selection")]
    public Image[] selectedAvatarPreviews;
    public Button[] avatarButtons;
    public Sprite[] avatarOptions;

    [Header("Save Buttons")]
    public Button[] saveButtons;

    [Header("Edit Profile Buttons")]
    public Button[] editProfileButtons;

    [Header("Reset Profile Buttons")]
    public Button[] resetProfileButtons;

    [Header("Skip Button")]
    public Button skipButton;

    [Header("Username Outputs")]
    public TMP_Text[] displayUsernames;

    [Header("Age Outputs")]
    public TMP_Text[] displayAges;

    [Header("Gender Outputs")]
    public TMP_Text[] displayGenders;

    [Header("Duty Time Outputs")]
    public TMP_Text[] displayDutyTimes;

    [Header("Avatar Outputs")]
    public Image[] displayAvatars;

    [Header("Avatar Animation")]
    public float selectedScale = 1.2f;
    public float normalScale = 1f;
    public float animationSpeed = 8f;

    [Header("Default Values")]
    public string defaultUsername = "Guest";
    public string defaultAge = "-";
    public string defaultDutyTime = "-";
    public int defaultGenderIndex = 0;
    public int defaultAvatarIndex = 0;

    private const string PROFILE_CREATED_KEY = "PROFILE_CREATED";
    private const string USERNAME_KEY = "USERNAME";
    private const string AGE_KEY = "AGE";
    private const string GENDER_KEY = "GENDER";
    private const string DUTYTIME_KEY = "DUTYTIME";
    private const string AVATAR_KEY = "AVATAR";

    /// <summary>
    /// In-memory avatar choice. It is written to PlayerPrefs only by SaveProfile, and read back
    /// from PlayerPrefs only by LoadProfile.
    /// </summary>
    private int selectedAvatarIndex = 0;

    /// <summary>
    /// SetupAvatarButtons runs first, so buttons get their sprites and an initial highlight for
    /// index 0. CheckProfile may then call LoadProfile, which replaces the index and re-runs the
    /// previews and animations.
    /// </summary>
    void Start()
    {
        SetupAvatarButtons();
        RegisterButtons();
        CheckProfile();
    }

    /// <summary>
    /// Listeners are added without clearing earlier ones, so this must run only once, which is from
    /// Start. Null array entries are skipped.
    /// </summary>
    void RegisterButtons()
    {
        foreach (Button saveButton in saveButtons)
        {
            if (saveButton != null)
                saveButton.onClick.AddListener(SaveProfile);
        }

        foreach (Button editButton in editProfileButtons)
        {
            if (editButton != null)
                editButton.onClick.AddListener(OpenProfileEditor);
        }

        foreach (Button resetButton in resetProfileButtons)
        {
            if (resetButton != null)
                resetButton.onClick.AddListener(ResetProfile);
        }

        if (skipButton != null)
            skipButton.onClick.AddListener(SkipProfileCreation);
    }

    void CheckProfile()
    {
        // A missing key reads as 0, so a first launch shows the login screen, as does a launch
        // after ResetProfile's DeleteAll.
        if (PlayerPrefs.GetInt(PROFILE_CREATED_KEY, 0) == 1)
        {
            LoadProfile();

            if (loginScreen != null)
                loginScreen.SetActive(false);

            if (mainAppScreen != null)
                mainAppScreen.SetActive(true);
        }
        else
        {
            if (loginScreen != null)
                loginScreen.SetActive(true);

            if (mainAppScreen != null)
                mainAppScreen.SetActive(false);
        }
    }

    void SetupAvatarButtons()
    {
        for (int i = 0; i < avatarButtons.Length; i++)
        {
            // A for-loop variable is shared by every lambda. Without this copy, four buttons would
            // all call SelectAvatar(4), the value of i after the loop ends.
            int index = i;

            // Buttons past the end of avatarOptions, and null buttons, are left unwired and keep
            // their current sprite.
            if (i < avatarOptions.Length && avatarButtons[i] != null)
            {
                Image buttonImage = avatarButtons[i].GetComponent<Image>();

                if (buttonImage != null)
                    buttonImage.sprite = avatarOptions[i];

                // Clears only listeners added at runtime, so a repeated setup does not stack click
                // callbacks. Listeners set in the Inspector stay.
                avatarButtons[i].onClick.RemoveAllListeners();
                avatarButtons[i].onClick.AddListener(() => SelectAvatar(index));
            }
        }

        UpdateAvatarPreviews();
        UpdateAvatarAnimations();
    }

    void UpdateAvatarPreviews()
    {
        foreach (Image preview in selectedAvatarPreviews)
        {
            // If the index is past the end of avatarOptions, the preview keeps its previous
            // sprite.
            if (preview != null && selectedAvatarIndex < avatarOptions.Length)
                preview.sprite = avatarOptions[selectedAvatarIndex];
        }
    }

    /// <summary>
    /// Called by the avatar button lambdas. It changes only the in-memory choice; nothing is stored
    /// until SaveProfile runs.
    /// </summary>
    public void SelectAvatar(int avatarIndex)
    {
        selectedAvatarIndex = avatarIndex;

        UpdateAvatarPreviews();
        UpdateAvatarAnimations();
    }

    void UpdateAvatarAnimations()
    {
        // Stops every coroutine on this component. The only ones it starts are AnimateButton, so
        // earlier scale animations end and two coroutines never move the same transform.
        StopAllCoroutines();
        foreach (Button avatarButton in avatarButtons)
        {
            if (avatarButton == null)
                continue;

            // Compares button references, so only the button at the selected index grows to
            // selectedScale (1.2 by default). Every other button returns to normalScale.
            float targetScale =
                avatarButton == avatarButtons[selectedAvatarIndex]
                ? selectedScale
                : normalScale;

            StartCoroutine(AnimateButton(avatarButton.transform, targetScale));
        }
    }

    /// <summary>
    /// An exponential ease. Each frame moves the scale a fraction deltaTime*animationSpeed of the
    /// remaining gap. At 60 fps and speed 8, that is about 0.133 per frame, so a gap of 0.2 (1 to
    /// 1.2) drops under 0.01 after about 21 frames. Only the x axis is tested, while all three axes
    /// are lerped toward a uniform scale.
    /// </summary>
    System.Collections.IEnumerator AnimateButton(Transform target, float targetScale)
    {
        while (Mathf.Abs(target.localScale.x - targetScale) > 0.01f)
        {
            target.localScale = Vector3.Lerp(
                target.localScale,
                Vector3.one * targetScale,
                Time.deltaTime * animationSpeed
            );

            yield return null;
        }

        // Snaps away the last gap, up to 0.01, that the loop leaves.
        target.localScale = Vector3.one * targetScale;
    }

    /// <summary>
    /// Reads only element 0 of each input array. A blank or whitespace username falls back to
    /// defaultUsername. Age and duty time are stored trimmed even when empty, and a stored empty
    /// string is shown as empty, because the "-" defaults apply only when a key is missing.
    /// </summary>
    public void SaveProfile()
{
    string username = defaultUsername;

    if (usernameInputs.Length > 0 &&
        usernameInputs[0] != null &&
        !string.IsNullOrWhiteSpace(usernameInputs[0].text))
    {
        username = usernameInputs[0].text.Trim();
    }

    PlayerPrefs.SetString(USERNAME_KEY,
        username);

    PlayerPrefs.SetString(AGE_KEY,
        ageInputs.Length > 0 && ageInputs[0] != null
        ? ageInputs[0].text.Trim()
        : "");

    PlayerPrefs.SetString(DUTYTIME_KEY,
        dutyTimeInputs.Length > 0 && dutyTimeInputs[0] != null
        ? dutyTimeInputs[0].text.Trim()
        : "");

    PlayerPrefs.SetInt(GENDER_KEY,
        genderDropdowns.Length > 0 && genderDropdowns[0] != null
        ? genderDropdowns[0].value
        : 0);

    PlayerPrefs.SetInt(AVATAR_KEY,
        selectedAvatarIndex);

    // The created flag makes the next Start skip the login screen. Save flushes all keys to disk.
    PlayerPrefs.SetInt(PROFILE_CREATED_KEY, 1);
    PlayerPrefs.Save();

    // Reads back from PlayerPrefs, so it must follow the Set calls above.
    UpdateDisplayedProfile();

    OpenMainScreen();
}

    public void SkipProfileCreation()
    {
        PlayerPrefs.SetString(USERNAME_KEY, defaultUsername);
        PlayerPrefs.SetString(AGE_KEY, defaultAge);
        PlayerPrefs.SetString(DUTYTIME_KEY, defaultDutyTime);
        PlayerPrefs.SetInt(GENDER_KEY, defaultGenderIndex);
        PlayerPrefs.SetInt(AVATAR_KEY, defaultAvatarIndex);

        PlayerPrefs.SetInt(PROFILE_CREATED_KEY, 1);
        PlayerPrefs.Save();

        // Keeps the in-memory choice equal to the stored default. Previews and button scales are
        // not refreshed here.
        selectedAvatarIndex = defaultAvatarIndex;

        UpdateDisplayedProfile();

        OpenMainScreen();
    }

    /// <summary>
    /// Writes the stored values into every input copy. The defaults are used only for keys that are
    /// missing.
    /// </summary>
    public void LoadProfile()
    {
        foreach (TMP_InputField usernameInput in usernameInputs)
        {
            if (usernameInput != null)
            {
                usernameInput.text = PlayerPrefs.GetString(USERNAME_KEY, defaultUsername);
            }
        }

        foreach (TMP_InputField ageInput in ageInputs)
        {
            if (ageInput != null)
            {
                ageInput.text = PlayerPrefs.GetString(AGE_KEY, defaultAge);
            }
        }

        foreach (TMP_InputField dutyInput in dutyTimeInputs)
        {
            if (dutyInput != null)
            {
                dutyInput.text = PlayerPrefs.GetString(DUTYTIME_KEY, defaultDutyTime);
            }
        }

        foreach (TMP_Dropdown genderDropdown in genderDropdowns)
        {
            if (genderDropdown != null)
            {
                genderDropdown.value = PlayerPrefs.GetInt(GENDER_KEY, defaultGenderIndex);
            }
        }

        // Not range-checked here. The preview and display loops skip an index past the end of
        // avatarOptions.
        selectedAvatarIndex =
            PlayerPrefs.GetInt(AVATAR_KEY, defaultAvatarIndex);

        UpdateAvatarPreviews();
        UpdateAvatarAnimations();

        UpdateDisplayedProfile();
    }

    /// <summary>
    /// Shows stored values, not the current input text, so unsaved edits never reach the outputs.
    /// </summary>
    void UpdateDisplayedProfile()
    {
        string username =
            PlayerPrefs.GetString(USERNAME_KEY, defaultUsername);

        string age =
            PlayerPrefs.GetString(AGE_KEY, defaultAge);

        string dutyTime =
            PlayerPrefs.GetString(DUTYTIME_KEY, defaultDutyTime);

        int genderIndex =
            PlayerPrefs.GetInt(GENDER_KEY, defaultGenderIndex);

        int avatarIndex =
            PlayerPrefs.GetInt(AVATAR_KEY, defaultAvatarIndex);

        string genderText = "";

        // The gender label comes from the first dropdown's option list. For example, a stored 1
        // shows the second option's text. An index at or past the option count shows an empty
        // string.
        if (genderDropdowns.Length > 0 &&
            genderDropdowns[0] != null &&
            genderIndex < genderDropdowns[0].options.Count)
        {
            genderText =
                genderDropdowns[0].options[genderIndex].text;
        }

        foreach (TMP_Text usernameOutput in displayUsernames)
        {
            if (usernameOutput != null)
                usernameOutput.text = username;
        }

        foreach (TMP_Text ageOutput in displayAges)
        {
            if (ageOutput != null)
                ageOutput.text = age;
        }

        foreach (TMP_Text genderOutput in displayGenders)
        {
            if (genderOutput != null)
                genderOutput.text = genderText;
        }

        foreach (TMP_Text dutyOutput in displayDutyTimes)
        {
            if (dutyOutput != null)
                dutyOutput.text = dutyTime;
        }

        foreach (Image avatarOutput in displayAvatars)
        {
            if (avatarOutput != null &&
                avatarIndex < avatarOptions.Length)
            {
                avatarOutput.sprite =
                    avatarOptions[avatarIndex];
            }
        }
    }

    public void OpenProfileEditor()
    {
        // Reloading first discards any unsaved edits left in the inputs from an earlier visit.
        LoadProfile();

        if (loginScreen != null)
            loginScreen.SetActive(true);

        if (mainAppScreen != null)
            mainAppScreen.SetActive(false);
    }

    public void ResetProfile()
    {
        // Clears every PlayerPrefs key, not only the profile keys, so the DJ password keys are
        // removed too. Display outputs keep their last text until the next save or skip.
        PlayerPrefs.DeleteAll();

        // Resets to 0 directly, not to defaultAvatarIndex.
        selectedAvatarIndex = 0;

        foreach (TMP_InputField usernameInput in usernameInputs)
        {
            if (usernameInput != null)
                usernameInput.text = "";
        }

        foreach (TMP_InputField ageInput in ageInputs)
        {
            if (ageInput != null)
                ageInput.text = "";
        }

        foreach (TMP_InputField dutyInput in dutyTimeInputs)
        {
            if (dutyInput != null)
                dutyInput.text = "";
        }

        foreach (TMP_Dropdown genderDropdown in genderDropdowns)
        {
            if (genderDropdown != null)
                genderDropdown.value = 0;
        }

        UpdateAvatarPreviews();
        UpdateAvatarAnimations();

        if (loginScreen != null)
            loginScreen.SetActive(true);

        if (mainAppScreen != null)
            mainAppScreen.SetActive(false);
    }

    void OpenMainScreen()
    {
        if (loginScreen != null)
            loginScreen.SetActive(false);

        if (mainAppScreen != null)
            mainAppScreen.SetActive(true);
    }
}
