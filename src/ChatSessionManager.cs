using Photon.Pun;
using UnityEngine;

/// <summary>
/// Hält die Chat-Sitzung: das Chatfenster des aktuellen Layouts öffnet sich, sobald der Chatraum
/// betreten ist, folgt jedem Layoutwechsel und schließt sich zusammen mit der Verbindung.
/// </summary>
public class ChatSessionManager : MonoBehaviour
{
    public static ChatSessionManager Instance;

    [Header("Chat Windows (same order as layouts)")]
    [SerializeField]
    private GameObject[] chatWindows;

    private int currentLayoutIndex = -1;

    private bool chatOpen;

    private void Awake()
    {
        Instance = this;

        ShowWindow(-1);
    }

    /// <summary>
    /// Vom PlayerSetup aufgerufen, sobald der Chatraum betreten ist.
    /// </summary>
    public void OpenChat()
    {
        chatOpen = true;

        ShowWindow(currentLayoutIndex);
    }

    /// <summary>
    /// Schließt das Chatfenster und trennt die Verbindung zum Chat.
    /// </summary>
    public void CloseChat()
    {
        chatOpen = false;

        ShowWindow(-1);

        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// Vom LayoutManager nach jedem Wechsel aufgerufen: ein offener Chat wandert ins neue Layout.
    /// </summary>
    public void RefreshLayout(int layoutIndex)
    {
        currentLayoutIndex = layoutIndex;

        ShowWindow(chatOpen ? currentLayoutIndex : -1);
    }

    private void ShowWindow(int layoutIndex)
    {
        for (int i = 0; i < chatWindows.Length; i++)
        {
            if (chatWindows[i] != null)
            {
                chatWindows[i].SetActive(i == layoutIndex);
            }
        }
    }
}
