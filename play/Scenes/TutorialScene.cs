// Host: the tutorial scene (build index 1), built on the route scene's set-up (Suburbs by day):
// nine scripted stops (cash, card, travel pass, forged pass, discontent, speaker, fight with a
// valuable, shopkeeper, inspector), the tutorial flags on the managers, and the TutorialManager with
// its ten action sequences, its bottom/right text panels, progress panel, hints and the change and
// inspector windows. The tutorial texts are "Tutorial" table entries whose keys hold the
// placeholders of the key names ({0}, {1}, ...), so the shown text carries the current bindings.
using System.Linq;
using Bag;
using Bus;
using Bus.Stops;
using Controllers;
using GameEnd;
using Handing.Shop.SellableItems;
using Hub.Puttables;
using Money;
using Passengers;
using Routes.Assessment;
using Shopkeepers;
using StateControl;
using SuddenRules;
using Tickets;
using TMPro;
using Tutorial;
using Tutorial.ActionsSequences;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using Utils;

namespace Play
{
    /// <summary>
    /// Builds the tutorial by running a private route scene set-up and then changing what it built:
    /// tutorial flags, scripted riders for each stop, spawn spots, shop goods, glow renderers, the
    /// end panel and the TutorialManager.
    /// </summary>
    public sealed class TutorialScene : SceneSetup
    {
        /// <summary>
        /// The route set-up this scene reuses, both for Build and for every Aim target other than
        /// its own.
        /// </summary>
        private readonly RouteScene _route = new RouteScene();

        /// <summary>What each scripted stop brings: riders by payment type, or a visitor.</summary>
        public static readonly PaymentTypes[][] StopRiders =
        {
            new[] { PaymentTypes.Cash },
            new[] { PaymentTypes.Card },
            new[] { PaymentTypes.TravelPassCorrect },
            new[] { PaymentTypes.TravelPassIncorrect },
            new[] { PaymentTypes.Cash },
            new[] { PaymentTypes.Cash },
            new[] { PaymentTypes.Cash },
            new PaymentTypes[0],
            new PaymentTypes[0],
        };

        /// <summary>
        /// These are indexes into StopRiders and into the built stops. Stops 5 and 6 each bring one
        /// cash rider; stops 7 and 8 bring none.
        /// </summary>
        public const int SpeakerStop = 5, FightStop = 6, ShopkeeperStop = 7, InspectorStop = 8;

        public override void Build()
        {
            // The route set-up with nine stops and no first-time intros (the options are the route scenes' own again after).
            var (stopsOption, introsOption) = (RouteScene.Options.Stops, RouteScene.Options.Intros);
            // Stops is set to StopRiders.Length, which is 9. The saved values are put back right
            // after _route.Build, so the other route scenes keep their own options.
            RouteScene.Options.Stops = StopRiders.Length;
            RouteScene.Options.Intros = false;
            // The route set-up is given this scene's index before it builds.
            _route.Index = Index;
            _route.Build();
            (RouteScene.Options.Stops, RouteScene.Options.Intros) = (stopsOption, introsOption);

            // Passing true to FindObjectOfType also finds inactive objects.
            T Find<T>() where T : Object => Object.FindObjectOfType<T>(true);
            var routeController = Find<RouteController>();
            Fields.Set(routeController, ("isTutorial", true));
            Fields.Set(Find<MoneyManager>(), ("isTutorial", true));
            // Assessment is switched off along with the tutorial flag, and the next lines turn off
            // sudden rules as well.
            Fields.Set(Find<AssessmentManager>(), ("isTutorial", true), ("enableAssessment", false));
            Fields.Set(Find<ShopkeeperManager>(), ("isTutorial", true));
            Fields.Set(Find<PuttablesManager>(), ("isTutorial", true));
            Fields.Set(Find<SuddenRulesManager>(), ("enableSuddenRules", false));
            // The tutorial's riders carry only what its stops give them.
            Fields.Set(Find<Balance.BalanceManager>(), ("additionalItemChance", 0f), ("valuablePickupableItemChance", 0f));

            // The route and its stops are read back from the controller after the build. The loop
            // indexes StopRiders by stop number, so it needs the route to have built no more stops
            // than StopRiders has rows.
            var route = (Routes.Route)Fields.Get(routeController, "route");
            // First throws if the route has no adult passenger type.
            var adult = route.PassengerTypes.First(t => t.AgeGroup == AgeGroups.Adult);
            var stops = (BusStop[])Fields.Get(routeController, "busStops");
            for (int i = 0; i < stops.Length; i++)
            {
                // Each payment type becomes one adult who waits to pay and stands. Only a stop-6
                // rider gets a wallet, and only a stop-5 rider gets the speaker. Empty rows, such
                // as stops 7 and 8, give empty arrays.
                var riders = StopRiders[i].Select(p => new PassengerTypeToSpawn
                {
                    Type = adult, PayingMethod = PayingMethods.Wait, DesireToSit = DesireToSit.Stand, PaymentType = p,
                    ValuablePickupableItem = i == FightStop ? RouteScene.WalletPrefab() : null,
                    AdditionalItemsFactory = i == SpeakerStop ? RouteScene.ExtraFactory(AdditionalItem.Speaker) : null,
                }).ToArray();
                // Riders board and leave only when told to. The shopkeeper is added at stop 7
                // only, and the controller at stop 8 only.
                Fields.Set(stops[i], ("passengersToSpawn", riders), ("manuallyGoIntoBus", true), ("manuallyLeaveBus", true),
                    ("addShopkeeper", i == ShopkeeperStop), ("addController", i == InspectorStop));
            }

            // Fresh riders (the inspector's lesson spawns five with no stop) appear inside the bus.
            var bus = Find<BusUnit>().gameObject;
            // Five spots inside the bus: x alternates between -0.5 for even i and 0.5 for odd i,
            // and z is -3 + 1.5i. So i = 3 gives (0.5, 0, 1.5) and i = 4 gives (-0.5, 0, 3).
            Fields.Set(Find<PassengersManager>(), ("passengersSpawnLocations", Enumerable.Range(0, 5)
                .Select(i => RouteSupport.Node("TutorialRiderSpot" + i, bus, new Vector3(i % 2 == 0 ? -0.5f : 0.5f, 0f, -3f + 1.5f * i)).transform).ToArray()));

            // The tutorial's shopkeeper brings tickets, the leg upgrade and the inspector hammer (three slots).
            var goods = TutorialGoods();
            // The slot count equals however many factories the filter keeps, so every kept good
            // gets a slot.
            Fields.Set(Find<ShopkeeperManager>(), ("sellableItemsFactories", goods), ("sellableItemsSlots", goods.Length));

            // The tutorial's glow needs a renderer with a material on everything it lights up.
            foreach (var go in new Component[] { Find<TicketRoll>(), Find<Passengers.Items.Card.POS>(), Find<KuliokUnit>(), Find<BagUnit>().BagRenderer }.Select(c => c.gameObject)
                         .Concat(Object.FindObjectsOfType<BagPocket>(true).Select(p => p.gameObject)))
                Glowable(go);
            // Bodies (riders, the shopkeeper) and the goods glow on their skinned or plain mesh.
            foreach (var prefab in new[] { RouteScene.PassengerPrefab(), (GameObject)Fields.Get(Find<ShopkeeperManager>(), "shopkeeperPrefab") })
            {
                // A prefab with no SkinnedMeshRenderer gets a "Body" child with one, so the loop
                // below always finds at least one body to make glowable.
                if (prefab.GetComponentInChildren<SkinnedMeshRenderer>(true) == null) RouteSupport.Node("Body", prefab, Vector3.zero).AddComponent<SkinnedMeshRenderer>();
                foreach (var body in prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true)) Glowable(body.gameObject);
            }

            // The tutorial end panel gets a text and two buttons. The hub button is the menu's
            // first item.
            var endMenu = Find<Menus.GameEndMenu>();
            var endPanel = (GameObject)Fields.Get(endMenu, "tutorialEndPanel");
            Ui.Text("TutorialDone", endPanel, "Tutorial complete");
            var toHub = Ui.Button("TutorialEndHub", endPanel, endMenu.Hub);
            Ui.Button("TutorialEndMainMenu", endPanel, endMenu.MainMenu);
            Fields.Set(endMenu, ("firstItemTutorial", toHub.gameObject));

            var playerInput = Find<PlayerInput>();
            // The player input is limited to the current keyboard and mouse.
            playerInput.devices = new InputDevice[] { Keyboard.current, Mouse.current };
            // The manager is built last, after every object it looks up exists.
            BuildManager(Find<StateController>(), playerInput);
            // Sequences() is called again here only to count its entries for the log line.
            EngineHost.Log("[Host] tutorial: " + stops.Length + " scripted stops, " + Sequences().Length + " sequences");
        }

        /// <summary>As the route's `aim`, plus DownedRider: the hips of a rider lying in the bus after a kick (to pick them up).</summary>
        public override string Aim(string target)
        {
            // For DownedRider, the target is the first passenger inside the bus whose ragdoll root
            // has a non-kinematic Rigidbody. A "DownedRider" object is moved to that root, created
            // on the first use and found by name after that. The route's Aim then handles the name
            // like any other target.
            if (target == "DownedRider")
            {
                var down = Object.FindObjectsOfType<Passenger>().Select(p => p.GetComponent<Utils.Ragdolls.PassengerRagdollController>())
                    .FirstOrDefault(r => r.GetComponent<Passenger>().IsInBus && !r.RagdollRoot.GetComponent<Rigidbody>().isKinematic);
                // With no such rider, a message is returned instead of going on to the route's
                // Aim.
                if (down == null) return "nobody is lying in the bus";
                var marker = GameObject.Find("DownedRider") ?? new GameObject("DownedRider");
                marker.transform.position = down.RagdollRoot.position;
            }
            return _route.Aim(target);
        }

        /// <summary>
        /// Keeps only the ticket, leg upgrade and inspector hammer factories from the route's shop
        /// goods, in their original order.
        /// </summary>
        private static SellableItemsFactory[] TutorialGoods() => RouteScene.ShopGoods()
            .Where(f => f is Handing.Shop.SellableItems.Tickets.SellableTicketsFactory || f is Handing.Shop.SellableItems.LegUpgrade.SellableLegUpgradeFactory
                        || f is Handing.Shop.SellableItems.InspectorHammer.SellableInspectorHammerFactory).ToArray();

        /// <summary>
        /// Reuses any existing Renderer or adds a MeshRenderer. A material named after the object
        /// is assigned only when the renderer has none.
        /// </summary>
        private static void Glowable(GameObject go)
        {
            var renderer = go.GetComponent<Renderer>() ?? go.AddComponent<MeshRenderer>();
            if (renderer.sharedMaterials.Length == 0) renderer.sharedMaterials = new[] { Assets.Material(go.name) };
        }

        /// <summary>A "Tutorial" table entry (its key is the text shown, with the key-name placeholders).</summary>
        private static string Text(string text)
        {
            // Adds a shared "Tutorial" entry keyed by the text only if none exists yet, so
            // repeated calls do not add duplicates. The text itself is returned as the key.
            var entries = StringTable.ForName("Tutorial").SharedData.Entries;
            if (!entries.Any(e => e.Key == text)) entries.Add(new SharedTableData.SharedTableEntry(text));
            return text;
        }

        /// <summary>
        /// Looks up the action reference by name only, with no default binding.
        /// </summary>
        private static InputActionReference Key(string action) => Inputs.Ref(action);

        /// <summary>The ten sequence assets, in order, with the stop each serves, their inputs and texts.</summary>
        public static TutorialActionsSequence[] Sequences() => new TutorialActionsSequence[]
        {
            Sequence<TutorialActionsSequence1>(1, -1, ("proceedAction", Key("Proceed")), ("moveAction", Key("Move")), ("sprintAction", Key("Sprint")),
                ("start1TextKey", Text("Welcome aboard, conductor. {0} to go on")), ("start2TextKey", Text("The route bar shows the stops ahead. {0} to go on")),
                ("moveTextKey", Text("Walk with {0}")), ("sprintTextKey", Text("Hold {0} to run"))),
            Sequence<TutorialActionsSequence2>(2, 0, ("proceedAction", Key("Proceed")), ("interactAction", Key("Interact")),
                ("interactionMainControlAction", Key("Interact")), ("interactionAdditionalControlAction", Key("InteractAdditional")),
                ("proceedTextKey", Text("{0}: ask for the fare")), ("interactTextKey", Text("{0}: talk to the passenger")),
                ("takeCashTextKey", Text("Take the cash with {0} and drop it on the bag")),
                ("giveChangeTextKey", Text("Give the change from the pockets: {0} one bill, {1} a handful")),
                ("giveTicketTextKey", Text("Tear off a ticket with {0} and hand it over")), ("serveAllTextKey", Text("Serve everyone who boarded"))),
            Sequence<TutorialActionsSequence3>(3, 1, ("interactAction", Key("Interact")), ("interactionMainControlAction", Key("Interact")),
                ("interactTextKey", Text("{0}: talk to the card payer")), ("scanWithPOSTextKey", Text("Take the card reader with {0} and hold it to the card")),
                ("giveTicketTextKey", Text("Now the ticket")), ("serveAllTextKey", Text("Serve everyone who boarded"))),
            Sequence<TutorialActionsSequence4>(4, 2, ("interactAction", Key("Interact")), ("interactionMainControlAction", Key("Interact")),
                ("interactTextKey", Text("{0}: talk to the pass holder")), ("checkTravelPassTextKey", Text("Take the pass with {0}: check the date and the face")),
                ("giveTicketTextKey", Text("A valid pass still needs a ticket")), ("serveAllTextKey", Text("Serve everyone who boarded"))),
            Sequence<TutorialActionsSequence5>(5, 3, ("cancelAction", Key("Cancel")), ("legAttackAction", Key("Kick")), ("interactAction", Key("Interact")),
                ("interactionMainControlAction", Key("Interact")), ("interactionAdditionalControlAction", Key("InteractAdditional")),
                ("interactTextKey", Text("{0}: check this pass")), ("kickTextKey", Text("A forged pass! {0} to leave, then {1} to kick")),
                ("kickAfterDialogueTextKey", Text("{0}: kick the fare dodger")), ("pickUpTextKey", Text("{0}: grab the body")),
                ("openDoorsTextKey", Text("{0} on a door button opens the doors")), ("kickOutTheBusTextKey", Text("Throw the dodger out")),
                ("serveAllTextKey", Text("Serve everyone who boarded"))),
            Sequence<TutorialActionsSequence6>(6, 4, ("interactTextKey", Text("Unserved riders grow discontent: watch the bar")),
                ("serveAllText", Text("Serve everyone who boarded"))),
            Sequence<TutorialActionsSequence7>(7, SpeakerStop, ("stopAnnoyingAction", Key("StopAnnoyance")),
                ("stopAnnoyingTextKey", Text("Someone plays music: talk to them")), ("stopAnnoyingAfterInteractionTextKey", Text("{0}: tell them to stop")),
                ("serveAllTextKey", Text("Serve everyone who boarded"))),
            Sequence<TutorialActionsSequence8>(8, FightStop, ("interactAction", Key("Interact")), ("interactionMainControlAction", Key("Interact")),
                ("punchLeftControlAction", Key("LeftPunch")), ("punchRightControlAction", Key("RightPunch")),
                ("interactTextKey", Text("{0}: talk to the angry passenger")),
                ("fightExplainTextKey", Text("Punch with {0} and {1} when the cues line up; block with {2} and {3}")),
                ("pickupValuableTextKey", Text("{0}: pick up what they dropped"))),
            Sequence<TutorialActionsSequence9>(9, ShopkeeperStop, ("interactAction", Key("Interact")), ("interactionMainControlAction", Key("Interact")),
                ("interactTextKey", Text("{0}: talk to the shopkeeper")), ("sellKuliokContentTextKey", Text("Hand over the pouch content with {0}")),
                ("buyItemTextKey", Text("Drop an item on the bag with {0} to buy it"))),
            Sequence<TutorialActionsSequence10>(10, InspectorStop, ("legAttackAction", Key("Kick")), ("proceedAction", Key("Proceed")),
                ("controllerSearchingTextKey", Text("The inspector checks the riders")), ("startFightTextKey", Text("He caught a dodger: {0} to kick him out"))),
        };

        /// <summary>
        /// Gets the asset named "TutorialSequence" plus the number. The callback first sets the
        /// stop index (sequence 1 gets -1), then the given fields, and then runs
        /// RouteSupport.FillAsset on the asset.
        /// </summary>
        private static T Sequence<T>(int number, int stop, params (string, object)[] values) where T : TutorialActionsSequence =>
            Assets.Get<T>("TutorialSequence" + number, s =>
            {
                Fields.Set(s, ("busStopIndex", stop));
                Fields.Set(s, values);
                RouteSupport.FillAsset(s);
            });

        private static void BuildManager(StateController stateController, PlayerInput playerInput)
        {
            // Every panel lives under "TutorialUI", which also carries the manager's animator. The
            // bottom, right and progress panels start hidden.
            var ui = Ui.Node("TutorialUI", null);
            var bottom = Ui.Node("TutorialBottom", ui, false);
            var bottomText = Ui.Text("Text", bottom);
            var right = Ui.Node("TutorialRight", ui, false);
            var rightImage = right.AddComponent<Image>();
            var rightText = Ui.Text("Text", right);
            var progress = Ui.Node("TutorialProgress", ui, false);
            // Hints are images that start hidden. Window makes a hidden node holding one text.
            Image Hint(string name)
            {
                var image = Ui.Image(name, ui);
                image.gameObject.SetActive(false);
                return image;
            }
            GameObject Window(GameObject panel, string name, string text)
            {
                var window = Ui.Node(name, panel, false);
                Ui.Text("Text", window, text);
                return window;
            }
            var change = Ui.Node("ChangeTutorial", ui, false);
            var changeFirst = Window(change, "Window1", "Change is owed when the fare is overpaid. Proceed to go on");
            // The second change window is built by hand instead of with Window, because its text
            // is kept and handed over as changeTutorialSecondWindowTMP.
            var changeSecond = Ui.Node("Window2", change, false);
            var changeSecondText = Ui.Text("Text", changeSecond, "Take one bill with {0}, a handful with {1}. Proceed to go on");
            var inspector = Ui.Node("InspectorTutorial", ui, false);
            // One sprite sheet is used for keyboard, PS4 and Xbox One, and all three binding name
            // lists are empty.
            var sheet = Assets.Get<TMP_SpriteAsset>("KeyboardButtonsSheet");
            var sprites = Assets.Get<TMPSpriteAssets>("TMPSpriteAssets", a =>
                Fields.Set(a, ("keyboardButtonsSheet", sheet), ("ps4ButtonsSheet", sheet), ("xboxOneButtonsSheet", sheet),
                    ("keyboardBindingPathNames", new KeyboardBindingPathName[0]), ("gamepadPS4BindingPathNames", new GamepadPS4BindingPathName[0]),
                    ("gamepadXboxOneBindingPathNames", new GamepadXboxOneBindingPathName[0])));

            var go = new GameObject("TutorialManager");
            var manager = go.AddComponent<TutorialManager>();
            // The manager gets its own set of tutorial goods, and a new array of the ten sequences
            // as its tutorial parts.
            Fields.Set(manager, ("spriteAssets", sprites), ("sellableItemsFactories", TutorialGoods()), ("playerInput", playerInput),
                ("stateController", stateController), ("tutorialBottomPanel", bottom), ("tutorialRightPanel", right),
                ("tutorialRightPanelImage", rightImage), ("tutorialPanelAnimator", ui.AddComponent<Animator>()),
                ("tutorialBottomLocalizeEvent", LocalizedTextBinding.Add(bottomText)), ("tutorialRightLocalizeEvent", LocalizedTextBinding.Add(rightText)),
                ("progressPanel", progress), ("progressTMP", Ui.Text("Progress", progress)), ("tutorialBottomTMP", bottomText), ("tutorialRightTMP", rightText),
                ("tutorialParts", Sequences()), ("glowMaterial", Assets.Material("Glow")),
                ("lowerScreenHint", Hint("LowerScreenHint")), ("routebarHint", Hint("RoutebarHint")), ("discontentBarHint", Hint("DiscontentBarHint")),
                ("changeHint", Hint("ChangeHint")), ("dateHint", Hint("DateHint")), ("faceHint", Hint("FaceHint")),
                ("travelPassExpireDateHint", Hint("ExpireDateHint")), ("travelPassAvatarHint", Hint("AvatarHint")),
                ("shopkeeperThresholdHint", Hint("ShopkeeperThresholdHint")), ("controllerThresholdHint", Hint("InspectorThresholdHint")),
                ("controllerTutorialPanel", inspector), ("controllerTutorialFirstWindow", Window(inspector, "Window1", "The inspector fines fare dodgers. Proceed to go on")),
                ("controllerTutorialSecondWindow", Window(inspector, "Window2", "Too much discontent calls him. Proceed to go on")),
                ("changeTutorialPanel", change), ("changeTutorialFirstWindow", changeFirst), ("changeTutorialSecondWindow", changeSecond),
                ("changeTutorialSecondWindowTMP", changeSecondText));
            // Runs after every explicit field is set, on the manager object and the UI root.
            RouteSupport.Fill(go, ui);
        }
    }
}
