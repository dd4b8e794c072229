/*
 * A dialog that collects a station and an optional comment for an image path and passes them to
 * SRImageUploader. Open stores the path, clears the comment and rebuilds the dropdown from
 * SRStationManager's list. Upload maps the selected index back to that list, builds an
 * SRUploadData and starts the upload. The dialog listens for the uploader's finish event and, only
 * on success, refreshes the chosen station through SRGalleryManager and closes; after a failure
 * the window stays open.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SRUploadDialog : MonoBehaviour
{
    // =====================================================
    // SINGLETON
    // =====================================================

    public static SRUploadDialog Instance;

    // =====================================================
    // UI
    // =====================================================

    [Header("Window")]
    [SerializeField] private GameObject window;

    [Header("UI")]
    [SerializeField] private TMP_Dropdown stationDropdown;
    [SerializeField] private TMP_InputField commentInput;

    [SerializeField] private Button uploadButton;
    [SerializeField] private Button cancelButton;

    // =====================================================
    // REFERENCES
    // =====================================================

    [Header("References")]
    [SerializeField] private SRImageUploader uploader;

    // =====================================================
    // DEBUG
    // =====================================================

    [Header("Debug")]
    [SerializeField] private bool showDebug = true;

    // =====================================================
    // RUNTIME
    // =====================================================

    private string imagePath;

    /// <summary>
    /// Kept from Upload until the finish event so the refresh knows which station to use. Open and
    /// Close reset it to null, so a finish event after closing refreshes nothing.
    /// </summary>
    private SRUploadData currentUpload;

    // =====================================================
    // AWAKE
    // =====================================================

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (window != null)
        {
            window.SetActive(false);
        }

        if (uploadButton != null)
        {
            uploadButton.onClick.AddListener(
                Upload
            );
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(
                Close
            );
        }

        if (uploader != null)
        {
            // The handler is added in Awake and removed in OnDestroy, so the uploader keeps no
            // handler pointing at a destroyed dialog.
            uploader.OnUploadFinished +=
                UploadFinished;
        }
    }

    // =====================================================
    // DESTROY
    // =====================================================

    private void OnDestroy()
    {
        if (uploadButton != null)
        {
            uploadButton.onClick.RemoveListener(
                Upload
            );
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveListener(
                Close
            );
        }

        if (uploader != null)
        {
            uploader.OnUploadFinished -=
                UploadFinished;
        }
    }

    // =====================================================
    // OPEN
    // =====================================================

    public void Open(
        string selectedImagePath
    )
    {
        imagePath = selectedImagePath;
        // Clearing it here means a finish event from an earlier upload does not refresh a station
        // for this new dialog.
        currentUpload = null;

        if (commentInput != null)
        {
            commentInput.text = "";
        }

        BuildStationList();

        if (window != null)
        {
            window.SetActive(true);
        }

        if (showDebug)
        {
            Debug.Log(
                "UploadDialog geöffnet."
            );
        }
    }

    // =====================================================
    // CLOSE
    // =====================================================

    public void Close()
    {
        imagePath = "";
        currentUpload = null;

        if (window != null)
        {
            window.SetActive(false);
        }
    }

    // =====================================================
    // BUILD STATION LIST
    // =====================================================

    private void BuildStationList()
    {
        if (stationDropdown == null)
        {
            return;
        }

        Debug.Log(
    "Stations: " +
    SRStationManager.Instance.Stations.Count
        );

        stationDropdown.ClearOptions();

        // Options are added in the same order as Stations, so dropdown index i stands for
        // Stations[i]. Upload depends on this order.
        List<TMP_Dropdown.OptionData> options =
            new List<TMP_Dropdown.OptionData>();

        foreach (
            SRStationData station
            in
            SRStationManager.Instance.Stations
        )
        {
            Debug.Log(
                "Add: " +
                station.name
            );

            options.Add(
                new TMP_Dropdown.OptionData(
                    station.name
                )
            );
        }

        Debug.Log(
            "Options: " +
            options.Count
        );

        stationDropdown.AddOptions(
            options
        );

        // The first station is selected each time the dialog opens.
        stationDropdown.value = 0;

        stationDropdown.RefreshShownValue();
    }

    // =====================================================
    // UPLOAD
    // =====================================================

    private void Upload()
    {
        if (uploader == null)
        {
            Debug.LogError(
                "SRImageUploader fehlt."
            );

            return;
        }

        // This guard stops the index lookup below when no stations have loaded.
        if (
            SRStationManager.Instance.Stations.Count == 0
        )
        {
            Debug.LogError(
                "Keine Stationen geladen."
            );

            return;
        }

        // The dropdown value is used directly as an index. This assumes the station list has not
        // been reloaded into a different order since BuildStationList ran.
        SRStationData station =
            SRStationManager.Instance.Stations[
                stationDropdown.value
            ];

        currentUpload = new SRUploadData();

        currentUpload.imagePath =
            imagePath;

        currentUpload.stationID =
            station.id;

        // The comment is passed exactly as typed and may be empty.
        currentUpload.comment =
            commentInput.text;

        // The dialog stays open while the upload runs. UploadFinished closes it.
        uploader.UploadImage(
            currentUpload
        );
    }

    // =====================================================
    // UPLOAD FINISHED
    // =====================================================

    private void UploadFinished(
        bool success
    )
    {
        // After a failure the window stays open with its inputs intact, so the user can try again.
        if (!success)
        {
            return;
        }

        if (
            currentUpload != null &&
            SRGalleryManager.Instance != null
        )
        {
            SRGalleryManager.Instance
                .RefreshStation(
                    currentUpload.stationID
                );
        }

        Close();
    }
}
