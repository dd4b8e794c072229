/*
 * Lets the user enter a DJ password and choose whether to keep it. The password text and a saved
 * flag are stored in PlayerPrefs under two keys. Saving or deleting re-runs DJ authorization so
 * the change takes effect at once. The static getters let DJAuthorizationManager read the stored
 * password without an instance.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DJSettings : MonoBehaviour
{
    [Header("DJ Passwort")]
    [SerializeField]
    private TMP_InputField djPasswordInput;

    [SerializeField]
    private Toggle savePasswordToggle;

    [SerializeField]
    private Button savePasswordButton;

    [SerializeField]
    private Button deletePasswordButton;

    private const string DJ_PASSWORD =
        "DJ_PASSWORD";

    private const string DJ_PASSWORD_SAVED =
        "DJ_PASSWORD_SAVED";

    void Start()
    {
        LoadPassword();

        if (savePasswordButton != null)
        {
            savePasswordButton.onClick.AddListener(
                SavePassword
            );
        }

        if (deletePasswordButton != null)
        {
            deletePasswordButton.onClick.AddListener(
                DeletePassword
            );
        }
    }

    /// <summary>
    /// The field is filled only when the saved flag is set. The toggle always mirrors the flag.
    /// </summary>
    void LoadPassword()
    {
        bool saved =
            PlayerPrefs.GetInt(
                DJ_PASSWORD_SAVED,
                0
            ) == 1;

        if (savePasswordToggle != null)
        {
            savePasswordToggle.isOn = saved;
        }

        if (saved &&
            djPasswordInput != null)
        {
            djPasswordInput.text =
                PlayerPrefs.GetString(
                    DJ_PASSWORD,
                    ""
                );
        }
    }

    /// <summary>
    /// With the toggle off, saving becomes a delete. A missing toggle counts as on. The text is
    /// stored as typed, without trimming. An empty value is stored, but Authorize rejects blank
    /// passwords.
    /// </summary>
    public void SavePassword()
    {
        if (djPasswordInput == null)
            return;

        if (savePasswordToggle != null &&
            !savePasswordToggle.isOn)
        {
            DeletePassword();
            return;
        }

        PlayerPrefs.SetString(
            DJ_PASSWORD,
            djPasswordInput.text
        );

        PlayerPrefs.SetInt(
            DJ_PASSWORD_SAVED,
            1
        );

        PlayerPrefs.Save();

        if (DJAuthorizationManager.Instance != null)
        {
            DJAuthorizationManager.Instance
                .Authorize();
        }

        Debug.Log(
            "DJ Passwort gespeichert."
        );
    }

    /// <summary>
    /// Removing the keys and then calling Authorize drops IsAuthorized to false for the current
    /// session.
    /// </summary>
    public void DeletePassword()
    {
        PlayerPrefs.DeleteKey(
            DJ_PASSWORD
        );

        PlayerPrefs.DeleteKey(
            DJ_PASSWORD_SAVED
        );

        PlayerPrefs.Save();

        if (djPasswordInput != null)
        {
            djPasswordInput.text = "";
        }

        if (savePasswordToggle != null)
        {
            savePasswordToggle.isOn = false;
        }

        if (DJAuthorizationManager.Instance != null)
        {
            DJAuthorizationManager.Instance
                .Authorize();
        }

        Debug.Log(
            "DJ Passwort gelöscht."
        );
    }

    /// <summary>
    /// Reads the password key regardless of the saved flag, and returns "" when the key is missing.
    /// </summary>
    public static string GetSavedPassword()
    {
        return PlayerPrefs.GetString(
            DJ_PASSWORD,
            ""
        );
    }

    public static bool HasSavedPassword()
    {
        return PlayerPrefs.GetInt(
            DJ_PASSWORD_SAVED,
            0
        ) == 1;
    }
}
