/*
 * Grants points to the shared ranking system, either automatically on enable or start or when
 * GivePoints is called from elsewhere. With the first-reward bonus on, the first grant for this
 * object gives firstRewardPoints and stores that in PlayerPrefs. Later grants, also in later
 * sessions, give repeatRewardPoints.
 */
using UnityEngine;

public class RewardAction : MonoBehaviour
{
    [Header("Automatische Vergabe")]
    [SerializeField]
    private bool giveOnEnable = false;

    [SerializeField]
    private bool giveOnStart = false;

    [Header("Punkte")]
    [SerializeField]
    [Min(0)]
    private int firstRewardPoints = 10;

    [Header("Ranking")]
    [SerializeField]
    private bool useFirstRewardBonus = false;

    [SerializeField]
    [Min(0)]
    private int repeatRewardPoints = 1;

    [Header("Optionen")]
    [SerializeField]
    private bool onlyOnce = false;

    private bool hasGivenReward = false;

    private bool firstRewardUsed = false;

    /// <summary>
    /// The key is built from the scene and object name. Renaming the object loses the stored flag,
    /// and two objects with the same name in one scene share it.
    /// </summary>
    private string SaveKey =>
        "REWARD_" +
        gameObject.scene.name +
        "_" +
        gameObject.name;

    private void Awake()
    {
        // The flag is only loaded when the bonus is used; without the bonus every grant gives
        // firstRewardPoints.
        if (useFirstRewardBonus)
        {
            firstRewardUsed =
                PlayerPrefs.GetInt(
                    SaveKey,
                    0) == 1;
        }
    }

    private void Start()
    {
        if (giveOnStart)
        {
            GivePoints();
        }
    }

    private void OnEnable()
    {
        if (giveOnEnable)
        {
            // OnEnable runs before Start, so with both options set a single activation grants
            // twice unless onlyOnce is on.
            GivePoints();
        }
    }

    public void GivePoints()
    {
        // onlyOnce is tracked in memory only, so it starts over with each new instance, unlike the
        // stored bonus flag.
        if (onlyOnce && hasGivenReward)
        {
            return;
        }

        if (UserRankingSystem.Instance == null)
        {
            return;
        }

        int pointsToGive;

        if (useFirstRewardBonus)
        {
            if (!firstRewardUsed)
            {
                // Example: with values 10 and 1, the first grant gives 10 and saves the flag, and
                // every later grant gives 1.
                pointsToGive =
                    firstRewardPoints;

                firstRewardUsed = true;

                PlayerPrefs.SetInt(
                    SaveKey,
                    1);

                PlayerPrefs.Save();
            }
            else
            {
                pointsToGive =
                    repeatRewardPoints;
            }
        }
        else
        {
            pointsToGive =
                firstRewardPoints;
        }

        UserRankingSystem.Instance.AddPoints(
            pointsToGive);

        hasGivenReward = true;
    }

    public void ResetReward()
    {
        hasGivenReward = false;

        if (useFirstRewardBonus)
        {
            firstRewardUsed = false;

            PlayerPrefs.DeleteKey(SaveKey);

            PlayerPrefs.Save();
        }
    }

    public void SetFirstRewardPoints(
        int points)
    {
        firstRewardPoints =
            Mathf.Max(0, points);
    }

    public void SetRepeatRewardPoints(
        int points)
    {
        repeatRewardPoints =
            Mathf.Max(0, points);
    }

    public int GetFirstRewardPoints()
    {
        return firstRewardPoints;
    }

    public int GetRepeatRewardPoints()
    {
        return repeatRewardPoints;
    }

    public bool HasUsedFirstReward()
    {
        return firstRewardUsed;
    }
}
