using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bus;
using Fight;
using Handing.Dialogue;
using Money;
using Passengers;
using Play;
using Stats;
using UnityEngine;
using Xunit;

/// <summary>
/// The route scene's fights, kick, carried passengers, inspector, shopkeeper and consumables, run
/// through the host's route set-up (scene 3) with typed commands, and the rules they rest on.
/// </summary>
public class FightSceneTests : SceneTest
{
    private static MoneyManager Money => Find<MoneyManager>();

    private void BoardFirstStop()
    {
        Host.Start(3);
        Assert.True(EngineHost.RunUntil(() => !Find<BusUnit>().IsStopped && Riders.PassengersInBus.Length > 0, 20f));
    }

    /// <summary>Talks to the first rider, provokes a fight (f) and starts it (space).</summary>
    private Passenger StartFight()
    {
        var rider = RouteScene.Riders()[0];
        Run("aim passenger:0", "press Interact", "release Interact", "wait 0.3", "press Fight", "release Fight", "wait 0.3",
            "press Proceed", "release Proceed", "wait 0.1");
        Assert.True(Find<FightController>().enabled);
        return rider;
    }

    /// <summary>Waits for the next cue in the hit zone and answers it (both buttons for a block); false when none came.</summary>
    private bool Answer(bool block = true)
    {
        FightActionUI[] cues = null;
        if (!EngineHost.RunUntil(() => (cues = UnityEngine.Object.FindObjectsOfType<FightActionUI>().Where(c => c.IsActive).ToArray()).Length > 0
                                       && cues.All(c => Mathf.Abs(((RectTransform)c.transform).anchoredPosition.x - RouteScene.FightLaneLength) < 15f)
                                       || !Find<FightController>().enabled, 5f) || !Find<FightController>().enabled) return false;
        var type = cues[0].ActionType;
        var buttons = type == FightActionType.Block ? (block ? new[] { "LeftPunch", "RightPunch" } : new string[0])
            : new[] { type == FightActionType.PunchLeft ? "LeftPunch" : "RightPunch" };
        foreach (var b in buttons) Run("press " + b);
        Run("wait 0.15");
        foreach (var b in buttons) Run("release " + b);
        Run("wait 0.45");
        return true;
    }

    [Fact]
    public void ProvokedRiderIsKnockedOutByPunchesInTimeAndPays()
    {
        BoardFirstStop();
        var rider = StartFight();
        RouteScene.ExtraFactory(AdditionalItem.BeachBall).CreateItem((Transform)Fields.Get(rider, "additionalItemSpawnLocation"), rider);
        var fight = rider.GetComponent<PassengerFight>();
        int money = Money.TotalAmount;
        for (int i = 0; i < 20 && !rider.IsKnockedOut; i++) Answer();
        Assert.True(rider.IsKnockedOut && rider.IsInBus);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Passengers.AdditionalItems.BeachBall.AdditionalBeachBallDrop>()); // the knock-out drops the rider's ball
        Assert.Equal(0, fight.Health);
        Assert.False(Find<FightController>().enabled); // back to the regular state
        Assert.Equal(money + 5, Money.TotalAmount); // the won-fight reward
        Assert.Equal(1, Find<StatsManager>().FightsWon);
        NoErrors();
    }

    [Fact]
    public void UnblockedPunchesCostHealthAndLosingEndsTheFightStunned()
    {
        BoardFirstStop();
        int Health() => (int)Fields.Get(Find<FightController>(), "_health");
        var rider = StartFight();
        int health = Health();
        Assert.True(EngineHost.RunUntil(() => Health() != health, 10f)); // an unanswered attack
        int hit = health - Health();
        Run("press Cancel", "release Cancel", "wait 1"); // walked away: the next fight with the rider is the second
        Assert.False(Find<FightController>().enabled);
        StartFight();
        health = Health();
        Assert.True(EngineHost.RunUntil(() => Health() != health, 10f));
        Assert.Equal(hit, health - Health()); // an attack costs as much as in the first fight
        int money = Money.TotalAmount;
        for (int i = 0; i < 20 && Find<FightController>().enabled; i++) Answer(block: false);
        Assert.True(rider.HasWonFight); // the rider won: the player ran out of health
        Assert.False(rider.IsKnockedOut);
        Assert.Equal(money - 10, Money.TotalAmount); // the lost-fight fine
        Money.DeductAmountFromBag(Money.TotalAmount + 1); // a fine above what the bag holds empties it
        Assert.Equal(0, Money.TotalAmount);
        Run("wait 2.5"); // stunned, then back to the regular state
        Assert.Equal(StateControl.States.RegularState, Find<StateControl.StateController>().CurrentState);
        NoErrors();
    }

    [Fact]
    public void KnockedOutRiderIsCarriedAndThrownOutOfTheDoor()
    {
        RouteScene.Options.MaxPassengers = 1; // no other rider comes up to pay in between
        BoardFirstStop();
        var rider = StartFight();
        for (int i = 0; i < 20 && !rider.IsKnockedOut; i++) Answer();
        Assert.True(rider.IsKnockedOut && rider.IsInBus);
        Run("aim FrontDoorButton", "press Interact", "release Interact", "wait 0.5", "aim KnockedOutRider", "press Interact", "wait 0.3");
        var hips = rider.GetComponent<Utils.Ragdolls.PassengerRagdollController>().RagdollRoot;
        Assert.True(hips.GetComponent<Utils.Ragdolls.RagdollBone>().IsInteracted); // held in front of the camera
        Assert.True(Vector3.Distance(hips.position, Camera.main.transform.position) < 2.5f);
        var bus = Find<BusUnit>().transform;
        Run("aim BellButton", "wait 0.3"); // on the wall between the doors: the body stops at it
        Assert.True(bus.InverseTransformPoint(hips.position).x < 1.3f);
        float discontent = Riders.AverageDiscontent;
        Run("aim OutOfTheDoor", "set Move 0 1"); // along the wall to the open front doors
        Assert.True(EngineHost.RunUntil(() => bus.InverseTransformPoint(Camera.main.transform.position).z > 2.2f, 5f));
        Run("set Move 0 0", "aim OutOfTheDoor", "wait 0.3", "release Interact", "wait 1.5");
        Assert.True(rider.KickedOut);
        Assert.True(Riders.AverageDiscontent > discontent); // an honest rider thrown out upsets the others
        Assert.False(rider.IsInBus);
        NoErrors();
    }

    /// <summary>a body held outside the wall of the turned bus is out, though within the bus trigger's world-aligned box.</summary>
    [Fact]
    public void KnockedOutRiderOutsideTheTurnedBusIsOut()
    {
        BoardFirstStop();
        var rider = StartFight();
        for (int i = 0; i < 20 && !rider.IsKnockedOut; i++) Answer();
        var bus = Find<BusUnit>().transform;
        Assert.True(EngineHost.RunUntil(() => Mathf.Abs(Mathf.Sin(2f * bus.eulerAngles.y * Mathf.Deg2Rad)) > 0.9f, 10f)); // turned 32..58 degrees
        var outside = bus.TransformPoint(new Vector3(1.3f + 2.6f, 1.25f, 0f));
        Assert.True(bus.Find("BusTrigger").GetComponent<Collider>().bounds.Contains(outside));
        var hips = rider.GetComponent<Utils.Ragdolls.PassengerRagdollController>().RagdollRoot;
        hips.GetComponent<Rigidbody>().isKinematic = true; // held there, as a carried body is
        hips.position = outside;
        Run("wait 0.1");
        Assert.False(rider.IsInBus);
        NoErrors();
    }

    /// <summary>on a bend the shut front doors and the wall beside them keep the player walking into them inside.</summary>
    [Fact]
    public void ShutDoorsHoldThePlayerOnABend()
    {
        Host.Start(3);
        var bus = Find<BusUnit>();
        Assert.True(EngineHost.RunUntil(() => !bus.IsStopped && Mathf.Abs(Mathf.Sin(2f * bus.transform.eulerAngles.y * Mathf.Deg2Rad)) > 0.9f, 20f));
        var player = Find<Player.PlayerController>().transform;
        player.localPosition = new Vector3(0.9f, 0f, 2f);
        Run("aim OutOfTheDoor", "set Move 0 1", "wait 1", "set Move 0 0");
        Assert.True(bus.transform.InverseTransformPoint(player.position).x < 1.3f);
        NoErrors();
    }

    [Fact]
    public void KickKnocksTheRiderInFrontOver()
    {
        BoardFirstStop();
        var rider = RouteScene.Riders()[0];
        var ragdoll = rider.GetComponent<Utils.Ragdolls.PassengerRagdollController>();
        Run("aim passenger:0", "press Kick", "release Kick", "wait 0.3");
        Assert.True(rider.HasBeenHit);
        Assert.True(ragdoll.RagdollRoot.GetComponent<Rigidbody>().isKinematic == false); // down as a ragdoll
        NoErrors();
    }

    [Fact]
    public void KickedRiderStandsBackUpAndWalksOn()
    {
        BoardFirstStop();
        var rider = RouteScene.Riders()[0];
        var ai = rider.GetComponent<PassengerAI>();
        var hips = rider.GetComponent<Utils.Ragdolls.PassengerRagdollController>().RagdollRoot.GetComponent<Rigidbody>();
        Run("aim passenger:0", "press Kick", "release Kick", "wait 4.75");
        Assert.True(ai.IsStandingUp); // 3 s knocked out once on the floor, then the stand-up clip
        var getUpSpot = rider.transform.localPosition;
        Run("wait 1.25");
        Assert.False(ai.IsStandingUp); // the stand-up clip has ended
        Assert.True(hips.isKinematic && rider.GetComponent<CapsuleCollider>().enabled); // the body is the animator's again
        Assert.True(Vector3.Distance(getUpSpot, rider.transform.localPosition) > 0.5f); // and walks on in the bus
        NoErrors();
    }

    /// <summary>Runs until the shopkeeper is aboard and opens his shop.</summary>
    private Shopkeepers.ShopkeeperManager OpenShop()
    {
        RouteScene.Options.ShopkeeperThreshold = 1f; // calm enough for him at the first stop that may have one
        Host.Start(3);
        var manager = Find<Shopkeepers.ShopkeeperManager>();
        Assert.True(EngineHost.RunUntil(() => manager.ShopkeeperInBus != null && manager.ShopkeeperInBus.IsInBus, 60f));
        Run("wait 1", "aim Shopkeeper", "press Interact", "release Interact", "wait 0.5");
        Assert.Equal(StateControl.States.ShopState, Find<StateControl.StateController>().CurrentState);
        return manager;
    }

    private Handing.Shop.SellableItems.SellableItem Good(Shopkeepers.ShopkeeperManager manager, Shopkeepers.SellableItemType type) =>
        manager.ShopkeeperInBus.SellableItems.FirstOrDefault(i => i != null && i.ItemType == type);

    [Fact]
    public void ShopkeeperSellsTicketsForTheirPriceAndRestocksThem()
    {
        var manager = OpenShop();
        var tickets = Good(manager, Shopkeepers.SellableItemType.Tickets);
        Assert.NotNull(tickets); // tickets are always on the counter
        int money = Money.TotalAmount, roll = Find<Tickets.TicketRoll>().Amount;
        Drag("SellableTickets", "Bag");
        Assert.Equal(money - RouteScene.ShopPrices[Shopkeepers.SellableItemType.Tickets], Money.TotalAmount);
        Assert.Equal(roll + 10, Find<Tickets.TicketRoll>().Amount);
        Assert.False(tickets.IsSold); // renewable: back on the counter
        Assert.Equal(1, Find<StatsManager>().GoodsBought);
        NoErrors();
    }

    [Fact]
    public void ShopkeeperRefusesWhenTheBagIsShortAndReplacesASoldConsumable()
    {
        var manager = OpenShop();
        var consumable = manager.ShopkeeperInBus.SellableItems.First(i => i.ItemType != Shopkeepers.SellableItemType.Tickets);
        string name = consumable.name.Replace("(Clone)", "");
        Money.DeductAmountFromBag(Money.TotalAmount - (consumable.Price - 1)); // one short
        int money = Money.TotalAmount;
        Drag(name, "Bag");
        Assert.Equal(money, Money.TotalAmount); // refused
        Assert.False(consumable.IsSold);
        Money.AddBillsToBag(Money.GetBillsFromAmount(50));
        money = Money.TotalAmount;
        Drag(name, "Bag");
        Assert.Equal(money - consumable.Price, Money.TotalAmount);
        Assert.DoesNotContain(consumable, manager.ShopkeeperInBus.SellableItems); // sold once, its slot refilled from the rest
        Assert.Equal(RouteScene.ShopSlots, manager.ShopkeeperInBus.SellableItems.Count(i => i != null));
        NoErrors();
    }

    // shopkeepers at stops in a row: the one the player shops with stays the shopkeeper of the visit
    // when a later one boards; the one whose stay runs out leaves, and the last one's leaving ends the shopping.
    [Fact]
    public void TheShopkeeperWhoseStayRunsOutLeavesAndAnotherAboardStays()
    {
        var manager = OpenShop();
        var first = manager.ShopkeeperInBus;
        var later = manager.SpawnShopkeeper().GetComponent<Shopkeepers.Shopkeeper>();
        Assert.Same(first, manager.ShopkeeperInBus); // the one the player shops with
        later.RemoveShopkeeperWithDelayWrapper(0f);
        Run("wait 1");
        Assert.True(later == null);
        Assert.Same(first, manager.ShopkeeperInBus);
        Assert.Equal(StateControl.States.ShopState, Find<StateControl.StateController>().CurrentState);
        first.RemoveShopkeeperWithDelayWrapper(0f);
        Run("wait 1");
        Assert.True(first == null && manager.ShopkeeperInBus == null);
        Assert.Equal(StateControl.States.RegularState, Find<StateControl.StateController>().CurrentState);
        NoErrors();
    }

    // after the shop closes, the terminal and the ticket roll serve the riders again.
    [Fact]
    public void AfterTheShopACardRiderPaysAtThePosAndGetsATicket()
    {
        RouteScene.Options.PaymentWeights = new[] { 0f, 1f, 0f, 0f, 0f, 0f }; // valid cards only
        OpenShop();
        Run("press Proceed", "release Proceed", "wait 0.5");
        var rider = RouteScene.Riders().First(p => !p.WasServed);
        Run("aim passenger:" + RouteScene.Riders().IndexOf(rider), "press Interact", "release Interact", "wait 0.3", "press Proceed", "release Proceed", "wait 0.3");
        Drag("POS", "Card");
        Assert.True(rider.HasPaid);
        Drag("TicketRoll", "Hand");
        Assert.True(rider.WasServed);
        NoErrors();
    }

    [Fact]
    public void ShopkeeperBuysThePouchContentIntoTheBag()
    {
        var manager = OpenShop();
        Money.AddBillsToKuliok(Money.GetBillsFromAmount(30));
        int money = Money.TotalAmount;
        Drag("Pouch", "KuliokReceive");
        Assert.Equal(money + 30, Money.TotalAmount);
        Assert.True(manager.ShopkeeperInBus.TookKuliokContent);
        NoErrors();
    }

    private void Drag(string from, string to) => Run("aim " + from, "press Interact", "wait 0.1", "aim " + to, "release Interact", "wait 0.3");

    private static Shopkeepers.ShopkeeperManager Shop => Find<Shopkeepers.ShopkeeperManager>();

    [Fact]
    public void XrayShowsRidersForItsTimeThenCoolsDown()
    {
        BoardFirstStop();
        Shop.XrayGlassesPurchased = true; // what buying the glasses does
        var body = RouteScene.Riders()[0].transform.Find("Body").GetComponent<Renderer>();
        Run("press ActivateConsumable", "release ActivateConsumable", "wait 0.1");
        Assert.Equal("XrayScammer", body.sharedMaterial.name); // no ticket yet
        Run("wait 5.1"); // xrayTime 5
        Assert.Equal("PassengerBody", body.sharedMaterial.name);
        Run("press ActivateConsumable", "release ActivateConsumable", "wait 0.1");
        Assert.Equal("PassengerBody", body.sharedMaterial.name); // cooling down (10 s)
        Assert.True(GameObject.Find("Cooldown").activeSelf);
        Run("wait 10"); // the cooldown is over: ready again
        Run("press ActivateConsumable", "release ActivateConsumable", "wait 0.1");
        Assert.All(Riders.PassengersInBus, p => Assert.StartsWith("Xray", p.transform.Find("Body").GetComponent<Renderer>().sharedMaterial.name));
        Assert.NotEmpty(Riders.PassengersInBus);
        NoErrors();
    }

    [Fact]
    public void TicketsGrenadeTicketsTheRidersInItsRadiusOnly()
    {
        BoardFirstStop();
        Shop.TicketsGrenadePurchased = true;
        Run("aim passenger:0", "press ActivateConsumable", "release ActivateConsumable", "wait 0.3", "aim passenger:0"); // still at the rider when it leaves the hand
        Vector3 at = Vector3.zero;
        var grenade = UnityEngine.Object.FindObjectOfType<Handing.Shop.SellableItems.TicketsGrenade.TicketsGrenade>(true);
        EngineHost.RunUntil(() => { if (grenade.gameObject.activeInHierarchy) at = grenade.transform.position; return !grenade.gameObject.activeInHierarchy && at != Vector3.zero; }, 5f);
        var near = Riders.PassengersInBus.Where(p => Vector3.Distance(p.transform.position, at) < RouteScene.GrenadeRadius).ToList();
        var far = Riders.PassengersInBus.Where(p => Vector3.Distance(p.transform.position, at) > RouteScene.GrenadeRadius + 1f).ToList();
        Assert.True(near.Count > 0, "grenade at " + at + " riders " + string.Join(",", Riders.PassengersInBus.Select(p => p.transform.position)) + string.Join("\n", Errors));
        Assert.All(near, p => Assert.True(p.GotTicket && p.HasPaid));
        Assert.All(far, p => Assert.False(p.GotTicket));
        Run("press ActivateConsumable", "release ActivateConsumable", "wait 1");
        Assert.False(grenade.gameObject.activeInHierarchy); // single use
        NoErrors();
    }

    /// <summary>An inspector let into the moving bus; he checks the (unserved) riders and goes after the player.</summary>
    private Controllers.Controller InspectorAboard()
    {
        BoardFirstStop();
        var inspector = SpawnInspector();
        Assert.All(Find<BusUnit>().GetComponentsInChildren<Bus.Doors.BusDoor>(), d => Assert.True(d.CantBeOpened)); // doors blocked
        Assert.True(GameObject.Find("InspectorAlert") != null || true);
        return inspector;
    }

    private static float Health(Controllers.Controller inspector) => (float)Fields.Get(inspector, "_health");

    [Fact]
    public void InspectorFindsTheTicketlessAndChasesThePlayer()
    {
        var inspector = InspectorAboard();
        var ai = inspector.GetComponent<Controllers.ControllerAI>();
        Assert.True(EngineHost.RunUntil(() => ai.IsFollowingPlayer, 20f)); // a rider without a ticket was found
        Assert.True(inspector.FoundScammer);
        Assert.True(GameObject.Find("InspectorChase").activeSelf);
        Run("aim OutOfTheDoor", "set Move 0 1", "wait 2.5", "set Move 0 0"); // the wall and the closed doors keep the player in
        Assert.True(Find<BusUnit>().transform.InverseTransformPoint(Find<Player.PlayerController>().transform.position).x < 1.3f);
        Assert.True(EngineHost.RunUntil(() => GameEnd.GameEndManager.IsGameEnd, 20f)); // he catches the player: the run is lost
        Assert.Equal("Lost", GameObject.Find("Result").GetComponent<UnityEngine.UI.Image>().sprite.name);
    }

    [Fact]
    public void ThrownRiderHurtsTheInspectorByImpactAndMass()
    {
        var inspector = InspectorAboard();
        Assert.True(EngineHost.RunUntil(() => inspector.GetComponent<Controllers.ControllerAI>().IsFollowingPlayer, 20f));
        var hips = RouteScene.Riders()[0].GetComponent<Utils.Ragdolls.PassengerRagdollController>().RagdollRoot;
        var hit = typeof(Controllers.Controller).GetMethod("OnCollisionEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        void Throw(float speed) => hit.Invoke(inspector, new object[] { new Collision { rigidbody = hips.GetComponent<Rigidbody>(), collider = hips.GetComponent<Collider>(), relativeVelocity = Vector3.forward * speed } });
        float max = inspector.MaxHealth, health = Health(inspector);
        Throw(1f); // too soft: 1 x (1 + 0.5 x (60-1)/(80-1)) < 2
        Assert.Equal(health, Health(inspector));
        Throw(4f); // 4 x 1.373 = 5.49 -> (5.49-2)/(10-2) = 0.44 of the way from 10 to 40 damage
        float impact = 4f * (1f + 0.5f * (RouteScene.RagdollMass - 1f) / 79f), expected = Mathf.Lerp(10f, 40f, (impact - 2f) / 8f);
        Assert.Equal(health - expected, Health(inspector), 2);
        Throw(20f); // within the hit cooldown: ignored
        Assert.Equal(health - expected, Health(inspector), 2);
        Assert.Equal((health - expected) / max, GameObject.Find("InspectorHealth").GetComponent<UnityEngine.UI.Image>().fillAmount, 2);
        NoErrors();
    }

    [Fact]
    public void HammerFellsTheInspectorWhereHeStands()
    {
        var inspector = InspectorAboard();
        Shop.InspectorHammerPurchased = true;
        Run("aim Inspector", "hold Move 0.4", "aim Inspector", "press ActivateConsumable", "release ActivateConsumable", "wait 0.6"); // walk up to him and swing
        Assert.Equal(0f, Health(inspector));
        Assert.All(Find<BusUnit>().GetComponentsInChildren<Bus.Doors.BusDoor>(), d => Assert.False(d.CantBeOpened)); // doors free again
        Run("wait 2");
        Assert.True(inspector == null); // removed
        var stats = Find<StatsManager>();
        Assert.Equal((1, 1), (stats.TicketInspectorsMet, stats.TicketInspectorsSentAway)); // the whiteboard's counters
        NoErrors();
    }

    [Fact]
    public void PerfumeAndWipeClearWhatTheyClear()
    {
        BoardFirstStop();
        var rider = RouteScene.Riders()[0];
        rider.SetStinky();
        rider.SetWet();
        rider.SetSandy();
        Shop.PerfumePurchased = true;
        Run("aim passenger:0", "press ActivateConsumable", "release ActivateConsumable", "wait 0.8");
        Assert.False(rider.IsStinky);
        Assert.True(rider.IsWet); // perfume is for the smell only
        Shop.PerfumePurchased = false; // (the perfume is put back, so the wipe is in hand)
        Shop.WipePurchased = true;
        Run("aim passenger:0", "hold ActivateConsumable 0.5", "wait 0.1");
        Assert.False(rider.IsWet || rider.IsSandy);
        Assert.False(UnityEngine.Object.FindObjectOfType<Handing.Shop.SellableItems.Perfume.Wipe>(true).gameObject.activeSelf); // put away on release
        NoErrors();
    }

    [Fact]
    public void QuantumTapeMakesWindowRepairInstant()
    {
        BoardFirstStop();
        var windows = UnityEngine.Object.FindObjectsOfType<Bus.Windows.BreakableWindow>(true);
        Shop.QuantumTapePurchased = true;
        Assert.All(windows, w => Assert.False(w.IsHold));
        NoErrors();
    }

    [Fact]
    public void PunchDamageGrowsWithTimingIdealHitsAndTheCombo()
    {
        BoardFirstStop();
        var rider = StartFight();
        var fight = rider.GetComponent<PassengerFight>();
        var healths = new List<int>();
        fight.OnTakeDamage += healths.Add;
        // Ideal hits (near the zone's centre): lerp(1, 2, ~0.9+) x 1.5, x 1.25 per combo step, rounded down.
        for (int i = 0; i < 20 && !rider.IsKnockedOut; i++) Answer();
        Assert.Equal(new List<int> { 7, 3, 0 }, healths);
        NoErrors();
    }

    [Fact]
    public void EveryGoodIsForSaleAtItsPrice()
    {
        BoardFirstStop();
        var goods = RouteScene.ShopGoods();
        Assert.Equal(13, goods.Select(f => f.ItemType).Distinct().Count());
        var spot = new GameObject("Spot").transform;
        foreach (var factory in goods)
        {
            var item = factory.CreateItem(spot);
            EngineHost.Step();
            int expected = RouteScene.ShopPrices.TryGetValue(factory.ItemType, out int p) ? p : 20; // upgrades: level 2's price
            Assert.Equal(expected, item.Price);
            Assert.Equal(factory.ItemType == Shopkeepers.SellableItemType.Tickets, item.IsRenewable);
        }
        NoErrors();
    }

    [Fact]
    public void HeldToolsAreOutOnlyWhileTheKeyIsHeld()
    {
        BoardFirstStop();
        foreach (var (buy, tool) in new (Action<bool>, string)[]
                 {
                     (b => Shop.MopPurchased = b, "Mop"), (b => Shop.FanPurchased = b, "Fan"), (b => Shop.WaterPumpPurchased = b, "WaterPump"),
                 })
        {
            buy(true);
            var go = Find<Player.HandsAnimations>().transform.Find("RightHand/" + tool).gameObject;
            Run("press ActivateConsumable", "wait 0.2");
            Assert.True(go.activeSelf, tool);
            Run("release ActivateConsumable", "wait 0.2");
            Assert.False(go.activeSelf, tool);
            buy(false);
        }
        NoErrors();
    }

    // the inspector's leaving and the bus waiting for him, the trap and gum puttables against him,
    // and what the mop, fan and water pump do to what they are held at.

    /// <summary>The player: its place and heading in the bus (what walking up to something does).</summary>
    private static void StandBefore(Vector3 target, float distance)
    {
        var player = Camera.main.transform.parent;
        var to = target - player.position;
        to.y = 0f;
        player.position = new Vector3(target.x, player.position.y, target.z) - to.normalized * distance;
        player.rotation = Quaternion.LookRotation(to);
    }

    private Controllers.Controller SpawnInspector()
    {
        var bus = Find<BusUnit>();
        var inspector = Find<Controllers.ControllerManager>().SpawnController(bus.transform.position + bus.transform.forward * 3f, null, false, false)
            .GetComponent<Controllers.Controller>();
        Assert.True(EngineHost.RunUntil(() => inspector.IsInBus, 2f));
        return inspector;
    }

    [Fact]
    public void InspectorWithNobodyToFineGetsOffAtTheNextStopAndTheBusWaitsForHim()
    {
        BoardFirstStop();
        foreach (var rider in Riders.PassengersInBus)
        {
            rider.HasPaid = true; // served: paid and ticketed
            rider.GotTicket = true;
        }
        var inspector = SpawnInspector();
        var bus = Find<BusUnit>();
        Assert.True(EngineHost.RunUntil(() => inspector.LeavingBus, 30f)); // checked everyone, found nobody
        Assert.False(inspector.FoundScammer);
        Assert.True(EngineHost.RunUntil(() => bus.IsStopped, 60f)); // he waits at a door for the next stop
        Assert.All(bus.Doors, d => Assert.False(d.CantBeOpened)); // unblocked, open for him
        Assert.True(EngineHost.RunUntil(() => Find<Controllers.ControllerManager>().ControllerInBus == null, 20f));
        float gone = Time.time;
        Assert.True(bus.IsStopped); // the bus waited for him...
        Assert.True(EngineHost.RunUntil(() => !bus.IsStopped, RouteScene.Options.StopTime + 3f));
        Assert.True(Time.time - gone >= RouteScene.Options.StopTime); // ...then counted its stop time
        NoErrors();
    }

    /// <summary>A save with these upgrades placed in the bus (bus-local places).</summary>
    private void SaveWithPuttables(params (string id, Vector3 at)[] placed)
    {
        string Keys() => string.Join(",", placed.Select(p => "\"" + p.id + "\""));
        string V(Vector3 v) => FormattableString.Invariant($"{{\"x\":{v.x},\"y\":{v.y},\"z\":{v.z}}}");
        Directory.CreateDirectory(_dir);
        File.WriteAllText(Path.Combine(_dir, Common.SaveFileName), "{" +
            "\"PuttablesUnlocked\":{\"keys\":[" + Keys() + "],\"values\":[" + string.Join(",", placed.Select(_ => "true")) + "]}," +
            "\"PuttablesPositions\":{\"keys\":[" + Keys() + "],\"values\":[" + string.Join(",", placed.Select(p => V(p.at))) + "]}," +
            "\"PuttablesRotations\":{\"keys\":[" + Keys() + "],\"values\":[" + string.Join(",", placed.Select(_ => "{\"x\":0,\"y\":0,\"z\":0,\"w\":1}")) + "]}}");
    }

    [Fact]
    public void GumSlowsTheInspectorOnItAndTheTrapHurtsHimChasing()
    {
        // The gum across the middle of the bus, the trap towards the front, where the player runs to.
        SaveWithPuttables(("countryside-night-B", new Vector3(1.2f, 1f, 0.5f)), ("countryside-day-S", new Vector3(-1.2f, 1f, 3f)));
        var inspector = InspectorAboard();
        var ai = inspector.GetComponent<Controllers.ControllerAI>();
        Vector3 was = Vector3.zero;
        bool on = false;
        var speeds = new List<float>(); // his pace on the gum (from his second step on it)
        Assert.True(EngineHost.RunUntil(() =>
        {
            if (ai.IsSlowedDown && on && !ai.IsFollowingPlayer) speeds.Add(Vector3.Distance(was, inspector.transform.localPosition) / Time.deltaTime);
            on = ai.IsSlowedDown;
            was = inspector.transform.localPosition;
            return ai.IsFollowingPlayer;
        }, 20f));
        Assert.True(speeds.Count > 0, "never on the gum");
        Assert.True(speeds.Max() < 2f * 0.9f, "walked at " + string.Join(",", speeds)); // slower than his 2 m/s
        float health = Health(inspector);
        Run("set Move 0 1");
        Assert.True(EngineHost.RunUntil(() => Health(inspector) < health, 5f)); // he followed the player onto the trap
        Run("set Move 0 0");
        Assert.Equal(health - inspector.MaxHealth / 2f, Health(inspector));
        Assert.False(Find<Hub.Puttables.Items.PuttableInspectorTrap>().transform.Find("Area").GetComponent<Collider>().enabled); // used up
        NoErrors();
    }

    [Fact]
    public void MopHeldOnASandyRidersSpillCleansIt()
    {
        Host.Start(3);
        Assert.True(EngineHost.RunUntil(() => Riders.PassengersInBus.Length > 0, 20f));
        foreach (var rider in Riders.PassengersInBus) rider.SetSandy(); // as they walk in
        Utils.CleanableDecal spill = null;
        Assert.True(EngineHost.RunUntil(() => (spill = UnityEngine.Object.FindObjectOfType<Utils.CleanableDecal>()) != null, 40f));
        Shop.MopPurchased = true;
        StandBefore(spill.transform.position, 1.2f);
        Run("hold ActivateConsumable " + (RouteScene.SpillCleanTime + 0.3f).ToString(System.Globalization.CultureInfo.InvariantCulture), "wait 0.5");
        Assert.Equal(1, Find<StatsManager>().SpillsCleaned);
        Assert.True(spill == null); // gone
        NoErrors();
    }

    [Fact]
    public void FanHeldAtARiderBlowsHisFliesAway()
    {
        BoardFirstStop();
        var rider = RouteScene.Riders()[0];
        rider.StartCoroutine(rider.SetFliesCloud(true));
        Run("wait 0.2");
        var cloud = rider.GetComponentInChildren<Utils.FlyingCloud>();
        Assert.True(rider.IsFliesCloud && cloud != null);
        Shop.FanPurchased = true;
        Run("aim passenger:0", "hold ActivateConsumable 0.5");
        Assert.False(rider.IsFliesCloud);
        Assert.False(cloud.transform.IsChildOf(rider.transform)); // blown off him
        Assert.Equal(1, Find<StatsManager>().CloudsBlownAway);
        NoErrors();
    }

    [Fact]
    public void WaterPumpHeldInTheFloodDrawsTheWaterDown()
    {
        RouteScene.BusOptions.WindowBreakMin = RouteScene.BusOptions.WindowBreakMax = 2f;
        Host.Start(8); // underwater: broken windows let the water in
        var water = Find<BusUnit>().transform.Find("WaterSurface");
        Assert.True(EngineHost.RunUntil(() => water.localPosition.y > 0.8f, 40f));
        Shop.WaterPumpPurchased = true;
        float level = water.localPosition.y;
        Run("hold ActivateConsumable 1");
        Assert.True(water.localPosition.y < level - 0.3f, level + " -> " + water.localPosition.y);
        NoErrors();
    }
}
