/*
 * Plays a list of VideoClips one after another into a RawImage. Awake points the VideoPlayer at a
 * new 1920x1080 RenderTexture and routes its audio to an AudioSource; Start builds an index order,
 * optionally shuffled, and plays the first clip. Each time a clip reaches its end, a coroutine
 * waits delayBetweenVideos seconds and advances, rebuilding and reshuffling the order at the end
 * when looping, otherwise stopping. The texture is released on destroy.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UIVideoPlaylistPlayer : MonoBehaviour
{
    [Header("UI")]
    public RawImage targetImage;

    [Header("Video Player")]
    public VideoPlayer videoPlayer;
    public AudioSource audioSource;

    [Header("Video Clips")]
    public List<VideoClip> videoClips = new List<VideoClip>();

    [Header("Playback Settings")]
    public float delayBetweenVideos = 2f;
    public bool shuffle = false;
    public bool loopPlaylist = true;

    private int currentIndex = 0;
    private List<int> shuffledIndexes = new List<int>();
    private RenderTexture renderTexture;

    void Awake()
    {
        SetupVideoPlayer();
    }

    void Start()
    {
        // With no clips the finish handler is never attached, so nothing plays.
        if (videoClips.Count == 0)
        {
            Debug.LogWarning("No video clips assigned.");
            return;
        }

        SetupPlaylist();

        videoPlayer.loopPointReached += OnVideoFinished;

        PlayCurrentVideo();
    }

    void SetupVideoPlayer()
    {
        if (videoPlayer == null)
        {
            videoPlayer = GetComponent<VideoPlayer>();
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        renderTexture = new RenderTexture(
            1920,
            1080,
            0
        );

        // Playback waits for PlayCurrentVideo instead of starting on awake.
        videoPlayer.playOnAwake = false;

        videoPlayer.renderMode =
            VideoRenderMode.RenderTexture;

        videoPlayer.targetTexture = renderTexture;

        videoPlayer.audioOutputMode =
            VideoAudioOutputMode.AudioSource;

        videoPlayer.SetTargetAudioSource(
            0,
            audioSource
        );

        if (targetImage != null)
        {
            targetImage.texture = renderTexture;
        }
    }

    void SetupPlaylist()
    {
        shuffledIndexes.Clear();

        for (int i = 0; i < videoClips.Count; i++)
        {
            shuffledIndexes.Add(i);
        }

        if (shuffle)
        {
            ShuffleList(shuffledIndexes);
        }

        currentIndex = 0;
    }

    void PlayCurrentVideo()
    {
        if (videoClips.Count == 0)
            return;

        // Without shuffle the position is used directly as the clip index.
        int actualIndex =
            shuffle
            ? shuffledIndexes[currentIndex]
            : currentIndex;

        videoPlayer.Stop();

        videoPlayer.clip = videoClips[actualIndex];

        videoPlayer.Play();

        Debug.Log(
            "Playing: "
            + videoClips[actualIndex].name
        );
    }

    void OnVideoFinished(VideoPlayer vp)
    {
        StartCoroutine(
            PlayNextVideoWithDelay()
        );
    }

    IEnumerator PlayNextVideoWithDelay()
    {
        yield return new WaitForSeconds(
            delayBetweenVideos
        );

        currentIndex++;

        // Example: with 3 clips, finishing the third makes currentIndex 3; looping resets it to 0
        // and reshuffles, otherwise the coroutine ends without playing anything.
        if (currentIndex >= videoClips.Count)
        {
            if (loopPlaylist)
            {
                SetupPlaylist();
            }
            else
            {
                yield break;
            }
        }

        PlayCurrentVideo();
    }

    /// <summary>
    /// In-place Fisher-Yates shuffle: each slot i swaps with a random slot from i to the end, since
    /// the int form of Random.Range excludes its upper bound.
    /// </summary>
    void ShuffleList(List<int> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int rnd = Random.Range(i, list.Count);

            int temp = list[i];
            list[i] = list[rnd];
            list[rnd] = temp;
        }
    }

    public void PauseVideo()
    {
        videoPlayer.Pause();
    }

    public void ResumeVideo()
    {
        videoPlayer.Play();
    }

    public void StopVideo()
    {
        videoPlayer.Stop();
    }

    /// <summary>
    /// The texture is created in code here, so it is released and destroyed together with this
    /// component.
    /// </summary>
    void OnDestroy()
    {
        if (renderTexture != null)
        {
            renderTexture.Release();
            Destroy(renderTexture);
        }
    }
}
