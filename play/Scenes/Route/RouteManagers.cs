// Host, route scenes: the managers. They are made first (so they register in their sockets before
// the other scripts' Awake reads them) and wired once the world, player and UI exist.
using System.Collections.Generic;
using System.Linq;
using Balance;
using Controllers;
using GameEnd;
using Handing.Shop.SellableItems;
using Hub.Puttables;
using Money;
using Passengers;
using Routes.Assessment;
using Shop.Consumables;
using Shopkeepers;
using Stats;
using SuddenRules;
using SuddenRules.Rules;
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>
        /// Each manager field stays null until BuildManagers adds its component, and WireManagers
        /// writes into every one of them, so the build step has to run before the wiring.
        /// </summary>
        private BalanceManager _balance;
        private StatsManager _stats;
        private PassengersManager _passengers;
        private MoneyManager _money;
        private ControllerManager _controllers;
        private ShopkeeperManager _shopkeepers;
        private AssessmentManager _assessment;
        private SuddenRulesManager _rules;
        private GameEndManager _gameEnd;
        private ConsumablesManager _consumables;
        private PuttablesManager _puttables;

        /// <summary>
        /// Adds a fresh T to the object Root returns for the name and returns that component; every
        /// call below passes the manager's own type name as the object name.
        /// </summary>
        private T Manager<T>(string name) where T : Component => Root(name).AddComponent<T>();

        /// <summary>
        /// Unity runs Awake inside AddComponent when the object is active, so these lines set the
        /// order in which the managers wake; the money manager's later place is the one constraint
        /// called out here.
        /// </summary>
        private void BuildManagers()
        {
            _balance = Manager<BalanceManager>("BalanceManager");
            _stats = Manager<StatsManager>("StatsManager");
            RouteSupport.Leave(_stats, "statsWhiteboard");
            _passengers = Manager<PassengersManager>("PassengersManager");
            _controllers = Manager<ControllerManager>("ControllerManager");
            _shopkeepers = Manager<ShopkeeperManager>("ShopkeeperManager");
            _assessment = Manager<AssessmentManager>("AssessmentManager");
            _money = Manager<MoneyManager>("MoneyManager"); // after the assessment: its money-goal intro waits for the route intro
            _rules = Manager<SuddenRulesManager>("SuddenRulesManager");
            _gameEnd = Manager<GameEndManager>("GameEndManager");
            _consumables = Manager<ConsumablesManager>("ConsumablesManager");
            _puttables = Manager<PuttablesManager>("PuttablesManager");
            RouteSupport.Leave(_puttables, "choosePuttablePanel", "routePuttablesUIPrefab", "hubManagerSocket", "puttablesTabGroup",
                "choosePuttablePreviewPanel", "upgradesAmountImagePanel", "upgradesAmountTMP", "upgradesAmountTMPPanel");
        }

        private void WireManagers()
        {
            // Only four values come from the options (valuable chance, bus speed, steal-in-dark
            // chance, ticket cost); everything else in this method is a fixed number.
            var o = Options;
            // Every passenger oddity chance is zeroed (aggressive, extra item, stinky, sandy, wet,
            // flies), so the valuable item is the only random extra that can appear; shakes come
            // every 20 to 40 and window breaks every 30 to 60.
            Fields.Set(_balance, ("aggressiveChance", 0f), ("additionalItemChance", 0f), ("valuablePickupableItemChance", o.ValuableChance),
                ("stinkyChance", 0f), ("sandyChance", 0f), ("wetChance", 0f), ("fliesChance", 0f), ("busSpeed", o.BusSpeed),
                ("busRandomShakeMinInterval", 20f), ("busRandomShakeMaxInterval", 40f), ("busRandomShakePassengersPercentageHit", 0.2f),
                ("busRandomShakePassengersKnockoutTime", 2f), ("busWindowBreakMinInterval", 30f), ("busWindowBreakMaxInterval", 60f),
                ("waterSpeedPerWindow", 0.02f), ("waterGoAwaySpeed", 0.05f), ("dinosaurDiscontentThreshold", 0.9f),
                ("endlessBusSpeedIncrease", 0.5f), ("endlessMaxBusSpeed", 20f), ("endlessFrequencyIncrease", 0.1f));

            // Age groups are weighted 1:2:1, so adults are drawn twice as often as either children
            // or older riders, and each species for the route gets weight 1. The dark-steal chance
            // is the option value only at night and zero otherwise.
            Fields.Set(_passengers, ("ageGroupsWeightedBag", Bag((AgeGroups.Child, 1f), (AgeGroups.Adult, 2f), (AgeGroups.Older, 1f))),
                ("passengerTypesWeightedBag", Bag(Species(Route.RouteType).Select(s => (s, 1f)).ToArray())),
                ("passengersSpawnLocations", _stops.Select(s => s.transform).ToArray()), ("maxImmediatePaymentPassengers", 1),
                ("discontentBar", _discontentBar), ("discontentUpdateInterval", 0.5f), ("stateController", _stateController), ("seats", _seats),
                ("currentDay", 14), ("currentMonth", 12), ("currentYear", Route.RouteType == RouteType.Prehistoric ? 3000 : 2026),
                ("route", Route), ("routeController", _routeController), ("shadowBus", _shadowBus), ("generator", _generator),
                ("busStandOnYPos", 0f), ("someoneKickedOutDiscontentIncrease", 0.1f), ("greenPassengersAmountTMP", _greenCount),
                ("redPassengersAmountTMP", _redCount), ("cashFactory", CashFactory()), ("travelPassFactory", TravelPassFactory()),
                ("cardFactory", CardFactory()), ("resetBusBehaviourOccasionally", false), ("stealInDarkChance", IsNight ? o.StealInDarkChance : 0f), ("isHub", false), ("isEndless", false));

            // Each pair feeds Bill(Item1) and Amount = Item2; reading the first number as the face
            // value, the bag starts at 5 + 10 + 20 + 20 + 20 = 75.
            var initial = new[] { (1, 5), (2, 5), (5, 4), (10, 2), (20, 1) };
            // A single template is built here and handed over as moneyActionDescriptionPrefab, so
            // every note the money manager shows copies this setup, including the 3-second
            // disappear time.
            var description = EngineHost.NewPrefab("MoneyActionDescription");
            description.AddComponent<RectTransform>();
            DisappearClip(description); // its clip ends by removing the note
            var descriptionText = Ui.Text("Description", description);
            Fields.Set(description.AddComponent<MoneyActionDescription>(), ("descriptionTMP", descriptionText),
                ("descriptionLocalizeEvent", LocalizedTextBinding.Add(descriptionText)), ("disappearTime", 3f));
            RouteSupport.Fill(description);
            var stealImage = Ui.Image("StealImage", _moneyText.transform.parent.gameObject); // by the money: shown while a rider steals from the bag
            stealImage.gameObject.SetActive(false);
            // Each reward or fine is paired with a key string that also appears in MoneyActionKeys
            // in RouteText, so Texts has already added a table entry for it. At most 5 action
            // notes are listed at once.
            Fields.Set(_money, ("pauseMenu", _pauseMenu), ("proceedAction", Inputs.Ref("Proceed", "<Keyboard>/space")),
                ("initialAmounts", initial.Select(b => new BillsAmount { Bill = Bill(b.Item1), Amount = b.Item2 }).ToList()),
                ("route", Route), ("isHub", false), ("isTutorial", false), ("ticketCost", o.TicketCost), ("bagUnit", _bag), ("kuliokUnit", _kuliok),
                ("moneyAmountTMP", _moneyText), ("moneyGoalPanel", _moneyGoalPanel), ("moneyAmountGoalTMP", _moneyGoalText),
                ("moneyGoalAchievedColor", Color.green), ("stealImage", stealImage), ("stealAnimationDuration", 0.5f),
                ("wasServedReward", 5), ("wasServedKey", "wasServed"), ("scammerServedFine", 5), ("scammerServedKey", "scammerServed"),
                ("arriveAtDestinationReward", 2), ("arriveAtDestinationKey", "arriveAtDestination"),
                ("rulebreakerKickedOutReward", 10), ("rulebreakerKickedOutKey", "rulebreakerKickedOut"),
                ("suddenRuleViolatorKickedOutReward", 10), ("suddenRuleViolatorKickedOutKey", "suddenRuleViolatorKickedOut"),
                ("wonFightReward", 5), ("wonFightScammerReward", 10), ("wonFightKey", "wonFight"), ("lostFightFine", 10), ("lostFightKey", "lostFight"),
                ("perNonScammerAtBusStopReward", 1), ("nonScammersAtBusStopKey", "nonScammersAtBusStop"),
                ("suddenRuleViolatorsAtBusStopKey", "suddenRuleViolatorsAtBusStop"), ("moneyActionsDescriptions", _moneyActions),
                ("moneyActionDescriptionPrefab", description), ("moneyActionsLimit", 5));

            // The max-level inspector asset gets 150 health through its setup callback, and the
            // ordinary level asset is set to 100 on the next statement, so both strategies have
            // their health set before any inspector spawns.
            Fields.Set(_controllers, ("routeController", _routeController), ("controllerPrefab", ControllerPrefab()), ("shadowBus", _shadowBus),
                ("maxLevelStrategy", Assets.Get<ControllerStrategy>("InspectorMaxLevel", s => Fields.Set(s, ("maxHealth", 150f)))),
                ("isEndless", false), ("alertAnimationDuration", 0.5f));
            Fields.Set(Assets.Get<ControllerStrategy>("InspectorLevel"), ("maxHealth", 100f));
            // Shopkeepers get no sellable items (an empty factory array and zero slots) and walk
            // to the first seat's GoToLocation, so _seats must hold at least one seat or the index
            // throws.
            Fields.Set(_shopkeepers, ("stateController", _stateController), ("routeController", _routeController), ("shopkeeperPrefab", ShopkeeperPrefab()),
                ("shadowBus", _shadowBus), ("shopkeeperTargetLocations", new[] { _seats[0].GoToLocation }), ("busStandOnYPos", 0f),
                ("sellableItemsFactories", new SellableItemsFactory[0]), ("sellableItemsSlots", 0), ("priceMultiplier", 1f),
                ("busStopTime", 4f), ("shopkeeperStayTime", 10f), ("isTutorial", false), ("isEndless", false), ("alertAnimationDuration", 0.5f));

            // The grade thresholds rise from 0.2 for E to 0.9 for A, and the six counter colours
            // run from red to green, then white. The leaderboard name is built from the route
            // type, so a prehistoric night route gives "ROUTE_PREHISTORIC_NIGHT".
            Fields.Set(_assessment, ("route", Route), ("isTutorial", false), ("isEndless", false), ("isNight", IsNight), ("enableAssessment", true),
                ("eThresholdFractionValue", 0.2f), ("dThresholdFractionValue", 0.4f), ("cThresholdFractionValue", 0.6f),
                ("bThresholdFractionValue", 0.75f), ("aThresholdFractionValue", 0.9f), ("passengerManageScore", 1f), ("passengerFightScore", 1f),
                ("passengerSuddenRuleScore", 1f), ("controllerFollowPlayerScore", 1f), ("perRuleViolatorInBusScore", 0.2f),
                ("moneyGoalAchievedScorePercentage", 0.1f), ("assessmentBar", _finalBar), ("periodicShowAssessmentBar", _periodicBar),
                ("infoOverlayAssessmentBar", _infoBar), ("periodicShowAssessmentBarHideTime", 2f),
                ("countersColorsOrder", new[] { Color.red, new Color(1f, 0.5f, 0f), new Color(1f, 1f, 0f), new Color(0.5f, 1f, 0f), Color.green, Color.white }),
                ("pauseMenu", _pauseMenu), ("proceedAction", Inputs.Ref("Proceed", "<Keyboard>/space")),
                ("leaderboardName", "ROUTE_" + Route.RouteType.ToString().ToUpperInvariant() + (IsNight ? "_NIGHT" : "")));
            RouteSupport.Leave(_assessment, "endlessAssessmentBar");

            // The ticket price rule asset is fetched with a callback that links it to the money
            // manager socket and sets a random increase of 1 to 3.
            var ticketPrice = Assets.Get<RuleTicketPriceChange>("RuleTicketPriceChange", r =>
            {
                Fields.Set(r, ("moneyManagerSocket", Assets.Get<MoneyManagerSocket>()), ("minTicketPriceIncrease", 1), ("maxTicketPriceIncrease", 3));
                RouteSupport.FillAsset(r);
            });
            // All three sudden-rule option lists are empty, so the ticket price change is the only
            // rule handed to the manager here.
            Fields.Set(_rules, ("stateController", _stateController), ("ruleTicketPriceChange", ticketPrice),
                ("suddenRulesOptions", new List<SuddenRule>()), ("bigSuddenRulesOptions", new List<SuddenRule>()),
                ("smallSuddenRulesOptions", new List<SuddenRule>()), ("enableSuddenRules", true), ("pauseMenu", _pauseMenu),
                ("proceedAction", Inputs.Ref("Proceed", "<Keyboard>/space")), ("suddenRulePanelNoInputTime", 1f), ("finesMultiplier", 1f));

            // The inspector figures of the end panels (he dances when the run is won, sits sad when it is lost).
            Controllers.ControllerAnimations Figure(string name)
            {
                // Each end figure is built on its own root object, with a ControllerAnimations
                // component and an Animator added to it. Both the dance clip and the sad clip are
                // registered by name on that Animator.
                var go = Root(name);
                var figure = go.AddComponent<Controllers.ControllerAnimations>();
                var animator = go.AddComponent<Animator>();
                foreach (var clip in new[] { "HappyDance", "SadIdle" }) animator.RegisterTransition(clip, clip);
                Fields.Set(figure, ("animator", animator));
                RouteSupport.Leave(figure, "aiController");
                return figure;
            }
            // Three separate figures are made, one each for the game end, the tutorial end and the
            // endless end, and all of them are handed to the single end-game manager.
            Fields.Set(_gameEnd, ("route", Route), ("gameEndMenu", _gameEndMenu), ("controllerAnimationsGameEnd", Figure("EndInspector")),
                ("controllerAnimationsTutorialEnd", Figure("TutorialEndInspector")), ("controllerAnimationsEndlessEnd", Figure("EndlessEndInspector")));
            // The x-ray consumable lasts 5 seconds with a 10-second cooldown. Activation is bound
            // to F and switching between consumables to the mouse scroll.
            Fields.Set(_consumables, ("stateController", _stateController), ("xrayTime", 5f), ("xrayCooldown", 10f),
                ("activateConsumableAction", Inputs.Ref("ActivateConsumable", "<Keyboard>/f")),
                ("consumablesScrollAction", Inputs.Ref("ConsumablesScroll", "<Mouse>/scroll")));
            // The puttables manager shares the scene's interaction raycast and bus object, sees
            // every route asset, and is capped at 3 upgrades.
            Fields.Set(_puttables, ("stateController", _stateController), ("interactableRaycast", _raycast), ("isHub", false), ("isTutorial", false),
                ("busObject", _bus), ("routes", RouteAssets.All), ("upgradesLimit", 3));
        }
    }
}
