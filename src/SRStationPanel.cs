/*
 * Binds one panel to a station ID and name. On each enable, and whenever SetStation changes them,
 * Initialize writes the name into the label, points the linked gallery at the station and then
 * refreshes it.
 */
using UnityEngine;
using TMPro;


public class SRStationPanel : MonoBehaviour
{
    /// <summary>
    /// Values set in the inspector. The name is shown as given and is not looked up in
    /// SRStationManager.
    /// </summary>
    [Header("Station")]
    [SerializeField] private int stationID = 1;

    [SerializeField] private string stationName = "";

    // =========================
    // PROPERTIES
    // =========================

    public int StationID
    {
        get { return stationID; }
    }

    public string
        StationName
    {
        get { return stationName; }
    }

    // =========================
    // REFERENCES
    // =========================

    [Header("References")]
    [SerializeField] private TMP_Text stationNameText;

    [SerializeField] private SRImageGallery gallery;

    // =========================
    // DEBUG
    // =========================

    [Header("Debug")]
    [SerializeField] private bool showDebug = true;


    // =====================================================
    // LIFECYCLE
    // =====================================================

    private void OnEnable()
    {
        // OnEnable runs every time the panel is activated, so the gallery fetches its images again
        // each time the panel is shown.
        Initialize();
    }

    public void Initialize()
    {
        // This log always runs, unlike the one guarded by showDebug below.
        Debug.Log(
            "Initialize Panel '" +
            stationName +
            "' -> StationID = " +
            stationID
        );

        // =====================================================
        // STATIONNAME
        // =====================================================

        if (stationNameText != null)
        {
            stationNameText.text = stationName;
        }

        // =====================================================
        // GALLERY
        // =====================================================

        if (gallery != null)
        {
            // The station is set before Refresh, so the refresh loads images for the new ID.
            gallery.SetStation(
                stationID
            );

            Debug.Log(
                "Gallery '" +
                gallery.gameObject.name +
                "' bekommt StationID = " +
                stationID
            );

            gallery.Refresh();
        }

        if (showDebug)
        {
            Debug.Log(
                "StationPanel initialisiert: " +
                stationName +
                " (" +
                stationID +
                ")"
            );
        }
    }

    // =====================================================
    // SET STATION
    // =====================================================

    public void SetStation(
        int id,
        string name
    )
    {
        // The new values apply at once, even while the panel is disabled, and enabling it later
        // initializes it again.
        stationID = id;

        stationName = name;

        Initialize();
    }
}
