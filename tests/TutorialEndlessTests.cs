using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bus;
using Bus.Stops;
using Endless;
using GameEnd;
using Passengers;
using Play;
using Routes.Assessment;
using Tutorial;
using UnityEngine;
using Xunit;

/// <summary>The tutorial (scene 1) and endless (scene 15) jobs, run through the host's set-ups, and the endless rules.</summary>
public class TutorialEndlessTests : SceneTest
{
    private static EndlessManager Endless => Find<EndlessManager>();

    /// <summary>The straight chunks in the scene (live copies under the chunk locations).</summary>
    private static EndlessChunk[] Straights => UnityEngine.Object.FindObjectsOfType<EndlessChunk>().Where(c => !c.IsCorner).ToArray();

    /// <summary>the run streams its chunks, counts stops past a lap, raises the balance values and alternates big and small rules (score kept above 0).</summary>
    [Fact]
    public void EndlessRunStreamsChunksAndCountsStopsPastTheLap()
    {
        RouteScene.BusOptions.RuleFrequency = 2;
        Host.Start(RouteAssets.EndlessScene);
        Fields.Set(Find<AssessmentManager>(), ("eThresholdFractionValue", 0f)); // never below E: the run goes on
        var balance = Find<Balance.BalanceManager>();
        float speed = balance.BusSpeed;
        var seen = new Dictionary<int, RouteType>();
        var rules = Find<SuddenRules.SuddenRulesManager>();
        var applied = new List<bool>();
        int lastRules = 0;
        EngineHost.RunUntil(() =>
        {
            foreach (var c in Straights) seen[c.BusStop.Index] = c.RouteType;
            var active = (System.Collections.IList)Fields.Get(rules, "_activeRules");
            if (active.Count > lastRules) applied.Add(EndlessScene.IsBigRule((SuddenRules.Rules.SuddenRule)active[lastRules++]));
            if (Menus.PauseMenu.IsPaused) Run("press Proceed", "wait 0.1", "release Proceed");
            return Endless.StopsSurvived >= EndlessScene.Locations - 2;
        }, 240f);
        Assert.True(Endless.StopsSurvived >= EndlessScene.Locations - 2, "stops " + Endless.StopsSurvived);
        Assert.False(GameEndManager.IsGameEnd);
        // More stops than the 12 of one lap, each on a chunk laid ahead of the bus; no two straight chunks in a row share a route type.
        var order = seen.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
        Assert.True(order.Count > 12);
        Assert.Equal(Enumerable.Range(0, order.Count), seen.Keys.OrderBy(k => k));
        for (int i = 1; i < order.Count; i++) Assert.NotEqual(order[i - 1], order[i]);
        Assert.True(balance.BusSpeed > speed); // IncreaseEndlessStuff
        Assert.True(applied.Count >= 2);
        for (int i = 1; i < applied.Count; i++) Assert.NotEqual(applied[i - 1], applied[i]); // big, small, big ...
        NoErrors();
    }

    /// <summary>an unserved rider brings the periodic score below E: the run ends, uploads (stops, [time, note, %]) to ENDLESS and saves last and best.</summary>
    [Fact]
    public void EndlessRunEndsBelowEAndKeepsTheBestRun()
    {
        Host.Start(RouteAssets.EndlessScene);
        Assert.True(EngineHost.RunUntil(() => GameEndManager.IsGameEnd, 60f));
        int stops = Endless.StopsSurvived;
        Assert.True(stops >= 1);
        Assert.True(GameObject.Find("EndlessEndPanel").activeSelf);
        Assert.Equal(stops.ToString(), GameObject.Find("StopsSurvived").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal('F', Find<AssessmentManager>().Note);
        // the score reaches the Steam stand-in and reads back, as the hub's TV reads it.
        var steam = SteamManager.Instance;
        steam.FindLeaderboard("ENDLESS");
        Assert.True(EngineHost.RunUntil(() => SteamManager.Leaderboards["ENDLESS"].IsInitialized, 2f));
        steam.DownloadScores("ENDLESS", 1);
        Assert.True(EngineHost.RunUntil(() => SteamManager.Leaderboards["ENDLESS"].EntriesDownloaded, 2f));
        var entry = steam.GetLeaderboardEntries("ENDLESS").Single();
        Assert.Equal(stops, entry.Score);
        Assert.Equal((int)Endless.TimeSpent, entry.Details[0]);
        Assert.Equal('F', entry.Details[1]);
        Assert.Equal(1, steam.GetUserRank("ENDLESS"));
        Assert.True(Steamworks.SteamUserStats.GetStat("STOPS_VISITED", out int visited) && visited >= stops);
        // The save keeps the run as last and best; a restart loads the best.
        Run("click EndlessRestart", "wait 2");
        Assert.Equal(RouteAssets.EndlessScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(stops, Endless.HighscoreStopsSurvived);
        Assert.True(EngineHost.RunUntil(() => GameEndManager.IsGameEnd, 60f));
        // The bus drives on past the end; the save keeps the run as the end panel showed it.
        var (shownStops, shownScore) = (GameObject.Find("StopsSurvived").GetComponent<TMPro.TMP_Text>().text, Find<AssessmentManager>().ScorePercentage);
        Run("wait 30", "click EndlessHub", "wait 2");
        var save = JsonUtility.FromJson<DataPersistance.GameData>(File.ReadAllText(Path.Combine(_dir, Common.SaveFileName)));
        Assert.Equal((shownStops, shownScore), (save.LastEndlessData.StopsAmount.ToString(), save.LastEndlessData.Score));
        Assert.Equal(Math.Max(stops, save.LastEndlessData.StopsAmount), save.HighscoreEndlessData.StopsAmount);
        Assert.True(save.LastEndlessData.TimeSpent > 0f);
        NoErrors();
    }

    /// <summary>30 and 60 stops, 30 and 60 minutes unlock their achievements (read back from the Steam stand-in).</summary>
    [Fact]
    public void EndlessAchievementsForStopsAndMinutes()
    {
        Host.Start(RouteAssets.EndlessScene);
        var steam = SteamManager.Instance;
        Endless.SetStopsSurvived(29);
        Assert.False(steam.IsAchievementUnlocked("ACH_ENDLESS_30_STOPS"));
        Endless.SetStopsSurvived(30);
        Assert.True(steam.IsAchievementUnlocked("ACH_ENDLESS_30_STOPS"));
        Endless.SetStopsSurvived(60);
        Assert.True(steam.IsAchievementUnlocked("ACH_ENDLESS_60_STOPS"));
        Fields.Set(Endless, ("_timeSpent", 1799.9f));
        Run("wait 0.2");
        Assert.True(steam.IsAchievementUnlocked("ACH_ENDLESS_30_MINUTES"));
        Assert.False(steam.IsAchievementUnlocked("ACH_ENDLESS_60_MINUTES"));
        Fields.Set(Endless, ("_timeSpent", 3599.9f));
        Run("wait 0.2");
        Assert.True(steam.IsAchievementUnlocked("ACH_ENDLESS_60_MINUTES"));
    }

    /// <summary>A command file of play/examples (found from the working directory up).</summary>
    private static string[] Example(string name)
    {
        for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
        {
            var path = Path.Combine(dir.FullName, "play", "examples", name);
            if (File.Exists(path)) return File.ReadAllLines(path);
        }
        throw new FileNotFoundException(name);
    }

    /// <summary>The text the tutorial shows now (bottom panel, else right panel; empty while both are hidden).</summary>
    private static string TutorialText()
    {
        var t = Find<TutorialManager>();
        if (t == null) return "";
        foreach (var (panel, text) in new[] { ("tutorialBottomPanel", "tutorialBottomTMP"), ("tutorialRightPanel", "tutorialRightTMP") })
            if (((GameObject)Fields.Get(t, panel)).activeSelf) return ((TMPro.TMP_Text)Fields.Get(t, text)).text;
        return "";
    }

    /// <summary>the tutorial's steps wait for the player's action; the texts carry the bound keys.</summary>
    [Fact]
    public void TutorialStepsWaitForThePlayer()
    {
        Host.Start(1);
        Assert.Equal("Tutorial/Welcome aboard, conductor. [SPACE] to go on", TutorialText());
        Assert.True(Find<BusUnit>().IsStopped); // the bus waits at the start
        Assert.False(Find<Passengers.DiscontentBar>().gameObject.activeSelf);
        Run("wait 3");
        Assert.StartsWith("Tutorial/Welcome aboard", TutorialText()); // nothing moves on without Proceed
        Run("press Proceed", "release Proceed", "wait 1.2", "press Proceed", "release Proceed", "wait 0.3");
        Assert.Equal("Tutorial/Walk with [W]", TutorialText());
        Run("wait 2");
        Assert.Equal("Tutorial/Walk with [W]", TutorialText());
        Run("set Move 0 1", "wait 0.3");
        Assert.Equal("Tutorial/Hold [LEFTSHIFT] to run", TutorialText());
        Run("press Sprint", "wait 0.3", "release Sprint", "set Move 0 0", "wait 0.3");
        Assert.Equal("", TutorialText()); // sequence 2: the bus drives to the first stop
        Assert.False(Find<BusUnit>().IsStopped);
        NoErrors();
    }

    /// <summary>the example command file plays the ten sequences in order to the end: riders kicked into the inspector beat him, he leaves, the end panel and the achievement (read back from Steam) follow.</summary>
    [Fact]
    public void TutorialPlaysItsSequencesInOrder()
    {
        Host.Start(0);
        var shown = new List<string>();
        foreach (var line in Example("tutorial.txt").TakeWhile(l => l != "quit"))
        {
            Run(line);
            var text = TutorialText();
            if (text != "" && (shown.Count == 0 || shown[^1] != text)) shown.Add(text);
        }
        var expected = new[]
        {
            "Welcome aboard", "The route bar", "Walk with [W]", "Hold [LEFTSHIFT] to run",                       // 1
            "[LEFTBUTTON]: talk to the passenger", "ask for the fare", "Take the cash", "Give the change", "Tear off a ticket", // 2
            "talk to the card payer", "Take the card reader", "Now the ticket",                                 // 3
            "talk to the pass holder", "Take the pass", "A valid pass still needs a ticket",                     // 4
            // The example grabs the body by the right wall: held past the wall's inner face it is out at once, and
            // the tutorial passes the door steps in the same frame.
            "check this pass", "A forged pass! [ESCAPE] to leave, then [Q] to kick", "[Q]: kick the fare dodger", "grab the body", // 5
            "Serve everyone", "Unserved riders grow discontent",                                               // 5, 6
            "Someone plays music", "[R]: tell them to stop",                                                    // 7
            "talk to the angry passenger", "Punch with [LEFTBUTTON] and [RIGHTBUTTON]", "pick up what they dropped", // 8
            "talk to the shopkeeper", "Hand over the pouch content", "Drop an item on the bag",                 // 9
            "The inspector checks the riders", "He caught a dodger: [Q] to kick him out",                        // 10
        };
        int at = 0;
        foreach (var text in shown)
            if (at < expected.Length && text.Contains(expected[at])) at++;
        Assert.True(at == expected.Length, "reached " + at + ": " + string.Join(" / ", shown));
        Assert.True(Find<Passengers.PassengersManager>().PassengersServedOnRoute >= 5);
        Assert.True(GameObject.Find("TutorialEndPanel").activeSelf);
        Assert.True(SteamManager.Instance.IsAchievementUnlocked("ACH_COMPLETED_TUTORIAL"));
        Assert.Equal(1, PlayerPrefs.GetInt("notFirstTime"));
        NoErrors();
        Run("click TutorialEndHub", "wait 2");
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>felled by the hammer where he stands (not walking off), the caught inspector still counts as leaving and gone: the tutorial ends.</summary>
    [Fact]
    public void TutorialEndsWhenTheHammerFellsTheInspector()
    {
        Host.Start(0);
        var lines = Example("tutorial.txt").ToList();
        Run(lines.Take(lines.IndexOf("wait 10", lines.FindIndex(l => l.StartsWith("# he searches the riders"))) + 1).ToArray());
        Assert.Contains("to kick him out", TutorialText());
        Find<Shopkeepers.ShopkeeperManager>().InspectorHammerPurchased = true;
        Run("aim Inspector", "hold Move 0.4", "aim Inspector", "press ActivateConsumable", "release ActivateConsumable", "wait 3");
        Assert.True(GameObject.Find("TutorialEndPanel").activeSelf);
        NoErrors();
    }
}
