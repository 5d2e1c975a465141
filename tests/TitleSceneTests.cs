/*
 * Drives the title scene through the engine host. Each test gets its own data folder and log,
 * starts the host in the constructor, and quits and resets it in Dispose, so tests never share
 * saved preferences or scene state. Tests press UI buttons found by object name, step or run the
 * host clock, and then check scene indices, active panels, preferences and engine settings.
 * Restart quits and restarts the host within one test, which shows that options and language carry
 * over between sessions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Localization;
using Menus;
using Play;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The title scene's jobs, run through the host's scene set-up (one fresh data folder per test).</summary>
public class TitleSceneTests : IDisposable
{
    /// <summary>
    /// A unique name per instance. xUnit builds a new instance for each test, so each test writes
    /// its save and preferences into its own folder, which Dispose deletes.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "title-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> _log = new List<string>();
    /// <summary>
    /// Console output is captured here so tests can search what the links print. The original
    /// writer is kept in _stdout so Dispose can put it back.
    /// </summary>
    private readonly StringWriter _console = new StringWriter();
    private readonly TextWriter _stdout = Console.Out;

    public TitleSceneTests()
    {
        // Order matters: the host is reset and pointed at this test's folder and log before Start,
        // so the first scene loads with fresh data.
        EngineHost.Reset();
        EngineHost.DataDir = _dir;
        EngineHost.Log = _log.Add;
        Console.SetOut(_console);
        Host.Start();
    }

    public void Dispose()
    {
        // Teardown reverses set-up. The host quits first, then the console and the default log are
        // restored, and SceneSetup is cleared so a later host starts without it.
        Host.Quit();
        Console.SetOut(_stdout);
        EngineHost.Log = Console.WriteLine;
        EngineHost.SceneSetup = null;
        EngineHost.Reset();
        // The menus' onActionChange handlers outlive their scene (a static event); a new session starts without them.
        typeof(UnityEngine.InputSystem.InputSystem).GetField("onActionChange", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
        // Deleted last, after the host has quit. The delete is recursive because saves are written
        // inside the folder.
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Find returns null when no object of type T exists. UiOf throws instead, because
    /// GameObject.Find returns null for missing or inactive objects.
    /// </summary>
    private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    private static T UiOf<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>
    /// Ends the session and starts a new one on the same, undeleted data folder, so persisted
    /// settings are read back on the next start.
    /// </summary>
    private static void Restart()
    {
        Host.Quit();
        EngineHost.Reset();
        Host.Start();
    }

    [Fact]
    public void TitleScreenShowsWithTheVersion()
    {
        Assert.True(GameObject.Find("MainMenuPanel").activeInHierarchy);
        Assert.Equal("v" + Application.version, UiOf<TMP_Text>("Version").text);
        Assert.Null(GameObject.Find("QrCode"));
        Assert.Null(GameObject.Find("DemoSections"));
        Assert.Equal(0, EngineHost.ErrorCount);
    }

    [Fact]
    public void FirstStartShowsTutorialPromptAndTutorialLoadsSceneOne()
    {
        Find<MainMenu>().TryStartGame();
        // Runs one simulated second so the modal can appear. The build index stays 0 because a
        // first start stops at the prompt.
        EngineHost.Run(1f);
        Assert.True(GameObject.Find("TutorialModal").activeSelf);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

        Find<MainMenu>().StartTutorial();
        // The tutorial sets notFirstTime at once, but the change to scene 1 takes frames, so
        // RunUntil polls for up to one second.
        Assert.Equal(1, PlayerPrefs.GetInt("notFirstTime"));
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 1f));
    }

    [Fact]
    public void LaterStartSavesThenLoadsTheHub()
    {
        // Marks a returning player so TryStartGame skips the prompt.
        PlayerPrefs.SetInt("notFirstTime", 1);
        Find<MainMenu>().TryStartGame();
        Assert.Null(GameObject.Find("TutorialModal"));
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        var save = Path.Combine(_dir, Common.SaveFileName);
        // The save file appears without the host being stepped. This loop waits in real time,
        // polling every 10 ms for up to 5 seconds, before the hub load at index 2 is checked.
        for (var clock = Stopwatch.StartNew(); !File.Exists(save) && clock.ElapsedMilliseconds < 5000;) Thread.Sleep(10);
        Assert.True(File.Exists(save));

        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2, 1f));
    }

    [Fact]
    public void QuitQuitsTheGame()
    {
        UiOf<Button>("Quit").Press();
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void OutsideLinksPrintTheirAddresses()
    {
        foreach (var link in new[] { "Discord", "Twitter", "SteamProfile", "Feedback", "Wishlist" }) UiOf<Button>(link).Press();
        // Links may print through the host log or straight to the console, so both are joined
        // before searching.
        var printed = string.Join("\n", _log) + _console;
        Assert.Contains("OpenURL https://chat.example/invite/community", printed);
        Assert.Contains("OpenURL https://social.example/studio", printed);
        Assert.Contains("OpenURL https://feedback.example/form", printed);
        Assert.Contains("Steam overlay: https://store.example/publisher/studio", printed);
        Assert.Contains("utm_medium=mainmenu", printed);
        Assert.True(MainMenu.OpenedFeedbackForm);
    }

    [Fact]
    public void CreditsOpenAndCloseWithTheExitAction()
    {
        UiOf<Button>("Credits").Press();
        // Runs one second so the panel switch and the music change can finish before they are
        // checked.
        EngineHost.Run(1f);
        Assert.True(GameObject.Find("CreditsPanel").activeSelf);
        Assert.Null(GameObject.Find("MainMenuPanel"));
        Assert.True(GameObject.Find("CreditsTheme").GetComponent<AudioSource>().isPlaying);

        // The Exit press takes effect at once: no stepping is needed before the credits are gone
        // and the menu theme plays.
        Inputs.Action("Exit").SimulatePress();
        Assert.Null(GameObject.Find("CreditsPanel"));
        Assert.True(GameObject.Find("MainMenuPanel").activeSelf);
        Assert.True(GameObject.Find("MainMenuTheme").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void OptionsChangeAreKeptAndShownOnTheNextStart()
    {
        UiOf<Button>("Options").Press();
        UiOf<Slider>("MasterVolume").value = 0.1f;
        UiOf<Slider>("MusicVolume").value = 0.5f;
        UiOf<Slider>("SfxVolume").value = 0.25f;
        UiOf<Slider>("LookSensitivity").value = 2.5f;
        UiOf<Slider>("InteractSensitivity").value = 3f;
        UiOf<Slider>("Fov").value = 90f;
        UiOf<TMP_Dropdown>("Resolution").value = 0;
        UiOf<TMP_Dropdown>("FrameRate").value = 4;
        UiOf<Toggle>("Fullscreen").isOn = false;
        UiOf<Toggle>("VSync").isOn = true;
        UiOf<Toggle>("InvertY").isOn = true;
        UiOf<Toggle>("ExitWarnings").isOn = false;
        // Each control writes its preference as soon as its value changes, before any restart.
        // Fullscreen off is stored as displaymode 0.
        Assert.Equal(0.1f, PlayerPrefs.GetFloat("masterVolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("displaymode"));

        Restart();
        UiOf<Button>("Options").Press();
        // The values come back from preferences. A volume of 0.1 shows as 10, and the mixer holds
        // -20 dB, which equals 20·log10(0.1).
        Assert.Equal(0.1f, UiOf<Slider>("MasterVolume").value);
        Assert.Equal("10", UiOf<TMP_Text>("MasterVolumeValue").text);
        Assert.True(Assets.Get<AudioMixer>("Mixer").GetFloat("masterVolume", out var db) && Math.Abs(db + 20f) < 0.01f);
        Assert.Equal(0.5f, UiOf<Slider>("MusicVolume").value);
        Assert.Equal(0.25f, UiOf<Slider>("SfxVolume").value);
        Assert.Equal("2.5", UiOf<TMP_Text>("LookSensitivityValue").text);
        Assert.Equal(3f, UiOf<Slider>("InteractSensitivity").value);
        Assert.Equal("90.0", UiOf<TMP_Text>("FovValue").text);
        Assert.Equal(0, UiOf<TMP_Dropdown>("Resolution").value);
        // Resolution option 0 gives a width of 1280. Frame-rate option 4 leaves targetFrameRate at
        // -1, which Unity treats as the platform default.
        Assert.Equal(1280, UnityEngine.Screen.width);
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.False(UiOf<Toggle>("Fullscreen").isOn);
        Assert.False(UnityEngine.Screen.fullScreen);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.True(UiOf<Toggle>("InvertY").isOn);
        // InvertX and Screenshake were never touched, so they show their defaults: off and on.
        Assert.False(UiOf<Toggle>("InvertX").isOn);
        Assert.False(UiOf<Toggle>("ExitWarnings").isOn);
        Assert.True(UiOf<Toggle>("Screenshake").isOn);

        // The hub takes them: look and hand sensitivity, field of view.
        PlayerPrefs.SetInt("notFirstTime", 1);
        Find<MainMenu>().TryStartGame();
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2, 1f));
        // One step after the load lets the hub's objects read the preferences before their private
        // fields are read by reflection.
        EngineHost.Step();
        var look = Find<Player.CameraController>();
        Assert.Equal(2.5f, (float)Fields.Get(look, "mouseSensitivity"));
        Assert.Equal(3f, (float)Fields.Get(Find<Handing.HandController>(), "handSensitivity"));
        Assert.Equal(90f, ((Cinemachine.CinemachineVirtualCamera)Fields.Get(look, "regularVirtualCamera")).m_Lens.FieldOfView);
    }

    [Fact]
    public void LanguageChangesThroughTheManagerAndIsKept()
    {
        Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        UiOf<Button>("Options").Press();
        // Dropdown index 2 selects the ru locale. The index is stored under both LocaleKey and
        // locale.
        UiOf<TMP_Dropdown>("Language").value = 2;
        Assert.Equal("ru", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal(2, PlayerPrefs.GetInt("LocaleKey"));
        Assert.Equal(2, PlayerPrefs.GetInt("locale"));

        Restart();
        UiOf<Button>("Options").Press();
        Assert.Equal("ru", LocalizationSettings.SelectedLocale.Identifier.Code);
        // After the restart, the localization manager holds the same index that the dropdown
        // shows.
        Assert.Equal(2, Assets.Get<LocalizationManagerSocket>().Instance.LocaleID);
        Assert.Equal(2, UiOf<TMP_Dropdown>("Language").value);
    }

    [Fact]
    public void OptionsTabsMoveLeftAndRightWithTheTabActions()
    {
        UiOf<Button>("Options").Press();
        // One step lets the options panel open its first page, KeyboardPage.
        EngineHost.Step();
        Assert.True(GameObject.Find("KeyboardPage").activeSelf);

        Inputs.Action("TabRight").SimulatePress();
        Assert.True(GameObject.Find("XboxPage").activeSelf);
        Assert.Null(GameObject.Find("KeyboardPage"));

        // Two left presses from the second page must reach PlayStationPage. The shared
        // ControlsImage sprite changes along with the page.
        Inputs.Action("TabLeft").SimulatePress();
        Inputs.Action("TabLeft").SimulatePress();
        Assert.True(GameObject.Find("PlayStationPage").activeSelf);
        Assert.Equal("PlayStationControls", UiOf<Image>("ControlsImage").sprite.name);
    }
}
