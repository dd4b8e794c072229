/*
 * Counts radio station changes reported by a player component, keeping a total and a per-URL count
 * in PlayerPrefs, and turns these counts into achievement calls. Each change feeds a
 * distinct-station achievement through AddUniqueProgress. It also unlocks optional total
 * milestones at 10, 100 and 1000, and milestones at 10, 100, 250 and 750 for the first configured
 * station whose URL matches. Repeated unlock requests after a milestone do nothing, because the
 * system skips entries that are already unlocked.
 */
using System;
using Crosstales.Radio.Model;
using UnityEngine;
using Crosstales.Radio;


public class RadioAchievementTracker : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Crosstales.Radio.SimplePlayer player;

    [Header("All Stations (UNVERÄNDERT)")]
    [SerializeField] private string allStationsAchievement = "ALL_RADIOS";

    /// <summary>
    /// An empty id disables the matching total milestone.
    /// </summary>
    [Header("Gesamtspielzeit (optional)")]
    [SerializeField] private string total10Achievement = "";
    [SerializeField] private string total100Achievement = "";
    [SerializeField] private string total1000Achievement = "";

    [Serializable]
    public class StationAchievement
    {
        /// <summary>
        /// Matching trims both sides and ignores case.
        /// </summary>
        [Tooltip("Die URL der Radiostation (muss exakt mit station.Url übereinstimmen).")]
        public string stationUrl;

        [Header("Achievement IDs")]
        public string achievement10;
        public string achievement100;
        public string achievement250;
        public string achievement750;
    }

    [Header("Stations (URL basiert)")]
    [SerializeField]
    private System.Collections.Generic.List<StationAchievement> stationAchievements = new System.Collections.Generic.List<StationAchievement>();
    [Header("Debug")]
    [SerializeField]
    private bool debugOutput = true;

    /// <summary>
    /// Key for the total play count; the per-URL key appends the trimmed URL with its original
    /// casing.
    /// </summary>
    private const string TOTAL_KEY = "RADIO_TOTAL_PLAYS";
    private const string URLCOUNT_PREFIX = "RADIO_URL_COUNT_";

    private void Awake()
    {
        // Falls back to the first player in the scene when none is assigned.
        if (player == null)
            player = FindFirstObjectByType<Crosstales.Radio.SimplePlayer>();
    }

    private void OnEnable()
    {
        // A later enable can find a player that did not exist at Awake.
        if (player == null)
            player = FindFirstObjectByType<Crosstales.Radio.SimplePlayer>();
        // The handler is subscribed on each enable and removed in OnDisable, so repeated enables
        // do not add duplicate handlers.
        if (player != null)
            player.OnStationChange += OnStationChanged;
    }

    private void OnDisable()
    {
        if (player != null)
            player.OnStationChange -= OnStationChanged;
    }

    private void OnStationChanged(RadioStation station)
    {
        // Returns before counting, so plays that happen while the achievement system is absent are
        // never recorded.
        if (station == null || AchievementSystem.Instance == null)
            return;

        // A null URL becomes empty and is skipped, as is a URL made only of whitespace.
        string url = (station.Url ?? "").Trim();
        if (url.Length == 0)
            return;

        // Gesamtzähler
        int total = PlayerPrefs.GetInt(TOTAL_KEY, 0) + 1;
        PlayerPrefs.SetInt(TOTAL_KEY, total);

        // URL-Zähler
        string urlKey = URLCOUNT_PREFIX + url;
        int count = PlayerPrefs.GetInt(urlKey, 0) + 1;
        PlayerPrefs.SetInt(urlKey, count);

        // Counts are saved first. The distinct-station call that follows adds one step to the
        // all-stations entry only the first time a URL is seen.
        PlayerPrefs.Save();

        // --- Achievement "alle Stationen" ---
        AchievementSystem.Instance.AddUniqueProgress(
            allStationsAchievement,
            url
        );

        // --- Gesamtspielzeit-Achievements ---
        if (!string.IsNullOrEmpty(total10Achievement) && total >= 10)
            AchievementSystem.Instance.UnlockAchievement(total10Achievement);

        // Example: on the 100th change, the 10 and 100 milestones are both requested, and any that
        // is already unlocked is left alone.
        if (!string.IsNullOrEmpty(total100Achievement) && total >= 100)
            AchievementSystem.Instance.UnlockAchievement(total100Achievement);

        if (!string.IsNullOrEmpty(total1000Achievement) && total >= 1000)
            AchievementSystem.Instance.UnlockAchievement(total1000Achievement);

        // --- Achievements je Station ---
        foreach (var s in stationAchievements)
        {
            if (s == null)
                continue;

            // Matching ignores case, but the count was read under the played URL's exact casing,
            // so differently cased URLs keep separate counts.
            if (!string.Equals(
                    (s.stationUrl ?? "").Trim(),
                    url,
                    StringComparison.OrdinalIgnoreCase))
                continue;

            if (!string.IsNullOrEmpty(s.achievement10) && count >= 10)
                AchievementSystem.Instance.UnlockAchievement(s.achievement10);

            if (!string.IsNullOrEmpty(s.achievement100) && count >= 100)
                AchievementSystem.Instance.UnlockAchievement(s.achievement100);

            if (!string.IsNullOrEmpty(s.achievement250) && count >= 250)
                AchievementSystem.Instance.UnlockAchievement(s.achievement250);

            if (!string.IsNullOrEmpty(s.achievement750) && count >= 750)
                AchievementSystem.Instance.UnlockAchievement(s.achievement750);
            
            // Only the first matching entry is used.
            break;
        }

        if (debugOutput)
        {
            Debug.Log(
                $"[RadioTracker] {station.Name}\n" +
                $"URL: {url}\n" +
                $"Plays dieser URL: {count}\n" +
                $"Gesamt: {total}"
            );
        }

    }
    /// <summary>
    /// Trims the argument to match the stored key; its case must match the played URL.
    /// </summary>
    public int GetPlayCount(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return 0;

        return PlayerPrefs.GetInt(
            URLCOUNT_PREFIX + url.Trim(),
            0
        );
    }

    public int GetTotalPlayCount()
    {
        return PlayerPrefs.GetInt(TOTAL_KEY, 0);
    }

    /// <summary>
    /// Clears the total and only the per-URL counts of configured stations; counts for other URLs
    /// stay, and achievement progress is untouched.
    /// </summary>
    public void ResetRadioStatistics()
    {
        PlayerPrefs.DeleteKey(TOTAL_KEY);

        foreach (var station in stationAchievements)
        {
            if (station == null)
                continue;

            if (string.IsNullOrWhiteSpace(station.stationUrl))
                continue;

            PlayerPrefs.DeleteKey(
                URLCOUNT_PREFIX + station.stationUrl.Trim()
            );
        }

        PlayerPrefs.Save();
    }
}
