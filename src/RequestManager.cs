/*
 * Keeps the client's copy of a server-side list of song requests. On start it downloads a raw chat
 * config text, then the request list. Adding, updating a status and deleting each post a form and
 * then call Refresh, so Requests only changes through LoadRequests. Each reload compares statuses
 * with a per-id cache and shows popups for requests that became accepted, playing or rejected.
 * Other scripts learn of new data through OnRequestsUpdated and of selection changes through
 * OnRequestSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class RequestManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a later instance destroys its own GameObject, so the first one stays.
    /// </summary>
    public static RequestManager Instance;


    [Header("URLs")]
    [SerializeField] private string getRequestsURL;
    [SerializeField] private string addRequestURL;
    [SerializeField] private string updateRequestURL;
    [SerializeField] private string deleteRequestURL;

    [SerializeField] private string chatConfigURL;

    /// <summary>
    /// Null until LoadChatConfig succeeds; it is handed out unparsed.
    /// </summary>
    private string chatConfigRaw;

    public event Action OnRequestsUpdated;
    public event Action<SongRequest> OnRequestSelected;

    [Header("Debug")]
    [SerializeField] private bool showDebug = true;



    public List<SongRequest> Requests = new List<SongRequest>();

    /// <summary>
    /// Assigning this field directly raises no event; SelectRequest and ClearSelection set it and
    /// notify listeners.
    /// </summary>
    public SongRequest SelectedRequest;

    /// <summary>
    /// Handle of the load started by the latest Refresh, so the next Refresh can stop it while it
    /// is still running.
    /// </summary>
    private Coroutine refreshRoutine;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// The config is loaded completely before the first request list. This first load is not stored
    /// in refreshRoutine.
    /// </summary>
    IEnumerator Start()
    {
        yield return LoadChatConfig();
        yield return LoadRequests();
    }

    /// <summary>
    /// Last seen status for each request id, kept across reloads; entries are only added or
    /// overwritten.
    /// </summary>
    private readonly Dictionary<int, string>
requestStatusCache = new Dictionary<int, string>();

    IEnumerator LoadChatConfig()
    {
        using UnityWebRequest req = UnityWebRequest.Get(chatConfigURL);
        yield return req.SendWebRequest();

        if (req.result == UnityWebRequest.Result.Success)
        {
            chatConfigRaw = req.downloadHandler.text;

            if (showDebug)
            {
                Debug.Log("CHAT CONFIG: " + chatConfigRaw);
            }
        }
        else
        {
            Debug.LogError("ChatConfig konnte nicht geladen werden");
        }
    }

    public string GetChatConfig()
    {
        return chatConfigRaw;
    }

    /// <summary>
    /// When the request fails, it logs the error and returns with Requests unchanged and no
    /// OnRequestsUpdated event.
    /// </summary>
    IEnumerator LoadRequests()
    {
        Debug.Log("LOAD REQUESTS");
        using UnityWebRequest req =
            UnityWebRequest.Get(getRequestsURL);

        yield return req.SendWebRequest();

        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(req.error);
            yield break;
        }

        if (showDebug)
        {
            Debug.Log(req.downloadHandler.text);
        }

        // This parses into the nested RequestResponse class declared below, not the top-level
        // class of the same name.
        RequestResponse response =
            JsonUtility.FromJson<RequestResponse>(
                req.downloadHandler.text
            );

        Debug.Log(req.downloadHandler.text);

        // A null parse result becomes an empty list.
        List<SongRequest> newRequests =
    response != null
    ? response.requests
    : new List<SongRequest>();
        Debug.Log("STATUS CHECK");
        // Status popups are raised before listeners receive the new list through
        // OnRequestsUpdated.
        CheckForStatusChanges(newRequests);
        Requests = newRequests;

        OnRequestsUpdated?.Invoke();
    }

    public void Refresh()
    {
        if (refreshRoutine != null)
        {
            StopCoroutine(refreshRoutine);
        }

        refreshRoutine =
            StartCoroutine(LoadRequests());
    }

    public void AddRequest(SongRequest r)
    {
        StartCoroutine(AddRoutine(r));
    }

    /// <summary>
    /// Sends the request fields as form text; isSelected, id, status and createdAt are not sent.
    /// </summary>
    IEnumerator AddRoutine(SongRequest r)
    {
        WWWForm f = new WWWForm();

        f.AddField("requester", r.requester);
        f.AddField("targetDJ", r.targetDJ);
        f.AddField("recipient", r.recipient);
        f.AddField("song", r.song);
        f.AddField("greeting", r.greeting);
        f.AddField("comment", r.comment);

        f.AddField("djName", r.djName);

        using UnityWebRequest req =
            UnityWebRequest.Post(addRequestURL, f);

        yield return req.SendWebRequest();

        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(req.error);
        }

        if (showDebug)
        {
            Debug.Log(
                "ADD RESPONSE: " +
                req.downloadHandler.text
            );
        }
        // Waits briefly, then reloads whether or not the post succeeded.
        yield return new WaitForSeconds(0.1f);
        Refresh();
    }

    /// <summary>
    /// The two-argument form sends an empty rejectReason.
    /// </summary>
    public void UpdateStatus(
    int id,
    string status)
    {
        UpdateStatus(
            id,
            status,
            ""
        );
    }

    public void UpdateStatus(
        int id,
        string status,
        string rejectReason)
    {
        StartCoroutine(
            UpdateRoutine(
                id,
                status,
                rejectReason
            )
        );
    }

    IEnumerator UpdateRoutine(
    int id,
    string status,
    string rejectReason)
    {
        WWWForm f = new WWWForm();

        f.AddField("id", id);
        f.AddField("status", status);
        f.AddField("rejectReason", rejectReason);

        using UnityWebRequest req =
            UnityWebRequest.Post(
                updateRequestURL,
                f
            );

        yield return req.SendWebRequest();

        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(req.error);
        }

        if (showDebug)
        {
            Debug.Log(
                "UPDATE RESPONSE: " +
                req.downloadHandler.text
            );
        }

        // Reloads even after a failed post, so the list reflects whatever the server now holds.
        Refresh();
    }

    IEnumerator AutoClosePopup(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.Close();
        }
    }

    public void DeleteRequest(int id)
    {
        StartCoroutine(DeleteRoutine(id));
    }

    IEnumerator DeleteRoutine(int id)
    {
        WWWForm f = new WWWForm();

        f.AddField("id", id);

        using UnityWebRequest req =
            UnityWebRequest.Post(deleteRequestURL, f);

        yield return req.SendWebRequest();

        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(req.error);
        }

        if (showDebug)
        {
            Debug.Log(
                "DELETE RESPONSE: " +
                req.downloadHandler.text
            );
        }

        // Reloads even after a failed delete, just like the add and update routines.
        Refresh();
    }

    public void SelectRequest(SongRequest r)
    {
        SelectedRequest = r;

        // The event fires even when r is already selected, so listeners refill their views with
        // the object passed in.
        OnRequestSelected?.Invoke(r);
    }

    public void ClearSelection()
    {
        SelectedRequest = null;

        OnRequestSelected?.Invoke(null);
    }

    /// <summary>
    /// Exact, case-sensitive name comparison; null entries in Requests are skipped.
    /// </summary>
    public List<SongRequest> GetDJRequests(string dj)
    {
        return Requests.FindAll(
            r => r != null && r.targetDJ == dj
        );
    }

    public List<SongRequest> GetUserRequests(string user)
    {
        return Requests.FindAll(
            r => r != null && r.requester == user
        );
    }

    /// <summary>
    /// The first time an id is seen, its status is only recorded, so requests already in a state at
    /// startup show no popup. For example, id 7 is cached as "Pending" and the next load returns
    /// "Accepted": the cache becomes "Accepted", and if the local player made the request, a
    /// success popup appears.
    /// </summary>
    private void CheckForStatusChanges(
    List<SongRequest> newRequests)
    {
        // Without a profile or a non-blank name nothing is cached, so the first load after a name
        // exists counts as first sight for every id.
        if (ProfileManager.Instance == null)
            return;

        string myName =
            ProfileManager.Instance.GetPlayerName();

        if (string.IsNullOrWhiteSpace(myName))
            return;

        foreach (SongRequest r in newRequests)
        {
            Debug.Log("REQUEST " + r.id + " STATUS=" + r.status + " USER=" + r.requester);
            if (!requestStatusCache.ContainsKey(r.id))
            {
                requestStatusCache.Add(r.id, r.status);
                continue;
            }

            string oldStatus =
                requestStatusCache[r.id];

            if (oldStatus == r.status)
                continue;

            Debug.Log(
                    "STATUS CHANGED -> " +
oldStatus +
" -> " +
r.status

            );

            // The cache is updated for every status; statuses other than the three below change
            // only the cache.
            requestStatusCache[r.id] = r.status;

            switch (r.status)
            {
                case "Accepted":

                    Debug.Log("SHOW ACCEPTED POPUP");

                    if (r.requester == myName)
                    {
                        ShowSuccessPopup(
                            "REQUEST_ACCEPTED_MESSAGE"
                        );
                    }

                    break;

                case "Playing":

                    Debug.Log("SHOW PLAYING POPUP");

                    if (r.requester == myName)
                    {
                        ShowDJPopup(
                            "REQUEST_PLAYING_MESSAGE",
                            r.song
                        );
                    }

                    // Everyone except the target DJ gets an info text with requester, song and
                    // recipient as {0}, {1}, {2}, so a requester who is not the DJ sees both this
                    // and the popup above.
                    if (r.targetDJ != myName)
                    {
                        string msgUser;

                        msgUser =
                        string.Format(
                            I2.Loc.LocalizationManager.GetTranslation(
                                "REQUEST_DJ_MESSAGE"
                            ),
                            r.requester,
                            r.song,
                            r.recipient
                        );

                        // A greeting line is added only when the greeting is not blank.
                        if (!string.IsNullOrWhiteSpace(r.greeting))
                        {
                            msgUser +=
                                "\n" +
                                string.Format(
                                    I2.Loc.LocalizationManager.GetTranslation(
                                        "REQUEST_GREETING"
                                    ),
                                    r.greeting
                                );
                        }

                        ShowInfoPopup(msgUser);
                    }

                    break;

                case "Rejected":

                    Debug.Log("SHOW REJECTED POPUP");

                    if (r.requester == myName)
                    {
                        // The localized template receives the reject reason as {0}.
                        string msg =
                            string.Format(
                                I2.Loc.LocalizationManager.GetTranslation(
                                    "REQUEST_REJECTED_MESSAGE"
                                ),
                                r.rejectReason
                            );

                        ShowErrorPopup(msg);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Each popup helper does nothing while ErrorPopupUI has no instance.
    /// </summary>
    private void ShowSuccessPopup(string key)
    {
        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.ShowLocalizedSuccess(key);
        }
    }

    private void ShowErrorPopup(string message)
    {
        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.ShowError(message);
        }
    }
    private void ShowInfoPopup(string message)
    {
        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.ShowInfo(message);
        }
    }

    private void ShowDJPopup(string key, params object[] args)
    {
        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.ShowLocalizedDJ(key, args);
        }
    }

    /// <summary>
    /// Nested type that LoadRequests parses into; only its requests list is read.
    /// </summary>
    [Serializable]
    public class RequestResponse
    {
        public List<SongRequest> requests;
    }
}
