// Host: the objects several scenes hold in the same way (managers, event system, loading screen, locales).
using System.Linq;
using DataPersistance;
using Localization;
using Menus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utils;

namespace Play
{
    public static class Common
    {
        /// <summary>The project's locales, in the order of its locale list (the language dropdown's order).</summary>
        public static readonly (string code, string name)[] Languages =
        {
            ("en", "English"), ("ro", "Română"), ("ru", "Русский"), ("de", "Deutsch"), ("ko", "한국어"), ("ja", "日本語"), ("zh-Hans", "简体中文"),
        };

        public static readonly string[] StringTables =
        {
            "Dialogues", "SettingsUI", "InGame", "PuttableItems", "Routes", "SuddenRules", "SellableItems",
            "MoneyActionsDescriptions", "EndScreenStats", "Tutorial", "Minigames",
        };

        // Sockets are fetched before the manager that registers in them: a socket's Awake clears Instance.

        /// <summary>Fills LocalizationSettings' locale list from the locale assets (once per program).</summary>
        public static void Locales()
        {
            var list = LocalizationSettings.AvailableLocales.Locales;
            if (list.Count == Languages.Length && list[0] != null) return;
            list.Clear();
            foreach (var (code, _) in Languages)
                list.Add(Assets.Get<Locale>(code, l => l.Identifier = new LocaleIdentifier(code)));
        }

        public static GameObject Root(string name) => new GameObject(name);

        public static EventSystem EventSystem() => Root("EventSystem").AddComponent<EventSystem>();

        /// <summary>The persistent Steam wrapper (keeps itself across loads; a second copy removes itself).</summary>
        public static SteamManager SteamManager() => Root("SteamManager").AddComponent<SteamManager>();

        public static LocalizationManager LocalizationManager()
        {
            Locales();
            var socket = Assets.Get<LocalizationManagerSocket>();
            var manager = Root("LocalizationManager").AddComponent<LocalizationManager>();
            Fields.Set(manager, ("localizationManagerSocket", socket), ("phrasePriorities", new PhrasePriority[0]));
            foreach (var table in StringTables)
                Fields.Set(manager, (char.ToLowerInvariant(table[0]) + table.Substring(1) + "Table",
                    new LocalizedStringTable { TableReference = table }));
            return manager;
        }

        /// <summary>
        /// A game scene's options menu, its panel (the title's) kept closed under panel: its Start applies the saved
        /// options, or these plain defaults, with the frame-rate and language lists it reads.
        /// </summary>
        public static OptionsMenu Options(OptionsMenu options, GameObject panel) => Fields.Set(options, ("optionsPanel", panel),
            ("audioMixer", Assets.Get<UnityEngine.Audio.AudioMixer>("Mixer")), ("defaultMasterVolume", 1f), ("defaultMusicVolume", 1f),
            ("defaultSFXVolume", 1f), ("defaultLookSensitivity", 1f), ("defaultInteractSensitivity", 1f), ("defaultFov", 60f),
            ("defaultTargetFramerate", 1), ("defaultDisplayMode", 1),
            ("targetFramerateDropdown", Ui.Dropdown("FrameRate", panel, new[] { "30", "60", "120", "144", "-" }, options.SetTargetFramerate)),
            ("localeDropdown", Ui.Dropdown("Language", panel, Languages.Select(l => l.name), options.SetLocale)));

        public const string SaveFileName = "save.json";

        public static DataPersistanceManager DataPersistanceManager()
        {
            var socket = Assets.Get<DataPersistanceManagerSocket>();
            var manager = Root("DataPersistanceManager").AddComponent<DataPersistanceManager>();
            return Fields.Set(manager, ("dataPersistanceManagerSocket", socket),
                ("fileName", SaveFileName), ("useEncryption", false));
        }

        /// <summary>The AsyncLoader with its loading screen (hidden) under canvas; menuScreen is hidden while loading.</summary>
        public static AsyncLoader Loader(GameObject canvas, GameObject menuScreen)
        {
            var loadingScreen = Ui.Node("LoadingScreen", canvas, false);
            Ui.Text("LoadingText", loadingScreen, "Loading");
            var slider = Ui.Slider("LoadingSlider", loadingScreen, 0f, 1f, _ => { });
            var loader = Root("AsyncLoader").AddComponent<AsyncLoader>();
            return Fields.Set(loader, ("dataPersistanceManagerSocket", Assets.Get<DataPersistanceManagerSocket>()),
                ("loadingScreen", loadingScreen), ("menuScreen", menuScreen), ("loadingSlider", slider));
        }
    }
}
