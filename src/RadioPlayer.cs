/*
 * Plays internet radio streams and keeps a user list of stations in a semicolon-separated file
 * under persistentDataPath. Before it plays or saves a station, ResolveMetadata sends a HEAD
 * request and reads the icy-* response headers; StreamAudio then streams the URL as MPEG audio.
 * The stations list is the in-memory copy: every change is written by SaveStations, which first
 * copies the file to a backup, and the rows are rebuilt by RefreshStationList, whose buttons refer
 * to stations by list index. Import, export and restore copy whole files and then reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SFB;

using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RadioPlayer : MonoBehaviour
{
    /// <summary>
    /// One station row; ToLine and FromLine use the sixteen columns named in HEADER.
    /// </summary>
    [Serializable]
    public class RadioStation
    {
        public string Alias;
        public string Url;

        public string StationName;
        public string Genre;
        public int Bitrate;
        public string Description;

        /// <summary>
        /// Writes the fixed values "MP3" for both formats, "0" for rating, chunk size and buffer
        /// size, and empty strings for the remaining columns, so the column positions match HEADER.
        /// </summary>
        public string ToLine()
        {
            return string.Join(";", new object[]
            {
                Clean(Alias),
                Url,
                "MP3",
                "MP3",
                Clean(StationName),
                Clean(Genre),
                Bitrate,
                "0",
                Clean(Description),
                "",
                "0",
                "0",
                "",
                "",
                "",
                ""
            });
        }

        /// <summary>
        /// Reads only columns 0, 1, 4, 5, 6 and 8; a short line gets empty strings for missing
        /// columns and bitrate 0.
        /// </summary>
        public static RadioStation FromLine(string line)
        {
            string[] parts = line.Split(';');

            return new RadioStation
            {
                Alias = Get(parts, 0),
                Url = Get(parts, 1),
                StationName = Get(parts, 4),
                Genre = Get(parts, 5),
                Bitrate = ParseInt(Get(parts, 6)),
                Description = Get(parts, 8)
            };
        }

        // A ';' or a line break inside a value would split the saved line on reload.
        static string Clean(string value)
        {
            // A null value stays null, and string.Join writes a null element as an empty field.
            return value?.Replace(';', ',').Replace('\r', ' ').Replace('\n', ' ');
        }

        static string Get(string[] arr, int index)
        {
            return index < arr.Length ? arr[index] : "";
        }

        static int ParseInt(string value)
        {
            // TryParse leaves 0 when the text is empty or not a number.
            int.TryParse(value, out int result);
            return result;
        }
    }

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    [Header("Input")]
    [SerializeField] private TMP_InputField aliasInput;
    [SerializeField] private TMP_InputField streamUrlInput;

    [Header("Status")]
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private TMP_Text stationInfoText;

    [Header("Station List")]
    [SerializeField] private Transform stationListParent;
    [SerializeField] private GameObject stationRowPrefab;

    [Header("Alternating Colors")]
    [SerializeField] private Color primaryColor = new Color(0.18f, 0.18f, 0.18f);
    [SerializeField] private Color secondaryColor = new Color(0.26f, 0.26f, 0.26f);

    private string filePath;
    private string backupFilePath;
    /// <summary>
    /// Kept so that starting another stream or stopping disposes the previous request.
    /// </summary>
    private UnityWebRequest streamRequest;

    private readonly List<RadioStation> stations =
        new List<RadioStation>();

    const string HEADER =
        "Name;Url;DataFormat;AudioFormat;Station;Genres;Bitrate;Rating;Description;ExcludeCodec;ChunkSize;BufferSize;IconUrl;City;Country;Language";

    /// <summary>
    /// Both paths must be set before the file helpers and LoadStations run.
    /// </summary>
    void Start()
    {
        filePath = Path.Combine(
            Application.persistentDataPath,
            "ownstations.txt");

        backupFilePath = Path.Combine(
            Application.persistentDataPath,
            "ownstations_backup.txt");

        CreateFileIfMissing();

        LoadStations();
        RefreshStationList();

        statusText.text = "Ready";
    }

    // =========================
    // PLAYBACK
    // =========================

    public void PlayEnteredStream()
    {
        string url = streamUrlInput.text.Trim();

        if (string.IsNullOrEmpty(url))
        {
            statusText.text = "Enter URL";
            return;
        }

        // Stops any earlier resolve or stream still running on this component, and also any
        // SaveRoutine in progress.
        StopAllCoroutines();
        StartCoroutine(ResolveMetadataAndPlay(url));
    }

    public void PlaySavedStation(int index)
    {
        if (index < 0 || index >= stations.Count)
            return;

        StopAllCoroutines();
        StartCoroutine(ResolveMetadataAndPlay(stations[index].Url));
    }

    /// <summary>
    /// Metadata comes first; a failed HEAD request still leads to streaming, with empty info
    /// fields.
    /// </summary>
    IEnumerator ResolveMetadataAndPlay(string url)
    {
        yield return StartCoroutine(
            ResolveMetadata(url, (station, genre, bitrate, description) =>
            {
                stationInfoText.text =
                    $"Station: {station}\nGenre: {genre}\nBitrate: {bitrate}\n{description}";
            }));

        yield return StartCoroutine(StreamAudio(url));
    }

    IEnumerator StreamAudio(string url)
    {
        statusText.text = "Connecting...";

        streamRequest?.Dispose();

        UnityWebRequest request = streamRequest =
            UnityWebRequestMultimedia.GetAudioClip(
                url, AudioType.MPEG);

        ((DownloadHandlerAudioClip)
            request.downloadHandler).streamAudio = true;

        // The request is not awaited: the loop below polls it, because a live stream never
        // completes.
        request.SendWebRequest();

        // An internet radio stream never ends: its clip is taken once the first data has come.
        while (!request.isDone && request.downloadedBytes < 1024)
            yield return null;

        // Reaching the byte threshold counts as connected, so only a request that has already
        // finished can be reported as failed.
        if (request.isDone && request.result != UnityWebRequest.Result.Success)
        {
            statusText.text = "Failed";
            Debug.LogError(request.error);
            yield break;
        }

        AudioClip clip =
            ((DownloadHandlerAudioClip)request.downloadHandler).audioClip;

        // The old clip is stopped before the new clip replaces it.
        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();

        statusText.text = "Playing";
    }

    public void StopRadio()
    {
        StopAllCoroutines();

        streamRequest?.Dispose();
        audioSource.Stop();
        statusText.text = "Stopped";
    }

    // =========================
    // SAVE / DELETE
    // =========================

    public void SaveCurrentStream()
    {
        string url = streamUrlInput.text.Trim();

        if (string.IsNullOrEmpty(url))
        {
            statusText.text = "No URL";
            return;
        }

        StartCoroutine(SaveRoutine(url));
    }

    IEnumerator SaveRoutine(string url)
    {
        string stationName = "";
        string genre = "";
        int bitrate = 0;
        string description = "";

        yield return StartCoroutine(
            ResolveMetadata(url,
                (s, g, b, d) =>
                {
                    stationName = s;
                    genre = g;
                    bitrate = b;
                    description = d;
                }));

        // The name falls back from the alias field to the stream's icy-name and then to the URL;
        // duplicate URLs are accepted.
        string alias = aliasInput.text.Trim();

        if (string.IsNullOrWhiteSpace(alias))
        {
            alias = !string.IsNullOrWhiteSpace(stationName)
                ? stationName
                : url;
        }

        stations.Add(new RadioStation
        {
            Alias = alias,
            Url = url,
            StationName = stationName,
            Genre = genre,
            Bitrate = bitrate,
            Description = description
        });

        SaveStations();
        RefreshStationList();

        statusText.text = "Saved";
    }

    /// <summary>
    /// The index is a list position; rebuilding the rows afterward gives each remaining row its new
    /// index.
    /// </summary>
    public void DeleteStation(int index)
    {
        if (index < 0 || index >= stations.Count)
            return;

        stations.RemoveAt(index);

        SaveStations();
        RefreshStationList();

        statusText.text = "Deleted";
    }

    // =========================
    // METADATA
    // =========================

    IEnumerator ResolveMetadata(
        string url,
        Action<string, string, int, string> callback)
    {
        using UnityWebRequest request =
            UnityWebRequest.Head(url);

        // Asks the server to send its ICY metadata headers.
        request.SetRequestHeader("Icy-MetaData", "1");

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            // Callers get empty values on failure and continue as if no metadata existed.
            callback?.Invoke("", "", 0, "");
            yield break;
        }

        string station =
            request.GetResponseHeader("icy-name");

        string genre =
            request.GetResponseHeader("icy-genre");

        string bitrateText =
            request.GetResponseHeader("icy-br");

        string description =
            request.GetResponseHeader("icy-description");

        // An absent or non-numeric icy-br header leaves the bitrate at 0.
        int.TryParse(bitrateText, out int bitrate);

        callback?.Invoke(
            station,
            genre,
            bitrate,
            description);
    }

    // =========================
    // FILE
    // =========================

    void CreateFileIfMissing()
    {
        // A new file holds only the header line.
        if (!File.Exists(filePath))
        {
            File.WriteAllText(
                filePath,
                HEADER + Environment.NewLine);
        }
    }

    void CreateBackup()
    {
        if (!File.Exists(filePath))
            return;

        // Only one backup exists, overwritten before every save and import, so after two saves it
        // holds the list as it was before the second save.
        File.Copy(filePath, backupFilePath, true);
    }

    /// <summary>
    /// The whole file is rewritten from the list, so file order matches list and row order.
    /// </summary>
    void SaveStations()
    {
        CreateBackup();

        List<string> lines = new List<string>();

        lines.Add(HEADER);

        foreach (RadioStation s in stations)
            lines.Add(s.ToLine());

        File.WriteAllLines(filePath, lines);
    }

    void LoadStations()
    {
        stations.Clear();

        if (!File.Exists(filePath))
            return;

        string[] lines = File.ReadAllLines(filePath);

        for (int i = 1; i < lines.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
                continue;

            stations.Add(RadioStation.FromLine(lines[i]));
        }
    }

    public void ExportStations()
    {
        string path = StandaloneFileBrowser.SaveFilePanel(
            "Export Stations",
            "",
            "ownstations",
            "txt");

        if (string.IsNullOrEmpty(path))
            return;

        // Copies the file on disk, which matches the list because every change is saved
        // immediately.
        File.Copy(filePath, path, true);

        statusText.text = "Stations exported";
    }

    public void ImportStations()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel(
            "Import Stations",
            "",
            "txt",
            false);

        // A cancelled dialog yields no path, and nothing changes.
        if (paths == null ||
            paths.Length == 0 ||
            string.IsNullOrEmpty(paths[0]))
            return;

        // The current file is backed up first, so RestoreBackup can undo the import.
        CreateBackup();

        File.Copy(paths[0], filePath, true);

        LoadStations();
        RefreshStationList();

        statusText.text = "Stations imported";
    }

    public void RestoreBackup()
    {
        if (!File.Exists(backupFilePath))
        {
            statusText.text = "No backup found";
            return;
        }

        // The current file is replaced without a backup of its own, and the backup file is left in
        // place.
        File.Copy(backupFilePath, filePath, true);

        LoadStations();
        RefreshStationList();

        statusText.text = "Backup restored";
    }

    // =========================
    // UI
    // =========================

    void RefreshStationList()
    {
        // Destroy takes effect at the end of the frame, so the old rows vanish after the new ones
        // are added.
        foreach (Transform child in stationListParent)
            Destroy(child.gameObject);

        for (int i = 0; i < stations.Count; i++)
        {
            // Copied so each row's closures keep their own index rather than the loop's final
            // value.
            int index = i;

            GameObject row = Instantiate(
                stationRowPrefab,
                stationListParent);

            // The row prefab needs children named StationNameText, PlayButton and DeleteButton
            // that carry these components, or Find and GetComponent fail here.
            TMP_Text nameText =
                row.transform.Find("StationNameText")
                  .GetComponent<TMP_Text>();

            Button playButton =
                row.transform.Find("PlayButton")
                  .GetComponent<Button>();

            Button deleteButton =
                row.transform.Find("DeleteButton")
                  .GetComponent<Button>();

            Image background = row.GetComponent<Image>();

            nameText.text = stations[i].Alias;

            if (background != null)
            {
                // Even rows use primaryColor and odd rows secondaryColor, so row 0 is primary and
                // row 1 is secondary.
                background.color =
                    i % 2 == 0
                    ? primaryColor
                    : secondaryColor;
            }

            playButton.onClick.RemoveAllListeners();
            playButton.onClick.AddListener(() =>
            {
                PlaySavedStation(index);
            });

            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(() =>
            {
                DeleteStation(index);
            });
        }
    }
}
