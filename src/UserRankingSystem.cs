/*
 * Keeps the user's point score and derives a rank from it, as one persistent instance that saves
 * the score and a sound setting in PlayerPrefs. AddPoints raises the score up to the top rank's
 * requirement and saves it. When the rank index changes it plays a sound and raises OnRankChanged,
 * then it raises OnPointsChanged. The rank queries all derive from the score and rankData, which
 * must be sorted by ascending requiredPoints.
 */
using System;
using UnityEngine;

public class UserRankingSystem : MonoBehaviour
{
    public static UserRankingSystem Instance;

    [Header("Rangdaten (nach Punkten sortieren)")]
    [SerializeField]
    private RankData[] rankData;

    [Header("Rangaufstieg Sounds")]
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip rankUpSound;

    [SerializeField]
    private AudioClip maxRankSound;

    private const string SCORE_KEY = "USER_SCORE";
    private const string RANK_SOUND_KEY = "RANK_SOUND_ENABLED";

    private int currentScore;

    private bool soundEnabled = true;

    public int CurrentScore =>
        currentScore;

    public event Action OnPointsChanged;

    public event Action<int> OnRankChanged;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A second instance destroys itself and returns before loading, so only the first
            // instance holds the score.
            Destroy(gameObject);
            return;
        }

        currentScore =
            PlayerPrefs.GetInt(
                SCORE_KEY,
                0);

        soundEnabled =
            PlayerPrefs.GetInt(
                RANK_SOUND_KEY,
                1) == 1;
    }

    public void AddPoints(int points)
    {
        if (rankData == null ||
            rankData.Length == 0)
        {
            return;
        }

        // The last rank's requirement is the score cap. Once it is reached, further points are
        // ignored and no event fires.
        int maxScore =
            rankData[
                rankData.Length - 1
            ].requiredPoints;

        if (currentScore >= maxScore)
        {
            return;
        }

        int oldRank =
            GetCurrentRankIndex();

        currentScore += points;

        if (currentScore > maxScore)
        {
            // Example: ranks at 0, 100 and 250 with 240 points. Adding 20 gives 260, which is
            // capped to 250, so the rank goes from 1 to 2 and the max-rank sound plays.
            currentScore = maxScore;
        }

        PlayerPrefs.SetInt(
            SCORE_KEY,
            currentScore);

        PlayerPrefs.Save();

        int newRank =
            GetCurrentRankIndex();

        // A jump across several ranks raises the event once, with the final index.
        if (oldRank != newRank)
        {
            PlayRankSound(newRank);

            OnRankChanged?.Invoke(
                newRank);
        }

        OnPointsChanged?.Invoke();
    }

    public void ResetRanking()
    {
        currentScore = 0;

        PlayerPrefs.DeleteKey(
            SCORE_KEY);

        PlayerPrefs.Save();

        // Only the points event fires here, even though the rank index may drop.
        OnPointsChanged?.Invoke();
    }

    public int GetCurrentRankIndex()
    {
        if (rankData == null ||
            rankData.Length == 0)
        {
            return 0;
        }

        int currentRank = 0;

        // Returns the highest index whose requirement is met, stopping at the first unmet one. A
        // score below the first requirement still gives 0. Example: with 0, 100 and 250, a score
        // of 120 gives 1.
        for (int i = 0;
            i < rankData.Length;
            i++)
        {
            if (
                currentScore <
                rankData[i].requiredPoints)
            {
                break;
            }

            currentRank = i;
        }

        return currentRank;
    }

    public RankData GetCurrentRankData()
    {
        return rankData[
            GetCurrentRankIndex()
        ];
    }

    public RankData GetRankData(
        int index)
    {
        if (
            index < 0 ||
            index >= rankData.Length)
        {
            return null;
        }

        return rankData[index];
    }

    public int RankCount()
    {
        return rankData.Length;
    }

    public bool IsMaxRank()
    {
        return GetCurrentRankIndex() ==
            rankData.Length - 1;
    }

    public float GetProgress()
    {
        int rank =
            GetCurrentRankIndex();

        if (rank >=
            rankData.Length - 1)
        {
            return 1f;
        }

        int currentRankPoints =
            rankData[rank]
            .requiredPoints;

        int nextRankPoints =
            rankData[rank + 1]
            .requiredPoints;

        // Example: at rank 1 (100), with the next rank at 250 and a score of 175, progress is 75 /
        // 150 = 0.5.
        return Mathf.Clamp01(
            (float)
            (currentScore - currentRankPoints)
            /
            (nextRankPoints - currentRankPoints)
        );
    }

    public int PointsToNextRank()
    {
        int rank =
            GetCurrentRankIndex();

        if (rank >=
            rankData.Length - 1)
        {
            return 0;
        }

        return rankData[rank + 1]
            .requiredPoints
            -
            currentScore;
    }

    private void PlayRankSound(
        int newRank)
    {
        if (!soundEnabled)
        {
            return;
        }

        if (audioSource == null)
        {
            return;
        }

        // Reaching the top rank plays only the max-rank sound, and nothing if that sound is not
        // set.
        if (
            newRank ==
            rankData.Length - 1)
        {
            if (maxRankSound != null)
            {
                audioSource.PlayOneShot(
                    maxRankSound);
            }

            return;
        }

        if (rankUpSound != null)
        {
            audioSource.PlayOneShot(
                rankUpSound);
        }
    }

    public void ToggleRankUpSound(
        bool enabled)
    {
        soundEnabled = enabled;

        PlayerPrefs.SetInt(
            RANK_SOUND_KEY,
            enabled ? 1 : 0
        );

        PlayerPrefs.Save();
    }

    public void SetRankUpSoundEnabled(
        bool enabled)
    {
        ToggleRankUpSound(enabled);
    }

    public void ToggleRankUpSound()
    {
        ToggleRankUpSound(
            !soundEnabled
        );
    }

    public bool IsRankUpSoundEnabled()
    {
        return soundEnabled;
    }
}
