/*
 * Checks the panel components of the main scene by clicking, hovering, typing and pressing keys,
 * then reading which objects are active, CanvasGroup alpha, texts, colours and transforms after
 * the host has run. Clicks fails the test when a path resolves to no object. Paths under HelpBar
 * are taken from the root, and all others sit under the Panels path. Some tests restart to main or
 * boot with saved PlayerPrefs to check what survives a start. The clock tests compare against the
 * system time zones, allowing about two seconds of drift.
 */
using System.Globalization;

namespace Tests
{
    /// <summary>The main scene's windows, fades, hover effects, tooltips, selectors, flags and clocks.</summary>
    public class PanelsTests
    {
        private const string P = "Canvas/Panels/";

        /// <summary>
        /// Only 0.1 seconds of startup; tests that need a fade to finish run the host themselves.
        /// </summary>
        private static AppRun Boot(string prefs = null) => Main(prefs, seconds: 0.1f);

        private static GameObject Go(string path) => Find(P + path);

        private static bool Active(string path) => Go(path).activeSelf;

        private static float Alpha(string path) => Go(path).GetComponent<CanvasGroup>().alpha;

        private static string Text(string path) => Go(path).GetComponent<TMP_Text>().text;

        private static void Clicks(AppRun run, params string[] paths)
        {
            foreach (string path in paths)
            {
                // Each click's reply is checked for the missing-object message, so a misspelt path
                // fails at once instead of passing silently.
                Assert.DoesNotContain("No object", run.Do("click " + (path.StartsWith("HelpBar/") ? path : P + path)));
            }
        }

        [Fact]
        public void MenuButtonsShowHideAndToggleWindowsAndWindowFadeShowsAndHides()
        {
            using AppRun run = Boot();
            Clicks(run, "Windows/OpenSettings");
            Host.Run(0.5f);
            Assert.True(Active("Windows/Settings") && Alpha("Windows/Settings") == 1f);
            // ToggleAbout opens About and hides Settings, so only one window shows at a time.
            Clicks(run, "Windows/ToggleAbout");
            Host.Run(0.5f);
            Assert.True(Active("Windows/About") && !Active("Windows/Settings"));
            // The second ToggleAbout closes About; OpenNews names a window that does not exist and
            // Help has no manager, so both only log a message.
            Clicks(run, "Windows/ToggleAbout", "Windows/OpenNews", "HelpBar/Help", "ShowPopup");
            Host.Run(0.5f);
            Assert.False(Active("Windows/About"));
            Assert.True(Logged("Window 'news' not found on Windows") && Logged("No WindowManager assigned on Help"));
            Assert.True(Active("Popup") && Alpha("Popup") == 1f);
            Clicks(run, "Popup/HidePopup");
            Host.Run(0.5f);
            Assert.False(Active("Popup"));
        }

        [Fact]
        public void SidePanelMovesFlipsTheArrowAndFadesItsContents()
        {
            using AppRun run = Boot();
            // The closed drawer sits 400 units to the left; opening slides it to 0 and mirrors the
            // arrow with a scale x of −1.
            var drawer = (RectTransform)Go("SidePanel/Drawer").transform;
            Assert.Equal(new Vector2(-400f, 0f), drawer.anchoredPosition);
            Clicks(run, "SidePanel/TogglePanel");
            Host.Run(0.5f);
            Assert.Equal(Vector2.zero, drawer.anchoredPosition);
            Assert.Equal(-1f, Go("SidePanel/Arrow").transform.localScale.x);
            Assert.True(Active("SidePanel/Drawer/Stations") && Alpha("SidePanel/Drawer/Favourites") == 1f);
            // Open followed at once by Close leaves the drawer closed, so the later request wins.
            Clicks(run, "SidePanel/OpenPanel", "SidePanel/ClosePanel");
            Host.Run(0.5f);
            Assert.Equal(new Vector2(-400f, 0f), drawer.anchoredPosition);
            Assert.Equal(1f, Go("SidePanel/Arrow").transform.localScale.x);
            Assert.False(Active("SidePanel/Drawer/Stations"));
        }

        [Fact]
        public void FadersSwitchPagesFadeTheBannerTheImageAndTheActivatedObjects()
        {
            using AppRun run = Boot();
            // Next, Previous and Previous end on Page3, so stepping back past the first page wraps
            // to the last.
            Clicks(run, "Pages/Next");
            Host.Run(0.6f);
            Clicks(run, "Pages/Previous");
            Host.Run(0.6f);
            Clicks(run, "Pages/Previous");
            Host.Run(0.6f);
            Assert.True(Active("Pages/Page3") && !Active("Pages/Page1") && !Active("Pages/Page2") && Alpha("Pages/Page3") == 1f);

            // Space fades the banner out and its hint in; FadeIn shows the banner again, and it
            // fades out by itself within the next 4.1 seconds.
            run.Do("key Space");
            Host.Run(1.1f);
            Assert.True(!Active("BannerFade/Banner") && Alpha("BannerFade/BannerHint") == 1f);
            Clicks(run, "BannerFade/FadeIn");
            Host.Run(1.1f);
            Assert.True(Active("BannerFade/Banner") && Alpha("BannerFade/Banner") == 1f);
            Host.Run(4.1f);
            Assert.False(Active("BannerFade/Banner"));

            Clicks(run, "ImageFade/ToggleImage");
            Host.Run(1.1f);
            Assert.Equal(1f, Go("ImageFade/Picture").GetComponent<Image>().color.a);
            // The spotlight component has no image assigned, so it only logs its warning.
            Clicks(run, "HelpBar/Spotlight");
            Assert.True(Logged("Kein Image zugewiesen!"));

            // FadeInInfo shows both infos; HideInfo turns them off at once, ToggleInfo shows them
            // at full alpha with no wait, and FadeToggleInfo fades them out again.
            Clicks(run, "Activator/FadeInInfo");
            Host.Run(0.8f);
            Assert.True(Active("Activator/Info1") && Alpha("Activator/Info2") == 1f);
            Clicks(run, "Activator/HideInfo");
            Assert.False(Active("Activator/Info1"));
            Clicks(run, "Activator/ToggleInfo");
            Assert.True(Active("Activator/Info2") && Alpha("Activator/Info2") == 1f);
            Clicks(run, "Activator/FadeToggleInfo");
            Host.Run(0.6f);
            Assert.False(Active("Activator/Info1") || Active("Activator/Info2"));
        }

        [Fact]
        public void HoverShowsPanelsColoursAndScalesAndLeavingOrClickingUndoesThem()
        {
            using AppRun run = Boot();
            // After the hover delay the preview panel shows with its sprite, and the label and
            // help text are hidden; leaving brings the label back.
            run.Do("hover " + P + "Hover/HoverButton");
            Host.Run(1f);
            Assert.True(Active("Hover/HoverButton/Hoverover") && Alpha("Hover/HoverButton/Hoverover") == 1f);
            Assert.Equal("preview", Go("Hover/HoverButton/Hoverover/HoverImage").GetComponent<Image>().sprite.name);
            Assert.False(Active("Hover/Label") || Active("Hover/HoverButton/Hoverover/HelpText"));
            run.Do("leave " + P + "Hover/HoverButton");
            Host.Run(0.5f);
            Assert.True(!Active("Hover/HoverButton/Hoverover") && Active("Hover/Label") && Alpha("Hover/Label") == 1f);
            // A second hover of 0.6 seconds followed by a leave must end in the same state as the
            // first.
            run.Do("hover " + P + "Hover/HoverButton");
            Host.Run(0.6f);
            run.Do("leave " + P + "Hover/HoverButton");
            Host.Run(0.5f);
            Assert.True(!Active("Hover/HoverButton/Hoverover") && Active("Hover/Label") && Alpha("Hover/Label") == 1f);
            run.Do("hover " + P + "Hover/HoverButton");
            Host.Run(1f);
            // Clicking while the preview shows closes it and shows the icon.
            Clicks(run, "Hover/HoverButton");
            Assert.True(!Active("Hover/HoverButton/Hoverover") && Active("Hover/Icon"));

            run.Do("hover " + P + "Hover/ColorButton");
            Assert.Equal(Color.yellow, Go("Hover/ColorButton/Label").GetComponent<TMP_Text>().color);
            run.Do("hover " + P + "Hover/ColorImage");
            // Hovering another target puts the first button back to white.
            Assert.Equal(Color.white, Go("Hover/ColorButton").GetComponent<Image>().color);
            Assert.Equal(Color.cyan, Go("Hover/ColorImage").GetComponent<Image>().color);
            run.Do("hover " + P + "Hover/PressButton");
            Assert.Equal(Vector3.one * 1.2f, Go("Hover/PressButton/Icon").transform.localScale);
            run.Do("leave " + P + "Hover/PressButton");
            Assert.Equal(Vector3.one, Go("Hover/PressButton/Icon").transform.localScale);
        }

        [Fact]
        public void TooltipShowsAfterTheDelayFollowsTheMouseAndHidesOnLeave()
        {
            using AppRun run = Boot();
            Assert.False(Active("Tips/Tooltip"));
            // The cursor is set near the right edge: 0.3 seconds in nothing shows, by 0.8 seconds
            // the tooltip does, placed at (1620, 120), which is 180 left of and 70 above the
            // cursor.
            Input.mousePosition = new Vector3(1800f, 50f, 0f);
            run.Do("hover " + P + "Tips/TipButton");
            Host.Run(0.3f);
            Assert.False(Active("Tips/Tooltip"));
            Host.Run(0.5f);
            Assert.True(Active("Tips/Tooltip") && Alpha("Tips/Tooltip") == 1f);
            Assert.Equal("Live stream", Text("Tips/Tooltip/Title"));
            Assert.Equal("Plays the station's live stream.", Text("Tips/Tooltip/Description"));
            Assert.Equal(new Vector3(1620f, 120f, 0f), Go("Tips/Tooltip").transform.position);
            run.Do("leave " + P + "Tips/TipButton");
            Host.Run(0.3f);
            Assert.False(Active("Tips/Tooltip"));
            // Each TipToggle click flips HelpTip, first off and then on.
            Clicks(run, "Tips/TipToggle");
            Assert.False(Active("Tips/HelpTip"));
            Clicks(run, "Tips/TipToggle");
            Assert.True(Active("Tips/HelpTip"));
        }

        [Fact]
        public void SelectorAndToggleSaveKeepTheChoiceForTheNextStart()
        {
            using AppRun run = Boot();
            Assert.False(Active("Selector/Object1") || Active("Selector/Object2") || Active("Selector/Object3"));
            // Choosing 2 and turning on the save toggle keeps both the choice and the toggle
            // across a restart.
            Clicks(run, "Selector/Choice2");
            run.Do("toggle " + P + "SaveToggle");
            run.RestartToMain(0.1f);
            Assert.True(Active("Selector/Object2") && !Active("Selector/Object1") && !Active("Selector/Object3"));
            Assert.True(Go("SaveToggle").GetComponent<Toggle>().isOn);
            // Clear, Deselect and ResetToggle hide the object, delete its saved key and turn the
            // toggle off.
            Clicks(run, "Selector/Clear", "Selector/Deselect", "ResetToggle");
            Assert.False(Active("Selector/Object2"));
            Assert.False(PlayerPrefs.HasKey("SelectedObject"));
            Assert.False(Go("SaveToggle").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void ShowCaseShowsOneChildAtATime()
        {
            using AppRun run = Boot();
            // Runs until 10.1 seconds of scene time; there floor(10.1 × 0.2) = 2, so only Slide3
            // may be active.
            Host.RunUntil(() => Time.time >= 10.1f, 30f);
            int[] shown = Enumerable.Range(0, 6).Where(i => Active("ShowCase/Slide" + (i + 1))).ToArray();
            Assert.Equal(new[] { Mathf.FloorToInt(Time.time * 0.2f) }, shown);
        }

        [Fact]
        public void FlagsStepWithArrowsAndKeysAndTheDatabaseGivesTheCitysFlag()
        {
            using AppRun run = Boot();
            Image flag = Go("Flags/Flag").GetComponent<Image>();
            string[] names = { "de", "gb", "us", "jp" };
            // The start index comes from the sprite now shown. Right steps +1, then LeftArrow and
            // Left each step −1, which ends at start + 3 modulo 4.
            int start = Array.IndexOf(names, flag.sprite.name);
            Clicks(run, "Flags/Right");
            Assert.Equal(names[(start + 1) % 4], flag.sprite.name);
            run.Do("key LeftArrow");
            Host.Run(0.1f);
            Clicks(run, "Flags/Left");
            Assert.Equal(names[(start + 3) % 4], flag.sprite.name);
            // Typing a city into the search sets the city flag sprite from the database.
            run.Do("type " + P + "CityClock/Search Tokyo");
            Assert.Equal("🇯🇵", Go("CityClock/CityFlag").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void DateTimeDisplayShowsTheLocalDateAndTime()
        {
            using AppRun run = Boot();
            // The label must match this exact pattern and lie between 1 second ahead of and 2
            // seconds behind now.
            DateTime shown = DateTime.ParseExact(Text("DateTime"), "dd.MM.yy - HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now - shown).TotalSeconds, -1, 2);
        }

        [Fact]
        public void WorldClockListsSearchesAndShowsTheChosenZone()
        {
            using AppRun run = Boot();
            TMP_Dropdown zones = Go("WorldClock/Zones").GetComponent<TMP_Dropdown>();
            // The list holds every system time zone, starts on the local one and shows no
            // difference for it.
            Assert.Equal(TimeZoneInfo.GetSystemTimeZones().Count, zones.options.Count);
            Assert.StartsWith(TimeZoneInfo.Local.Id + ": ", Text("WorldClock/Selected"));
            Assert.Equal("Difference: Same Time", Text("WorldClock/Difference"));
            // The search narrows the list to one entry with its offset in front; 1.1 seconds later
            // the selected label shows that zone's time.
            run.Do("type " + P + "WorldClock/Search kolkata");
            Assert.Equal(new[] { "UTC+05:30  Asia/Kolkata" }, zones.options.Select(o => o.text));
            Host.Run(1.1f);
            DateTime kolkata = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Asia/Kolkata"));
            Assert.Matches(@"^Asia/Kolkata: \d\d:\d\d:\d\d$", Text("WorldClock/Selected"));
            // Substring(14) skips the 14 characters of "Asia/Kolkata: ".
            Assert.InRange(Math.Abs((TimeSpan.Parse(Text("WorldClock/Selected").Substring(14)) - kolkata.TimeOfDay).TotalSeconds), 0, 2);
            double hours = (TimeZoneInfo.FindSystemTimeZoneById("Asia/Kolkata").GetUtcOffset(DateTime.UtcNow) - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalHours;
            // The difference is in signed hours with at most one decimal; a local zone at UTC+1,
            // for example, gives "+4.5 Hours".
            Assert.Equal(string.Format(CultureInfo.CurrentCulture, "Difference: {0}{1:0.#} Hours", hours > 0 ? "+" : "-", Math.Abs(hours)), Text("WorldClock/Difference"));
            Assert.Contains("Region:\nAsia/Kolkata\n\nUTC Offset:\nUTC +05:30\n\nDaylight Saving Time:\nInactive", Text("WorldClock/Info"));
            // After the toggle the time shows 12-hour hours with an AM/PM suffix.
            run.Do("toggle " + P + "WorldClock/Use24Hours");
            Assert.Equal(kolkata.ToString("hh"), Text("WorldClock/Selected").Substring(14, 2));
            Assert.EndsWith(kolkata.ToString(" tt"), Text("WorldClock/Selected"));
        }

        [Fact]
        public void CityClockGroupsCitiesSearchesAndIgnoresHeaders()
        {
            using AppRun run = Boot();
            TMP_Dropdown cities = Go("CityClock/Cities").GetComponent<TMP_Dropdown>();
            // Continent headers sit between the cities. Picking index 10 (Sydney) and then index 9
            // (its header) leaves Sydney's time, so a header pick is ignored.
            Assert.Equal(new[] { "--- Europe ---", "🇩🇪 Berlin", "🇬🇧 London", "--- America ---", "🇺🇸 New York", "🇺🇸 Los Angeles", "--- Asia ---", "🇯🇵 Tokyo", "🇦🇪 Dubai", "--- Australia ---", "🇦🇺 Sydney" }, cities.options.Select(o => o.text));
            run.Do("pick " + P + "CityClock/Cities 10");
            Host.Run(0.1f);
            string sydney = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Australia/Sydney")).ToString("HH:mm");
            Assert.StartsWith(sydney, Text("CityClock/Time"));
            run.Do("pick " + P + "CityClock/Cities 9");
            Host.Run(0.1f);
            Assert.StartsWith(sydney, Text("CityClock/Time"));
            run.Do("type " + P + "CityClock/Search tok");
            // A search keeps the header of each continent that still has a match.
            Assert.Equal(new[] { "--- Asia ---", "🇯🇵 Tokyo" }, cities.options.Select(o => o.text));
        }
        [Fact]
        public void RequestsDuringARunningFadeStopItOrWaitForIt()
        {
            using AppRun run = Boot();
            Clicks(run, "Windows/OpenSettings");
            Host.Run(0.5f);
            // Settings is reopened 0.1 seconds into its close, and Next is clicked twice while the
            // page fade runs. The window ends fully shown and interactable, and only one page step
            // is taken.
            Clicks(run, "Windows/CloseSettings");
            Host.Run(0.1f);
            Clicks(run, "Windows/OpenSettings", "Pages/Next", "Pages/Next");
            Host.Run(0.7f);
            Assert.True(Active("Windows/Settings") && Alpha("Windows/Settings") == 1f && Go("Windows/Settings").GetComponent<CanvasGroup>().interactable);
            Assert.True(Active("Pages/Page2") && !Active("Pages/Page3") && !Active("Pages/Page1"));
        }

        [Fact]
        public void LeavingBeforeTheHoverDelayShowsNothing()
        {
            using AppRun run = Boot();
            // Each hover ends after 0.2 seconds, before its delay, so neither the preview nor the
            // tooltip appears and the label stays.
            run.Do("hover " + P + "Hover/HoverButton");
            Host.Run(0.2f);
            run.Do("hover " + P + "Tips/TipButton");
            Host.Run(0.2f);
            run.Do("leave " + P + "Tips/TipButton");
            Host.Run(1f);
            Assert.False(Active("Hover/HoverButton/Hoverover") || Active("Tips/Tooltip"));
            Assert.True(Active("Hover/Label"));
        }

        [Fact]
        public void ASavedSelectionOutOfRangeSelectsNothing()
        {
            using AppRun run = Boot("{\"SelectedObject\":7}");
            Assert.False(Active("Selector/Object1") || Active("Selector/Object2") || Active("Selector/Object3"));
        }

        [Fact]
        public void ASearchThatMatchesNothingKeepsTheChosenZone()
        {
            using AppRun run = Boot();
            // The zone name is the text before the first colon. A search with no match empties
            // both lists, but the chosen zone and the city clock keep showing their times.
            string selected = Text("WorldClock/Selected").Split(':')[0];
            run.Do("type " + P + "WorldClock/Search nowhere");
            run.Do("type " + P + "CityClock/Search nowhere");
            Host.Run(1.1f);
            Assert.Empty(Go("WorldClock/Zones").GetComponent<TMP_Dropdown>().options);
            Assert.Empty(Go("CityClock/Cities").GetComponent<TMP_Dropdown>().options);
            Assert.StartsWith(selected + ": ", Text("WorldClock/Selected"));
            Assert.Matches(@"^\d\d:\d\d:\d\d$", Text("CityClock/Time"));
        }
    }
}
