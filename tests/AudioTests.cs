/*
 * Drives the booted program with the local server through the shared run harness, sending typed
 * commands such as click, slide, type, key, drag, toggle and call, then running frames and
 * checking AudioSource state, UI texts, saved files, PlayerPrefs and the log. Music tests share
 * three helpers: Wav writes tones, BrowseMusic puts them in a folder and queues that folder as the
 * next dialog answer, and Click presses a button and waits for a given title to play. Several
 * tests call RestartToMain to show that settings survive into the next launch on the same folders.
 */
using Crosstales.UI.Audio;
using I2.Loc;
using KnobUI;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace Tests
{
    /// <summary>Music player, radios, master and per-source audio settings, chat sounds, equalisers, video playlist, radio achievements and the toast.</summary>
    public class AudioTests
    {
        /// <summary>
        /// M, R and S are path prefixes for the music player, radio and audio settings panels.
        /// Sunrise keeps the "{server}" placeholder, so it only becomes a real URL inside a prefs
        /// string given to Boot, where Main replaces it.
        /// </summary>
        private const string M = "Canvas/Music/", R = "Canvas/Radio/", S = "Canvas/AudioSettings/", Sunrise = "{server}/streams/sunrise";

        /// <summary>Boots with the local server to the main scene with the given PlayerPrefs ("{server}" is its URL).</summary>
        private static AppRun Boot(string prefs = null, Action<Settings> configure = null) => Main(prefs, configure, true);

        /// <summary>
        /// Hides the shared Text helper so that one path works for both label kinds: it reads a
        /// TMP_Text when the object has one, otherwise the legacy UI Text.
        /// </summary>
        private static string Text(string path) => Find(path).GetComponent<TMP_Text>()?.text ?? Get<Text>(path).text;

        private static AudioSource Source(string path) => Get<AudioSource>(path);

        /// <summary>A mono 16-bit PCM WAV tone at 8 kHz.</summary>
        private static void Wav(string path, float seconds, float frequency)
        {
            // At 8000 samples a second, 1.5 s gives n = 12000 samples, or 24000 data bytes at two
            // bytes each.
            const int rate = 8000;
            int n = (int)(seconds * rate);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var w = new BinaryWriter(File.Create(path));
            w.Write("RIFF"u8);
            // RIFF chunk size is the 36 header bytes that follow it plus the sample data; for 1 s
            // that is 36 + 16000 = 16036.
            w.Write(36 + n * 2);
            w.Write("WAVEfmt \x10\0\0\0\x01\0\x01\0"u8);
            w.Write(rate);
            // Byte rate for one channel of two-byte samples, 16000 here.
            w.Write(rate * 2);
            w.Write("\x02\0\x10\0data"u8);
            // Data chunk size, which must match the samples written below or players would read
            // past the end or stop early.
            w.Write(n * 2);
            for (int i = 0; i < n; i++)
            {
                // 25000 stays inside the short range of ±32767, so the sine never wraps.
                w.Write((short)(25000 * Math.Sin(2 * Math.PI * frequency * i / rate)));
            }
        }

        /// <summary>A folder b.wav (1 s), a.wav (1.5 s), Sub/c.wav (2 s, bass) and a text file, chosen in the music player's folder dialog.</summary>
        private static void BrowseMusic(AppRun run)
        {
            // Lives under AppDir, so Dispose deletes it with the rest of the run.
            string dir = Path.Combine(run.Settings.AppDir, "music");
            Wav(Path.Combine(dir, "b.wav"), 1f, 440);
            Wav(Path.Combine(dir, "a.wav"), 1.5f, 330);
            // The tone in a subfolder and the text file show that the scan recurses and skips
            // non-audio files, because the expected rows are exactly a, b and c.
            Wav(Path.Combine(dir, "Sub", "c.wav"), 2f, 80);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "no music");
            // Appended rather than written, because the answers file can hold several queued
            // answers, one per line; this line answers the Browse folder dialog.
            File.AppendAllText(run.Settings.FileDialogAnswers, dir + "\n");
            run.Run("click " + M + "Browse");
            // a plays first although b is written first, because the playlist is sorted by name.
            Until(() => Title == "a" && Source("Canvas/Music").isPlaying, "first track plays");
        }

        /// <summary>
        /// Read afresh on each use, so Until conditions see every title change.
        /// </summary>
        private static string Title => Text(M + "Title");

        /// <summary>
        /// includeInactive is true, so rows hidden by the search filter are still returned and the
        /// indexes keep the sorted order a, b, c.
        /// </summary>
        private static PlaylistItemUI[] Rows => Find(M + "Playlist").GetComponentsInChildren<PlaylistItemUI>(true);

        private static void Click(AppRun run, string button, string title)
        {
            run.Run("click " + M + button);
            Until(() => Title == title && Source("Canvas/Music").isPlaying, title + " plays");
        }

        [Fact]
        public void MusicPlayerScansSortedPlaysRowsAndControlsWithWrapVolumeFilterAndTime()
        {
            using AppRun run = Boot();
            BrowseMusic(run);
            AudioSource source = Source("Canvas/Music");
            // A row that is playing is scaled above 1 while the others stay at 1.
            Assert.Equal("a|b|c", string.Join("|", Rows.Select(r => r.TrackName)));
            Assert.True(Rows[0].transform.localScale.x > 1f && Rows[1].transform.localScale.x == 1f);

            // The "#3" suffix picks the third Track(Clone) row, which is c in the sorted list.
            Click(run, "Playlist/Track(Clone)#3", "c");
            Assert.True(Rows[2].transform.localScale.x > 1f && Rows[0].transform.localScale.x == 1f);
            // After 1.1 s of the 2 s track c, the labels read 00:01 of 00:02.
            Host.Run(1.1f);
            Assert.Equal("00:01|00:02", Text(M + "Time") + "|" + Text(M + "Duration"));
            // Next from the last track wraps to a, and Previous from a wraps back to c.
            Click(run, "Next", "a");
            Click(run, "Previous", "c");

            Host.Run(0.3f);
            run.Run("click " + M + "Pause", 0.5f);
            float paused = source.time;
            Assert.True(!source.isPlaying && paused > 0f);
            run.Run("click " + M + "Play", 0.2f);
            Assert.True(source.isPlaying && source.time > paused);
            // Stop keeps the title but resets time to zero, and the 3 s of frames show that it
            // does not start again by itself.
            run.Run("click " + M + "Stop", 3f);
            Assert.True(!source.isPlaying && source.time == 0f && Title == "c" && Text(M + "Time") == "00:00");

            run.Run("slide " + M + "Volume 0.3", 0.2f);
            Assert.Equal(0.3f, source.volume);
            // "B" matches b although the title is lower case; the other rows are deactivated
            // rather than removed, hence the activeSelf filter.
            run.Run("type " + M + "Search B");
            Assert.Equal("b", string.Join("|", Rows.Where(r => r.gameObject.activeSelf).Select(r => r.TrackName)));
            // These keys, sent after typing in the search field, leave playback stopped and the
            // track unchanged.
            run.Run("key Space", "key RightArrow");
            Host.Run(0.5f);
            Assert.True(!source.isPlaying && Title == "c");
        }

        [Fact]
        public void TrackEndsFollowTheRepeatModeAndKeysSeekAndShuffleWork()
        {
            using AppRun run = Boot();
            BrowseMusic(run);
            AudioSource source = Source("Canvas/Music");
            Click(run, "Playlist/Track(Clone)#3", "c");
            // The default repeat mode is repeat all, so the 2 s track c ends and wraps to a within
            // 3 s.
            Until(() => Title == "a", "repeat all wraps to the first track", 3f);

            // One click from the default mode gives Off, and a second click gives One.
            run.Run("click " + M + "Repeat");
            Assert.Equal("Repeat: Off", Text(M + "Repeat/Label"));
            Click(run, "Playlist/Track(Clone)#2", "b");
            // b lasts 1 s, so with repeat off the player moves on to c; once c ends it stays on c,
            // stopped.
            Until(() => Title == "c", "repeat off moves on before the last track", 2f);
            Host.Run(2.5f);
            Assert.True(Title == "c" && !source.isPlaying);

            run.Run("click " + M + "Repeat");
            Assert.Equal("Repeat: One", Text(M + "Repeat/Label"));
            Click(run, "Playlist/Track(Clone)#2", "b");
            Host.Run(1.5f);
            // After 1.5 s the 1 s track b has ended and restarted, so its time is back under 0.6
            // s.
            Assert.True(Title == "b" && source.isPlaying && source.time < 0.6f);

            // b is 1 s long, so 0.5 lands at 0.5 s whether the slider is read as a fraction or as
            // seconds.
            run.Run("slide " + M + "Seek 0.5");
            Assert.Equal(0.5f, source.time, 2);
            // Space toggles between pause and play, as the next two checks show.
            run.Run("key Space", 0.1f);
            Assert.False(source.isPlaying);
            run.Run("key Space", 0.1f);
            Assert.True(source.isPlaying);
            run.Run("key RightArrow");
            Until(() => Title == "c", "right arrow plays the next track");
            run.Run("key LeftArrow");
            Until(() => Title == "b", "left arrow plays the previous track");

            run.Run("click " + M + "Shuffle");
            Assert.Equal(Color.green, Get<Image>(M + "Shuffle").color);
            // Shuffle picks at random, so only playback is checked, not the title.
            run.Run("click " + M + "Next");
            Until(() => source.isPlaying && source.time > 0f, "shuffle plays some track");
        }

        [Fact]
        public void RadioPlaysAStreamWithItsIcyInfoSavesListsPlaysDeletesExportsAndImportsStations()
        {
            using AppRun run = Boot();
            string server = run.Settings.ServerUrl, file = Path.Combine(run.Settings.PersistentDataPath, "ownstations.txt");
            // With an empty URL field, Play only asks for a URL.
            run.Run("click " + R + "Play");
            Assert.Equal("Enter URL", Text(R + "Status"));
            run.Run("type " + R + "Url " + server + "/streams/sunrise", "click " + R + "Play");
            Until(() => Text(R + "Status") == "Playing", "stream plays");
            // The Info text is built from the stream's ICY headers sent by the local server.
            Assert.Equal("Station: Radio Sunrise\nGenre: Pop\nBitrate: 128\nMorning hits all day", Text(R + "Info"));
            Assert.Equal("sunrise", Source("Canvas/Radio").clip.name);

            run.Run("click " + R + "Save");
            Until(() => Text(R + "Status") == "Saved", "saved");
            run.Run("type " + R + "Url " + server + "/streams/lounge", "type " + R + "Alias Chill", "click " + R + "Save");
            // The first line of the file is not a station row (the delete check below skips it),
            // so two stations give three lines. The backup has the two lines the file held after
            // the first save.
            Until(() => File.ReadAllLines(file).Length == 3, "second station saved");
            // The alias Chill fills the first field, while the stream's own ICY name, genre,
            // bitrate and description stay in later fields.
            Assert.Equal("Chill;" + server + "/streams/lounge;MP3;MP3;Night Lounge;Chillout;96;0;Calm music for the night;;0;0;;;;", File.ReadAllLines(file)[2]);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(run.Settings.PersistentDataPath, "ownstations_backup.txt")).Length);
            const string Row = R + "Stations/StationRow(Clone)#";
            Assert.Equal("Radio Sunrise|Chill", Text(Row + "1/StationNameText") + "|" + Text(Row + "2/StationNameText"));
            // Neighbouring rows get different background colours.
            Assert.NotEqual(Get<Image>(Row + "1").color, Get<Image>(Row + "2").color);

            run.Run("click " + Row + "2/PlayButton");
            Until(() => Text(R + "Status") == "Playing" && Text(R + "Info").StartsWith("Station: Night Lounge"), "saved station plays");
            // A URL the server does not serve ends in Failed, whereas the endless nonstop stream
            // still plays.
            run.Run("type " + R + "Url " + server + "/streams/none", "click " + R + "Play");
            Until(() => Text(R + "Status") == "Failed", "a missing stream fails");
            run.Run("type " + R + "Url " + server + "/streams/nonstop", "click " + R + "Play");
            Until(() => Text(R + "Status") == "Playing" && Source("Canvas/Radio").clip.name == "nonstop", "a live stream plays");
            run.Run("click " + R + "Stop");
            Assert.True(Text(R + "Status") == "Stopped" && !Source("Canvas/Radio").isPlaying);

            string export = Path.Combine(run.Settings.AppDir, "export");
            // Two answers are queued in order: the export path, to which ".txt" is added, and the
            // file to import.
            File.AppendAllText(run.Settings.FileDialogAnswers, export + "\n" + file.Replace("ownstations", "other") + "\n");
            // The import file holds the header and the Radio Sunrise line, so importing brings
            // that station back as row 1.
            File.WriteAllLines(file.Replace("ownstations", "other"), File.ReadAllLines(file).Take(2));
            run.Run("click " + Row + "1/DeleteButton", 0.1f);
            // Deleting row 1 leaves only Chill after the header line.
            Assert.Equal("Chill", string.Join("|", File.ReadAllLines(file).Skip(1).Select(l => l.Split(';')[0])));
            run.Run("click " + R + "Export");
            // The export is a byte-for-byte copy of the stations file.
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(export + ".txt"));
            run.Run("click " + R + "Import", 0.1f);
            Assert.True(Text(R + "Status") == "Stations imported" && Text(Row + "1/StationNameText") == "Radio Sunrise");
        }

        [Fact]
        public void RadioManagerPlaysTheLastOrDefaultStationReconnectsAndKeepsStationsAndFavourites()
        {
            using AppRun run = Boot(configure: s =>
            {
                Directory.CreateDirectory(s.PersistentDataPath);
                // Seeds lastStation before boot, so the manager starts on lounge instead of its
                // default.
                File.WriteAllText(Path.Combine(s.PersistentDataPath, "radio_data.json"), "{\"lastStation\":\"" + s.ServerUrl + "/streams/lounge\"}");
            });
            const string G = "Canvas/RadioManager/";
            AudioSource source = Source("Canvas/RadioManager");
            Until(() => source.isPlaying && source.clip.name == "lounge", "last station plays at start");
            string server = run.Settings.ServerUrl, data = Path.Combine(run.Settings.PersistentDataPath, "radio_data.json");
            // Broken points at a URL the server does not serve; it is used for the retry check.
            foreach (var (name, url) in new[] { ("Sun", "/streams/sunrise"), ("Broken", "/streams/none"), ("Chill", "/streams/lounge") })
            {
                run.Run("type " + G + "Name " + name, "type " + G + "Url " + server + url, "click " + G + "Add");
            }
            // Favorite and Play both act on the station named in the Name field.
            run.Run("type " + G + "Name Sun", "click " + G + "Favorite", "click " + G + "Play");
            Until(() => source.isPlaying && source.clip.name == "sunrise", "a station plays by name");
            // "call" invokes the manager's Play method directly with a URL argument.
            run.Run("call " + G + " Play " + server + "/streams/nonstop");
            Until(() => source.isPlaying && source.clip.name == "nonstop", "a live station plays");
            // Chill is favourited and then unfavourited, so it ends up only in the station list.
            run.Run("type " + G + "Name Chill", "click " + G + "Favorite", "click " + G + "Unfavorite");
            run.Run("type " + G + "Name Broken", "click " + G + "Favorite", "click " + G + "Play");
            int Errors() => Host.Log.Count(l => l.Contains("Radio error"));
            Until(() => Errors() == 1, "a failing station");
            // The retry comes at least 2 s after the first error, and the source stays silent in
            // between.
            float failed = Time.time;
            Until(() => Errors() == 2, "a failing station is tried again", 5f);
            Assert.True(Time.time - failed >= 2f && !source.isPlaying);
            // Remove acts on the named Broken station and takes it off both lists, leaving
            // favourite 0 as Sun.
            run.Run("click " + G + "Remove", "call " + G + " PlayFavorite 0");
            Until(() => source.isPlaying && source.clip.name == "sunrise", "a favourite plays");
            // Stop also clears the clip, not just playback.
            run.Run("click " + G + "Stop", 3f);
            Assert.True(!source.isPlaying && source.clip == null);
            var db = JsonUtility.FromJson<UnityRadioManager.RadioDB>(File.ReadAllText(data));
            // Stations, favourites and the last played URL are all saved to radio_data.json.
            Assert.Equal("Sun,Chill|Sun|" + server + "/streams/sunrise", string.Join(",", db.stations.Select(s => s.name)) + "|" + string.Join(",", db.favorites.Select(s => s.name)) + "|" + db.lastStation);

            // With the data file gone, the next launch falls back to the default station, sunrise.
            File.Delete(data);
            run.RestartToMain();
            Until(() => Source("Canvas/RadioManager").isPlaying && Source("Canvas/RadioManager").clip.name == "sunrise", "default station plays at start");
        }

        [Fact]
        public void MasterAudioSettingsReachEverySourceAndViewAreSavedStepAndReset()
        {
            using AppRun run = Boot();
            string[] sources = { "Canvas/Music", "Canvas/Radio", "Canvas/Popups", "Canvas/Audio/Player" };
            run.Run("click Canvas/AudioSettingsButton", 0.1f);
            // The settings below reach every listed source. Worked numbers: volume 0.5 minus one
            // VolumeDown step gives 0.45, and pitch 1 plus one PitchUp step gives 1.125.
            run.Run("slide " + S + "VolumeSlider 0.5", "slide " + S + "PanSlider -0.5", "toggle " + S + "Mute", "toggle " + S + "Loop", "click " + S + "PitchUp");
            run.Run("click " + S + "VolumeDown", 0.5f);
            foreach (string path in sources)
            {
                AudioSource s = Source(path);
                Assert.True(s.panStereo == -0.5f && s.mute && s.loop, path);
                Assert.Equal(0.45f, s.volume, 3);
                Assert.Equal(1.125f, s.pitch, 3);
            }
            // Pan -0.5 on the -1..1 range shows as 25%, and pitch 1.125 shows as 112%.
            Assert.Equal("45%|112%|25%", Text(S + "VolumeLabel") + "|" + Text(S + "PitchText") + "|" + Text(S + "PanLabel"));
            Assert.True(Mathf.Approximately(Get<Knob>(S + "VolumeKnob").getKnobValue(), 0.45f) && Get<Toggle>(S + "Mute").isOn);
            Assert.Equal("45%", Text("Canvas/Audio/VolumeText"));
            // The separate audio panel slider also moves the master settings slider.
            run.Run("slide Canvas/Audio/VolumeSlider 0.3", 0.2f);
            Assert.Equal(0.3f, Get<Slider>(S + "VolumeSlider").value);

            run.RestartToMain();
            // After restart the saved volume, mute and loop are applied to the sources before the
            // panel is opened.
            Assert.True(Source("Canvas/Music").volume == 0.3f && Source("Canvas/Music").mute && PlayerPrefs.GetInt("MasterLoop") == 1);
            run.Run("click Canvas/AudioSettingsButton", 0.1f);
            Assert.Equal("30%", Text(S + "VolumeLabel"));
            run.Run("click " + S + "Reset", 0.2f);
            Assert.True(Source("Canvas/Radio").volume == 1f && !Source("Canvas/Radio").mute && Source("Canvas/Radio").pitch == 1f);
            Assert.Equal(0.2f, PlayerPrefs.GetFloat("MasterPitch"));
        }

        [Fact]
        public void AudioKnobsSetTheirSourceWithPercentLabelsAndKeepTheirPositions()
        {
            using AppRun run = Boot();
            const string K = "Canvas/AudioKnobs/";
            // Drag arguments are offsets; the checks only rely on volume going below 1 and pitch
            // going above 0.2.
            run.Run("drag " + K + "VolumeKnob -0.1 0.3");
            run.Run("drag " + K + "PitchKnob 0.1 0.3", 0.1f);
            float volume = Get<Knob>(K + "VolumeKnob").getKnobValue(), pitch = Get<Knob>(K + "PitchKnob").getKnobValue();
            Assert.True(volume < 1f && pitch > 0.2f);
            AudioSource source = Source("Canvas/AudioKnobs");
            // Volume takes the knob value as is, while pitch maps it onto 0.5..3, so a knob at 0.4
            // gives 0.5 + 0.4 × 2.5 = 1.5.
            Assert.True(source.volume == volume && Mathf.Approximately(source.pitch, Mathf.Lerp(0.5f, 3f, pitch)));
            Assert.Equal(Mathf.RoundToInt(volume * 100f) + "%|" + Mathf.RoundToInt(source.pitch * 100f) + "%", Text(K + "VolumeText") + "|" + Text(K + "PitchText"));

            run.RestartToMain();
            // The knob position and the source volume both survive the restart.
            Assert.True(Get<Knob>(K + "VolumeKnob").getKnobValue() == volume && Source("Canvas/AudioKnobs").volume == volume);
        }

        [Fact]
        public void ChatSoundsPlayOnceUnlessMutedKeepVolumeAndMuteAndReset()
        {
            using AppRun run = Boot();
            const string C = "Canvas/ChatSounds/";
            // Records each PlayOneShot clip, so the list shows what sounded without listening to
            // audio.
            var played = Source("ChatAudio").PlayedOneShots;
            run.Run("click " + C + "Message", "click " + C + "DJMessage");
            Assert.Equal("messageSound|djMessageSound", string.Join("|", played.Select(c => c.name)));
            run.Run("slide " + C + "Volume 0.4", "toggle " + C + "Mute", "click " + C + "Mention");
            // While muted, Mention adds no clip, so the count stays at 2.
            Assert.Equal(2, played.Count);

            run.RestartToMain();
            Assert.True(ChatAudioManager.Instance.IsMuted() && ChatAudioManager.Instance.GetVolume() == 0.4f);
            Assert.True(Get<Toggle>(C + "Mute").isOn && Get<Slider>(C + "Volume").value == 0.4f);
            // Reset removes the saved volume key and returns volume to 1; after the restart the
            // source is new, so System is its only clip.
            run.Run("click " + C + "Reset", "click " + C + "System");
            Assert.True(!PlayerPrefs.HasKey("CHAT_VOLUME") && ChatAudioManager.Instance.GetVolume() == 1f);
            Assert.Equal("systemSound", Source("ChatAudio").PlayedOneShots.Single().name);
        }

        [Fact]
        public void EqualiserBarsPeaksBeatsAndParticlesFollowWhatPlaysAndFallInSilence()
        {
            using AppRun run = Boot();
            // Stops the radio manager's default station so the bars start from silence.
            run.Run("click Canvas/RadioManager/Stop", 1f);
            Transform[] music = Find("World/MusicBars").GetComponentsInChildren<Transform>().Skip(1).ToArray();
            AdvancedMusicEqualizer eq = Get<AdvancedMusicEqualizer>("World/Visualizer");
            // In silence every bar rests at the base height of 0.1.
            Assert.True(music.All(b => b.localScale.y == 0.1f) && eq.bars3D.All(b => b.localScale.y == 0.1f));
            Assert.True(Vector3.Distance(new Vector3(0f, 0f, 5f), eq.bars3D[2].localPosition) < 0.001f);
            Color background = Camera.main.backgroundColor;
            MusicEqualizer bars = Get<MusicEqualizer>("Canvas/Music");
            // An extra bar, a large spectrum size and a clone without UI bars check that odd
            // setups run without index errors.
            bars.bars = bars.bars.Append(new GameObject("Bar9").transform).ToArray();
            eq.spectrumSize = 1000;
            AdvancedMusicEqualizer odd = UnityEngine.Object.Instantiate(eq);
            odd.uiBars = null;

            BrowseMusic(run);
            Click(run, "Playlist/Track(Clone)#3", "c");
            Host.Run(1f);
            Assert.True(odd.bars3D[1].localScale.y > 1f && !Logged("IndexOutOfRange"));
            // c is an 80 Hz bass tone, so the low bars rise above 1 while music bar 5 stays at
            // base height.
            Assert.True(music[1].localScale.y > 1f && music[5].localScale.y == 0.1f);
            Assert.True(eq.bars3D[1].localScale.y > 1f && eq.uiBars[1].rectTransform.sizeDelta.y == eq.bars3D[1].localScale.y);
            Assert.True(eq.peakIndicators[1].localPosition.y > 1f && eq.GetBassLevel() > 0f);
            // The top UI bar takes the colour at the end of the gradient.
            Assert.Equal(eq.colorGradient.Evaluate(1f), eq.uiBars[7].color);
            Assert.True(Logged("Beat Detected") && !Camera.main.backgroundColor.Equals(background));
            ParticleSystem particles = Get<ParticleSystem>("World/MusicParticles");
            Assert.True(particles.emission.rateOverTime.constant > 5f && particles.main.startSize.constant > 0.2f && particles.main.startSpeed.constant > 1f);

            // After Stop the bars fall back to 0.1, particle emission returns to 5 and peaks sink
            // below 2.
            run.Run("click " + M + "Stop", 3f);
            Assert.True(music.All(b => b.localScale.y == 0.1f) && eq.bars3D.All(b => b.localScale.y == 0.1f));
            Assert.True(particles.emission.rateOverTime.constant == 5f && eq.peakIndicators[1].localPosition.y < 2f);
        }

        [Fact]
        public void MixerEqualiserSlidersSetAndKeepTheEightBandsAndReset()
        {
            using AppRun run = Boot();
            const string E = "Canvas/Equalizer/";
            // The mixer is a private field, read by reflection to check the exposed band values.
            AudioMixer Mixer() => (AudioMixer)typeof(Unity2022Equalizer).GetField("mixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Get<Unity2022Equalizer>("Canvas/Equalizer"));
            // The VocalBoost preset overrides the Air slider, setting Air to 1 and UpperMid to
            // 2.5.
            run.Run("slide " + E + "Air 2.5", "click " + E + "VocalBoost");
            Assert.True(Mixer().GetFloat("EQ_Air", out float air) && air == 1f && Mixer().GetFloat("EQ_UpperMid", out float upper) && upper == 2.5f);
            run.Run("slide " + E + "Bass 3");

            run.RestartToMain();
            Assert.Equal(3f, Get<Slider>(E + "Bass").value);
            // Bass from the slider and Mid from the preset are both restored in the next launch.
            Assert.True(Mixer().GetFloat("EQ_Bass", out float bass) && bass == 3f && Mixer().GetFloat("EQ_Mid", out float mid) && mid == 2f);
            run.Run("click " + E + "Reset");
            Assert.True(Get<Slider>(E + "Mid").value == 1f && PlayerPrefs.GetFloat("EQ_Bass") == 1f);
        }

        [Fact]
        public void VideoPlaylistPlaysItsClipsInOrderIntoTheImageAndPausesAndStops()
        {
            using AppRun run = Boot();
            const string V = "Canvas/Video/";
            VideoPlayer player = Get<VideoPlayer>("Canvas/Video");
            // Video renders into the player's target texture, which the RawImage shows, starting
            // with the Intro clip.
            Assert.True(Get<RawImage>(V + "Screen").texture == player.targetTexture && player.clip.name == "Intro");
            float start = Time.time;
            Until(() => player.clip.name == "Studio" && player.isPlaying, "the next clip after the end and the pause");
            // The switch to Studio comes at least 4 s in, after Intro ends and the pause between
            // clips.
            Assert.True(Time.time - start >= 4f && Logged("Playing: Studio"));
            Host.Run(0.5f);
            run.Run("click " + V + "Pause", 0.5f);
            double paused = player.time;
            Assert.True(!player.isPlaying && paused > 0);
            run.Run("click " + V + "Play", 0.5f);
            Assert.True(player.isPlaying && player.time > paused);
            // Stop resets the position to zero, not just pausing.
            run.Run("click " + V + "Stop", 3f);
            Assert.True(!player.isPlaying && player.time == 0);
        }

        [Fact]
        public void StationPlaysCountAndUnlockTheTotalPerStationAllStationsAndStatisticAchievements()
        {
            using AppRun run = Boot("{\"PROFILE_CREATED\":1,\"STAT_StationsPlayed\":2,\"RADIO_TOTAL_PLAYS\":9,\"RADIO_URL_COUNT_" + Sunrise + "\":9}");
            AchievementSystem a = AchievementSystem.Instance;
            run.Run("click Canvas/Stations/Play");
            Until(() => a.IsUnlocked("RADIO_PLAYS10"), "ten plays in all");
            // One play brings both counters to 10 and unlocks both awards, while the all-stations
            // progress counts one station so far.
            Assert.True(a.IsUnlocked("SUNRISE10") && !a.IsUnlocked("ALL_RADIOS") && a.GetProgress("ALL_RADIOS") == 1);
            run.Run("click Canvas/Stations/Play");
            // Replaying the same station raises the total to 11 but not the all-stations progress.
            Until(() => PlayerPrefs.GetInt("RADIO_TOTAL_PLAYS") == 11, "a station played again");
            Assert.Equal(1, a.GetProgress("ALL_RADIOS"));
            run.Run("click Canvas/Stations/Next");
            Until(() => a.IsUnlocked("ALL_RADIOS"), "every station played");
            Assert.Equal(1, PlayerPrefs.GetInt("RADIO_URL_COUNT_" + run.Settings.ServerUrl + "/streams/lounge"));
            // STAT_StationsPlayed counts every play, repeats included: 2 + 3 = 5.
            Assert.True(a.IsUnlocked("STATIONS5") && PlayerPrefs.GetInt("STAT_StationsPlayed") == 5);
        }

        [Fact]
        public void ToastShowsThePlayersStatusTranslatedHidesAfterItsTimeAndAtOnceOnAnEmptyTerm()
        {
            using AppRun run = Boot();
            const string T = "Canvas/Toast/Panel";
            Assert.False(Find(T).activeSelf);
            // Status terms are translated into the current language, here German.
            LocalizationManager.CurrentLanguage = "German";
            run.Run("click Canvas/Stations/Play");
            Assert.True(Find(T).activeSelf && Text(T + "/Message") == "Verbinde...");
            Until(() => Text(T + "/Message") == "Läuft", "playing");
            // The toast is still shown 3.9 s after Stop and gone 0.2 s later.
            run.Run("click Canvas/Stations/Stop", 3.9f);
            Assert.True(Find(T).activeSelf && Text(T + "/Message") == "Gestoppt");
            Host.Run(0.2f);
            Assert.False(Find(T).activeSelf);
            run.Run("call Canvas/Toast ShowMessage Radio/Status/Error");
            Assert.True(Find(T).activeSelf);
            // An empty term hides the toast at once instead of showing an empty message.
            run.Run("call Canvas/Toast ShowMessage \"\"");
            Assert.False(Find(T).activeSelf);
        }
    }
}
