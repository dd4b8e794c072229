/*
 * Keeps the station list fetched from the server, as a singleton that survives scene changes.
 * Start sends one GET to the configured stations URL. A reply that parses and reports success
 * replaces the list and raises OnStationsLoaded; any failure is logged and leaves the previous
 * list unchanged. Lookups by ID search this cached list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.Networking;



public class SRStationManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake by the first manager. Other classes reach the list through it.
    /// </summary>
    public static SRStationManager Instance;

    // =========================
    // SERVER
    // =========================

    [Header("References")]
    [SerializeField] private ServerConfig serverConfig;

    // =========================
    // STATIONS
    // =========================

    private readonly List<SRStationData> stations = new List<SRStationData>();

    /// <summary>
    /// A read-only view of the same list. A reload clears and refills that list in place, so code
    /// holding the view sees the new contents, and index positions can change.
    /// </summary>
    public IReadOnlyList<SRStationData> Stations
    {
        get { return stations; }
    }

    // =========================
    // EVENTS
    // =========================

    public delegate void StationsLoaded();

    /// <summary>
    /// Raised only after a successful load, including one with zero stations. It is never raised on
    /// failure.
    /// </summary>
    public event StationsLoaded OnStationsLoaded;

    // =========================
    // DEBUG
    // =========================

    [Header("Debug")]
    [SerializeField] private bool showDebug = true;


    // =====================================================
    // AWAKE
    // =====================================================

    private void Awake()
    {
        // The first manager is kept across scenes. A copy in a scene loaded later destroys itself.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }


    // =====================================================
    // START
    // =====================================================

    private void Start()
    {
        LoadStations();
    }


    // =====================================================
    // PUBLIC
    // =====================================================

    public void LoadStations()
    {
        // Each call starts its own request. If calls overlap, each reply that succeeds replaces
        // the list when it arrives.
        StartCoroutine(LoadRoutine());
    }


    // =====================================================
    // LOAD
    // =====================================================

    IEnumerator LoadRoutine()
    {
        // When no reference is set in the inspector, the global ServerConfig instance is used.
        if (serverConfig == null)
        {
            serverConfig = ServerConfig.Instance;
        }

        if (serverConfig == null)
        {
            Debug.LogError(
                "ServerConfig wurde nicht gefunden."
            );

            yield break;
        }

        using (
            UnityWebRequest request =
                UnityWebRequest.Get(
                    serverConfig.GetStationsUrl
                )
        )
        {
            yield return request.SendWebRequest();

            if (
                request.result !=
                UnityWebRequest.Result.Success
            )
            {
                Debug.LogError(
                    request.error
                );

                yield break;
            }

            if (showDebug)
            {
                Debug.Log(
                    "STATIONS RESPONSE"
                );

                Debug.Log(
                    request.downloadHandler.text
                );
            }

            SRStationResponse response =
                JsonUtility.FromJson<SRStationResponse>(
                    request.downloadHandler.text
                );

            if (response == null)
            {
                Debug.LogError(
                    "StationResponse == NULL"
                );

                yield break;
            }

            if (!response.success)
            {
                Debug.LogError(
                    response.message
                );

                yield break;
            }

            // The list is cleared only after every check has passed, so a failed reload keeps the
            // stations already loaded.
            stations.Clear();

            // A missing station array leaves the list empty, and the event still fires.
            if (response.stations != null)
            {
                stations.AddRange(
                    response.stations
                );
            }

            if (showDebug)
            {
                Debug.Log(
                    "Stationen geladen: " +
                    stations.Count
                );
            }

            OnStationsLoaded?.Invoke();
        }
    }


    // =====================================================
    // GET STATION
    // =====================================================

    public SRStationData GetStation(
        int stationID
    )
    {
        // Find returns the first station with this ID, or null when none matches. GetStationName
        // turns that null into an empty string.
        return stations.Find(
            x => x.id == stationID
        );
    }


    // =========================================================
    // GET STATION NAME
    // =========================================================

    public string GetStationName(
        int stationID
    )
    {
        SRStationData station =
            GetStation(
                stationID
            );

        if (station == null)
        {
            return "";
        }

        return station.name;
    }
}
