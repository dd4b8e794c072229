/*
 * Lets the player pick a name and an avatar sprite and keeps them in PlayerPrefs under two keys.
 * Start wires one click listener per avatar button, loads the stored profile into the input field
 * and preview, then hooks the save button. Saving, loading and resetting all end by reading
 * PlayerPrefs back into the optional display text and image, so those show only what is stored,
 * not unsaved edits.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoginScreenManager : MonoBehaviour
{
    [Header("UI References")]
    public TMP_InputField usernameInput;
    public Image selectedAvatarPreview;
    public Button saveButton;

    [Header("Avatar Selection")]
    public Sprite[] avatarOptions;
    public Image[] avatarButtons;

    [Header("Display Later In App")]
    public TMP_Text displayUsername;
    public Image displayAvatar;



    private const string USERNAME_KEY = "USERNAME";
    private const string AVATAR_KEY = "AVATAR";
    private int selectedAvatarIndex = 0;

    void Start()
    {
        SetupAvatarButtons();
        LoadProfile();

        saveButton.onClick.AddListener(SaveProfile);
    }

    void SetupAvatarButtons()
    {
        for (int i = 0; i < avatarButtons.Length; i++)
        {
            // Copied per iteration so each lambda captures its own index rather than the shared
            // loop variable.
            int index = i;

            // Buttons beyond the number of sprites keep their current sprite and get no listener.
            if (i < avatarOptions.Length)
            {
                avatarButtons[i].sprite = avatarOptions[i];

                Button btn = avatarButtons[i].GetComponent<Button>();

                if (btn != null)
                {
                    btn.onClick.AddListener(() =>
                    {
                        SelectAvatar(index);
                    });
                }
            }
        }
    }

    public void SelectAvatar(int avatarIndex)
    {
        selectedAvatarIndex = avatarIndex;

        if (selectedAvatarPreview != null)
        {
            selectedAvatarPreview.sprite = avatarOptions[avatarIndex];
        }

        Debug.Log("Selected avatar: " + avatarIndex);
    }

    public void SaveProfile()
    {
        // Whitespace-only names are trimmed to empty and then saved as Player.
        string username = usernameInput.text.Trim();

        if (string.IsNullOrEmpty(username))
        {
            username = "Player";
        }

        PlayerPrefs.SetString(USERNAME_KEY, username);
        PlayerPrefs.SetInt(AVATAR_KEY, selectedAvatarIndex);
        PlayerPrefs.Save();

        Debug.Log("Profile Saved!");

        UpdateDisplayedProfile();
    }

    public void LoadProfile()
    {
        string savedUsername = PlayerPrefs.GetString(
            USERNAME_KEY,
            "Player"
        );

        // A stored index at or above the sprite count leaves the preview unchanged; the index
        // itself is still kept and saved again on the next save.
        selectedAvatarIndex = PlayerPrefs.GetInt(
            AVATAR_KEY,
            0
        );

        usernameInput.text = savedUsername;

        if (avatarOptions.Length > 0 &&
            selectedAvatarIndex < avatarOptions.Length)
        {
            selectedAvatarPreview.sprite =
                avatarOptions[selectedAvatarIndex];
        }

        UpdateDisplayedProfile();
    }

    /// <summary>
    /// Reads from PlayerPrefs rather than the input field, so it reflects the last save.
    /// </summary>
    void UpdateDisplayedProfile()
    {
        string savedUsername = PlayerPrefs.GetString(
            USERNAME_KEY,
            "Player"
        );

        int savedAvatar = PlayerPrefs.GetInt(
            AVATAR_KEY,
            0
        );

        if (displayUsername != null)
        {
            displayUsername.text = savedUsername;
        }

        if (displayAvatar != null &&
            avatarOptions.Length > 0 &&
            savedAvatar < avatarOptions.Length)
        {
            displayAvatar.sprite =
                avatarOptions[savedAvatar];
        }
    }

    public void ResetProfile()
    {
        // Deleting the keys makes later reads fall back to the defaults Player and 0.
        PlayerPrefs.DeleteKey(USERNAME_KEY);
        PlayerPrefs.DeleteKey(AVATAR_KEY);
        PlayerPrefs.Save();

        usernameInput.text = "";
        selectedAvatarIndex = 0;

        if (avatarOptions.Length > 0)
        {
            selectedAvatarPreview.sprite =
                avatarOptions[0];
        }

        UpdateDisplayedProfile();

        Debug.Log("Profile Reset");
    }
}
