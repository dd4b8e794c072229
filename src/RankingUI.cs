/*
 * Shows the ranking system's score, current rank name and sprite, progress toward the next rank,
 * and the points still needed, updating whenever the points change. Each display field is optional
 * and skipped when unassigned. Nothing updates while no ranking system or current rank exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class RankingUI : MonoBehaviour
{
    [Header("Optional")]

    [SerializeField]
    private TMP_Text pointsText;

    [SerializeField]
    private TMP_Text rankText;

    [SerializeField]
    private TMP_Text nextRankText;

    [SerializeField]
    private Slider progressSlider;

    [SerializeField]
    private Image rankImage;

    private void Start()
    {
        // Draws once before subscribing, so the view is filled even if no points change arrives.
        Refresh();
        if (UserRankingSystem.Instance != null)
        {
            UserRankingSystem.Instance.OnPointsChanged += Refresh;
        }
    }
    private void OnDestroy()
    {
        if (UserRankingSystem.Instance != null)
        {
            UserRankingSystem.Instance.OnPointsChanged -= Refresh;
        }
    }

    public void Refresh()
    {
        UserRankingSystem ranking =
            UserRankingSystem.Instance;

        if (ranking == null)
            return;

        // A null rank stops the whole refresh, leaving every field as it was.
        RankData rank = ranking.GetCurrentRankData();

        if (rank == null)
            return;

        // Punkte
        if (pointsText != null)
        {
            pointsText.text =
                ranking.CurrentScore.ToString();
        }

        // Aktueller Rang
        if (rankText != null)
        {
            // rankName is a localization key.
            rankText.text =
                LocalizationManager.GetTranslation(
                    rank.rankName
                );
        }
        
        // Sprite
        if (rankImage != null)
        {
            rankImage.sprite =
                rank.rankSprite;
        }
        // Slider
        if (progressSlider != null)
        {
            progressSlider.value =
                ranking.GetProgress();
        }
        // Nächster Rang
        if (nextRankText != null)
        {
            if (ranking.IsMaxRank())
            {
                nextRankText.text =
                    LocalizationManager.GetTranslation(
                        "RANK_MAX_REACHED");
            }
            else
            {
                // The translated text is used as a format string, with the remaining points as
                // argument {0}.
                nextRankText.text = string.Format(
                    LocalizationManager.GetTranslation(
                        "RANK_POINTS_TO_NEXT"),
                    ranking.PointsToNextRank()
                );
            }
        }
    }
}
