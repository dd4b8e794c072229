/*
 * Builds the current DJ's request queue as a list of rows and a detail panel for the selected
 * request, with buttons that move the request between statuses. When enabled, a coroutine waits
 * until RequestManager exists, then subscribes to its update and selection events and builds the
 * list. RefreshQueue rebuilds the rows on each update. OnRequestSelected fills the detail fields
 * and enables only the buttons that fit the request's status. Each action method sends a status
 * change or delete for selectedRequest, then asks the manager to clear its selection.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DJQueueUI : MonoBehaviour
{
    [Header("Queue")]
    [SerializeField] private Transform contentParent;
    [SerializeField] private GameObject requestItemPrefab;

    [Header("Detail Fields")]
    [SerializeField] private TMP_Text songText;
    [SerializeField] private TMP_Text requesterText;
    [SerializeField] private TMP_Text recipientText;
    [SerializeField] private TMP_Text greetingText;
    [SerializeField] private TMP_Text commentText;
    [SerializeField] private TMP_Text djText;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private TMP_Text createdText;

    [Header("Reject")]
    [SerializeField] private TMP_InputField rejectReasonInput;

    [Header("Buttons")]
    [SerializeField] private Button acceptButton;
    [SerializeField] private Button rejectButton;
    [SerializeField] private Button playingButton;
    [SerializeField] private Button playedButton;
    [SerializeField] private Button deleteButton;

    [Header("Status Colors")]
    [SerializeField] private Color pendingColor;
    [SerializeField] private Color acceptedColor;
    [SerializeField] private Color rejectedColor;
    [SerializeField] private Color playingColor;
    [SerializeField] private Color playedColor;

    /// <summary>
    /// Rows created by the latest RefreshQueue; emptied together with destroying the old child
    /// objects.
    /// </summary>
    private readonly List<RequestItemUI> spawnedItems =
        new List<RequestItemUI>();

    /// <summary>
    /// Request currently shown in the detail panel; while null, every action method returns without
    /// calling the manager.
    /// </summary>
    private SongRequest selectedRequest;

    private void OnEnable()
    {
        StartCoroutine(WaitForManager());
    }

    /// <summary>
    /// Polls once per frame until the manager exists, so the order in which objects wake up doesn't
    /// matter. Unity stops coroutines when the behaviour is disabled, so disabling it before the
    /// manager appears leaves nothing subscribed.
    /// </summary>
    private IEnumerator WaitForManager()
    {
        yield return new WaitUntil(() =>
            RequestManager.Instance != null
        );

        RequestManager.Instance.OnRequestsUpdated += RefreshQueue;
        RequestManager.Instance.OnRequestSelected += OnRequestSelected;

        RefreshQueue();
    }

    /// <summary>
    /// Removing a handler that was never added has no effect in C#, so this also works when the
    /// coroutine never got as far as subscribing.
    /// </summary>
    private void OnDisable()
    {
        if (RequestManager.Instance == null)
            return;

        RequestManager.Instance.OnRequestsUpdated -= RefreshQueue;
        RequestManager.Instance.OnRequestSelected -= OnRequestSelected;
    }

    private void Start()
    {
        // Starts the panel empty with every button disabled. The refresh below needs both
        // managers, because RefreshQueue reads the DJ name.
        ClearDetails();

        if (RequestManager.Instance != null &&
            DJAuthorizationManager.Instance != null)
            RefreshQueue();
    }

    /// <summary>
    /// Throws away all rows and creates one RequestItemUI per open request for the current DJ, in
    /// the order GetDJRequests returns them.
    /// </summary>
    public void RefreshQueue()
    {
        foreach (Transform child in contentParent)
        {
            // Destroy takes effect at the end of the frame, so enumerating the children while
            // destroying them keeps working.
            Destroy(child.gameObject);
        }

        spawnedItems.Clear();

        string djName = DJAuthorizationManager.Instance.CurrentDJName;

        List<SongRequest> requests =
            RequestManager.Instance.GetDJRequests(djName);

        foreach (SongRequest request in requests)
        {
            // Finished requests get no row. For example, a request marked Played disappears at the
            // next refresh.
            if (request.status == "Rejected" ||
                request.status == "Played")
                continue;

            GameObject obj =
                Instantiate(requestItemPrefab, contentParent);

            RequestItemUI item =
                obj.GetComponent<RequestItemUI>();

            item.Setup(request);

            spawnedItems.Add(item);
        }
    }

    /// <summary>
    /// A null selection clears the panel. Any other request fills the fields and sets which buttons
    /// can be pressed.
    /// </summary>
    private void OnRequestSelected(SongRequest request)
    {
        if (request == null)
        {
            ClearDetails();
            return;
        }

        string currentDJ = DJAuthorizationManager.Instance.CurrentDJName;

        // A request aimed at another DJ is ignored, and the previous details and buttons stay as
        // they were.
        if (request.targetDJ != currentDJ)
            return;

        selectedRequest = request;

        songText.text = request.song;
        requesterText.text = request.requester;
        recipientText.text = request.recipient;
        greetingText.text = request.greeting;
        commentText.text = request.comment;
        djText.text = request.targetDJ;
        statusText.text = request.status;
        createdText.text = request.createdAt;

        if (rejectReasonInput != null)
            rejectReasonInput.text = "";

        statusText.color =
            GetStatusColor(request.status);

        // The buttons follow the status order: Pending can be accepted or rejected, Accepted can
        // go to Playing, and Playing can go to Played.
        acceptButton.interactable =
            request.status == "Pending";

        rejectButton.interactable =
            request.status == "Pending";

        playingButton.interactable =
            request.status == "Accepted";

        playedButton.interactable =
            request.status == "Playing";

        // Deleting is only offered before a request starts playing.
        deleteButton.interactable =
            request.status == "Pending" || request.status == "Accepted";
    }

    /// <summary>
    /// Resets the selection and empties every field, so that no action button stays enabled without
    /// a request.
    /// </summary>
    private void ClearDetails()
    {
        selectedRequest = null;

        songText.text = "";
        requesterText.text = "";
        recipientText.text = "";
        greetingText.text = "";
        commentText.text = "";
        djText.text = "";
        statusText.text = "";
        createdText.text = "";

        if (rejectReasonInput != null)
            rejectReasonInput.text = "";

        acceptButton.interactable = false;
        rejectButton.interactable = false;
        playingButton.interactable = false;
        playedButton.interactable = false;
        deleteButton.interactable = false;
    }

    public void AcceptRequest()
    {
        if (selectedRequest == null)
            return;

        // Changes the status through the manager by id instead of editing the local object, so the
        // manager's data stays the only record.
        RequestManager.Instance.UpdateStatus(
            selectedRequest.id,
            "Accepted"
        );

        RequestManager.Instance.ClearSelection();
    }

    public void RejectRequest()
    {
        if (selectedRequest == null)
            return;

        // The reason is trimmed. Without an input field it is an empty string, so rejecting still
        // works.
        string reason = rejectReasonInput != null
            ? rejectReasonInput.text.Trim()
            : "";

        RequestManager.Instance.UpdateStatus(
            selectedRequest.id,
            "Rejected",
            reason
        );

        if (rejectReasonInput != null)
            rejectReasonInput.text = "";

        RequestManager.Instance.ClearSelection();
    }

    public void PlayingRequest()
    {
        if (selectedRequest == null)
            return;

        RequestManager.Instance.UpdateStatus(
            selectedRequest.id,
            "Playing"
        );

        RequestManager.Instance.ClearSelection();
    }

    public void PlayedRequest()
    {
        if (selectedRequest == null)
            return;

        RequestManager.Instance.UpdateStatus(
            selectedRequest.id,
            "Played"
        );

        RequestManager.Instance.ClearSelection();
    }

    public void DeleteRequest()
    {
        if (selectedRequest == null)
            return;

        RequestManager.Instance.DeleteRequest(
            selectedRequest.id
        );

        RequestManager.Instance.ClearSelection();
    }
    
    /// <summary>
    /// Maps the five known status strings to the inspector colors. Any other value, including null,
    /// gives white.
    /// </summary>
    private Color GetStatusColor(string status)
    {
        switch (status)
        {
            case "Pending":
                return pendingColor;

            case "Accepted":
                return acceptedColor;

            case "Rejected":
                return rejectedColor;

            case "Playing":
                return playingColor;

            case "Played":
                return playedColor;

            default:
                return Color.white;
        }
    }
}
