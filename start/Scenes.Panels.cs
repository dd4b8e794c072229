/*
 * Builds the main scene's panel demos under Canvas/Panels through seven builder methods. Each
 * builder takes the Panels transform and creates one group of components, whose fields and button
 * listeners are set in code; Ui.Set takes a field name as a string. Window ids, side-panel
 * positions, fade delays, selector pairs, slides, flag sprites and clocks are all fixed here.
 * BuildFlagsAndClocks also fills a FlagDatabase at run time from TimezoneDatabase and swaps a city
 * flag as the search text changes. The HelpBar canvas comes last, with a MenuButton and an
 * ImageFadeToggle that get fewer references than their counterparts under Panels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CartoonLocalizationIcons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The main scene's windows, side panel, fades, hover effects, tooltips, selectors, flags, date
        /// display and world clocks, under Canvas/Panels. A second canvas "HelpBar" holds the buttons
        /// whose references the scene leaves unassigned.
        /// </summary>
        private static void BuildPanels(GameObject canvas, GameObject world)
        {
            // The sub-builders share only this transform, so their order affects just where their
            // groups sit among Panels' children.
            Transform panels = Ui.Obj("Panels", canvas.transform).transform;
            BuildWindows(panels);
            BuildSidePanel(panels);
            BuildFades(panels);
            BuildHover(panels);
            BuildTooltips(panels);
            BuildSelectors(panels);
            BuildFlagsAndClocks(panels);

            // HelpBar is a separate canvas, not a child of Panels.
            GameObject helpBar = Ui.Canvas("HelpBar");
            Button help = Ui.Button("Help", helpBar.transform);
            // Unlike the buttons that Menu builds in BuildWindows, this MenuButton gets a windowId
            // but no windowManager, and help is not one of the ids registered there.
            MenuButton unmanaged = help.gameObject.AddComponent<MenuButton>();
            Ui.Set(unmanaged, "windowId", "help");
            help.onClick.AddListener(unmanaged.OpenWindow);
            Button spotlight = Ui.Button("Spotlight", helpBar.transform);
            // This ImageFadeToggle sits on the Spotlight button's own object and gets no
            // targetImage, unlike the one in BuildFades.
            spotlight.onClick.AddListener(spotlight.gameObject.AddComponent<ImageFadeToggle>().ToggleFade);
        }

        private static void BuildWindows(Transform panels)
        {
            WindowManager manager = Ui.Add<WindowManager>("Windows", panels);
            var windows = new List<WindowManager.Window>();
            // Each id is lower case and names its window with the first letter raised; for
            // example, "settings" gives the object and title "Settings".
            foreach (string id in new[] { "settings", "about" })
            {
                string name = char.ToUpperInvariant(id[0]) + id.Substring(1);
                GameObject window = Ui.Obj(name, manager.transform, false);
                Ui.Text("Title", window.transform, name);
                windows.Add(new WindowManager.Window { id = id, windowObject = window });
            }
            // Only two ids, settings and about, go into the manager's windows list.
            Ui.Set(manager, "windows", windows);

            // This local helper builds a button with a MenuButton pointed at this manager, then
            // calls action with that MenuButton. So m => m.OpenWindow yields a delegate bound to
            // that one instance.
            void Menu(string name, string id, Func<MenuButton, UnityEngine.Events.UnityAction> action)
            {
                Button b = Ui.Button(name, manager.transform);
                MenuButton menu = b.gameObject.AddComponent<MenuButton>();
                Ui.Set(menu, "windowId", id);
                Ui.Set(menu, "windowManager", manager);
                b.onClick.AddListener(action(menu));
            }
            Menu("OpenSettings", "settings", m => m.OpenWindow);
            Menu("CloseSettings", "settings", m => m.CloseWindow);
            Menu("ToggleAbout", "about", m => m.ToggleWindow);
            // The id news is not one of the two windows registered above.
            Menu("OpenNews", "news", m => m.OpenWindow);

            // ShowPopup is placed on Panels, outside the popup, while HidePopup sits inside it.
            GameObject popup = Ui.Obj("Popup", panels, false);
            WindowFade fade = popup.AddComponent<WindowFade>();
            // This reads the CanvasGroup present once WindowFade is added, so alpha 0 applies to
            // that group; if there were none, GetComponent would return null and this line would
            // throw a NullReferenceException.
            popup.GetComponent<CanvasGroup>().alpha = 0f;
            Ui.Text("Message", popup.transform, "Stream saved");
            Ui.Button("HidePopup", popup.transform, fade.Hide);
            Ui.Button("ShowPopup", panels, fade.Show);
        }

        private static void BuildSidePanel(Transform panels)
        {
            SidePanelController side = Ui.Add<SidePanelController>("SidePanel", panels);
            // The casts need Ui.Obj and Ui.Add to yield RectTransforms; a plain Transform would
            // throw an InvalidCastException.
            side.panel = (RectTransform)Ui.Obj("Drawer", side.transform).transform;
            // The drawer is hidden 400 units to the left at (-400, 0) and shown at the origin.
            side.hiddenPosition = new Vector2(-400f, 0f);
            side.shownPosition = Vector2.zero;
            side.arrowTransform = (RectTransform)Ui.Add<Image>("Arrow", side.transform).transform;
            // Two CanvasGroups inside the drawer, Stations and Favourites, form the panel's
            // objects.
            side.panelObjects = new[]
            {
                Ui.Add<CanvasGroup>("Stations", side.panel),
                Ui.Add<CanvasGroup>("Favourites", side.panel),
            };
            Ui.Button("TogglePanel", side.transform, side.TogglePanel);
            Ui.Button("OpenPanel", side.transform, side.OpenPanel);
            Ui.Button("ClosePanel", side.transform, side.ClosePanel);
        }

        private static void BuildFades(Transform panels)
        {
            PanelFader pages = Ui.Add<PanelFader>("Pages", panels);
            // Index 2 of this three-page array is Page3, which is why ShowPage3 passes 2.
            Ui.Set(pages, "panels", new[] { Ui.Obj("Page1", pages.transform), Ui.Obj("Page2", pages.transform), Ui.Obj("Page3", pages.transform) });
            Ui.Button("Next", pages.transform, pages.NextPanel);
            Ui.Button("Previous", pages.transform, pages.PreviousPanel);
            Ui.Button("ShowPage3", pages.transform, () => pages.ShowPanel(2));

            UIFade bannerFade = Ui.Add<UIFade>("BannerFade", panels);
            bannerFade.canvasGroup = Ui.Add<CanvasGroup>("Banner", bannerFade.transform);
            Ui.Text("Text", bannerFade.canvasGroup.transform, "Welcome");
            CanvasGroup hint = Ui.Add<CanvasGroup>("BannerHint", bannerFade.transform);
            hint.alpha = 0f;
            // The hint starts at alpha 0 and is listed in resetCanvasGroups, and the banner gets
            // autoFadeOut with a delay of 3.
            bannerFade.resetCanvasGroups.Add(hint);
            bannerFade.autoFadeOut = true;
            bannerFade.autoFadeDelay = 3f;
            Ui.Button("FadeIn", bannerFade.transform, bannerFade.FadeIn);
            Ui.Button("FadeOut", bannerFade.transform, bannerFade.FadeOut);

            ImageFadeToggle imageFade = Ui.Add<ImageFadeToggle>("ImageFade", panels);
            imageFade.targetImage = Ui.Add<Image>("Picture", imageFade.transform);
            // The colour is white with alpha 0, so the picture starts invisible.
            imageFade.targetImage.color = new Color(1f, 1f, 1f, 0f);
            Ui.Button("ToggleImage", imageFade.transform, imageFade.ToggleFade);

            Transform activator = Ui.Obj("Activator", panels).transform;
            // Both info groups are created with the false flag and start at alpha 0; all four
            // activator buttons share this one array.
            CanvasGroup[] infos = { Ui.Add<CanvasGroup>("Info1", activator, false), Ui.Add<CanvasGroup>("Info2", activator, false) };
            foreach (CanvasGroup info in infos)
            {
                info.alpha = 0f;
            }

            // This local helper makes one button per combination of target state, fade and toggle.
            // fadeInDelay is 0.2 only when fade is on, and toggle picks whether a click calls
            // ToggleObjects or SetObjectsActive.
            void Activator(string name, bool state, bool fade, bool toggle)
            {
                Button b = Ui.Button(name, activator);
                ObjectActivator a = b.gameObject.AddComponent<ObjectActivator>();
                Ui.Set(a, "objectsToControl", infos);
                Ui.Set(a, "activeState", state);
                Ui.Set(a, "useFade", fade);
                Ui.Set(a, "fadeInDelay", fade ? 0.2f : 0f);
                b.onClick.AddListener(toggle ? a.ToggleObjects : a.SetObjectsActive);
            }
            // FadeInInfo sets the groups active with a fade, HideInfo sets them inactive without
            // one, ToggleInfo toggles without a fade and FadeToggleInfo toggles with one.
            Activator("FadeInInfo", true, true, false);
            Activator("HideInfo", false, false, false);
            Activator("ToggleInfo", true, false, true);
            Activator("FadeToggleInfo", true, true, true);
        }

        private static void BuildHover(Transform panels)
        {
            Transform hover = Ui.Obj("Hover", panels).transform;
            Button button = Ui.Button("HoverButton", hover);
            // The HoverPanel sits on the button, and its Hoverover child holds the hover image and
            // the help text.
            HoverPanel panel = button.gameObject.AddComponent<HoverPanel>();
            panel.Hoverover = Ui.Obj("Hoverover", button.transform);
            panel.hoverImage = Ui.Add<Image>("HoverImage", panel.Hoverover.transform);
            panel.imageToShow = Placeholders.Sprite("preview");
            panel.helpTexts = new[] { Ui.Text("HelpText", panel.Hoverover.transform, "Click to play").gameObject };
            // The label and icon that fade out are siblings of the button under Hover, not its
            // children.
            panel.objectsToFadeOut = new[] { Ui.Text("Label", hover, "Play").gameObject, Ui.Add<Image>("Icon", hover).gameObject };

            Button colorButton = Ui.Button("ColorButton", hover);
            ButtonHoverColor hoverColor = colorButton.gameObject.AddComponent<ButtonHoverColor>();
            // The colour effect uses the Image on the button's own object and a TMP label added
            // under it.
            hoverColor.buttonImage = colorButton.GetComponent<Image>();
            hoverColor.buttonText = Ui.Tmp("Label", colorButton.transform, "Stations");

            ImageColorControl imageColor = Ui.Add<Image>("ColorImage", hover).gameObject.AddComponent<ImageColorControl>();
            // theImage is the Image on the same object that carries ImageColorControl, with white
            // as normal and cyan as highlight.
            imageColor.theImage = imageColor.GetComponent<Image>();
            imageColor.normalColor = Color.white;
            imageColor.highlightColor = Color.cyan;

            Button pressed = Ui.Button("PressButton", hover);
            Ui.Add<Image>("Icon", pressed.transform);
            // PressedBtn goes on a button with an Icon child and gets no fields set here.
            pressed.gameObject.AddComponent<PressedBtn>();
        }

        private static void BuildTooltips(Transform panels)
        {
            Transform tips = Ui.Obj("Tips", panels).transform;
            // The tooltip box is 300 by 120 and serves as its own tooltipRoot, with a CanvasGroup
            // on the same object and the title and description texts as children.
            TooltipManager manager = Ui.Add<TooltipManager>("Tooltip", tips);
            ((RectTransform)manager.transform).sizeDelta = new Vector2(300f, 120f);
            Ui.Set(manager, "canvasGroup", manager.gameObject.AddComponent<CanvasGroup>());
            Ui.Set(manager, "tooltipRoot", manager.transform);
            Ui.Set(manager, "titleText", Ui.Tmp("Title", manager.transform));
            Ui.Set(manager, "descriptionText", Ui.Tmp("Description", manager.transform));

            // The tooltip's title and description are set on the TooltipSystem of TipButton, in
            // the same Tips group as the manager.
            TooltipSystem tip = Ui.Button("TipButton", tips).gameObject.AddComponent<TooltipSystem>();
            tip.title = "Live stream";
            tip.description = "Plays the station's live stream.";

            Button toggle = Ui.Button("TipToggle", tips);
            // EnableTooltip's Tooltip is the HelpTip text object, a sibling of the button, and
            // each click calls TriggerToolTip.
            EnableTooltip enable = toggle.gameObject.AddComponent<EnableTooltip>();
            enable.Tooltip = Ui.Text("HelpTip", tips, "Tap a station to listen").gameObject;
            toggle.onClick.AddListener(enable.TriggerToolTip);
        }

        private static void BuildSelectors(Transform panels)
        {
            UIObjectSelector selector = Ui.Add<UIObjectSelector>("Selector", panels);
            // Three button and object pairs, Choice1/Object1 to Choice3/Object3, are built, all
            // under the selector.
            var pairs = new UIObjectSelector.SelectableObject[3];
            for (int i = 0; i < pairs.Length; i++)
            {
                pairs[i] = new UIObjectSelector.SelectableObject
                {
                    button = Ui.Button("Choice" + (i + 1), selector.transform),
                    targetObject = Ui.Obj("Object" + (i + 1), selector.transform),
                };
            }
            Ui.Set(selector, "selectableObjects", pairs);
            Ui.Button("Clear", selector.transform, selector.ClearSavedSelection);
            Ui.Button("Deselect", selector.transform, selector.DeselectAll);

            Toggle toggle = Ui.Add<Toggle>("SaveToggle", panels);
            // ToggleSave targets the toggle on its own object, and ResetToggle sits on Panels.
            ToggleSave save = toggle.gameObject.AddComponent<ToggleSave>();
            Ui.Set(save, "targetToggle", toggle);
            Ui.Button("ResetToggle", panels, save.ResetSavedState);

            ShowCase showCase = Ui.Add<ShowCase>("ShowCase", panels);
            // Six slides, Slide1 to Slide6, are built, each with a caption reading "Slide n".
            showCase.speed = 0.2f;
            for (int i = 1; i <= 6; i++)
            {
                GameObject slide = Ui.Obj("Slide" + i, showCase.transform);
                Ui.Text("Caption", slide.transform, "Slide " + i);
            }
            // Child 0 of the ShowCase is Slide1, the first object created under it, and child 0 of
            // Slide1 is its caption. Adding any child to either object before these lines would
            // change what this picks.
            showCase.grandChild = showCase.transform.GetChild(0).GetChild(0).gameObject;
        }

        private static void BuildFlagsAndClocks(Transform panels)
        {
            Transform flags = Ui.Obj("Flags", panels).transform;
            FlagController flag = Ui.Add<Image>("Flag", flags).gameObject.AddComponent<FlagController>();
            // Four flag sprites are given to the flag controller.
            Ui.Set(flag, "sprites", new[] { Placeholders.Sprite("de"), Placeholders.Sprite("gb"), Placeholders.Sprite("us"), Placeholders.Sprite("jp") });
            // ArrowType is a non-public nested enum of Arrow, so it is found by reflection.
            // Enum.Parse then needs members named exactly Left and Right, and a missing nested
            // type would leave arrowType null and make Parse throw.
            Type arrowType = typeof(Arrow).GetNestedType("ArrowType", BindingFlags.NonPublic);
            foreach (string side in new[] { "Left", "Right" })
            {
                Arrow arrow = Ui.Add<Image>(side, flags).gameObject.AddComponent<Arrow>();
                Ui.Set(arrow, "flagController", flag);
                Ui.Set(arrow, "arrowType", Enum.Parse(arrowType, side));
            }

            DateTimeDisplay dateTime = Ui.Add<DateTimeDisplay>("DateTime", panels);
            // The text component is added to the DateTimeDisplay's own object.
            Ui.Set(dateTime, "dateTimeText", dateTime.gameObject.AddComponent<TextMeshProUGUI>());

            WorldClock clock = Ui.Add<WorldClock>("WorldClock", panels);
            clock.searchField = Ui.Add<TMP_InputField>("Search", clock.transform);
            clock.timezoneDropdown = Dropdown("Zones", clock.transform);
            clock.selectedTimeText = Ui.Tmp("Selected", clock.transform);
            clock.localTimeText = Ui.Tmp("Local", clock.transform);
            clock.differenceText = Ui.Tmp("Difference", clock.transform);
            clock.timezoneInfoText = Ui.Tmp("Info", clock.transform);
            Toggle use24 = Ui.Add<Toggle>("Use24Hours", clock.transform);
            // isOn is set before the listener is added, so this assignment does not call
            // Set24HourFormat.
            use24.isOn = true;
            use24.onValueChanged.AddListener(clock.Set24HourFormat);
            Ui.Button("SwitchFormat", clock.transform, clock.ToggleTimeFormat);

            AdvancedWorldClockUI cities = Ui.Add<AdvancedWorldClockUI>("CityClock", panels);
            cities.searchInput = Ui.Add<TMP_InputField>("Search", cities.transform);
            cities.dropdown = Dropdown("Cities", cities.transform);
            cities.selectedTimeText = Ui.Tmp("Time", cities.transform);

            // The database is created at run time with one entry per timezone: the city, and a
            // sprite keyed by the display name's text before its first space. For example, "A B"
            // gives "A", and a name with no space is used whole.
            FlagDatabase flagDatabase = ScriptableObject.CreateInstance<FlagDatabase>();
            flagDatabase.name = "Flags";
            foreach (TimezoneData zone in TimezoneDatabase.GetTimezones())
            {
                flagDatabase.flags.Add(new FlagEntry { city = zone.City, flag = Placeholders.Sprite(zone.DisplayName.Split(' ')[0]) });
            }
            Image cityFlag = Ui.Add<Image>("CityFlag", cities.transform);
            // Each change of the search text looks up a flag with the raw text typed so far and
            // assigns whatever GetFlag returns.
            cities.searchInput.onValueChanged.AddListener(city => cityFlag.sprite = flagDatabase.GetFlag(city));
        }

        /// <summary>
        /// Both clocks use this helper: a TMP dropdown with a Label child as its caption text.
        /// </summary>
        private static TMP_Dropdown Dropdown(string name, Transform parent)
        {
            TMP_Dropdown dropdown = Ui.Add<TMP_Dropdown>(name, parent);
            dropdown.captionText = Ui.Tmp("Label", dropdown.transform);
            return dropdown;
        }
    }
}
