/*
 * Represents one gallery tile. Initialize stores the image data, the owning gallery and the list
 * index. It then asks SRImageCache for the thumbnail texture and shows that texture in a RawImage
 * when it arrives. The required Button is wired in Awake and unwired on destroy, and a click
 * forwards the stored index to the gallery's OpenImage. Initialize must run after instantiation
 * before the tile can load anything or respond to clicks.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SRImageThumbnail : MonoBehaviour
{
    [Header("UI")]
    [SerializeField]
    private RawImage thumbnailImage;

    //////////////////////////////////////////////////////////////////////

    [Header("Debug")]
    [SerializeField]
    private bool showDebug = true;
    
    //////////////////////////////////////////////////////////////////////

    private SRImageData imageData;

    private SRImageGallery gallery;

    private int imageIndex;

    private Button button;

    //////////////////////////////////////////////////////////////////////

    private void Awake()
    {
        // When the prefab is active, Awake runs inside Instantiate, so the listener is attached
        // before the gallery calls Initialize.
        button =
            GetComponent<Button>();
    
        button.onClick.AddListener(
            OnClick
        );
    }

    //////////////////////////////////////////////////////////////////////

    private void OnDestroy()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(
                OnClick
            );
        }
    }
    
    //////////////////////////////////////////////////////////////////////

    public void Initialize(
        SRImageData data,
        SRImageGallery imageGallery,
        int index
    )
    {
        imageData = data;
        gallery = imageGallery;
        imageIndex = index;

        LoadThumbnail();
    }

    //////////////////////////////////////////////////////////////////////

    private void LoadThumbnail()
    {
        if (SRImageCache.Instance == null)
        {
            Debug.LogError(
                "SRImageCache wurde nicht gefunden."
            );

            return;
        }

        SRImageCache
            .Instance
            .LoadTexture(
                imageData.thumbnail_url,
                OnThumbnailLoaded
            );
    }

    //////////////////////////////////////////////////////////////////////

    private void OnThumbnailLoaded(
        Texture2D texture
    )
    {
        // A null texture leaves the RawImage as it was in the prefab.
        if (texture == null)
        {
            return;
        }

        thumbnailImage.texture =
            texture;

        // RawImage multiplies the texture by this color, so white shows the texture in its own
        // colors.
        thumbnailImage.color =
            Color.white;

        if (showDebug)
        {
            Debug.Log(
                "Thumbnail geladen: " +
                imageData.filename
            );
        }
    }

    private void OnClick()
    {
        // Ignores clicks that arrive before Initialize has set the gallery.
        if (gallery == null)
        {
            return;
        }

        gallery.OpenImage(
            imageIndex
        );
    }
}
