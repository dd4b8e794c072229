/// <summary>
/// Die Statistiken, die StatsManager pro Profil zählt (PlayerPrefs-Key "STAT_" + Name).
/// </summary>
public enum StatType
{
    StationsPlayed,
    SongRequests
}
