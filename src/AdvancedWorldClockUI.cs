/*
 * Shows the current time of one chosen time zone in a text field, refreshed every frame, and
 * offers a searchable dropdown for picking the zone. Start loads the zone list from
 * TimezoneDatabase, fills the dropdown, hooks up the search field and the dropdown, then picks a
 * starting zone from the system's local zone. The dropdown has a header row for each continent.
 * dropdownZones mirrors the dropdown rows one to one, so an index maps back to a zone, with null
 * at header rows. selectedZone is the shared state: the dropdown or auto-detection sets it, and
 * UpdateClock reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class AdvancedWorldClockUI : MonoBehaviour
{
    [Header("UI")]
    public TMP_InputField searchInput;
    public TMP_Dropdown dropdown;
    public TMP_Text selectedTimeText;

    private List<TimezoneData> allZones;
    private List<TimezoneData> filteredZones;
    /// <summary>
    /// Entry i is the zone behind dropdown option i, or null for a continent header row.
    /// </summary>
    private readonly List<TimezoneData> dropdownZones = new List<TimezoneData>();

    /// <summary>
    /// Stays null until AutoDetectLocal runs, and UpdateClock draws nothing while it is null.
    /// </summary>
    private TimeZoneInfo selectedZone;

    void Start()
    {
        allZones = TimezoneDatabase.GetTimezones();

        filteredZones = new List<TimezoneData>(allZones);

        PopulateDropdown(filteredZones);

        searchInput.onValueChanged.AddListener(FilterList);
        dropdown.onValueChanged.AddListener(OnDropdownChanged);

        // Runs last, so selectedZone was still null during the first fill and no row was restored
        // there.
        AutoDetectLocal();
    }

    void Update()
    {
        UpdateClock();
    }

    // Dropdown befüllen
    void PopulateDropdown(List<TimezoneData> zones)
    {
        dropdown.ClearOptions();
        dropdownZones.Clear();

        // Groups keep first-seen order. For example, Berlin (Europe), Tokyo (Asia), Paris (Europe)
        // become "--- Europe ---", Berlin, Paris, "--- Asia ---", Tokyo, with dropdownZones null,
        // Berlin, Paris, null, Tokyo.
        List<string> options =
       zones
           .GroupBy(z => z.Continent)
           .SelectMany(group =>
           {
               List<string> entries =
                   new List<string>();

               entries.Add(
                   "--- " +
                   group.Key +
                   " ---"
               );
               // The lambda adds entries while ToList enumerates the query, so dropdownZones is
               // filled in the same order as the options.
               dropdownZones.Add(null);

               foreach (TimezoneData zone in
                   group)
               {
                   entries.Add(
                       zone.DisplayName
                   );
                   dropdownZones.Add(zone);
               }

               return entries;
           })
           .ToList();

        dropdown.AddOptions(options);

        // The rebuild resets the index; it is set back to the chosen zone where it is listed.
        int shown = selectedZone == null ? -1 : dropdownZones.FindIndex(z => z != null && z.Id == selectedZone.Id);
        if (shown >= 0)
            dropdown.value = shown;
    }

    // Suche
    void FilterList(string search)
    {
        // Matches a substring of City only, ignoring case; an empty search matches every zone and
        // restores the full list.
        filteredZones = allZones
            .Where(z => z.City.ToLower().Contains(search.ToLower()))
            .ToList();

        PopulateDropdown(filteredZones);
    }

    // Auswahl ändern
    void OnDropdownChanged(int index)
    {
        // Header rows map to null and are skipped, so picking a header keeps the previous zone.
        if (index < 0 || index >= dropdownZones.Count)
            return;

        var zone = dropdownZones[index];

        if (zone == null)
            return;

        // FindSystemTimeZoneById throws for an id the operating system does not know, and the
        // local zone is used instead.
        try
        {
            selectedZone = TimeZoneInfo.FindSystemTimeZoneById(zone.Id);
        }
        catch
        {
            selectedZone = TimeZoneInfo.Local;
        }
    }

    // AUTO-ERKENNUNG
    void AutoDetectLocal()
    {
        TimeZoneInfo local = TimeZoneInfo.Local;

        // Takes the first entry whose Id contains the local zone's Id as a substring, not only an
        // exact match.
        int index = allZones.FindIndex(z => z.Id.Contains(local.Id));

        if (index >= 0)
        {
            selectedZone = TimeZoneInfo.FindSystemTimeZoneById(allZones[index].Id);
        }
        else
        {
            selectedZone = local;
        }
    }

    // ⏱ CLOCK
    void UpdateClock()
    {
        if (selectedZone == null) return;

        // The conversion applies the zone's offset, including daylight saving, for the current
        // instant; "HH" gives the 24-hour format.
        DateTime time =
            TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, selectedZone);

        selectedTimeText.text =
            $"{time:HH:mm:ss}";
    }
}
