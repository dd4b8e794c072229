/*
 * A singleton that downloads a JSON config at Start, keeps its DJ list, and decides whether the
 * local player is an authorized DJ by matching the player name and the saved DJ password. IsLoaded
 * becomes true whether loading succeeds or fails, so callers can wait on it. Authorize recomputes
 * IsAuthorized and the matched DJ; DJSettings calls it again after password changes. Station admin
 * rights come from the matched DJ's station list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class DJAuthorizationManager : MonoBehaviour
{
    public static DJAuthorizationManager Instance;

    [Header("Server Config")]
    [SerializeField]
    private string configUrl = "https://config.example/chat/chatconfig.json";

    private ChatConfig serverConfig;

    private List<DJUser> authorizedDJs =
        new List<DJUser>();

    private DJUser currentDJ;

    public bool IsAuthorized
    {
        get;
        private set;
    }

    public bool IsLoaded
    {
        get;
        private set;
    }

    public string CurrentDJName
    {
        get
        {
            if (currentDJ == null)
                return "";

            return currentDJ.name;
        }
    }

    public string CurrentDJPassword
    {
        get
        {
            if (currentDJ == null)
                return "";

            return currentDJ.password;
        }
    }

    /// <summary>
    /// The first instance wins and survives scene loads, and later duplicates destroy their own
    /// GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance != null &&
            Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        StartCoroutine(LoadAndAuthorize());
    }

    /// <summary>
    /// The using declaration disposes the request when the coroutine ends, including on the early
    /// yield break paths.
    /// </summary>
    IEnumerator LoadAndAuthorize()
    {
        using UnityWebRequest request =
            UnityWebRequest.Get(configUrl);

        yield return request.SendWebRequest();

        if (request.result !=
            UnityWebRequest.Result.Success)
        {
            Debug.LogError(
                "DJ Config konnte nicht geladen werden."
            );

            // Set even on failure, so code waiting for loading does not wait forever. IsAuthorized
            // stays false.
            IsLoaded = true;

            yield break;
        }

        // FromJson throws on malformed JSON. The catch keeps the previous list, which is empty
        // before any load succeeds.
        try
        {
            serverConfig =
                JsonUtility.FromJson<ChatConfig>(
                    request.downloadHandler.text
                );

            if (serverConfig != null)
            {
                authorizedDJs =
                    serverConfig.djs;
            }
        }
        catch
        {
            Debug.LogError(
                "Fehler beim Lesen der DJ Config."
            );

            IsLoaded = true;

            yield break;
        }

        Authorize();

        IsLoaded = true;
    }

    /// <summary>
    /// State is reset first, so every early return leaves the player unauthorized. The name match
    /// ignores case ("dj one" matches "DJ One"), but the password must match exactly. The first
    /// matching entry wins. Before the config loads, the list is empty and nothing matches.
    /// </summary>
    public void Authorize()
    {
        IsAuthorized = false;
        currentDJ = null;

        if (ProfileManager.Instance == null)
            return;

        string playerName =
            ProfileManager.Instance.GetPlayerName();

        string djPassword =
            DJSettings.GetSavedPassword();

        if (string.IsNullOrWhiteSpace(playerName))
            return;

        if (string.IsNullOrWhiteSpace(djPassword))
            return;

        foreach (DJUser dj in authorizedDJs)
        {
            if (!dj.name.Equals(
                playerName,
                System.StringComparison.OrdinalIgnoreCase))
                continue;

            if (dj.password != djPassword)
                continue;

            IsAuthorized = true;
            currentDJ = dj;

            Debug.Log(
                "DJ autorisiert: " +
                playerName
            );

            return;
        }

        Debug.Log(
            "Keine DJ Autorisierung für " +
            playerName
        );
    }

    /// <summary>
    /// Requires a successful Authorize. The station list is scanned linearly, and a null list
    /// grants nothing.
    /// </summary>
    public bool IsStationAdmin(
        int stationID)
    {
        if (!IsAuthorized)
            return false;

        if (currentDJ == null)
            return false;

        if (currentDJ.stations == null)
            return false;

        foreach (int station
            in currentDJ.stations)
        {
            if (station == stationID)
                return true;
        }

        return false;
    }
}
