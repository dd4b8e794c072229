/*
 * One serializable pair of city and flag, edited in the inspector inside FlagDatabase.
 */
using UnityEngine;

[System.Serializable]
public class FlagEntry
{
    public string city;
    public Sprite flag;
}
