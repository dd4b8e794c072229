/*
 * Fills one achievement row with its icon, translated title and description, and a lock overlay.
 * Clicking the row opens the shared detail view. Setup must run before OnClick, because the click
 * only acts on the achievement that Setup stored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class AchievementItemUI : MonoBehaviour
{
    [Header("UI")]

    [SerializeField]
    private Image icon;

    [SerializeField]
    private TMP_Text title;

    [SerializeField]
    private TMP_Text description;

    [Header("Locked Overlay")]

    [SerializeField]
    private GameObject lockedOverlay;

    private Achievement achievement;

    public void Setup(Achievement achievement, bool unlocked)
    {
        // The achievement is stored before the null check, so passing null clears the row's target
        // and later clicks do nothing.
        this.achievement = achievement;

        if (achievement == null)
            return;

        if (icon != null)
            icon.sprite = achievement.icon;

        if (title != null)
            title.text =
                LocalizationManager.GetTranslation(achievement.title);

        if (description != null)
            description.text =
                LocalizationManager.GetTranslation(achievement.description);

        // The overlay stays visible while the achievement is locked and is hidden once it is
        // unlocked.
        if (lockedOverlay != null)
            lockedOverlay.SetActive(!unlocked);
    }

    public void OnClick()
    {
        if (achievement == null)
            return;

        if (AchievementDetailUI.Instance != null)
            AchievementDetailUI.Instance.Show(achievement);
    }
}
