/*
 * Downloads an image over HTTP and puts it on UI components. On Start, the component loads its
 * serialized URL into whichever of the RawImage and Image targets are assigned. LoadImageAsync and
 * DownloadSpriteAsync both go through DownloadTextureAsync. That method sends a UnityWebRequest,
 * turns its completed event into an awaitable task, and throws on cancellation, on an unsuccessful
 * result or when no texture comes back. The CancellationTokenSource is created in Start and
 * cancelled in OnDestroy, so destroying the component mid-download aborts the request and ends
 * Start in the cancellation branch.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AsyncImageLoader : MonoBehaviour
{
    [Header("URL")]
    [SerializeField] private string imageUrl;

    [Header("Settings")]
    [SerializeField] private int timeoutSeconds = 15;

    [Header("Optional UI Targets")]
    [SerializeField] private RawImage rawImage;
    [SerializeField] private Image image;

    private CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// Being async void, this method has no caller to observe its exceptions, so both catches here
    /// are where download failures end up.
    /// </summary>
    private async void Start()
    {
        cancellationTokenSource = new CancellationTokenSource();

        try
        {
            await LoadImageAsync(
                imageUrl,
                rawImage,
                image,
                timeoutSeconds,
                cancellationTokenSource.Token
            );
        }
        catch (OperationCanceledException)
        {
            // The cancel callback in DownloadTextureAsync marks the awaited task cancelled, which
            // throws here; this catch sits before the general one so a cancel is logged as
            // information, not as an error.
            Debug.Log("Image download cancelled.");
        }
        catch (Exception e)
        {
            Debug.LogError("Image download failed: " + e.Message);
        }
    }

    private void OnDestroy()
    {
        // Cancel runs before Dispose so the registered abort callback still fires; the null checks
        // cover OnDestroy running before Start created the source.
        cancellationTokenSource?.Cancel();
        cancellationTokenSource?.Dispose();
    }

    // --------------------------------------------------
    // Public API
    // --------------------------------------------------

    public static async Task LoadImageAsync(
        string url,
        RawImage rawTarget = null,
        Image imageTarget = null,
        int timeoutSeconds = 15,
        CancellationToken cancellationToken = default)
    {
        // Any exception from the download propagates before either target is touched, so a failed
        // load leaves both targets unchanged.
        Texture2D texture = await DownloadTextureAsync(
            url,
            timeoutSeconds,
            cancellationToken
        );

        // RawImage
        if (rawTarget != null)
        {
            rawTarget.texture = texture;
        }

        // UI Image
        if (imageTarget != null)
        {
            // The rect spans the whole texture and the pivot is its centre; a 512x256 download
            // gives Rect(0, 0, 512, 256).
            imageTarget.sprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f)
            );
        }
    }

    // --------------------------------------------------
    // Download Texture
    // --------------------------------------------------

    public static async Task<Texture2D> DownloadTextureAsync(
        string url,
        int timeoutSeconds = 15,
        CancellationToken cancellationToken = default)
    {
        // Checked before any request exists, so an empty or whitespace URL fails without network
        // traffic.
        if (string.IsNullOrWhiteSpace(url))
        {
            throw new ArgumentException("URL is empty.");
        }

        // The using block disposes the request on every path, including the exceptions thrown
        // below.
        using (UnityWebRequest request =
            UnityWebRequestTexture.GetTexture(url))
        {
            request.timeout = timeoutSeconds;

            UnityWebRequestAsyncOperation operation =
                request.SendWebRequest();

            // The bool result is never read; the task only signals that the request ended.
            var tcs =
                new TaskCompletionSource<bool>();

            // completed fires on success, error and abort alike; TrySetResult and TrySetCanceled
            // let whichever of this and the cancel callback runs first decide the task's outcome.
            operation.completed += _ =>
            {
                tcs.TrySetResult(true);
            };

            // If the token is already cancelled, Register runs the callback at once, so the
            // request is aborted immediately; disposing the registration after the await stops a
            // later cancel from touching a finished request.
            using (cancellationToken.Register(() =>
            {
                request.Abort();
                tcs.TrySetCanceled();
            }))
            {
                await tcs.Task;
            }

            // Catches connection errors, HTTP error codes, timeouts and aborts, reporting the
            // status code and error text.
            if (request.result != UnityWebRequest.Result.Success)
            {
                throw new Exception(
                    $"HTTP Error: " +
                    $"{request.responseCode} - " +
                    $"{request.error}"
                );
            }

            Texture2D texture =
                DownloadHandlerTexture.GetContent(request);

            if (texture == null)
            {
                throw new Exception(
                    "Downloaded image is invalid."
                );
            }

            return texture;
        }
    }

    // --------------------------------------------------
    // Optional: Download Sprite directly
    // --------------------------------------------------

    public static async Task<Sprite> DownloadSpriteAsync(
        string url,
        int timeoutSeconds = 15,
        CancellationToken cancellationToken = default)
    {
        Texture2D texture =
            await DownloadTextureAsync(
                url,
                timeoutSeconds,
                cancellationToken
            );

        return Sprite.Create(
            texture,
            new Rect(
                0f,
                0f,
                texture.width,
                texture.height
            ),
            new Vector2(0.5f, 0.5f)
        );
    }
}
