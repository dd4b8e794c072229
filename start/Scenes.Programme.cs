/*
 * Builds the weekly programme's UI in code and wires each created text, button and panel into the
 * component that drives it. Content and its downloader come first, then the Programme tree, whose
 * objects are assigned to the WeekdayManager's public fields. The reminder, now-playing and
 * live-info components follow. The method needs a LayoutManager under the canvas whose first
 * layout holds a ProfileUIGroup, so the layouts must already exist when it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Seven names, Monday first; index i gives button i its object name, its label and its
        /// dayName, and the length sizes weekdayButtons.
        /// </summary>
        public static readonly string[] WeekdayNames = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        /// <summary>
        /// The weekly programme: the content cache and media downloader in Canvas/Content (before the
        /// programme, so the shipped database is copied before it is read), the weekday buttons, entry list
        /// and info panel in Canvas/Programme, the show reminder, what is on now and the live info display
        /// (with the first layout's profile);
        /// the event reminders in World/ShowNotifications use the popups of the layouts.
        /// </summary>
        private static void BuildProgramme(GameObject canvas, GameObject world)
        {
            Transform ui = canvas.transform;

            GameObject content = Ui.Obj("Content", ui);
            // The base URL is the server URL with "/content/" appended, so it ends in a slash.
            Ui.Set(content.AddComponent<ContentCache>(), "baseUrl", settings.ServerUrl + "/content/");
            content.AddComponent<MediaDownloader>();
            // This component goes under the world object, not the canvas.
            Ui.Add<ShowNotificationManager>("ShowNotifications", world.transform);

            WeekdayManager programme = Ui.Add<WeekdayManager>("Programme", ui);
            Transform days = Ui.Obj("Days", programme.transform).transform;
            // Sized from WeekdayNames so the loop fills every slot; adding a name adds a button.
            programme.weekdayButtons = new WeekdayManager.WeekdayButton[WeekdayNames.Length];
            for (int i = 0; i < WeekdayNames.Length; i++)
            {
                Button day = Ui.Button(WeekdayNames[i], days);
                Ui.Tmp("Label", day.transform, WeekdayNames[i]);
                programme.weekdayButtons[i] = new WeekdayManager.WeekdayButton { button = day, dayName = WeekdayNames[i] };
            }
            programme.entryListContainer = Ui.Obj("Entries", programme.transform).transform;
            // The entry and website prefabs are built by ButtonPrefab, each with an Image, a Label
            // child and a Button.
            programme.entryButtonPrefab = ButtonPrefab("EntryButton");

            GameObject panel = Ui.Obj("Panel", programme.transform, false);
            programme.infoPanel = panel;
            programme.panelCanvasGroup = panel.AddComponent<CanvasGroup>();
            // The cast needs the panel's transform to be a RectTransform; a plain Transform would
            // throw InvalidCastException here.
            programme.panelTransform = (RectTransform)panel.transform;
            programme.dayNameText = Ui.Tmp("Day", panel.transform);
            programme.titleText = Ui.Tmp("Title", panel.transform);
            programme.descriptionText = Ui.Tmp("Description", panel.transform);
            programme.locationText = Ui.Tmp("Location", panel.transform);
            programme.timeText = Ui.Tmp("Time", panel.transform);
            programme.dayImage = Ui.Add<Image>("Image", panel.transform);
            programme.videoPlayer = Ui.Add<VideoPlayer>("Video", panel.transform);
            // Turned off so the clip does not start on its own when the panel's video object
            // wakes.
            programme.videoPlayer.playOnAwake = false;
            programme.videoOutput = Ui.Add<RawImage>("VideoOutput", panel.transform, false);
            programme.websiteButtonContainer = Ui.Obj("Websites", panel.transform).transform;
            programme.websiteButtonPrefab = ButtonPrefab("WebsiteButton");
            programme.closeButton = Ui.Button("Close", panel.transform);

            RadioShowReminder reminder = Ui.Add<RadioShowReminder>("ShowReminder", ui);
            reminder.reminderPanel = Ui.Obj("Panel", reminder.transform);
            reminder.titleText = Ui.Tmp("Title", reminder.reminderPanel.transform);
            reminder.messageText = Ui.Tmp("Message", reminder.reminderPanel.transform);
            reminder.closeButton = Ui.Button("Close", reminder.reminderPanel.transform);

            Ui.Add<RadioNowPlaying>("NowPlaying", ui);

            LiveInfoDisplay live = Ui.Add<LiveInfoDisplay>("LiveInfo", ui);
            // The live display is pointed at the programme panel's own title, description and
            // image components, not at copies.
            Ui.Set(live, "titleSource", programme.titleText);
            Ui.Set(live, "descriptionSource", programme.descriptionText);
            Ui.Set(live, "imageSource", programme.dayImage);
            // The true arguments include inactive objects in the search. This fails if no
            // LayoutManager is found, if its layouts collection is empty, or if layout 0 has no
            // ProfileUIGroup.
            ProfileUIGroup profile = canvas.GetComponentInChildren<LayoutManager>(true).layouts[0].GetComponentInChildren<ProfileUIGroup>(true);
            // Only element 0 of each profile list is used, so the live display follows that first
            // profile slot.
            Ui.Set(live, "profileText1Source", profile.usernameTexts[0]);
            Ui.Set(live, "profileText2Source", profile.ageTexts[0]);
            Ui.Set(live, "profileText3Source", profile.genderTexts[0]);
            Ui.Set(live, "profileImageSource", profile.currentAvatarDisplays[0]);
        }

        /// <summary>A button prefab with a label, as the programme's lists instantiate it.</summary>
        private static Button ButtonPrefab(string name)
        {
            // The components are added in a fixed order: first the Image, then the Label text
            // child, and the Button last, which is what the method returns.
            GameObject prefab = Host.Prefab(name);
            prefab.AddComponent<Image>();
            Ui.Tmp("Label", prefab.transform);
            return prefab.AddComponent<Button>();
        }
    }
}
