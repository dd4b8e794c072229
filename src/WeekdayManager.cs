/*
 * Reads a line-based weekday schedule from ContentCache into a dictionary of days, lists one day's
 * entries as buttons, and fills an animated info panel with the chosen entry's texts, image
 * slideshow, website buttons and video. Control runs OpenDay, then BuildEntryList, then OpenEntry
 * on the first entry, which refreshes texts, website buttons, the current image, the slideshow and
 * the video; ClosePanel stops playback and fades the panel out. currentDay and currentEntry are
 * the state every view method reads. Image and video coroutines remember the entry they started
 * for and drop their result if currentEntry has changed by the time MediaDownloader answers. While
 * enabled, a DatabaseUpdated event rebuilds the whole database and shows an open day again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class WeekdayManager : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private ContentCache contentCache;
    [SerializeField] private MediaDownloader mediaDownloader;

    // =====================================
    // DATA
    // =====================================

    [Serializable]
    public class WebsiteData
    {
        public string title;
        public string url;
    }

    [Serializable]
    public class DayEntry
    {
        public string title;
        public string description;
        public string location;

        public string startTime;
        public string endTime;

        public string video;
        public string audio;
        public string pdf;

        public List<string> images = new List<string>();
        public List<WebsiteData> websites = new List<WebsiteData>();
    }

    [Serializable]
    public class DayData
    {
        public string dayName;
        public List<DayEntry> entries = new List<DayEntry>();
    }

    [Header("Weekday Buttons")]
    public WeekdayButton[] weekdayButtons;

    [Header("Entry List")]
    public Transform entryListContainer;
    public Button entryButtonPrefab;

    [Header("Panel")]
    public GameObject infoPanel;
    public Button closeButton;

    [Header("Animation")]
    public CanvasGroup panelCanvasGroup;
    public RectTransform panelTransform;
    public float fadeDuration = 0.35f;

    [Header("Texts")]
    public TMP_Text dayNameText;
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public TMP_Text locationText;
    public TMP_Text timeText;

    [Header("Image")]
    public Image dayImage;

    [Header("Placeholder")]
    public Sprite imagePlaceholder;

    [Header("Slideshow")]
    public float imageChangeInterval = 5f;

    [Header("Video")]
    public VideoPlayer videoPlayer;
    public RawImage videoOutput;

    [Header("Website Buttons")]
    public Transform websiteButtonContainer;
    public Button websiteButtonPrefab;

    /// <summary>
    /// Keyed by the text between the square brackets of a day header, so OpenDay names must match
    /// it exactly, case included.
    /// </summary>
    private readonly Dictionary<string, DayData> dayDatabase =
        new Dictionary<string, DayData>();

    /// <summary>
    /// Every button instantiated for the current entry, so the next build can destroy them before
    /// adding new ones.
    /// </summary>
    private readonly List<Button> generatedWebsiteButtons =
        new List<Button>();

    private readonly List<Button> generatedEntryButtons =
        new List<Button>();

    [Serializable]
    public class WeekdayButton
    {
        public Button button;
        public string dayName;
    }

    // =====================================
    // RUNTIME
    // =====================================

    private DayData currentDay;
    private DayEntry currentEntry;

    /// <summary>
    /// Index into currentEntry.images; OpenEntry resets it to 0 and the slideshow wraps it back to
    /// 0 past the last image.
    /// </summary>
    private int currentImageIndex = 0;

    // The last picture that was loaded, released when the next one replaces it.
    private Sprite loadedSprite;

    private Coroutine slideshowCoroutine;
    private Coroutine animationCoroutine;

    // =====================================
    // INITIALIZATION
    // =====================================

    private void Awake()
    {
        // Inspector references win; scene search is only the fallback when a dependency was left
        // unassigned.
        if (contentCache == null)
        {
            contentCache = FindObjectOfType<ContentCache>();
        }

        if (mediaDownloader == null)
        {
            mediaDownloader = FindObjectOfType<MediaDownloader>();
        }

        // Buttons are wired before data loads; they only capture day names, so they work once the
        // database is filled.
        SetupButtons();

        LoadDatabase();

        if (infoPanel != null)
        {
            infoPanel.SetActive(false);
        }

        if (panelCanvasGroup != null)
        {
            panelCanvasGroup.alpha = 0f;
        }

        // Starting at 0.95 scale and alpha 0 matches the start values OpenPanelAnimated fades
        // from.
        if (panelTransform != null)
        {
            panelTransform.localScale = Vector3.one * 0.95f;
        }
    }

    private void OnEnable()
    {
        // The event is static, so leaving it subscribed after disable would keep calling into a
        // disabled or destroyed object.
        ContentCache.DatabaseUpdated += ReloadDatabase;
    }

    private void OnDisable()
    {
        ContentCache.DatabaseUpdated -= ReloadDatabase;
    }

    // =====================================
    // BUTTON SETUP
    // =====================================

    private void SetupButtons()
    {
        foreach (WeekdayButton weekdayButton in weekdayButtons)
        {
            if (weekdayButton.button == null)
            {
                continue;
            }

            // Copied into a loop-local string so each listener keeps its own day name.
            string selectedDay = weekdayButton.dayName;

            // Clears listeners added from script, so running setup again never stacks a second
            // OpenDay call; inspector-assigned listeners stay.
            weekdayButton.button.onClick.RemoveAllListeners();

            weekdayButton.button.onClick.AddListener(() =>
            {
                OpenDay(selectedDay);
            });
        }

        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(ClosePanel);
        }
    }

    public void ReloadDatabase()
    {
        // Only the name is kept, because LoadDatabase builds new DayData objects and the old
        // reference would point at discarded data.
        string currentDayName = null;
        if (currentDay != null)
        {
            currentDayName = currentDay.dayName;
        }

        LoadDatabase();

        // Reopening the day shows its first entry again and replays the open animation, not the
        // entry that was on screen.
        if (!string.IsNullOrEmpty(currentDayName)
            && dayDatabase.ContainsKey(currentDayName))
        {
            OpenDay(currentDayName);
        }

        Debug.Log(string.Format(
            "Database reloaded: {0} days",
            dayDatabase.Count
        ));
    }

    // =====================================
    // LOAD DATABASE
    // =====================================

    private void LoadDatabase()
    {
        // Cleared first, so a missing cache or empty result leaves no days at all rather than
        // stale ones.
        dayDatabase.Clear();

        if (contentCache == null)
        {
            Debug.LogError("ContentCache missing.");
            return;
        }

        string[] lines = contentCache.LoadDatabaseLines();

        if (lines == null || lines.Length == 0)
        {
            Debug.LogWarning("Database empty.");
            return;
        }

        ParseDatabase(lines);

        Debug.Log(string.Format(
            "Loaded {0} days.",
            dayDatabase.Count
        ));
    }

    /// <summary>
    /// Line-based parser: "[Day]" starts a day, "&lt;Entry&gt;" and "&lt;/Entry&gt;" bound an
    /// entry, "Key=value" lines set single fields, and "&lt;Description&gt;", "&lt;Images&gt;" and
    /// "&lt;Websites&gt;" blocks collect the lines between their tags. Lines are trimmed, and blank
    /// lines are ignored.
    /// </summary>
    private void ParseDatabase(string[] lines)
    {
        // These locals shadow the runtime fields of the same names; parsing never changes what is
        // on screen.
        DayData currentDay = null;
        DayEntry currentEntry = null;
        string currentBlock = "";

        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();

            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            // DAY
            if (line.StartsWith("[")
                && line.EndsWith("]"))
            {
                // "[Monday]" gives "Monday"; the whole trimmed line must be bracketed, so
                // "[Monday] x" is not a header.
                string dayName =
                    line.Substring(1, line.Length - 2);

                currentDay = new DayData();
                currentDay.dayName = dayName;

                // A repeated header replaces the earlier day with a new empty one instead of
                // merging entries.
                dayDatabase[dayName] = currentDay;

                currentEntry = null;
                currentBlock = "";

                continue;
            }

            // Anything before the first day header is skipped.
            if (currentDay == null)
            {
                continue;
            }

            // ENTRY START
            if (line == "<Entry>")
            {
                currentEntry =
                    new DayEntry();

                currentDay.entries.Add(
                    currentEntry
                );

                currentBlock = "";

                continue;
            }

            // ENTRY END
            if (line == "</Entry>")
            {
                currentEntry = null;
                currentBlock = "";
                continue;
            }

            // Fields and blocks are only read inside an open entry; stray lines between entries
            // are dropped.
            if (currentEntry == null)
            {
                continue;
            }

            // BLOCK START
            if (line == "<Description>")
            {
                currentBlock =
                    "Description";
                continue;
            }

            if (line == "</Description>")
            {
                currentBlock = "";
                continue;
            }

            if (line == "<Images>")
            {
                currentBlock = "Images";
                continue;
            }

            if (line == "</Images>")
            {
                currentBlock = "";
                continue;
            }

            if (line == "<Websites>")
            {
                currentBlock = "Websites";
                continue;
            }

            if (line == "</Websites>")
            {
                currentBlock = "";
                continue;
            }

            // ================================
            // SIMPLE VALUES
            // ================================

            if (line.StartsWith("Title="))
            {
                // Key lines are checked before block content, so inside any block a line starting
                // with one of these prefixes sets that field instead of joining the block.
                currentEntry.title =
                    line.Substring(
                        "Title=".Length
                    );

                continue;
            }

            if (line.StartsWith("Location="))
            {
                currentEntry.location =
                    line.Substring(
                        "Location=".Length
                    );

                continue;
            }

            if (line.StartsWith("Start="))
            {
                currentEntry.startTime =
                    line.Substring(
                        "Start=".Length
                    );

                continue;
            }

            if (line.StartsWith("End="))
            {
                currentEntry.endTime =
                    line.Substring(
                        "End=".Length
                    );

                continue;
            }

            if (line.StartsWith("Video="))
            {
                currentEntry.video =
                    line.Substring(
                        "Video=".Length
                    );

                continue;
            }

            if (line.StartsWith("Audio="))
            {
                currentEntry.audio =
                    line.Substring(
                        "Audio=".Length
                    );

                continue;
            }

            if (line.StartsWith("PDF="))
            {
                currentEntry.pdf =
                    line.Substring(
                        "PDF=".Length
                    );

                continue;
            }

            // ================================
            // BLOCK CONTENT
            // ================================

            switch (currentBlock)
            {
                case "Description":

                    // description starts as null, and string concatenation treats null as empty,
                    // so the first line becomes "line\n" and the text always ends with a newline.
                    currentEntry.description +=
                        line + "\n";

                    break;

                case "Images":

                    currentEntry.images.Add(line);

                    break;

                case "Websites":

                    string[] parts =
                        line.Split('|');

                    if (parts.Length == 2)
                    {
                        WebsiteData website =
                            new WebsiteData();

                        website.title =
                            parts[0].Trim();

                        website.url =
                            parts[1].Trim();

                        currentEntry.websites.Add(
                            website
                        );
                    }

                    break;
            }
        }
    }

    // =====================================
    // OPEN DAY
    // =====================================

    public void OpenDay(string dayName)
    {
        // Unknown names only log a warning; the panel and current state stay as they were.
        if (!dayDatabase.ContainsKey(dayName))
        {
            Debug.LogWarning(
                "No data found for " + dayName
            );

            return;
        }

        currentDay =
            dayDatabase[dayName];

        BuildEntryList();

        // With no entries, no entry is opened, so the panel shows whatever texts and media it last
        // held.
        if (currentDay.entries.Count > 0)
        {
            OpenEntry(
                currentDay.entries[0]
            );
        }

        // Called on every OpenDay, so a reload or another day restarts the fade from alpha 0.
        OpenPanelAnimated();
    }

    /// <summary>
    /// Rebuilds the left-hand list for currentDay, one button per entry in file order.
    /// </summary>
    private void BuildEntryList()
    {
        foreach (Button button in generatedEntryButtons)
        {
            if (button != null)
            {
                // Destroy is deferred to the end of the frame, so old buttons can still appear for
                // that frame next to the new ones.
                Destroy(button.gameObject);
            }
        }

        generatedEntryButtons.Clear();

        if (entryListContainer == null)
        {
            return;
        }

        if (entryButtonPrefab == null)
        {
            return;
        }

        if (currentDay == null)
        {
            return;
        }

        foreach (DayEntry entry in currentDay.entries)
        {
            Button button = Instantiate(
                entryButtonPrefab,
                entryListContainer
            );

            TMP_Text text =
                button.GetComponentInChildren<TMP_Text>();

            if (text != null)
            {
                string time = entry.startTime;

                if (string.IsNullOrEmpty(time))
                {
                    // An entry with no start time is labelled like "--:--  Title", otherwise like
                    // "09:00  Title".
                    time = "--:--";
                }

                text.text =
                    time + "  " + entry.title;
            }

            // Per-iteration copy so every button opens its own entry.
            DayEntry selectedEntry = entry;

            button.onClick.RemoveAllListeners();

            button.onClick.AddListener(() =>
            {
                OpenEntry(selectedEntry);
            });

            generatedEntryButtons.Add(button);
        }
    }

    // =====================================
    // OPEN ENTRY
    // =====================================

    public void OpenEntry(DayEntry entry)
    {
        if (entry == null)
        {
            return;
        }

        // Resetting the index makes every newly opened entry start at its first image.
        currentEntry = entry;
        currentImageIndex = 0;

        UpdateEntryUI();

        BuildWebsiteButtons();

        // The image loads before the slideshow starts, so the first picture is shown at once and
        // the first change comes after one interval.
        LoadCurrentImage();
        StartSlideshow();

        LoadVideo(currentEntry.video);
    }

    /// <summary>
    /// Writes the entry's texts into the panel; each text field is optional and skipped when
    /// unassigned.
    /// </summary>
    private void UpdateEntryUI()
    {
        if (currentEntry == null)
        {
            return;
        }

        if (dayNameText != null && currentDay != null)
        {
            dayNameText.text = currentDay.dayName;
        }

        if (titleText != null)
        {
            titleText.text = currentEntry.title;
        }

        if (descriptionText != null)
        {
            descriptionText.text =
                currentEntry.description;
        }

        if (locationText != null)
        {
            locationText.text =
                currentEntry.location;
        }

        if (timeText != null)
        {
            // Start and end give "09:00 - 10:30", start alone gives "09:00", and an end with no
            // start shows nothing.
            string start = currentEntry.startTime ?? "";
            string end = currentEntry.endTime ?? "";

            if (!string.IsNullOrEmpty(start)
                && !string.IsNullOrEmpty(end))
            {
                timeText.text =
                    start + " - " + end;
            }
            else if (!string.IsNullOrEmpty(start))
            {
                timeText.text = start;
            }
            else
            {
                timeText.text = "";
            }
        }
    }

    // =====================================
    // SLIDESHOW
    // =====================================

    private void StartSlideshow()
    {
        // Any earlier slideshow is stopped even when the new entry has too few images for a new
        // one.
        if (slideshowCoroutine != null)
        {
            StopCoroutine(
                slideshowCoroutine
            );
        }

        if (currentEntry == null)
        {
            return;
        }

        // With 0 or 1 image there is nothing to cycle, so LoadCurrentImage's single load is all
        // that runs.
        if (currentEntry.images.Count <= 1)
        {
            return;
        }

        slideshowCoroutine =
            StartCoroutine(
                ImageSlideshow()
            );
    }

    /// <summary>
    /// Runs until stopped; with 3 images and a 5-second interval the index goes 0, 1, 2, 0 at 5, 10
    /// and 15 seconds.
    /// </summary>
    private IEnumerator ImageSlideshow()
    {
        while (true)
        {
            yield return new WaitForSeconds(
                imageChangeInterval
            );

            currentImageIndex++;

            if (currentImageIndex >=
                currentEntry.images.Count)
            {
                currentImageIndex = 0;
            }

            LoadCurrentImage();
        }
    }

    // =====================================
    // IMAGE LOADING
    // =====================================

    private void LoadCurrentImage()
    {
        // Shows the image at currentImageIndex: the placeholder goes up at once while the real
        // file loads in a coroutine.
        if (dayImage == null)
        {
            return;
        }

        if (currentEntry == null)
        {
            return;
        }

        // An entry without images hides the image object instead of leaving the previous entry's
        // picture.
        if (currentEntry.images.Count == 0)
        {
            dayImage.gameObject.SetActive(false);
            return;
        }

        string imageFile =
            currentEntry.images[
                currentImageIndex
            ];

        // With no placeholder set, the previous sprite stays visible until the new one arrives.
        if (imagePlaceholder != null)
        {
            dayImage.sprite =
                imagePlaceholder;

            dayImage.gameObject.SetActive(true);
        }

        StartCoroutine(
            LoadImageRoutine(
                imageFile
            )
        );
    }

    /// <summary>
    /// Waits for MediaDownloader to provide a local path for the file, then reads it from disk into
    /// a new texture and sprite.
    /// </summary>
    private IEnumerator LoadImageRoutine(string imageFile)
    {
        if (mediaDownloader == null)
        {
            yield break;
        }

        string localPath = null;
        // Captures the entry this load belongs to, for the check after the wait.
        DayEntry entry = currentEntry;

        // The callback only stores the path; an empty path or a missing file later ends the
        // routine without changing the image.
        yield return mediaDownloader.EnsureImage(imageFile, (path) =>
        {
            localPath = path;
        });

        // Another entry was opened, or the panel closed, while the download ran.
        if (entry != currentEntry)
        {
            yield break;
        }

        if (string.IsNullOrEmpty(localPath))
        {
            yield break;
        }

        if (!File.Exists(localPath))
        {
            yield break;
        }

        byte[] bytes =
            File.ReadAllBytes(localPath);

        // The 2x2 size is only a starting value; LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture =
            new Texture2D(2, 2);

        texture.LoadImage(bytes);

        Sprite sprite =
            Sprite.Create(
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

        // Each load creates a texture and sprite, so the previous pair is destroyed here to keep
        // only one in memory.
        if (loadedSprite != null)
        {
            Destroy(loadedSprite.texture);
            Destroy(loadedSprite);
        }

        loadedSprite = sprite;

        dayImage.sprite = sprite;

        dayImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the website buttons for currentEntry; each opens its URL in the platform's browser
    /// or handler.
    /// </summary>
    private void BuildWebsiteButtons()
    {
        foreach (Button button in generatedWebsiteButtons)
        {
            if (button != null)
            {
                Destroy(button.gameObject);
            }
        }

        generatedWebsiteButtons.Clear();

        if (websiteButtonContainer == null)
        {
            return;
        }

        if (websiteButtonPrefab == null)
        {
            return;
        }

        if (currentEntry == null)
        {
            return;
        }

        foreach (
            WebsiteData website
            in currentEntry.websites)
        {
            Button button =
                Instantiate(
                    websiteButtonPrefab,
                    websiteButtonContainer
                );

            TMP_Text text =
                button.GetComponentInChildren<TMP_Text>();

            if (text != null)
            {
                text.text = website.title;
            }

            // Copied into a local so each button's listener keeps its own URL.
            string url = website.url;

            button.onClick.RemoveAllListeners();

            button.onClick.AddListener(() =>
            {
                Application.OpenURL(url);
            });

            generatedWebsiteButtons.Add(button);
        }
    }

    // =====================================
    // VIDEO PLAYER
    // =====================================

    private void LoadVideo(string videoFile)
    {
        // Stops any playing video and hides the output first, so an entry without a video shows
        // none.
        if (videoPlayer == null)
        {
            return;
        }

        videoPlayer.Stop();

        if (videoOutput != null)
        {
            videoOutput.gameObject.SetActive(false);
        }

        if (string.IsNullOrEmpty(videoFile))
        {
            return;
        }

        StartCoroutine(
            LoadVideoRoutine(
                videoFile
            )
        );
    }

    /// <summary>
    /// Same pattern as LoadImageRoutine: wait for a local path, check the entry is still current
    /// and the file exists, then prepare playback from that path.
    /// </summary>
    private IEnumerator LoadVideoRoutine(
        string videoFile
    )
    {
        if (mediaDownloader == null)
        {
            yield break;
        }

        string localPath = null;
        DayEntry entry = currentEntry;

        yield return mediaDownloader.EnsureVideo(
            videoFile,
            (path) =>
            {
                localPath = path;
            }
        );

        // Another entry was opened, or the panel closed, while the download ran.
        if (entry != currentEntry)
        {
            yield break;
        }

        if (string.IsNullOrEmpty(localPath))
        {
            yield break;
        }

        if (!File.Exists(localPath))
        {
            yield break;
        }

        videoPlayer.source =
            VideoSource.Url;

        videoPlayer.url =
            localPath;

        // Removing before adding keeps exactly one subscription no matter how many videos are
        // loaded.
        videoPlayer.prepareCompleted -=
            OnVideoPrepared;

        videoPlayer.prepareCompleted +=
            OnVideoPrepared;

        // Preparation runs asynchronously; OnVideoPrepared shows the output and starts playback
        // when it completes.
        videoPlayer.Prepare();
    }

    private void OnVideoPrepared(
        VideoPlayer vp
    )
    {
        if (videoOutput != null)
        {
            videoOutput.gameObject.SetActive(
                true
            );
        }

        vp.Play();
    }

    // =====================================
    // OPEN PANEL
    // =====================================

    private void OpenPanelAnimated()
    {
        if (infoPanel == null)
        {
            return;
        }

        // The panel must be active before starting the coroutine, since inactive objects cannot
        // show the fade.
        infoPanel.SetActive(true);

        // Stopping a running fade prevents an open and a close from writing alpha and scale at
        // once.
        if (animationCoroutine != null)
        {
            StopCoroutine(
                animationCoroutine
            );
        }

        animationCoroutine =
            StartCoroutine(
                FadeRoutine(
                    0f,
                    1f,
                    Vector3.one * 0.95f,
                    Vector3.one
                )
            );
    }

    // =====================================
    // CLOSE PANEL
    // =====================================

    public void ClosePanel()
    {
        // Nulling the handle lets StartSlideshow see that nothing is running.
        if (slideshowCoroutine != null)
        {
            StopCoroutine(
                slideshowCoroutine
            );

            slideshowCoroutine = null;
        }

        if (videoPlayer != null)
        {
            videoPlayer.Stop();
        }

        // Nothing is on show any more: a database reload does not open the panel again, and a late
        // download is dropped.
        currentDay = null;
        currentEntry = null;

        if (animationCoroutine != null)
        {
            StopCoroutine(
                animationCoroutine
            );
        }

        animationCoroutine =
            StartCoroutine(
                CloseRoutine()
            );
    }

    /// <summary>
    /// Fades from full alpha and scale down to 0 and 0.95, then deactivates the panel only after
    /// the fade ends.
    /// </summary>
    private IEnumerator CloseRoutine()
    {
        yield return FadeRoutine(
            1f,
            0f,
            Vector3.one,
            Vector3.one * 0.95f
        );

        if (infoPanel != null)
        {
            infoPanel.SetActive(false);
        }
    }

    // =====================================
    // FADE / SCALE
    // =====================================

    private IEnumerator FadeRoutine(
        float startAlpha,
        float endAlpha,
        Vector3 startScale,
        Vector3 endScale
    )
    {
        // Lerps panel alpha and scale over fadeDuration; halfway through a 0.35-second open, at
        // 0.175 seconds, alpha is 0.5 and scale 0.975.
        float elapsed = 0f;

        // A fadeDuration of 0 or less skips the loop, and the end values are applied at once
        // below.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;

            // Clamped because the last frame's deltaTime can push elapsed past fadeDuration.
            float progress =
                Mathf.Clamp01(
                    elapsed / fadeDuration
                );

            if (panelCanvasGroup != null)
            {
                panelCanvasGroup.alpha =
                    Mathf.Lerp(
                        startAlpha,
                        endAlpha,
                        progress
                    );
            }

            if (panelTransform != null)
            {
                panelTransform.localScale =
                    Vector3.Lerp(
                        startScale,
                        endScale,
                        progress
                    );
            }

            yield return null;
        }

        // Sets the exact end values, since the loop can end on a frame before progress reaches 1.
        if (panelCanvasGroup != null)
        {
            panelCanvasGroup.alpha = endAlpha;
        }

        if (panelTransform != null)
        {
            panelTransform.localScale = endScale;
        }
    }
}
