/*
 * Rebuilds the list of players in the current Photon room once at Start and again when this client
 * joins a room or any player enters or leaves. Each rebuild destroys every child of contentRoot
 * and creates one UserListEntry per player. Each entry gets the player's DJ flag, name color and
 * avatar index from custom properties, with defaults of false, white and 0 when a property is
 * absent.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class UserListUI : MonoBehaviourPunCallbacks
{
    public static UserListUI Instance;

    [Header("UI")]
    [SerializeField]
    private Transform contentRoot;

    [SerializeField]
    private UserListEntry userEntryPrefab;

    [SerializeField]
    private TMP_Text onlineCountText;

    private void Awake()
    {
        // The last instance to run Awake becomes Instance; there is no duplicate check.
        Instance = this;
    }

    private void Start()
    {
        RefreshUserList();
    }

    public override void OnJoinedRoom()
    {
        RefreshUserList();
    }

    public override void OnPlayerEnteredRoom(
        Player newPlayer
    )
    {
        RefreshUserList();
    }

    public override void OnPlayerLeftRoom(
        Player otherPlayer
    )
    {
        RefreshUserList();
    }

    public void RefreshUserList()
    {
        if (contentRoot == null)
            return;

        // Destroy takes effect at the end of the frame, so old rows are still children while the
        // new ones are added in this call.
        foreach (Transform child in contentRoot)
        {
            Destroy(child.gameObject);
        }

        // PlayerList includes the local player, so the count shown counts this client too.
        Player[] players =
            PhotonNetwork.PlayerList;

        if (onlineCountText != null)
        {
            onlineCountText.text =
                $"🎧 Online: {players.Length}";
        }

        foreach (Player player in players)
        {
            bool isDJ = false;
            string color = "#FFFFFF";
            int avatarIndex = 0;

            if (
                player.CustomProperties
                .TryGetValue(
                    "IsDJ",
                    out object djValue
                )
            )
            {
                // The unboxing casts require the properties to have been stored as bool and int;
                // any other type throws InvalidCastException.
                isDJ = (bool)djValue;
            }

            if (
                player.CustomProperties
                .TryGetValue(
                    "NameColor",
                    out object colorValue
                )
            )
            {
                // ToString accepts a value of any type, so the color needs no cast.
                color =
                    colorValue.ToString();
            }

            if (
                player.CustomProperties
                .TryGetValue(
                    "AvatarIndex",
                    out object avatarValue
                )
            )
            {
                avatarIndex =
                    (int)avatarValue;
            }

            UserListEntry entry =
                Instantiate(
                    userEntryPrefab,
                    contentRoot
                );

            entry.Setup(
                player.NickName,
                color,
                isDJ,
                avatarIndex
            );
        }
    }
}
