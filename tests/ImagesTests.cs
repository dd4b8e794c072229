/*
 * Drives the URL image components of the booted main scene through text commands, then checks
 * their log lines, sprites and on-disk cache. Each test boots its own AppRun. The helpers build
 * picture URLs from the run's server address, test whether named images under the Urls path have a
 * sprite, and count matching log lines. Loading finishes over later frames, so the checks wait
 * with Until or Host.Run instead of asserting right after a command. UrlImage's handler and proxy
 * hooks are static and would outlive a test, so Dispose clears both after each one.
 */
using System.Net;
using System.Net.Sockets;
using UrlImagePro;

namespace Tests
{
    /// <summary>Pictures from URLs: UrlImage with its load queue and caches, the async image loader and the web gallery.</summary>
    public class ImagesTests : IDisposable
    {
        /// <summary>
        /// Scene path prefix for every image named here; the helpers append only the object name.
        /// </summary>
        private const string U = "Canvas/Images/Urls/";

        /// <summary>
        /// Passes no saved prefs and the optional Settings callback to Main, so a test can change
        /// server data before the scene starts.
        /// </summary>
        private static AppRun Boot(Action<Settings> configure = null) => Main(null, configure, true, 0.1f);

        private static string Picture(AppRun run, string name) => run.Settings.ServerUrl + "/content/images/" + name;

        /// <summary>
        /// True only when every named image has a sprite; with no names at all, All returns true.
        /// </summary>
        private static bool Loaded(params string[] names) => names.All(n => Get<Image>(U + n).sprite != null);

        /// <summary>
        /// Counts whole log lines containing the text, so each image's message counts once.
        /// </summary>
        private static int Count(string text) => Host.Log.Count(l => l.Contains(text));

        /// <summary>The library's hooks are statics that a test may set.</summary>
        public void Dispose()
        {
            // Without this reset, the Handler and proxy set by one test would keep serving the
            // next test's loads.
            UrlImage.UrlProxy = null;
            UrlImage.UrlImageHandler = null;
        }

        [Fact]
        public void LoadAll_ShowsSpinners_LoadsOneAtATimeThroughTheQueue_ThenFromFileAndMemory()
        {
            using AppRun run = Boot();
            run.Do("click " + U + "LoadAll");
            // Right after LoadAll only the first image is loading: its fade is still 0, its
            // spinner is not yet off, and the other two wait in the queue, giving two queue log
            // lines.
            string loading = run.Do("show " + U + "Morning");
            Assert.Contains("Morning fade=0", loading);
            Assert.DoesNotContain("[off]", loading);
            Assert.Equal(2, Count("[UrlImage]Load queue"));
            Until(() => Loaded("Morning", "Evening", "Night"));
            // Each of the three pictures came from the network once, because the cache started
            // empty.
            Assert.Equal(3, Count("[UrlImage]From network"));
            // Extra time lets the spinner finish and turn off before the next show.
            Host.Run(0.3f);
            string shown = run.Do("show " + U + "Evening");
            Assert.Contains("Evening sprite=96x64 \"" + Picture(run, "evening.png") + "\"\n", shown);
            Assert.EndsWith("[off]", shown);
            // One cache file per downloaded URL: three URLs give three files.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(run.Settings.PersistentDataPath, "UrlImageCache")).Length);

            // The memory cache is cleared but the files are kept, so reloading morning.png must
            // come from the file cache.
            LoadQueue.ClearMemoryCache();
            run.Do("call " + U + "Night SetPath " + Picture(run, "morning.png"));
            Until(() => Loaded("Night"));
            Assert.True(Logged("[UrlImage]From file " + Picture(run, "morning.png")));

            // Two images of one new URL at once: the second waits and shares the sprite instead of replacing it.
            string twice = Picture(run, "evening.png?twice");
            run.Do("call " + U + "Morning SetPath " + twice);
            run.Do("call " + U + "Evening SetPath " + twice);
            Until(() => Loaded("Morning", "Evening"));
            // Running on after both images have loaded checks that the waiting image does not
            // later replace or drop the shared sprite.
            Host.Run(0.5f);
            Assert.True(Loaded("Morning", "Evening"));
            Assert.Same(Get<Image>(U + "Morning").sprite, Get<Image>(U + "Evening").sprite);
            Assert.True(Logged("[UrlImage]From memory " + twice));
        }

        [Fact]
        public void Cancel_TakesAnImageOutOfTheQueue_AndClearCachesEmptiesBoth()
        {
            using AppRun run = Boot();
            run.Do("click " + U + "LoadAll");
            // Evening is cancelled while it is still queued, so its URL is never requested and its
            // spinner is turned off.
            run.Do("call " + U + "Evening Cancel");
            Until(() => Loaded("Morning", "Night"));
            Assert.False(Loaded("Evening"));
            Assert.False(Logged("[UrlImage]requesting " + Picture(run, "evening.png")));
            Assert.EndsWith("[off]", run.Do("show " + U + "Evening"));

            // ClearCaches removes the cache folder, and Morning's sprite is gone afterwards.
            run.Do("click " + U + "ClearCaches");
            Host.Run(0.1f);
            Assert.False(Directory.Exists(Path.Combine(run.Settings.PersistentDataPath, "UrlImageCache")));
            Assert.False(Loaded("Morning"));

            // Cancelled and set again, an image queues behind the others.
            run.Do("click " + U + "LoadAll");
            run.Do("call " + U + "Evening Cancel");
            // Loading again after the cancel puts Evening at the back of the queue, so night.png
            // is dequeued before evening.png.
            run.Do("call " + U + "Evening LoadDefaultPath");
            Until(() => Loaded("Morning", "Evening", "Night"));
            Assert.True(Host.Log.FindLastIndex(l => l.Contains("Dequeuing " + Picture(run, "night.png")))
                < Host.Log.FindLastIndex(l => l.Contains("Dequeuing " + Picture(run, "evening.png"))));
        }

        [Fact]
        public void ACacheThatCannotBeWritten_LeavesTheQueueFreeForTheNextImages()
        {
            using AppRun run = Boot();
            run.Do("click " + U + "LoadAll");
            string cache = Path.Combine(run.Settings.PersistentDataPath, "UrlImageCache");
            Directory.Delete(cache, true);
            // A plain file with the cache folder's name makes the next cache write fail while
            // LoadAll is still running.
            File.WriteAllText(cache, "a file where the cache folder goes");
            // This passes only if the queue moves on to night.png after the failed write.
            Until(() => Logged("[UrlImage]requesting " + Picture(run, "night.png")), "the queue stopped after a failed cache write");
        }

        /// <summary>
        /// Claims only paths that start with mem: and gives them a 7 by 5 sprite at once; returning
        /// false leaves every other path to the normal URL load.
        /// </summary>
        private sealed class Handler : IUrlImageHandler
        {
            public bool Load(UrlImage urlImage)
            {
                if (!urlImage.Path.StartsWith("mem:"))
                {
                    return false;
                }
                urlImage.ApplySprite(Sprite.Create(new Texture2D(7, 5), new Rect(0, 0, 7, 5), Vector2.zero));
                return true;
            }

            public void Cancel(UrlImage urlImage)
            {
            }
        }

        [Fact]
        public void HandlerTakesWhatItAccepts_ProxyRewritesTheUrl_RelativePathIsRefused()
        {
            using AppRun run = Boot();
            UrlImage.UrlImageHandler = new Handler();
            // The proxy maps the unreachable host onto the test server, so the sprites are named
            // after the rewritten URLs.
            UrlImage.UrlProxy = url => url.Replace("http://pictures.invalid/", Picture(run, ""));
            run.Do("call " + U + "Morning SetPath mem:logo");
            run.Do("call " + U + "Evening SetPath http://pictures.invalid/night.png");
            run.Do("call " + U + "Night SetPath http://pictures.invalid/morning.png");
            Until(() => Loaded("Morning", "Evening", "Night"));
            // A width of 7 shows that the handler's texture was applied to the mem: image.
            Assert.Equal(7, Get<Image>(U + "Morning").sprite.texture.width);
            Assert.Equal(Picture(run, "night.png"), Get<Image>(U + "Evening").sprite.name);
            Assert.Equal(Picture(run, "morning.png"), Get<Image>(U + "Night").sprite.name);

            // A path with no scheme fails URI parsing, and SetPath throws.
            Assert.Throws<UriFormatException>(() => Get<UrlImage>(U + "Night").SetPath("images/night.png"));
        }

        [Fact]
        public void AsyncLoader_FillsRawImageAndImage_TimesOut_AndCancelsWhenDestroyed()
        {
            using AppRun run = Boot();
            // The scene's own async loader fills both its RawImage and its Image with the 96 by 64
            // picture.
            Until(() => run.Do("show Canvas/Images/Async").Contains("Raw texture=96x64\n  Sprite sprite=96x64"));

            // The listener accepts connections but never reads or answers, so every request to it
            // hangs; port 0 lets the system pick a free port.
            var stalled = new TcpListener(IPAddress.Loopback, 0);
            stalled.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)stalled.LocalEndpoint).Port + "/never.png";
            // Builds a RawImage under Canvas/Images with a loader aimed at the stalled URL,
            // setting its fields by name; the last Ui.Set returns the loader.
            AsyncImageLoader Loader(string name, int timeout)
            {
                RawImage raw = Ui.Add<RawImage>(name, Find("Canvas/Images").transform);
                AsyncImageLoader loader = raw.gameObject.AddComponent<AsyncImageLoader>();
                Ui.Set(loader, "imageUrl", url);
                Ui.Set(loader, "timeoutSeconds", timeout);
                return Ui.Set(loader, "rawImage", raw);
            }
            Loader("Slow", 1);
            AsyncImageLoader doomed = Loader("Doomed", 30);
            Host.Run(0.2f);
            // Doomed is destroyed 0.2 seconds in, long before its 30 second timeout, and must log
            // a cancellation; Slow reaches its 1 second timeout and keeps a null texture.
            UnityEngine.Object.Destroy(doomed.gameObject);
            Until(() => Logged("Image download cancelled."));
            Until(() => Logged("Image download failed: HTTP Error: 0 - Request timeout"));
            Assert.Null(Get<RawImage>("Canvas/Images/Slow").texture);
            stalled.Stop();
        }

        [Fact]
        public void Gallery_ShowsOneImagePerListedPicture_AndOneBrokenPictureFailsTheWholeGallery()
        {
            using (AppRun run = Boot())
            {
                // The default gallery shows three pictures, each 64 pixels wide.
                Until(() => Logged("Downloaded 3 images."));
                Assert.Equal(3, Find("Canvas/Images/Gallery/GalleryParent").transform.Cast<Transform>()
                    .Count(t => t.GetComponent<Image>().sprite?.texture.width == 64));
            }
            // Puts a file that is not a picture into the served gallery folder before the scene
            // starts.
            using (AppRun run = Boot(s => File.WriteAllText(Path.Combine(s.ServerDataDir, "gallery", "broken.png"), "no picture")))
            {
                Until(() => Logged("Gallery download failed"));
                Assert.True(Logged("/gallery/broken.png"));
                // After the failure the gallery has no children at all, not even the good
                // pictures.
                Assert.Equal(0, Find("Canvas/Images/Gallery/GalleryParent").transform.childCount);
            }
        }
    }
}
