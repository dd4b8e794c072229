/*
 * Keeps a singleton registry of achievements that persists across scenes, with unlock flags,
 * progress counters and one-time markers stored in PlayerPrefs under prefixed keys. Start reloads
 * the flags and listens for stat changes. When a profile exists, it also unlocks every stat-based
 * achievement whose stat already meets its target. The progress and unlock-by-id methods find an
 * entry by id, persist a counter and hand over to the private unlock routine. They ignore entries
 * that fail CanUseAchievement, which requires a profile unless the entry allows otherwise.
 */
using UnityEngine;
using I2.Loc;

public class AchievementSystem : MonoBehaviour
{
    public static AchievementSystem Instance;

    [Header("Achievements")]

    [SerializeField]
    private Achievement[] achievements;

    /// <summary>
    /// This is the same flag key StatsManager reads; a value of 1 means a profile exists.
    /// </summary>
    private const string PROFILE_CREATED =
     "PROFILE_CREATED";

    private const string ACH_PREFIX = "ACH_";
    private const string PROGRESS_PREFIX = "ACH_PROGRESS_";
    private const string UNIQUE_PREFIX = "ACH_UNIQUE_";

    /// <summary>
    /// Raised after each progress save in AddProgress and after each unlock; the list view rebuilds
    /// on it.
    /// </summary>
    public System.Action OnAchievementsChanged;

    private void Awake()
    {
        // A second instance destroys its own object, so the first one, kept across scenes, stays
        // the only registry.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // Flags are loaded before the automatic check, so unlocks that are already saved are
        // skipped rather than shown again.
        LoadAchievements();

        if (StatsManager.Instance != null)
        {
            StatsManager.Instance.OnStatChanged += OnStatChanged;
        }

        // Without a profile, stats read as 0, so the startup sweep is skipped.
        if (!HasProfile())
            return;

        CheckAllAutomaticAchievements();
    }

    private void OnDestroy()
    {
        if (StatsManager.Instance != null)
        {
            StatsManager.Instance.OnStatChanged -= OnStatChanged;
        }
    }

    private bool HasProfile()
    {
        return PlayerPrefs.GetInt(PROFILE_CREATED, 0) == 1;
    }

    private bool CanUseAchievement(Achievement achievement)
    {
        if (achievement == null)
            return false;

        // Bootstrap-Achievements dürfen auch ohne Profil funktionieren
        if (achievement.allowBeforeProfileCreation)
            return true;

        return HasProfile();
    }

    /// <summary>
    /// The value is the stat's new total as reported by StatsManager. For example, a stat reaching
    /// 50 unlocks every still-locked statistic entry for that stat with a target of 50 or less.
    /// </summary>
    private void OnStatChanged(
    StatType stat,
    int value)
    {
        foreach (Achievement a in achievements)
        {
            if (a == null)
                continue;

            if (a.unlocked)
                continue;

            if (!a.useStatistic)
                continue;

            if (a.stat != stat)
                continue;

            if (value >= a.targetValue)
            {
                UnlockAchievement(a);
            }
        }
    }

    private void CheckAllAutomaticAchievements()
    {
        foreach (Achievement a in achievements)
        {
            if (a == null)
                continue;

            if (a.unlocked)
                continue;

            if (!a.useStatistic)
                continue;

            // Compares against the stored stat total, which catches targets already met before any
            // change event arrives.
            if (StatsManager.Instance != null && StatsManager.Instance.GetStat(a.stat) >= a.targetValue)
            {
                UnlockAchievement(a);
            }
        }
    }

    /// <summary>
    /// Only the first usable entry with this id is unlocked. An id that matches only unusable
    /// entries, such as ones needing a profile before one exists, also ends in the warning.
    /// </summary>
    public void UnlockAchievement(string id)
    {
        foreach (Achievement a in achievements)
        {
            if (!CanUseAchievement(a))
                continue;

            if (a.id != id)
                continue;

            UnlockAchievement(a);
            return;
        }

        Debug.LogWarning($"Achievement '{id}' wurde nicht gefunden.");
    }

    public void AddProgress(string id)
    {
        AddProgress(id, 1);
    }

    /// <summary>
    /// Counts at most one progress step per id, guarded by an ACH_ONCE_ key that only the reset
    /// methods clear.
    /// </summary>
    public void AddProgressOnce(string id)
    {
        Achievement achievement = null;

        foreach (Achievement a in achievements)
        {
            if (a != null && a.id == id)
            {
                achievement = a;
                break;
            }
        }

        if (!CanUseAchievement(achievement))
            return;

        // The marker is written before AddProgress runs, so the step stays consumed even when that
        // call changes nothing, for example because the entry is already unlocked.
        string key = "ACH_ONCE_" + id;

        if (PlayerPrefs.GetInt(key, 0) == 1)
            return;

        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();

        AddProgress(id);
    }

    /// <summary>
    /// Example: with a target of 5, a stored 3 and an amount of 2, the total is 5; it is saved, the
    /// change event is raised, and then the entry unlocks. Once an entry is unlocked, further calls
    /// leave its counter unchanged.
    /// </summary>
    public void AddProgress(string id, int amount)
    {
        foreach (Achievement a in achievements)
        {
            if (!CanUseAchievement(a))
                continue;

            if (a.id != id)
                continue;

            if (a.unlocked)
                return;

            string key = PROGRESS_PREFIX + id;

            int current = PlayerPrefs.GetInt(key, 0);
            current += amount;

            PlayerPrefs.SetInt(key, current);
            PlayerPrefs.Save();

            OnAchievementsChanged?.Invoke();

            if (current >= a.targetValue)
            {
                UnlockAchievement(a);
            }

            return;
        }

        Debug.LogWarning($"Achievement '{id}' wurde nicht gefunden.");
    }

    public void SetProgress(string id, int value)
    {
        foreach (Achievement a in achievements)
        {
            if (!CanUseAchievement(a))
                continue;

            if (a.id != id)
                continue;

            // Negative values are stored as 0. Lowering progress never relocks an entry, and no
            // change event is raised unless the new value unlocks it.
            value = Mathf.Max(0, value);

            PlayerPrefs.SetInt(
                PROGRESS_PREFIX + id,
                value);

            PlayerPrefs.Save();

            if (!a.unlocked && value >= a.targetValue)
            {
                UnlockAchievement(a);
            }

            return;
        }

        Debug.LogWarning($"Achievement '{id}' wurde nicht gefunden.");
    }

    /// <summary>
    /// Adds one progress step per distinct uniqueID, so repeated reports of the same uniqueID count
    /// only once; the radio tracker passes station URLs here.
    /// </summary>
    public void AddUniqueProgress(
    string achievementID,
    string uniqueID)
    {
        Achievement achievement = null;

        foreach (Achievement a in achievements)
        {
            if (a != null && a.id == achievementID)
            {
                achievement = a;
                break;
            }
        }

        if (!CanUseAchievement(achievement))
            return;

        // Key shape: ACH_UNIQUE_ plus the achievement id, an underscore and the uniqueID.
        string key =
            UNIQUE_PREFIX +
            achievementID + "_" +
            uniqueID;

        if (PlayerPrefs.GetInt(key, 0) == 1)
            return;

        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();

        AddProgress(achievementID);
    }

    /// <summary>
    /// Every other method unlocks through this routine. It returns early for null or already
    /// unlocked entries, so repeated calls do nothing.
    /// </summary>
    private void UnlockAchievement(Achievement achievement)
    {
        if (achievement == null)
            return;

        if (achievement.unlocked)
            return;
        string progressKey =
            PROGRESS_PREFIX + achievement.id;

        // Raises stored progress to the target, so progress reads as complete even for entries
        // unlocked directly by id or by a stat.
        if (PlayerPrefs.GetInt(progressKey, 0)
            < achievement.targetValue)
        {
            PlayerPrefs.SetInt(
                progressKey,
                achievement.targetValue);
        }

        achievement.unlocked = true;

        PlayerPrefs.SetInt(
            ACH_PREFIX + achievement.id,
            1
        );

        PlayerPrefs.Save();

        // The title and description fields hold localization keys, which are translated here for
        // the popup.
        string titel = LocalizationManager.GetTranslation(achievement.title);
        string description = LocalizationManager.GetTranslation(achievement.description);

        Debug.Log("KEY: " + achievement.title);
        Debug.Log("Übersetzung: " + titel);
        Debug.Log("Achievement freigeschaltet: " + titel);

        if (ErrorPopupUI.Instance != null)
        {
            ErrorPopupUI.Instance.ShowAchievement(
                achievement.icon,
                titel,
                description
            );
        }
        OnAchievementsChanged?.Invoke();

        // Entries flagged unlockWhenAllOthersUnlocked unlock once every other non-null entry is
        // unlocked. The nested call repeats this scan, and the outer loop then skips entries it
        // has already unlocked. Example: with A, B and such an entry M, unlocking B after A also
        // unlocks M.
        foreach (Achievement a in achievements)
        {
            if (a != null && a.unlockWhenAllOthersUnlocked && !a.unlocked && CanUseAchievement(a)
                && System.Array.TrueForAll(achievements, o => o == null || o == a || o.unlocked))
                UnlockAchievement(a);
        }
    }

    private void LoadAchievements()
    {
        foreach (Achievement a in achievements)
        {
            if (a == null)
                continue;

            // Only a saved 1 counts as unlocked; a missing key reads as locked.
            a.unlocked =
                PlayerPrefs.GetInt(
                    ACH_PREFIX + a.id,
                    0
                ) == 1;
        }
    }

    /// <summary>
    /// Reads the saved flag rather than the in-memory field, so it answers for any id, whether
    /// listed or not.
    /// </summary>
    public bool IsUnlocked(string id)
    {
        return PlayerPrefs.GetInt(
            ACH_PREFIX + id,
            0
        ) == 1;
    }

    public int GetProgress(string id)
    {
        return PlayerPrefs.GetInt(
            PROGRESS_PREFIX + id,
            0
        );
    }

    /// <summary>
    /// Clears the flag, progress and once-marker for one id and relocks the first matching entry;
    /// the ACH_UNIQUE_ markers for that id stay.
    /// </summary>
    public void ResetAchievement(string id)
    {
        PlayerPrefs.DeleteKey(
            ACH_PREFIX + id
        );

        PlayerPrefs.DeleteKey(
            PROGRESS_PREFIX + id
        );

        PlayerPrefs.DeleteKey(
            "ACH_ONCE_" + id
        );

        foreach (Achievement a in achievements)
        {
            if (a == null)
                continue;

            if (a.id == id)
            {
                a.unlocked = false;
                break;
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Applies the same clearing to every listed entry, without raising OnAchievementsChanged.
    /// </summary>
    public void ResetAllAchievements()
    {
        foreach (Achievement a in achievements)
        {
            if (a == null)
                continue;

            PlayerPrefs.DeleteKey(
                ACH_PREFIX + a.id
            );

            PlayerPrefs.DeleteKey(
                PROGRESS_PREFIX + a.id
            );

            PlayerPrefs.DeleteKey(
                "ACH_ONCE_" + a.id
            );

            a.unlocked = false;
        }

        PlayerPrefs.Save();
    }


    /// <summary>
    /// Returns the serialized array itself, so callers see and can change the same entries.
    /// </summary>
    public Achievement[] Achievements
    {
        get
        {
            return achievements;
        }
    }
}
