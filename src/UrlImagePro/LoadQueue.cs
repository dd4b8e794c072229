/*
 * Loads images for UrlImage components from absolute URLs, running only one file or network load
 * at a time. Decoded sprites are kept in memory, keyed by the proxied URL, and raw bytes are kept
 * in files under the persistent data path, named by a hash of that URL. SetPath lazily creates one
 * hidden LoadQueue GameObject and passes requests to LoadUrl. A request arriving while a load is
 * busy is queued, and Update drains the queue once the busy flag clears. A UrlImage may change or
 * clear its path while waiting, so each stage re-checks that the image still wants this URL and
 * drops the result if not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace UrlImagePro
{
    public class LoadQueue : MonoBehaviour
    {
        #region private Fields
        static LoadQueue _instance;
        /// <summary>
        /// The image itself is stored, not its URL, so Update loads whatever path the image holds
        /// when it is dequeued; LoadUrl queues an image at most once.
        /// </summary>
        readonly Queue<UrlImage> _loadQueue = new Queue<UrlImage>();
        readonly Dictionary<string, CacheEntry> _memoryCache = new Dictionary<string, CacheEntry>();

        /// <summary>
        /// True while a file or network load runs. File loads clear it before returning, network
        /// loads clear it in the completion callback, and synchronous failures clear it in the
        /// catch.
        /// </summary>
        bool _isBusy;
        #endregion

        #region public methods
        public static void SetPath(UrlImage urlImage, string path)
        {
            if (_instance == null)
            {
                _instance = new GameObject("UrlImage LoadQueue").AddComponent<LoadQueue>();

                if (!Directory.Exists(CacheFolder))
                {
                    Directory.CreateDirectory(CacheFolder);
                }
            }

            _instance.Add(urlImage, path);
        }



        /// <summary>
        /// Dequeues Count items once each and re-enqueues every one that differs, so all
        /// occurrences of the image are removed and the rest keep their order. A download already
        /// in flight is not stopped; its callback drops the result only if the image's path has
        /// since changed or been cleared, as UrlImage.Cancel does.
        /// </summary>
        public static void Cancel(UrlImage urlImage)
        {
            if (_instance == null)
            {
                return;
            }

            for (int i = _instance._loadQueue.Count; i > 0; i--)
            {
                var queued = _instance._loadQueue.Dequeue();
                if (queued != urlImage)
                {
                    _instance._loadQueue.Enqueue(queued);
                }
            }
        }

        /// <summary>
        /// Sprites already in memory stay; the download callback recreates the folder before its
        /// next write.
        /// </summary>
        public static void ClearFileCache()
        {
            if (Directory.Exists(CacheFolder))
            {
                Directory.Delete(CacheFolder, true);
            }
        }

        public static void ClearMemoryCache()
        {
            if (_instance == null)
            {
                return;
            }

            foreach (var memoryCache in _instance._memoryCache.Values)
            {
                if (memoryCache.Sprite != null)
                {
                    Destroy(memoryCache.Sprite);
                }

                if (memoryCache.Texture != null)
                {
                    Destroy(memoryCache.Texture);
                }
            }

            _instance._memoryCache.Clear();
        }

        public static void CleanUp()
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        void Add(UrlImage urlImage, string path)
        {
            LoadUrl(urlImage, path);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Memory hits and file loads finish synchronously and leave _isBusy false, so several
        /// queued images can load in one frame. A network request sets the flag and stops the loop
        /// until its callback clears it. A malformed path throws out of Update, and that image,
        /// already dequeued, is not retried.
        /// </summary>
        private void Update()
        {
            while (!_isBusy && _loadQueue.TryDequeue(out var queued))
            {
                if (queued.Path == null)
                {
                    continue;
                }

                Log("Dequeuing " + queued.Path);
                LoadUrl(queued, ProxiedPath(queued));
            }
        }

        private void LoadUrl(UrlImage urlImage, string path)
        {
            // Returns true and clears _isBusy when this load is stale. That is when the queue or
            // the image has been destroyed (Unity's == treats destroyed objects as null), or when
            // the image's proxied path no longer equals the path being loaded. It is re-run after
            // each step that takes time, so a result for an old path is never applied.
            bool Check()
            {
                if (this == null || urlImage == null || ProxiedPath(urlImage) != path)
                {
                    _isBusy = false;
                    return true;
                }
                return false;
            }

            if (Check())
            {
                return;
            }

            // Checked before any cache lookup, so a null or relative path throws
            // UriFormatException to the caller instead of being queued.
            if (!Uri.IsWellFormedUriString(path, UriKind.Absolute))
            {
                throw new UriFormatException(nameof(path));
            }

            if (_memoryCache.TryGetValue(path, out var memoryEntry))
            {
                Log("From memory " + path);
                urlImage.ApplySprite(memoryEntry.Sprite);
                return;
            }

            if (_isBusy)
            {
                if (!_loadQueue.Contains(urlImage))
                {
                    Log("Load queue " + path);
                    _loadQueue.Enqueue(urlImage);
                }
            }
            else
            {
                _isBusy = true;
                try
                {
                    if (Check())
                    {
                        return;
                    }

                    // The hash may be negative, which gives a file name starting with a minus
                    // sign; the same URL always maps to the same file.
                    var cachedFilePath = CacheFolder + StableStringHash(path);
                    if (File.Exists(cachedFilePath))
                    {
                        Log("From file " + path);

                        var fileData = File.ReadAllBytes(cachedFilePath);
                        if (Check())
                        {
                            return;
                        }

                        // _isBusy is cleared only after SetData, so an exception from reading or
                        // decoding reaches the catch, which clears it.
                        SetData(fileData, urlImage, path);
                        _isBusy = false;
                        return;
                    }

                    Log("requesting " + path);
                    var unityWebRequest = UnityWebRequest.Get(path);
                    // cachedFilePath, path and urlImage are captured, so Check compares against
                    // the image's path at completion time, not at request time.
                    unityWebRequest.SendWebRequest().completed += p =>
                    {
                        try
                        {
                            Log("result:" + unityWebRequest.result);
                            if (unityWebRequest.result == UnityWebRequest.Result.Success)
                            {
                                var data = unityWebRequest.downloadHandler.data;
                                if (Check())
                                {
                                    return;
                                }
                                Log("writing cache " + path);

                                if (!Directory.Exists(CacheFolder))
                                {
                                    Directory.CreateDirectory(CacheFolder);
                                }

                                File.WriteAllBytes(cachedFilePath, data);
                                Log("From network " + path);

                                SetData(data, urlImage, path);
                            }
                            else if (!Check())
                            {
                                urlImage.Cancel();
                            }
                        }
                        finally
                        {
                            // Cleared whatever the callback does (a cache file that can't be written throws).
                            _isBusy = false;
                            unityWebRequest.Dispose();
                        }
                    };

                }
                catch (Exception ex)
                {
                    // Only failures raised synchronously in the try land here, such as reading the
                    // cache file, decoding, or starting the request; exceptions inside the
                    // callback do not.
                    Debug.LogError("failed to load " + path);
                    Debug.LogException(ex);
                    _isBusy = false;

                    if (!Check())
                    {
                        urlImage.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Check compares this with the URL being loaded, so a UrlProxy that returned different
        /// strings for the same input would make every load look stale.
        /// </summary>
        static string ProxiedPath(UrlImage urlImage)
        {
            return UrlImage.UrlProxy != null && urlImage.Path != null ? UrlImage.UrlProxy(urlImage.Path) : urlImage.Path;
        }

        private void Log(string msg)
        {
            if (UrlImage.LogsEnabled)
            {
                Debug.Log("[UrlImage]" + msg);
            }
        }

        /// <summary>
        /// Creates the entry and a 2x2 placeholder texture on first use; LoadImage then resizes
        /// that texture to the decoded image. The old sprite is destroyed because it was built for
        /// the previous size. The new sprite covers the whole texture, with its pivot at the
        /// bottom-left corner.
        /// </summary>
        void SetData(byte[] data, UrlImage urlImage, string path)
        {
            if (!_memoryCache.TryGetValue(path, out var cacheEntry))
            {
                cacheEntry = new CacheEntry();
                _memoryCache[path] = cacheEntry;
            }

            if (cacheEntry.Texture == null)
            {
                cacheEntry.Texture = new Texture2D(2, 2);

            }

            cacheEntry.Texture.LoadImage(data);

            if (cacheEntry.Sprite != null)
            {
                Destroy(cacheEntry.Sprite);
            }

            cacheEntry.Sprite = Sprite.Create(cacheEntry.Texture, new Rect(0, 0, cacheEntry.Texture.width, cacheEntry.Texture.height),
                new Vector2(0, 0));
            cacheEntry.Sprite.name = path;

            urlImage.ApplySprite(cacheEntry.Sprite);
        }

        /// <summary>
        /// Mixes characters into two hashes, each step multiplying by 33 and xoring: hash1 takes
        /// even indices and hash2 odd ones. This gives the same file name on every run, which
        /// string.GetHashCode does not promise. For "abc", 'a' goes into hash1 and 'b' into hash2;
        /// then 'c' goes into hash1 and the loop stops because it was the last character. The
        /// arithmetic wraps on overflow, so the result can be negative.
        /// </summary>
        static int StableStringHash(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            int hash1 = 352654597;
            int hash2 = hash1;
            for (int i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1)
                {
                    break;
                }
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + hash2 * 1566083941;
        }
        #endregion

        #region private Properties
        static string CacheFolder { get { return Application.persistentDataPath + @"/UrlImageCache/"; } }
        #endregion
        /// <summary>
        /// Outside play mode the cleanup is skipped, because Object.Destroy is not allowed in edit
        /// mode.
        /// </summary>
        private void OnDestroy()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            foreach (var memoryCache in _memoryCache.Values)
            {
                if (memoryCache.Sprite != null)
                {
                    Destroy(memoryCache.Sprite);
                }

                if (memoryCache.Texture != null)
                {
                    Destroy(memoryCache.Texture);
                }
            }

            _memoryCache.Clear();
        }

    }

    /// <summary>
    /// One URL's texture and the sprite built on it; SetData reuses the texture and replaces the
    /// sprite.
    /// </summary>
    class CacheEntry
    {
        public Texture2D Texture;
        public Sprite Sprite;
    }
}
