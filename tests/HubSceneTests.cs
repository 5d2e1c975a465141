/*
 * Drives the hub scene end to end. Each test may write a save into its own temporary data folder,
 * starts the host on scene 2, then feeds typed command lines (aim, press, release, set, hold,
 * click, wait) through Commands.Run. It then checks scene objects, private fields read by
 * reflection through Fields.Get, the active scene index, Steamworks achievements and the save file
 * written back. The constructor and Dispose reset EngineHost around every test so that its
 * statics, log sink, scene set-up hook and the input system's change handler do not carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataPersistance;
using Hub;
using Hub.Puttables;
using Menus;
using Play;
using Routes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Xunit;

/// <summary>The hub's jobs, run from scene 2 through the host's set-up and its typed commands (one fresh data folder per test).</summary>
public class HubSceneTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own folder and never reads
    /// another test's save; Dispose deletes it with everything in it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "hub-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Receives every line the engine host logs, so a test can assert on exact messages and their
    /// bracketed prefixes.
    /// </summary>
    private readonly List<string> _log = new List<string>();

    public HubSceneTests()
    {
        // Reset runs first so it cannot undo the data folder and log sink set just after it.
        EngineHost.Reset();
        EngineHost.DataDir = _dir;
        EngineHost.Log = _log.Add;
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        // The running scene is quit before the host is reset and the folder deleted; the log goes
        // back to the console and the scene set-up hook is cleared for the next test.
        Host.Quit();
        EngineHost.Log = Console.WriteLine;
        EngineHost.SceneSetup = null;
        EngineHost.Reset();
        // Clears the input system's private static onActionChange so handlers registered by this
        // test's scene are not called later; the ?. makes this a no-op if the field is absent.
        typeof(UnityEngine.InputSystem.InputSystem).GetField("onActionChange", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
        Directory.Delete(_dir, true);
    }

    /// <summary>Starts the hub (notes tutorial already seen unless firstVisit) with the given save.</summary>
    private void StartHub(GameData save = null, bool firstVisit = false, string rawSave = null)
    {
        // A typed save is serialized with JsonUtility; rawSave is written second, so it replaces a
        // typed save when both are given, which lets a test plant text that is not valid JSON.
        if (save != null) File.WriteAllText(Path.Combine(_dir, Common.SaveFileName), JsonUtility.ToJson(save));
        if (rawSave != null) File.WriteAllText(Path.Combine(_dir, Common.SaveFileName), rawSave);
        // Marking the notes tutorial as shown keeps it from pausing the hub at start; only
        // NotesTutorialShowsOnTheFirstVisitOnly passes firstVisit.
        if (!firstVisit) PlayerPrefs.SetInt("showedNotesTutorial", 1);
        // Step(2) advances the host after loading so the scene's start-up code has run before the
        // test looks at it.
        Host.Start(2);
        EngineHost.Step(2);
    }

    private static void Run(params string[] lines)
    {
        // Lines run strictly in the order given, so press/release pairs and waits keep their
        // relative timing.
        foreach (var line in lines) Commands.Run(line);
    }

    private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    private static GameData Grades(params (int scene, char note)[] notes)
    {
        var data = new GameData();
        // Keys are scene build indexes, values letter grades: Grades((3, 'C'), (4, 'F')) sets
        // RoutesNotes[3] = 'C' and RoutesNotes[4] = 'F'; a repeated scene overwrites the earlier
        // grade.
        foreach (var (scene, note) in notes) data.RoutesNotes[scene] = note;
        return data;
    }

    /// <summary>The save file once written (saves are written on a worker thread).</summary>
    private GameData Saved()
    {
        var path = Path.Combine(_dir, Common.SaveFileName);
        // Polls up to 100 times at 10 ms, about one second, for the file to appear, then waits 20
        // ms more before reading; if it never appears, ReadAllText throws and the test fails.
        for (int i = 0; i < 100 && !File.Exists(path); i++) System.Threading.Thread.Sleep(10);
        System.Threading.Thread.Sleep(20);
        return JsonUtility.FromJson<GameData>(File.ReadAllText(path));
    }

    /// <summary>
    /// Reads RoutesBook's private _routePages and copies it, so tests index pages in book order
    /// without touching the book's own list.
    /// </summary>
    private List<RoutePage> Pages() => ((List<RoutePage>)typeof(RoutesBook).GetField("_routePages", BindingFlags.NonPublic | BindingFlags.Instance)
        .GetValue(Find<RoutesBook>())).ToList();

    /// <summary>
    /// Each route page has a day and a night start button; the night flag picks which private field
    /// is read.
    /// </summary>
    private static Button3D Start(RoutePage page, bool night = false) => (Button3D)Fields.Get(page, night ? "startNightRouteButton" : "startRouteButton");

    [Fact]
    public void SaveLoadsAtStartAndIsWrittenOnPause()
    {
        var save = new GameData();
        save.TrackedStats["RoutesCompleted"] = 4;
        StartHub(save);
        Assert.Equal("4", ((TMPro.TMP_Text)Fields.Get(Find<StatsWhiteboard>(), "routesCompletedTMP")).text);
        // Deleting the loaded save means the file Saved finds next can only come from the pause
        // write, which must still hold the loaded 4.
        File.Delete(Path.Combine(_dir, Common.SaveFileName));
        Run("press Pause", "release Pause", "wait 0.2");
        Assert.True(PauseMenu.IsPaused);
        Assert.Equal(4, Saved().TrackedStats["RoutesCompleted"]);
    }

    [Fact]
    public void CorruptSaveStartsFreshWithItsLogLine()
    {
        StartHub(rawSave: "{ not json");
        Assert.Contains(_log, l => l.StartsWith("[Error] Error loading data from file"));
        Assert.Contains("[Log] No game data found. Creating new game data.", _log);
        Assert.DoesNotContain(_log, l => l.StartsWith("[Exception]"));
    }

    [Fact]
    public void WhiteboardIsEnteredAndLeftWithEscape()
    {
        StartHub();
        Run("aim StatsWhiteboard", "press Interact", "release Interact", "wait 0.5");
        Assert.True(Find<HubManager>().IsHubObjectStateActive());
        Assert.IsType<StatsWhiteboard>(Find<HubManager>().ActiveHubObject);
        Run("press Cancel", "release Cancel", "wait 0.3");
        Assert.False(Find<HubManager>().IsHubObjectStateActive());
        Assert.False(PauseMenu.IsPaused);
    }

    [Fact]
    public void RouteBookStartsAnUnlockedRouteButNotALockedOne()
    {
        StartHub();
        // Flips to the second page, locked in a fresh save, so its start button leaves scene 2
        // active; flipping back to the first page then starts the Suburbs day route.
        Run("aim RoutesTable", "press Interact", "release Interact", "wait 1", "press FlipRight", "release FlipRight", "wait 1",
            "aim StartRoute", "press Interact", "wait 0.1", "release Interact", "wait 0.5");
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Run("press FlipLeft", "release FlipLeft", "wait 1", "aim StartRoute", "press Interact", "wait 0.1", "release Interact", "wait 1");
        Assert.Equal(RouteAssets.DayScene(Passengers.RouteType.Suburbs), SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void SavedGradesOpenTheNextRouteAndTheNightRoute()
    {
        // Suburbs graded C (the night threshold), Countryside F: Beach stays locked, Countryside's night too.
        StartHub(Grades((3, 'C'), (4, 'F')));
        var pages = Pages();
        Assert.True(Start(pages[0]).enabled && Start(pages[0], true).enabled);
        Assert.True(Start(pages[1]).enabled);
        Assert.False(Start(pages[1], true).enabled);
        Assert.False(Start(pages[2]).enabled);
    }

    [Fact]
    public void EndlessUnlocksWithThreeRoutesGradedEOrBetter()
    {
        // E and S count toward the three but F does not, so only two routes qualify and the start
        // button stays disabled.
        StartHub(Grades((3, 'E'), (4, 'F'), (5, 'S')));
        var table = Find<EndlessTable>();
        Assert.False(((Button3D)Fields.Get(table, "startButton")).enabled);
        Run("aim EndlessTableDesk", "press Interact", "release Interact", "wait 0.5", "aim StartEndless", "press Interact", "wait 0.1", "release Interact", "wait 1");
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex); // locked: the start button does nothing
        // Quit and Reset give a second, clean start inside the same test; the added night grade on
        // scene 9 makes the third qualifying route and enables the button.
        Host.Quit();
        EngineHost.Reset();
        var save = Grades((3, 'E'), (4, 'F'), (5, 'S'));
        save.NightRoutesNotes[9] = 'D';
        StartHub(save);
        Assert.True(((Button3D)Fields.Get(Find<EndlessTable>(), "startButton")).enabled);
    }

    [Fact]
    public void InteractionCostingMoreThanTheBagHoldsIsRefused()
    {
        StartHub();
        // With a fresh save the bag cannot cover the slot machine, so the interaction plays the
        // refusal sound and the machine stays interactable.
        Run("aim SlotMachine", "press Interact", "release Interact");
        Assert.True(GameObject.Find("NotEnoughMoneySound").GetComponent<AudioSource>().isPlaying);
        Assert.True(Find<Hub.Puttables.Items.PuttableSlotMachine>().IsInteractable); // not spun
    }

    [Fact]
    public void WalkingAndSprintingMoveThePlayer()
    {
        StartHub();
        var player = GameObject.Find("Player").transform;
        // Move 0 1 walks along +z: one second of walking ends between 2.5 and 3.5 units, and one
        // second of sprinting adds 5 to 7 more, roughly double.
        Run("set Move 0 1", "wait 1");
        float walked = player.position.z;
        Run("press Sprint", "wait 1", "release Sprint", "set Move 0 0");
        Assert.InRange(walked, 2.5f, 3.5f);
        Assert.InRange(player.position.z - walked, 5f, 7f);
    }

    [Fact]
    public void PauseResumesAndLeavesToTheMainMenu()
    {
        StartHub();
        Run("press Pause", "release Pause", "wait 0.1");
        Assert.True(PauseMenu.IsPaused);
        Run("click Resume", "wait 0.1");
        Assert.False(PauseMenu.IsPaused);
        // MainMenu is clicked right after opening the pause menu, with no wait in between; scene 0
        // is the main menu.
        Run("press Pause", "release Pause", "click MainMenu", "wait 1");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void UpgradePastTheLimitIsRefused()
    {
        // With a limit of N, N + 1 upgrades are unlocked but only the first N are placed, so the
        // hub starts full and the last one is over the limit.
        var upgrades = RouteAssets.Puttables.Where(p => p.IsUpgrade).Take(HubScene.UpgradesLimit + 1).ToList();
        var save = new GameData();
        foreach (var p in upgrades) save.PuttablesUnlocked[p.Id] = true;
        foreach (var p in upgrades.Take(HubScene.UpgradesLimit)) save.PuttablesPositions[p.Id] = Vector3.zero;
        StartHub(save);
        // The true argument includes inactive objects, so the entry is found even while its panel
        // is hidden.
        var last = UnityEngine.Object.FindObjectsOfType<PuttableUI>(true).First(u => u.DataId == upgrades.Last().Id);
        Find<PuttablesManager>().SpawnPuttableGhost(upgrades.Last().Puttable, last, false, false);
        Assert.Null(Fields.Get(Find<PuttablesManager>(), "_puttableGhostInstance"));
        Assert.True(((AudioSource)Fields.Get(Find<PuttablesManager>(), "tooManyUpgradesSound")).isPlaying);
    }

    [Fact]
    public void NotesTutorialShowsOnTheFirstVisitOnly()
    {
        StartHub(firstVisit: true);
        Assert.True(PauseMenu.IsPaused);
        // Each Proceed comes after more than a second of waiting; after the second one the
        // tutorial has closed, the game is unpaused and the flag is stored.
        Run("wait 1.1", "press Proceed", "release Proceed", "wait 1.1", "press Proceed", "release Proceed", "wait 0.1");
        Assert.False(PauseMenu.IsPaused);
        Assert.Equal(1, PlayerPrefs.GetInt("showedNotesTutorial"));
    }

    /// <summary>
    /// A failing Steamworks call counts as not achieved, as does a successful call reporting the
    /// achievement as not done.
    /// </summary>
    private static bool Achieved(string id) => Steamworks.SteamUserStats.GetAchievement(id, out var done) && done;

    private GameData Graded()
    {
        // The example save (play/examples/hub-save.json), found up from the test's folder.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "play", "examples", "hub-save.json"))) dir = dir.Parent;
        // The loop above stops at the first ancestor folder holding the example save, so this
        // works at any depth of build output below it.
        return JsonUtility.FromJson<GameData>(File.ReadAllText(Path.Combine(dir.FullName, "play", "examples", "hub-save.json")));
    }

    [Fact]
    public void DecoratingPlacesRotatesRemovesAndSaves()
    {
        StartHub(Graded());
        // Walking forward for 3.2 seconds while aimed at the bus interior carries the player
        // inside, which PlayerInBus confirms before decorating starts.
        Run("aim BusInside", "set Move 0 1", "wait 3.2", "set Move 0 0");
        Assert.True(Find<Bus.BusUnit>().PlayerInBus);
        Run("aim BusLeftWall", "press Decorate", "release Decorate", "wait 0.2");
        Run("click Puttable_suburbs-night-D"); // a fourth upgrade: past the limit
        Assert.Null(Fields.Get(Find<PuttablesManager>(), "_puttableGhostInstance"));
        Run("click Puttable_countryside-day-E"); // locked
        Assert.Null(Fields.Get(Find<PuttablesManager>(), "_puttableGhostInstance"));
        // Picks an allowed upgrade, waits for its ghost, rotates it for half a second so its
        // rotation is no longer identity, then places it; the clone is parented under the object
        // named Trolleybus.
        Run("click Puttable_suburbs-day-E", "wait 0.2", "hold Rotate 0.5", "press Interact", "release Interact", "wait 0.6");
        var placed = GameObject.Find("Puttable_suburbs-day-E(Clone)");
        Assert.Equal("Trolleybus", placed.transform.parent.name);
        Assert.NotEqual(Quaternion.identity, placed.transform.localRotation);
        Run("press Pause", "release Pause");
        // Pausing writes the save, which now holds the placed item's position under its id.
        Assert.True(Saved().PuttablesPositions.ContainsKey("suburbs-day-E"));
        // Interacting with a placed item takes it back off the bus and destroys its clone.
        Run("click Resume", "aim Puttable_suburbs-day-E(Clone)", "press Interact", "release Interact", "wait 0.1");
        Assert.Null(GameObject.Find("Puttable_suburbs-day-E(Clone)"));
        Assert.All((List<PuttableItem>)Fields.Get(Find<PuttablesManager>(), "_activePuttableItems"), item => Assert.True(item != null)); // the taken one is no longer listed

        // Taking a saved upgrade off (its slot's remove button) makes room for one on the left wall; the route's bus has it
        // at the same place, 0.05 off its wall (inner face at x = -1.3), facing into the bus, its area over the aisle.
        Run("aim BusLeftWall", "press Decorate", "release Decorate", "wait 0.2", "click RemoveUpgrade1", "wait 0.1",
            "click Puttable_suburbs-night-D", "wait 0.2", "press Interact", "release Interact", "wait 0.6");
        // Deleting the file means the save read next comes from this pause: it must hold the
        // night-D upgrade and no longer the removed suburbs-day-D.
        File.Delete(Path.Combine(_dir, Common.SaveFileName));
        Run("press Pause", "release Pause");
        var at = Saved().PuttablesPositions["suburbs-night-D"];
        Assert.False(Saved().PuttablesPositions.ContainsKey("suburbs-day-D"));
        // Scene 3 is the Suburbs day route; its in-game copy of the upgrade must sit at exactly
        // the saved local position.
        Host.Start(3);
        EngineHost.Step();
        var button = GameObject.Find("InGame_suburbs-night-D(Clone)").transform;
        Assert.Equal(at, button.localPosition);
        // The wall's inner face at -1.3 plus the 0.05 offset gives -1.25, allowed 0.01 either way;
        // a dot product above 0.99 puts the button's forward within about 8 degrees of +x, into
        // the bus.
        Assert.InRange(at.x, -1.26f, -1.24f);
        Assert.True(Vector3.Dot(button.localRotation * Vector3.forward, Vector3.right) > 0.99f);
        Assert.True(BusSystemsTests.OverTheAisle(button.parent, button.Find("Area").GetComponent<BoxCollider>()));
    }

    [Fact]
    public void ArcadeStartsOnAKeyScoresEndsOnAHitAndKeepsTheHighScore()
    {
        // The saved high score check at the end relies on a run of about six seconds scoring more
        // than this stored 3.
        StartHub(new GameData { Arcade8bitHighscore = 3 });
        Run("aim ArcadeMachine", "press Interact", "release Interact", "wait 0.5");
        Assert.Equal("High score 3", GameObject.Find("StartGameHighscore").GetComponent<TMPro.TMP_Text>().text);
        Run("press Proceed", "release Proceed", "wait 6");
        var arcade = Find<ArcadeMachine>();
        Assert.True((bool)Fields.Get(arcade, "_gameOver"));
        int score = (int)Fields.Get(arcade, "_score");
        Assert.True(score > 0);
        Assert.Equal("Score " + score, GameObject.Find("GameOverScore").GetComponent<TMPro.TMP_Text>().text);
        Run("press Proceed", "release Proceed", "wait 0.1"); // a new run starts from 0 before the cabinet is left
        // Leaving the cabinet and pausing writes the save, whose high score must be the finished
        // run's score and not the 0 of the restarted run.
        Run("press Cancel", "release Cancel", "wait 0.2", "press Pause", "release Pause");
        Assert.Equal(score, Saved().Arcade8bitHighscore);
    }

    [Fact]
    public void MicAndDummyOpenTheirWindows()
    {
        StartHub();
        Run("aim ComplainmentMic", "press Interact", "release Interact", "wait 0.2");
        Assert.NotNull(GameObject.Find("FeedbackWindow"));
        // Cancel closes the feedback window before the dummy is used; the dummy's TutorialStart
        // then loads scene 1.
        Run("press Cancel", "release Cancel", "wait 0.2", "aim TutorialDummy", "press Interact", "release Interact", "wait 0.2");
        Assert.Null(GameObject.Find("FeedbackWindow"));
        Run("click TutorialStart", "wait 1");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void UnlockedEndlessStartsItsScene()
    {
        StartHub(Graded());
        // The example save is graded well enough that loading it unlocks endless mode and grants
        // its achievement before any play.
        Assert.True(Achieved("ACH_UNLOCK_ENDLESS_MODE"));
        Run("aim EndlessTableDesk", "press Interact", "release Interact", "wait 0.5", "aim StartEndless", "press Interact", "wait 0.1", "release Interact", "wait 1");
        Assert.Equal(RouteAssets.EndlessScene, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void AchievementsAreReplayedFromTheSave()
    {
        // A Prehistoric day grade of S and an arcade score above 10000 are enough for these
        // achievements to be granted at load.
        var save = Grades((RouteAssets.DayScene(Passengers.RouteType.Prehistoric), 'S'));
        save.Arcade8bitHighscore = 10001;
        StartHub(save);
        Assert.True(Achieved("ACH_COMPLETE_PREHISTORIC") && Achieved("ACH_COMPLETE_PREHISTORIC_S"));
        Assert.True(Achieved("ACH_ARCADE_10000_POINTS"));
    }

    [Fact]
    public void ClosingTheDoorsFromOutsideLocksThePlayerOut()
    {
        StartHub();
        Assert.False(Achieved("ACH_LOCKED_OUT_OF_TROLLEYBUS_HUB"));
        // In a fresh hub the player starts outside the bus, so pressing the door button closes the
        // doors on them.
        Run("aim DoorButton", "press Interact", "release Interact", "wait 0.1");
        Assert.True(Achieved("ACH_LOCKED_OUT_OF_TROLLEYBUS_HUB"));
        Run("wait 0.5"); // the close clip ends: the doors are solid again
        Assert.All(UnityEngine.Object.FindObjectsOfType<Bus.Doors.BusDoor>(), d => Assert.True(d.GetComponent<Collider>().enabled));
    }

    [Fact]
    public void EndlessTvShowsTheScoresSteamHolds()
    {
        var steam = SteamManager.Instance;
        // The score goes into the Steamworks layer before the hub starts; three RunCallbacks calls
        // let its callbacks run, so the TV can show 12 when it loads.
        steam.UpdateScore("ENDLESS", 12, new[] { 3, 'B', 80 });
        for (int i = 0; i < 3; i++) Steamworks.SteamAPI.RunCallbacks();
        StartHub();
        Run("wait 0.2");
        var content = (GameObject)Fields.Get(Find<EndlessTV>(), "scrollableContent");
        Assert.Contains(content.GetComponentsInChildren<Endless.EndlessRowObject>(), r => r.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == "12"));
    }

    [Fact]
    public void RouteLeaderboardShowsSteamScoresAndEscapeClosesIt()
    {
        // The hub shows this route score of 87 with a percent sign.
        SteamManager.Instance.UpdateScore("ROUTE_SUBURBS", 87, new int[] { 'S' });
        for (int i = 0; i < 3; i++) Steamworks.SteamAPI.RunCallbacks();
        StartHub();
        Run("aim RoutesTable", "press Interact", "release Interact", "wait 1", "press Leaderboard", "release Leaderboard", "wait 0.2");
        var board = GameObject.Find("LeaderboardSuburbs");
        Assert.Contains(board.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "87%");
        // Flipping while the leaderboard is open must not turn the page, so the index stays 0.
        Run("press FlipRight", "release FlipRight", "wait 0.6");
        Assert.Equal(0, (int)Fields.Get(Find<RoutesBook>(), "_currentPageIndex"));
        // Cancel closes only the leaderboard; the routes book stays the active hub object.
        Run("press Cancel", "release Cancel", "wait 0.2");
        Assert.Null(GameObject.Find("LeaderboardSuburbs"));
        Assert.True(Find<HubManager>().IsHubObjectStateActive());
    }
}
