// Host: scene 0, the title screen: main menu, options (with the controls tabs), credits, loading
// screen, and the managers the menu uses (localization, saves, Steam).
using System.Collections.Generic;
using System.Linq;
using Menus;
using UnityEngine;
using UnityEngine.Audio;

namespace Play
{
    /// <summary>
    /// Builds the title screen's whole object tree at run time and hands each menu component the
    /// objects it needs by setting its fields by name, so every string in the Fields.Set calls must
    /// match a field of that component.
    /// </summary>
    public sealed class TitleScene : SceneSetup
    {
        /// <summary>
        /// The order matters: every object a Fields.Set call passes in must already exist, so the
        /// panels and buttons are built before the set that hands them over. The options panel is
        /// built between the main menu and the credits.
        /// </summary>
        public override void Build()
        {
            // The socket is fetched here and passed down to BuildOptions, which gives it to the
            // options menu as its localization manager socket.
            var localizationSocket = Assets.Get<Localization.LocalizationManagerSocket>();
            Common.SteamManager();
            Common.EventSystem();
            Common.LocalizationManager();
            Common.DataPersistanceManager();

            // Both themes are looping sources under one "Music" root. Only the main menu theme
            // starts here; the credits get both sources, so they can switch between them.
            var music = Common.Root("Music");
            var mainMenuTheme = Music("MainMenuTheme", music);
            var creditsTheme = Music("CreditsTheme", music);
            mainMenuTheme.Play(); // plays on awake

            // MainMenu, OptionsMenu and Credits all sit on the canvas itself. Every panel hangs
            // under the "Menu" node, which is also handed to the loader together with the canvas.
            var canvas = Ui.Node("Canvas", null);
            var mainMenu = canvas.AddComponent<MainMenu>();
            var options = canvas.AddComponent<OptionsMenu>();
            var credits = canvas.AddComponent<Credits>();
            var menu = Ui.Node("Menu", canvas);
            var loader = Common.Loader(canvas, menu);

            // Main menu.
            var mainPanel = Ui.Node("MainMenuPanel", menu);
            // The Play button is kept because it becomes the main menu's first item.
            var play = Ui.Button("Play", mainPanel, mainMenu.TryStartGame);
            // Buttons with two actions run them in the order given: open the options, then close
            // the main menu. The options' back button does the reverse.
            Ui.Button("Options", mainPanel, options.ActivateOptionsMenu, mainMenu.DeactivateMainMenu);
            Ui.Button("Credits", mainPanel, credits.ActivateCredits, mainMenu.DeactivateMainMenu);
            // A lambda is used so the call passes no argument here, while the wishlist modal's
            // button calls the same method with true.
            Ui.Button("Wishlist", mainPanel, () => mainMenu.OpenSteamPage());
            Ui.Button("Quit", mainPanel, mainMenu.TryExitGame);
            var infoCorner = Ui.Node("InfoCorner", menu);
            Ui.Button("Discord", infoCorner, mainMenu.JoinDiscord);
            Ui.Button("Twitter", infoCorner, mainMenu.OpenTwitter);
            Ui.Button("SteamProfile", infoCorner, mainMenu.OpenSteamProfile);
            Ui.Button("Feedback", infoCorner, mainMenu.OpenFeedbackForm);
            // The tutorial modal starts hidden (third argument false). Yes starts the tutorial, No
            // starts the game directly, and Back only hides the modal again.
            var tutorialModal = Ui.Node("TutorialModal", menu, false);
            Ui.Text("TutorialQuestion", tutorialModal, "Play the tutorial?");
            Ui.Button("TutorialYes", tutorialModal, mainMenu.StartTutorial);
            Ui.Button("TutorialNo", tutorialModal, mainMenu.StartGame);
            Ui.Button("TutorialBack", tutorialModal, () => tutorialModal.SetActive(false));
            var wishlistModal = Ui.Node("WishlistModal", menu, false);
            Ui.Button("WishlistSteamPage", wishlistModal, () => mainMenu.OpenSteamPage(true));
            Ui.Button("WishlistQuit", wishlistModal, mainMenu.TryExitGame);
            // The main menu takes the QR code as a GameObject, so the image's object is passed
            // rather than the Image component.
            var qrCode = Ui.Image("QrCode", menu, Assets.Sprite("QrCode")).gameObject;
            var demoSections = Ui.Node("DemoSections", menu);
            var demoText = Ui.Text("DemoText", menu, "Demo");
            var version = Ui.Text("Version", menu);
            // Gives the main menu every panel, modal and text built above. Its first item is the
            // Play button.
            Fields.Set(mainMenu, ("mainMenuPanel", mainPanel), ("tutorialModalWindow", tutorialModal), ("wishlistModalWindow", wishlistModal),
                ("qrCode", qrCode), ("infoCorner", infoCorner), ("optionsMenu", options), ("firstItem", play.gameObject),
                ("asyncLoader", loader), ("demoSections", demoSections), ("versionTMP", version), ("demoTMP", demoText));

            BuildOptions(options, menu, mainMenu, localizationSocket);

            // Credits.
            var creditsPanel = Ui.Node("CreditsPanel", menu, false);
            // The ScrollRect sits on its own node, and the credits text is created as that node's
            // child.
            var scroll = Ui.Node("CreditsScroll", creditsPanel).AddComponent<UnityEngine.UI.ScrollRect>();
            Ui.Text("CreditsText", scroll.gameObject, "Credits");
            var back = Ui.Button("CreditsBack", creditsPanel, credits.DeactivateCredits);
            // The credits get one exit action, bound to Escape, plus both themes and the main menu
            // to return to.
            Fields.Set(credits, ("creditsPanel", creditsPanel), ("firstItem", back.gameObject), ("scrollRect", scroll),
                ("exitActions", new[] { Inputs.Ref("Exit", "<Keyboard>/escape") }), ("mainMenu", mainMenu),
                ("creditsTheme", creditsTheme), ("mainMenuTheme", mainMenuTheme));
        }

        /// <summary>
        /// Creates a child of the parent, named after the clip, with a looping AudioSource.
        /// Assets.Clip gets the same name and 180f. The source is not started here.
        /// </summary>
        private static AudioSource Music(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var source = go.AddComponent<AudioSource>();
            source.clip = Assets.Clip(name, 180f);
            source.loop = true;
            return source;
        }

        /// <summary>
        /// The options panel starts hidden. Row makes a slider plus a value text named after it
        /// (for example "FovValue"), both under "Settings", and returns them as a pair.
        /// </summary>
        private static void BuildOptions(OptionsMenu options, GameObject menu, MainMenu mainMenu, Localization.LocalizationManagerSocket localizationSocket)
        {
            var panel = Ui.Node("OptionsPanel", menu, false);
            var settings = Ui.Node("Settings", panel);
            (UnityEngine.UI.Slider slider, TMPro.TMP_Text value) Row(string name, float min, float max, UnityEngine.Events.UnityAction<float> set) =>
                (Ui.Slider(name, settings, min, max, set), Ui.Text(name + "Value", settings));
            // The three volume sliders run from 0.0001 to 1, so they never reach zero. Their
            // defaults below are all 1, the top of the range.
            var master = Row("MasterVolume", 0.0001f, 1f, options.SetMasterVolume);
            var music = Row("MusicVolume", 0.0001f, 1f, options.SetMusicVolume);
            var sfx = Row("SfxVolume", 0.0001f, 1f, options.SetSFXVolume);
            var look = Row("LookSensitivity", 0.1f, 10f, options.SetLookSensitivity);
            var interact = Row("InteractSensitivity", 0.1f, 10f, options.SetInteractSensitivity);
            var fov = Row("Fov", 40f, 110f, options.SetFOV);
            // The resolution dropdown is created with null instead of an options list.
            var resolution = Ui.Dropdown("Resolution", settings, null, options.SetResolution);
            // The frame rate entries are listed in this order, with "-" last.
            var frameRate = Ui.Dropdown("FrameRate", settings, new[] { "30", "60", "120", "144", "-" }, options.SetTargetFramerate);
            var fullscreen = Ui.Toggle("Fullscreen", settings, options.SetDisplayMode);
            var vSync = Ui.Toggle("VSync", settings, options.SetVSync);
            // The language entries are the names of Common.Languages, in that list's order.
            var language = Ui.Dropdown("Language", settings, Common.Languages.Select(l => l.name), options.SetLocale);
            var invertX = Ui.Toggle("InvertX", settings, options.SetInvertXAxis);
            var invertY = Ui.Toggle("InvertY", settings, options.SetInvertYAxis);
            var exitWarnings = Ui.Toggle("ExitWarnings", settings, options.SetExitWarnings);
            var screenshake = Ui.Toggle("Screenshake", settings, options.SetScreenshake);
            Ui.Button("OptionsBack", panel, options.DeactivateOptionsMenu, mainMenu.ActivateMainMenu);
            // Every controls tab is given the master volume slider as its first item.
            var tabs = ControlsTabs(panel, master.slider.gameObject);

            // Sets the defaults next to their controls: 1 for the volumes and both sensitivities,
            // and 60 for the field of view, which lies inside the slider's 40 to 110 range.
            Fields.Set(options, ("optionsPanel", panel), ("audioMixer", Assets.Get<AudioMixer>("Mixer")), ("localizationManagerSocket", localizationSocket),
                ("masterVolumeValue", master.value), ("defaultMasterVolume", 1f), ("masterVolumeSlider", master.slider),
                ("musicVolumeValue", music.value), ("defaultMusicVolume", 1f), ("musicVolumeSlider", music.slider),
                ("sfxVolumeValue", sfx.value), ("defaultSFXVolume", 1f), ("sfxVolumeSlider", sfx.slider),
                ("lookSensitivityValue", look.value), ("defaultLookSensitivity", 1f), ("lookSensitivitySlider", look.slider),
                ("interactSensitivityValue", interact.value), ("defaultInteractSensitivity", 1f), ("interactSensitivitySlider", interact.slider),
                ("resolutionDropdown", resolution), ("exitWarningsToggle", exitWarnings), ("screenshakeToggle", screenshake),
                ("defaultLocale", 0), ("localeDropdown", language), ("invertXAxisToggle", invertX), ("invertYAxisToggle", invertY),
                ("fovValue", fov.value), ("defaultFov", 60f), ("fovSlider", fov.slider), ("vSyncToggle", vSync),
                ("defaultTargetFramerate", 1), ("targetFramerateDropdown", frameRate), ("defaultDisplayMode", 1),
                ("displayModeToggle", fullscreen), ("controlsTabGroup", tabs));
        }

        /// <summary>The controls pages: keyboard and mouse, Xbox pad, PlayStation pad; TabLeft/TabRight move between them.</summary>
        private static TabGroup ControlsTabs(GameObject panel, GameObject firstItem)
        {
            // "Controls" holds the tab group, one shared image and a page for each kind. The image
            // starts on the keyboard sprite, to match the first tab.
            var controls = Ui.Node("Controls", panel);
            var group = Ui.Node("ControlsTabs", controls).AddComponent<TabGroup>();
            var image = Ui.Image("ControlsImage", controls, Assets.Sprite("KeyboardControls"));
            // Tabs are added in the order of the kinds array, so datas[0] is always the Keyboard
            // tab.
            var datas = new List<TabData>();
            foreach (var kind in new[] { "Keyboard", "Xbox", "PlayStation" })
            {
                // Each tab is a node under the group with a TabButton, plus an Image that serves
                // as its right image.
                var button = Ui.Node(kind + "Tab", group.gameObject).AddComponent<TabButton>();
                var right = button.gameObject.AddComponent<UnityEngine.UI.Image>();
                // The left and right sides get the same four sprites for idle, hover, active and
                // active-hover.
                Fields.Set(button, ("tabGroup", group), ("rightImage", right), ("grayscaleMaterial", Assets.Material("Grayscale")),
                    ("leftTabIdle", Assets.Sprite("TabIdle")), ("leftTabHover", Assets.Sprite("TabHover")),
                    ("leftTabActive", Assets.Sprite("TabActive")), ("leftTabActiveHover", Assets.Sprite("TabActiveHover")),
                    ("rightTabIdle", Assets.Sprite("TabIdle")), ("rightTabHover", Assets.Sprite("TabHover")),
                    ("rightTabActive", Assets.Sprite("TabActive")), ("rightTabActiveHover", Assets.Sprite("TabActiveHover")));
                // Only the first page is created active: for Keyboard, datas.Count is 0, while
                // Xbox and PlayStation see 1 and 2 and start hidden.
                var page = Ui.Node(kind + "Page", controls, datas.Count == 0);
                Ui.Text(kind + "Bindings", page, kind + " controls");
                // Each tab swaps in its own page and the sprite named kind + "Controls", for
                // example "XboxControls".
                datas.Add(new TabData { TabButton = button, ObjectToSwap = page, SpriteToSwap = Assets.Sprite(kind + "Controls"), FirstItem = firstItem });
            }
            // The first tab starts selected. Q and E on the keyboard move between tabs. The group
            // that Fields.Set returns is the method's result.
            return Fields.Set(group, ("tabDatas", datas), ("imageToSwap", image), ("selectedTab", datas[0].TabButton),
                ("leftTabAction", Inputs.Ref("TabLeft", "<Keyboard>/q")), ("rightTabAction", Inputs.Ref("TabRight", "<Keyboard>/e")));
        }
    }
}
