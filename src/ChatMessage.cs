using System;

/// <summary>
/// Eine Nachricht in einem ChatChannel. Serializable, damit sie in der Messages-Liste des Channels
/// gespeichert werden kann.
/// </summary>
[Serializable]
public class ChatMessage
{
}
