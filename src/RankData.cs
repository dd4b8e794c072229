/*
 * Holds one rank's name key, sprite and non-negative point threshold.
 */
using UnityEngine;

[System.Serializable]
public class RankData
{
    [Header("Anzeige")]
    public string rankName;

    public Sprite rankSprite;

    [Header("Ranking")]

    [Min(0)]
    public int requiredPoints;
}
