/*
 * Plays local audio files chosen from a folder. ScanFolder collects .mp3, .wav and .ogg paths into
 * tracks, BuildPlaylist creates one clickable row per track, and PlayTrack starts a coroutine that
 * loads the file through UnityWebRequest and plays it on the AudioSource. Each frame, Update
 * refreshes the time labels and seek slider, checks whether the clip has ended to apply the repeat
 * and shuffle rules, then reads keyboard shortcuts. tracks and playlistItems are kept in the same
 * order, so one index selects both a file and its row. currentTrackIndex, manuallyStopped and
 * loadingTrack are shared flags that gate automatic advancing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AdvancedAudioPlayer : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    [Header("Track Info")]
    [SerializeField] private TMP_Text trackTitleText;
    [SerializeField] private TMP_Text currentTimeText;
    [SerializeField] private TMP_Text durationText;

    [Header("Controls")]
    [SerializeField] private Slider seekSlider;
    [SerializeField] private Slider volumeSlider;
    [SerializeField] private TMP_InputField searchInput;

    [Header("Playlist")]
    [SerializeField] private Transform playlistContainer;
    [SerializeField] private PlaylistItemUI playlistItemPrefab;

    [Header("Visuals")]
    [SerializeField] private TMP_Text repeatModeText;
    [SerializeField] private Image shuffleButtonImage;

    [Header("Colors")]
    [SerializeField] private Color shuffleOnColor = Color.green;
    [SerializeField] private Color shuffleOffColor = Color.white;

    [SerializeField] private GameObject loadingIndicator;

    [Header("Options")]
    [SerializeField] private bool recursiveSearch = true;
    [SerializeField] private bool autoPlayFirstTrack = true;
    [SerializeField] private bool sortAlphabetically = true;

    /// <summary>
    /// Scanned files in playback order; an index into this list is also the index of the matching
    /// row in playlistItems.
    /// </summary>
    private readonly List<TrackData> tracks = new List<TrackData>();

    private readonly List<PlaylistItemUI> playlistItems =
        new List<PlaylistItemUI>();

    private bool draggingSeekBar;

    /// <summary>
    /// -1 means no track has been chosen yet; NextTrack then computes 0, and PreviousTrack computes
    /// -2, which wraps to the last track.
    /// </summary>
    private int currentTrackIndex = -1;

    private bool shuffleEnabled;

    /// <summary>
    /// True while a file is loading, so HandleTrackFinished doesn't treat the emptied source as a
    /// finished track.
    /// </summary>
    private bool loadingTrack;

    /// <summary>
    /// Set by Pause and Stop and cleared by Play and PlayTrack; while it is set, the end-of-track
    /// check does nothing.
    /// </summary>
    private bool manuallyStopped;

    private RepeatMode repeatMode = RepeatMode.All;

    /// <summary>
    /// Each extension is used both as a file search pattern in ScanFolder and as a case in
    /// GetAudioType.
    /// </summary>
    private readonly string[] supportedExtensions =
    {
        ".mp3",
        ".wav",
        ".ogg"
    };

    /// <summary>
    /// The running load coroutine and its request are kept so PlayTrack can cancel a load still in
    /// progress when another track is picked.
    /// </summary>
    private Coroutine loadRoutine;

    private UnityWebRequest loadRequest;

    private void Start()
    {
        InitializeVolume();

        if (searchInput != null)
        {
            searchInput.onValueChanged.AddListener(
                FilterPlaylist
            );
        }

        if (currentTimeText != null)
        {
            currentTimeText.text = "00:00";
        }

        if (durationText != null)
        {
            durationText.text = "00:00";
        }

        UpdateRepeatUI();

        UpdateShuffleUI();
    }

    private void Update()
    {
        UpdateTimeDisplay();

        HandleTrackFinished();

        HandleKeyboardShortcuts();
    }

    private void InitializeVolume()
    {
        if (audioSource == null) return;

        if (volumeSlider != null)
        {
            // Syncs the slider to the source's current volume without firing SetVolume, before the
            // listener is attached.
            volumeSlider.SetValueWithoutNotify(
                audioSource.volume
            );

            volumeSlider.onValueChanged.AddListener(
                SetVolume
            );
        }
    }

    private void SetVolume(float value)
    {
        audioSource.volume = value;
    }

    public void BrowseFolder()
    {
        var paths =
            StandaloneFileBrowser.OpenFolderPanel(
                "Select Music Folder",
                "",
                false
            );

        // An empty result means no folder was chosen; only the first path is used because
        // multiselect is off.
        if (paths.Length == 0)
            return;

        ScanFolder(paths[0]);
    }

    public void ScanFolder(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Debug.LogWarning("Folder not found.");
            return;
        }

        // Earlier scan results are discarded, so a second scan replaces the list rather than
        // adding to it.
        tracks.Clear();

        if (searchInput != null)
        {
            // Setting the text raises onValueChanged, which runs FilterPlaylist with an empty
            // query, so the new list starts unfiltered.
            searchInput.text = "";
        }

        SearchOption option =
            recursiveSearch
            ? SearchOption.AllDirectories
            : SearchOption.TopDirectoryOnly;

        // Files are gathered one extension at a time, so without sorting all .mp3 files come
        // first, then all .wav, then all .ogg.
        foreach (string extension in supportedExtensions)
        {
            foreach (
                string file in
                Directory.GetFiles(
                    folderPath,
                    "*" + extension,
                    option
                )
            )
            {
                tracks.Add(
                    new TrackData(file)
                );
            }
        }

        if (sortAlphabetically)
        {
            // The case-insensitive ordinal compare puts "apple" before "Banana", although 'B'
            // precedes 'a' in plain ordinal order.
            tracks.Sort((a, b) =>
                string.Compare(
                    a.TrackName,
                    b.TrackName,
                    System.StringComparison
                        .OrdinalIgnoreCase
                )
            );
        }

        // The rebuild happens after sorting, so row i shows tracks[i].
        BuildPlaylist();

        if (
            autoPlayFirstTrack &&
            tracks.Count > 0
        )
        {
            PlayTrack(0);
        }
    }

    private void BuildPlaylist()
    {
        // ClearPlaylist removes the old row objects and playlistItems.Clear drops their
        // references; both are needed before the new rows are added.
        ClearPlaylist();

        playlistItems.Clear();

        for (int i = 0; i < tracks.Count; i++)
        {
            // Copies the loop variable so each click callback keeps its own index; a for-loop
            // variable is shared across iterations, and the lambda would otherwise see its final
            // value.
            int index = i;

            PlaylistItemUI item =
                Instantiate(
                    playlistItemPrefab,
                    playlistContainer
                );

            item.Initialize(
                tracks[i].TrackName,
                () => PlayTrack(index)
            );

            playlistItems.Add(item);
        }
    }

    private void ClearPlaylist()
    {
        // Destroys every child of the container, not only playlist rows.
        foreach (Transform child
            in playlistContainer)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Matching is a case-insensitive substring test on each row's displayed title, and an empty
    /// query shows all rows. Hidden rows keep their index, so playback order is unaffected.
    /// </summary>
    public void FilterPlaylist(string search)
    {
        search = search.ToLowerInvariant();

        foreach (
            PlaylistItemUI item in playlistItems)
        {
            bool visible =
                string.IsNullOrEmpty(search)
                || item.TrackName
                    .ToLowerInvariant()
                    .Contains(search);

            item.gameObject.SetActive(
                visible
            );
        }
    }

    private void HighlightCurrentTrack()
    {
        for (
            int i = 0;
            i < playlistItems.Count;
            i++
        )
        {
            playlistItems[i]
                .SetSelected(
                    i == currentTrackIndex
                );
        }
    }

    public void PlayTrack(int index)
    {
        manuallyStopped = false;

        // Indices outside 0..Count-1 are ignored; the selection, highlight and clip stay as they
        // were.
        if (
            index < 0 ||
            index >= tracks.Count
        )
            return;

        currentTrackIndex = index;

        HighlightCurrentTrack();

        // Cancels a load still in progress and disposes its request, so only one file is loaded
        // into the source at a time.
        if (loadRoutine != null)
        {
            StopCoroutine(loadRoutine);
            loadRequest?.Dispose();
        }

        loadRoutine =
            StartCoroutine(
                LoadAndPlayTrack(
                    tracks[index].FilePath
                )
            );
    }

    public void Play()
    {
        manuallyStopped = false;

        if (audioSource.clip != null)
        {
            audioSource.Play();
        }
    }

    public void Pause()
    {
        manuallyStopped = true;
        audioSource.Pause();
    }

    public void Stop()
    {
        manuallyStopped = true;
        audioSource.Stop();

        if (seekSlider != null)
        {
            seekSlider.value = 0;
        }

        if (currentTimeText != null)
        {
            currentTimeText.text =
                "00:00";
        }
    }

    public void NextTrack()
    {
        if (tracks.Count == 0)
            return;

        if (shuffleEnabled)
        {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count-1 can come up, including the current one.
            int randomIndex =
                Random.Range(
                    0,
                    tracks.Count
                );

            PlayTrack(randomIndex);
            return;
        }

        int next =
            currentTrackIndex + 1;

        // Wraps past the end: with 5 tracks, index 4 gives 0.
        if (next >= tracks.Count)
        {
            next = 0;
        }

        PlayTrack(next);
    }

    public void PreviousTrack()
    {
        if (tracks.Count == 0)
            return;

        int previous =
            currentTrackIndex - 1;

        // Wraps before the start: with 5 tracks, index 0 gives 4.
        if (previous < 0)
        {
            previous =
                tracks.Count - 1;
        }

        PlayTrack(previous);
    }

    /// <summary>
    /// Frees the old clip, then requests the file as an AudioClip. On success it assigns the clip,
    /// plays it and sets the title; on failure it logs the error and leaves the source with no
    /// clip. loadingTrack and the indicator are reset on both paths.
    /// </summary>
    private IEnumerator LoadAndPlayTrack(
        string filePath
    )
    {
        loadingTrack = true;

        if (loadingIndicator != null)
        {
            loadingIndicator.SetActive(true);
        }

        // The previous clip is freed before the request is sent, so nothing plays while the new
        // file loads.
        CleanupCurrentClip();

        string uri =
            "file:///" +
            filePath.Replace("\\", "/")
            .Replace("%", "%25")
            .Replace("#", "%23")
            .Replace("?", "%3F");

        using UnityWebRequest request =
            UnityWebRequestMultimedia
            .GetAudioClip(
                uri,
                GetAudioType(filePath)
            );

        // Stored so PlayTrack can dispose this request if another track is chosen before it
        // completes.
        loadRequest = request;

        yield return
            request.SendWebRequest();

        if (
            request.result
            != UnityWebRequest.Result.Success
        )
        {
            Debug.LogError(
                request.error
            );

            loadingTrack = false;

            if (
                loadingIndicator != null
            )
            {
                loadingIndicator.SetActive(
                    false
                );
            }

            yield break;
        }

        audioSource.clip =
            DownloadHandlerAudioClip
            .GetContent(request);

        audioSource.Play();

        if (
            trackTitleText != null
        )
        {
            trackTitleText.text =
                Path
                .GetFileNameWithoutExtension(
                    filePath
                );
        }

        loadingTrack = false;

        if (
            loadingIndicator != null
        )
        {
            loadingIndicator.SetActive(
                false
            );
        }
    }

    /// <summary>
    /// Stops and detaches the clip before destroying it, so the source is never left pointing at a
    /// destroyed clip.
    /// </summary>
    private void CleanupCurrentClip()
    {
        if (
            audioSource.clip == null
        )
            return;

        AudioClip oldClip =
            audioSource.clip;

        audioSource.Stop();

        audioSource.clip = null;

        Destroy(oldClip);
    }

    /// <summary>
    /// Maps a file extension to Unity's decoder type, ignoring case; an unlisted extension gives
    /// AudioType.UNKNOWN.
    /// </summary>
    private AudioType GetAudioType(
        string filePath
    )
    {
        string ext =
            Path
            .GetExtension(filePath)
            .ToLowerInvariant();

        return ext switch
        {
            ".mp3" =>
                AudioType.MPEG,

            ".wav" =>
                AudioType.WAV,

            ".ogg" =>
                AudioType.OGGVORBIS,

            _ =>
                AudioType.UNKNOWN
        };
    }

    /// <summary>
    /// Runs every frame and does nothing until a clip is loaded.
    /// </summary>
    private void UpdateTimeDisplay()
    {
        if (audioSource == null)
            return;

        if (audioSource.clip == null)
            return;

        float currentTime =
            audioSource.time;

        float duration =
            audioSource.clip.length;

        if (
            currentTimeText != null
        )
        {
            // Formats only the minutes and seconds fields: 75.4 s shows as 01:15.
            System.TimeSpan t =
                System.TimeSpan
                .FromSeconds(
                    currentTime
                );

            currentTimeText.text =
                t.ToString(@"mm\:ss");
        }

        if (
            durationText != null
        )
        {
            System.TimeSpan t =
                System.TimeSpan
                .FromSeconds(
                    duration
                );

            durationText.text =
                t.ToString(@"mm\:ss");
        }

        // During a drag the slider isn't overwritten, so the handle stays where the user holds it.
        // The value is a 0..1 fraction of the clip: 45 s of a 180 s clip gives 0.25.
        if (
            !draggingSeekBar &&
            seekSlider != null &&
            duration > 0
        )
        {
            seekSlider.value =
                Mathf.Clamp01(
                    currentTime /
                    duration
                );
        }
    }

    public void BeginSeek()
    {
        draggingSeekBar = true;
    }

    /// <summary>
    /// Called when a drag ends, and applies the final slider position as a seek.
    /// </summary>
    public void EndSeek()
    {
        draggingSeekBar = false;

        if (audioSource == null)
            return;

        if (audioSource.clip == null)
            return;

        float duration =
            audioSource.clip.length;

        float targetTime =
            seekSlider.value *
            duration;

        // Keeps the target at least 0.05 s before the end: slider 1.0 on a 180 s clip seeks to
        // 179.95 s.
        targetTime =
            Mathf.Clamp(
                targetTime,
                0f,
                duration - 0.05f
            );

        audioSource.time =
            targetTime;
    }

    /// <summary>
    /// Live seeking during a drag; the draggingSeekBar check means slider changes made by
    /// UpdateTimeDisplay outside a drag never move playback.
    /// </summary>
    public void OnSeekChanged(
        float value
    )
    {
        if (!draggingSeekBar)
            return;

        if (audioSource == null)
            return;

        if (audioSource.clip == null)
            return;

        float duration =
            audioSource.clip.length;

        float targetTime =
            value * duration;

        targetTime =
            Mathf.Clamp(
                targetTime,
                0f,
                duration - 0.05f
            );

        audioSource.time =
            targetTime;
    }

    public void ToggleShuffle()
    {
        shuffleEnabled =
            !shuffleEnabled;

        UpdateShuffleUI();
    }

    /// <summary>
    /// Advances to the next RepeatMode value, wrapping from value 2 back to 0.
    /// </summary>
    public void CycleRepeatMode()
    {
        repeatMode =
            (RepeatMode)
            (((int)repeatMode + 1) % 3);

        UpdateRepeatUI();
    }

    private void UpdateShuffleUI()
    {
        if (
            shuffleButtonImage == null
        )
            return;

        shuffleButtonImage.color =
            shuffleEnabled
            ? shuffleOnColor
            : shuffleOffColor;
    }

    private void UpdateRepeatUI()
    {
        if (
            repeatModeText == null
        )
            return;

        switch (repeatMode)
        {
            case RepeatMode.Off:
                repeatModeText.text =
                    "Repeat: Off";
                break;

            case RepeatMode.One:
                repeatModeText.text =
                    "Repeat: One";
                break;

            case RepeatMode.All:
                repeatModeText.text =
                    "Repeat: All";
                break;
        }
    }

    /// <summary>
    /// Detects the end of a clip and chooses what follows. It is skipped during a load, when there
    /// is no clip, or after Pause or Stop.
    /// </summary>
    private void HandleTrackFinished()
    {
        if (loadingTrack)
            return;

        if (audioSource == null)
            return;

        if (audioSource.clip == null)
            return;

        if (manuallyStopped)
            return;

        // A clip counts as finished only when the source has stopped and the playhead is within
        // 0.1 s of the end, so a source stopped mid-clip isn't mistaken for a finished one.
        if (
            audioSource.isPlaying ||
            audioSource.time <
            audioSource.clip.length - 0.1f
        )
            return;

        switch (repeatMode)
        {
            // Restarts the same clip from its beginning.
            case RepeatMode.One:
                audioSource.time = 0;
                audioSource.Play();
                break;

            case RepeatMode.All:
                NextTrack();
                break;

            case RepeatMode.Off:
                // Advances only while a later index exists: with 5 tracks, index 4 stays put. With
                // shuffle on, NextTrack picks a random index instead.
                if (
                    currentTrackIndex <
                    tracks.Count - 1
                )
                {
                    NextTrack();
                }
                break;
        }
    }

    private void HandleKeyboardShortcuts()
    {
        // Ignored while the search field has focus, so typing there doesn't trigger playback keys.
        if (
            searchInput != null &&
            searchInput.isFocused
        )
            return;

        if (
            Input.GetKeyDown(
                KeyCode.Space
            )
        )
        {
            // Space toggles: Pause if playing, otherwise Play, which resumes a paused clip or
            // restarts a stopped one.
            if (
                audioSource.isPlaying
            )
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        if (
            Input.GetKeyDown(
                KeyCode.RightArrow
            )
        )
        {
            NextTrack();
        }

        if (
            Input.GetKeyDown(
                KeyCode.LeftArrow
            )
        )
        {
            PreviousTrack();
        }
    }
}
