/*
 * Tests the weekly programme: a database file copied from StreamingAssets and replaced by a server
 * copy, media cached on disk, the programme panel, the event and show reminders, the now-playing
 * texts and the live info mirror. Boot prepares the run, either with the shipped weekdays file or
 * one written for the test, and with a served copy or an unreachable server URL. Today builds a
 * weekdays text for the current local and UTC days, so time-based tests can place shows minutes
 * from now. Most waits are polling with Until or stepping simulated time with Host.Run, and
 * results are read from logs and scene texts.
 */
using System.Text;
using UnityEngine.Video;

namespace Tests
{
    /// <summary>The weekly programme: content cache, media downloads, the programme panel, event reminders, the show reminder, what is on now and the live info display.</summary>
    public class ProgrammeTests
    {
        private const string P = "Canvas/Programme/";
        /// <summary>
        /// Loopback port 9 is given as the server URL whenever a test provides no server copy.
        /// </summary>
        private const string Offline = "http://127.0.0.1:9";

        /// <summary>
        /// One Monday with two entries: the first has times, a video, two images and a link, the
        /// second has only a title and so lists as "--:--".
        /// </summary>
        private const string Media = "[Monday]\n<Entry>\nTitle=Frühshow\nLocation=Studio Z\nStart=08:15\nEnd=09:45\nVideo=studio.mp4\n"
            + "<Description>\nZeile eins\n</Description>\n<Images>\nmorning.png\nevening.png\n</Images>\n"
            + "<Websites>\nKarte | https://example.org/karte\n</Websites>\n</Entry>\n<Entry>\nTitle=Ohne Zeit\n</Entry>\n";

        /// <summary>Boots to the main scene; weekdays replaces the shipped file, server (when given) is the server's copy, otherwise offline.</summary>
        private static AppRun Boot(string weekdays = null, string server = null)
        {
            return Main(null, s =>
            {
                // To replace the shipped file, a fresh assets folder is built with the
                // localization terms copied in, and StreamingAssets is pointed at it before
                // weekdays.txt is written.
                if (weekdays != null)
                {
                    string assets = Path.Combine(s.AppDir, "assets");
                    Directory.CreateDirectory(Path.Combine(assets, "Localization"));
                    File.Copy(Path.Combine(s.StreamingAssets, "..", "Localization", "terms.csv"), Path.Combine(assets, "Localization", "terms.csv"));
                    s.StreamingAssets = Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets")).FullName;
                    File.WriteAllText(Path.Combine(s.StreamingAssets, "weekdays.txt"), weekdays);
                }
                if (server != null)
                {
                    File.WriteAllText(Path.Combine(s.ServerDataDir, "content", "weekdays.txt"), server);
                }
                else
                {
                    s.ServerUrl = Offline;
                }
            }, server != null, 0f);
        }

        /// <summary>Today's shows (local day for the reminders, UTC day for what is on now), each with local and UTC times.</summary>
        private static string Today(params (string title, DateTime start, int minutes)[] shows)
        {
            var sb = new StringBuilder();
            // Distinct leaves a single day section when the local and UTC weekdays match, and two
            // sections otherwise.
            foreach (string day in new[] { DateTime.Now.DayOfWeek.ToString(), DateTime.UtcNow.DayOfWeek.ToString() }.Distinct())
            {
                sb.Append('[').Append(day).Append("]\n");
                foreach (var (title, start, minutes) in shows)
                {
                    DateTime end = start.AddMinutes(minutes);
                    sb.Append($"<Entry>\nTitle={title}\nLocation=Studio {title}\nStart={start:HH:mm}\nEnd={end:HH:mm}\n")
                        .Append($"StartUTC={start.ToUniversalTime():HH:mm}\nEndUTC={end.ToUniversalTime():HH:mm}\n</Entry>\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Counts log lines with the given prefix, such as "Cached:" for each media file stored.
        /// </summary>
        private static int Count(string start) => Host.Log.Count(l => l.StartsWith(start));

        private static void Click(AppRun run, string path) => run.Run("click " + path);

        [Fact]
        public void ShippedDatabaseIsCopiedAndReadWholeThenTheServersCopyReplacesItAndStaysOffline()
        {
            using AppRun run = Boot(server: Media);
            // The shipped file is loaded first (7 days, 14 events) and then replaced once the
            // server copy is fetched (1 day).
            Until(() => Logged("Database reloaded: 1 days"));
            Assert.True(Logged("Initial database copied from StreamingAssets.") && Logged("Loaded 7 days."));
            Assert.True(Logged("Loaded 14 events.") && Logged("Reminder-System geladen: 14 Shows") && Logged("NowPlaying geladen: 14 Shows"));
            string local = Path.Combine(run.Settings.PersistentDataPath, "weekdays.txt");
            Assert.Equal(Media, File.ReadAllText(local));

            // With the server unreachable on the next start, the update is skipped and the saved
            // server copy stays in use.
            run.Settings.ServerUrl = Offline;
            run.RestartToMain(0f);
            Until(() => Logged("Database update skipped"));
            Assert.True(Logged("Loaded 1 days.") && File.ReadAllText(local) == Media);
        }

        [Fact]
        public void MediaIsDownloadedIntoTheCacheOnceAndReused()
        {
            using AppRun run = Boot(server: Media);
            Until(() => Logged("Database reloaded"));
            Click(run, P + "Days/Monday");
            Click(run, P + "Entries/EntryButton(Clone)#2");
            // Opening Monday and then the second entry caches two files; the second entry itself
            // shows no video or image.
            Until(() => Count("Cached:") == 2);
            Host.Run(0.5f);
            Assert.True(!Get<VideoPlayer>(P + "Panel/Video").isPlaying && !Find(P + "Panel/VideoOutput").activeSelf && !Find(P + "Panel/Image").activeSelf);
            Click(run, P + "Entries/EntryButton(Clone)");
            // Showing the first entry caches one more file, for 3; opening Monday again must keep
            // the count at 3.
            Until(() => Count("Cached:") == 3, null, 6f);
            Host.Run(6f);
            Click(run, P + "Days/Monday");
            Host.Run(1f);
            Assert.Equal(3, Count("Cached:"));
            Assert.True(File.Exists(Path.Combine(run.Settings.PersistentDataPath, "Images", "evening.png")));
            Assert.True(File.Exists(Path.Combine(run.Settings.PersistentDataPath, "Videos", "studio.mp4")));
        }

        [Fact]
        public void ADayListsItsEntriesAndShowsOneWithSlideshowVideoAndLinksReloadsOnUpdateAndClosesWithAFade()
        {
            using AppRun run = Boot(server: Media);
            Click(run, P + "Days/Monday");
            // "Guten Morgen" is the title shown before the first entry has loaded.
            Assert.Equal("Guten Morgen", Text(P + "Panel/Title"));
            VideoPlayer video = Get<VideoPlayer>(P + "Panel/Video");
            Image image = Get<Image>(P + "Panel/Image");
            Until(() => Text(P + "Panel/Title") == "Frühshow" && video.isPlaying && image.sprite.texture.width == 96);
            Assert.Equal(new[] { "08:15  Frühshow", "--:--  Ohne Zeit" }, Find(P + "Entries").GetComponentsInChildren<TMP_Text>().Select(t => t.text));
            Assert.Equal("Monday|Zeile eins\n|Studio Z|08:15 - 09:45", string.Join("|", new[] { "Day", "Description", "Location", "Time" }.Select(n => Text(P + "Panel/" + n))));
            Assert.True(Find(P + "Panel/VideoOutput").activeSelf);

            Sprite first = image.sprite;
            Texture2D texture = first.texture;
            // For four seconds the slideshow keeps the first image; the next two seconds must swap
            // it, and the old sprite and texture are destroyed, which Unity reports as null.
            Host.Run(4f);
            Assert.Same(first, image.sprite);
            Until(() => image.sprite != first && image.sprite.texture.width == 96, null, 2f);
            Assert.True(first == null && texture == null);

            Click(run, P + "Panel/Websites/WebsiteButton(Clone)");
            Assert.Contains("https://example.org/karte", Host.OpenedUrls);
            Click(run, P + "Entries/EntryButton(Clone)#2");
            Host.Run(0.1f);
            // An entry without times clears the time and hides the video and image.
            Assert.True(Text(P + "Panel/Time") == "" && !video.isPlaying && !Find(P + "Panel/VideoOutput").activeSelf && !image.gameObject.activeSelf);
            Click(run, P + "Days/Sunday");
            Assert.True(Logged("No data found for Sunday"));

            Click(run, P + "Panel/Close");
            Host.Run(0.15f);
            // Shortly after Close the panel is mid-fade, with alpha between 0.1 and 0.9, and later
            // it is inactive.
            Assert.InRange(Get<CanvasGroup>(P + "Panel").alpha, 0.1f, 0.9f);
            Host.Run(0.5f);
            Assert.False(Find(P + "Panel").activeSelf);
            // Reloading the database must not reopen a closed panel.
            run.Run("call Canvas/Programme ReloadDatabase", 0.5f);
            Assert.False(Find(P + "Panel").activeSelf);
        }

        [Fact]
        public void EventPopupShowsEachReminderOnceAndANewDayStartsOver()
        {
            // The current time is cut down to the whole minute, so A starts this minute and B
            // starts the next one.
            DateTime now = DateTime.Now, minute = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute));
            using AppRun run = Boot(Today(("A", minute, 60), ("B", minute.AddMinutes(1), 60)));
            const string E = "Canvas/Layouts/Classic/Popup/Event/";
            Until(() => Text(E + "Title") != "");
            string title = Text(E + "Title");
            // Either show may pop up first, so the expected start follows the title that is shown.
            string start = (title == "A" ? minute : minute.AddMinutes(1)).ToString("HH:mm");
            Assert.Equal($"Studio {title}|{start}|Die Veranstaltung beginnt jetzt.", $"{Text(E + "Location")}|{Text(E + "Time")}|{Text(E + "Description")}");
            // After 65 seconds, past both starts, exactly one reminder line has been logged.
            Host.Run(65f, 0.5f);
            Assert.Equal(1, Count("Reminder: "));

            // Clearing the stored day name makes the next check see a new day and allow reminders
            // again.
            Ui.Set(Get<ShowNotificationManager>("World/ShowNotifications"), "currentDayName", "");
            Host.Run(31f, 0.5f);
            Assert.True(Logged("New Day") && Count("Reminder: ") == 2);
        }

        [Fact]
        public void ShowReminderAppearsMinutesBeforeATodaysShowAndCloses()
        {
            DateTime show = DateTime.Now.AddMinutes(3);
            using AppRun run = Boot(Today(("Bald", show, 30), ("Vorbei", DateTime.Now.AddMinutes(-1), 30)));
            Host.Run(0.5f);
            Assert.Equal("📻 Sendungserinnerung", Text("Canvas/ShowReminder/Panel/Title"));
            Assert.Equal($"Bald\n\nBeginnt in 5 Minuten\n\nStart: {show:HH:mm}", Text("Canvas/ShowReminder/Panel/Message"));
            Click(run, "Canvas/ShowReminder/Panel/Close");
            Host.Run(1f);
            Assert.False(Find("Canvas/ShowReminder/Panel").activeSelf);
        }

        [Fact]
        public void NowPlayingShowsTheCurrentAndNextShowAndRefreshesEveryMinute()
        {
            DateTime now = DateTime.Now;
            using AppRun run = Boot(Today(("Läuft", now.AddMinutes(-1), 3), ("Danach", now.AddMinutes(4), 30)));
            const string N = "Canvas/NowPlaying/";
            Host.Run(0.1f);
            Assert.Equal($"🎵 Jetzt läuft\n\nLäuft|🕒 Bis {now.AddMinutes(2):HH:mm}|⏭ Nächste Show\n\nDanach\nStart: {now.AddMinutes(4):HH:mm}",
                $"{Text(N + "NowPlayingText")}|{Text(N + "CurrentTimeText")}|{Text(N + "NextShowText")}");

            // A file with an empty day is loaded, but the texts keep their old values until the
            // minute refresh, which falls between 58 and 60.5 seconds.
            File.WriteAllText(Path.Combine(run.Settings.StreamingAssets, "weekdays.txt"), "[Someday]\n");
            run.Do("call Canvas/NowPlaying LoadShows");
            Host.Run(58f, 0.5f);
            Assert.StartsWith("🎵 Jetzt läuft", Text(N + "NowPlayingText"));
            Host.Run(2.5f);
            Assert.Equal("🎵 Aktuell keine Show||⏭ Keine weitere Show", $"{Text(N + "NowPlayingText")}|{Text(N + "CurrentTimeText")}|{Text(N + "NextShowText")}");

            DateTime utc = DateTime.UtcNow;
            // The show starts at 23:59 UTC on the previous day and ends a minute from now, so it
            // crosses midnight and still counts as running.
            File.WriteAllText(Path.Combine(run.Settings.StreamingAssets, "weekdays.txt"),
                $"[{utc.AddDays(-1).DayOfWeek}]\n<Entry>\nTitle=Nacht\nStartUTC=23:59\nEndUTC={utc.AddMinutes(1):HH:mm}\n</Entry>\n");
            run.Run("call Canvas/NowPlaying LoadShows", "call Canvas/NowPlaying UpdateNowPlaying");
            Assert.Equal("🎵 Jetzt läuft\n\nNacht", Text(N + "NowPlayingText"));
        }

        [Fact]
        public void LiveInfoMirrorsTheProgrammeAndTheProfileEveryFrame()
        {
            using AppRun run = Boot();
            const string L = "Canvas/LiveInfo/";
            Host.Run(0.5f);
            run.Run("type Canvas/Profile/Login/Name Alice", "type Canvas/Profile/Login/Age 30", "click Canvas/Profile/Login/Create");
            Get<TMP_Text>(P + "Panel/Title").text = "Titel";
            Image source = Get<Image>(P + "Panel/Image");
            source.color = Color.red;
            source.gameObject.SetActive(false);
            // One frame is enough for the live info to copy the title, the profile name and age,
            // the avatar, and the image's sprite, colour and active state, which shows as a
            // disabled display.
            Host.Step(1f / 30f);
            Image display = Get<Image>(L + "ImageDisplay");
            Assert.Equal("Titel|Alice|30", Text(L + "TitleDisplay") + "|" + Text(L + "ProfileText1Display") + "|" + Text(L + "ProfileText2Display"));
            Assert.Equal("Avatar1", Get<Image>(L + "ProfileImageDisplay").sprite?.name);
            Assert.True(display.sprite == source.sprite && display.color.Equals(Color.red) && !display.enabled);
        }
    }
}
