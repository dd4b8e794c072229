/*
 * Serializable named chat channel that keeps its messages in a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ChatChannel
{
    public string Name;

    public List<ChatMessage> Messages =
        new List<ChatMessage>();
}
