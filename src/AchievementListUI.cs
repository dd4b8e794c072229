/*
 * Rebuilds a list of achievement rows from the achievement system's array once at Start and again
 * whenever that system reports a change. Each rebuild destroys every existing child of the content
 * transform and spawns one prefab per entry.
 */
using UnityEngine;

public class AchievementListUI : MonoBehaviour
{
    [Header("References")]

    [SerializeField]
    private AchievementItemUI achievementPrefab;

    [SerializeField]
    private Transform content;

    /// <summary>
    /// The subscription only happens if the system already exists when this object is enabled;
    /// Start still attempts a first draw.
    /// </summary>
    private void OnEnable()
    {
        if (AchievementSystem.Instance != null)
        {
            AchievementSystem.Instance.OnAchievementsChanged += Refresh;
        }
    }

    private void OnDisable()
    {
        if (AchievementSystem.Instance != null)
        {
            AchievementSystem.Instance.OnAchievementsChanged -= Refresh;
        }
    }

    private void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        if (AchievementSystem.Instance == null)
            return;

        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        foreach (Achievement achievement in AchievementSystem.Instance.Achievements)
        {
            AchievementItemUI item =
                Instantiate(achievementPrefab, content);

            // Unlock state comes from the saved flag, not from the entry's in-memory field.
            bool unlocked =
                AchievementSystem.Instance.IsUnlocked(achievement.id);

            item.Setup(achievement, unlocked);
        }
    }
}
