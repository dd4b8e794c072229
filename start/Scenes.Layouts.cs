/*
 * Builds the layout-switching UI and the components it calls, all under the canvas. A
 * LayoutManager gets one layout per entry of LayoutNames. Each layout has navigation buttons, a
 * popup with four kinds of content, a help panel and a chat window. A LayoutHelpManager,
 * ErrorPopupUI, ChatSessionManager and LayoutHelpScreen receive those buttons' clicks. The loop
 * fills parallel arrays indexed by layout, so index i in every array belongs to LayoutNames[i],
 * and the arrays go to the popup and chat components by field name after it. BuildAudioControls
 * then adds knobs, sliders, texts and toggles for one AudioSourceController, and the achievement
 * and statistics objects are created last as root objects.
 */
using Crosstales.UI.Audio;
using KnobUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Its length sets the size of every per-layout array in BuildLayouts, and the position of
        /// a name is the index its layout's parts take in all of them; with these three names,
        /// index 1 is always the Neon layout.
        /// </summary>
        public static readonly string[] LayoutNames = { "Classic", "Neon", "Studio" };

        /// <summary>
        /// The layouts under Canvas/Layouts, each with its labels, popup, help panel and chat window; the
        /// generated layout buttons in Canvas/LayoutBar; the popups, layout help, help screen, chat session
        /// and audio controls beside them; achievements and statistics as root objects that outlive a
        /// scene load.
        /// </summary>
        private static void BuildLayouts(GameObject canvas, GameObject world)
        {
            Transform ui = canvas.transform;
            int count = LayoutNames.Length;

            // These four components sit directly under the canvas and must exist before the loop,
            // because each layout's buttons bind their methods as listeners.
            LayoutManager manager = Ui.Add<LayoutManager>("Layouts", ui);
            LayoutHelpManager help = Ui.Add<LayoutHelpManager>("LayoutHelp", ui);
            ErrorPopupUI popups = Ui.Add<ErrorPopupUI>("Popups", ui);
            // The popup component's object gets an AudioSource with playOnAwake off, so no sound
            // starts when the scene loads; the ToggleSound button further down acts on the same
            // component.
            popups.gameObject.AddComponent<AudioSource>().playOnAwake = false;
            ChatSessionManager chat = Ui.Add<ChatSessionManager>("ChatSession", ui);

            // One prefab with an Image, a Button and a TMP Label child becomes the manager's
            // buttonPrefab, and LayoutBar is its only button container.
            GameObject button = Host.Prefab("LayoutButton");
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            Ui.Tmp("Label", button.transform);

            // The manager's per-layout arrays are allocated here with count empty slots and filled
            // slot by slot in the loop.
            manager.layouts = new GameObject[count];
            manager.layoutNames = LayoutNames;
            manager.buttonContainers = new[] { Ui.Obj("LayoutBar", ui).transform };
            manager.currentLayoutTexts = new TMP_Text[count];
            manager.layoutPopupTexts = new TMP_Text[count];
            manager.buttonPrefab = button;
            manager.fadeImage = Ui.Add<Image>("Fade", ui, false).gameObject;
            // The manager and the help manager hold references to each other, and helpPanels gets
            // one slot per layout to match manager.layouts.
            manager.helpManager = help;
            help.layoutManager = manager;
            help.helpPanels = new CanvasGroup[count];

            // Parallel arrays with one slot per layout collect the popup's parts during the loop
            // and are handed to the popups component after it.
            var layouts = new PopupUILayout[count];
            GameObject[] normal = new GameObject[count], dj = new GameObject[count], achievement = new GameObject[count], events = new GameObject[count], chatWindows = new GameObject[count];
            TMP_Text[] message = new TMP_Text[count], djType = new TMP_Text[count], djStation = new TMP_Text[count], djTitle = new TMP_Text[count], djMessage = new TMP_Text[count];
            TMP_Text[] achTitle = new TMP_Text[count], achDescription = new TMP_Text[count];
            TMP_Text[] evTitle = new TMP_Text[count], evLocation = new TMP_Text[count], evTime = new TMP_Text[count], evDescription = new TMP_Text[count];
            var achIcon = new Image[count];

            for (int i = 0; i < count; i++)
            {
                Transform layout = Ui.Obj(LayoutNames[i], manager.transform).transform;
                manager.layouts[i] = layout.gameObject;
                manager.currentLayoutTexts[i] = Ui.Tmp("CurrentLayout", layout);
                manager.layoutPopupTexts[i] = Ui.Tmp("HoverLabel", layout);
                // Previous, Next and ShowHelp bind the one shared manager and help manager, so
                // every layout's buttons act on the same instances.
                Ui.Button("Previous", layout, manager.PreviousLayout);
                Ui.Button("Next", layout, manager.NextLayout);
                Ui.Button("ShowHelp", layout, help.ShowCurrentLayoutHelp);

                // The popup starts at alpha 0 on its CanvasGroup; the third argument false is
                // passed for the popup and for its DJ, Achievement and Event groups, but not for
                // Normal.
                GameObject popup = Ui.Obj("Popup", layout, false);
                CanvasGroup group = popup.AddComponent<CanvasGroup>();
                group.alpha = 0f;
                layouts[i] = new PopupUILayout { layoutName = LayoutNames[i], popupRoot = popup, canvasGroup = group };
                normal[i] = Ui.Obj("Normal", popup.transform);
                message[i] = Ui.Tmp("Message", normal[i].transform);
                dj[i] = Ui.Obj("DJ", popup.transform, false);
                djType[i] = Ui.Tmp("Type", dj[i].transform);
                djStation[i] = Ui.Tmp("Station", dj[i].transform);
                djTitle[i] = Ui.Tmp("Title", dj[i].transform);
                djMessage[i] = Ui.Tmp("Message", dj[i].transform);
                achievement[i] = Ui.Obj("Achievement", popup.transform, false);
                achIcon[i] = Ui.Add<Image>("Icon", achievement[i].transform);
                achTitle[i] = Ui.Tmp("Title", achievement[i].transform);
                achDescription[i] = Ui.Tmp("Description", achievement[i].transform);
                events[i] = Ui.Obj("Event", popup.transform, false);
                evTitle[i] = Ui.Tmp("Title", events[i].transform);
                evLocation[i] = Ui.Tmp("Location", events[i].transform);
                evTime[i] = Ui.Tmp("Time", events[i].transform);
                evDescription[i] = Ui.Tmp("Description", events[i].transform);
                // Every layout's popup Close button calls the single ErrorPopupUI.
                Ui.Button("Close", popup.transform, popups.Close);

                // The help panel for layout i goes into helpPanels[i]; for example, slot 1 holds
                // the Neon panel, whose text reads "How the Neon layout works".
                CanvasGroup helpPanel = Ui.Add<CanvasGroup>("Help", layout);
                Ui.Tmp("Text", helpPanel.transform, "How the " + LayoutNames[i] + " layout works");
                Ui.Button("Close", helpPanel.transform, help.HideCurrentHelp);
                help.helpPanels[i] = helpPanel;

                // The per-layout chat windows are passed to ChatSessionManager after the loop.
                chatWindows[i] = Ui.Obj("Chat", layout);
                Ui.Tmp("Title", chatWindows[i].transform, "Radio chat");
            }
            // These three buttons are created once each, under their own components, not per
            // layout.
            Ui.Button("ResetLayout", manager.transform, manager.ResetSavedLayout);
            Ui.Button("ResetTutorials", help.transform, help.ResetTutorials);
            Ui.Button("ToggleSound", popups.transform, popups.ToggleSound);

            // Ui.Set takes the field names as strings, so each must match a field on ErrorPopupUI
            // or ChatSessionManager; every array has count slots in layout order.
            Ui.Set(popups, "layouts", layouts);
            Ui.Set(popups, "normalPopups", normal);
            Ui.Set(popups, "djPopups", dj);
            Ui.Set(popups, "achievementPopups", achievement);
            Ui.Set(popups, "eventPopups", events);
            Ui.Set(popups, "messageTexts", message);
            Ui.Set(popups, "djTypeTexts", djType);
            Ui.Set(popups, "djStationTexts", djStation);
            Ui.Set(popups, "djTitleTexts", djTitle);
            Ui.Set(popups, "djMessageTexts", djMessage);
            Ui.Set(popups, "achievementIcons", achIcon);
            Ui.Set(popups, "achievementTitles", achTitle);
            Ui.Set(popups, "achievementDescriptions", achDescription);
            Ui.Set(popups, "eventTitleTexts", evTitle);
            Ui.Set(popups, "eventLocationTexts", evLocation);
            Ui.Set(popups, "eventTimeTexts", evTime);
            Ui.Set(popups, "eventDescriptionTexts", evDescription);
            Ui.Set(chat, "chatWindows", chatWindows);

            // The help screen has a Screen child with a CanvasGroup. Close sits inside Screen,
            // while OpenOnce, Open and Reset sit on the component's object outside it.
            LayoutHelpScreen screen = Ui.Add<LayoutHelpScreen>("HelpScreen", ui);
            screen.helpScreen = Ui.Obj("Screen", screen.transform);
            screen.helpCanvasGroup = screen.helpScreen.AddComponent<CanvasGroup>();
            Ui.Tmp("Text", screen.helpScreen.transform, "Welcome to the radio");
            Ui.Button("Close", screen.helpScreen.transform, screen.CloseHelpScreen);
            Ui.Button("OpenOnce", screen.transform, screen.OpenHelpScreenOnce);
            Ui.Button("Open", screen.transform, screen.OpenHelpScreen);
            Ui.Button("Reset", screen.transform, screen.ResetHelpScreenOnce);

            // The controller sets its own source only: every source is the master AudioManager's.
            BuildAudioControls(ui);
            // The manager's audioController is passed to Wire.LeaveEmpty rather than to the
            // AudioSourceController that BuildAudioControls creates.
            Wire.LeaveEmpty(manager, "audioController");

            // With no parent given, AchievementSystem becomes a root object.
            AchievementSystem achievements = Ui.Add<AchievementSystem>("AchievementSystem");
            // Titles and descriptions are key strings of the form Achievement/ID/Title and
            // Achievement/ID/Description. The three LAYOUT_SWITCH entries target 1, 50 and 150.
            // LAYOUT_SWITCH150 is also the default id of Counted in BuildProfiles. STATIONS5 reads
            // the StationsPlayed statistic up to 5.
            Ui.Set(achievements, "achievements", new[]
            {
                new Achievement { id = "WELCOME", title = "Achievement/WELCOME/Title", description = "Achievement/WELCOME/Description", allowBeforeProfileCreation = true },
                new Achievement { id = "LAYOUT_SWITCH1", title = "Achievement/LAYOUT_SWITCH1/Title", description = "Achievement/LAYOUT_SWITCH1/Description", targetValue = 1 },
                new Achievement { id = "LAYOUT_SWITCH50", title = "Achievement/LAYOUT_SWITCH50/Title", description = "Achievement/LAYOUT_SWITCH50/Description", targetValue = 50 },
                new Achievement { id = "LAYOUT_SWITCH150", title = "Achievement/LAYOUT_SWITCH150/Title", description = "Achievement/LAYOUT_SWITCH150/Description", targetValue = 150 },
                new Achievement { id = "STATIONS5", title = "Achievement/STATIONS5/Title", description = "Achievement/STATIONS5/Description", useStatistic = true, stat = StatType.StationsPlayed, targetValue = 5 },
                new Achievement { id = "COLLECTOR", title = "Achievement/COLLECTOR/Title", description = "Achievement/COLLECTOR/Description", unlockWhenAllOthersUnlocked = true },
            });
            // StatsManager also becomes a root object, created after the achievements.
            Ui.Obj("StatsManager").AddComponent<StatsManager>();
        }

        /// <summary>Knobs with value labels and bars, sliders, labels, mute and loop for its own audio source (every source is the master AudioManager's).</summary>
        private static void BuildAudioControls(Transform ui)
        {
            // The controller gets exactly one source, the Player child holding the Song clip;
            // FindAllAudioSourcesOnStart is set false and AudioSources is given explicitly.
            AudioSourceController audio = Ui.Add<AudioSourceController>("Audio", ui);
            AudioSource player = Ui.Add<AudioSource>("Player", audio.transform);
            player.clip = Placeholders.Clip("Song");
            audio.FindAllAudioSourcesOnStart = false;
            audio.AudioSources = new[] { player };

            // This local helper makes a knob over min to max whose rotation runs from 135 to -135
            // degrees, a 270-degree sweep. It adds a TextValue label showing decimals places and a
            // BarFill whose fill image sits on the bar's own object, and both get the knob by
            // field name.
            Knob Knob(string name, float min, float max, int decimals)
            {
                Knob knob = Ui.Add<Knob>(name + "Knob", audio.transform);
                Ui.Set(knob, "minimum_value", min);
                Ui.Set(knob, "maximum_value", max);
                knob.start_rotation = 135f;
                knob.end_rotation = -135f;
                TextValue value = Ui.Tmp("Value", knob.transform).gameObject.AddComponent<TextValue>();
                Ui.Set(value, "knob", knob);
                Ui.Set(value, "decimal_places", decimals);
                BarFill bar = Ui.Add<BarFill>("Bar", knob.transform);
                Ui.Set(bar, "knob", knob);
                Ui.Set(bar, "fill_image", bar.gameObject.AddComponent<Image>());
                return knob;
            }

            // This local helper sets only minValue and the change listener; maxValue is not set
            // here.
            Slider Slider(string name, float min, UnityEngine.Events.UnityAction<float> changed)
            {
                Slider slider = Ui.Add<Slider>(name + "Slider", audio.transform);
                slider.minValue = min;
                slider.onValueChanged.AddListener(changed);
                return slider;
            }

            // Volume runs 0 to 100 in whole numbers, while pitch runs 0.5 to 3 and pan -1 to 1
            // with two decimals; each array holds one knob.
            audio.VolumeKnobs = new[] { Knob("Volume", 0f, 100f, 0) };
            audio.PitchKnobs = new[] { Knob("Pitch", 0.5f, 3f, 2) };
            audio.PanKnobs = new[] { Knob("Pan", -1f, 1f, 2) };
            // Each slider calls the controller's matching handler directly, with minimums of 0, 0
            // and -1.
            audio.VolumeSliders = new[] { Slider("Volume", 0f, audio.VolumeChanged) };
            audio.PitchSliders = new[] { Slider("Pitch", 0f, audio.PitchChanged) };
            audio.PanSliders = new[] { Slider("Pan", -1f, audio.StereoPanChanged) };
            audio.VolumeTexts = new[] { Ui.Text("VolumeText", audio.transform) };
            audio.PitchTexts = new[] { Ui.Text("PitchText", audio.transform) };
            audio.StereoPanTexts = new[] { Ui.Text("PanText", audio.transform) };
            // The Mute and Loop toggles pass their bool to MuteEnabled and LoopEnabled.
            Ui.Add<Toggle>("Mute", audio.transform).onValueChanged.AddListener(audio.MuteEnabled);
            Ui.Add<Toggle>("Loop", audio.transform).onValueChanged.AddListener(audio.LoopEnabled);
        }
    }
}
