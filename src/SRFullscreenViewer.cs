/*
 * Shows a gallery's images one at a time in a panel, with fades, an optional timed slideshow and a
 * delete action. Open copies the caller's list, fades the window in, may start the slideshow and
 * loads the start image. Next and Previous move currentIndex and call LoadCurrentImage, which
 * fills the text fields, shows the delete button to the image owner or a station admin, and asks
 * SRImageCache for the texture. A delete posts a form to the server and, on success, closes the
 * viewer and refreshes the station. Close stops the running coroutines and fades out before
 * clearing all state.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SRFullscreenViewer : MonoBehaviour
{
    // =========================
    // DISPLAY MODE
    // =========================

    public enum DisplayMode
    {
        /// <summary>
        /// Fit maps to AspectRatioFitter FitInParent, so the whole image stays visible inside the
        /// area. Fill maps to EnvelopeParent, so the image covers the area and the overflow is cut
        /// off.
        /// </summary>
        Fit,
        Fill
    }

    [Header("Display")]
    [SerializeField]
    private DisplayMode displayMode =
        DisplayMode.Fit;

    // =========================
    // UI
    // =========================

    [Header("UI")]
    [SerializeField] private GameObject panel;
    [SerializeField] private RawImage image;
    [SerializeField] private AspectRatioFitter aspectRatioFitter;
    [SerializeField] private CanvasGroup windowCanvas;
    [SerializeField] private CanvasGroup imageCanvas;

    // =========================
    // IMAGE INFORMATION
    // =========================

    [Header("Image Information")]
    [SerializeField] private TMP_Text ownerText;
    [SerializeField] private TMP_Text stationText;
    [SerializeField] private TMP_Text commentText;
    [SerializeField] private TMP_Text dateText;

    // =========================
    // DELETE
    // =========================

    [Header("Delete")]
    [SerializeField] private Button deleteButton;

    // =========================
    // SLIDESHOW
    // =========================

    [Header("Slideshow")]
    [SerializeField] private bool autoSlideshow = true;
    [SerializeField] private bool loop = true;
    /// <summary>
    /// Seconds that SlideshowRoutine waits before each automatic Next call.
    /// </summary>
    [SerializeField] private float slideshowTime = 5f;

    // =========================
    // FADE
    // =========================

    [Header("Fade")]
    [SerializeField] private float windowFade = 0.35f;
    /// <summary>
    /// Both fade lengths are in seconds. A value of zero or less skips the interpolation loop, so
    /// the alpha jumps straight to its end value.
    /// </summary>
    [SerializeField] private float imageFade = 0.25f;

    // =========================
    // INTERACTION
    // =========================

    [Header("Interaction")]
    [SerializeField] private bool closeOnClick = true;
    [SerializeField] private bool closeOnEscape = true;

    // =========================
    // REFERENCES
    // =========================

    [SerializeField] private ServerConfig serverConfig;

    /// <summary>
    /// The gallery that called Open. A successful delete refreshes it when no SRGalleryManager
    /// exists.
    /// </summary>
    private SRImageGallery gallery;

    /// <summary>
    /// A private copy of the list passed to Open. currentIndex indexes into it, and CloseRoutine
    /// empties it.
    /// </summary>
    private readonly List<SRImageData> images =
        new List<SRImageData>();

    // =========================
    // RUNTIME
    // =========================

    private int currentIndex;

    /// <summary>
    /// The handles are kept so each routine can be stopped before a new one starts. windowRoutine
    /// is used both by the fade-in in Open and by CloseRoutine, so opening during a close stops
    /// that close before it hides the panel.
    /// </summary>
    private Coroutine slideshowRoutine;
    private Coroutine fadeRoutine;
    private Coroutine windowRoutine;

    // =========================
    // SINGLETON
    // =========================

    public static SRFullscreenViewer Instance;

    // =========================
    // DEBUG
    // =========================

    [Header("Debug")]
    [SerializeField] private bool debugLog = false;

    // =====================================================
    // AWAKE
    // =====================================================

    private void Awake()
    {
        // Only the first viewer is kept. Any later copy destroys its whole GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);

            return;
        }

        Instance = this;

        // The viewer starts hidden with both canvases fully transparent, so the first Open fades
        // in from zero.
        panel.SetActive(false);

        if (windowCanvas != null)
        {
            windowCanvas.alpha = 0;
        }

        if (imageCanvas != null)
        {
            imageCanvas.alpha = 0;
        }

        if (deleteButton != null)
        {
            // The delete button stays hidden until LoadCurrentImage decides, for each image,
            // whether this client may delete it.
            deleteButton.gameObject.SetActive(false);

            deleteButton.onClick.AddListener(
                DeleteCurrentImage
            );
        }
    }

    // =====================================================
    // DESTROY
    // =====================================================

    private void OnDestroy()
    {
        if (deleteButton != null)
        {
            deleteButton.onClick.RemoveListener(
                DeleteCurrentImage
            );
        }
    }

    // =====================================================
    // UPDATE
    // =====================================================

    private void Update()
    {
        // Key and mouse input is handled only while the panel is open.
        if (!panel.activeSelf)
        {
            return;
        }

        // -------------------------------------------------
        // ESCAPE
        // -------------------------------------------------

        if (
            closeOnEscape &&
            Input.GetKeyDown(KeyCode.Escape)
        )
        {
            Close();

            // Returning here stops a click in the same frame from calling Close a second time.
            // That second call would restart the close fade, because the panel stays active until
            // CloseRoutine finishes.
            return;
        }

        if (
            closeOnClick &&
            Input.GetMouseButtonDown(0)
        )
        {
            Close();
        }
    }

    // =====================================================
    // OPEN
    // =====================================================

    public void Open(
        IReadOnlyList<SRImageData> galleryImages,
        int startIndex,
        SRImageGallery sourceGallery
    )
    {
        // startIndex is used without a check, and LoadCurrentImage indexes images with it. It must
        // therefore lie in 0..Count-1, or the lookup throws.
        gallery = sourceGallery;

        images.Clear();

        images.AddRange(
            galleryImages
        );

        currentIndex = startIndex;

        panel.SetActive(true);

        if (windowRoutine != null)
        {
            StopCoroutine(
                windowRoutine
            );
        }

        // The window always fades from 0 to 1, even if the viewer is already open.
        windowRoutine =
            StartCoroutine(

                FadeCanvas(

                    windowCanvas,

                    0f,
                    1f,

                    windowFade
                )
            );

        // Any earlier slideshow is stopped, so opening again never runs two timers at once.
        if (
            slideshowRoutine != null
        )
        {
            StopCoroutine(
                slideshowRoutine
            );
        }

        if (autoSlideshow)
        {
            slideshowRoutine =
                StartCoroutine(
                    SlideshowRoutine()
                );
        }

        LoadCurrentImage();
    }

    // =====================================================
    // SLIDESHOW
    // =====================================================

    private IEnumerator SlideshowRoutine()
    {
        // The loop runs until Close or Open stops it. When loop is off, the Next call after the
        // last image closes the viewer, and that close stops this routine.
        while (true)
        {
            yield return new WaitForSeconds(
                slideshowTime
            );

            Next();
        }
    }

    // =====================================================
    // LOAD
    // =====================================================

    private void LoadCurrentImage()
    {
        // The entry is kept in a local variable so the texture callback can check that the viewer
        // still shows this same image.
        SRImageData data =
            images[currentIndex];

        UpdateImageInfo();

        // ---------------------------------------------
        // DELETE BUTTON
        // ---------------------------------------------

        if (deleteButton != null)
        {
            // This re-enables the button, because DeleteCurrentImage disables it while a request
            // is under way.
            deleteButton.interactable = true;

            // Compares the owner ID stored with the image against this install's client ID.
            bool isOwner =
                (
                    data.owner_client_id
                    ==
                    SRClientID.Get()
                );

            bool stationAdmin = false;

            if (
                DJAuthorizationManager.Instance != null
            )
            {
                stationAdmin =
                    DJAuthorizationManager
                        .Instance
                        .IsStationAdmin(
                            data.station_id
                        );
            }

            if (debugLog)
            {
                Debug.Log(
                    "Owner: " + isOwner +
                    " | StationAdmin: " +
                    stationAdmin +
                    " | Station: " +
                    data.station_id
                );
            }

            // The button is visible for the image owner or for an admin of the image's station,
            // and hidden otherwise.
            deleteButton.gameObject.SetActive(
                isOwner ||
                stationAdmin
            );
        }

        // The text fields and the delete button were updated before this point, so they are
        // already correct when the cache is missing and no texture loads.
        if (SRImageCache.Instance == null)
        {
            Debug.LogError(
                "SRImageCache wurde nicht gefunden."
            );

            return;
        }

        // The bounds check inside the callback covers a list that CloseRoutine emptied before the
        // texture arrived, so the comparison never indexes an empty list.
        SRImageCache.Instance.LoadTexture(
            data.image_url,
            texture =>
            {
                // A late answer for an image no longer shown is dropped.
                if (
                    currentIndex < images.Count &&
                    images[currentIndex] == data
                )
                {
                    OnImageLoaded(texture);
                }
            }
        );
    }

    // =====================================================
    // IMAGE INFORMATION
    // =====================================================

    private void UpdateImageInfo()
    {
        // An index outside the list, for example after the list was cleared, leaves the text
        // fields unchanged.
        if (
            currentIndex < 0 ||
            currentIndex
                >= images.Count
        )
        {
            return;
        }

        SRImageData data =
            images[currentIndex];

        if (ownerText != null)
        {
            ownerText.text =
                data.owner_display_name;
        }

        if (stationText != null)
        {
            stationText.text =
                data.station_name;
        }

        if (commentText != null)
        {
            // An empty or whitespace-only comment is shown as "-".
            commentText.text =
                string.IsNullOrWhiteSpace(
                    data.comment
                )
                ? "-"
                : data.comment;
        }

        if (dateText != null)
        {
            // The date is shown exactly as the server sent it, with no formatting.
            dateText.text =
                data.created_at;
        }
    }

    // =====================================================
    // IMAGE LOADED
    // =====================================================

    private void OnImageLoaded(
        Texture2D texture
    )
    {
        // A null texture leaves the previous image on screen and skips the fade. The text fields
        // were already switched to the new entry.
        if (texture == null)
        {
            return;
        }

        image.texture = texture;

        // The ratio is width over height, for example 1920/1080 ≈ 1.78 for a landscape image and
        // 0.75 for a 600x800 portrait image.
        float ratio =
            texture.width /
            (float)texture.height;

        if (aspectRatioFitter != null)
        {
            aspectRatioFitter.aspectRatio =
                ratio;

            // The mode is set again for each image, so a change to displayMode takes effect on the
            // next loaded image.
            aspectRatioFitter.aspectMode =

                displayMode ==
                DisplayMode.Fit

                ? AspectRatioFitter.AspectMode
                    .FitInParent

                : AspectRatioFitter.AspectMode
                    .EnvelopeParent;
        }

        // A fade still running from the previous image is stopped, so only one fade drives
        // imageCanvas at a time.
        if (fadeRoutine != null)
        {
            StopCoroutine(
                fadeRoutine
            );
        }

        fadeRoutine =
            StartCoroutine(
                FadeImageRoutine()
            );

        if (debugLog)
        {
            Debug.Log(
                "Bild geladen."
            );
        }
    }

    // =====================================================
    // FADE IMAGE
    // =====================================================

    private IEnumerator
        FadeImageRoutine()
    {
        if (imageCanvas == null)
        {
            yield break;
        }

        // The image starts from invisible every time, so each new image fades in, even when the
        // previous one was fully shown.
        imageCanvas.alpha = 0;

        float timer = 0;

        while (
            timer < imageFade
        )
        {
            timer +=
                Time.deltaTime;

            // On the last frame timer/imageFade can go past 1, and Mathf.Lerp clamps that. With
            // 0.25 s at 60 fps the fade takes about 15 frames.
            imageCanvas.alpha =
                Mathf.Lerp(

                    0,
                    1,

                    timer
                    / imageFade
                );

            yield return null;
        }

        imageCanvas.alpha = 1;

        // The handle is cleared so that Close and OnImageLoaded do not stop a routine that has
        // already finished.
        fadeRoutine = null;
    }

    // =====================================================
    // FADE CANVAS
    // =====================================================

    private IEnumerator FadeCanvas(
        CanvasGroup canvas,
        float from,
        float to,
        float duration
    )
    {
        if (canvas == null)
        {
            yield break;
        }

        // The start alpha is set at once. CloseRoutine passes the current alpha, so a half-faded
        // canvas fades out from where it is instead of jumping.
        canvas.alpha = from;

        float timer = 0;

        while (
            timer < duration
        )
        {
            timer +=
                Time.deltaTime;

            canvas.alpha =
                Mathf.Lerp(

                    from,
                    to,

                    timer
                    / duration
                );

            yield return null;
        }

        // The canvas ends on exactly the target value, whatever the frame timing was.
        canvas.alpha = to;
    }

    // =====================================================
    // DELETE
    // =====================================================

    private void
        DeleteCurrentImage()
    {
        // The button is disabled first to block repeated clicks while the request runs. Only the
        // next LoadCurrentImage enables it again, so after a failure it stays disabled for the
        // current image.
        if (
            deleteButton != null
        )
        {
            deleteButton.interactable =
                false;
        }

        if (
            currentIndex < 0 ||
            currentIndex
                >= images.Count
        )
        {
            return;
        }

        StartCoroutine(
            DeleteRoutine()
        );
    }

    // =====================================================
    // DELETE ROUTINE
    // =====================================================

    private IEnumerator
        DeleteRoutine()
    {
        if (
            currentIndex < 0
        )
        {
            yield break;
        }

        if (
            currentIndex
            >= images.Count
        )
        {
            yield break;
        }

        // The ID and station are copied before the request, because Open or CloseRoutine can
        // change or empty images while the request is waiting.
        SRImageData data =
            images[currentIndex];

        int imageId =
            data.id;

        int stationID =
            data.station_id;

        // =====================================================
        // FORM
        // =====================================================

        WWWForm form =
            new WWWForm();

        form.AddField(
            "image_id",
            imageId
        );

        // The server receives this install's client ID, the same value LoadCurrentImage compares
        // for ownership.
        form.AddField(
            "client_id",
            SRClientID.Get()
        );

        // =====================================================
        // DJ AUTHORIZATION
        // =====================================================

        if (
            DJAuthorizationManager.Instance != null &&
            DJAuthorizationManager.Instance.IsAuthorized
        )
        {
            // The DJ credentials are sent only when the authorization manager reports an
            // authorized DJ. Otherwise both fields are sent empty, so the form always has the same
            // four fields.
            form.AddField(
                "dj_name",
                DJAuthorizationManager.Instance.CurrentDJName
            );

            form.AddField(
                "dj_password",
                DJAuthorizationManager.Instance.CurrentDJPassword
            );
        }
        else
        {
            form.AddField(
                "dj_name",
                ""
            );

            form.AddField(
                "dj_password",
                ""
            );
        }

        // =====================================================
        // REQUEST
        // =====================================================

        using (
            UnityWebRequest request =
                UnityWebRequest.Post(
                    serverConfig.DeleteImageUrl,
                    form
                )
        )
        {
            // The using block disposes of the request once the response has been read or the
            // routine leaves early.
            yield return request
                .SendWebRequest();

            if (
                request.result !=
                UnityWebRequest.Result.Success
            )
            {
                // On a transport or HTTP failure the viewer stays open on the same image.
                Debug.LogError(
                    request.error
                );

                yield break;
            }

            if (debugLog)
            {
                Debug.Log(
                    "DELETE RESPONSE"
                );

                Debug.Log(
                    request.downloadHandler.text
                );
            }

            // Even a successful HTTP reply counts only if its JSON parses and has success set to
            // true.
            SRImageResponse response =
                JsonUtility.FromJson<SRImageResponse>(
                    request.downloadHandler.text
                );

            if (
                response == null ||
                !response.success
            )
            {
                // The null-conditional operator lets this log run even when parsing returned no
                // object.
                Debug.LogError(
                    response?.message
                );

                yield break;
            }
        }

        // =====================================================
        // CLOSE VIEWER
        // =====================================================

        Close();

        // =====================================================
        // GLOBAL REFRESH
        // =====================================================

        if (
            SRGalleryManager.Instance != null
        )
        {
            // The refresh uses the stationID copied earlier, because CloseRoutine may already have
            // cleared images by now. SRGalleryManager is preferred when it exists; otherwise only
            // the source gallery refreshes.
            SRGalleryManager.Instance
                .RefreshStation(
                    stationID
                );
        }
        else if (gallery != null)
        {
            gallery.Refresh();
        }
    }

    // =====================================================
    // NAVIGATION
    // =====================================================

    public void Next()
    {
        // With an empty list, navigation does nothing.
        if (images.Count == 0)
        {
            return;
        }

        // For example, with 3 images the index goes from 2 to 3. It wraps to 0 when loop is on;
        // otherwise the viewer closes instead of loading.
        currentIndex++;

        if (
            currentIndex
            >= images.Count
        )
        {
            if (loop)
            {
                currentIndex = 0;
            }
            else
            {
                Close();

                return;
            }
        }

        LoadCurrentImage();
    }

    // prev
    public void Previous()
    {
        if (images.Count == 0)
        {
            return;
        }

        // Before the first image, the index wraps to the last image when loop is on. Otherwise it
        // stays at 0 and the first image loads again; unlike Next, this never closes the viewer.
        currentIndex--;

        if (currentIndex < 0)
        {
            if (loop)
            {
                currentIndex =
                    images.Count - 1;
            }
            else
            {
                currentIndex = 0;
            }
        }

        LoadCurrentImage();
    }

    // =====================================================
    // CLOSE
    // =====================================================

    public void Close()
    {
        // Calling Close on an already hidden viewer does nothing. During the close fade the panel
        // is still active, so another call restarts the fade from the current alpha.
        if (!panel.activeSelf)
        {
            return;
        }

        if (
            slideshowRoutine != null
        )
        {
            StopCoroutine(
                slideshowRoutine
            );

            slideshowRoutine = null;
        }

        if (
            fadeRoutine != null
        )
        {
            StopCoroutine(
                fadeRoutine
            );

            fadeRoutine = null;
        }

        if (
            windowRoutine != null
        )
        {
            StopCoroutine(
                windowRoutine
            );

            windowRoutine = null;
        }

        // Storing CloseRoutine in windowRoutine lets a new Open cancel the close before the panel
        // is hidden.
        windowRoutine =
            StartCoroutine(
                CloseRoutine()
            );
    }

    private IEnumerator
        CloseRoutine()
    {
        if (
            imageCanvas != null
        )
        {
            // The image fades out first and then the window, one after the other. With the
            // defaults that takes 0.25 + 0.35 = 0.6 seconds.
            yield return FadeCanvas(

                imageCanvas,

                imageCanvas.alpha,
                0,

                imageFade
            );
        }

        if (
            windowCanvas != null
        )
        {
            yield return FadeCanvas(

                windowCanvas,

                windowCanvas.alpha,
                0,

                windowFade
            );
        }

        // Content is cleared only after the fades, so it stays visible while fading out.
        image.texture = null;

        images.Clear();

        if (ownerText != null)
        {
            ownerText.text = "";
        }

        if (stationText != null)
        {
            stationText.text = "";
        }

        if (commentText != null)
        {
            commentText.text = "";
        }

        if (dateText != null)
        {
            dateText.text = "";
        }

        // The panel is hidden last, and both alphas are reset to 0 so that the next Open fades in
        // from transparent.
        panel.SetActive(false);

        if (windowCanvas != null)
        {
            windowCanvas.alpha = 0;
        }

        if (imageCanvas != null)
        {
            imageCanvas.alpha = 0;
        }

        if ( deleteButton != null)
        {
            deleteButton.gameObject.SetActive(false);
        }
    }
}
