/*
 * The shape of the stations reply read by JsonUtility: a success flag, a message and the list of
 * stations.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SRStationResponse
{
    public bool success;
    public string message;

    public List<SRStationData> stations = new List<SRStationData>();
}
