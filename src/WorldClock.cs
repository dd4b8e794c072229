/*
 * Shows the current time in a chosen system time zone next to local time, with the hour difference
 * and a short info block. Start loads all system zones, fills the dropdown through FilterTimezones
 * with an empty search, selects the machine's zone if it is listed, and starts a coroutine that
 * redraws once a second. The search field refilters the dropdown by id, standard name or display
 * name. The dropdown, the format toggles and every filter redraw the texts through UpdateClock,
 * which reads selectedZone as shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;
using UnityEngine;

public class WorldClock : MonoBehaviour
{
    [Header("Settings")]
    public bool use24HourFormat = true;

    [Header("UI")]
    public TMP_Dropdown timezoneDropdown;
    public TMP_InputField searchField;

    public TMP_Text selectedTimeText;
    public TMP_Text localTimeText;
    public TMP_Text differenceText;
    public TMP_Text timezoneInfoText;

    private List<TimeZoneInfo>
        allTimeZones =
        new List<TimeZoneInfo>();

    /// <summary>
    /// Holds the zones in the same order as the dropdown options, so a dropdown index maps straight
    /// to a zone.
    /// </summary>
    private List<TimeZoneInfo>
        filteredTimeZones =
        new List<TimeZoneInfo>();

    private TimeZoneInfo
        selectedZone;

    void Start()
    {
        LoadTimezones();

        if (timezoneDropdown != null)
        {
            timezoneDropdown
                .onValueChanged
                .AddListener(
                    OnTimezoneChanged
                );
        }

        if (searchField != null)
        {
            searchField
                .onValueChanged
                .AddListener(
                    FilterTimezones
                );
        }

        // Runs before DetectLocalTimezone, which searches filteredTimeZones and would find nothing
        // in an empty list.
        FilterTimezones("");

        DetectLocalTimezone();

        StartCoroutine(
            ClockRoutine()
        );
    }

    IEnumerator ClockRoutine()
    {
        // Runs until this GameObject is deactivated or destroyed.
        while (true)
        {
            UpdateClock();

            yield return new WaitForSeconds(
                1f
            );
        }
    }

    void LoadTimezones()
    {
        allTimeZones.Clear();

        foreach (
            TimeZoneInfo tz in
            TimeZoneInfo
                .GetSystemTimeZones()
        )
        {
            allTimeZones.Add(tz);
        }
    }

    void FilterTimezones(
        string searchText
    )
    {
        // Without a dropdown nothing is filtered and selectedZone stays unset until
        // DetectLocalTimezone falls back to the local zone.
        if (timezoneDropdown == null)
            return;

        timezoneDropdown
            .ClearOptions();

        filteredTimeZones.Clear();

        List<string> options =
            new List<string>();

        // Lower-casing both sides makes the match case-insensitive; an empty or blank search keeps
        // every zone.
        searchText =
            searchText
                .ToLower()
                .Trim();

        foreach (
            TimeZoneInfo tz in
            allTimeZones
        )
        {
            bool matches =

                string.IsNullOrEmpty(
                    searchText
                )

                ||

                tz.Id
                    .ToLower()
                    .Contains(
                        searchText
                    )

                ||

                tz.StandardName
                    .ToLower()
                    .Contains(
                        searchText
                    )

                ||

                tz.DisplayName
                    .ToLower()
                    .Contains(
                        searchText
                    );

            if (matches)
            {
                filteredTimeZones.Add(tz);

                TimeSpan offset =
                    tz.BaseUtcOffset;

                // This label uses the base offset and ignores daylight saving; UpdateTimezoneInfo
                // shows the offset in effect now.
                string sign =
                    offset >= TimeSpan.Zero

                    ? "+"

                    : "-";

                // Example: an offset of -3:30 has Hours -3 and Minutes -30, giving -03:30.
                string formattedOffset =

                    sign +

                    string.Format(

                        "{0:00}:",

                        Math.Abs(
                            offset.Hours
                        )

                    ) +

                    string.Format(

                        "{0:00}",

                        Math.Abs(
                            offset.Minutes
                        )

                    );

                options.Add(

                    "UTC" +

                    formattedOffset +

                    "  " +

                    tz.Id

                );
            }
        }

        timezoneDropdown
            .AddOptions(options);

        // Any refilter resets the selection to the first match; with no matches the previous zone
        // stays selected.
        if (filteredTimeZones.Count > 0)
        {
            timezoneDropdown.value = 0;

            selectedZone =
                filteredTimeZones[0];
        }

        UpdateClock();
    }

    void DetectLocalTimezone()
    {
        TimeZoneInfo localZone =
            TimeZoneInfo.Local;

        int index =
            filteredTimeZones.FindIndex(

                tz =>

                    tz.Id ==
                    localZone.Id
            );

        // When the local zone is not in the list, the clock still shows it while the dropdown
        // points elsewhere.
        if (index >= 0)
        {
            timezoneDropdown.value =
                index;

            selectedZone =
                filteredTimeZones[index];
        }
        else
        {
            selectedZone =
                localZone;
        }

        UpdateClock();
    }

    void OnTimezoneChanged(
        int index
    )
    {
        // Ignores indexes outside the filtered list, so an empty list keeps the current zone.
        if (
            index < 0
            ||
            index >= filteredTimeZones.Count
        )
        {
            return;
        }

        selectedZone =
            filteredTimeZones[index];

        UpdateClock();
    }

    void UpdateClock()
    {
        if (selectedZone == null)
            return;

        // Example: 14:05:09 shows as 14:05:09 in 24-hour format and as 02:05:09 with an AM/PM
        // designator from the current culture in 12-hour format.
        string timeFormat =
            use24HourFormat

            ? "HH:mm:ss"

            : "hh:mm:ss tt";

        DateTime utcNow =
            DateTime.UtcNow;

        // The selected time is UtcNow converted by the zone's rules, so daylight saving is
        // applied; local time is read separately with DateTime.Now.
        DateTime selected =

            TimeZoneInfo
                .ConvertTimeFromUtc(

                    utcNow,

                    selectedZone
                );

        DateTime local =
            DateTime.Now;

        // Main timezone

        if (selectedTimeText != null)
        {
            selectedTimeText.text =

                selectedZone.Id +

                ": " +

                selected.ToString(

                    timeFormat
                );
        }

        // Local timezone

        if (localTimeText != null)
        {
            localTimeText.text =

                "Local Time: " +

                local.ToString(

                    timeFormat
                );
        }

        UpdateDifferenceText(
            utcNow
        );

        UpdateTimezoneInfo(

            utcNow,

            selected
        );
    }

    void UpdateDifferenceText(
        DateTime utcNow
    )
    {
        if (differenceText == null)
            return;

        TimeSpan selectedOffset =

            selectedZone.GetUtcOffset(

                utcNow
            );

        TimeSpan localOffset =

            TimeZoneInfo.Local
                .GetUtcOffset(
                    utcNow
                );

        // Both offsets are taken at the same UTC instant, so daylight saving in either zone is
        // counted. Example: selected UTC+5:30 and local UTC+1 give +4.5 Hours.
        TimeSpan difference =

            selectedOffset -

            localOffset;

        float diffHours =
            (float)difference
                .TotalHours;

        // Approximately absorbs float error from converting TotalHours, so equal offsets read as
        // Same Time.
        if (Mathf.Approximately(
            diffHours,
            0f
        ))
        {
            differenceText.text =
                "Difference: Same Time";

            return;
        }

        string sign =

            diffHours > 0

            ? "+"

            : "-";

        // The 0.# format keeps one decimal only when needed, so 4.5 shows as 4.5 and 3.0 as 3.
        differenceText.text =

            string.Format(

                "Difference: {0}{1:0.#} Hours",

                sign,

                Mathf.Abs(diffHours)

            );
    }

    void UpdateTimezoneInfo(

        DateTime utcNow,

        DateTime zoneTime

    )
    {
        if (
            timezoneInfoText == null
        )
            return;

        TimeSpan offset =

            selectedZone.GetUtcOffset(

                utcNow
            );

        string offsetString =

            (offset >= TimeSpan.Zero

            ? "+"

            : "-")

            +

            string.Format(

                "{0:00}:",

                Math.Abs(
                    offset.Hours
                )

            )

            +

            string.Format(

                "{0:00}",

                Math.Abs(
                    offset.Minutes
                )

            );

        // Daylight saving is checked on the converted time in the selected zone.
        bool isDST =

            selectedZone
                .IsDaylightSavingTime(
                    zoneTime
                );

        // Daytime is a fixed clock window from 06:00 up to 17:59:59 in the zone's time, not
        // sunrise or sunset, so 18:00 counts as night.
        string daylight =

            zoneTime.Hour >= 6
            &&
            zoneTime.Hour < 18

            ? "🟢 Daytime"

            : "🌙 Nighttime";

        timezoneInfoText.text =

            "TIMEZONE INFORMATION\n\n" +

            "Region:\n" +

            selectedZone.Id +

            "\n\n" +

            "UTC Offset:\n" +

            "UTC " +

            offsetString +

            "\n\n" +

            "Daylight Saving Time:\n" +

            (isDST

                ? "Active"

                : "Inactive"

            ) +

            "\n\n" +

            "Status:\n" +

            daylight;
    }

    // Toggle 12h / 24h

    public void ToggleTimeFormat()
    {
        // Redraws right away instead of waiting for the next one-second tick.
        use24HourFormat =
            !use24HourFormat;

        UpdateClock();
    }

    // Enable or disable 24h

    public void Set24HourFormat(
        bool enabled
    )
    {
        use24HourFormat = enabled;

        UpdateClock();
    }
}
