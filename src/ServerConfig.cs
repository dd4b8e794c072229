/*
 * An inspector-held settings singleton for server endpoints and image size, quality and upload
 * limits, each exposed as a read-only property. Awake keeps the first instance across scenes and
 * destroys any later copies. SRStationManager uses Instance as its fallback when no reference is
 * set in its inspector.
 */
using UnityEngine;

public class ServerConfig : MonoBehaviour
{
    // =========================
    // SINGLETON
    // =========================

    public static ServerConfig Instance { get; private set; }

    // =========================
    // PHP URLs
    // =========================

    [Header("PHP URLs")]

    [SerializeField]
    private string uploadUrl;

    /// <summary>
    /// URLs are stored exactly as entered in the inspector. SRStationManager and SRFullscreenViewer
    /// use them directly as request targets.
    /// </summary>
    public string UploadUrl =>
        uploadUrl;

    [SerializeField]
    private string getStationImagesUrl;

    public string GetStationImagesUrl =>
        getStationImagesUrl;

    [SerializeField]
    private string deleteImageUrl;

    public string DeleteImageUrl =>
        deleteImageUrl;

    [SerializeField]
    private string getStationsUrl;

    public string GetStationsUrl =>
        getStationsUrl;

    // =========================
    // IMAGE URLS
    // =========================

    [Header("Image URLs")]

    [SerializeField]
    private string imageBaseUrl;

    public string ImageBaseUrl =>
        imageBaseUrl;

    [SerializeField]
    private string thumbnailBaseUrl;

    public string ThumbnailBaseUrl =>
        thumbnailBaseUrl;

    // =========================
    // ORIGINAL IMAGE
    // =========================

    [Header("Original Image")]

    [SerializeField]
    private int maxImageWidth = 1920;

    /// <summary>
    /// Both the maximum width and the maximum height default to 1920.
    /// </summary>
    public int MaxImageWidth =>
        maxImageWidth;

    [SerializeField]
    private int maxImageHeight = 1920;

    public int MaxImageHeight =>
        maxImageHeight;

    /// <summary>
    /// The inspector limits this value to a slider from 40 to 100, with a default of 85.
    /// </summary>
    [Range(40, 100)]
    [SerializeField]
    private int jpegQuality = 85;

    public int JpegQuality =>
        jpegQuality;

    // =========================
    // THUMBNAIL
    // =========================

    [Header("Thumbnail")]

    [SerializeField]
    private int thumbnailWidth = 300;

    public int ThumbnailWidth =>
        thumbnailWidth;

    [SerializeField]
    private int thumbnailHeight = 300;

    public int ThumbnailHeight =>
        thumbnailHeight;

    /// <summary>
    /// Defaults to true. The value is only stored and exposed here.
    /// </summary>
    [SerializeField]
    private bool cropThumbnail = true;

    public bool CropThumbnail =>
        cropThumbnail;

    // =========================
    // IMAGICK
    // =========================

    [Header("Imagick")]

    [SerializeField]
    private bool autoRotate = true;

    public bool AutoRotate =>
        autoRotate;

    [SerializeField]
    private bool stripMetadata = true;

    public bool StripMetadata =>
        stripMetadata;

    // =========================
    // UPLOAD
    // =========================

    [Header("Upload")]

    [SerializeField]
    private int maxFileSizeMB = 15;

    /// <summary>
    /// The limit is given in whole megabytes, with a default of 15.
    /// </summary>
    public int MaxFileSizeMB =>
        maxFileSizeMB;

    // =========================================================
    // AWAKE
    // =========================================================

    private void Awake()
    {
        // Instance has a private setter, so only this Awake assigns it. The first config to wake
        // becomes the global one.
        if (
            Instance != null &&
            Instance != this
        )
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // The config survives scene loads, so objects in later scenes still find Instance.
        DontDestroyOnLoad(
            gameObject
        );
    }
}
