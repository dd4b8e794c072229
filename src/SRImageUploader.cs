/*
 * Each UploadImage call runs its own coroutine, which reads limits and processing options from
 * ServerConfig and posts to its UploadUrl. The file is checked for existence and size before it is
 * read whole, and the form is filled in a fixed order: metadata, then image options, then the file
 * bytes. The outcome reaches callers only through OnUploadFinished, some frames later, so they
 * subscribe before calling UploadImage. Because uploads are independent, several can run at once
 * and their events are not tied to a particular call.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Posts a local image with metadata and server-side processing options as a multipart form. Every
/// path shown raises OnUploadFinished once.
/// </summary>
public class SRImageUploader : MonoBehaviour
{
    //////////////////////////////////////////////////////////////////////

    [Header("References")]
    [SerializeField]
    private ServerConfig serverConfig;

    //////////////////////////////////////////////////////////////////////

    [Header("Debug")]
    [SerializeField]
    private bool showDebug = true;

    //////////////////////////////////////////////////////////////////////

    public delegate void UploadFinished(bool success);

    /// <summary>
    /// The event carries only a flag, so a subscriber cannot tell which of several concurrent
    /// uploads finished or why one failed.
    /// </summary>
    public event UploadFinished OnUploadFinished;

    //////////////////////////////////////////////////////////////////////

    public void UploadImage(
        SRUploadData uploadData
    )
    {
        // Unity starts coroutines only on an active GameObject, so this component must be active
        // when UploadImage is called.
        StartCoroutine(
            UploadRoutine(uploadData)
        );
    }

    //////////////////////////////////////////////////////////////////////

    private IEnumerator UploadRoutine(
        SRUploadData uploadData
    )
    {
        // File.Exists also returns false for a null or empty path, so those cases end here and
        // report false.
        if (!File.Exists(
            uploadData.imagePath
        ))
        {
            Debug.LogError(
                "Datei nicht gefunden: " +
                uploadData.imagePath
            );
            
            OnUploadFinished?.Invoke(false);
            yield break;
        }

        FileInfo info =
            new FileInfo(
                uploadData.imagePath
            );

        // The size check runs before the file is read into memory. For example, 5 MB is 5,242,880
        // bytes.
        if (info.Length >
            serverConfig.MaxFileSizeMB * 1024 * 1024)
        {
            Debug.LogError(
                "Datei ist größer als " +
                serverConfig.MaxFileSizeMB +
                " MB"
            );
            
            OnUploadFinished?.Invoke(false);
            yield break;
        }

        // The whole file is held in memory as one array, bounded by the MaxFileSizeMB check above.
        byte[] bytes =
            File.ReadAllBytes(
                uploadData.imagePath
            );

        WWWForm form =
            new WWWForm();

        //////////////////////////////////////////////////////////////////////
        // Metadaten

        form.AddField(
            "station_id",
            uploadData.stationID
        );

        // Owner fields come from SRClientID and ProfileManager, so both must be ready before an
        // upload starts.
        form.AddField(
            "owner_client_id",
            SRClientID.Get()
        );

        // ProfileManager.Instance is read without a null check, so the profile singleton must
        // exist by the time the form is built.
        form.AddField(
            "owner_display_name",
            ProfileManager.Instance.GetPlayerName()
        );

        form.AddField(
            "comment",
            uploadData.comment
        );

        //////////////////////////////////////////////////////////////////////
        // Bildoptionen

        form.AddField(
            "max_width",
            serverConfig.MaxImageWidth
        );

        form.AddField(
            "max_height",
            serverConfig.MaxImageHeight
        );

        form.AddField(
            "thumb_width",
            serverConfig.ThumbnailWidth
        );

        form.AddField(
            "thumb_height",
            serverConfig.ThumbnailHeight
        );

        form.AddField(
            "jpeg_quality",
            serverConfig.JpegQuality
        );

        // Booleans are sent as 1 or 0 form fields.
        form.AddField(
            "crop_thumbnail",
            serverConfig.CropThumbnail ? 1 : 0
        );

        form.AddField(
            "auto_rotate",
            serverConfig.AutoRotate ? 1 : 0
        );

        form.AddField(
            "strip_metadata",
            serverConfig.StripMetadata ? 1 : 0
        );

        // The file name comes from the path and the MIME type from its extension.
        form.AddBinaryData(
            "image",
            bytes,
            Path.GetFileName(
                uploadData.imagePath
            ),
            GetMimeType(
                uploadData.imagePath
            )
        );

        // A WWWForm holding binary data is sent as multipart/form-data, and the using block
        // disposes the request on every exit from this block, including the yield break paths.
        using (UnityWebRequest request =
            UnityWebRequest.Post(
                serverConfig.UploadUrl,
                form
            ))
        {
            yield return request.SendWebRequest();

            // Success here means the request completed. The body's success flag tells whether the
            // server took the image.
            if (request.result !=
                UnityWebRequest.Result.Success)
            {
                Debug.LogError(
                    request.error
                );

                OnUploadFinished?.Invoke(false);
                yield break;
            }

            if (showDebug)
            {
                Debug.Log(
                    "================ IMAGE UPLOAD ================"
                );

                Debug.Log(
                    request.downloadHandler.text
                );

                Debug.Log(
                    "=============================================="
                );
            }

            // The upload reply is parsed with the same SRImageResponse type the gallery reads;
            // only its success flag and message are used here.
            SRImageResponse response =
                JsonUtility.FromJson<SRImageResponse>(
                    request.downloadHandler.text
                );

            // When the body parses to null, the ?. below logs a null message instead of throwing,
            // and the event still reports false.
            if (response == null || !response.success)
            {
                Debug.LogError(
                    response?.message
                );

                OnUploadFinished?.Invoke(false);
                yield break;
            }

            OnUploadFinished?.Invoke(true);
        }
    }

    //////////////////////////////////////////////////////////////////////

    private string GetMimeType(
        string filePath
    )
    {
        // Lower-casing lets ".JPG" match. Unknown extensions fall through to
        // application/octet-stream.
        string extension =
            Path.GetExtension(filePath)
                .ToLower();

        // For example, "photo.JPEG" gives ".jpeg" and so "image/jpeg", while a path with no
        // extension gives an empty string and takes the fallback below.
        switch (extension)
        {
            case ".jpg":
            case ".jpeg":
                return "image/jpeg";

            case ".png":
                return "image/png";

            case ".webp":
                return "image/webp";
        }

        return "application/octet-stream";
    }
}
