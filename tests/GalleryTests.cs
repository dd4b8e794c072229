/*
 * Exercises the station image gallery against the local server's files: the station list,
 * per-station thumbnails with network, memory and disk caching, the full-screen viewer, uploads
 * and deletes by the owner or a DJ. Boot starts the main scene with the given PlayerPrefs and
 * blocks until station 1 shows a loaded thumbnail, optionally adding a second image to the
 * server's store first. Tests then click, press keys and step host time, and read back UI text,
 * logs and the server's images.json through Stored. Changed ServerConfig values and Refusing URLs
 * let the client meet failing answers without changing the server.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using StbImageSharp;
using StbImageWriteSharp;

namespace Tests
{
    /// <summary>The station image gallery: stations, thumbnails and their cache, the full-screen viewer, upload and delete.</summary>
    public class GalleryTests
    {
        /// <summary>
        /// Each prefix ends in a slash so child names can be appended directly; TrimEnd('/') strips
        /// it when the object itself is wanted.
        /// </summary>
        private const string G = "Canvas/StationGallery/", V = G + "Viewer/Panel/", D = G + "UploadDialog/Window/";
        private const string Thumb = G + "Stations/Station1/Images/Content/Thumbnail(Clone)";

        /// <summary>
        /// Boots to the main scene with the given PlayerPrefs (JSON) and waits for the station list and
        /// station 1's gallery; a second image of station 1 (id 2, no comment) when asked.
        /// </summary>
        private static AppRun Boot(string prefs = null, bool second = false)
        {
            AppRun run = Main(prefs, s =>
            {
                if (second)
                {
                    // The hook rewrites images.json so the added image exists when the gallery is
                    // first fetched. It clones image 0 with id 2 and an empty comment, which the
                    // viewer shows as a dash.
                    JsonNode store = Stored(s);
                    JsonNode copy = store["images"][0].DeepClone();
                    copy["id"] = 2;
                    copy["comment"] = "";
                    store["images"].AsArray().Add(copy);
                    File.WriteAllText(Path.Combine(s.ServerDataDir, "sr", "images.json"), store.ToJsonString());
                }
            }, true, 0f);
            // The texture check keeps Boot from returning while the first thumbnail is still
            // downloading; the station count and thumbnail count alone would pass sooner.
            Until(() => SRStationManager.Instance.Stations.Count > 0 && Thumbs(1).Length > 0 && Thumbs(1)[0].texture != null, "stations and gallery");
            return run;
        }

        private static JsonNode Stored(Settings s) => JsonNode.Parse(File.ReadAllText(Path.Combine(s.ServerDataDir, "sr", "images.json")));

        private static RawImage[] Thumbs(int station)
            => Find(G + "Stations/Station" + station + "/Images/Content").GetComponentsInChildren<RawImage>();

        private static bool Open => Find(V.TrimEnd('/')).activeSelf;

        /// <summary>A picture file of w x h (PNG, or JPEG for a .jpg name) in the run's folder.</summary>
        private static string Picture(AppRun run, string name, int w, int h)
        {
            // i / 3 is the pixel index and % w its column, so every channel holds the x
            // coordinate, cast to a byte: a horizontal gradient at the requested size.
            byte[] rgb = Enumerable.Range(0, w * h * 3).Select(i => (byte)(i / 3 % w)).ToArray();
            string path = Path.Combine(run.Settings.AppDir, name);
            using FileStream file = File.Create(path);
            // The name picks the encoder: a .jpg name gives JPEG at quality 90, any other name
            // gives PNG.
            if (name.EndsWith(".jpg"))
            {
                new ImageWriter().WriteJpg(rgb, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, file, 90);
            }
            else
            {
                new ImageWriter().WritePng(rgb, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, file);
            }
            return path;
        }

        private static string Size(byte[] picture)
        {
            // Only the header is read for width and height, giving strings such as 133x100.
            ImageInfo info = ImageInfo.FromStream(new MemoryStream(picture)).Value;
            return info.Width + "x" + info.Height;
        }

        /// <summary>Answers the file dialog with the path and opens the upload dialog with the Pick button.</summary>
        private static void Pick(AppRun run, string answer)
        {
            // The answer is written before the click so the file dialog finds it; an empty answer
            // stands for a cancelled dialog.
            File.WriteAllText(run.Settings.FileDialogAnswers, answer + "\n");
            run.Run("click " + G + "Pick");
        }

        /// <summary>A URL that answers every request with HTTP OK and a body whose success flag is false.</summary>
        private static string Refusing(AppRun run, string message)
        {
            string path = Path.Combine(run.Settings.AppDir, "refused.json");
            // The body carries success false and the message, and tests then wait for that message
            // in the log.
            File.WriteAllText(path, "{\"success\":false,\"message\":\"" + message + "\"}");
            return "file://" + path;
        }

        [Fact]
        public void Stations_AreLoaded_AndEachPanelShowsItsNameAndPointsItsGalleryAtIt()
        {
            using AppRun run = Boot();
            // Stations keep the server's order, and the second panel is bound to station id 2.
            Assert.Equal("Radio Sunrise,Night Lounge,Rock Hour", string.Join(",", SRStationManager.Instance.Stations.Select(s => s.name)));
            Assert.Equal("Night Lounge", Text(G + "Stations/Station2/Name"));
            Assert.Equal(2, Get<SRImageGallery>(G + "Stations/Station2/Images").StationID);
        }

        [Fact]
        public void Stations_ARefusedListLogsTheServersMessage()
        {
            using AppRun run = Main(null, s => File.WriteAllText(Path.Combine(s.ServerDataDir, "sr", "stations.json"),
                "{\"success\":false,\"message\":\"Stations are offline\",\"stations\":[{\"id\":1,\"name\":\"Old\"}]}"), true, 0f);
            // Although the refused answer lists a station, none is kept because success is false.
            Until(() => Logged("Stations are offline"), "message logged");
            Assert.Empty(SRStationManager.Instance.Stations);
        }

        [Fact]
        public void Gallery_ShowsOneThumbnailPerImage_FromTheNetworkThenMemoryThenTheDiskCache()
        {
            using AppRun run = Boot(second: true);
            string url = run.Settings.ServerUrl + "/sr/files/thumbs/img_1.png";
            // Both images of station 1 have 40-wide thumbnails, and station 2 has none.
            Assert.Equal(new[] { 40, 40 }, Thumbs(1).Select(t => t.texture.width));
            Assert.Empty(Thumbs(2));
            Assert.True(Logged("Download: " + url));
            // The disk cache names each file by the uppercase hex MD5 of the URL's UTF-8 bytes,
            // plus .png, inside ImageCache under the persistent data path.
            string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url)));
            Assert.True(File.Exists(Path.Combine(run.Settings.PersistentDataPath, "ImageCache", hash + ".png")));

            // Clearing the log isolates the refresh: the same URL now comes from memory, both
            // images load, and no request for station 2 is made.
            Host.Log.Clear();
            SRGalleryManager.Instance.RefreshStation(1);
            Until(() => Logged("Memory Cache: " + url) && Logged("Gallery loaded: 2"), "refreshed from memory");
            Assert.False(Logged("station_id=2"));

            // After a restart the memory cache is empty but the cached files remain, so the
            // thumbnails load from disk.
            run.RestartToMain(0f);
            Until(() => Logged("Disk Cache: ") && Thumbs(1).Length == 2 && Thumbs(1)[1].texture != null, "loaded from disk");
        }

        [Fact]
        public void Viewer_ShowsTheImageWithItsDetails_StepsWithLoop_RunsTheSlideshow_AndClosesByButtonEscapeOrClick()
        {
            using AppRun run = Boot(second: true);
            run.Do("click " + Thumb);
            // A texture 80 wide, twice the thumbnail's width, shows that the viewer loaded the
            // full image.
            Until(() => Get<RawImage>(V + "Image").texture?.width == 80, "image shown");
            Assert.Equal("Studio|Radio Sunrise|-|2025-12-01 10:00:00", string.Join("|", new[] { "Owner", "Station", "Comment", "Date" }.Select(f => Text(V + f))));
            run.Do("click " + V + "Next");
            Assert.Equal("Our studio", Text(V + "Comment"));
            run.Do("click " + V + "Next");
            // With loop on, two images and two Next clicks wrap back to the first; an empty
            // comment reads as a dash.
            Assert.Equal("-", Text(V + "Comment"));
            run.Do("click " + V + "Previous");
            Assert.Equal("Our studio", Text(V + "Comment"));

            // Each close path (button, Escape, mouse click) must hide the viewer within a second.
            // Reopening restarts the slideshow: the first image holds at 4.9 seconds and has
            // advanced by 5.1, so the interval lies between the two.
            foreach (Action close in new Action[] { () => run.Do("click " + V + "Close"), () => Input.PressKey(KeyCode.Escape), () => Input.SetMouseButton(0, true) })
            {
                close();
                Host.Run(1f);
                Assert.False(Open);
                run.Do("click " + Thumb);
                Host.Run(4.9f);
                Assert.Equal("-", Text(V + "Comment"));
                Host.Run(0.2f);
                Assert.Equal("Our studio", Text(V + "Comment"));
            }
        }

        [Fact]
        public void Viewer_WithoutLoop_StaysOnTheFirst_AndClosesAfterTheLast()
        {
            using AppRun run = Boot(second: true);
            // Ui.Set writes the viewer's loop field by name.
            Ui.Set(Get<SRFullscreenViewer>(G + "Viewer"), "loop", false);
            run.Do("click " + Thumb);
            // Without loop, Previous on the first image stays put, and Next past the last image
            // closes the viewer.
            run.Do("click " + V + "Previous");
            Assert.Equal("-", Text(V + "Comment"));
            run.Do("click " + V + "Next");
            run.Do("click " + V + "Next");
            Host.Run(1f);
            Assert.False(Open);
        }

        [Fact]
        public void Upload_PicksAFile_ListsTheStations_AndSendsItWithTheClientAndProfile_ThenTheGalleryShowsIt()
        {
            using AppRun run = Boot("{\"USERNAME\":\"Anna\",\"PROFILE_CREATED\":1}");
            ServerConfig config = ServerConfig.Instance;
            // The lowered limits force scaling. To fit 400x300 inside 200x100, the factor is
            // min(200/400, 100/300) = 1/3, so 400 becomes about 133.3, stored as 133, and 300
            // becomes 100.
            Ui.Set(Ui.Set(config, "maxImageWidth", 200), "maxImageHeight", 100);
            Ui.Set(Ui.Set(config, "thumbnailWidth", 50), "thumbnailHeight", 30);
            Pick(run, Picture(run, "sky.png", 400, 300));
            // The dropdown lists every station in server order; index 1 is station id 2, as the
            // stored record confirms.
            Assert.Equal(new[] { "Radio Sunrise", "Night Lounge", "Rock Hour" }, Get<TMP_Dropdown>(D + "Station").options.Select(o => o.text));
            run.Do("pick " + D + "Station 1");
            run.Do("type " + D + "Comment Blue hour");
            run.Do("click " + D + "Upload");
            // The new thumbnail's width equals the configured thumbnail width of 50.
            Until(() => Thumbs(2).Length == 1 && Thumbs(2)[0].texture?.width == 50, "new thumbnail shown");
            Assert.False(Find(D.TrimEnd('/')).activeSelf);

            // The new record is the second entry. It carries the client id, the profile name, the
            // chosen station and comment, the picked file name and the scaled size; the stored
            // file also decodes to 133x100.
            JsonNode image = Stored(run.Settings)["images"][1];
            Assert.Equal(SRClientID.Get() + "|Anna|2|Blue hour|sky.png|133x100",
                string.Join("|", image["owner_client_id"], image["owner_display_name"], image["station_id"], image["comment"], image["original_filename"], image["width"] + "x" + image["height"]));
            Assert.Equal("133x100", Size(File.ReadAllBytes(Path.Combine(run.Settings.ServerDataDir, "sr", "files", "images", "img_2.png"))));
        }

        [Fact]
        public void Upload_ACancelledOrWrongFileOpensNothing_AndAFileOverTheLimitOrUnreadableIsRefusedWithTheDialogOpen()
        {
            using AppRun run = Boot("{\"USERNAME\":\"Anna\",\"PROFILE_CREATED\":1}");
            File.WriteAllText(Path.Combine(run.Settings.AppDir, "notes.txt"), "hello");
            // An empty answer and a file that is not a picture both leave the upload dialog
            // closed.
            foreach (string answer in new[] { "", Path.Combine(run.Settings.AppDir, "notes.txt") })
            {
                Pick(run, answer);
                Assert.False(Find(D.TrimEnd('/')).activeSelf);
            }

            // With a 1 MB limit, 1024 * 1024 + 1 = 1,048,577 bytes is one byte over, and the
            // upload is refused with the size message logged.
            Ui.Set(ServerConfig.Instance, "maxFileSizeMB", 1);
            File.WriteAllBytes(Path.Combine(run.Settings.AppDir, "big.png"), new byte[1024 * 1024 + 1]);
            // A .png that holds text gets past the size check but is refused by the server with
            // 400.
            File.WriteAllText(Path.Combine(run.Settings.AppDir, "fake.png"), "not a picture");
            Pick(run, Path.Combine(run.Settings.AppDir, "big.png"));
            run.Do("click " + D + "Upload");
            Until(() => Logged("Datei ist größer als 1 MB"), "too big");
            Pick(run, Path.Combine(run.Settings.AppDir, "fake.png"));
            run.Do("click " + D + "Upload");
            Until(() => Logged("400 Bad Request"), "refused by the server");
            // Pointing uploadUrl at the refusing file gives an OK answer with success false. After
            // all three refusals the dialog stays open and the store holds only the seeded image.
            Ui.Set(ServerConfig.Instance, "uploadUrl", Refusing(run, "Uploads are closed"));
            Pick(run, Picture(run, "sky.png", 40, 30));
            run.Do("click " + D + "Upload");
            Until(() => Logged("Uploads are closed"), "refused in the answer");
            Host.Run(0.5f);
            Assert.True(Find(D.TrimEnd('/')).activeSelf);
            Assert.Single(Stored(run.Settings)["images"].AsArray());
        }

        [Fact]
        public void Delete_ByTheOwner_RemovesTheImageFromTheServer_AndTheGalleryRefreshes()
        {
            using AppRun run = Boot("{\"SR_CLIENT_ID\":\"seed-client\"}");
            run.Do("click " + Thumb);
            run.Run("click " + V + "Delete");
            // The delete removes both the record and the image file on the server, and the
            // refreshed gallery shows no thumbnails.
            Until(() => Thumbs(1).Length == 0, "gallery refreshed");
            Assert.Empty(Stored(run.Settings)["images"].AsArray());
            Assert.False(File.Exists(Path.Combine(run.Settings.ServerDataDir, "sr", "files", "images", "img_1.png")));
        }

        [Fact]
        public void Delete_IsOfferedToThatStationsDjOnly_AndARefusedDeleteLeavesTheImage()
        {
            // An authorised DJ who is not this station's DJ gets no Delete button. The using block
            // disposes that run before the second boot.
            using (BootDj("DJ Max", "max456"))
            {
                Assert.False(Find(V + "Delete").activeSelf);
            }

            using AppRun run = BootDj("DJ Nova", "nova123");
            Assert.True(Find(V + "Delete").activeSelf);
            // Changing the password in the server's chat config after login makes the server
            // refuse the delete with 403, while the client still offers the button.
            string config = Path.Combine(run.Settings.ServerDataDir, "chat", "chatconfig.json");
            File.WriteAllText(config, File.ReadAllText(config).Replace("nova123", "changed"));
            run.Do("click " + V + "Delete");
            Until(() => Logged("403 Forbidden"), "refused");
            Host.Run(1f);
            Assert.True(Open);
            // The second refusal comes from the answer body. After both refusals the viewer stays
            // open, the thumbnail remains and the store is unchanged.
            Ui.Set(ServerConfig.Instance, "deleteImageUrl", Refusing(run, "Deleting is closed"));
            run.Do("click " + Thumb);
            run.Do("click " + V + "Delete");
            Until(() => Logged("Deleting is closed"), "refused in the answer");
            Host.Run(1f);
            Assert.True(Open);
            Assert.Single(Thumbs(1));
            Assert.Single(Stored(run.Settings)["images"].AsArray());
        }

        private static AppRun BootDj(string name, string password)
        {
            // The PlayerPrefs JSON sets the name, marks the profile created and stores a saved DJ
            // password, so authorisation runs at boot without any typing.
            AppRun run = Boot("{\"USERNAME\":\"" + name + "\",\"PROFILE_CREATED\":1,\"DJ_PASSWORD\":\"" + password + "\",\"DJ_PASSWORD_SAVED\":1}");
            // Waiting for authorisation before opening the viewer makes the Delete button's
            // visibility reflect the DJ state.
            Until(() => DJAuthorizationManager.Instance.IsAuthorized, "DJ authorised");
            run.Do("click " + Thumb);
            return run;
        }
    }
}
