/*
 * Shows the local player's own song requests as a list, plus the details of the selected one. When
 * enabled, it waits for RequestManager, subscribes to its update and selection events, and builds
 * the list. Selection goes through RequestManager.SelectRequest, and OnRequestSelected fills the
 * detail fields only for requests made by this player. After each reload the previous selection is
 * looked up by id in the new list and selected again, or the details are cleared if it is gone.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UserQueueUI : MonoBehaviour
{
    [Header("Queue")]
    [SerializeField] private Transform contentParent;

    [SerializeField]
    private GameObject requestItemPrefab;

    [Header("Detail Fields")]
    [SerializeField] private TMP_Text songText;
    [SerializeField] private TMP_Text requesterText;
    [SerializeField] private TMP_Text recipientText;
    [SerializeField] private TMP_Text greetingText;
    [SerializeField] private TMP_Text commentText;
    [SerializeField] private TMP_Text rejectReasonText;
    [SerializeField] private TMP_Text djText;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private TMP_Text createdText;

    [Header("Buttons")]
    [SerializeField] private Button deleteButton;

    private SongRequest selectedRequest;

    /// <summary>
    /// Items in creation order, used for counting and for SelectFirstRequest.
    /// </summary>
    private readonly List<RequestItemUI>
 spawnedItems =
 new List<RequestItemUI>();

    void OnEnable()
    {
        // A coroutine because RequestManager.Instance may not exist yet when this component is
        // enabled.
        StartCoroutine(WaitForManager());
    }

    IEnumerator WaitForManager()
    {
        yield return new WaitUntil(() =>
            RequestManager.Instance != null
        );

        RequestManager.Instance.OnRequestsUpdated += RefreshQueue;

        RequestManager.Instance.OnRequestSelected += OnRequestSelected;

        RefreshQueue();
    }

    void OnDisable()
    {
        // If the manager is already gone, the handlers cannot be removed and nothing is done.
        if (RequestManager.Instance == null)
            return;

        RequestManager.Instance.OnRequestsUpdated -= RefreshQueue;

        RequestManager.Instance.OnRequestSelected -= OnRequestSelected;
    }

    /// <summary>
    /// Start runs after the first OnEnable, so the fields begin empty and the delete button
    /// disabled.
    /// </summary>
    void Start()
    {
        ClearDetails();
    }

    void RefreshQueue()
    {
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        // Cleared at once even though the old objects are destroyed at the end of the frame, so
        // RequestCount counts only the new items.
        spawnedItems.Clear();

        string myName =
            ProfileManager.Instance.GetPlayerName();

        List<SongRequest> items =
            RequestManager.Instance.GetUserRequests(myName);

        foreach (SongRequest r in items)
        {
            GameObject obj =
Instantiate(
    requestItemPrefab,
    contentParent
);

            RequestItemUI ui =
                obj.GetComponent<RequestItemUI>();

            ui.Setup(r);

            spawnedItems.Add(ui);
        }

        // Each reload builds new SongRequest objects, so the selection is found again by id.
        // SelectRequest raises OnRequestSelected, which refills the details; for example, a
        // selected id 12 that became "Rejected" now shows that status and enables delete.
        if (selectedRequest != null)
        {
            SongRequest refreshed =
                items.Find(r => r.id == selectedRequest.id);

            if (refreshed != null)
            {
                RequestManager.Instance.SelectRequest(refreshed);
            }
            else
            {
                ClearDetails();
            }
        }
    }

    void OnRequestSelected(SongRequest request)
    {
        if (request == null)
        {
            ClearDetails();
            return;
        }

        string myName =
    ProfileManager.Instance.GetPlayerName();

        // Requests made by other players are ignored, and the previous details stay as they are.
        if (request.requester != myName)
        {
            return;
        }

        selectedRequest = request;

        songText.text = request.song;
        requesterText.text = request.requester;
        recipientText.text = request.recipient;
        greetingText.text = request.greeting;
        commentText.text = request.comment;
        rejectReasonText.text = request.rejectReason;
        djText.text = request.targetDJ;
        statusText.text = request.status;
        createdText.text = request.createdAt;

        // Deleting is allowed only for "Pending", "Rejected" and "Played"; "Accepted" and
        // "Playing" keep the button disabled.
        deleteButton.interactable =
            (request.status == "Pending" 
            || request.status == "Rejected" 
            || request.status == "Played");
    }

    public void DeleteSelectedRequest()
    {
        if (selectedRequest == null) return;

        RequestManager.Instance.DeleteRequest(
            selectedRequest.id
        );

        // ClearSelection raises OnRequestSelected with null, so the details clear immediately,
        // while the list itself updates only after the server answers and Refresh runs.
        RequestManager.Instance.ClearSelection();
    }

    public void RefreshButton()
    {
        RequestManager.Instance.Refresh();
    }

    public void ClearSelectionButton()
    {
        RequestManager.Instance.ClearSelection();
    }

    /// <summary>
    /// The first item follows GetUserRequests order, which is the order of the server's list.
    /// </summary>
    public void SelectFirstRequest()
    {
        if (spawnedItems.Count == 0)
            return;

        RequestManager.Instance.SelectRequest(
            spawnedItems[0].GetRequest()
        );
    }

    public SongRequest GetSelectedRequest()
    {
        return selectedRequest;
    }

    public bool HasSelection()
    {
        return selectedRequest != null;
    }

    public int RequestCount()
    {
        return spawnedItems.Count;
    }

    /// <summary>
    /// Clears only this view; RequestManager's data is untouched, and the next update rebuilds the
    /// list.
    /// </summary>
    public void ClearQueue()
    {
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        spawnedItems.Clear();

        ClearDetails();
    }

    void ClearDetails()
    {
        // Resetting this means the next RefreshQueue has nothing to select again.
        selectedRequest = null;

        songText.text = "";
        requesterText.text = "";
        recipientText.text = "";
        greetingText.text = "";
        commentText.text = "";
        rejectReasonText.text = "";
        djText.text = "";
        statusText.text = "";
        createdText.text = "";

        deleteButton.interactable = false;
    }
}
