// Stand-in for Crosstales Radio's SimplePlayer (the asset is not available here): plays the stations of
// its list one at a time through the AudioSource on its object, the way the asset's own controls do
// (Play, Stop, Next, Previous), and raises OnStationChange when a station starts playing and
// OnStatusMessage with a localization term at each change of state.
using System.Collections;
using System.Collections.Generic;
using Crosstales.Radio.Model;
using UnityEngine;
using UnityEngine.Networking;

namespace Crosstales.Radio
{
    public delegate void StationChange(RadioStation newStation);

    public delegate void StatusMessage(string term);

    [RequireComponent(typeof(AudioSource))]
    public class SimplePlayer : MonoBehaviour
    {
        private const string Connecting = "Radio/Status/Connecting";
        private const string Playing = "Radio/Status/Playing";
        private const string Stopped = "Radio/Status/Stopped";
        private const string Failed = "Radio/Status/Error";

        [Tooltip("The stations to play, in order.")]
        public List<RadioStation> Stations = new List<RadioStation>();

        private AudioSource source;
        private Coroutine routine;
        private int index;

        public event StationChange OnStationChange;

        public event StatusMessage OnStatusMessage;

        /// <summary>The selected station; null when the list is empty.</summary>
        public RadioStation Station => Stations.Count == 0 ? null : Stations[Mathf.Clamp(index, 0, Stations.Count - 1)];

        /// <summary>True while a station is connecting or playing.</summary>
        public bool IsPlaying => routine != null;

        private void Awake()
        {
            source = GetComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = false;
        }

        private void OnDisable()
        {
            Halt();
        }

        /// <summary>Plays the selected station (again from its start when it is playing).</summary>
        public void Play()
        {
            RadioStation station = Station;
            if (station == null)
            {
                Debug.LogWarning("SimplePlayer: there is no station to play.");
                return;
            }
            Halt();
            routine = StartCoroutine(PlayStation(station));
        }

        public void Stop()
        {
            if (routine == null)
            {
                return;
            }
            Halt();
            Status(Stopped);
        }

        /// <summary>Selects the next station (after the last comes the first) and plays it.</summary>
        public void Next()
        {
            if (Stations.Count > 0)
            {
                index = (index + 1) % Stations.Count;
            }
            Play();
        }

        /// <summary>Selects the previous station (before the first comes the last) and plays it.</summary>
        public void Previous()
        {
            if (Stations.Count > 0)
            {
                index = (index - 1 + Stations.Count) % Stations.Count;
            }
            Play();
        }

        private IEnumerator PlayStation(RadioStation station)
        {
            Status(Connecting);
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(station.Url, AudioType.MPEG))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("SimplePlayer: '" + station.Name + "' could not be played: " + request.error);
                    routine = null;
                    Status(Failed);
                    yield break;
                }
                source.clip = DownloadHandlerAudioClip.GetContent(request);
                source.Play();
            }
            Status(Playing);
            OnStationChange?.Invoke(station);
            while (source.isPlaying)
            {
                yield return null;
            }
            routine = null;
            Status(Stopped);
        }

        private void Halt()
        {
            if (routine != null)
            {
                StopCoroutine(routine);
                routine = null;
            }
            if (source != null)
            {
                source.Stop();
            }
        }

        private void Status(string term)
        {
            OnStatusMessage?.Invoke(term);
        }
    }
}
