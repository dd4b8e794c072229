/*
 * A singleton, kept across scenes, that stores integer statistics in PlayerPrefs under STAT_ plus
 * the enum member's name. It reports each new value through OnStatChanged, which the achievement
 * system uses for stat targets. Every read and write is gated on the shared profile flag: without
 * a profile, writes are dropped and reads return 0.
 */
using System;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    public static StatsManager Instance;

    public event Action<StatType, int> OnStatChanged;

    private const string PROFILE_CREATED =
        "PROFILE_CREATED";

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    private bool HasProfile()
    {
        return PlayerPrefs.GetInt(PROFILE_CREATED, 0) == 1;
    }

    private string GetKey(StatType stat)
    {
        // Keys use the member name, so renaming an enum member leaves its stored value under the
        // old key.
        return "STAT_" + stat.ToString();
    }

    public void AddStat(StatType stat)
    {
        AddStat(stat, 1);
    }

    public void AddStat(StatType stat, int amount)
    {
        if (!HasProfile())
            return;

        string key = GetKey(stat);

        int value = PlayerPrefs.GetInt(key, 0);

        value += amount;

        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();

        // The event carries the new total; for example, 4 stored plus an amount of 2 reports 6.
        OnStatChanged?.Invoke(stat, value);
    }

    public void SetStat(StatType stat, int value)
    {
        if (!HasProfile())
            return;

        PlayerPrefs.SetInt(
            GetKey(stat),
            value
        );

        PlayerPrefs.Save();

        OnStatChanged?.Invoke(stat, value);
    }

    public int GetStat(StatType stat)
    {
        if (!HasProfile())
            return 0;

        return PlayerPrefs.GetInt(
            GetKey(stat),
            0
        );
    }

    public bool HasReached(StatType stat, int value)
    {
        return GetStat(stat) >= value;
    }

    /// <summary>
    /// Listeners are told that the value is now 0.
    /// </summary>
    public void ResetStatistic(StatType stat)
    {
        if (!HasProfile())
            return;

        PlayerPrefs.DeleteKey(GetKey(stat));

        PlayerPrefs.Save();

        OnStatChanged?.Invoke(stat, 0);
    }

    public void ResetAllStatistics()
    {
        if (!HasProfile())
            return;

        // Every enum member is cleared and announced as 0, and one Save follows the loop.
        foreach (StatType stat in
            Enum.GetValues(typeof(StatType)))
        {
            PlayerPrefs.DeleteKey(
                GetKey(stat)
            );

            OnStatChanged?.Invoke(stat, 0);
        }

        PlayerPrefs.Save();
    }
}
