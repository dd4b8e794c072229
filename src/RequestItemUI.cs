/*
 * One row of the DJ queue. It shows a request's song, requester and status, colors its background
 * by status, and asks RequestManager to select its request when clicked. Once the manager exists,
 * the row subscribes to its events. When the selection changes, it animates scale and alpha toward
 * the selected or the normal look. When the request list changes, it looks its request up again by
 * id so the texts and color stay current. Only one animation coroutine runs at a time.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RequestItemUI : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Button button;

    [SerializeField] private TMP_Text songText;
    [SerializeField] private TMP_Text requesterText;
    [SerializeField] private TMP_Text statusText;

    [SerializeField] private CanvasGroup canvasGroup;

    [Header("Behaviour")]
    [SerializeField] private bool useScale = true;
    [SerializeField] private bool useFade = true;

    [Header("Animation")]
    [SerializeField] private float animationSpeed = 8f;

    /// <summary>
    /// Targets for the animation: a selected row grows to 1.05 times its size and becomes fully
    /// opaque, while other rows stay at scale 1 with alpha 0.9.
    /// </summary>
    [SerializeField] private float selectedScale = 1.05f;
    [SerializeField] private float normalAlpha = 0.9f;
    [SerializeField] private float selectedAlpha = 1f;

    [Header("Status Colors")]
    [SerializeField] private Color pendingColor = Color.yellow;
    [SerializeField] private Color acceptedColor = Color.green;
    [SerializeField] private Color rejectedColor = Color.red;
    [SerializeField] private Color playingColor = Color.cyan;
    [SerializeField] private Color playedColor = Color.gray;


    private SongRequest request;
    /// <summary>
    /// The running animation, kept so a new selection can stop it before starting another.
    /// </summary>
    private Coroutine animationRoutine;

    private void Awake()
    {
        if (button != null)
        {
            button.onClick.AddListener(OnClicked);
        }
    }

    private void OnEnable()
    {
        StartCoroutine(WaitForManager());
    }

    /// <summary>
    /// Subscribes only after the manager exists; OnDisable removes both handlers again.
    /// </summary>
    private IEnumerator WaitForManager()
    {
        yield return new WaitUntil(() =>
            RequestManager.Instance != null
        );

        RequestManager.Instance.OnRequestSelected += OnRequestSelected;
        RequestManager.Instance.OnRequestsUpdated += OnRequestsUpdated;
    }

    private void OnDisable()
    {
        if (RequestManager.Instance == null)
            return;

        RequestManager.Instance.OnRequestSelected -= OnRequestSelected;
        RequestManager.Instance.OnRequestsUpdated -= OnRequestsUpdated;
    }

    /// <summary>
    /// Called by the queue right after the row is created, to show the data and status color.
    /// </summary>
    public void Setup(SongRequest newRequest)
    {
        request = newRequest;

        RefreshTexts();
        ApplyStatusColor();
    }

    private void RefreshTexts()
    {
        if (request == null)
            return;

        songText.text = request.song;
        requesterText.text = request.requester;
        statusText.text = request.status;
    }

    private void OnClicked()
    {
        if (request != null)
        {
            RequestManager.Instance.SelectRequest(request);
        }
    }

    /// <summary>
    /// Ignores the argument and reads the selection from the manager instead, so every row works
    /// out for itself whether it is the selected one.
    /// </summary>
    private void OnRequestSelected(SongRequest selected)
    {
        if (!gameObject.activeInHierarchy)
            return;

        UpdateVisuals();
    }

    private void OnRequestsUpdated()
    {
        if (request == null)
            return;

        // Looks up the request by id, because the manager's list may hold new objects after an
        // update.
        SongRequest updated =
            RequestManager.Instance.Requests
            .Find(r => r.id == request.id);

        // When no match is found, the row keeps its old data.
        if (updated != null)
        {
            request = updated;
        }

        RefreshTexts();
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        RefreshTexts();
        ApplyStatusColor();

        // The row counts as selected only when the manager's selection has the same id.
        bool selected =
            RequestManager.Instance != null &&
            RequestManager.Instance.SelectedRequest != null &&
            RequestManager.Instance.SelectedRequest.id == request.id;

        // Stopping the previous animation keeps two coroutines from fighting over the scale and
        // alpha.
        if (animationRoutine != null)
            StopCoroutine(animationRoutine);

        animationRoutine =
            StartCoroutine(
                Animate(selected)
            );
    }

    private void ApplyStatusColor()
    {
        if (backgroundImage == null ||
            request == null)
            return;

        backgroundImage.color = GetStatusColor(request.status);
    }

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
    /// <summary>
    /// Each frame moves scale and alpha a fraction deltaTime × animationSpeed of the remaining gap.
    /// At 60 fps and speed 8 that is about 13%. Growing from scale 1 to 1.05 starts at a distance
    /// of about 0.087 and drops below 0.001 after roughly 31 frames, about half a second. When the
    /// factor is 1 or more, Lerp clamps it and the target is reached in one step.
    /// </summary>
    private IEnumerator Animate(bool selected)
    {
        Vector3 targetScale =
            selected
            ? Vector3.one * selectedScale
            : Vector3.one;

        float targetAlpha =
            selected
            ? selectedAlpha
            : normalAlpha;

        // The loop ends only when every active channel is within its tolerance: 0.001 for scale,
        // 0.01 for alpha.
        while (true)
        {
            bool finished = true;

            if (useScale)
            {
                transform.localScale =
                    Vector3.Lerp(
                        transform.localScale,
                        targetScale,
                        Time.deltaTime * animationSpeed
                    );

                if (
                    Vector3.Distance(
                        transform.localScale,
                        targetScale
                    ) > 0.001f
                )
                {
                    finished = false;
                }
            }

            if (useFade && canvasGroup != null)
            {
                canvasGroup.alpha =
                    Mathf.Lerp(
                        canvasGroup.alpha,
                        targetAlpha,
                        Time.deltaTime * animationSpeed
                    );

                if (
                    Mathf.Abs(
                        canvasGroup.alpha - targetAlpha
                    ) > 0.01f
                )
                {
                    finished = false;
                }
            }

            if (finished)
                break;

            yield return null;
        }

        // Snaps to the exact targets to remove the leftover gap. These lines run whatever useScale
        // and useFade are set to.
        transform.localScale = targetScale;

        if (canvasGroup != null)
        {
            canvasGroup.alpha = targetAlpha;
        }
    }
    /// <summary>
    /// Returns the request this row currently shows, which may be a newer object after an update.
    /// </summary>
    public SongRequest GetRequest()
    {
        return request;
    }
}
