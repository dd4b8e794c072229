/*
 * Makes sure image and video files are on disk before handing their local paths to a callback, and
 * fetches them over HTTP when they are absent. It takes URLs and paths from a ContentCache found
 * in the scene at Awake. A cached file is reported at once. If it is older than the configured
 * lifetime, it is downloaded again in a separate coroutine that overwrites it in place. A missing
 * file is downloaded first and reported only if the write succeeded.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class MediaDownloader : MonoBehaviour
{
    [Header("Cache")]
    [SerializeField]
    private bool autoRefreshCache = true;

    [SerializeField]
    private bool refreshInBackground = true;

    [SerializeField]
    [Min(1)]
    private int cacheLifetimeDays = 7;

    /// <summary>
    /// Looked up once in Awake; every public method dereferences it, so a ContentCache must be in
    /// the scene before any of them is used.
    /// </summary>
    private ContentCache contentCache;

    private void Awake()
    {
        contentCache =
            FindObjectOfType<ContentCache>();

        if (contentCache == null)
        {
            Debug.LogError(
                "ContentCache not found."
            );
        }
    }

    /// <summary>
    /// Returns true when the file is missing or at least cacheLifetimeDays old by its last write
    /// time; with autoRefreshCache off it returns false even for a missing file. Example: a file
    /// written 8.2 days ago with the default of 7 gives 8.2 &gt;= 7, so true.
    /// </summary>
    private bool NeedsRefresh(
        string filePath
    )
    {
        if (!autoRefreshCache)
        {
            return false;
        }

        if (!File.Exists(filePath))
        {
            return true;
        }

        System.DateTime lastWrite =
            File.GetLastWriteTimeUtc(filePath);

        TimeSpan age =
            DateTime.UtcNow - lastWrite;

        return age.TotalDays >=
               cacheLifetimeDays;
    }

    /// <summary>
    /// Started with StartCoroutine on this component, so the refresh keeps running after the
    /// EnsureImage or EnsureVideo coroutine that launched it has finished.
    /// </summary>
    private IEnumerator RefreshFileInBackground(
        string url,
        string targetPath
    )
    {
        yield return
            DownloadFile(
                url,
                targetPath
            );
    }

    public IEnumerator EnsureImage(
        string imageFile,
        Action<string> onReady
    )
    {
        string localPath =
            contentCache
                .GetCachedImagePath(imageFile);

        string url =
            contentCache
                .BuildImageUrl(imageFile);

        // The callback fires before any refresh. Callers get the current file immediately and are
        // not notified again when the refresh replaces it.
        if (File.Exists(localPath))
        {
            onReady?.Invoke(localPath);

            // Both refreshInBackground and autoRefreshCache must be on for a stale file to be
            // fetched again.
            if (refreshInBackground &&
                NeedsRefresh(localPath))
            {
                StartCoroutine(
                    RefreshFileInBackground(
                        url,
                        localPath
                    )
                );
            }

            yield break;
        }

        yield return
            DownloadFile(
                url,
                localPath
            );

        // Checked again because DownloadFile logs failures instead of reporting them; if the
        // download failed, onReady is never called.
        if (File.Exists(localPath))
        {
            onReady?.Invoke(localPath);
        }
    }

    public IEnumerator EnsureVideo(
        string videoFile,
        Action<string> onReady
    )
    {
        string localPath =
            contentCache
                .GetCachedVideoPath(videoFile);

        string url =
            contentCache
                .BuildVideoUrl(videoFile);

        // Same flow as EnsureImage, using the video URL and the Videos folder.
        if (File.Exists(localPath))
        {
            onReady?.Invoke(localPath);

            if (refreshInBackground &&
                NeedsRefresh(localPath))
            {
                StartCoroutine(
                    RefreshFileInBackground(
                        url,
                        localPath
                    )
                );
            }

            yield break;
        }

        yield return
            DownloadFile(
                url,
                localPath
            );

        if (File.Exists(localPath))
        {
            onReady?.Invoke(localPath);
        }
    }

    private IEnumerator DownloadFile(
        string url,
        string targetPath
    )
    {
        using (UnityWebRequest request =
               UnityWebRequest.Get(url))
        {
            yield return
                request.SendWebRequest();

            // A failed request returns before touching the disk, so an existing cached copy
            // survives a failed refresh.
            if (request.result !=
                UnityWebRequest.Result.Success)
            {
                Debug.LogWarning(
                    "Download failed:\n" +
                    url +
                    "\n" +
                    request.error
                );

                yield break;
            }

            try
            {
                // Creates the target folder if it does not exist, for example when the Images or
                // Videos folder was removed after ContentCache created it.
                string directory =
                    Path.GetDirectoryName(
                        targetPath
                    );

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(
                        directory
                    );
                }

                // Raw bytes are written, so binary media are stored unchanged and any existing
                // file is replaced.
                File.WriteAllBytes(
                    targetPath,
                    request.downloadHandler.data
                );

                Debug.Log(
                    "Cached:\n" +
                    targetPath
                );
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "Saving failed:\n" +
                    e
                );
            }
        }
    }

    public bool HasCachedImage(
        string imageFile
    )
    {
        return File.Exists(
            contentCache
                .GetCachedImagePath(imageFile)
        );
    }

    public bool HasCachedVideo(
        string videoFile
    )
    {
        return File.Exists(
            contentCache
                .GetCachedVideoPath(videoFile)
        );
    }

    /// <summary>
    /// Returns the expected path whether or not the file exists; HasCachedImage checks existence.
    /// </summary>
    public string GetCachedImage(
        string imageFile
    )
    {
        return contentCache
            .GetCachedImagePath(imageFile);
    }

    public string GetCachedVideo(
        string videoFile
    )
    {
        return contentCache
            .GetCachedVideoPath(videoFile);
    }
}
