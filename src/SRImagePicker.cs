/*
 * Opens a native single-selection file dialog through StandaloneFileBrowser, filtered to jpg,
 * jpeg, png and webp files, and hands the first chosen path to the upload dialog.
 */
using UnityEngine;
using SFB;

public class SRImagePicker : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private SRUploadDialog uploadDialog;

    [Header("Debug")]
    [SerializeField]
    private bool showDebug = true;

    public void PickImage()
    {
        ExtensionFilter[] extensions =
        {
            new ExtensionFilter(
                "Image Files",
                "jpg",
                "jpeg",
                "png",
                "webp"
            )
        };

        string[] paths =
            StandaloneFileBrowser.OpenFilePanel(
                "Bild auswählen",
                "",
                extensions,
                false
            );

        // A cancelled dialog gives null or an empty array, and both end without opening the upload
        // dialog.
        if (paths == null || paths.Length == 0)
        {
            if (showDebug)
            {
                Debug.Log("Keine Datei gewählt.");
            }

            return;
        }

        if (showDebug)
        {
            Debug.Log("Bild gewählt: " + paths[0]);
        }

        // The path is logged before this check, so a missing dialog reference still shows which
        // file was picked.
        if (uploadDialog == null)
        {
            Debug.LogError("SRUploadDialog fehlt.");
            return;
        }

        uploadDialog.Open(paths[0]);
    }
}
