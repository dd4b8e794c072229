/*
 * One song request as exchanged with the server through JSON and form posts; other scripts match
 * status against exact strings such as "Pending", "Accepted", "Playing", "Rejected" and "Played".
 */
using System;

[Serializable]
public class SongRequest
{
    public int id;

    public string requester;

    public string targetDJ;

    public string recipient;

    public string song;

    public string greeting;

    public string comment;

    public string rejectReason;

    public string status;

    public string createdAt;

    public string djName;

    public bool isSelected;
}
