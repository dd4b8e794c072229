/*
 * Asset that maps city names to flag sprites; GetFlag returns the sprite of the first exact,
 * case-sensitive city match, or null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Timezone/Flag Database")]
public class FlagDatabase : ScriptableObject
{
    public List<FlagEntry> flags;

    public Sprite GetFlag(string city)
    {
        return flags
            .Find(f => f.city == city)?.flag;
    }
}
