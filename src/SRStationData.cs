/*
 * Serializable pair of a station's numeric id and its name.
 */
using System;

[Serializable]
public class SRStationData
{
    public int id;
    public string name;
}
