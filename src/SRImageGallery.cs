/*
 * Fetches the image list for one station from the server and builds a clickable thumbnail for each
 * entry under the content transform. Each gallery registers with SRGalleryManager in Awake,
 * unregisters on destroy, and reloads every time it is enabled. A load clears the current
 * thumbnails and requests the station images URL with the station ID as a query value. It parses
 * the JSON into SRImageResponse and instantiates one SRImageThumbnail per image, passing this
 * gallery and the list index. A click comes back through OpenImage, which hands the list and index
 * to SRFullscreenViewer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SRImageGallery : MonoBehaviour
{
    //////////////////////////////////////////////////////////////////////

    [Header("References")]
    [SerializeField]
    private ServerConfig serverConfig;

    [SerializeField]
    private Transform content;

    [SerializeField]
    private SRImageThumbnail thumbnailPrefab;

    //////////////////////////////////////////////////////////////////////

    [Header("Settings")]
    [SerializeField]
    private int stationID = 1;

    [Header("Debug")]
    [SerializeField]
    private bool showDebug = true;

    //////////////////////////////////////////////////////////////////////

    private readonly List<SRImageThumbnail> thumbnails =
        new List<SRImageThumbnail>();

    /// <summary>
    /// Index i here matches the index given to the i-th thumbnail, which OpenImage relies on.
    /// </summary>
    private readonly List<SRImageData> images =
        new List<SRImageData>();

    //////////////////////////////////////////////////////////////////////

    public IReadOnlyList<SRImageData> Images
    {
        get
        {
            return images;
        }
    }

    public int StationID
    {
        get
        {
            return stationID;
        }
    }

    //////////////////////////////////////////////////////////////////////

    private void Awake()
    {
        // Registration happens only if the manager already exists when this Awake runs; otherwise
        // this gallery is not registered here.
        if (SRGalleryManager.Instance != null)
        {
            SRGalleryManager
                .Instance
                .RegisterGallery(this);
        }
    }

    //////////////////////////////////////////////////////////////////////

    private void OnEnable()
    {
        // Each enable triggers a full reload, so reopening a panel fetches the list again.
        Refresh();
    }

    //////////////////////////////////////////////////////////////////////

    private void OnDestroy()
    {
        if (SRGalleryManager.Instance != null)
        {
            SRGalleryManager
                .Instance
                .UnregisterGallery(this);
        }
    }

    //////////////////////////////////////////////////////////////////////

    public void SetStation(int id)
    {
        // Only stores the ID; the shown images stay until Refresh or LoadImages runs.
        stationID = id;
    }

    //////////////////////////////////////////////////////////////////////

    public void Refresh()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        LoadImages();
    }

    //////////////////////////////////////////////////////////////////////

    public void LoadImages()
    {
        // StartCoroutine fails on an inactive object, so loads are skipped while this component is
        // disabled.
        if (!isActiveAndEnabled)
        {
            return;
        }

        // Earlier load coroutines are not stopped, so several requests can be in flight at once.
        StartCoroutine(LoadRoutine());
    }

    //////////////////////////////////////////////////////////////////////

    private IEnumerator LoadRoutine()
    {
        ClearGallery();

        // Example: with stationID 3, the request goes to the configured station images URL
        // followed by ?station_id=3.
        string url =
            serverConfig.GetStationImagesUrl +
            "?station_id=" +
            stationID;

        if (showDebug)
        {
            Debug.Log("Load Gallery: " + url);
        }

        using (UnityWebRequest request =
            UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(request.error);
                yield break;
            }

            if (showDebug)
            {
                Debug.Log(request.downloadHandler.text);
            }

            SRImageResponse response =
                JsonUtility.FromJson<SRImageResponse>(
                    request.downloadHandler.text
                );

            if (response == null)
            {
                Debug.LogError("Response == NULL");
                yield break;
            }

            if (!response.success)
            {
                Debug.LogError(response.message);
                yield break;
            }

            if (response.images == null)
            {
                yield break;
            }

            // A load started meanwhile may have added its thumbnails since this one cleared them.
            ClearGallery();
            images.AddRange(response.images);

            // Thumbnails are created in list order, so thumbnail i shows images[i] and reports i
            // when clicked.
            for (int i = 0; i < images.Count; i++)
            {
                SRImageThumbnail thumbnail =
                    Instantiate(
                        thumbnailPrefab,
                        content
                    );

                thumbnail.Initialize(
                    images[i],
                    this,
                    i
                );

                thumbnails.Add(thumbnail);
            }

            if (showDebug)
            {
                Debug.Log(
                    "Gallery loaded: " +
                    thumbnails.Count
                );
            }
        }
    }

    //////////////////////////////////////////////////////////////////////

    private void ClearGallery()
    {
        // Unity reports destroyed objects as null, so tiles already destroyed elsewhere are
        // skipped.
        foreach (SRImageThumbnail thumbnail in thumbnails)
        {
            if (thumbnail != null)
            {
                Destroy(thumbnail.gameObject);
            }
        }

        thumbnails.Clear();
        images.Clear();
    }

    //////////////////////////////////////////////////////////////////////

    public void OpenImage(int index)
    {
        // Out-of-range indexes are ignored, for example 5 when four images are loaded.
        if (index < 0 || index >= images.Count)
        {
            return;
        }
        
        if (SRFullscreenViewer.Instance == null)
        {
            return;
        }
        
        // Passes the live list itself, and a later ClearGallery empties that same list object.
        SRFullscreenViewer.Instance.Open(
            images,
            index,
            this
        );
    }
}
