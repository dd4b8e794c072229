/*
 * Loads textures by URL through three tiers: an in-memory dictionary, a file under the persistent
 * data path named by an MD5 hash of the URL, and an HTTP download. A single instance survives
 * scene loads, and callers reach it through the static Instance. Each load runs as a coroutine on
 * this component and passes the texture to the callback. A disk hit is copied into memory, and a
 * download is stored in whichever tiers are enabled.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class SRImageCache : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy their own GameObject in Awake.
    /// </summary>
    public static SRImageCache Instance;

    [Header("Cache")]
    [SerializeField]
    private bool useMemoryCache = true;
    [SerializeField]
    private bool useDiskCache = true;
    [SerializeField]
    private string cacheFolder = "ImageCache";
    [SerializeField]
    private bool debugLog = true;

    /// <summary>
    /// Keyed by the exact URL string, so URLs that differ only in query text get separate entries.
    /// </summary>
    private readonly Dictionary<string, Texture2D> memoryCache = new Dictionary<string, Texture2D>();

    private string CachePath
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, cacheFolder);
        }
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
    
        Instance = this;
        DontDestroyOnLoad(gameObject);
    
        // Created up front so the write after a download has a folder to go into.
        if (!Directory.Exists(CachePath))
        {
            Directory.CreateDirectory(CachePath);
        }
    }

    //////////////////////////////////////////////////////////////////////

    public void LoadTexture(string url, Action<Texture2D> callback)
    {
        // Unity runs the coroutine up to its first yield before this returns, so memory and disk
        // hits invoke the callback before LoadTexture returns.
        StartCoroutine(LoadRoutine(url, callback));
    }

    private IEnumerator LoadRoutine(string url, Action<Texture2D> callback)
    {
        if (useMemoryCache && memoryCache.TryGetValue(url, out Texture2D texture))
        {
            if (debugLog)
            {
                Debug.Log("Memory Cache: " + url);
            }
            callback?.Invoke(texture);
            yield break;
        }
    
        string fileName = GetCacheFileName(url);
        string localPath = Path.Combine(CachePath, fileName);
    
        if (useDiskCache && File.Exists(localPath))
        {
            if (debugLog)
            {
                Debug.Log("Disk Cache: " + localPath);
            }
    
            byte[] bytes = File.ReadAllBytes(localPath);
    
            // LoadImage replaces the 2x2 size with the decoded image's own dimensions.
            texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(bytes);
    
            if (useMemoryCache)
            {
                memoryCache[url] = texture;
            }
    
            callback?.Invoke(texture);
            yield break;
        }
    
        if (debugLog)
        {
            Debug.Log("Download: " + url);
        }
    
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
    
        // On failure only the error is logged, and the callback is not invoked.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(request.error);
            yield break;
        }
    
        byte[] downloadedBytes = request.downloadHandler.data;
    
        texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        texture.LoadImage(downloadedBytes);
    
        if (useMemoryCache)
        {
            memoryCache[url] = texture;
        }
    
        if (useDiskCache)
        {
            // The raw downloaded bytes are saved, so a later disk hit decodes the same file
            // format.
            File.WriteAllBytes(localPath, downloadedBytes);
        }
    
        callback?.Invoke(texture);
    }

    //////////////////////////////////////////////////////////////////////

    private string GetCacheFileName(string url)
    {
        // Example: a URL whose path ends in /a.png maps to 32 uppercase hex characters from the
        // 16-byte hash plus .png, and a path without an extension gets .img. new Uri throws on a
        // relative URL.
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(
                Encoding.UTF8.GetBytes(url)
            );
    
            StringBuilder sb = new StringBuilder();
    
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("X2"));
            }
    
            string extension = Path.GetExtension(
                new Uri(url).AbsolutePath
            );
    
            if (string.IsNullOrEmpty(extension))
            {
                extension = ".img";
            }
    
            return sb + extension;
        }
    }

    //////////////////////////////////////////////////////////////////////

    public void ClearMemory()
    {
        memoryCache.Clear();
    }

    public void ClearDisk()
    {
        if (Directory.Exists(CachePath))
        {
            // Removes the folder recursively, then recreates it empty so later downloads can still
            // be written.
            Directory.Delete(CachePath, true);
        }
    
        Directory.CreateDirectory(CachePath);
    }

    public void ClearAll()
    {
        ClearMemory();
        ClearDisk();
    }
}
