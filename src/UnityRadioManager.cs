/*
 * Streams internet radio into an AudioSource and keeps stations, favorites and the last played URL
 * in a JSON file under persistentDataPath. Awake sets up the AudioSource and loads the file, and
 * Start plays the last station or else the default URL. Play stops any current stream, then
 * records and saves the URL before starting the Stream coroutine. That coroutine requests streamed
 * MPEG audio, starts playback once data arrives, and reconnects after reconnectDelay on an error
 * or when playback stops. Each change to stations or favorites writes the file at once.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class UnityRadioManager : MonoBehaviour
{
    [System.Serializable]
    public class Station
    {
        public string name;
        public string url;
    }

    [System.Serializable]
    public class RadioDB
    {
        public string lastStation;
        public List<Station> stations = new List<Station>();
        public List<Station> favorites = new List<Station>();
    }

    [Header("Default Station")]
    public string defaultStationURL;

    [Header("Settings")]
    public float reconnectDelay = 2f;
    public float volume = 1f;

    private AudioSource audioSource;
    private Coroutine streamRoutine;
    private UnityWebRequest request;
    private RadioDB db = new RadioDB();
    private string savePath;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = true;

        savePath = Path.Combine(Application.persistentDataPath, "radio_data.json");

        Load();
    }

    void Start()
    {
        string urlToPlay = string.IsNullOrEmpty(db.lastStation)
            ? defaultStationURL
            : db.lastStation;

        Play(urlToPlay);
    }

    // PLAY RADIO
    public void Play(string url)
    {
        Stop();

        // The URL is saved before connecting, so it is remembered even when the stream fails.
        db.lastStation = url;
        Save();

        streamRoutine = StartCoroutine(Stream(url));
    }

    IEnumerator Stream(string url)
    {
        while (true)
        {
            // The request is kept in a field so Stop can dispose it from outside the coroutine.
            using (request =
                   UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
            {
                request.timeout = 10;

                DownloadHandlerAudioClip handler =
                    (DownloadHandlerAudioClip)request.downloadHandler;

                // Streaming lets the clip play while data is still arriving.
                handler.streamAudio = true;

                request.SendWebRequest();

                // A live stream never ends: its clip is taken once the first data has come.
                while (!request.isDone && request.downloadedBytes < 1024)
                    yield return null;

                // The result is checked only when the request has finished. If 1024 bytes arrived
                // first, playback starts without this check.
                if (request.isDone && request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("Radio error: " + request.error);
                    yield return new WaitForSeconds(reconnectDelay);
                    // continue leaves the using block, which disposes the request, and skips the
                    // delay at the loop's end, so an error waits only once.
                    continue;
                }

                audioSource.clip = handler.audioClip;
                audioSource.volume = volume;
                audioSource.Play();

                // When playback stops, the using block disposes the request, and the loop waits
                // reconnectDelay before requesting again.
                while (audioSource.isPlaying)
                    yield return null;
            }

            yield return new WaitForSeconds(reconnectDelay);
        }
    }

    public void Stop()
    {
        // The coroutine is stopped first so it cannot reconnect; disposing the request then ends
        // the download.
        if (streamRoutine != null)
            StopCoroutine(streamRoutine);

        request?.Dispose();
        audioSource.Stop();
        audioSource.clip = null;
    }

    public void AddStation(string name, string url)
    {
        // Names are not checked for duplicates; PlayStation and AddToFavorites use the first
        // match.
        db.stations.Add(new Station
        {
            name = name,
            url = url
        });

        Save();
    }

    public void RemoveStation(string name)
    {
        // Every station with this name is removed, along with favorites of the same name.
        db.stations.RemoveAll(s => s.name == name);

        db.favorites.RemoveAll(f => f.name == name);

        Save();
    }

    public void PlayStation(string name)
    {
        Station s = db.stations.Find(x => x.name == name);

        if (s != null)
            Play(s.url);
    }

    // favorites

    public void AddToFavorites(string stationName)
    {
        Station s = db.stations.Find(x => x.name == stationName);

        if (s == null)
            return;

        bool exists = db.favorites.Exists(f => f.name == stationName);

        if (!exists)
        {
            // The favorite is a separate copy of the name and URL.
            db.favorites.Add(new Station
            {
                name = s.name,
                url = s.url
            });

            Save();
        }
    }

    public void RemoveFromFavorites(string stationName)
    {
        db.favorites.RemoveAll(f => f.name == stationName);

        Save();
    }

    public void PlayFavorite(int index)
    {
        // Favorites are indexed in the order they were added.
        if (index < 0 || index >= db.favorites.Count)
            return;

        Play(db.favorites[index].url);
    }

    public List<Station> GetFavorites()
    {
        // This is the live list, so changes made by callers reach db but are written to disk only
        // at the next Save.
        return db.favorites;
    }

    public List<Station> GetStations()
    {
        return db.stations;
    }

    // VOLUME 
    public void SetVolume(float v)
    {
        // For example, 1.5 becomes 1 and −0.2 becomes 0.
        volume = Mathf.Clamp01(v);
        audioSource.volume = volume;
    }

    // SAVE 
    void Save()
    {
        string json = JsonUtility.ToJson(db, true);
        // The whole file is overwritten on each save, as indented JSON.
        File.WriteAllText(savePath, json);
    }

    void Load()
    {
        if (!File.Exists(savePath))
        {
            // With no file, db is empty and Start falls back to defaultStationURL.
            db = new RadioDB();
            return;
        }

        string json = File.ReadAllText(savePath);
        db = JsonUtility.FromJson<RadioDB>(json);

        // These checks make sure both lists exist before Add, Find and RemoveAll are called on
        // them.
        if (db.stations == null)
            db.stations = new List<Station>();

        if (db.favorites == null)
            db.favorites = new List<Station>();
    }
}
