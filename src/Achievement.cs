/*
 * Serializable achievement definition edited in the Unity inspector: text, icon, whether a
 * statistic reaching targetValue unlocks it or it unlocks once all others are, and a runtime
 * unlocked flag hidden from the inspector.
 */
using UnityEngine;

[System.Serializable]
public class Achievement
{
    [Header("Allgemein")]
    public string id;
    public string title;
    [TextArea(2, 5)]
    public string description;

    [Header("Anzeige")]
    public Sprite icon;

    [Header("Profil")]
    [Tooltip("Kann bereits vor der Profilerstellung freigeschaltet werden.")]
    public bool allowBeforeProfileCreation;

    [Header("Automatisches Achievement")]
    public bool useStatistic;
    public StatType stat;
    public int targetValue = 1;

    [Header("Spezial")]
    [Tooltip("Dieses Achievement wird automatisch freigeschaltet, sobald alle anderen Achievements freigeschaltet sind.")]
    public bool unlockWhenAllOthersUnlocked;

    [HideInInspector]
    public bool unlocked;
}
