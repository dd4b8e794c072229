/*
 * Keeps one persistent registry of SRImageGallery objects and finds them by StationID. Awake
 * destroys any second copy, stores itself in Instance, survives scene loads, and registers the
 * galleries already in the scene. Later galleries can be added with RegisterGallery and removed
 * with UnregisterGallery. Refresh calls go to each registered gallery and skip entries whose
 * objects have been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SRGalleryManager : MonoBehaviour
{
    public static SRGalleryManager Instance;

    private readonly List<SRImageGallery> galleries =
        new List<SRImageGallery>();

    private void Awake()
    {
        // A later copy destroys its whole GameObject and returns before registering anything.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);

        RegisterExistingGalleries();
    }

    private void RegisterExistingGalleries()
    {
        SRImageGallery[] found =
            FindObjectsByType<SRImageGallery>(
                FindObjectsSortMode.None
            );

        foreach (SRImageGallery gallery in found)
        {
            RegisterGallery(gallery);
        }
    }

    public void RegisterGallery(SRImageGallery gallery)
    {
        if (gallery == null)
            return;

        // Duplicate registrations are ignored, so each gallery appears once and is refreshed once
        // per call.
        if (galleries.Contains(gallery))
            return;

        galleries.Add(gallery);
    }

    public void UnregisterGallery(
        SRImageGallery gallery
    )
    {
        if (gallery == null)
            return;

        galleries.Remove(gallery);
    }

    public void RefreshStation(int stationID)
    {
        foreach (SRImageGallery gallery in galleries)
        {
            if (gallery == null)
                continue;

            if (gallery.StationID == stationID)
            {
                gallery.Refresh();
            }
        }
    }

    public void RefreshAll()
    {
        foreach (SRImageGallery gallery in galleries)
        {
            if (gallery == null)
                continue;

            gallery.Refresh();
        }
    }

    /// <summary>
    /// Returns the first registered gallery with that StationID, in registration order, or null if
    /// none matches.
    /// </summary>
    public SRImageGallery GetGallery(int stationID)
    {
        foreach (SRImageGallery gallery in galleries)
        {
            if (gallery == null)
                continue;

            if (gallery.StationID == stationID)
            {
                return gallery;
            }
        }

        return null;
    }

    public bool HasGallery(int stationID)
    {
        return GetGallery(stationID) != null;
    }

    public int GalleryCount
    {
        get { return galleries.Count; }
    }
}
