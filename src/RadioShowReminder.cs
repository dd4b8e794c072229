/*
 * Shows a popup a few minutes before a scheduled show starts. It uses the same weekdays.txt file
 * but reads its Start= and End= keys as local times. Start loads the schedule into the shows list
 * and hides the panel, and Update then checks every frame whether any of today's shows starts
 * within reminderMinutesBefore minutes. Each reminder is recorded in triggeredReminders under a
 * key that includes the date, so it fires once per show per day. The close button only hides the
 * panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RadioShowReminder : MonoBehaviour
{
    [Serializable]
    public class ShowData
    {
        public string dayName;
        public string title;
        public string startTime;
        public string endTime;
    }

    private readonly List<ShowData> shows =
        new List<ShowData>();

    /// <summary>
    /// Keys of reminders already shown. A key is added before the panel opens so the next frame
    /// does not fire the same reminder again.
    /// </summary>
    private readonly HashSet<string> triggeredReminders =
        new HashSet<string>();

    [Header("Reminder Settings")]
    public int reminderMinutesBefore = 5;

    [Header("UI")]
    public GameObject reminderPanel;

    public TMP_Text titleText;

    public TMP_Text messageText;

    public Button closeButton;

    void Start()
    {
        LoadShows();

        if (reminderPanel != null)
        {
            reminderPanel.SetActive(false);
        }

        if (closeButton != null)
        {
            // Removing runtime listeners before adding keeps HideReminder from being attached
            // twice.
            closeButton.onClick.RemoveAllListeners();

            closeButton.onClick.AddListener(
                HideReminder
            );
        }
    }

    void Update()
    {
        // Checking every frame catches the window as soon as it opens, even when the app starts
        // inside it.
        CheckReminders();
    }

    void HideReminder()
    {
        if (reminderPanel != null)
        {
            reminderPanel.SetActive(false);
        }
    }

    void LoadShows()
    {
        string filePath = Path.Combine(
            Application.streamingAssetsPath,
            "weekdays.txt"
        );

        if (!File.Exists(filePath))
        {
            Debug.LogError(
                "weekdays.txt nicht gefunden:\n" +
                filePath
            );

            return;
        }

        string[] lines =
            File.ReadAllLines(filePath);

        ShowData current = null;

        foreach (string raw in lines)
        {
            string line = raw.Trim();

            if (string.IsNullOrEmpty(line))
                continue;

            // [Monday]
            if (
                line.StartsWith("[") &&
                line.EndsWith("]")
            )
            {
                string section =
                    line.Substring(
                        1,
                        line.Length - 2
                    );

                // A header only sets the day; this placeholder is never added, so key lines before
                // a section's first <Entry> are dropped.
                current = new ShowData();

                current.dayName =
                    section.Split('_')[0];

                continue;
            }

            if (current == null)
                continue;

            // <Entry> beginnt eine Show dieses Tages
            if (line == "<Entry>")
            {
                current = new ShowData { dayName = current.dayName };
                shows.Add(current);
                continue;
            }

            // Title=...
            if (
                line.StartsWith("Title=")
            )
            {
                current.title =
                    line.Substring(
                        "Title=".Length
                    );

                continue;
            }

            // Start=...
            if (
                line.StartsWith("Start=")
            )
            {
                // StartUTC= and EndUTC= lines do not begin with Start= or End=, so they are
                // ignored here.
                current.startTime =
                    line.Substring(
                        "Start=".Length
                    );

                continue;
            }

            // End=...
            if (
                line.StartsWith("End=")
            )
            {
                current.endTime =
                    line.Substring(
                        "End=".Length
                    );

                continue;
            }
        }

        Debug.Log(
            $"Reminder-System geladen: {shows.Count} Shows"
        );
    }

    void CheckReminders()
    {
        // Uses the local clock, unlike the now-playing display, which matches in UTC.
        DateTime now =
            DateTime.Now;

        string today =
            now.DayOfWeek.ToString();

        foreach (
            ShowData show
            in shows
        )
        {
            // Only shows for the current local weekday are checked, so a show just after midnight
            // gets no reminder before midnight.
            if (
                !show.dayName.Equals(
                    today,
                    StringComparison.OrdinalIgnoreCase
                )
            )
            {
                continue;
            }

            if (
                string.IsNullOrEmpty(
                    show.startTime
                )
            )
            {
                continue;
            }

            if (
                !TimeSpan.TryParse(
                    show.startTime,
                    out TimeSpan showTime
                )
            )
            {
                continue;
            }

            // Seconds in the start time are dropped, e.g. 14:00:30 becomes 14:00:00 today.
            DateTime showStart =
                new DateTime(
                    now.Year,
                    now.Month,
                    now.Day,
                    showTime.Hours,
                    showTime.Minutes,
                    0
                );

            double minutesUntilShow =
                (
                    showStart - now
                ).TotalMinutes;

            // The date part lets the same show remind again on a later day. Title and start keep
            // different entries apart.
            string reminderId =
                $"{now:yyyy-MM-dd}_" +
                $"{show.dayName}_" +
                $"{show.title}_" +
                $"{show.startTime}";

            // Example: a start at 14:00 with a 5-minute lead. At 13:55:30 the gap is 4.5, so it
            // fires. At 13:54:50 it is about 5.17, so it waits. Once the show starts, the gap is
            // no longer positive.
            if (
                minutesUntilShow <=
                reminderMinutesBefore &&

                minutesUntilShow > 0 &&

                !triggeredReminders
                    .Contains(reminderId)
            )
            {
                triggeredReminders.Add(
                    reminderId
                );

                ShowReminder(show);
            }
        }
    }

    void ShowReminder(
        ShowData show
    )
    {
        if (
            reminderPanel == null
        )
        {
            // Without a panel the reminder is still marked as shown, so it will not appear later
            // that day.
            return;
        }

        reminderPanel.SetActive(true);

        if (
            titleText != null
        )
        {
            titleText.text =
                "📻 Sendungserinnerung";
        }

        if (
            messageText != null
        )
        {
            // The message shows the configured lead time, not the minutes actually left, which can
            // be fewer when the app starts inside the window.
            messageText.text =
                $"{show.title}\n\n" +
                $"Beginnt in {reminderMinutesBefore} Minuten\n\n" +
                $"Start: {show.startTime}";
        }
    }
}
