using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Balance;
using Bus;
using Bus.Doors;
using Bus.Night;
using Bus.Windows;
using GameEnd;
using Money;
using Passengers;
using Passengers.AdditionalItems;
using Play;
using SuddenRules;
using SuddenRules.Rules;
using UnityEngine;
using Xunit;

/// <summary>The bus systems, sudden rules and discontent of the route scenes (scene 3 Suburbs .. 8 Underwater, 9.. by night), run through the host's set-up.</summary>
public class BusSystemsTests : SceneTest
{
    public BusSystemsTests()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops; // no inspector or shopkeeper unless a test wants one
    }

    private static GameObject Named(string name) => EngineHost.RootObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(true))
        .Select(t => t.gameObject).FirstOrDefault(o => o.name == name);

    private static bool Until(Func<bool> condition, float seconds = 30f) => EngineHost.RunUntil(condition, seconds);

    /// <summary>Closes the sudden-rule panel (Proceed after its no-input time).</summary>
    private static void CloseRulePanel() => Run("wait 1.1", "press Proceed", "release Proceed", "wait 0.1");

    // with frequency 1 a rule is drawn at stops 1..3 (not at stop 0 nor the last stop), shown on the
    // panel (paused until Proceed), on the bus board and in the info overlay; banning rules fine each
    // violator at each stop (count x the fine drawn at apply).
    [Fact]
    public void BanningRulesAreDrawnShownAndFineTheirViolatorsEachStop()
    {
        RouteScene.BusOptions.RuleFrequency = 1;
        RouteScene.BusOptions.Rules = new[] { "RuleNoBoys", "RuleNoGirls", "RuleNoGrandmas", "RuleNoGrandpas" };
        Host.Start(3);
        var rules = Find<SuddenRulesManager>();
        var route = Find<RouteController>();
        var money = Find<MoneyManager>();
        var deduction = (TMPro.TMP_Text)Fields.Get(money, "deductionAmountTMP");
        var drawnAt = new List<int>();
        var fines = new List<(int expected, string shown)>();
        rules.OnSuddenRuleApplied += () => drawnAt.Add(route.CurrentStopIndex);
        route.OnIncrementStop += (_, _, _) =>
        {
            int fine = rules.GetTotalFineForRuleViolators();
            if (fine > 0) fines.Add((fine, deduction.text));
        };
        Assert.True(Until(() => drawnAt.Count == 1, 40f));
        Assert.True(Named("SuddenRulePanel").activeSelf);
        Assert.True(Menus.PauseMenu.IsPaused);
        CloseRulePanel();
        Assert.False(Named("SuddenRulePanel").activeSelf);
        Assert.False(Menus.PauseMenu.IsPaused);
        Assert.True(Named("RuleIcon0").activeSelf); // the ticket price, from the start
        Assert.Equal(rules.LastAppliedRule.name, Named("RuleIcon1").GetComponent<UnityEngine.UI.Image>().sprite.name);
        // Every rider aboard breaks the drawn rule from now on: each is made one of the banned kind.
        var rule = rules.LastAppliedRule;
        var (age, sex) = rule is RuleNoBoys ? (AgeGroups.Child, Sex.Male) : rule is RuleNoGirls ? (AgeGroups.Child, Sex.Female)
            : rule is RuleNoGrandmas ? (AgeGroups.Older, Sex.Female) : (AgeGroups.Older, Sex.Male);
        foreach (var p in Riders.AllPassengers) { p.AgeGroup = age; p.Sex = sex; }
        Assert.Equal(Riders.PassengersInBus.Length, rules.GetTotalRuleViolatorsAmount());
        Assert.Equal(Riders.PassengersInBus.Length * int.Parse(rule.TryGetNumber()), rules.GetTotalFineForRuleViolators());
        Assert.True(Until(() =>
        {
            if (Named("SuddenRulePanel").activeSelf) CloseRulePanel();
            return GameEndManager.IsGameEnd;
        }, 120f));
        Assert.Equal(new[] { 1, 2, 3 }, drawnAt);
        Assert.Equal(3, Named("Rules").transform.childCount); // one info-overlay entry per rule
        Assert.NotEmpty(fines);
        Assert.All(fines, f => Assert.Equal("<color=red>-</color>" + f.expected, f.shown));
        NoErrors();
    }

    // no rule is drawn at a stop reached with the inspector aboard.
    [Fact]
    public void NoRuleIsDrawnWhileTheInspectorIsAboard()
    {
        RouteScene.BusOptions.RuleFrequency = 1;
        RouteScene.Options.StopsWithoutNpcs = 1;
        RouteScene.Options.ControllerThreshold = -1f; // an inspector as soon as one may come
        Host.Start(3);
        var rules = Find<SuddenRulesManager>();
        var route = Find<RouteController>();
        var controllers = Find<Controllers.ControllerManager>();
        var aboardAt = new List<int>();
        var drawnAt = new List<int>();
        route.OnIncrementStop += (_, _, stop) => { if (controllers.ControllerInBus != null) aboardAt.Add(stop); };
        rules.OnSuddenRuleApplied += () => drawnAt.Add(route.CurrentStopIndex);
        Until(() =>
        {
            if (Named("SuddenRulePanel").activeSelf) CloseRulePanel();
            return GameEndManager.IsGameEnd;
        }, 120f);
        Assert.NotEmpty(aboardAt);
        Assert.Empty(drawnAt.Intersect(aboardAt));
        Assert.NotEmpty(drawnAt);
    }

    // each environment rule changes the balance values or the scene when applied.
    [Fact]
    public void EnvironmentRulesChangeTheBalanceAndTheScene()
    {
        Host.Start(3);
        EngineHost.Step();
        var balance = Find<BalanceManager>();
        var bus = Find<BusUnit>();
        Fields.Set(balance, ("stinkyChance", 0.1f), ("sandyChance", 0.1f), ("wetChance", 0.1f), ("fliesChance", 0.1f));
        float P(SuddenRule r) => (float)Fields.Get(r, "_newPercentage");
        SuddenRule Apply(Type type)
        {
            var r = RouteScene.RuleAsset(type);
            r.FillSceneFields();
            r.Apply();
            Assert.Equal(0, r.GetFineForRuleViolators());
            return r;
        }
        void Scaled(Type type, Func<float> value, Func<float, float, float> expected)
        {
            float before = value();
            var r = Apply(type);
            Assert.Equal(expected(before, P(r)), value(), 4);
            Assert.InRange(P(r), 0.2f, 0.4f);
        }
        Scaled(typeof(RuleMoreStinky), () => balance.StinkyChance, (b, p) => b * (1 + p));
        Scaled(typeof(RuleMoreSandy), () => balance.SandyChance, (b, p) => b * (1 + p));
        Scaled(typeof(RuleMoreWet), () => balance.WetChance, (b, p) => b * (1 + p));
        Scaled(typeof(RuleMoreFliesCloud), () => balance.FliesChance, (b, p) => b * (1 + p));
        Scaled(typeof(RuleHigherWaterSpeed), () => balance.WaterSpeedPerWindow, (b, p) => b * (1 + p));
        Scaled(typeof(RuleBusWindowBreakFrequencyChange), () => balance.BusWindowBreakMaxInterval, (b, p) => b / (1 + p));
        Scaled(typeof(RuleBusRandomShakeFrequencyChange), () => balance.BusRandomShakeMinInterval, (b, p) => b / (1 + p));
        Scaled(typeof(RuleBusRandomShakeIntensityChange), () => balance.BusRandomShakePassengersKnockoutTime, (b, p) => b * (1 + p));
        Scaled(typeof(RuleLowerDinosaurThreshold), () => balance.DinosaurDiscontentThreshold, (b, p) => b * (1 - p));
        Scaled(typeof(RuleWeakerGravity), () => Physics.gravity.y, (b, p) => b + Math.Abs(b) * p);
        int price = Find<MoneyManager>().TicketCost;
        Assert.InRange(int.Parse(Apply(typeof(RuleTicketPriceChange)).TryGetNumber()), price + 1, price + 2);
        Assert.Equal(int.Parse(RouteScene.RuleAsset(typeof(RuleTicketPriceChange)).TryGetNumber()), Find<MoneyManager>().TicketCost);

        // Features of other routes: shakes and stinky riders, sand and water, flies and the dinosaur, windows.
        Apply(typeof(RuleApplyCountrysideFeatures));
        Assert.True((bool)Fields.Get(bus, "enableRandomShakes"));
        Assert.Equal(0.3f, balance.StinkyChance);
        Assert.Equal(15f, balance.BusRandomShakeMinInterval);
        Apply(typeof(RuleApplyBeachFeatures));
        Assert.Equal((0.3f, 0.3f), (balance.SandyChance, balance.WetChance));
        Apply(typeof(RuleApplyPrehistoricFeatures));
        Assert.Equal((0.3f, 0.8f), (balance.FliesChance, balance.DinosaurDiscontentThreshold));
        Assert.True((bool)Fields.Get(Find<RouteController>(), "hasDinosaur"));
        Assert.True((bool)Fields.Get(Find<DiscontentBar>(), "hasDinosaurThreshold"));
        Apply(typeof(RuleEnableSpaceWindows));
        Assert.True((bool)Fields.Get(bus, "enableBreakableWindows") && (bool)Fields.Get(bus, "enableSpaceWindows"));
        Apply(typeof(RuleEnableUnderwaterWindows));
        Assert.True((bool)Fields.Get(bus, "enableUnderwaterWindows"));
        var doorBreak = Apply(typeof(RuleDoorBreak));
        var broken = UnityEngine.Object.FindObjectsOfType<DoorButton>().Single(b => b.IsBroken);
        Assert.Equal(broken.OrderId.ToString(), doorBreak.TryGetNumber());
        Assert.All((BusDoor[])Fields.Get(broken, "doors"), d => Assert.True(d.IsBroken && !d.IsOpen));
        EngineHost.Step(5);
        NoErrors();
    }

    // the discontent bar follows the riders' average; on the prehistoric route, past the balance
    // threshold (0.9) the dinosaur catches the bus and the run ends lost.
    [Fact]
    public void DiscontentBarShowsTheAverageAndTheDinosaurEndsTheRunPastItsThreshold()
    {
        RouteScene.Options.StopsWithoutNpcs = 1;
        Host.Start(7);
        var route = Find<RouteController>();
        var slider = GameObject.Find("Discontent").GetComponent<UnityEngine.UI.Slider>();
        Assert.True(Until(() => route.CurrentStopIndex == 1 && !Find<BusUnit>().IsStopped && Riders.PassengersInBus.Length > 1, 60f));
        Riders.PassengersInBus[0].IncreaseDiscontent(0.5f);
        float average = Riders.AverageDiscontent;
        Assert.True(average < Find<BalanceManager>().DinosaurDiscontentThreshold);
        Run("wait 1");
        Assert.Equal(Riders.AverageDiscontent, slider.value, 2);
        Assert.False(GameEndManager.IsGameEnd);
        foreach (var p in Riders.PassengersInBus) p.IncreaseDiscontent(1f);
        Assert.True(Until(() => GameEndManager.IsGameEnd, 10f));
        Assert.Equal(1f, slider.value, 2);
        Assert.Equal("Lost", GameObject.Find("Result").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.True(SteamManager.Instance.IsAchievementUnlocked("ACH_LOST_BY_DINOSAUR"));
        NoErrors();
    }

    // the dinosaur catching the bus while it stands at a stop ends the run without replaying the stop or
    // driving on.
    [Fact]
    public void DinosaurAtAStopNeitherReplaysTheStopNorDrivesOn()
    {
        RouteScene.Options.StopsWithoutNpcs = 1;
        Host.Start(7);
        var bus = Find<BusUnit>();
        Assert.True(Until(() => Find<RouteController>().CurrentStopIndex >= 1 && bus.IsStopped && Riders.PassengersInBus.Length > 1, 60f));
        int stops = 0;
        bus.OnStop += () => stops++;
        foreach (var p in Riders.PassengersInBus) p.IncreaseDiscontent(1f);
        Assert.True(Until(() => GameEndManager.IsGameEnd, 10f));
        Run("wait 10"); // past the stop's own wait: the bus stays where the dinosaur caught it
        Assert.True(bus.IsStopped);
        Assert.Equal(0, stops);
        NoErrors();
    }

    private static void Press(string target) => Run("aim " + target, "press Interact", "release Interact");

    /// <summary>Puts the player in the aisle level with a part of the bus (so that no rider stands in between).</summary>
    private static void StandBy(string part) => Find<Player.PlayerController>().transform.localPosition = new Vector3(0.2f, 0f, Named(part).transform.localPosition.z);

    private static AudioSource Sound(string owner, string name) => Named(owner).transform.Find(name).GetComponent<AudioSource>();

    // a door button toggles its two doors (between stops), the bell button rings; a broken door's
    // button or one held by the door sensor answers with its deactivated sound; doors blocked by the
    // inspector stay shut.
    [Fact]
    public void DoorButtonsToggleTheirDoorsAndRefuseWhenBrokenOrHeld()
    {
        RouteScene.Options.MinPassengers = RouteScene.Options.MaxPassengers = 0; // no rider comes up to pay in between
        Host.Start(3);
        var bus = Find<BusUnit>();
        Assert.True(Until(() => Find<RouteController>().CurrentStopIndex == 0 && !bus.IsStopped, 30f));
        Run("wait 0.5");
        var front = bus.Doors.Take(2).ToArray();
        var rear = bus.Doors.Skip(2).ToArray();
        Assert.All(bus.Doors, d => Assert.False(d.IsOpen));
        Press("FrontDoorButton");
        Assert.All(front, d => Assert.True(d.IsOpen));
        Assert.All(rear, d => Assert.False(d.IsOpen));
        Press("FrontDoorButton");
        Assert.All(front, d => Assert.False(d.IsOpen));
        Press("BellButton");
        Assert.True(Sound("BellButton", "BellSound").isPlaying);

        // From here the player stands by the button pressed, so that no rider comes in between.
        var rearButton = Named("RearDoorButton").GetComponent<DoorButton>();
        StandBy("RearDoorButton");
        rearButton.Break();
        Press("RearDoorButton");
        Assert.True(Sound("RearDoorButton", "DeactivatedSound").isPlaying);
        Assert.All(rear, d => Assert.False(d.IsOpen));
        var frontButton = Named("FrontDoorButton").GetComponent<DoorButton>();
        frontButton.OpenDoors();
        frontButton.OpenedBySensor = true;
        StandBy("FrontDoorButton");
        Press("FrontDoorButton");
        Assert.True(Sound("FrontDoorButton", "DeactivatedSound").isPlaying);
        Assert.All(front, d => Assert.True(d.IsOpen));
        frontButton.CloseDoors();
        frontButton.OpenedBySensor = false;
        frontButton.CloseDoors();
        bus.BlockAllDoors();
        Press("FrontDoorButton");
        Assert.All(front, d => Assert.False(d.IsOpen));
        NoErrors();
    }

    // at night the four levers start lit and drain the generator (60) 1 a second each; at 0 an outage
    // turns them all off and locks them; refilling (10 from the bag) brings back those that were on.
    // By day the night parts are hidden.
    [Fact]
    public void LeversDrainTheGeneratorAndARefillBringsBackTheLitOnes()
    {
        Host.Start(9);
        EngineHost.Step();
        var levers = UnityEngine.Object.FindObjectsOfType<LightLever>().OrderBy(l => l.name).ToArray();
        var generator = Find<Generator>();
        float Energy() => (float)Fields.Get(generator, "_currentEnergy");
        Assert.All(levers, l => Assert.True(l.IsTurnedOn));
        Assert.True(((Light[])Fields.Get(levers[0], "lights"))[0].enabled);
        Press("LightLever1");
        Press("LightLever2");
        Assert.False(levers[0].IsTurnedOn);
        float before = Energy();
        Run("wait 3");
        Assert.InRange(before - Energy(), 2f * 2.5f, 2f * 3.5f); // two levers lit: 2 a second
        Assert.True(Until(() => Energy() <= 0f, 60f));
        Assert.All(levers, l => Assert.False(l.IsTurnedOn || l.IsInteractable));
        Press("LightLever1");
        Assert.False(levers[0].IsTurnedOn);
        var money = Find<MoneyManager>();
        int cash = money.TotalAmount;
        Press("Generator");
        Assert.Equal(cash - 10, money.TotalAmount);
        Assert.Equal(60f, Energy());
        Assert.Equal(new[] { false, false, true, true }, levers.Select(l => l.IsTurnedOn));
        Assert.All(levers, l => Assert.True(l.IsInteractable));
        NoErrors();
        Host.Quit();

        EngineHost.Reset();
        EngineHost.DataDir = _dir;
        EngineHost.Log = _log.Add;
        RouteScene.Options.Intros = false;
        Host.Start(3);
        EngineHost.Step();
        Assert.False(Find<Generator>().gameObject.activeSelf);
        Assert.All(UnityEngine.Object.FindObjectsOfType<LightLever>(true), l => Assert.False(l.gameObject.activeSelf));
    }

    // in space a window breaks at each balance interval (4 s here); its air leak knocks the riders
    // near it down and pulls them out through the window's gap in the side wall (a kick-out); a whole
    // window's pane holds them in. Holding Interact for its repair time (2 s) mends it.
    [Fact]
    public void SpaceWindowsBreakAtTheIntervalPullNearbyRidersOutAndAreRepairedByHolding()
    {
        RouteScene.BusOptions.WindowBreakMin = RouteScene.BusOptions.WindowBreakMax = 4f;
        Host.Start(6);
        var windows = UnityEngine.Object.FindObjectsOfType<BreakableWindow>();
        Assert.Equal(8, windows.Length);
        Run("aim Window5", "wait 0.1", "press Interact", "release Interact"); // a whole window, the first thing pointed at: nothing to do
        var breaks = new List<float>();
        Assert.True(Until(() =>
        {
            int broken = windows.Count(w => w.IsBroken);
            if (broken > breaks.Count) breaks.Add(Time.time);
            return breaks.Count == 3;
        }, 20f));
        Assert.Equal(4f, breaks[1] - breaks[0], 1);
        Assert.Equal(4f, breaks[2] - breaks[1], 1);
        Assert.All(windows.Where(w => w.IsBroken), w => Assert.False(w.IsUnderwater));

        Assert.True(Until(() => Riders.PassengersInBus.Any(p => !p.HasBeenHit) && !Find<BusUnit>().IsStopped, 30f));
        var rider = Riders.PassengersInBus.First(p => !p.HasBeenHit);
        var ragdoll = rider.GetComponent<Utils.Ragdolls.PassengerRagdollController>();
        var kickedOut = new List<Passenger>();
        rider.OnKickedOut += kickedOut.Add;
        var window = windows.Where(w => !w.IsBroken).OrderBy(w => Vector3.Distance(w.transform.position, rider.transform.position)).First();
        // Whole, the window holds a knocked-down rider in against the same pull.
        rider.GetComponent<PassengerAI>().HandleGettingHit(Vector3.zero);
        var attract = window.transform.Find("AttractLocation");
        Until(() =>
        {
            ragdoll.ApplyForceToRagdoll((attract.position - ragdoll.RagdollRoot.position).normalized * 1500f, ForceMode.Force);
            return false;
        }, 2f);
        Assert.True(rider.IsInBus);
        Fields.Set(window, ("radiusToAttractPassengers", 10f));
        window.BreakWindow();
        Run("wait 1.5");
        Assert.False(ragdoll.RagdollRoot.GetComponent<Rigidbody>().isKinematic); // knocked down into a ragdoll
        Assert.True(Until(() => kickedOut.Contains(rider), 10f)); // and out through the window
        Assert.False(rider != null && rider.IsInBus);

        var brokenWindow = windows.First(w => w.IsBroken);
        Run("aim " + brokenWindow.name, "hold Interact 2.3");
        Assert.False(brokenWindow.IsBroken);
        Assert.Equal(1, Find<Stats.StatsManager>().WindowsRepaired);
        NoErrors();
    }

    // underwater a broken window lets the water in (balance speed per broken window); it slows the
    // riders, past 1.5 m the underwater view starts and after the drowning time the run is lost.
    [Fact]
    public void UnderwaterWindowsFloodTheBusAndDrownTheRun()
    {
        RouteScene.BusOptions.WindowBreakMin = RouteScene.BusOptions.WindowBreakMax = 1f;
        Host.Start(8);
        EngineHost.Step();
        Fields.Set(Find<BalanceManager>(), ("waterSpeedPerWindow", 0.3f));
        var bus = Find<BusUnit>();
        Fields.Set(bus, ("maxUnderwaterTime", 3f));
        var water = Named("WaterSurface");
        Assert.True(Until(() => water.activeSelf, 10f));
        Assert.True(UnityEngine.Object.FindObjectsOfType<BreakableWindow>().Where(w => w.IsBroken).All(w => w.IsUnderwater));
        Assert.True(Until(() => bus.WaterSlowdownModifier < 0.9f, 10f));
        Assert.True(Until(() => Find<UnityEngine.Rendering.Volume>().profile.name == "UnderwaterProfile", 20f));
        Assert.True(Named("Drowning").GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.True(Until(() => GameEndManager.IsGameEnd, 5f));
        Assert.Equal("Lost", GameObject.Find("Result").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.True(SteamManager.Instance.IsAchievementUnlocked("ACH_DROWN"));
    }

    // the radio plays its calm part from the start; Interact pauses and resumes it; when an
    // inspector is due the calm part fades out and the tense part in.
    [Fact]
    public void RadioTogglesAndTurnsTenseWhileAnInspectorIsComing()
    {
        RouteScene.Options.StopsWithoutNpcs = 1;
        RouteScene.Options.ControllerThreshold = -1f; // an inspector as soon as one may come
        Host.Start(3);
        Run("wait 0.5");
        AudioSource calm = Sound("Radio", "CalmPart"), tense = Sound("Radio", "TensePart");
        Assert.True(calm.isPlaying && tense.isPlaying);
        Assert.Equal((0.65f, 0f), (calm.volume, tense.volume));
        Press("Radio");
        Assert.False(calm.isPlaying || tense.isPlaying);
        Press("Radio");
        Assert.True(calm.isPlaying && tense.isPlaying);
        bool due = false;
        Find<Controllers.ControllerManager>().OnNextStopBecomeForController += () => due = true;
        Assert.True(Until(() => due, 60f));
        Run("wait 1.5");
        Assert.Equal((0f, 0.65f), (calm.volume, tense.volume));
        NoErrors();
    }

    /// <summary>
    /// The local rotation the hub gives an item placed there: on a side wall (inner faces at x = +-1.3, items
    /// 0.05 off them) its forward points into the bus; low down (y 0.1) it stands on the floor, turned 30 degrees.
    /// </summary>
    private static Quaternion HubRotation(Vector3 at) => at.y < 0.2f ? Quaternion.Euler(0f, 30f, 0f)
        : Quaternion.FromToRotation(Vector3.forward, at.x > 0f ? Vector3.left : Vector3.right);

    /// <summary>A save with these puttables placed in the bus (unlocked, at local positions, rotated as the hub does).</summary>
    private void SaveWithPuttables(params (string id, Vector3 at)[] placed)
    {
        string Keys(IEnumerable<string> k) => string.Join(",", k.Select(x => "\"" + x + "\""));
        string V(Vector3 v) => FormattableString.Invariant($"{{\"x\":{v.x},\"y\":{v.y},\"z\":{v.z}}}");
        string Q(Quaternion q) => FormattableString.Invariant($"{{\"x\":{q.x:0.######},\"y\":{q.y:0.######},\"z\":{q.z:0.######},\"w\":{q.w:0.######}}}");
        var ids = placed.Select(p => p.id).ToList();
        Directory.CreateDirectory(_dir);
        File.WriteAllText(Path.Combine(_dir, Common.SaveFileName), "{" +
            "\"PuttablesUnlocked\":{\"keys\":[" + Keys(ids) + "],\"values\":[" + string.Join(",", ids.Select(_ => "true")) + "]}," +
            "\"PuttablesPositions\":{\"keys\":[" + Keys(ids) + "],\"values\":[" + string.Join(",", placed.Select(p => V(p.at))) + "]}," +
            "\"PuttablesRotations\":{\"keys\":[" + Keys(ids) + "],\"values\":[" + string.Join(",", placed.Select(p => Q(HubRotation(p.at)))) + "]}}");
    }

    // every upgrade kind placed in the hub is put in the bus at its place; the interactable ones work
    // (ticket printer +1 ticket once refilled, slot machine for 5, slowdown button halves the speed, tip
    // jar hands its tips over) and the door sensor opens the nearest doors while the player is by it.
    [Fact]
    public void PlacedUpgradesAppearInTheBusAndWork()
    {
        var kinds = RouteScene.UpgradeKinds.GroupBy(p => p.Value).Select(g => g.First().Key).ToList();
        // On alternate walls (the right one has no wall at the doors, z 1.9..3.1 either way), 0.05 m off them.
        var placed = kinds.Select((id, i) => (id, new Vector3(i % 2 == 0 && Mathf.Abs(Mathf.Abs(-3.5f + 0.45f * i) - 2.5f) > 0.8f ? 1.25f : -1.25f,
            1.5f, -3.5f + 0.45f * i))).ToList();
        // The ones used below: within reach of the player (standing at the middle of the bus).
        placed[kinds.IndexOf("suburbs-day-D")] = ("suburbs-day-D", new Vector3(1.25f, 1.5f, -1f));
        placed[kinds.IndexOf("suburbs-day-B")] = ("suburbs-day-B", new Vector3(-1.25f, 1.5f, -1f));
        placed[kinds.IndexOf("suburbs-day-S")] = ("suburbs-day-S", new Vector3(1.25f, 1.5f, 1f));
        placed[kinds.IndexOf("suburbs-night-D")] = ("suburbs-night-D", new Vector3(-1.25f, 1.5f, 1f));
        placed[kinds.IndexOf("countryside-day-D")] = ("countryside-day-D", new Vector3(1.25f, 1f, 4.5f));
        SaveWithPuttables(placed.ToArray());
        Host.Start(3);
        EngineHost.Step();
        var bus = Find<BusUnit>();
        Assert.Equal(18, kinds.Count);
        foreach (var (id, at) in placed)
        {
            var upgrade = (Component)UnityEngine.Object.FindObjectOfType(RouteScene.UpgradeKinds[id]);
            Assert.True(upgrade != null, id);
            Assert.Equal(bus.transform, upgrade.transform.parent);
            Assert.Equal(at, upgrade.transform.localPosition);
            Assert.True(Quaternion.Angle(HubRotation(at), upgrade.transform.localRotation) < 0.1f, id);
            Assert.True(OverTheAisle(bus.transform, upgrade.transform.Find("Area").GetComponent<BoxCollider>()), id);
        }
        // The slot machine's prize comes out in front of it, into the bus.
        var prize = (Transform)Fields.Get(Find<Hub.Puttables.Items.PuttableSlotMachine>(), "spawnPrizeLocation");
        Assert.True(bus.transform.InverseTransformPoint(prize.position).x < 1.2f && bus.transform.InverseTransformDirection(prize.forward).x < -0.99f);
        Assert.True(Until(() => Find<RouteController>().CurrentStopIndex == 0 && !bus.IsStopped, 30f));
        Run("wait 0.5");

        var money = Find<MoneyManager>();
        int cash = money.TotalAmount;
        Press("InGame_suburbs-day-S(Clone)");
        Assert.Equal(cash - 5, money.TotalAmount);
        Press("InGame_suburbs-night-D(Clone)");
        Assert.Equal(Find<BalanceManager>().BusSpeed / 2f, bus.Speed);
        var roll = Find<Tickets.TicketRoll>();
        Assert.True(Until(() => Find<Hub.Puttables.Items.PuttableTicketPrinter>().IsInteractable, 12f));
        int tickets = roll.Amount;
        Press("InGame_suburbs-day-B(Clone)");
        Assert.Equal(tickets + 1, roll.Amount);
        var jar = Find<Hub.Puttables.Items.PuttableTipJar>();
        Assert.True(Until(() => jar.IsInteractable, 60f));
        int tips = (int)Fields.Get(jar, "_moneyInside");
        cash = money.TotalAmount;
        Press("InGame_suburbs-day-D(Clone)");
        Assert.Equal(cash + tips, money.TotalAmount);

        var player = Find<Player.PlayerController>().transform;
        var front = bus.Doors.Take(2).ToArray();
        Assert.True(Until(() => !bus.IsStopped, 30f));
        player.localPosition = new Vector3(0.3f, 0f, 3.5f);
        Run("wait 0.2");
        Assert.All(front, d => Assert.True(d.IsOpen));
        player.localPosition = Vector3.zero;
        Run("wait 0.2");
        Assert.All(front, d => Assert.False(d.IsOpen));
        NoErrors();
    }

    // on each route the riders carry that route's extra items (chance 1 here) and come stinky, sandy,
    // wet or with flies (chance 0.8); the items run (no errors) for two stops.
    [Fact]
    public void RidersCarryTheirRoutesExtrasAndStatuses()
    {
        foreach (var type in RouteAssets.Types)
        {
            EngineHost.Reset();
            EngineHost.DataDir = _dir;
            EngineHost.Log = _log.Add;
            RouteScene.Options.Intros = false;
            RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops;
            RouteScene.Options.MaxPassengers = 3;
            RouteScene.BusOptions.RuleFrequency = 100;
            RouteScene.BusOptions.ExtraChance = 1f;
            RouteScene.BusOptions.StinkyChance = RouteScene.BusOptions.SandyChance = RouteScene.BusOptions.FliesChance = 0.8f;
            Host.Start(RouteAssets.DayScene(type));
            var seen = new HashSet<AdditionalItem>();
            bool stinky = false, sandy = false, flies = false;
            Until(() =>
            {
                foreach (var p in Riders.PassengersInBus)
                {
                    if (p.AdditionalItemsFactory != null) seen.Add(p.AdditionalItemsFactory.AdditionalItemType);
                    stinky |= p.IsStinky;
                    sandy |= p.IsSandy;
                    flies |= p.IsFliesCloud;
                }
                return Find<RouteController>().CurrentStopIndex == 2;
            }, 40f);
            Assert.NotEmpty(seen);
            Assert.All(seen, i => Assert.Contains(i, RouteScene.ExtraItems(type)));
            Assert.True(stinky && sandy && flies, type.ToString());
            Host.Quit();
        }
    }

    // every extra kind (all 32), given to a rider, takes effect and acts for a few seconds, then stops
    // for good when fully deactivated (what StopAnnoyance does).
    [Fact]
    public void EveryExtraKindActsAndStops()
    {
        RouteScene.Options.MaxPassengers = 3;
        Host.Start(3);
        Assert.True(Until(() => Riders.PassengersInBus.Length >= 2 && !Find<BusUnit>().IsStopped, 40f));
        var riders = Riders.PassengersInBus;
        var items = new List<PassengerAdditionalItem>();
        var kinds = Enum.GetValues(typeof(AdditionalItem)).Cast<AdditionalItem>().Where(i => i != AdditionalItem.None).ToList();
        Assert.Equal(32, kinds.Count);
        foreach (var (kind, i) in kinds.Select((k, i) => (k, i)))
        {
            var factory = RouteScene.ExtraFactory(kind);
            Assert.True(factory != null, kind.ToString());
            var holder = riders[i % riders.Length];
            var item = factory.CreateItem((Transform)Fields.Get(holder, "additionalItemSpawnLocation"), holder);
            item.ApplyInitialEffect();
            holder.IsImmuned = kind == AdditionalItem.OxygenTank; // a tank leaking by an immune rider ties no one
            item.Activate();
            items.Add(item);
            Run("wait 0.2");
        }
        Run("wait 3");
        foreach (var item in items.Where(x => x != null))
        {
            item.FullyDeactivate();
            Assert.False(item.CanBeUsed);
        }
        Run("wait 1");
        NoErrors();
    }

    // under water the foam sealant mends the broken windows within its reach (after its repair time) and
    // the drain pump keeps the water from rising.
    [Fact]
    public void SealantMendsNearbyWindowsAndThePumpDrainsTheWater()
    {
        RouteScene.BusOptions.WindowBreakMin = 1000f;
        SaveWithPuttables(("underwater-day-S", new Vector3(-1.25f, 1.5f, -2.5f)), ("underwater-day-D", new Vector3(1.25f, 1f, 0f)));
        Host.Start(8);
        EngineHost.Step();
        Fields.Set(Find<BalanceManager>(), ("waterSpeedPerWindow", 0.2f));
        var windows = UnityEngine.Object.FindObjectsOfType<BreakableWindow>().ToDictionary(w => w.name);
        windows["Window1"].BreakWindow(); // 1.1 m from the sealant
        windows["Window8"].BreakWindow(); // out of its reach
        Run("wait 2");
        Assert.True(windows["Window1"].IsBroken);
        Run("wait 1.5");
        Assert.False(windows["Window1"].IsBroken);
        Assert.True(windows["Window8"].IsBroken);
        Run("wait 5");
        Assert.True(Named("WaterSurface").transform.localPosition.y < 0.1f); // 1 m without the pump
        NoErrors();
    }

    // the upgrades that act on riders passing by: the passenger wiper cleans the sandy ones, the safe
    // field makes those who come into it immune (and not those away from it).
    [Fact]
    public void WiperCleansSandyRidersAndTheSafeFieldGuardsThoseInside()
    {
        RouteScene.Options.MaxPassengers = 3;
        RouteScene.BusOptions.SandyChance = 1f;
        SaveWithPuttables(("beach-day-D", new Vector3(-1.25f, 1.5f, 2.5f)), ("beach-night-B", new Vector3(-1.25f, 1.5f, -1.5f)));
        Host.Start(3);
        var field = Find<Hub.Puttables.Items.PuttableSafeFieldGenerator>().transform.Find("Area");
        var sandy = new HashSet<Passenger>();
        bool cleaned = false, guarded = false, farUnguarded = true;
        Until(() =>
        {
            foreach (var p in Riders.PassengersInBus)
            {
                if (p.IsSandy) sandy.Add(p);
                else cleaned |= sandy.Contains(p);
                // Along the bus from the field's middle (it is 3 m long; contacts go by world bounds, which reach further on a bend).
                float along = Mathf.Abs(field.InverseTransformPoint(p.GetComponent<CapsuleCollider>().bounds.center).z);
                if (along < 1.2f && !p.IsKnockedOut) guarded |= p.IsImmuned;
                if (along > 3.5f) farUnguarded &= !p.IsImmuned;
            }
            return Find<RouteController>().CurrentStopIndex == 3;
        }, 60f);
        Assert.NotEmpty(sandy);
        Assert.True(cleaned);
        Assert.True(guarded);
        Assert.True(farUnguarded);
        NoErrors();
    }

    private static T Upgrade<T>() where T : Component => Find<T>();

    /// <summary>Whether the box lies across the aisle of the bus: its corners within the side walls' inner faces (x +-1.3), one near each.</summary>
    public static bool OverTheAisle(Transform bus, BoxCollider box)
    {
        var xs = new List<float>();
        for (int i = 0; i < 8; i++)
        {
            var corner = box.center + Vector3.Scale(box.size / 2f, new Vector3(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1));
            xs.Add(bus.InverseTransformPoint(box.transform.TransformPoint(corner)).x);
        }
        return xs.Min() >= -1.31f && xs.Max() <= 1.31f && xs.Max() - xs.Min() > 2.3f;
    }

    /// <summary>Stretches an upgrade's area (across the bus) over the whole length of the bus, and has it meet anew who is in it.</summary>
    private static void AreaOverTheBus(Component upgrade)
    {
        var area = upgrade.transform.Find("Area").GetComponent<BoxCollider>();
        area.enabled = false;
        EngineHost.Step();
        area.size = new Vector3(2.4f, 3f, 12f);
        area.enabled = true;
    }

    // the POS pillar calls unpaid card riders over and charges them; it and the drain pump break at
    // random (a roll each cooldown), the broken pillar stops charging, and fixing either costs its fix cost (5).
    [Fact]
    public void PosPillarChargesCardRidersAndItAndTheDrainPumpBreakAndCostTheirFixToMend()
    {
        RouteScene.Options.PaymentWeights = new[] { 0f, 1f, 0f, 0f, 0f, 0f }; // card riders only
        SaveWithPuttables(("underwater-day-D", new Vector3(1.25f, 1.5f, -1f)), ("suburbs-night-B", new Vector3(-1.25f, 1.5f, 1f)));
        Host.Start(3);
        EngineHost.Step();
        var pump = Upgrade<Hub.Puttables.Items.PuttableDrainPump>();
        var pillar = Upgrade<Hub.Puttables.Items.PuttablePOSPillar>();
        foreach (Component c in new Component[] { pump, pillar }) Fields.Set(c, ("breakChance", 0f));
        Assert.True(Until(() => Riders.PassengersInBus.Any(p => p.PaymentType == PaymentTypes.Card && p.HasPaid && p.GotTicket), 60f));

        foreach (Component c in new Component[] { pump, pillar }) Fields.Set(c, ("breakChance", 1f), ("breakDecisionCooldown", 1f));
        Assert.True(Until(() => pump.IsInteractable && pillar.IsInteractable, 3f));
        var area = pillar.transform.Find("Area").GetComponent<Collider>();
        Assert.False(area.enabled); // broken: no charging
        foreach (Component c in new Component[] { pump, pillar }) Fields.Set(c, ("breakChance", 0f));
        var money = Find<MoneyManager>();
        Assert.True(Until(() => !Find<BusUnit>().IsStopped, 30f));
        int cash = money.TotalAmount;
        StandBy("InGame_underwater-day-D(Clone)");
        Press("InGame_underwater-day-D(Clone)");
        Assert.False(pump.IsInteractable);
        Assert.Equal(cash - 5, money.TotalAmount);
        StandBy("InGame_suburbs-night-B(Clone)");
        Press("InGame_suburbs-night-B(Clone)");
        Assert.False(pillar.IsInteractable);
        Assert.True(area.enabled);
        Assert.Equal(cash - 10, money.TotalAmount);
        NoErrors();
    }

    // the mood dispenser sprays the riders in its sight once they reach its threshold (their discontent
    // drops to 0), then waits its cooldown (3 s here); the rulebreaker detector marks the riders a sudden rule
    // bans as they pass (after its delay), not the others.
    [Fact]
    public void MoodDispenserSpraysRidersInSightAndTheDetectorMarksRulebreakers()
    {
        RouteScene.Options.MinPassengers = RouteScene.Options.MaxPassengers = 3;
        RouteScene.BusOptions.Rules = new[] { "RuleNoBoys" };
        SaveWithPuttables(("countryside-day-B", new Vector3(1.25f, 1.5f, 0f)), ("suburbs-night-S", new Vector3(-1.25f, 1.5f, 0f)));
        Host.Start(3);
        Assert.True(Until(() => Riders.PassengersInBus.Length >= 2 && !Find<BusUnit>().IsStopped, 40f));
        var riders = Riders.PassengersInBus;
        foreach (var p in riders) { p.AgeGroup = AgeGroups.Child; p.Sex = Sex.Male; }
        var innocent = riders[0];
        innocent.AgeGroup = AgeGroups.Adult;
        Find<SuddenRulesManager>().PrepareApplyRandomRule();
        CloseRulePanel();
        Assert.All(riders, p => Assert.Equal(p != innocent, p.IsSuddenRuleViolator));

        var dispenser = Upgrade<Hub.Puttables.Items.PuttableMoodDispenser>();
        Fields.Set(dispenser, ("sprayNPCsThreshold", riders.Length), ("sprayCooldown", 3f)); // (its cooldown counts from the start)
        foreach (var p in riders) p.IncreaseDiscontent(0.5f);
        AreaOverTheBus(dispenser);
        AreaOverTheBus(Upgrade<Hub.Puttables.Items.PuttableRulebreakerDetector>());
        Run("wait 0.2");
        Assert.All(riders, p => Assert.True(p.Discontent < 0.1f));
        foreach (var p in riders) p.IncreaseDiscontent(0.5f);
        Run("wait 1");
        Assert.All(riders, p => Assert.True(p.Discontent >= 0.5f)); // cooling down
        Assert.All(riders, p => Assert.Equal(p != innocent, p.HasBeenScanned));
        NoErrors();
    }

    // the speed pad speeds the player up for its duration (5 s); the valuables magnet draws a valuable
    // lying in its area to itself; the cloud blower blows the flies off the riders in front of it; the
    // inspector trap and the gum stand in the bus, and the trap is gone once its snapping clip has played.
    [Fact]
    public void SpeedPadMagnetAndBlowerActAndTheTrapGoesAfterItsSnap()
    {
        RouteScene.Options.MinPassengers = RouteScene.Options.MaxPassengers = 3;
        RouteScene.BusOptions.FliesChance = 1f;
        SaveWithPuttables(("countryside-night-D", new Vector3(0.8f, 0.1f, -3.5f)), ("beach-day-S", new Vector3(1.25f, 1.5f, 3.5f)),
            ("countryside-night-S", new Vector3(-1.25f, 1.5f, 0f)), ("countryside-day-S", new Vector3(-0.8f, 0.1f, -3.5f)),
            ("countryside-night-B", new Vector3(-0.8f, 0.1f, 3.5f)));
        Host.Start(3);
        EngineHost.Step();
        var bus = Find<BusUnit>();
        Assert.True(OverTheAisle(bus.transform, Upgrade<Hub.Puttables.Items.PuttableSpeedPad>().transform.Find("Area").GetComponent<BoxCollider>())); // a floor item's
        Assert.True(Until(() => Riders.PassengersInBus.Length >= 2 && !bus.IsStopped, 40f));
        var player = Find<Player.PlayerController>();
        float Speed() => (float)Fields.Get(player, "_speedModifier");
        player.transform.localPosition = new Vector3(0f, 0f, -3.5f);
        Run("wait 0.2");
        Assert.Equal(1.5f, Speed());
        player.transform.localPosition = Vector3.zero;
        Run("wait 5");
        Assert.Equal(1f, Speed());

        var magnet = Upgrade<Hub.Puttables.Items.PuttableValuablesMagnet>().transform;
        var wallet = UnityEngine.Object.Instantiate(RouteScene.WalletPrefab().gameObject, bus.transform.TransformPoint(new Vector3(0f, 2.3f, 3.5f)),
            Quaternion.identity, bus.transform); // falling in the bus (it meets nothing for its first half second)
        Assert.True(Until(() => Vector3.Distance(wallet.transform.position, magnet.position) < 0.8f, 5f));

        Assert.True(Until(() => Find<Stats.StatsManager>().CloudsBlownAway > 0, 30f));

        var trap = Upgrade<Hub.Puttables.Items.PuttableInspectorTrap>();
        Assert.NotNull(Upgrade<Hub.Puttables.Items.PuttableInspectorGum>());
        trap.GetComponent<Animator>().SetTrigger("Activate");
        Run("wait " + (RouteScene.TrapClip + 0.1f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.True(trap == null);
        NoErrors();
    }

    // a rider's small umbrella, opened, swings: its open clip plays the sound and makes its reach live for
    // the swing only; closing plays the close sound.
    [Fact]
    public void TheUmbrellaSwingsItsReachOnlyWhileOpening()
    {
        Host.Start(5);
        Assert.True(Until(() => Riders.PassengersInBus.Length > 0 && !Find<BusUnit>().IsStopped, 40f));
        var holder = Riders.PassengersInBus[0];
        var umbrella = RouteScene.ExtraFactory(AdditionalItem.SmallUmbrella)
            .CreateItem((Transform)Fields.Get(holder, "additionalItemSpawnLocation"), holder);
        var reach = (Collider)Fields.Get(umbrella, "attackCollider");
        Fields.Set(umbrella, ("attackThreshold", 100)); // no crowd opens it again once closed
        umbrella.Activate();
        Fields.Set(umbrella, ("_lastAttackTime", Time.time)); // opened now (what its crowd check does)
        Run("wait 0.05");
        Assert.True(((AudioSource)Fields.Get(umbrella, "openSound")).isPlaying);
        Assert.False(reach.enabled);
        Run("wait 0.15");
        Assert.True(reach.enabled);
        Run("wait 0.3");
        Assert.False(reach.enabled);
        umbrella.Deactivate();
        Run("wait 0.05");
        Assert.True(((AudioSource)Fields.Get(umbrella, "closeSound")).isPlaying);
        NoErrors();
    }
}
