/*
 * Tests the route scene's jobs by starting a scene through the host, running the engine until a
 * condition holds or a time limit passes, sending typed input commands and checking scene objects,
 * money, stats and the save file. Each test sets `RouteScene.Options` before `Start`, and the
 * scene then reads those options. `BoardFirstStop` waits until the bus has left stop 0 with riders
 * aboard. `StartHanding` and `Drag` turn conversations and hand moves into command sequences.
 * Tests that start a scene a second time first quit the host and reset the engine, then set the
 * data directory, log hook and intro flag again so the next run uses the same save. `Saved` reads
 * the save file's dictionaries back as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bus;
using DataPersistance;
using GameEnd;
using Handing;
using Handing.Dialogue;
using Hub.Puttables;
using Money;
using Passengers;
using Play;
using Routes.Assessment;
using Stats;
using Tickets;
using UnityEngine;
using Xunit;

/// <summary>The route scene's jobs, run through the host's route set-up (scene 3, Suburbs by day, unless noted) with typed commands.</summary>
public class RouteSceneTests : SceneTest
{
    /// <summary>
    /// Both properties call `Find` on every access, so after a scene restart they return the new
    /// scene's objects, not ones kept from an earlier run.
    /// </summary>
    private static DialogueController Dialogue => Find<DialogueController>();
    private static MoneyManager Money => Find<MoneyManager>();

    /// <summary>
    /// Scene 3 is the default, so tests that do not pass a scene run the day suburbs route.
    /// </summary>
    private void Start(int scene = 3) => Host.Start(scene);

    /// <summary>Runs until the bus has left stop 0 with its riders aboard.</summary>
    private void BoardFirstStop() => Assert.True(EngineHost.RunUntil(() =>
        Find<RouteController>().CurrentStopIndex == 0 && !Find<BusUnit>().IsStopped && Riders.PassengersInBus.Length > 0, 20f));

    /// <summary>Talks to the rider holding item (Cash, Card, TravelPass) and starts the handing stage.</summary>
    private void StartHanding(string item) => Run("aim " + item, "press Interact", "release Interact", "wait 0.3",
        "press Proceed", "release Proceed", "wait 0.3");

    /// <summary>
    /// No wait comes between the aim and the release, so the drop lands at once. Callers add a
    /// "wait" where a later effect has to settle before they check it.
    /// </summary>
    private void Drag(string from, string to) => Run("aim " + from, "press Interact", "aim " + to, "release Interact");

    [Fact]
    public void FullLoopEndsTheRouteAsWonAndGradesIt()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops; // no inspector or shopkeeper
        Start();
        // `RunUntil` returns false when the 90 seconds of simulated time run out, so the assert
        // fails if the route never ends.
        Assert.True(EngineHost.RunUntil(() => GameEndManager.IsGameEnd, 90f));
        Assert.True(GameObject.Find("GameEndPanel").activeSelf);
        Assert.Equal("Won", GameObject.Find("Result").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Run("wait 0.1");
        Assert.Equal(Animator.StringToHash("HappyDance"), GameObject.Find("EndInspector").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash);
        Assert.Equal('F', Find<AssessmentManager>().Note); // nobody served: below the E threshold
        Assert.Equal(1, Find<StatsManager>().RoutesCompleted);
        Assert.Equal(RouteScene.Options.Stops, Find<StatsManager>().StopsVisited);
        Assert.True(SteamManager.Leaderboards.ContainsKey("ROUTE_SUBURBS")); // the board the hub's route book reads
        NoErrors();
    }

    [Fact]
    public void RidersBoardAtStopsTakeSeatsAndLeaveAtTheirDestination()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops;
        Start();
        var boardedAt = new List<float>();
        // The handler is added before `BoardFirstStop` so that riders boarding at stop 0 are
        // recorded too. The absolute local x is a rider's side distance from the bus's centre
        // line.
        Riders.OnPassengerEnteredBus += p => boardedAt.Add(Math.Abs(p.transform.localPosition.x));
        BoardFirstStop();
        Assert.All(Riders.PassengersInBus, p => Assert.Equal(Find<BusUnit>().transform, p.transform.parent));
        // A rider's behaviour reset on its way to a seat gives that seat up for the one it picks next.
        PassengerAI walker = null;
        // A walker is a rider whose private `_chosenSeat` field, read by reflection, is set while
        // it is not yet sitting.
        Assert.True(EngineHost.RunUntil(() => (walker = Riders.PassengersInBus.Select(p => p.GetComponent<PassengerAI>())
            .FirstOrDefault(a => Fields.Get(a, "_chosenSeat") != null && !a.GetComponent<Passenger>().IsSitting)) != null, 20f));
        int occupied = Riders.Seats.Count(s => s.IsOccupied);
        // Resetting the behaviour three times must leave the occupied-seat count unchanged, so
        // repeated resets can neither keep old seats taken nor claim extra ones.
        for (int i = 0; i < 3; i++) walker.SetBusBehaviour();
        Assert.Equal(occupied, Riders.Seats.Count(s => s.IsOccupied));
        // Riders take seats or stand; those whose stop it is walk off there and are removed.
        var left = new HashSet<Passenger>();
        var rode = new HashSet<Passenger>();
        bool sat = false, stood = false;
        // The result is not asserted. The loop only gathers who sat, who stood and who left until
        // the game ends or 90 seconds pass.
        EngineHost.RunUntil(() =>
        {
            foreach (var p in Riders.AllPassengers)
                if (p.IsInBus)
                {
                    rode.Add(p);
                    sat |= p.IsSitting;
                    stood |= !p.IsSitting;
                }
                else if (rode.Contains(p)) left.Add(p);
            return GameEndManager.IsGameEnd;
        }, 90f);
        Assert.True(sat && stood);
        Assert.All(boardedAt, x => Assert.InRange(x, 0f, 1.9f)); // through a doorway, not from beside the bus on a bend
        Assert.NotEmpty(left);
        Assert.All(left, p => Assert.Null(p.transform.parent));
        NoErrors();
    }

    [Fact]
    public void CashPayerIsServedWithChangeFromTheBag()
    {
        // All the weight is on the first payment entry, so every rider pays cash here.
        RouteScene.Options.PaymentWeights = new[] { 1f, 0f, 0f, 0f, 0f, 0f };
        Start();
        BoardFirstStop();
        StartHanding("Cash");
        var rider = Dialogue.ActivePassenger;
        // `paid` is what the rider hands over: the fare plus the change owed. With a change of 7,
        // the bag first rises by the fare + 7 and then falls by 7 as the change is given.
        int paid = rider.ExpectedChange + Money.TicketCost, before = Money.TotalAmount;
        Drag("Cash", "Bag");
        Assert.True(rider.HasPaid);
        Assert.Equal(before + paid, Money.TotalAmount);
        // The change is given bill by bill, using the split `GetBillsFromAmount` makes, each
        // dragged from its matching pocket to the hand.
        foreach (var bill in Money.GetBillsFromAmount(rider.ExpectedChange)) Drag("Pocket" + bill.Value, "Hand");
        Assert.True(rider.GotChange);
        Drag("TicketRoll", "Hand");
        Run("wait 0.3");
        Assert.True(rider.WasServed);
        Assert.Equal(before + Money.TicketCost + 5, Money.TotalAmount); // fare kept, change given, served reward 5
        Assert.False(Dialogue.enabled); // the dialogue closes once everything is handed over
        Assert.Equal(1, Find<StatsManager>().PassengersServed);
        NoErrors();
    }

    [Fact]
    public void TooLittleChangeLeavesTheCashPayerUnserved()
    {
        RouteScene.Options.PaymentWeights = new[] { 1f, 0f, 0f, 0f, 0f, 0f };
        Start();
        BoardFirstStop();
        StartHanding("Cash");
        var rider = Dialogue.ActivePassenger;
        Drag("Cash", "Bag");
        // A change greater than 1 is needed here, so the single bill of 1 below is too little.
        Assume(rider.ExpectedChange > 1);
        Drag("Pocket1", "Hand");
        Drag("TicketRoll", "Hand");
        Assert.False(rider.GotChange);
        Assert.False(rider.WasServed);
        // The rider is not served, so the dialogue stays open.
        Assert.True(Dialogue.enabled);
    }

    /// <summary>
    /// It works like a plain assert and differs only in its message, which points to the scene
    /// set-up rather than the behaviour under test.
    /// </summary>
    private static void Assume(bool condition) => Assert.True(condition, "scene set-up gave an unexpected passenger");

    [Fact]
    public void CardPaysAtThePosAndAnInvalidCardIsRefused()
    {
        // Weight is on the second and fifth entries. The asserts below treat only
        // `PaymentTypes.Card` as paying, so the other type is the refused card.
        RouteScene.Options.PaymentWeights = new[] { 0f, 1f, 0f, 0f, 1f, 0f };
        Start();
        BoardFirstStop();
        // The result is not asserted. If only one payment type boards in 30 seconds, the loop
        // below checks a single rider.
        EngineHost.RunUntil(() => Riders.PassengersInBus.Select(p => p.PaymentType).Distinct().Count() == 2, 30f);
        // The grouping picks one rider per payment type. `ToList` fixes the pair before the
        // dialogues start.
        foreach (var rider in Riders.PassengersInBus.GroupBy(p => p.PaymentType).Select(g => g.First()).ToList())
        {
            Run("aim passenger:" + RouteScene.Riders().IndexOf(rider),
                "press Interact", "release Interact", "wait 0.3", "press Proceed", "release Proceed", "wait 0.3");
            Assert.Same(rider, Dialogue.ActivePassenger);
            Drag("POS", "Card");
            Assert.Equal(rider.PaymentType == PaymentTypes.Card, rider.HasPaid);
            if (rider.HasPaid) Drag("TicketRoll", "Hand"); // paid: the ticket ends the dialogue
            else Run("press Cancel", "release Cancel"); // refused: walk away (Escape)
            Run("wait 0.3");
            Assert.False(Dialogue.enabled);
            Assert.Equal(rider.PaymentType == PaymentTypes.Card, rider.WasServed);
        }
        NoErrors();
    }

    [Fact]
    public void TravelPassIsShownAndTheTicketCompletesPayment()
    {
        RouteScene.Options.PaymentWeights = new[] { 0f, 0f, 1f, 0f, 0f, 0f };
        Start();
        BoardFirstStop();
        StartHanding("TravelPass");
        var rider = Dialogue.ActivePassenger;
        // Dragging the pass to its idle spot shows it, and the name printed on it must match the
        // rider's `FullName`.
        Drag("TravelPass", "TravelPassIdle");
        Assert.Equal(rider.FullName, GameObject.Find("TravelPass").transform.Find("Name").GetComponent<TMPro.TMP_Text>().text);
        Drag("TicketRoll", "Hand");
        Run("wait 0.3");
        // The travel-pass rider counts as paid only once the ticket is handed over.
        Assert.True(rider.HasPaid);
        Assert.True(rider.WasServed);
        NoErrors();
    }

    [Fact]
    public void TheMagnifyingGlassFindsFakeCash()
    {
        RouteScene.Options.PaymentWeights = new[] { 0f, 0f, 0f, 1f, 0f, 0f };
        Start();
        BoardFirstStop();
        StartHanding("Cash");
        var rider = Dialogue.ActivePassenger;
        Assert.Equal(PaymentTypes.CashFake, rider.PaymentType);
        Assert.True(GameObject.Find("MagnifyingGlass").activeInHierarchy); // offered for cash not yet accepted
        Run("aim MagnifyingGlass", "press Interact");
        Assert.True(Find<HandController>().HoldingMagnifyingGlass);
        Assert.True(GameObject.Find("FakeBillMark").activeInHierarchy); // the fake bill's mark
        Run("release Interact", "press Cancel", "release Cancel", "wait 0.3"); // refused: walk away
        Assert.False(Dialogue.enabled);
        Assert.False(rider.HasPaidFake || rider.WasServed);
        NoErrors();
    }

    [Fact]
    public void TicketsComeOffTheRollUntilItRunsOut()
    {
        RouteScene.Options.PaymentWeights = new[] { 0f, 0f, 1f, 0f, 0f, 0f };
        // With one ticket on the roll, a single handed ticket empties it.
        RouteScene.Options.Tickets = 1;
        Start();
        BoardFirstStop();
        var roll = Find<TicketRoll>();
        StartHanding("TravelPass");
        Drag("TravelPass", "TravelPassIdle");
        Drag("TicketRoll", "POS"); // missed the passenger: the ticket goes back
        Assert.Equal(1, roll.Amount);
        Drag("TicketRoll", "Hand");
        Assert.Equal(0, roll.Amount);
        Assert.Equal(1, Find<StatsManager>().TicketsIssued);
        // With the roll empty, pressing Interact on it leaves no ticket in the hand.
        Run("aim TicketRoll", "press Interact");
        Assert.False(Find<HandController>().HoldingTicket); // the roll is empty
        Run("release Interact");
    }

    [Fact]
    public void GradesUnlockPuttablesAndTheSaveKeepsTheBest()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops;
        var route = RouteScene.RouteOf(3).route;
        // `Finish` runs one route: it writes the assessment's private score fields, ends the game
        // as won or lost, and reads the grade. It then quits and resets the engine, restoring the
        // data directory, log hook and intro flag so that the next call builds on the same save.
        char Finish(bool won, float score, float shown = -1f)
        {
            Host.Start(3);
            var assessment = Find<AssessmentManager>();
            // `_currentScore` is the shown score and defaults to the graded score unless `shown`
            // is given.
            Fields.Set(assessment, ("_maxScoreWithoutMoneyGoal", 10f), ("_currentScoreWithoutMoneyGoal", score), ("_currentScore", shown < 0f ? score : shown));
            Find<GameEndManager>().EndGame(won);
            char note = assessment.Note;
            Host.Quit();
            EngineHost.Reset();
            EngineHost.DataDir = _dir;
            EngineHost.Log = _log.Add;
            RouteScene.Options.Intros = false;
            return note;
        }
        // Max 10 + 10% money-goal bonus = 11; thresholds E..A at 0.2, 0.4, 0.6, 0.75, 0.9 of it.
        Assert.Equal('C', Finish(true, 7f));
        Assert.Equal('C', SavedNote(route.SceneId));
        foreach (var grade in new[] { "E", "D", "C" }) Assert.True(Unlocked(route.NotesPuttableDatas[grade].Id));
        Assert.False(Unlocked(route.NotesPuttableDatas["B"].Id));
        Assert.Equal('E', Finish(true, 3f)); // a worse run does not replace the best
        Assert.Equal('F', Finish(false, 10f)); // a lost run grades F
        Assert.Equal('C', SavedNote(route.SceneId));
        Assert.True(Unlocked(route.NotesPuttableDatas["C"].Id)); // and keeps the unlocks
        // 10 of 11: A, though a bar showed the bonus (11) while the goal was met; S needs the goal met at the end
        Assert.Equal('A', Finish(true, 10f, 11f));
        Assert.Equal('S', Finish(true, 11f));
        Assert.Equal('S', SavedNote(route.SceneId));
        Assert.True(Unlocked(route.NotesPuttableDatas["S"].Id));
        NoErrors();
    }

    /// <summary>
    /// The save writes each dictionary as parallel "keys" and "values" arrays. The key is matched
    /// by its string form, so an int scene id and a string id both work. A key that is absent gives
    /// index -1, and the indexer then throws, which fails the test.
    /// </summary>
    private System.Text.Json.JsonElement Saved(string dictionary, object key)
    {
        var root = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(_dir, Common.SaveFileName))).RootElement.GetProperty(dictionary);
        var keys = root.GetProperty("keys").EnumerateArray().Select(k => k.ToString()).ToList();
        return root.GetProperty("values")[keys.IndexOf(key.ToString())];
    }

    /// <summary>
    /// Grades are stored as their character codes, so the number is cast back to a char.
    /// </summary>
    private char SavedNote(int scene) => (char)Saved("RoutesNotes", scene).GetInt32();
    private bool Unlocked(string id) => Saved("PuttablesUnlocked", id).GetBoolean();

    [Fact]
    public void EachStopPaysForTheServedRidersAboard()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops;
        RouteScene.Options.PaymentWeights = new[] { 0f, 1f, 0f, 0f, 0f, 0f };
        Start();
        BoardFirstStop();
        foreach (var rider in Riders.PassengersInBus)
        {
            // Marking every rider as paid and ticketed makes them count as served for the stop
            // payment.
            rider.HasPaid = true;
            rider.GotTicket = true;
        }
        int served = Riders.PassengersInBus.Count(p => p.WasServed), last = Money.TotalAmount;
        Assert.True(served > 0);
        // `last` is updated on every frame until stop 1 is reached, so it holds the bag from the
        // frame just before arrival. With 4 served riders, the bag must then show `last` + 4.
        Assert.True(EngineHost.RunUntil(() =>
        {
            if (Find<RouteController>().CurrentStopIndex == 1) return true;
            last = Money.TotalAmount;
            return false;
        }, 20f));
        Assert.Equal(last + served, Money.TotalAmount); // 1 per served rider aboard
    }

    [Fact]
    public void ProvokedRiderIsBribedOffOnlyWithTheMoney()
    {
        RouteScene.Options.PaymentWeights = new[] { 1f, 0f, 0f, 0f, 0f, 0f };
        Start();
        BoardFirstStop();
        // "aim passenger" has no index, unlike the other tests, and the active dialogue rider is
        // read back afterwards.
        Run("aim passenger", "press Interact", "release Interact", "wait 0.3", "press Fight", "release Fight", "wait 0.3");
        var rider = Dialogue.ActivePassenger;
        Assert.True(rider.ReadyToFight);
        Assert.True(GameObject.Find("PhraseAggressive").activeInHierarchy);
        // Leaving 5 in the bag makes the bribe of 10 unaffordable.
        Money.DeductAmountFromBag(Money.TotalAmount - 5); // too little for the bribe (10)
        Run("press SkipFight", "release SkipFight", "wait 0.3");
        Assert.True(rider.ReadyToFight);
        Assert.Equal(5, Money.TotalAmount);
        // 5 + 20 = 25, and the bribe of 10 leaves the 15 asserted below.
        Money.AddBillsToBag(Money.GetBillsFromAmount(20));
        Run("press SkipFight", "release SkipFight", "wait 0.3");
        Assert.False(rider.ReadyToFight);
        Assert.Equal(15, Money.TotalAmount);
        Run("press Cancel", "release Cancel", "wait 0.3");
        Assert.False(Dialogue.enabled);
        NoErrors();
    }

    [Fact]
    public void InfoOverlayShowsWhileHeld()
    {
        Start();
        Run("wait 0.5", "press InfoOverlay", "wait 0.1");
        Assert.True(GameObject.Find("InfoPanel").activeInHierarchy);
        Assert.Equal(RouteScene.Options.Tickets.ToString(), GameObject.Find("Tickets").GetComponent<TMPro.TMP_Text>().text);
        Run("release InfoOverlay", "wait 0.1");
        // `GameObject.Find` finds only active objects, so a null result means the panel is hidden
        // again.
        Assert.Null(GameObject.Find("InfoPanel"));
    }

    [Fact]
    public void TheFirstRouteShowsTheMoneyGoalIntroOnce()
    {
        RouteScene.Options.Intros = true;
        Start();
        Run("wait 1");
        Assert.True(GameObject.Find("MoneyGoalIntro").activeInHierarchy);
        // A time scale of 0 means the game is paused while the intro shows.
        Assert.Equal(0f, Time.timeScale);
        Run("wait 0.5", "press Proceed", "release Proceed", "wait 0.2");
        Assert.Null(GameObject.Find("MoneyGoalIntro"));
        Assert.Equal(1f, Time.timeScale);
        // The restart keeps the same data directory, so the second run starts from what the first
        // one saved.
        Host.Quit();
        EngineHost.Reset();
        EngineHost.DataDir = _dir;
        EngineHost.Log = _log.Add;
        Start();
        Run("wait 1");
        Assert.Null(GameObject.Find("MoneyGoalIntro"));
    }

    [Fact]
    public void PauseRestartsTheRouteAndTheEndGoesBackToTheHub()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops;
        Start();
        Run("wait 2", "press Cancel", "release Cancel", "wait 0.2");
        Assert.True(GameObject.Find("PausePanel").activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);
        Run("click Restart", "click RestartYes", "wait 1"); // exit warnings are on by default: the game asks first
        Assert.Equal(3, EngineHost.ActiveScene);
        // The route has restarted: either little time has passed or the bus has not got past stop
        // 0.
        Assert.True(Time.time < 1.5f || Find<RouteController>().CurrentStopIndex <= 0);
        Assert.True(EngineHost.RunUntil(() => GameEndManager.IsGameEnd, 90f));
        // Scene 2 is the hub that "EndHub" leads back to.
        Run("click EndHub", "wait 2");
        Assert.Equal(2, EngineHost.ActiveScene);
    }

    [Fact]
    public void LowDiscontentBringsTheShopkeeperAndTheLastStopTheInspectorWhoCatchesFareDodgers()
    {
        // No options are changed here, so the NPCs come as the default route set-up brings them.
        Start();
        bool shopkeeper = false, inspector = false;
        Assert.True(EngineHost.RunUntil(() =>
        {
            shopkeeper |= Find<Shopkeepers.ShopkeeperManager>().ShopkeeperInBus != null;
            inspector |= Find<Controllers.ControllerManager>().ControllerInBus != null;
            return GameEndManager.IsGameEnd;
        }, 90f));
        Assert.True(shopkeeper);
        Assert.True(inspector);
        Assert.Equal("Lost", GameObject.Find("Result").GetComponent<UnityEngine.UI.Image>().sprite.name); // nobody paid: caught
        Assert.Equal('F', Find<AssessmentManager>().Note);
        NoErrors();
    }

    [Fact]
    public void ChangeIsMadeFromTheBagsBills()
    {
        Start();
        // Each amount must be split into bills that add up to it exactly, using only the values in
        // `RouteScene.BillValues`.
        foreach (int amount in new[] { 1, 3, 18, 37, 88 })
        {
            var bills = Money.GetBillsFromAmount(amount);
            Assert.Equal(amount, bills.Sum(b => b.Value));
            Assert.All(bills, b => Assert.Contains(b.Value, RouteScene.BillValues));
        }
    }

    [Fact]
    public void AKickedRidersValuableIsStolenIntoThePouchOnce()
    {
        // A chance of 1 gives every rider a valuable to drop.
        RouteScene.Options.ValuableChance = 1f;
        Start();
        BoardFirstStop();
        var rider = RouteScene.Riders()[0];
        float discontent = rider.Discontent;
        Run("aim passenger:0", "press Kick", "release Kick");
        // The wallet is looked up straight after the kick, before the wait.
        var wallet = Find<Pickupables.ValuablePickupableItem>();
        Run("wait 1.5");
        Assert.True(rider.DroppedValuable);
        Run("aim Wallet", "set Move 0 1", "wait 0.5", "set Move 0 0", "aim Wallet"); // a step towards it, past anyone in the way
        Run("press Interact", "release Interact", "wait 0.5");
        Assert.True(wallet.IsTaken);
        // The pouch holds exactly the wallet's cost and nothing more.
        Assert.Equal(wallet.Cost, Find<Bag.KuliokUnit>().GetBillsList().Sum(b => b.Value));
        Assert.True(rider.ValuableTaken);
        Assert.True(rider.Discontent > discontent);
        Assert.Equal(1, Find<StatsManager>().ValuablesStolen);
        Run("aim Wallet", "press Interact", "release Interact", "wait 0.5"); // taken once only
        Assert.Equal(wallet.Cost, Find<Bag.KuliokUnit>().GetBillsList().Sum(b => b.Value));
        Assert.Equal(1, Find<StatsManager>().ValuablesStolen);
        NoErrors();
    }

    [Fact]
    public void MoneyStolenInTheDarkDropsWhenTheThiefIsKickedAndIsPickedUpIntoTheBag()
    {
        RouteScene.Options.StopsWithoutNpcs = RouteScene.Options.Stops;
        RouteScene.Options.StealInDarkChance = 1f;
        Start(9); // Suburbs by night
        foreach (var lever in new[] { "LightLever1", "LightLever2", "LightLever3" })
            Run("aim " + lever, "press Interact", "release Interact"); // lights off (the fourth lamp, by the generator, stays on)
        int before = Money.TotalAmount;
        BoardFirstStop();
        var thief = RouteScene.Riders()[0];
        // Over 5.5 seconds the rider stands next to the conductor in the dark.
        Run("aim passenger:0", "wait 5.5"); // next to the conductor, both unlit
        Assert.True(thief.MoneyStolen > 0);
        // The bag falls by the total taken by all riders, not only by the thief.
        Assert.Equal(before - Riders.AllPassengers.Sum(p => p.MoneyStolen), Money.TotalAmount); // whoever stood near enough took some
        int stolen = thief.MoneyStolen;
        Run("aim passenger:0", "press Kick", "release Kick", "wait 0.5");
        var drop = Find<Pickupables.PickupableMoney>(); // what the thief took falls out
        Assert.Equal(stolen, drop.MoneyAmount);
        Assert.Equal(0, thief.MoneyStolen);
        // Setting the private field on `Riders` directly makes sure no later theft changes the
        // amounts checked below.
        Fields.Set(Riders, ("stealInDarkChance", 0f)); // no more thefts from here on
        Run("wait 7"); // the thief gets up off the money and walks on
        int held = Money.TotalAmount;
        Run("aim DroppedMoney", "press Interact", "release Interact", "wait 0.3");
        Assert.Equal(held + stolen, Money.TotalAmount);
        // Once picked up, the dropped money no longer exists in the scene.
        Assert.Null(Find<Pickupables.PickupableMoney>()); // taken once
        NoErrors();
    }
}
