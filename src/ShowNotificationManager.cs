/*
 * Shows timed popup reminders for events listed in the text database that ContentCache keeps. It
 * parses the database lines into EventEntry objects at Start and again whenever ContentCache
 * raises DatabaseUpdated. A coroutine then checks every checkInterval seconds whether the current
 * time is close to any reminder time of an event scheduled for today's weekday. Each reminder
 * fires once per day: its id goes into shownNotifications, which is emptied when the weekday name
 * changes or on a manual reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ShowNotificationManager : MonoBehaviour
{
    /// <summary>
    /// One parsed entry. day holds the text of the bracketed section header the entry appeared
    /// under, and startTime holds the raw Start value, which is parsed as "HH:mm" only when
    /// reminders are checked.
    /// </summary>
    [Serializable]
    public class EventEntry
    {
        public string day;
        public string title;
        public string description;
        public string location;
        public string startTime;
    }

    [Header("References")]
    [SerializeField]
    private ContentCache contentCache;

    /// <summary>
    /// Also the matching tolerance in CheckNotifications, so changing it widens or narrows the
    /// window around each reminder time.
    /// </summary>
    [Header("Notification Settings")]
    [SerializeField]
    [Tooltip("Wie oft geprüft werden soll.")]
    private float checkInterval = 30f;

    /// <summary>
    /// Minutes before the start time at which a reminder fires; 0 means at the start itself.
    /// </summary>
    [SerializeField]
    [Tooltip("Minuten vor Eventbeginn.")]
    private List<int> reminderMinutes =
        new List<int>
        {
            30,
            10,
            5,
            0
        };

    [Header("Popup")]
    [SerializeField]
    [Tooltip(
        "Originalbeschreibung verwenden."
    )]
    private bool useEventDescription;

    [Header("Debug")]
    [SerializeField]
    private bool debugMode = true;

    private readonly List<EventEntry> events =
        new List<EventEntry>();

    /// <summary>
    /// Ids of reminders already shown today, built as day_title_minutes.
    /// </summary>
    private readonly HashSet<string>
        shownNotifications =
            new HashSet<string>();

    private Coroutine notificationCoroutine;

    /// <summary>
    /// Set in Start before the loop runs, so the first check does not treat startup as a day
    /// change.
    /// </summary>
    private string currentDayName = "";

    private void Awake()
    {
        if (contentCache == null)
        {
            contentCache =
                FindObjectOfType<ContentCache>();
        }
    }

    private void Start()
    {
        LoadEvents();

        currentDayName =
            DateTime.Now.DayOfWeek.ToString();

        notificationCoroutine =
            StartCoroutine(
                NotificationLoop()
            );
    }

    /// <summary>
    /// The event is static, so the handler is removed in OnDisable; otherwise a disabled or
    /// destroyed manager would keep being called.
    /// </summary>
    private void OnEnable()
    {
        ContentCache.DatabaseUpdated +=
            ReloadEvents;
    }

    private void OnDisable()
    {
        ContentCache.DatabaseUpdated -=
            ReloadEvents;
    }

    /// <summary>
    /// Unlike ReloadNow, this keeps shownNotifications, so reminders already shown today are not
    /// repeated after a database update.
    /// </summary>
    private void ReloadEvents()
    {
        if (debugMode)
        {
            Debug.Log(
                "ShowNotificationManager: Reload Events"
            );
        }

        LoadEvents();
    }

    private void LoadEvents()
    {
        // Cleared before any check, so a missing ContentCache or an empty file leaves no events
        // rather than stale ones.
        events.Clear();

        if (contentCache == null)
        {
            Debug.LogError(
                "ShowNotificationManager: ContentCache missing."
            );

            return;
        }

        string[] lines =
            contentCache.LoadDatabaseLines();

        if (lines == null ||
            lines.Length == 0)
        {
            Debug.LogWarning(
                "ShowNotificationManager: No events found."
            );

            return;
        }

        ParseEvents(lines);

        if (debugMode)
        {
            Debug.Log(
                $"ShowNotificationManager: Loaded {events.Count} events."
            );
        }
    }

    /// <summary>
    /// Reads a line-based format. "[Day]" starts a section, "&lt;Entry&gt;" and "&lt;/Entry&gt;"
    /// wrap one event, and "Title=", "Location=" and "Start=" set fields. Lines between
    /// "&lt;Description&gt;" and "&lt;/Description&gt;" are collected as text. Each line is trimmed
    /// and blank lines are skipped.
    /// </summary>
    private void ParseEvents(
        string[] lines
    )
    {
        EventEntry currentEntry = null;

        string currentDay = "";

        string mode = "";

        foreach (string raw in lines)
        {
            string line = raw.Trim();

            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            if (line.StartsWith("[") &&
                line.EndsWith("]"))
            {
                // Strips the brackets: "[Monday]" gives "Monday", which is later matched against
                // the English DayOfWeek name, ignoring case.
                currentDay =
                    line.Substring(
                        1,
                        line.Length - 2
                    );

                continue;
            }

            if (line == "<Entry>")
            {
                // The entry is added to the list at once, so an entry without a closing tag is
                // still kept with whatever fields were read.
                currentEntry = new EventEntry();

                currentEntry.day = currentDay;

                events.Add(currentEntry);

                mode = "";

                continue;
            }

            if (line == "</Entry>")
            {
                currentEntry = null;

                mode = "";

                continue;
            }

            // Lines outside an entry, including stray field lines, are ignored.
            if (currentEntry == null)
            {
                continue;
            }

            if (line == "<Description>")
            {
                mode = "Description";

                continue;
            }

            if (line == "</Description>")
            {
                mode = "";

                continue;
            }

            // Field prefixes are checked before the description mode, so a description line
            // starting with "Title=" sets the title instead of joining the text.
            if (line.StartsWith("Title="))
            {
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

            // Other lines inside an entry are dropped unless a description block is open.
            // Appending to a null string starts from empty, and each line gets a newline, which
            // the loop below trims from the end.
            if (mode == "Description")
            {
                currentEntry.description +=
                    line + "\n";
            }
        }

        foreach (EventEntry e in events)
        {
            if (!string.IsNullOrEmpty(
                    e.description
                ))
            {
                e.description =
                    e.description.Trim();
            }
        }
    }

    private IEnumerator NotificationLoop()
    {
        while (true)
        {
            CheckNotifications();

            yield return new WaitForSeconds(
                checkInterval
            );
        }
    }

    private void CheckNotifications()
    {
        DateTime now = DateTime.Now;

        string today =
            now.DayOfWeek.ToString();

        // The weekday name changes at midnight. That resets the per-day record, so every reminder
        // can fire again for the new day's events.
        if (currentDayName != today)
        {
            currentDayName = today;

            shownNotifications.Clear();

            if (debugMode)
            {
                Debug.Log(
                    "ShowNotificationManager: New Day (" +
                    currentDayName + ")"
                );
            }
        }

        foreach (EventEntry entry in events)
        {
            if (!entry.day.Equals(
                    today,
                    StringComparison.OrdinalIgnoreCase
                ))
            {
                continue;
            }

            if (string.IsNullOrEmpty(
                    entry.startTime
                ))
            {
                continue;
            }

            if (!DateTime.TryParseExact(
                    entry.startTime,
                    "HH:mm",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime parsedTime
                ))
            {
                continue;
            }

            // The parsed time is placed on today's date with seconds set to zero, so "18:30"
            // becomes 18:30:00 today.
            DateTime eventTime =
                new DateTime(
                    now.Year,
                    now.Month,
                    now.Day,
                    parsedTime.Hour,
                    parsedTime.Minute,
                    0
                );

            foreach (
                int reminder in reminderMinutes
            )
            {
                DateTime notifyTime =
                    eventTime.AddMinutes(
                        -reminder
                    );

                // Entries with the same day and title share ids, so for a given reminder only the
                // first of them to come due fires.
                string id =
                    $"{entry.day}_{entry.title}_{reminder}";

                if (shownNotifications.Contains(id))
                {
                    continue;
                }

                // Matches within checkInterval seconds on either side. Example with an interval of
                // 30: a start of 18:00 and a reminder of 10 give 17:50:00. A check at 17:49:45 has
                // diff 15 and fires, and the stored id blocks the check 30 seconds later.
                double diff =
                    Math.Abs(
                        (
                            now -
                            notifyTime
                        ).TotalSeconds
                    );

                if (diff <= checkInterval)
                {
                    if (debugMode)
                    {
                        Debug.Log(
                            $"Reminder: {entry.title} ({reminder} min)"
                        );
                    }

                    ShowReminder(
                        entry,
                        reminder
                    );

                    // Recorded even when ShowReminder found no popup and returned early, so a
                    // missed reminder is not retried.
                    shownNotifications.Add(id);
                }
            }
        }
    }

    private void ShowReminder(
        EventEntry entry,
        int reminderMinutes
    )
    {
        if (ErrorPopupUI.Instance == null)
        {
            Debug.LogWarning(
                "ShowNotificationManager: ErrorPopupUI not found."
            );

            return;
        }

        string description;

        // With useEventDescription on, the parsed description is shown as is, which may be null
        // when the entry had none.
        if (useEventDescription)
        {
            description =
                entry.description;
        }
        else
        {
            // The built text uses "Minute" for 1 and "Minuten" otherwise; 0 says the event starts
            // now.
            description =
                reminderMinutes switch
                {
                    0 =>
                        "Die Veranstaltung beginnt jetzt.",

                    1 =>
                        "Die Veranstaltung beginnt in 1 Minute.",

                    _ =>
                        $"Die Veranstaltung beginnt in {reminderMinutes} Minuten."
                };
        }

        ErrorPopupUI.Instance.ShowEvent(
            entry.title,
            entry.location,
            entry.startTime,
            description
        );

        if (debugMode)
        {
            Debug.Log(
                "------------------------------------------------"
            );

            Debug.Log(
                "Event : " +
                entry.title
            );

            Debug.Log(
                "Ort   : " +
                entry.location
            );

            Debug.Log(
                "Start : " +
                entry.startTime
            );

            Debug.Log(
                $"Reminder : {reminderMinutes} Minuten"
            );

            Debug.Log(
                "------------------------------------------------"
            );
        }
    }

    [ContextMenu("Reload Events")]
    private void ReloadNow()
    {
        // Clearing first lets reminders already shown today fire again if they are still within
        // their window.
        shownNotifications.Clear();

        LoadEvents();

        if (debugMode)
        {
            Debug.Log(
                "ShowNotificationManager: Manual reload."
            );
        }
    }

    [ContextMenu("Clear Notifications")]
    private void ClearNotifications()
    {
        // Reminders still inside their window fire again on the next check.
        shownNotifications.Clear();

        if (debugMode)
        {
            Debug.Log(
                "ShowNotificationManager: Notifications cleared."
            );
        }
    }
}
