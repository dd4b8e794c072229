using System;
using UnityEngine;

[Serializable]
public class SRUploadData
{
    // Pfad zur Datei

    public string imagePath;

    // welche Station
    public int stationID;

    // optionaler Kommentar
    public string comment;
}
