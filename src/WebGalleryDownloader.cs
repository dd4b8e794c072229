/*
 * Builds an image gallery from a web folder. It fetches a JSON manifest of file names, downloads
 * every listed image in parallel, and creates one prefab Image per sprite under galleryParent.
 * Start drives the whole flow: DownloadGallery gets the manifest through DownloadTextAsync, starts
 * DownloadSpriteAsync for each file and awaits them together, then CreateGallery fills the UI. Any
 * failure ends in the single catch in Start, and then no entry is created. That covers an
 * unreachable manifest, an empty list or a single failed image.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WebGalleryDownloader : MonoBehaviour
{
    [Header("Server Settings")]
    [SerializeField]
    private string folderUrl =
        "https://yourwebsite.com/gallery";

    [SerializeField]
    private string manifestFile =
        "images.json";

    [Header("Download Settings")]
    [SerializeField]
    private int timeoutSeconds = 15;

    [Header("UI")]
    [SerializeField]
    private Transform galleryParent;

    [SerializeField]
    private Image imagePrefab;

    /// <summary>
    /// As async void, this is the only place the gallery's exceptions can be caught and logged.
    /// </summary>
    private async void Start()
    {
        try
        {
            List<Sprite> sprites =
                await DownloadGallery();

            Debug.Log(
                $"Downloaded {sprites.Count} images."
            );

            CreateGallery(sprites);
        }
        catch (Exception e)
        {
            Debug.LogError(
                $"Gallery download failed:\n{e}"
            );
        }
    }

    // --------------------------------------------------
    // Download Gallery
    // --------------------------------------------------

    private async Task<List<Sprite>>
        DownloadGallery()
    {
        // TrimEnd gives exactly one separator, so "gallery" and "gallery/" both yield
        // "gallery/images.json".
        string manifestUrl =
            folderUrl.TrimEnd('/') +
            "/" +
            manifestFile;

        string json =
            await DownloadTextAsync(manifestUrl);

        // JsonUtility needs an object at the root, such as {"images":["a.png","b.jpg"]}; a bare
        // JSON array does not parse into this type.
        ImageManifest manifest =
            JsonUtility.FromJson<ImageManifest>(json);

        if (manifest == null ||
            manifest.images == null ||
            manifest.images.Length == 0)
        {
            throw new Exception(
                "Manifest contains no images."
            );
        }

        // --------------------------------------------------
        // Parallel Downloads
        // --------------------------------------------------

        List<Task<Sprite>> downloadTasks =
            new List<Task<Sprite>>();

        foreach (string file in manifest.images)
        {
            // File names are appended as given, so an entry like "sub/a.png" points into a
            // subfolder.
            string imageUrl =
                folderUrl.TrimEnd('/') +
                "/" +
                file;

            // Every request starts before any is awaited, so the downloads overlap.
            downloadTasks.Add(
                DownloadSpriteAsync(imageUrl)
            );
        }

        // WhenAll returns sprites in manifest order whatever order they finish in; if any download
        // throws, this await throws and no sprites are returned.
        Sprite[] sprites =
            await Task.WhenAll(downloadTasks);

        return new List<Sprite>(sprites);
    }

    // --------------------------------------------------
    // Create UI
    // --------------------------------------------------

    private void CreateGallery(
        List<Sprite> sprites)
    {
        if (galleryParent == null ||
            imagePrefab == null)
        {
            Debug.LogWarning(
                "ImagePrefab or GalleryParent not assigned."
            );

            return;
        }

        foreach (Sprite sprite in sprites)
        {
            // Each instance becomes a child of galleryParent, in manifest order.
            Image imageInstance =
                Instantiate(
                    imagePrefab,
                    galleryParent
                );

            imageInstance.sprite = sprite;
        }
    }

    // --------------------------------------------------
    // Download Helpers
    // --------------------------------------------------

    private async Task<string>
        DownloadTextAsync(string url)
    {
        using UnityWebRequest request =
            UnityWebRequest.Get(url);

        // The request is disposed by the using declaration when the method returns, after its text
        // has been read.
        request.timeout = timeoutSeconds;

        UnityWebRequestAsyncOperation operation =
            request.SendWebRequest();

        // Polls isDone every 10 ms until the request ends by success, error or timeout.
        while (!operation.isDone)
        {
            await Task.Delay(10);
        }

        if (request.result !=
            UnityWebRequest.Result.Success)
        {
            throw new Exception(
                "Failed to download:\n" +
                url +
                "\n\n" +
                request.error
            );
        }

        // The raw response body is returned for JsonUtility to parse.
        return request.downloadHandler.text;
    }

    private async Task<Sprite>
        DownloadSpriteAsync(string url)
    {
        using UnityWebRequest request =
            UnityWebRequestTexture.GetTexture(url);

        request.timeout = timeoutSeconds;

        UnityWebRequestAsyncOperation operation =
            request.SendWebRequest();

        while (!operation.isDone)
        {
            await Task.Delay(10);
        }

        if (request.result !=
            UnityWebRequest.Result.Success)
        {
            throw new Exception(
                "Failed to download image:\n" +
                url +
                "\n\n" +
                request.error
            );
        }

        Texture2D texture =
            DownloadHandlerTexture.GetContent(
                request
            );

        // A successful response that is not a decodable image yields no texture and is rejected
        // here.
        if (texture == null)
        {
            throw new Exception(
                "Invalid image:\n" + url
            );
        }

        // The sprite covers the whole texture with a centred pivot.
        return Sprite.Create(
            texture,
            new Rect(
                0,
                0,
                texture.width,
                texture.height
            ),
            new Vector2(
                0.5f,
                0.5f
            )
        );
    }

    // --------------------------------------------------
    // JSON Structure
    // --------------------------------------------------

    [Serializable]
    public class ImageManifest
    {
        /// <summary>
        /// The field name must match the manifest's "images" key for JsonUtility to fill it.
        /// </summary>
        public string[] images;
    }
}
