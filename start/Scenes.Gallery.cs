/*
 * Builds the station image gallery. One server config holds every address, each built from
 * settings.ServerUrl plus "/sr/", and it is shared by the station manager, each station's gallery,
 * the viewer and the uploader. One panel is made per entry of StationNames, each with its own
 * gallery built from a single thumbnail template. The picker's Pick button leads to the upload
 * dialog.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Panel order, ids and names follow this array, and its length sets how many panels are
        /// built.
        /// </summary>
        private static readonly string[] StationNames = { "Radio Sunrise", "Night Lounge", "Rock Hour" };

        /// <summary>
        /// The station image gallery: the server config, station list, gallery manager and image cache
        /// on the root "StationImages" (kept across scene loads); under Canvas/StationGallery a panel
        /// per station (Stations/Station1..3: its name and its gallery Images/Content of thumbnails), the
        /// full-screen viewer (Viewer/Panel with Image, Owner, Station, Comment, Date, Previous, Next,
        /// Delete, Close), the picker's Pick button and the upload dialog (UploadDialog/Window with
        /// Station, Comment, Upload, Cancel).
        /// </summary>
        private static void BuildGallery(GameObject canvas, GameObject world)
        {
            string server = settings.ServerUrl;
            // This root object has no parent. The config, station manager, gallery manager and
            // image cache all live on it.
            GameObject root = Ui.Obj("StationImages");
            ServerConfig config = root.AddComponent<ServerConfig>();
            // All six addresses share the same server prefix, and the image and thumbnail bases
            // end with a slash.
            Ui.Set(config, "uploadUrl", server + "/sr/upload");
            Ui.Set(config, "getStationImagesUrl", server + "/sr/images");
            Ui.Set(config, "deleteImageUrl", server + "/sr/delete");
            Ui.Set(config, "getStationsUrl", server + "/sr/stations");
            Ui.Set(config, "imageBaseUrl", server + "/sr/files/images/");
            Ui.Set(config, "thumbnailBaseUrl", server + "/sr/files/thumbs/");
            Ui.Set(root.AddComponent<SRStationManager>(), "serverConfig", config);
            root.AddComponent<SRGalleryManager>();
            root.AddComponent<SRImageCache>();

            Transform part = Ui.Obj("StationGallery", canvas.transform).transform;
            // One thumbnail template is shared by every station's gallery. It gets a Button, a
            // RawImage and an SRImageThumbnail, with the RawImage as thumbnailImage.
            GameObject thumb = Host.Prefab("Thumbnail");
            thumb.AddComponent<Button>();
            Ui.Set(thumb.AddComponent<SRImageThumbnail>(), "thumbnailImage", thumb.AddComponent<RawImage>());
            Transform stations = Ui.Obj("Stations", part).transform;
            for (int i = 0; i < StationNames.Length; i++)
            {
                SRStationPanel panel = Ui.Add<SRStationPanel>("Station" + (i + 1), stations);
                // stationID is i + 1, so ids run from 1 to 3: i = 0 gives Station1 with id 1 and
                // the name Radio Sunrise.
                Ui.Set(panel, "stationID", i + 1);
                Ui.Set(panel, "stationName", StationNames[i]);
                Ui.Set(panel, "stationNameText", Ui.Tmp("Name", panel.transform));
                SRImageGallery gallery = Ui.Add<SRImageGallery>("Images", panel.transform);
                Ui.Set(gallery, "serverConfig", config);
                Ui.Set(gallery, "content", Ui.Obj("Content", gallery.transform).transform);
                Ui.Set(gallery, "thumbnailPrefab", thumb.GetComponent<SRImageThumbnail>());
                Ui.Set(panel, "gallery", gallery);
            }

            SRFullscreenViewer viewer = Ui.Add<SRFullscreenViewer>("Viewer", part);
            Transform window = Ui.Obj("Panel", viewer.transform).transform;
            Ui.Set(viewer, "serverConfig", config);
            Ui.Set(viewer, "panel", window.gameObject);
            // The viewer gets two CanvasGroups, one on the window and one on the image.
            Ui.Set(viewer, "windowCanvas", window.gameObject.AddComponent<CanvasGroup>());
            RawImage image = Ui.Add<RawImage>("Image", window);
            Ui.Set(viewer, "image", image);
            Ui.Set(viewer, "aspectRatioFitter", image.gameObject.AddComponent<AspectRatioFitter>());
            Ui.Set(viewer, "imageCanvas", image.gameObject.AddComponent<CanvasGroup>());
            foreach (string field in new[] { "owner", "station", "comment", "date" })
            {
                // Each field name gives both the text field and the object name: "owner" gives
                // ownerText and the object Owner.
                Ui.Set(viewer, field + "Text", Ui.Tmp(char.ToUpperInvariant(field[0]) + field.Substring(1), window));
            }
            Ui.Button("Previous", window, viewer.Previous);
            Ui.Button("Next", window, viewer.Next);
            // Delete gets no handler here; only the button itself is handed to the viewer.
            Ui.Set(viewer, "deleteButton", Ui.Button("Delete", window));
            Ui.Button("Close", window, viewer.Close);

            SRUploadDialog dialog = Ui.Add<SRUploadDialog>("UploadDialog", part);
            // The uploader shares the dialog's object and uses the same server config.
            SRImageUploader uploader = dialog.gameObject.AddComponent<SRImageUploader>();
            Ui.Set(uploader, "serverConfig", config);
            Transform form = Ui.Obj("Window", dialog.transform).transform;
            TMP_Dropdown station = Ui.Add<TMP_Dropdown>("Station", form);
            station.captionText = Ui.Tmp("Label", station.transform);
            Ui.Set(dialog, "window", form.gameObject);
            Ui.Set(dialog, "stationDropdown", station);
            Ui.Set(dialog, "commentInput", Ui.Add<TMP_InputField>("Comment", form));
            Ui.Set(dialog, "uploadButton", Ui.Button("Upload", form));
            Ui.Set(dialog, "cancelButton", Ui.Button("Cancel", form));
            Ui.Set(dialog, "uploader", uploader);

            // The picker sits on the StationGallery object and is given the upload dialog. Pick
            // calls PickImage.
            SRImagePicker picker = part.gameObject.AddComponent<SRImagePicker>();
            Ui.Set(picker, "uploadDialog", dialog);
            Ui.Button("Pick", part, picker.PickImage);
        }
    }
}
