/*
 * Top-level JSON shape with a success flag, a message and the request list; RequestManager parses
 * into its own nested class of the same name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RequestResponse
{
    public bool success;

    public string message;

    public List<SongRequest> requests;
}
