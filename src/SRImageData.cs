/*
 * Serializable record for one uploaded image as the server returns it. Field names are in
 * snake_case so that JsonUtility can match them to the JSON keys by name.
 */
using System;

[Serializable]
public class SRImageData
{
    //////////////////////////////////////////////////////////////////////
    // Database ID

    public int id;

    //////////////////////////////////////////////////////////////////////
    // Client Data

    public string owner_client_id;

    public string owner_display_name;

    //////////////////////////////////////////////////////////////////////
    // Station Information

    public int station_id;

    public string station_name;

    //////////////////////////////////////////////////////////////////////
    // File Information

    public string filename;

    public string original_filename;

    public string file_extension;

    public string mime_type;
    
    public int file_size;

    //////////////////////////////////////////////////////////////////////
    // Image Information

    public int width;

    public int height;

    public string hash;

    //////////////////////////////////////////////////////////////////////
    // URLs

    public string image_url;

    /// <summary>
    /// SRImageThumbnail passes thumbnail_url to SRImageCache, which uses the URL as its memory key
    /// and hashes it for the disk file name.
    /// </summary>
    public string thumbnail_url;

    //////////////////////////////////////////////////////////////////////
    // Optional Information

    public string comment;

    /// <summary>
    /// Kept as the raw string from the JSON; nothing here parses it.
    /// </summary>
    public string created_at;
}
