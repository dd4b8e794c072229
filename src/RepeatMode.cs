/// <summary>
/// Wiederholmodus des AdvancedAudioPlayer ("Repeat: Off/One/All").
/// </summary>
public enum RepeatMode
{
    Off,
    One,
    All
}
