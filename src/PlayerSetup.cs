/*
 * Connects the local player to a Photon room used as the radio chat, and shows the profile name
 * and avatar at start. ConnectToChat requires a non-blank profile name. It sets the Photon
 * nickname and the player's custom properties (name color, DJ flag, avatar index), then either
 * connects or, when already connected, joins right away. After a fresh connection,
 * OnConnectedToMaster does the join. Every player joins or creates the same named room, and a
 * successful join opens the chat session. Failures are logged and shown in the error popup when
 * one exists.
 */
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using TMPro;
using UnityEngine;

public class PlayerSetup : MonoBehaviourPunCallbacks
{
    [Header("Photon")]
    [SerializeField] private string roomName = "RadioRoom";
    [SerializeField] private byte maxPlayers = 100;

    [Header("Profil Anzeige")]
    [SerializeField] private TMP_Text currentPlayerNameText;

    [SerializeField] private UnityEngine.UI.Image currentAvatarImage;

    private const string CHAT_COLOR = "CHAT_COLOR";

    private void Start()
    {
        RefreshProfileDisplay();
    }

    /// <summary>
    /// Does nothing without a ProfileManager. Each UI element is only filled when it is assigned.
    /// </summary>
    private void RefreshProfileDisplay()
    {
        if (ProfileManager.Instance == null)
            return;

        if (currentPlayerNameText != null)
        {
            currentPlayerNameText.text =
                ProfileManager.Instance.GetPlayerName();
        }

        if (currentAvatarImage != null)
        {
            int avatarIndex =
                ProfileManager.Instance.GetAvatarIndex();

            // The sprite is only replaced when the stored index points into avatarOptions. An
            // index such as -1 or one past the end leaves the current sprite in place.
            if (
                ProfileManager.Instance.avatarOptions != null &&
                avatarIndex >= 0 &&
                avatarIndex < ProfileManager.Instance.avatarOptions.Length
            )
            {
                currentAvatarImage.sprite =
                    ProfileManager.Instance.avatarOptions[avatarIndex];
            }
        }
    }

    public void ConnectToChat()
    {
        if (ProfileManager.Instance == null)
        {
            ShowError("ProfileManager wurde nicht gefunden.");
            return;
        }

        string playerName = ProfileManager.Instance.GetPlayerName();

        // A blank or whitespace-only name stops the connection before any Photon call, showing the
        // translated REQUEST_PROFILE_REQUIRED text.
        if (string.IsNullOrWhiteSpace(playerName))
        {
            ShowError(
                I2.Loc.LocalizationManager.GetTranslation(
                    "REQUEST_PROFILE_REQUIRED"
                )
            );
            return;
        }

        PhotonNetwork.NickName = playerName;

        // The DJ flag is false when no DJAuthorizationManager exists.
        bool isDJ =
            DJAuthorizationManager.Instance != null &&
            DJAuthorizationManager.Instance.IsAuthorized;

        SetPlayerProperties(isDJ);

        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.ConnectUsingSettings();
        }
        else
        {
            JoinRoom();
        }
    }

    private void SetPlayerProperties(bool isDJ)
    {
        // This is Photon's Hashtable from ExitGames.Client.Photon, the type SetCustomProperties
        // takes.
        Hashtable props = new Hashtable();

        props["NameColor"] = GetOrCreateChatColor();
        props["IsDJ"] = isDJ;

        props["AvatarIndex"] =
            ProfileManager.Instance != null
            ? ProfileManager.Instance.GetAvatarIndex()
            : 0;

        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
    }

    /// <summary>
    /// Returns the chat color saved in PlayerPrefs. Only on first use does it create one and save
    /// it, so a player keeps the same color across sessions.
    /// </summary>
    private string GetOrCreateChatColor()
    {
        if (PlayerPrefs.HasKey(CHAT_COLOR))
            return PlayerPrefs.GetString(CHAT_COLOR);

        // Any hue is allowed, with saturation and brightness kept high (0.65–1 and 0.75–1) so the
        // color stays vivid.
        Color color =
            Random.ColorHSV(
                0f, 1f,
                0.65f, 1f,
                0.75f, 1f
            );

        // ToHtmlStringRGB gives six hex digits without alpha, so pure red becomes "#FF0000".
        string hex = "#" + ColorUtility.ToHtmlStringRGB(color);

        PlayerPrefs.SetString(CHAT_COLOR, hex);
        PlayerPrefs.Save();

        return hex;
    }

    public override void OnConnectedToMaster()
    {
        JoinRoom();
    }

    private void JoinRoom()
    {
        RoomOptions options =
            new RoomOptions
            {
                MaxPlayers = maxPlayers
            };

        // JoinOrCreateRoom creates the room when it does not exist yet, so the first player to
        // arrive opens it with the maxPlayers limit.
        PhotonNetwork.JoinOrCreateRoom(
            roomName,
            options,
            TypedLobby.Default
        );
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Radio Chat verbunden.");

        if (ChatSessionManager.Instance != null)
        {
            ChatSessionManager.Instance.OpenChat();
        }
    }

    public override void OnJoinRoomFailed(
        short returnCode,
        string message
    )
    {
        ShowError(
            "Chatraum konnte nicht betreten werden.\n\n"
            + message
        );
    }

    public override void OnCreateRoomFailed(
        short returnCode,
        string message
    )
    {
        ShowError(
            "Chatraum konnte nicht erstellt werden.\n\n"
            + message
        );
    }

    /// <summary>
    /// Always logs. The popup is optional.
    /// </summary>
    private void ShowError(string message)
    {
        Debug.LogError(message);

        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.ShowError(message);
        }
    }
}
