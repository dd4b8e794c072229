/*
 * Returns a freshly built list of seven fixed city entries. Each entry pairs an IANA time-zone
 * identifier with its continent, its city and a flag-prefixed label. Because every call builds a
 * new list, callers may change or reorder it without affecting later calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimezoneDatabase : MonoBehaviour
{
    public static List<TimezoneData> GetTimezones()
    {
        List<TimezoneData> timezones = new List<TimezoneData>();

        // Entries come back in insertion order, grouped by continent: Europe, America, Asia, then
        // Australia.
        timezones.Add(new TimezoneData
        {
            Id = "Europe/Berlin",
            Continent = "Europe",
            City = "Berlin",
            DisplayName = "🇩🇪 Berlin"
        });

        timezones.Add(new TimezoneData
        {
            Id = "Europe/London",
            Continent = "Europe",
            City = "London",
            DisplayName = "🇬🇧 London"
        });

        timezones.Add(new TimezoneData
        {
            Id = "America/New_York",
            Continent = "America",
            City = "New York",
            DisplayName = "🇺🇸 New York"
        });

        timezones.Add(new TimezoneData
        {
            Id = "America/Los_Angeles",
            Continent = "America",
            City = "Los Angeles",
            DisplayName = "🇺🇸 Los Angeles"
        });

        timezones.Add(new TimezoneData
        {
            Id = "Asia/Tokyo",
            Continent = "Asia",
            City = "Tokyo",
            DisplayName = "🇯🇵 Tokyo"
        });

        timezones.Add(new TimezoneData
        {
            Id = "Asia/Dubai",
            Continent = "Asia",
            City = "Dubai",
            DisplayName = "🇦🇪 Dubai"
        });

        // The Continent value matches the part of each Id before the slash.
        timezones.Add(new TimezoneData
        {
            Id = "Australia/Sydney",
            Continent = "Australia",
            City = "Sydney",
            DisplayName = "🇦🇺 Sydney"
        });

        return timezones;
    }
}
