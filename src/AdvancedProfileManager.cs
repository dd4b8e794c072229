/*
 * Lets the player pick a built-in avatar sprite or a custom image, set a name, and keep the choice
 * in PlayerPrefs. Start wires the avatar, save and gallery buttons, then restores saved state, so
 * the preview, the scaled selection highlight and the in-app display all show the last save.
 * Editing methods change only the in-memory index and custom-image flag. SaveProfile writes them
 * out, and UpdateDisplayedProfile then redraws the display purely from PlayerPrefs.
 * UpdateAvatarAnimations runs after every selection change to scale the chosen button up and the
 * rest back down.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.IO;

public class AdvancedProfileManager : MonoBehaviour
{
    [Header("UI")]
    public TMP_InputField usernameInput;
    public Image selectedAvatarPreview;
    public Button saveButton;
    public Button galleryButton;

    [Header("Avatar Selection")]
    public Button[] avatarButtons;
    public Sprite[] avatarOptions;

    [Header("Display In App")]
    public TMP_Text displayUsername;
    public Image displayAvatar;

    [Header("Animation")]
    public float selectedScale = 1.2f;
    public float normalScale = 1f;
    public float animationSpeed = 8f;

    private const string USERNAME_KEY = "USERNAME";
    private const string AVATAR_INDEX_KEY = "AVATAR";
    private const string CUSTOM_IMAGE_PATH_KEY = "CUSTOM_IMAGE_PATH";
    private const string USING_CUSTOM_IMAGE_KEY = "USING_CUSTOM_IMAGE";

    /// <summary>
    /// Kept even while a custom image is in use, so SaveProfile still stores the last built-in
    /// choice next to the custom flag.
    /// </summary>
    private int selectedAvatarIndex = 0;
    /// <summary>
    /// When true, no avatar button is highlighted, and the preview shows the decoded custom image
    /// instead of an entry of avatarOptions.
    /// </summary>
    private bool usingCustomImage = false;
    private Texture2D customTexture;

    void Start()
    {
        SetupAvatarButtons();

        saveButton.onClick.AddListener(SaveProfile);

        galleryButton.onClick.AddListener(OpenGallery);

        // Runs after the buttons are set up, so the restored selection's highlight animates
        // buttons that already have sprites and listeners.
        LoadProfile();
    }

    void SetupAvatarButtons()
    {
        for (int i = 0; i < avatarButtons.Length; i++)
        {
            // Copies the loop variable so each listener captures its own value; capturing i
            // directly would give every button the final loop count.
            int index = i;

            // Buttons beyond the number of sprites keep their existing image and get no click
            // handler, though they still take part in the scale animation.
            if (i < avatarOptions.Length)
            {
                avatarButtons[i].GetComponent<Image>().sprite = avatarOptions[i];

                avatarButtons[i].onClick.AddListener(() =>
                {
                    SelectAvatar(index);
                });
            }
        }

        UpdateAvatarAnimations();
    }

    public void SelectAvatar(int index)
    {
        usingCustomImage = false;

        selectedAvatarIndex = index;

        selectedAvatarPreview.sprite = avatarOptions[index];

        UpdateAvatarAnimations();
    }

    void UpdateAvatarAnimations()
    {
        // Cancels every running coroutine on this component first, so an earlier animation cannot
        // keep pulling a button toward its old scale.
        StopAllCoroutines();
        for (int i = 0; i < avatarButtons.Length; i++)
        {
            // Only the button at selectedAvatarIndex grows to selectedScale, and none does while a
            // custom image is active.
            float targetScale = (i == selectedAvatarIndex && !usingCustomImage)
                ? selectedScale
                : normalScale;

            StartCoroutine(AnimateButton(avatarButtons[i].transform, targetScale));
        }
    }

    IEnumerator AnimateButton(Transform target, float targetScale)
    {
        // Only the x axis is tested, which works because every step sets all three axes to the
        // same uniform value.
        while (Mathf.Abs(target.localScale.x - targetScale) > 0.01f)
        {
            // Eases by a fraction of the remaining gap each frame. At 60 fps with speed 8 the
            // fraction is about 0.13, so going from 1.0 toward 1.2 the first frame reaches about
            // 1.027.
            target.localScale = Vector3.Lerp(
                target.localScale,
                Vector3.one * targetScale,
                Time.deltaTime * animationSpeed
            );

            yield return null;
        }

        // Snaps to the exact target once within 0.01, since the easing alone only approaches it.
        target.localScale = Vector3.one * targetScale;
    }

    public void OpenGallery()
    {
        Debug.Log("Gallery only works on mobile devices.");
    }

    /// <summary>
    /// Decodes the file into a fresh texture. Only if decoding succeeds does it show the image as a
    /// centred-pivot sprite, copy the bytes into app storage and switch to custom-image mode.
    /// </summary>
    void LoadCustomImage(string path)
    {
        byte[] imageBytes = File.ReadAllBytes(path);

        // LoadImage replaces the 2x2 size with the decoded image's dimensions.
        customTexture = new Texture2D(2, 2);

        if (customTexture.LoadImage(imageBytes))
        {
            Sprite sprite = Sprite.Create(
                customTexture,
                new Rect(
                    0,
                    0,
                    customTexture.width,
                    customTexture.height
                ),
                new Vector2(0.5f, 0.5f)
            );

            selectedAvatarPreview.sprite = sprite;

            usingCustomImage = true;

            SaveCustomImage(imageBytes);

            UpdateAvatarAnimations();
        }
    }

    void SaveCustomImage(byte[] imageBytes)
    {
        // The file name is always the same, so each new custom image overwrites the previous one.
        string savePath = Path.Combine(
            Application.persistentDataPath,
            "profilePicture.png"
        );

        File.WriteAllBytes(savePath, imageBytes);

        // The stored path is written to disk by the later PlayerPrefs.Save in SaveProfile.
        PlayerPrefs.SetString(CUSTOM_IMAGE_PATH_KEY, savePath);
    }

    public void SaveProfile()
    {
        // A name made only of whitespace trims to empty and falls back to Player, the same default
        // that LoadProfile uses.
        string username = usernameInput.text.Trim();

        if (string.IsNullOrEmpty(username))
            username = "Player";

        PlayerPrefs.SetString(USERNAME_KEY, username);

        PlayerPrefs.SetInt(
            AVATAR_INDEX_KEY,
            selectedAvatarIndex
        );

        PlayerPrefs.SetInt(
            USING_CUSTOM_IMAGE_KEY,
            usingCustomImage ? 1 : 0
        );

        PlayerPrefs.Save();

        // Called after Save because the display reads PlayerPrefs rather than fields, so it shows
        // exactly what was just stored.
        UpdateDisplayedProfile();

        Debug.Log("Profile Saved!");
    }

    public void LoadProfile()
    {
        usernameInput.text = PlayerPrefs.GetString(
            USERNAME_KEY,
            "Player"
        );

        selectedAvatarIndex = PlayerPrefs.GetInt(
            AVATAR_INDEX_KEY,
            0
        );

        usingCustomImage = PlayerPrefs.GetInt(
            USING_CUSTOM_IMAGE_KEY,
            0
        ) == 1;

        // If the flag is set but the saved file is missing, the preview keeps whatever sprite it
        // already had.
        if (usingCustomImage)
        {
            string path = PlayerPrefs.GetString(
                CUSTOM_IMAGE_PATH_KEY,
                ""
            );

            if (File.Exists(path))
            {
                byte[] imageBytes = File.ReadAllBytes(path);

                customTexture = new Texture2D(2, 2);
                customTexture.LoadImage(imageBytes);

                Sprite sprite = Sprite.Create(
                    customTexture,
                    new Rect(
                        0,
                        0,
                        customTexture.width,
                        customTexture.height
                    ),
                    new Vector2(0.5f, 0.5f)
                );

                selectedAvatarPreview.sprite = sprite;
            }
        }
        else
        {
            // The saved index is used directly as an array index, so it must lie within
            // avatarOptions.
            selectedAvatarPreview.sprite = avatarOptions[selectedAvatarIndex];
        }

        UpdateDisplayedProfile();

        UpdateAvatarAnimations();
    }

    /// <summary>
    /// Builds the in-app display from saved values only, so unsaved selections never appear here.
    /// The custom image is decoded again into its own texture, separate from customTexture.
    /// </summary>
    void UpdateDisplayedProfile()
    {
        displayUsername.text = PlayerPrefs.GetString(
            USERNAME_KEY,
            "Player"
        );

        if (PlayerPrefs.GetInt(USING_CUSTOM_IMAGE_KEY, 0) == 1)
        {
            string path = PlayerPrefs.GetString(
                CUSTOM_IMAGE_PATH_KEY,
                ""
            );

            if (File.Exists(path))
            {
                byte[] imageBytes = File.ReadAllBytes(path);

                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(imageBytes);

                Sprite sprite = Sprite.Create(
                    tex,
                    new Rect(
                        0,
                        0,
                        tex.width,
                        tex.height
                    ),
                    new Vector2(0.5f, 0.5f)
                );

                displayAvatar.sprite = sprite;
            }
        }
        else
        {
            int index = PlayerPrefs.GetInt(
                AVATAR_INDEX_KEY,
                0
            );

            displayAvatar.sprite = avatarOptions[index];
        }
    }

    public void ResetProfile()
    {
        // Deletes every PlayerPrefs key, including ones other components store, such as the
        // USERNAME and AVATAR keys that ProfileManager also uses.
        PlayerPrefs.DeleteAll();

        usernameInput.text = "";

        selectedAvatarIndex = 0;

        usingCustomImage = false;

        // The display outputs are left unchanged here; they next update on SaveProfile or
        // LoadProfile.
        selectedAvatarPreview.sprite = avatarOptions[0];

        UpdateAvatarAnimations();

        Debug.Log("Profile Reset");
    }
}
