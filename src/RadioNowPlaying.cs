/*
 * Loads a weekly show schedule from weekdays.txt in StreamingAssets once at start, then every
 * minute works out which show is on air and which starts next, and writes both to three
 * TextMeshPro labels. LoadShows fills the shared shows list from day sections and <Entry> blocks
 * that carry StartUTC and EndUTC times. UpdateNowPlaying compares those times against the current
 * UTC clock. UpdateUI and GetLocalDateTime turn the chosen entries into local-time text. Start
 * calls LoadShows first so the list is filled before the first update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

public class RadioNowPlaying : MonoBehaviour
{
    /// <summary>
    /// One schedule entry as read from the file. Times stay raw strings and are parsed on every
    /// update, so an entry with a missing or unparsable time is kept in the list but skipped when
    /// matching.
    /// </summary>
    [Serializable]
    public class ShowData
    {
        public string dayName;
        public string title;
        public string startUtc;
        public string endUtc;
    }

    private readonly List<ShowData> shows =
        new List<ShowData>();

    [Header("UI")]
    public TMP_Text nowPlayingText;
    public TMP_Text currentTimeText;
    public TMP_Text nextShowText;

    void Start()
    {
        LoadShows();

        // Runs once right away so the labels are filled without waiting; the repeating call below
        // first fires after 60 seconds.
        UpdateNowPlaying();

        // InvokeRepeating finds the method by its name string, so renaming UpdateNowPlaying
        // silently stops the refresh.
        InvokeRepeating(
            "UpdateNowPlaying",
            60f,
            60f
        );
    }

    void LoadShows()
    {
        // Clearing first means a repeated call rebuilds the list instead of appending duplicates.
        shows.Clear();

        string filePath =
            Path.Combine(
                Application.streamingAssetsPath,
                "weekdays.txt"
            );

        if (!File.Exists(filePath))
        {
            Debug.LogError(
                "Datei nicht gefunden:\n" + filePath
            );

            // With no file the list stays empty and every update shows the no-show texts.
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

                // A header only sets the day. This placeholder is never added to the list, so key
                // lines between a header and its first <Entry> are dropped with it.
                current = new ShowData();

                // Anything after an underscore is ignored, so [Monday_Late] gives Monday, which
                // must match a DayOfWeek name apart from case.
                current.dayName =
                    section.Split('_')[0];

                continue;
            }

            // Lines before the first section header are skipped.
            if (current == null)
                continue;

            // <Entry> beginnt eine Show dieses Tages
            if (line == "<Entry>")
            {
                // Each <Entry> starts a new entry that inherits the section's day and is added at
                // once, so the following key lines fill it in place.
                current = new ShowData { dayName = current.dayName };
                shows.Add(current);
                continue;
            }

            // Title=...
            if (line.StartsWith("Title="))
            {
                current.title =
                    line.Substring(
                        "Title=".Length
                    );

                continue;
            }

            // StartUTC=12:00:00
            if (
                line.StartsWith(
                    "StartUTC="
                )
            )
            {
                // Keys are case-sensitive prefixes. A repeated key within one entry overwrites the
                // earlier value, and unknown lines are ignored.
                current.startUtc =
                    line.Substring(
                        "StartUTC="
                        .Length
                    );

                continue;
            }

            // EndUTC=13:30:00
            if (
                line.StartsWith(
                    "EndUTC="
                )
            )
            {
                current.endUtc =
                    line.Substring(
                        "EndUTC="
                        .Length
                    );

                continue;
            }
        }

        Debug.Log(
            $"NowPlaying geladen: {shows.Count} Shows"
        );
    }

    void UpdateNowPlaying()
    {
        // All matching is done in UTC; local time only comes in for display.
        DateTime nowUtc =
            DateTime.UtcNow;

        string utcDay =
            nowUtc.DayOfWeek.ToString();

        ShowData currentShow = null;
        ShowData nextShow = null;

        DateTime nextShowUtc =
            DateTime.MaxValue;

        foreach (ShowData show in shows)
        {
            // Each show is dated today unless it belongs to yesterday, and all other days are
            // skipped. Both the current and the next show are therefore only looked for among
            // today's and yesterday's entries.
            DateTime showDate =
                nowUtc.Date;

            if (
                !show.dayName.Equals(
                    utcDay,
                    StringComparison.OrdinalIgnoreCase
                )
            )
            {
                // Eine Show von gestern kann noch über Mitternacht laufen
                if (
                    !show.dayName.Equals(
                        nowUtc.AddDays(-1).DayOfWeek.ToString(),
                        StringComparison.OrdinalIgnoreCase
                    )
                )
                {
                    continue;
                }

                // Example: a Monday show 23:00 to 01:00, checked on Tuesday at 00:30 UTC, is dated
                // Monday and so runs until Tuesday 01:00.
                showDate =
                    showDate.AddDays(-1);
            }

            if (
                !TimeSpan.TryParse(
                    show.startUtc,
                    out TimeSpan start
                )
            )
            {
                continue;
            }

            if (
                !TimeSpan.TryParse(
                    show.endUtc,
                    out TimeSpan end
                )
            )
            {
                continue;
            }

            DateTime showStart =
                showDate + start;

            DateTime showEnd =
                showDate + end;

            // Über Mitternacht
            if (showEnd < showStart)
            {
                // An end before the start means the show crosses midnight, so the end moves to the
                // following day.
                showEnd =
                    showEnd.AddDays(1);
            }

            // Aktuelle Sendung
            if (
                nowUtc >= showStart &&
                nowUtc < showEnd
            )
            {
                // If several entries overlap, the last one in file order wins.
                currentShow = show;
            }

            // Nächste Sendung
            if (
                showStart > nowUtc &&
                showStart < nextShowUtc
            )
            {
                // Keeps the earliest future start. A show starting exactly now counts as current,
                // not next.
                nextShowUtc = showStart;
                nextShow = show;
            }
        }

        UpdateUI(currentShow, nextShow);
    }

    void UpdateUI(
    ShowData currentShow,
    ShowData nextShow
    )
{
    // Jetzt läuft
    if (currentShow != null)
    {
        nowPlayingText.text =
            "🎵 Jetzt läuft\n\n" +
            currentShow.title;

        // The end time is placed on today's UTC date before converting, then shown as hours and
        // minutes.
        DateTime endLocal =
            GetLocalDateTime(
                currentShow.endUtc
            );

        currentTimeText.text =
            $"🕒 Bis {endLocal:HH:mm}";
    }
    else
    {
        nowPlayingText.text =
            "🎵 Aktuell keine Show";

        currentTimeText.text =
            "";
    }

    // Nächste Sendung
    if (nextShow != null)
    {
        DateTime nextLocal =
            GetLocalDateTime(
                nextShow.startUtc
            );

        nextShowText.text =
            "⏭ Nächste Show\n\n" +
            nextShow.title +
            $"\nStart: {nextLocal:HH:mm}";
    }
    else
    {
        nextShowText.text =
            "⏭ Keine weitere Show";
    }
}

DateTime GetLocalDateTime(
    string utcTime
)
{
    if (!TimeSpan.TryParse(
        utcTime,
        out TimeSpan parsed
    ))
    {
        // An unparsable time falls back to the current local time.
        return DateTime.Now;
    }

    // Example: 18:00 on today's UTC date becomes 20:00 on a machine at UTC+2.
    DateTime utcDateTime =
        DateTime.UtcNow.Date + parsed;

    return utcDateTime.ToLocalTime();
}
}
