/*
 * JSON envelope for a station image list, holding a success flag, a message and the images, which
 * JsonUtility fills by field name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SRImageResponse
{
    //////////////////////////////////////////////////////////////////////
    // Status

    public bool success;

    public string message;

    //////////////////////////////////////////////////////////////////////
    // Liste

    public List<SRImageData> images =
        new List<SRImageData>();
}
