/*
 * Shows one achievement's icon, localized texts, unlock status and progress in a detail panel.
 * Show fills every assigned widget and remembers the achievement. Refresh, hooked to
 * AchievementSystem.OnAchievementsChanged while the component is enabled, calls Show again so the
 * panel follows later changes. Each widget reference is optional and skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementDetailUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance awakened.
    /// </summary>
    public static AchievementDetailUI Instance;

    [Header("UI")]
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text description;
    [SerializeField] private TMP_Text progress;
    [SerializeField] private TMP_Text status;
    [SerializeField] private Slider progressBar;

    [Header("Optional")]
    [SerializeField] private GameObject lockedOverlay;

    /// <summary>
    /// Kept so Refresh can redraw the same achievement; stays null until Show is first called.
    /// </summary>
    private Achievement currentAchievement;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        // The handler is attached only if AchievementSystem.Instance exists when this component is
        // enabled.
        if (AchievementSystem.Instance != null)
        {
            AchievementSystem.Instance.OnAchievementsChanged += Refresh;
        }
    }

    void OnDisable()
    {
        if (AchievementSystem.Instance != null)
        {
            AchievementSystem.Instance.OnAchievementsChanged -= Refresh;
        }
    }

    /// <summary>
    /// A null argument returns before currentAchievement is replaced, so the previous achievement
    /// stays displayed.
    /// </summary>
    public void Show(Achievement achievement)
    {
        if (achievement == null)
            return;

        currentAchievement = achievement;

        // Icon
        if (icon != null)
            icon.sprite = achievement.icon;

        // Title
        if (title != null)
        {
            // The stored title is passed to LocalizationManager.GetTranslation as a term, and the
            // returned text is displayed.
            title.text = I2.Loc.LocalizationManager.GetTranslation(
                achievement.title,
                true,
                0,
                true,
                false,
                null,
                null,
                true);
        }

        // Description
        if (description != null)
        {
            description.text = I2.Loc.LocalizationManager.GetTranslation(
                achievement.description,
                true,
                0,
                true,
                false,
                null,
                null,
                true);
        }

        // Status
        bool unlocked =
            AchievementSystem.Instance.IsUnlocked(achievement.id);

        if (status != null)
        {
            status.text = unlocked
                ? "Freigeschaltet"
                : "Nicht freigeschaltet";
        }

        // Progress
        int value;

        // A statistic-based achievement reads its live stat from StatsManager; otherwise, or when
        // StatsManager is absent, the progress stored by AchievementSystem is used.
        if (achievement.useStatistic && StatsManager.Instance != null)
        {
            value = StatsManager.Instance.GetStat(achievement.stat);
        }
        else
        {
            value =
                AchievementSystem.Instance.GetProgress(achievement.id);
        }

        // Capped at the target, so a stat of 12 against a target of 10 shows "10 / 10" and a full
        // bar.
        value = Mathf.Min(value, achievement.targetValue);

        if (progress != null)
        {
            progress.text =
                value + " / " + achievement.targetValue;
        }

        if (progressBar != null)
        {
            progressBar.minValue = 0;
            progressBar.maxValue = achievement.targetValue;
            progressBar.value = value;
        }

        // Locked overlay optional
        if (lockedOverlay != null)
        {
            lockedOverlay.SetActive(!unlocked);
        }
    }

    /// <summary>
    /// Event handler; it does nothing until Show has been called at least once.
    /// </summary>
    void Refresh()
    {
        if (currentAchievement != null)
        {
            Show(currentAchievement);
        }
    }
}
