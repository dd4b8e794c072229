/*
 * Keeps a local copy of a remote text database and gives the local and remote locations for cached
 * images and videos. On Awake it creates the Images and Videos folders under the persistent data
 * path. If no local database exists yet, it seeds one from StreamingAssets. On Start it downloads
 * the current database, overwrites the local file and raises the static DatabaseUpdated event so
 * readers can reload. Readers get the lines through LoadDatabaseLines, and media helpers use the
 * Build*Url and GetCached*Path pairs, which use the same file name for the remote and the local
 * copy.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class ContentCache : MonoBehaviour
{
    [Header("Remote Content")]
    [SerializeField]
    private string baseUrl = "https://content-server.example/content/";

    [SerializeField]
    private string databaseFile = "weekdays.txt";

    [SerializeField]
    private float timeoutSeconds = 10f;

    /// <summary>
    /// Static so subscribers can attach without a reference to the instance; it is raised only
    /// after the downloaded text was written successfully.
    /// </summary>
    public static event System.Action DatabaseUpdated;

    public string BaseUrl
    {
        get { return baseUrl; }
    }

    public string LocalDatabasePath
    {
        get
        {
            return Path.Combine(
                Application.persistentDataPath,
                databaseFile
            );
        }
    }

    public string LocalImagesPath
    {
        get
        {
            return Path.Combine(
                Application.persistentDataPath,
                "Images"
            );
        }
    }

    public string LocalVideosPath
    {
        get
        {
            return Path.Combine(
                Application.persistentDataPath,
                "Videos"
            );
        }
    }

    /// <summary>
    /// Runs before Start, so a database seeded here is on disk before the update download begins.
    /// </summary>
    private void Awake()
    {
        EnsureDirectories();
        EnsureInitialDatabase();
    }

    private void Start()
    {
        StartCoroutine(UpdateDatabaseInBackground());
    }

    private void EnsureDirectories()
    {
        if (!Directory.Exists(LocalImagesPath))
        {
            Directory.CreateDirectory(LocalImagesPath);
        }

        if (!Directory.Exists(LocalVideosPath))
        {
            Directory.CreateDirectory(LocalVideosPath);
        }
    }

    private void EnsureInitialDatabase()
    {
        // An existing local file, whether seeded or downloaded earlier, is kept; only the download
        // started in Start replaces it.
        if (File.Exists(LocalDatabasePath))
        {
            return;
        }

        string fallback = Path.Combine(
            Application.streamingAssetsPath,
            databaseFile
        );

        if (!File.Exists(fallback))
        {
            Debug.LogWarning(
                "No fallback weekdays.txt found."
            );

            return;
        }

        try
        {
            File.Copy(
                fallback,
                LocalDatabasePath,
                true
            );

            Debug.Log(
                "Initial database copied from StreamingAssets."
            );
        }
        catch (System.Exception e)
        {
            Debug.LogError(
                "Failed copying fallback database:\n" + e
            );
        }
    }

    public string[] LoadDatabaseLines()
    {
        if (!File.Exists(LocalDatabasePath))
        {
            // Returns an empty array rather than null when nothing is cached, so callers only need
            // to check Length.
            return System.Array.Empty<string>();
        }

        return File.ReadAllLines(
            LocalDatabasePath
        );
    }

    private IEnumerator UpdateDatabaseInBackground()
    {
        // TrimEnd means a base URL written with or without a trailing slash gives exactly one
        // separator: "base/" and "base" both become "base/weekdays.txt".
        string url =
            baseUrl.TrimEnd('/') +
            "/" +
            databaseFile;

        using (UnityWebRequest request =
               UnityWebRequest.Get(url))
        {
            // The request timeout takes whole seconds, so the float setting is rounded: 10.4
            // becomes 10.
            request.timeout = Mathf.RoundToInt(
                timeoutSeconds
            );

            yield return request.SendWebRequest();

            // On any failure the local file is left as it was and DatabaseUpdated is not raised,
            // so the seeded or older copy stays in use.
            if (request.result !=
                UnityWebRequest.Result.Success)
            {
                Debug.Log(
                    "Database update skipped:\n" +
                    request.error
                );

                yield break;
            }

            try
            {
                // The whole response body replaces the file in one write; exceptions are logged
                // rather than rethrown, so the coroutine ends without raising the event.
                File.WriteAllText(
                    LocalDatabasePath,
                    request.downloadHandler.text
                );

                Debug.Log(
                    "Weekday database updated."
                );

                DatabaseUpdated?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogError(
                    "Failed saving database:\n" + e
                );
            }
        }
    }

    public string BuildImageUrl(
        string imageFile
    )
    {
        // Remote media live under "images/" below the base, while the local copy keeps the same
        // file name in the Images folder.
        return
            baseUrl.TrimEnd('/') +
            "/images/" +
            imageFile;
    }

    public string BuildVideoUrl(
        string videoFile
    )
    {
        return
            baseUrl.TrimEnd('/') +
            "/videos/" +
            videoFile;
    }

    public string GetCachedImagePath(
        string imageFile
    )
    {
        return Path.Combine(
            LocalImagesPath,
            imageFile
        );
    }

    public string GetCachedVideoPath(
        string videoFile
    )
    {
        return Path.Combine(
            LocalVideosPath,
            videoFile
        );
    }
}
