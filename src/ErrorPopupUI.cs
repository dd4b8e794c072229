/*
 * Shows one popup at a time from a first-in, first-out queue of requests: error, success, info,
 * DJ, achievement and event. The public Show methods wrap their arguments in a PopupRequest and
 * enqueue it, and if nothing is on screen ShowNextPopup takes it at once. ShowNextPopup plays a
 * sound for the type, fills that type's fields, switches on its container and calls ShowPopup.
 * ShowPopup fades the active layout in and starts an auto-close timer. The FadeOut that timer
 * starts clears the fields, marks the popup hidden and calls ShowNextPopup again, so the queue
 * drains itself. Entry i of every UI array belongs to layout i, selected by the manager's
 * CurrentLayoutIndex.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ErrorPopupUI : MonoBehaviour
{
    /// <summary>
    /// Selects the sound, container and fields ShowNextPopup uses. Error, Success and Info all draw
    /// in the standard container; Success differs only by its clip and a check-mark prefix.
    /// </summary>
    private enum PopupType
    {
        Error,
        Success,
        Info,
        DJ,
        Achievement,
        Event
    }

    /// <summary>
    /// Assigned in Awake with no check for an existing instance, so it holds whichever component
    /// woke last.
    /// </summary>
    public static ErrorPopupUI Instance;

    /// <summary>
    /// Source of CurrentLayoutIndex, which picks the entry used from layouts and from every array
    /// below. ShowNextPopup treats a negative index as not ready and waits for it.
    /// </summary>
    [Header("Layout System")]
    [SerializeField]
    LayoutManager layoutManager;

    /// <summary>
    /// One root and canvas group per layout, faded by ShowPopup and Close. The arrays below hold
    /// the per-type containers and fields for the same layouts.
    /// </summary>
    [SerializeField]
    PopupUILayout[] layouts;

    /// <summary>
    /// Per-layout containers. For each popup, the Show*UI helpers switch on exactly one container
    /// type for the current layout. Error, Success, Info and message-style DJ popups use
    /// normalPopups.
    /// </summary>
    [Header("Popup Containers")]
    [SerializeField]
    GameObject[] normalPopups;

    [SerializeField]
    GameObject[] djPopups;

    [SerializeField]
    GameObject[] achievementPopups;

    [Header("Standard Popup")]
    [SerializeField]
    TMP_Text[] messageTexts;

    [Header("DJ Popup")]
    [SerializeField]
    TMP_Text[] djTypeTexts;

    [SerializeField]
    TMP_Text[] djStationTexts;

    [SerializeField]
    TMP_Text[] djTitleTexts;

    [SerializeField]
    TMP_Text[] djMessageTexts;

    [Header("Achievement Popup")]
    [SerializeField]
    Image[] achievementIcons;

    [SerializeField]
    TMP_Text[] achievementTitles;

    [SerializeField]
    TMP_Text[] achievementDescriptions;

    [Header("Event Popup")]
    [SerializeField]
    GameObject[] eventPopups;

    [SerializeField]
    TMP_Text[] eventTitleTexts;

    [SerializeField]
    TMP_Text[] eventLocationTexts;

    [SerializeField]
    TMP_Text[] eventTimeTexts;

    [SerializeField]
    TMP_Text[] eventDescriptionTexts;

    /// <summary>
    /// Shared by fade-in and fade-out. At 0 both loops are skipped and alpha jumps straight to its
    /// end value.
    /// </summary>
    [Header("Animation")]
    [SerializeField]
    float fadeDuration = 0.25f;

    /// <summary>
    /// Counted from ShowPopup and running alongside the fade-in. With the defaults, a popup is
    /// fully gone about 3 + 0.25 = 3.25 seconds after it starts to appear.
    /// </summary>
    [Header("Auto Close")]
    [SerializeField]
    float autoCloseTime = 3f;

    /// <summary>
    /// Clips play through PlayOneShot, so a new sound overlaps one still playing instead of cutting
    /// it off.
    /// </summary>
    [Header("Audio")]
    [SerializeField]
    AudioSource audioSource;

    [SerializeField]
    AudioClip errorSound;

    [SerializeField]
    AudioClip successSound;

    [SerializeField]
    AudioClip infoSound;

    /// <summary>
    /// The default DJ clip, and the fallback when djEventSound or djWarningSound is unassigned.
    /// </summary>
    [SerializeField]
    AudioClip djSound;

    [SerializeField]
    AudioClip djEventSound;

    [SerializeField]
    AudioClip djWarningSound;

    /// <summary>
    /// Played only for DJ requests whose djType is "system", falling back to infoSound; Event
    /// popups themselves play infoSound.
    /// </summary>
    [SerializeField]
    AudioClip eventSound;

    /// <summary>
    /// useAudio is an inspector-only master switch, while soundEnabled is the player setting loaded
    /// from and saved to PlayerPrefs. PlaySound needs both to be true.
    /// </summary>
    [Header("Audio Settings")]
    [SerializeField]
    bool useAudio = true;

    [SerializeField]
    bool soundEnabled = true;

    /// <summary>
    /// PlayerPrefs key holding 1 for on and 0 for off; a key that was never written reads as on.
    /// </summary>
    private const string SOUND_ENABLED_KEY = "POPUP_SOUND_ENABLED";

    /// <summary>
    /// Holds whichever fade is running, in or out. Starting either one stops this first, so only
    /// one coroutine animates the canvas group at a time.
    /// </summary>
    Coroutine fadeRoutine;

    /// <summary>
    /// The pending timer from StartAutoClose. Each ShowPopup restarts it and Close stops it, so a
    /// manual close is not followed by a second FadeOut from the timer.
    /// </summary>
    Coroutine autoCloseRoutine;

    /// <summary>
    /// Requests waiting to be shown, served first in, first out. A request leaves the queue only at
    /// the moment it is displayed.
    /// </summary>
    readonly Queue<PopupRequest> popupQueue = new Queue<PopupRequest>();

    /// <summary>
    /// True from the moment ShowNextPopup commits to a request, including while it waits for a
    /// layout, until FadeOut finishes. While it is true, EnqueuePopup only queues.
    /// </summary>
    bool popupVisible = false;

    /// <summary>
    /// Restores the saved sound setting and blanks every field of the active layout. ShowNextPopup
    /// then settles popupVisible; with an empty queue it just leaves it false.
    /// </summary>
    void Awake()
    {
        Instance = this;
        soundEnabled = PlayerPrefs.GetInt(SOUND_ENABLED_KEY, 1) == 1;

        ResetPopupUI();
        popupVisible = false;
        ShowNextPopup();
    }

    /// <summary>
    /// Takes effect immediately and is written out with an explicit Save, so the choice survives a
    /// restart.
    /// </summary>
    public void SetSoundEnabled(bool enabled)
    {
        soundEnabled = enabled;

        PlayerPrefs.SetInt(SOUND_ENABLED_KEY, enabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The bool overload suits UI toggles that pass their new state; the parameterless overload
    /// below flips the current value.
    /// </summary>
    public void ToggleSound(bool enabled)
    {
        SetSoundEnabled(enabled);
    }

    public void ToggleSound()
    {
        SetSoundEnabled(!soundEnabled);
    }

    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }

    /// <summary>
    /// Returns layouts[CurrentLayoutIndex], or null when the manager or the array is missing or the
    /// index is outside 0..Length-1. With three layouts, index 2 is valid and 3 is not. Logs the
    /// index on every call.
    /// </summary>
    PopupUILayout GetActiveLayout()
    {
        Debug.Log("CurrentLayoutIndex = " +
                  (layoutManager == null
                      ? "NO MANAGER"
                      : layoutManager.CurrentLayoutIndex.ToString()));

        if (layoutManager == null || layouts == null)
            return null;

        int index = layoutManager.CurrentLayoutIndex;

        if (index < 0 || index >= layouts.Length)
            return null;

        return layouts[index];
    }

    /// <summary>
    /// Returns silently if audio is off in the inspector, the player disabled it, or the source or
    /// clip is unassigned, so callers may pass clips that were never set.
    /// </summary>
    void PlaySound(AudioClip clip)
    {
        if (!useAudio)
            return;

        if (!soundEnabled)
            return;

        if (audioSource == null || clip == null)
            return;

        audioSource.PlayOneShot(clip);
    }

    #region Popup Type Helpers

    /// <summary>
    /// Every lookup helper below follows this pattern: the current layout index selects the array
    /// entry. A missing manager (index -1), a missing array or an out-of-range index yields null,
    /// and callers skip null results.
    /// </summary>
    GameObject GetNormalPopup()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (normalPopups == null ||
            index < 0 ||
            index >= normalPopups.Length)
            return null;

        return normalPopups[index];
    }

    GameObject GetAchievementPopup()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (achievementPopups == null ||
            index < 0 ||
            index >= achievementPopups.Length)
            return null;

        return achievementPopups[index];
    }

    GameObject GetEventPopup()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (eventPopups == null ||
            index < 0 ||
            index >= eventPopups.Length)
            return null;

        return eventPopups[index];
    }

    #endregion

    GameObject GetDJPopup()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (djPopups == null ||
            index < 0 ||
            index >= djPopups.Length)
            return null;

        return djPopups[index];
    }

    /// <summary>
    /// Activates the current layout's standard container and deactivates its DJ, achievement and
    /// event containers, so only one is visible. The three helpers below do the same for their own
    /// container. Containers belonging to other layouts are not touched.
    /// </summary>
    void ShowStandardUI()
    {
        GameObject normal = GetNormalPopup();
        GameObject dj = GetDJPopup();
        GameObject achievement = GetAchievementPopup();
        GameObject events = GetEventPopup();

        if (normal != null)
            normal.SetActive(true);

        if (dj != null)
            dj.SetActive(false);

        if (achievement != null)
            achievement.SetActive(false);

        if (events != null)
            events.SetActive(false);
    }

    void ShowDJUI()
    {
        GameObject normal = GetNormalPopup();
        GameObject dj = GetDJPopup();
        GameObject achievement = GetAchievementPopup();
        GameObject events = GetEventPopup();

        if (normal != null)
            normal.SetActive(false);

        if (dj != null)
            dj.SetActive(true);

        if (achievement != null)
            achievement.SetActive(false);

        if (events != null)
            events.SetActive(false);
    }

    void ShowAchievementUI()
    {
        GameObject normal = GetNormalPopup();
        GameObject dj = GetDJPopup();
        GameObject achievement = GetAchievementPopup();
        GameObject events = GetEventPopup();

        if (normal != null)
            normal.SetActive(false);

        if (dj != null)
            dj.SetActive(false);

        if (achievement != null)
            achievement.SetActive(true);

        if (events != null)
            events.SetActive(false);
    }

    void ShowEventUI()
    {
        GameObject normal = GetNormalPopup();
        GameObject dj = GetDJPopup();
        GameObject achievement = GetAchievementPopup();
        GameObject events = GetEventPopup();

        if (normal != null)
            normal.SetActive(false);

        if (dj != null)
            dj.SetActive(false);

        if (achievement != null)
            achievement.SetActive(false);

        if (events != null)
            events.SetActive(true);
    }

    #region UI Text Helpers

    /// <summary>
    /// Text field of the standard container, written by Show and blanked by ResetPopupUI.
    /// </summary>
    TMP_Text GetMessageText()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (messageTexts == null || index < 0 || index >= messageTexts.Length)
            return null;

        return messageTexts[index];
    }

    TMP_Text GetDJTypeText()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (djTypeTexts == null || index < 0 || index >= djTypeTexts.Length)
            return null;

        return djTypeTexts[index];
    }

    TMP_Text GetDJStationText()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (djStationTexts == null || index < 0 || index >= djStationTexts.Length)
            return null;

        return djStationTexts[index];
    }

    TMP_Text GetDJTitleText()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (djTitleTexts == null || index < 0 || index >= djTitleTexts.Length)
            return null;

        return djTitleTexts[index];
    }

    TMP_Text GetDJMessageText()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (djMessageTexts == null || index < 0 || index >= djMessageTexts.Length)
            return null;

        return djMessageTexts[index];
    }

    /// <summary>
    /// The achievement icon image; its sprite is replaced per request and set to null on reset.
    /// </summary>
    Image GetAchievementIcon()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (achievementIcons == null ||
            index < 0 ||
            index >= achievementIcons.Length)
            return null;

        return achievementIcons[index];
    }

    TMP_Text GetAchievementTitle()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (achievementTitles == null ||
            index < 0 ||
            index >= achievementTitles.Length)
            return null;

        return achievementTitles[index];
    }

    TMP_Text GetAchievementDescription()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (achievementDescriptions == null ||
            index < 0 ||
            index >= achievementDescriptions.Length)
            return null;

        return achievementDescriptions[index];
    }



    TMP_Text GetEventTitle()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (eventTitleTexts == null ||
            index < 0 ||
            index >= eventTitleTexts.Length)
            return null;

        return eventTitleTexts[index];
    }

    TMP_Text GetEventLocation()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (eventLocationTexts == null ||
            index < 0 ||
            index >= eventLocationTexts.Length)
            return null;

        return eventLocationTexts[index];
    }

    TMP_Text GetEventTime()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (eventTimeTexts == null ||
            index < 0 ||
            index >= eventTimeTexts.Length)
            return null;

        return eventTimeTexts[index];
    }

    TMP_Text GetEventDescription()
    {
        int index = layoutManager != null
            ? layoutManager.CurrentLayoutIndex
            : -1;

        if (eventDescriptionTexts == null ||
            index < 0 ||
            index >= eventDescriptionTexts.Length)
            return null;

        return eventDescriptionTexts[index];
    }

    #endregion

    #region Queue-System

    /// <summary>
    /// One queued popup. The public API fills only the fields that match type and leaves the rest
    /// null. title is shared by DJ and achievement requests, and message also carries the
    /// short-form DJ text.
    /// </summary>
    class PopupRequest
    {
        public PopupType type;

        public string message;

        // Achievement
        public Sprite icon;
        public string title;
        public string description;

        // DJ
        public string djType;
        public string djTypeText;
        public string station;
        public string body;

        // Event
        public string eventTitle;
        public string eventLocation;
        public string eventTime;
        public string eventDescription;
    }

    /// <summary>
    /// Shows the request at once only when nothing is on screen; otherwise it waits until the
    /// current popup's FadeOut calls ShowNextPopup. For example, three ShowError calls in one frame
    /// show the first immediately, then the other two in turn, each after the previous one has
    /// faded out.
    /// </summary>
    void EnqueuePopup(PopupRequest request)
    {
        popupQueue.Enqueue(request);

        if (!popupVisible)
            ShowNextPopup();
    }

    /// <summary>
    /// Called from Awake, EnqueuePopup, the layout wait and the end of FadeOut. Requests leave the
    /// queue only here.
    /// </summary>
    void ShowNextPopup()
    {
        if (popupQueue.Count == 0)
        {
            popupVisible = false;
            return;
        }

        // Set before the layout check, so requests arriving during the wait are only queued and do
        // not start a second wait.
        popupVisible = true;

        // Noch kein Layout aktiv (erster Fade beim Start): die Anfrage wartet in der Queue
        if (layoutManager != null && layoutManager.CurrentLayoutIndex < 0)
        {
            // The request stays queued, and the coroutine re-enters ShowNextPopup once the index
            // turns non-negative. With no manager at all this branch is skipped, and the lookups
            // that follow return null.
            StartCoroutine(ShowNextPopupWhenLayoutReady());
            return;
        }

        PopupRequest request = popupQueue.Dequeue();

        switch (request.type)
        {
            case PopupType.Error:
                PlaySound(errorSound);

                Show(request.message);
                break;

            // Success reuses the standard container; compared with Error, only the clip and the
            // check-mark prefix differ.
            case PopupType.Success:
                PlaySound(successSound);

                Show("✔ " + request.message); //Prefix
                break;

            case PopupType.Info:
                PlaySound(infoSound);

                Show(request.message);
                break;

            case PopupType.DJ:

                // The sound is chosen from djType before the container is. Unknown or null types
                // fall to the default and play djSound, including the "message" value passed by
                // the one-argument ShowDJ. Unassigned dedicated clips fall back to djSound, and
                // "system" falls back to infoSound.
                switch (request.djType)
                {
                    case "event":
                        PlaySound(
                            djEventSound != null
                                ? djEventSound
                                : djSound
                        );
                        break;

                    case "warning":
                        PlaySound(
                            djWarningSound != null
                                ? djWarningSound
                                : djSound
                        );
                        break;

                    case "system":
                        PlaySound(
                            eventSound != null
                                ? eventSound
                                : infoSound
                        );
                        break;

                    default:
                        PlaySound(djSound);
                        break;
                }

                if (!string.IsNullOrEmpty(request.message))
                {
                    // Fallback für bestehende DJ.Message Aufrufe
                    Show(request.message);
                    break;
                }

                // Reached only when message is null or empty, as with the five-argument ShowDJ.
                // The DJ fields are then written from djTypeText, station, title and body, even
                // when those values are null.
                ShowDJUI();

                TMP_Text djType =
                    GetDJTypeText();

                if (djType != null)
                    djType.text =
                        request.djTypeText;

                TMP_Text djStation =
                    GetDJStationText();

                if (djStation != null)
                    djStation.text =
                        request.station;

                TMP_Text djTitle =
                    GetDJTitleText();

                if (djTitle != null)
                    djTitle.text =
                        request.title;

                TMP_Text djBody =
                    GetDJMessageText();

                if (djBody != null)
                    djBody.text =
                        request.body;

                ShowPopup();

                break;

            // Achievements reuse the success clip. A null icon leaves the image with no sprite.
            case PopupType.Achievement:

                PlaySound(successSound);

                ShowAchievementUI();

                Image icon =
                    GetAchievementIcon();

                if (icon != null)
                    icon.sprite =
                        request.icon;

                TMP_Text title =
                    GetAchievementTitle();

                if (title != null)
                    title.text =
                        request.title;

                TMP_Text description =
                    GetAchievementDescription();

                if (description != null)
                    description.text =
                        request.description;

                ShowPopup();

                break;

            // Event popups play infoSound; eventSound is used only by the DJ "system" case.
            case PopupType.Event:

                PlaySound(infoSound);

                ShowEventUI();

                TMP_Text eventTitle =
                    GetEventTitle();

                if (eventTitle != null)
                    eventTitle.text =
                        request.eventTitle;

                TMP_Text eventLocation =
                    GetEventLocation();

                if (eventLocation != null)
                    eventLocation.text =
                        request.eventLocation;

                TMP_Text eventTime =
                    GetEventTime();

                if (eventTime != null)
                    eventTime.text =
                        request.eventTime;

                TMP_Text eventDescription =
                    GetEventDescription();

                if (eventDescription != null)
                    eventDescription.text =
                        request.eventDescription;

                ShowPopup();

                break;
        }
    }

    /// <summary>
    /// WaitUntil checks the condition once per frame. layoutManager is read without a null check,
    /// because this coroutine is only started when the manager exists.
    /// </summary>
    IEnumerator ShowNextPopupWhenLayoutReady()
    {
        yield return new WaitUntil(() => layoutManager.CurrentLayoutIndex >= 0);

        ShowNextPopup();
    }

    #endregion

    #region Public API

    /// <summary>
    /// The public Show methods only enqueue; sound, display and timing all happen later in
    /// ShowNextPopup.
    /// </summary>
    public void ShowError(string message)
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.Error,
            message = message
        });
    }

    public void ShowSuccess(string message)
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.Success,
            message = message
        });
    }

    public void ShowInfo(string message)
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.Info,
            message = message
        });
    }

    /// <summary>
    /// Short form: a message-style DJ popup in the standard container, with the default djSound.
    /// </summary>
    public void ShowDJ(string message)
    {
        ShowDJ(message, "message");
    }

    /// <summary>
    /// With a non-empty message the popup is drawn in the standard container, and djType only picks
    /// the sound: "event", "warning", "system" or anything else.
    /// </summary>
    public void ShowDJ(string message, string djType)
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.DJ,

            message = message,
            djType = djType
        });
    }

    /// <summary>
    /// Full DJ popup. The text is stored as body, not message, so ShowNextPopup takes the
    /// DJ-container path.
    /// </summary>
    public void ShowDJ(
        string typeText,
        string station,
        string title,
        string message,
        string djType
    )
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.DJ,

            djType = djType,
            djTypeText = typeText,

            station = station,
            title = title,
            body = message
        });
    }

    public void ShowAchievement(
        Sprite icon,
        string title,
        string description
    )
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.Achievement,

            icon = icon,
            title = title,
            description = description
        });
    }

    public void ShowEvent(
        string title,
        string location,
        string time,
        string description
    )
    {
        EnqueuePopup(new PopupRequest
        {
            type = PopupType.Event,

            eventTitle = title,
            eventLocation = location,
            eventTime = time,
            eventDescription = description
        });
    }

    /// <summary>
    /// Translates key with I2's LocalizationManager and shows the result as an Error popup.
    /// </summary>
    public void ShowLocalized(string key)
    {
        ShowError(LocalizationManager.GetTranslation(key));
    }

    public void ShowLocalizedSuccess(string key)
    {
        ShowSuccess(
            LocalizationManager.GetTranslation(key)
        );
    }

    public void ShowLocalizedInfo(string key)
    {
        ShowInfo(
            LocalizationManager.GetTranslation(key)
        );
    }

    /// <summary>
    /// Formats the translation only when args are given, so with no args any braces in the text
    /// stay as they are. With args, "Now playing {0}" and "Song" become "Now playing Song". The
    /// result goes to the one-argument ShowDJ.
    /// </summary>
    public void ShowLocalizedDJ(
        string key,
        params object[] args
    )
    {
        string text =
            LocalizationManager.GetTranslation(key);

        if (args != null && args.Length > 0)
        {
            text = string.Format(text, args);
        }

        ShowDJ(text);
    }

    #endregion

    /// <summary>
    /// Shared by Error, Success, Info and message-style DJ popups: switch to the standard
    /// container, set its text, then fade in.
    /// </summary>
    void Show(string message)
    {
        Debug.Log("SHOW MESSAGE = " + message);

        ShowStandardUI();

        TMP_Text messageText = GetMessageText();

        if (messageText != null)
            messageText.text = message;

        ShowPopup();
    }

    /// <summary>
    /// Without an active layout it logs an error and returns before any fade or timer starts.
    /// Otherwise it restarts both the fade and the auto-close timer, so each popup gets the full
    /// autoCloseTime.
    /// </summary>
    void ShowPopup()
    {
        Debug.Log("SHOW POPUP");

        PopupUILayout layout = GetActiveLayout();
        
        Debug.Log("LAYOUT = " + (layout == null ? "NULL" : "OK"));

        if (layout != null)
        {
            Debug.Log("POPUP ROOT = " +
                      (layout.popupRoot == null ? "NULL" : layout.popupRoot.name));

            Debug.Log("CANVAS GROUP = " +
                      (layout.canvasGroup == null ? "NULL" : layout.canvasGroup.name));
        }

        if (layout == null)
        {
            Debug.LogError("ErrorPopupUI: No active layout found!");
            return;
        }

        // FadeOut deactivates the root, so it has to be activated again for every popup.
        if (layout.popupRoot != null)
            layout.popupRoot.SetActive(true);

        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine =
            StartCoroutine(
                FadeIn(layout.canvasGroup)
            );

        StartAutoClose(layout);
    }

    /// <summary>
    /// The layout is captured now, so the timer closes the layout this popup was shown in even if
    /// the active index changes in the meantime.
    /// </summary>
    void StartAutoClose(PopupUILayout layout)
    {
        if (autoCloseRoutine != null)
            StopCoroutine(autoCloseRoutine);

        autoCloseRoutine =
            StartCoroutine(
                AutoClose(layout)
            );
    }

    IEnumerator AutoClose(PopupUILayout layout)
    {
        yield return new WaitForSeconds(
            autoCloseTime
        );

        Close(layout);
    }

    /// <summary>
    /// Closes whatever layout is active at call time; does nothing if there is none.
    /// </summary>
    public void Close()
    {
        Close(GetActiveLayout());
    }

    /// <summary>
    /// Stops the timer and any running fade-in first, so neither acts after FadeOut has begun. The
    /// next queued popup then follows from the end of FadeOut.
    /// </summary>
    public void Close(PopupUILayout layout)
    {
        if (layout == null)
            return;

        if (autoCloseRoutine != null)
            StopCoroutine(autoCloseRoutine);

        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine =
            StartCoroutine(
                FadeOut(layout)
            );
    }

    /// <summary>
    /// Makes the group interactive immediately and raises alpha over fadeDuration. With
    /// fadeDuration 0.25 and 0.1-second frames, alpha goes 0.4, 0.8, then 1, because Lerp clamps
    /// t/fadeDuration = 1.2. The final assignment guarantees exactly 1. A null group leaves the
    /// root shown without a fade.
    /// </summary>
    IEnumerator FadeIn(CanvasGroup cg)
    {
        if (cg == null)
            yield break;

        cg.alpha = 0f;
        cg.interactable = true;
        cg.blocksRaycasts = true;

        float t = 0f;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;

            cg.alpha = Mathf.Lerp(
                0f,
                1f,
                t / fadeDuration
            );

            yield return null;
        }

        cg.alpha = 1f;
    }

    /// <summary>
    /// Always animates from alpha 1 downward. Both the null-group branch and the animated path end
    /// the same way: hide the root, blank all fields, clear popupVisible and call ShowNextPopup,
    /// which is what advances the queue.
    /// </summary>
    IEnumerator FadeOut(PopupUILayout layout)
    {
        CanvasGroup cg = layout.canvasGroup;

        if (cg == null)
        {
            if (layout.popupRoot != null)
                layout.popupRoot.SetActive(false);

            ResetPopupUI();

            popupVisible = false;

            ShowNextPopup();
            yield break;
        }

        // Input is switched off before the fade, so clicks cannot reach a popup that is closing.
        cg.interactable = false;
        cg.blocksRaycasts = false;

        float t = 0f;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;

            cg.alpha = Mathf.Lerp(
                1f,
                0f,
                t / fadeDuration
            );

            yield return null;
        }

        cg.alpha = 0f;

        if (layout.popupRoot != null)
            layout.popupRoot.SetActive(false);

        ResetPopupUI();

        popupVisible = false;

        ShowNextPopup();
    }

    /// <summary>
    /// Leaves the current layout with its standard container active and every text and the
    /// achievement icon emptied, so old content does not reappear when a container is switched on
    /// later. Only the current layout's entries are touched.
    /// </summary>
    void ResetPopupUI()
    {
        ShowStandardUI();

        TMP_Text message = GetMessageText();

        Image icon = GetAchievementIcon();

        TMP_Text achievementTitle =
            GetAchievementTitle();

        TMP_Text achievementDescription =
            GetAchievementDescription();

        if (message != null)
            message.text = "";

        if (icon != null)
            icon.sprite = null;

        if (achievementTitle != null)
            achievementTitle.text = "";

        if (achievementDescription != null)
            achievementDescription.text = "";

        TMP_Text djType = GetDJTypeText();

        TMP_Text djStation =
            GetDJStationText();

        TMP_Text djTitle =
            GetDJTitleText();

        TMP_Text djMessage =
            GetDJMessageText();

        if (djType != null)
            djType.text = "";

        if (djStation != null)
            djStation.text = "";

        if (djTitle != null)
            djTitle.text = "";

        if (djMessage != null)
            djMessage.text = "";

        // Event UI zurücksetzen

        TMP_Text eventTitle = GetEventTitle();
        TMP_Text eventLocation = GetEventLocation();
        TMP_Text eventTime = GetEventTime();
        TMP_Text eventDescription = GetEventDescription();

        if (eventTitle != null)
            eventTitle.text = "";

        if (eventLocation != null)
            eventLocation.text = "";

        if (eventTime != null)
            eventTime.text = "";

        if (eventDescription != null)
            eventDescription.text = "";
    }
}
