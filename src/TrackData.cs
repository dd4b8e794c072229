/*
 * Holds a track's file path, plus its file name without the extension as the display name.
 */
using System;
using System.IO;

[Serializable]
public class TrackData
{
    public string FilePath;
    public string TrackName;

    public TrackData(string filePath)
    {
        FilePath = filePath;
        TrackName = Path.GetFileNameWithoutExtension(filePath);
    }
}
