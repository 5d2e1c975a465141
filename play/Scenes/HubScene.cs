// Host: scene 2, the hub: the player (state controller, movement, look, interaction raycast, hand,
// hub-object and decorating states), the stations (route book, endless table and TV, stats
// whiteboard, arcade, radio, feedback mic, tutorial dummy, a slot machine), the trolleybus with its
// doors and decorating surfaces, the managers (hub, puttables, stats, money, passengers, saves,
// localization) and the pause menu. Blank placeholder art; stations on the Interactable layer.
// Actions: Move (set Move x y), Look/HandMove (set .. x y), Sprint, Interact, Cancel (escape: also
// Pause), Pause, Proceed, FlipLeft, FlipRight, Leaderboard, Decorate, DecoratePanel, CancelPutting, Rotate,
// Scroll. Decorating buttons are named Puttable_<id> (RouteAssets ids).
// `aim NAME` turns the view to a station (or, while the hand cursor is up, points the hand at a button).
using System.Collections.Generic;
using System.Linq;
using Bag;
using Bus;
using Bus.Doors;
using Bus.Night;
using Bus.Radio;
using Cinemachine;
using DataPersistance;
using Decorating;
using Fight;
using Handing;
using Handing.Dialogue;
using Handing.Shop;
using Hub;
using Hub.Puttables;
using Hub.Puttables.Items;
using Menus;
using Money;
using Passengers;
using Player;
using Player.Leg;
using Routes;
using StateControl;
using Stats;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utils;
using Utils.OutlinedObject;

namespace Play
{
    /// <summary>
    /// Builds the hub from code in Build: ground, player and its state scripts, UI nodes, managers,
    /// trolleybus and stations, with serialized fields wired by name through Fields.Set. Order
    /// inside Build matters: the route book fills the leaderboard list before the pause menu takes
    /// it, and the arcade is made after the data persistence manager. Aim serves the aim command
    /// using objects kept from Build.
    /// </summary>
    public sealed class HubScene : SceneSetup
    {
        /// <summary>
        /// Three upgrade slots are built (UpgradeSlot1..3) and the same number is given to the
        /// puttables manager as its limit, so the two always agree.
        /// </summary>
        public const int UpgradesLimit = 3;
        /// <summary>
        /// The money the slot machine charges for each interaction.
        /// </summary>
        public const int SlotMachineCost = 5;

        /// <summary>
        /// Kept from Build for Aim, which therefore works only after Build has run.
        /// </summary>
        private GameObject _player;
        private GameObject _camera;
        private CinemachineVirtualCamera _regularCam;
        private HandController _hand;

        /// <summary>
        /// Shorthand for an input action reference with a default binding.
        /// </summary>
        private static InputActionReference A(string name, string binding) => Inputs.Ref(name, binding);

        public override void Build()
        {
            // Layer naming runs before any object is put on a game layer.
            GameLayers.Name();
            // The stations' blank boxes are only pointed at; the player walks past them (they stand on his ways).
            Physics.IgnoreLayerCollision(GameLayers.Player, GameLayers.Interactable);
            // The route array is shared: its first route goes to the money and passengers
            // managers, and all of it to the book, the hub manager and decorating.
            var routes = RouteAssets.All;
            // The string-table keys are added before the stations that look them up are created.
            Texts(routes);
            // Only the hub and puttables sockets are kept for wiring; the money and stats sockets
            // are fetched again by name further down.
            var hubSocket = Assets.Get<HubManagerSocket>();
            var puttablesSocket = Assets.Get<PuttablesManagerSocket>();
            Assets.Get<Stats.StatsManagerSocket>();
            Assets.Get<MoneyManagerSocket>();
            Assets.Get<PassengersManagerSocket>();
            Common.EventSystem();
            Common.LocalizationManager();

            // Cancel and Pause share the escape key; HubKeys turns one escape press into a cancel
            // followed by a pause on the next frame.
            var move = A("Move", "<Keyboard>/w");
            var look = A("Look", "<Mouse>/delta");
            var interact = A("Interact", "<Mouse>/leftButton");
            var interactAdditional = A("InteractAdditional", "<Keyboard>/f");
            var cancel = A("Cancel", "<Keyboard>/escape");
            var pause = A("Pause", "<Keyboard>/escape");
            var proceed = A("Proceed", "<Keyboard>/space");

            // The Hud canvas is the root of the screen UI; Menu under it holds the modal panels,
            // and the loader gets both.
            var canvas = Ui.Node("Hud", null);
            var menu = Ui.Node("Menu", canvas);
            var loader = Common.Loader(canvas, menu);

            // The ground is 60 by 60 with its top at y = 0 (centre at -0.5, one unit thick); the
            // player controller's floor mask uses its Ground layer.
            Placeholders.Box("Ground", null, new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f), GameLayers.Ground);

            // --- player -------------------------------------------------------------------------
            _player = new GameObject("Player") { layer = GameLayers.Player };
            // Raising the centre by 1 puts the bottom of the default two-unit capsule at the
            // player's origin, so the player stands on y = 0.
            var controller = _player.AddComponent<CharacterController>();
            controller.center = new Vector3(0f, 1f, 0f);
            // All player scripts share one object; the hub object view, hub object controller and
            // decorating start disabled and are handed to the state controller as state scripts
            // below.
            var state = _player.AddComponent<StateController>();
            var playerController = _player.AddComponent<PlayerController>();
            var cameraController = _player.AddComponent<CameraController>();
            var raycast = _player.AddComponent<InteractableRaycast>();
            var hubView = _player.AddComponent<HubObjectInteractionView>();
            var hubObjectController = _player.AddComponent<HubObjectController>();
            var decorating = _player.AddComponent<DecoratingController>();
            hubView.enabled = hubObjectController.enabled = decorating.enabled = false;

            // The main camera rides on the player at eye height 1.6.
            _camera = new GameObject("MainCamera") { tag = "MainCamera" };
            _camera.transform.SetParent(_player.transform, false);
            _camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            _camera.AddComponent<Camera>();
            // The brain shows the live virtual camera by priority: the regular camera has 1, bag
            // and free have 0, so the regular one drives the view at start.
            _camera.AddComponent<CinemachineBrain>();
            _regularCam = Vcam("RegularVirtualCamera", _player, new Vector3(0f, 1.6f, 0f), 1);
            new GameObject("Noise").AddComponent<CinemachineBasicMultiChannelPerlin>().transform.SetParent(_regularCam.transform, false);
            var bagCam = Vcam("BagVirtualCamera", _player, new Vector3(0f, 1.6f, 0f), 0);
            var freeCam = Vcam("FreeVirtualCamera", _player, new Vector3(0f, 1.6f, 0f), 0);
            // The free camera is also switched off, leaving the bag camera as the only other
            // candidate.
            freeCam.enabled = false;

            var hands = new GameObject("Hands");
            hands.transform.SetParent(_player.transform, false);
            var handsAnimations = Placeholders.Fill(hands.AddComponent<HandsAnimations>());
            var sway = hands.AddComponent<Sway>();
            // Sway reads the same Look action as the camera, so the hands move with the mouse.
            Fields.Set(sway, ("lookAction", look));
            var playerSounds = Placeholders.Fill(hands.AddComponent<PlayerSounds>());
            // Pitch is picked between 0.9 and 1.1; a leg hit plays at 1 and a miss at 1.2.
            Fields.Set(playerSounds, ("minPitch", 0.9f), ("maxPitch", 1.1f), ("legHasHitPitch", 1f), ("legHasNotHitPitch", 1.2f), ("legHasHitVolumeMultiplier", 1.5f));
            var legObject = new GameObject("Leg");
            legObject.transform.SetParent(_player.transform, false);
            var leg = Placeholders.Fill(legObject.AddComponent<LegAttack>());
            Fields.Set(leg, ("levelStrategy", Assets.Get<Handing.Shop.SellableItems.LegUpgrade.LegLevelStrategy>()), ("playerSounds", playerSounds),
                ("sellableLegUpgradeFactory", Assets.Get<Handing.Shop.SellableItems.LegUpgrade.SellableLegUpgradeFactory>()));

            ((Collider)Fields.Get(leg, "attackCollider")).enabled = false;

            // The hand cursor (hub objects with handing) and the bag it hides.
            var handObject = Ui.Node("Hand", canvas);
            // The hand starts with the open-hand sprite; the closed one is given to the controller
            // for pressing.
            var handImage = Ui.Image("HandImage", handObject, Assets.Sprite("HandOpen"));
            var handingSounds = Placeholders.Fill(_player.AddComponent<HandingSounds>());
            // The NPC states object is inactive and its scripts disabled; they exist only because
            // the state controller and pause menu take references to them.
            var npcStates = new GameObject("NpcStates");
            npcStates.SetActive(false); // the hub has no passengers to talk to, fight or buy from
            npcStates.transform.SetParent(_player.transform, false);
            var dialogue = npcStates.AddComponent<DialogueController>();
            var fight = npcStates.AddComponent<FightController>();
            var shop = npcStates.AddComponent<ShopController>();
            var npcView = npcStates.AddComponent<NPCInteractionView>();
            dialogue.enabled = fight.enabled = shop.enabled = npcView.enabled = false;
            // The hand controller starts disabled; Aim checks its enabled flag to choose between
            // moving the hand and turning the view.
            _hand = Placeholders.Fill(_player.AddComponent<HandController>(), handObject);
            _hand.enabled = false;
            // The hand's scale is kept within 0.5..1.5 on both axes and it presses with the same
            // Interact action as the raycast.
            Fields.Set(_hand, ("dialogueController", dialogue), ("shopController", shop), ("soundsController", handingSounds),
                ("mouseAxisInteractAction", A("HandMove", "<Mouse>/delta")), ("handSensitivity", 1f), ("handObject", handObject),
                ("handImage", handImage), ("handOpen", Assets.Sprite("HandOpen")), ("handClosed", Assets.Sprite("HandClosed")),
                ("scaleXLowerLimit", 0.5f), ("scaleXUpperLimit", 1.5f), ("scaleYLowerLimit", 0.5f), ("scaleYUpperLimit", 1.5f),
                ("rotationFactor", 50f), ("interactionMainControl", interact));
            // The bag object is built complete, then deactivated at once.
            var bagObject = new GameObject("Bag");
            bagObject.transform.SetParent(_player.transform, false);
            var bag = bagObject.AddComponent<BagUnit>();
            var bagOutline = Placeholders.Fill(bagObject.AddComponent<OutlineOnMouseOver>());
            Fields.Set(bag, ("boxCollider", bagObject.AddComponent<BoxCollider>()), ("outlineOnMouseOver", bagOutline),
                ("bagRenderer", bagObject.AddComponent<MeshRenderer>()));
            bagObject.SetActive(false);

            // --- pause menu -----------------------------------------------------------------------
            var pausePanel = Ui.Node("PausePanel", menu, false);
            // The pause menu sits on the Hud canvas and calls resume, restart, main menu and
            // feedback through the buttons below.
            var pauseMenu = canvas.AddComponent<PauseMenu>();
            var optionsPanel = Ui.Node("OptionsPanel", menu, false);
            // The options panel starts hidden; the options menu also gets the camera and hand
            // controllers.
            var optionsMenu = Placeholders.Fill(Common.Options(canvas.AddComponent<OptionsMenu>(), optionsPanel), optionsPanel);
            Fields.Set(optionsMenu, ("cameraController", cameraController), ("handController", _hand));
            // Resume is kept because the pause menu uses it as the first selected item.
            var resume = Ui.Button("Resume", pausePanel, pauseMenu.ResumeGame);
            Ui.Button("Restart", pausePanel, pauseMenu.TryRestart);
            Ui.Button("MainMenu", pausePanel, pauseMenu.TryMainMenu);
            Ui.Button("Feedback", pausePanel, pauseMenu.OpenFeedbackForm);
            // Two hidden tutorial notes, later handed to both the pause menu and the hub manager.
            var notesPanel = Ui.Node("NotesTutorial", menu, false);
            var notesFirst = Ui.Node("NotesTutorialFirst", notesPanel, false);
            Ui.Text("NotesTutorialFirstText", notesFirst, "Grades unlock routes and decorations");
            var notesSecond = Ui.Node("NotesTutorialSecond", notesPanel, false);
            Ui.Text("NotesTutorialSecondText", notesSecond, "Press Proceed to continue");
            // Filled by RoutesBook with one leaderboard panel per route, then given to the pause
            // menu as an array, so the book must be built first.
            var leaderboardsUi = new List<GameObject>();

            // --- managers --------------------------------------------------------------------------
            var managers = Common.Root("Managers");
            // The hub, stats, money and puttables managers share one root; the passengers manager
            // gets its own object.
            var hubManager = managers.AddComponent<HubManager>();
            var stats = managers.AddComponent<Stats.StatsManager>();
            var money = Placeholders.Fill(managers.AddComponent<MoneyManager>(), menu);
            // The money manager is told it is in the hub and uses the first route and the Proceed
            // action.
            Fields.Set(money, ("route", routes[0]), ("isHub", true), ("pauseMenu", pauseMenu), ("proceedAction", proceed));
            var passengersObject = new GameObject("PassengersManager");
            var passengers = Placeholders.Fill(passengersObject.AddComponent<PassengersManager>());
            var puttables = Placeholders.Fill(managers.AddComponent<PuttablesManager>(), menu);

            // --- trolleybus ------------------------------------------------------------------------
            var busObject = new GameObject("Trolleybus");
            // The bus stands 12 units ahead of the player's start.
            busObject.transform.position = new Vector3(0f, 0f, 12f);
            // The same inside as the route's bus: inner faces at x = +-1.3 (walls 0.6 thick), 2.5 high, the two
            // doors on the right at z = +-2.5 (gaps 1.9..3.1, no wall to decorate there), open ends to walk in.
            Placeholders.Box("BusInside", busObject, new Vector3(0f, 1.25f, 0f), new Vector3(2.6f, 2.5f, 10f), GameLayers.Bus, trigger: true);
            // The floor's top lies at y = 0, level with the ground, on the surface layer
            // decorations can be put on.
            Placeholders.Box("BusFloor", busObject, new Vector3(0f, -0.05f, 0f), new Vector3(2.6f, 0.1f, 10f), GameLayers.PuttableSurface);
            // A 0.6-thick wall centred at x = -1.6 leaves its inner face at -1.3.
            Placeholders.Box("BusLeftWall", busObject, new Vector3(-1.6f, 1.25f, 0f), new Vector3(0.6f, 2.5f, 10f), GameLayers.PuttableSurface);
            // The right wall is three pieces around the door gaps: rear -5..-3.1, middle
            // -1.9..1.9, front 3.1..5. Each is centred at (from + to) / 2 with depth to - from,
            // e.g. the front piece at z = 4.05 and 1.9 deep.
            foreach (var (name, from, to) in new[] { ("BusRightWallRear", -5f, -3.1f), ("BusRightWall", -1.9f, 1.9f), ("BusRightWallFront", 3.1f, 5f) })
                Placeholders.Box(name, busObject, new Vector3(1.6f, 1.25f, (from + to) / 2f), new Vector3(0.6f, 2.5f, to - from), GameLayers.PuttableSurface);
            var doors = new List<BusDoor>();
            // Doors at z = 2.5 and -2.5, each 1.2 deep, fill the gaps 1.9..3.1 and -3.1..-1.9
            // exactly.
            foreach (var z in new[] { 2.5f, -2.5f })
            {
                // The door boxes stay on layer 0, not the surface layer, so nothing can be placed
                // on them.
                var doorObject = Placeholders.Box(z > 0f ? "DoorFront" : "DoorRear", busObject, new Vector3(1.6f, 1.25f, z), new Vector3(0.6f, 2.5f, 1.2f), 0);
                // Its close clip ends by turning the door's collider back on.
                var animator = doorObject.AddComponent<Animator>();
                // Setting IsOpen false leads to the 0.5 s Close state, whose end raises
                // EnableColliders.
                animator.RegisterBoolTransition("IsOpen", false, "Close", 0.5f);
                animator.RegisterEvent("Close", 0.5f, "EnableColliders");
                var door = Placeholders.Fill(Fields.Set(doorObject.AddComponent<BusDoor>(), ("animator", animator)));
                // Each door gets its own box collider and starts open.
                Fields.Set(door, ("colliders", new Collider[] { doorObject.GetComponent<Collider>() }), ("initialIsOpen", true));
                doors.Add(door);
            }
            // The generator sits inside at the front left on the Interactable layer.
            var generatorObject = Placeholders.Box("Generator", busObject, new Vector3(-1f, 0.5f, 4.5f), Vector3.one * 0.6f, GameLayers.Interactable);
            var generator = Placeholders.Fill(generatorObject.AddComponent<Generator>());
            // Using it costs 10; it holds at most 100 energy.
            Fields.Set(generator, ("interactCost", 10), ("maxEnergy", 100f));
            // The bus is marked as hub and gets both doors; speed and water slowdown multipliers
            // are 1.
            var bus = Placeholders.Fill(busObject.AddComponent<BusUnit>(), menu);
            Fields.Set(bus, ("isHub", true), ("doors", doors.ToArray()), ("speedMultiplier", 1f), ("minWaterSlowdownModifier", 1f),
                ("busShakeCameraEventArgs", new Player.CameraShakeEventArgs(0.3f, 1f, 1f)));
            // The door button is near the rear, just inside the right wall, reachable by the
            // interaction ray.
            var busButton = Placeholders.Box("DoorButton", busObject, new Vector3(1.1f, 1.2f, -4.5f), Vector3.one * 0.3f, GameLayers.Interactable);
            // It drives the same two doors, with no open delay.
            Fields.Set(Placeholders.Fill(busButton.AddComponent<DoorButton>()), ("doors", doors.ToArray()), ("openTime", 0f));
            // The passengers manager gets the state controller and generator plus a fixed date of
            // day 1, month 1, year 2000.
            Fields.Set(passengers, ("route", routes[0]), ("isHub", true), ("stateController", state), ("generator", generator),
                ("currentDay", 1), ("currentMonth", 1), ("currentYear", 2000));

            // --- stations ----------------------------------------------------------------------------
            var radio = Station<Radio>("Radio", new Vector3(0f, 1f, 4f));
            // The radio loops and starts silent.
            Fields.Set(Placeholders.Fill(radio), ("justLoop", true), ("initiallyPlaying", false));

            // The routes table stands at (3, 1, 3), right beside the book.
            var routesTable = Station<RoutesTable>("RoutesTable", new Vector3(3f, 1f, 3f));
            var bookCanvas = Ui.Node("RouteBook", null);
            // Building the book also fills leaderboardsUi.
            var book = RoutesBook(bookCanvas, loader, interact, leaderboardsUi, routes);
            Fields.Set(Placeholders.Fill(routesTable, bookCanvas), ("hubManagerSocket", hubSocket), ("routesBook", book));

            var endlessCanvas = Ui.Node("EndlessTable", null);
            var endlessTable = Station<EndlessTable>("EndlessTableDesk", new Vector3(3f, 1f, -3f));
            // The endless start button begins disabled, and its click starts the endless mode.
            var startEndless = Button3D("StartEndless", endlessTable.gameObject, new Vector3(0f, 0.6f, 0f), interact);
            startEndless.enabled = false;
            startEndless.OnButtonClicked.AddListener(endlessTable.StartEndless);
            // The table loads the endless scene through the shared loader.
            Fields.Set(Placeholders.Fill(endlessTable, endlessCanvas), ("asyncLoader", loader), ("endlessId", RouteAssets.EndlessScene),
                ("startButton", startEndless), ("buttonCollider", startEndless.GetComponent<Collider>()));

            var tvCanvas = Ui.Node("EndlessTV", null);
            // The TV is a station 1.5 up, just in front of the player's start.
            var endlessTv = Station<EndlessTV>("EndlessTVScreen", new Vector3(0f, 1.5f, -4f));
            // The TV's rows are spawned from a row template and read the ENDLESS leaderboard.
            Fields.Set(Placeholders.Fill(endlessTv, tvCanvas), ("scrollHandler", Scroller(tvCanvas)), ("leaderboardName", "ENDLESS"),
                ("scrollableContent", Ui.Node("EndlessRows", tvCanvas)), ("screen", Ui.Node("Screen", tvCanvas)),
                ("rowObjectPrefab", RowTemplate<Endless.EndlessRowObject>("EndlessRow")));

            var boardCanvas = Ui.Node("Whiteboard", null);
            // The whiteboard shows the stats manager's numbers.
            var whiteboard = Station<StatsWhiteboard>("StatsWhiteboard", new Vector3(-3f, 1f, 3f));
            Fields.Set(Placeholders.Fill(whiteboard, boardCanvas), ("scrollHandler", Scroller(boardCanvas)));
            // Passing true also finds inactive children, so every object whose name ends in Label
            // is switched on.
            foreach (var label in boardCanvas.GetComponentsInChildren<Transform>(true).Where(t => t.name.EndsWith("Label")))
                label.gameObject.SetActive(true);

            // Only the arcade's canvas is made here; the cabinet itself is made at the end of
            // Build.
            var arcadeCanvas = Ui.Node("Arcade", null);

            // The feedback window sits hidden in the menu and opens the feedback form through the
            // pause menu.
            var micCanvas = Ui.Node("FeedbackWindow", menu, false);
            Ui.Button("FeedbackOpenForm", micCanvas, pauseMenu.OpenFeedbackForm);
            var mic = Station<ComplainmentMic>("ComplainmentMic", new Vector3(-4f, 1f, 0f));
            Fields.Set(Placeholders.Fill(mic, menu), ("feedbackModalWindow", micCanvas));
            // The mic is used without the hand cursor, and Proceed does not end its interaction;
            // the dummy below is set the same way.
            Fields.Set(mic, ("withHanding", false), ("proceedEndsInteraction", false));

            var dummyWindow = Ui.Node("TutorialWindow", menu, false);
            // Starting the tutorial loads build index 1 through the loader.
            Ui.Button("TutorialStart", dummyWindow, () => loader.LoadScene(1));
            var dummy = Station<TutorialDummy>("TutorialDummy", new Vector3(4f, 1f, 0f));
            Fields.Set(Placeholders.Fill(dummy, menu), ("tutorialModalWindow", dummyWindow));
            Fields.Set(dummy, ("withHanding", false), ("proceedEndsInteraction", false));

            // The slot machine is a plain box, not a Station, so it gets no camera, stand point or
            // turn toward the player.
            var slotObject = Placeholders.Box("SlotMachine", null, new Vector3(2f, 1f, -4f), Vector3.one, GameLayers.Interactable);
            var slot = Placeholders.Fill(slotObject.AddComponent<PuttableSlotMachine>());
            // Half the plays win, paying 1 to 20.
            Fields.Set(slot, ("interactCost", SlotMachineCost), ("winChance", 0.5f), ("moneyAmountMinPrize", 1), ("moneyAmountMaxPrize", 20));

            // These six stations share the hub manager socket; the arcade gets it after it is
            // made.
            foreach (var station in new MonoBehaviour[] { routesTable, endlessTable, endlessTv, whiteboard, mic, dummy })
                Fields.Set(station, ("hubManagerSocket", hubSocket));

            // --- wiring ------------------------------------------------------------------------------
            Fields.Set(state, ("regularStateScript", playerController), ("dialogueStateScript", dialogue), ("fightStateScript", fight),
                ("shopStateScript", shop), ("hubObjectStateScript", hubObjectController), ("decoratingStateScript", decorating),
                ("npcInteractionView", npcView), ("hubObjectInteractionView", hubView), ("interactableRaycast", raycast),
                ("legAttack", leg), ("hands", hands));
            // The controls hint is a plain text under the Hud.
            var controlsUi = Ui.Node("Controls", canvas);
            Ui.Text("ControlsText", controlsUi, "Move, Sprint, Look, Interact, Decorate, Pause");
            // Walking at 3 and running at 6; the floor and bus masks come from the Ground and Bus
            // layers.
            Fields.Set(playerController, ("stateController", state), ("moveAction", move), ("cameraController", cameraController),
                ("handsAnimations", handsAnimations), ("walkSpeed", 3f), ("runSpeed", 6f), ("gravity", -9.81f), ("isInLevel", false),
                ("floorMask", (LayerMask)GameLayers.Mask(GameLayers.Ground)), ("controlsUI", controlsUi),
                ("busMask", (LayerMask)GameLayers.Mask(GameLayers.Bus)));
            // The camera controller moves the three virtual cameras, with bobbing amplitude 0.05
            // walking and 0.1 running.
            Fields.Set(cameraController, ("regularVirtualCamera", _regularCam), ("bagVirtualCamera", bagCam), ("freeVirtualCamera", freeCam),
                ("mouseSensitivity", 0.1f), ("mouseAxisCameraAction", look), ("playerController", playerController),
                ("interactableRaycast", raycast), ("walkBobSpeed", 10f), ("walkBobAmount", 0.05f), ("runBobSpeed", 14f),
                ("runBobAmount", 0.1f), ("soundsController", playerSounds), ("handsSway", sway), ("hands", hands), ("leg", legObject));
            // The crosshair and icons belong to the interaction raycast.
            var crosshair = Ui.Image("Crosshair", canvas, Assets.Sprite("Crosshair"));
            var interactImage = Ui.Image("InteractIcon", canvas);
            interactImage.gameObject.SetActive(false);
            var costLabel = Ui.Node("InteractCost", canvas, false);
            var costAnimator = costLabel.AddComponent<Animator>();
            // The cost label plays NotEnoughMoney for 0.5 s, then returns to Idle.
            costAnimator.RegisterTransition("NotEnoughMoney", "NotEnoughMoney", 0.5f, "Idle");
            // The ray reaches 8 units into the Interactable and PuttableItem layers; Aim casts
            // with the same length and layers, so its report matches what the player could use.
            Fields.Set(raycast, ("moneyManagerSocket", Assets.Get<MoneyManagerSocket>()), ("maxDistance", 8), ("crosshair", crosshair),
                ("interactableLayer", (LayerMask)GameLayers.Mask(GameLayers.Interactable, GameLayers.PuttableItem)), ("canvas", canvas),
                ("interactAction", interact), ("typesData", TypeSprites()), ("interactImage", interactImage),
                ("interactProgress", Ui.Image("InteractProgress", canvas)), ("interactCostLabel", costLabel),
                ("interactCostTMP", Ui.Text("InteractCostText", costLabel)), ("interactionCostLabelAnimator", costAnimator),
                ("notEnoughMoneySound", Sound("NotEnoughMoneySound", _player)), ("interactMain", interact), ("interactAdditional", interactAdditional));
            // The hub view moves and turns the player toward a station at speed 5.
            Fields.Set(hubView, ("cameraController", cameraController), ("regularVirtualCam", _regularCam),
                ("transitionMovementSpeed", 5f), ("transitionRotationSpeed", 5f));
            // The hub object controller swaps to the bag camera and uses the shared hand and the
            // Cancel action.
            Fields.Set(hubObjectController, ("regularVirtualCam", _regularCam), ("bagVirtualCam", bagCam), ("bag", bag),
                ("handingUI", Ui.Node("HandingUI", canvas, false)), ("handController", _hand), ("hubManagerSocket", hubSocket),
                ("soundsController", handingSounds), ("cancelInteractionAction", cancel), ("pauseMenu", pauseMenu));
            // The decorating UI and puttables manager are built in Decorating.
            Decorating(decorating, puttables, puttablesSocket, hubSocket, state, raycast, busObject, routes, menu, pauseMenu, interact, cancel);
            // The pause menu gets every state script so it can pause whichever runs, the audio
            // mixer snapshots and the leaderboard panels gathered from the book.
            Fields.Set(pauseMenu, ("dataPersistanceManagerSocket", Assets.Get<DataPersistanceManagerSocket>()), ("pausePanel", pausePanel),
                ("firstItem", resume.gameObject), ("optionsMenu", optionsMenu), ("asyncLoader", loader),
                ("audioMixer", Assets.Get<UnityEngine.Audio.AudioMixer>("Mixer")),
                ("pausedSnapshot", Assets.Get<UnityEngine.Audio.AudioMixerSnapshot>("Paused")),
                ("unpausedSnapshot", Assets.Get<UnityEngine.Audio.AudioMixerSnapshot>("Unpaused")),
                ("underwaterSnapshot", Assets.Get<UnityEngine.Audio.AudioMixerSnapshot>("Underwater")),
                ("pauseAction", pause), ("isHub", true), ("leaderboards", leaderboardsUi.ToArray()),
                ("mainMenuModalWindow", Ui.Node("MainMenuModal", menu, false)), ("hubModalWindow", Ui.Node("HubModal", menu, false)),
                ("restartModalWindow", Ui.Node("RestartModal", menu, false)), ("tutorialWindows", new List<GameObject> { notesFirst, notesSecond }),
                ("decoratingController", decorating), ("fightController", fight), ("dialogueController", dialogue),
                ("hubObjectController", hubObjectController), ("shopController", shop), ("demoSection", Ui.Node("DemoSection", menu, false)));
            // The stats manager reports to the whiteboard.
            Fields.Set(stats, ("statsManagerSocket", Assets.Get<Stats.StatsManagerSocket>()), ("statsWhiteboard", whiteboard));
            // The hub manager gets the stations it drives and the two tutorial note windows.
            Fields.Set(hubManager, ("hubManagerSocket", hubSocket), ("stateController", state), ("pauseMenu", pauseMenu),
                ("proceedAction", proceed), ("routes", routes), ("routesTable", routesTable), ("endlessTable", endlessTable),
                ("endlessTV", endlessTv), ("notesTutorialPanel", notesPanel), ("notesTutorialFirstWindow", notesFirst),
                ("notesTutorialSecondWindow", notesSecond));

            // Sprint and DecoratePanel are not taken by any component as references; they reach
            // the game through the callbacks below.
            Inputs.Action("Sprint", "<Keyboard>/leftShift");
            Inputs.Action("DecoratePanel", "<Keyboard>/c");
            // Each named action calls the given method when it fires.
            _player.AddComponent<PlayerInputEvents>()
                .On("Sprint", playerController.Sprint)
                .On("Proceed", hubObjectController.Proceed)
                .On("DecoratePanel", decorating.ChoosePuttablePanelAction);
            // HubKeys gets its own object; its Start, which renames the puttable buttons, runs
            // with the other Start calls.
            new GameObject("Keyboard").AddComponent<HubKeys>();
            Common.DataPersistanceManager(); // its Start loads the save into the objects above, after their Start
            // The arcade's Start comes after the load, so its start panel shows the saved high score.
            var arcade = Station<ArcadeMachine>("ArcadeMachine", new Vector3(-3f, 1f, -3f));
            // The arcade gets the move and cancel actions and the radio.
            Arcade(arcade, arcadeCanvas, radio, move, cancel);
            // The arcade is the last station to get the hub manager socket.
            Fields.Set(arcade, ("hubManagerSocket", hubSocket));
        }

        /// <summary>The string-table entries the hub looks up (route and puttable names); a LocalizedString shows as "Table/Entry".</summary>
        private static void Texts(Route[] routes)
        {
            // A key is added to the table's shared data only when absent, so tags repeated across
            // routes, and the empty key, are added once.
            void Entry(string table, string key)
            {
                var entries = UnityEngine.Localization.Tables.StringTable.ForName(table).SharedData.Entries;
                if (!entries.Any(e => e.Key == key)) entries.Add(new UnityEngine.Localization.Tables.SharedTableData.SharedTableEntry(key));
            }
            // Each route gives its name, description, day and night feature tags, plus the empty
            // key.
            foreach (var route in routes)
                foreach (var tag in new[] { route.RouteNameTag, route.RouteDescriptionTag, route.RouteFeaturesTag, route.NightRouteFeaturesTag, "" })
                    Entry("Routes", tag);
            // Every puttable's name and description keys go into the PuttableItems table.
            foreach (var p in RouteAssets.Puttables)
            {
                Entry("PuttableItems", p.PuttableNameTag);
                Entry("PuttableItems", p.PuttableDescriptionTag);
            }
            // The Decoration and Upgrade tags match the tags given to the puttables manager in
            // Decorating.
            foreach (var key in new[] { "Decoration", "Upgrade", "" }) Entry("PuttableItems", key);
        }

        /// <summary>
        /// A virtual camera on a child of parent at the given position; higher priority wins in the
        /// brain.
        /// </summary>
        private CinemachineVirtualCamera Vcam(string name, GameObject parent, Vector3 localPosition, int priority)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            var cam = go.AddComponent<CinemachineVirtualCamera>();
            cam.Priority = priority;
            return cam;
        }

        /// <summary>
        /// The clip is looked up by the object's own name, so the name must match a clip.
        /// </summary>
        private static AudioSource Sound(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var source = go.AddComponent<AudioSource>();
            source.clip = Assets.Clip(name, 1f);
            return source;
        }

        /// <summary>
        /// A hub station at position (facing the player's start): box collider on the Interactable layer,
        /// its component first, a virtual camera, a look-at point and the place the player stands.
        /// </summary>
        private static T Station<T>(string name, Vector3 position) where T : MonoBehaviour
        {
            // A one-unit box on the Interactable layer, so the interaction ray can hit it.
            var go = Placeholders.Box(name, null, position, Vector3.one, GameLayers.Interactable);
            // The station faces the world origin, where the player starts: at (3, 1, 3) it looks
            // along (-3, 0, -3).
            go.transform.rotation = Quaternion.LookRotation(new Vector3(-position.x, 0f, -position.z));
            var station = go.AddComponent<T>();
            // Only InteractableHubObject stations get a camera, look-at point and stand point;
            // others, like the radio, keep just the box.
            if (station is InteractableHubObject)
            {
                // A flat unit vector from the station toward the origin.
                var toPlayer = new Vector3(-position.x, 0f, -position.z).normalized;
                var cam = new GameObject(name + "Camera").AddComponent<CinemachineVirtualCamera>();
                cam.Priority = 0;
                // The camera sits 1.2 toward the origin and 0.5 up, looking back at the station:
                // for (3, 1, 3) that is about (2.15, 1.5, 2.15).
                cam.transform.position = position + toPlayer * 1.2f + Vector3.up * 0.5f;
                cam.transform.rotation = Quaternion.LookRotation(-toPlayer);
                var lookAt = new GameObject(name + "LookAt").transform;
                lookAt.position = position;
                var stand = new GameObject(name + "Stand").transform;
                // The stand point is on the ground 1.5 toward the origin: about (1.94, 0, 1.94)
                // for (3, 1, 3).
                stand.position = new Vector3(position.x, 0f, position.z) + toPlayer * 1.5f;
                Fields.Set(station, ("interactVirtualCamera", cam), ("lookAtLevel", lookAt), ("standLocation", stand));
            }
            return station;
        }

        /// <summary>A 3D button pressed with the hand cursor (press then release Interact over it).</summary>
        private static Button3D Button3D(string name, GameObject parent, Vector3 localPosition, InputActionReference interact)
        {
            // A flat 0.4 by 0.2 by 0.4 box on the Interactable layer, so the button's own ray,
            // masked to that layer, can find it.
            var go = Placeholders.Box(name, parent, localPosition, new Vector3(0.4f, 0.2f, 0.4f), GameLayers.Interactable);
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { Assets.Material("Button3D") };
            var animator = go.AddComponent<Animator>();
            var button = go.AddComponent<Button3D>();
            // The object cast pins the tuple's element type so this tuple and the later ones fit
            // one parameter array.
            Fields.Set<Button3D>(button, ("layerMask", (object)(LayerMask)GameLayers.Mask(GameLayers.Interactable)), ("maxDistance", 10f), ("animator", animator),
                ("disabledColor", Color.gray), ("regularColor", Color.white), ("hoverColor", Color.green), ("holdColor", Color.green),
                ("interactionMainControl", interact));
            return button;
        }

        private static WorldCanvasScrollHandler Scroller(GameObject canvas)
        {
            // Each call makes a new Scroll node with its own ScrollRect and a new Scroll action
            // reference.
            var scroll = Ui.Node("Scroll", canvas).AddComponent<UnityEngine.UI.ScrollRect>();
            var handler = scroll.gameObject.AddComponent<WorldCanvasScrollHandler>();
            // The handler starts disabled.
            handler.enabled = false;
            return Fields.Set(handler, ("scrollRect", scroll), ("scrollAction", A("Scroll", "<Mouse>/scroll")));
        }

        private static GameObject RowTemplate<T>(string name) where T : MonoBehaviour
        {
            // The row template carries a RectTransform so its instances can sit in UI layouts.
            var row = EngineHost.NewPrefab(name);
            row.AddComponent<RectTransform>();
            Placeholders.Fill(row.AddComponent<T>());
            return row;
        }

        /// <summary>The route book: one page per route (a template the book instantiates) with day and night start buttons.</summary>
        private RoutesBook RoutesBook(GameObject canvas, AsyncLoader loader, InputActionReference interact, List<GameObject> leaderboardsUi, Route[] routes)
        {
            // The book object stands just above the routes table at (3, 1.2, 3).
            var bookObject = new GameObject("RoutesBookObject");
            bookObject.transform.position = new Vector3(3f, 1.2f, 3f);
            var book = bookObject.AddComponent<RoutesBook>();
            var bookAnimator = bookObject.AddComponent<Animator>();
            // The book's canvas is placed toward the origin from the book and turned diagonally to
            // face it.
            canvas.transform.position = new Vector3(2.6f, 1.6f, 2.6f);
            canvas.transform.rotation = Quaternion.LookRotation(new Vector3(-1f, 0f, -1f));
            var pages = Ui.Node("Pages", canvas);

            // Page template: the flip triggers play 0.5 s states; unfolding ends with the event the book waits for.
            var page = EngineHost.NewPrefab("RoutePage");
            // The page component gets the animator and the two start buttons below.
            var pageComponent = page.AddComponent<RoutePage>();
            var pageAnimator = page.AddComponent<Animator>();
            // Each of the three triggers leads to its own 0.5 s state.
            pageAnimator.RegisterTransition("FoldToRight", "FoldedRight", 0.5f);
            pageAnimator.RegisterTransition("FoldToLeft", "FoldedLeft", 0.5f);
            pageAnimator.RegisterTransition("Unfold", "Unfolded", 0.5f);
            // Unfolded raises Unfolded at its start, turning the page's colliders back on through
            // PageFold, and UnsetAnimationIsPlaying at its end 0.5 s later.
            pageAnimator.RegisterEvent("Unfolded", 0.5f, "UnsetAnimationIsPlaying");
            pageAnimator.RegisterEvent("Unfolded", 0f, "Unfolded");
            // Both folded states raise Folded at their start, switching the page's colliders off.
            pageAnimator.RegisterEvent("FoldedRight", 0f, "Folded");
            pageAnimator.RegisterEvent("FoldedLeft", 0f, "Folded");
            // PageFold receives those animation events.
            page.AddComponent<PageFold>();
            Fields.Set(pageComponent, ("animator", pageAnimator));
            Placeholders.Fill(pageComponent);
            // Day start on the left, night on the right, 0.3 from the page centre.
            var start = Button3D("StartRoute", page, new Vector3(-0.3f, 0f, 0f), interact);
            var startNight = Button3D("StartNightRoute", page, new Vector3(0.3f, 0f, 0f), interact);
            start.enabled = startNight.enabled = false;
            // The locked panels and the night note start active.
            Fields.Set(pageComponent, ("localizationManagerSocket", Assets.Get<Localization.LocalizationManagerSocket>()),
                ("startRouteButton", start), ("startNightRouteButton", startNight), ("routeLockedPanel", Child(page, "RouteLocked", true)),
                ("nightRouteLockedPanel", Child(page, "NightRouteLocked", true)), ("nightRouteLockedNote", Child(page, "NightRouteLockedNote", true)));

            // One leaderboard per route, named from its route type in capitals: type Beach gives
            // ROUTE_BEACH and ROUTE_BEACH_NIGHT.
            var leaderboards = new List<RouteLeaderboard>();
            foreach (var route in routes)
            {
                // Each board starts hidden; its object also goes to the pause menu.
                var boardObject = Ui.Node("Leaderboard" + route.RouteType, canvas, false);
                var board = Placeholders.Fill(boardObject.AddComponent<RouteLeaderboard>());
                var bar = Ui.Node("Scrollbar", boardObject).AddComponent<SelectableScrollbar>();
                Fields.Set(board, ("route", route), ("regularLeaderboardName", "ROUTE_" + route.RouteType.ToString().ToUpperInvariant()),
                    ("nightLeaderboardName", "ROUTE_" + route.RouteType.ToString().ToUpperInvariant() + "_NIGHT"), ("scrollbar", bar),
                    ("scrollableContent", Ui.Node("Rows", boardObject)), ("regularLeaderboard", Ui.Node("DayRows", boardObject)),
                    ("nightLeaderboard", Ui.Node("NightRows", boardObject)),
                    ("rowObjectPrefab", RowTemplate<RouteLeaderboardRowObject>("RouteRow")));
                leaderboards.Add(board);
                leaderboardsUi.Add(boardObject);
            }
            // The book flips pages with A and D, shows the leaderboard with Tab, and spawns one
            // page per route under Pages.
            Fields.Set(Placeholders.Fill(book, canvas), ("animator", bookAnimator), ("asyncLoader", loader),
                ("flipPageLeftAction", A("FlipLeft", "<Keyboard>/a")), ("flipPageRightAction", A("FlipRight", "<Keyboard>/d")),
                ("routePagePrefab", page), ("pageSpawnLocation", pages.transform), ("leaderboards", leaderboards),
                ("showLeaderboardAction", A("Leaderboard", "<Keyboard>/tab")), ("handController", _hand));
            return book;
        }

        /// <summary>
        /// A bare child object that starts active or inactive as asked.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, bool active)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>The cabinet's screen (400 x 600): road, trolleybus at the bottom, passengers in the side lanes, cars in the middle one.</summary>
        private static void Arcade(ArcadeMachine arcade, GameObject canvas, Radio radio, InputActionReference move, InputActionReference cancel)
        {
            // A UI node with the given size and anchored position.
            RectTransform Rect(string name, GameObject parent, Vector2 size, Vector2 at, bool active = true)
            {
                var r = (RectTransform)Ui.Node(name, parent, active).transform;
                r.sizeDelta = size;
                r.anchoredPosition = at;
                return r;
            }
            // The cabinet screen is 400 by 600, centred on its canvas.
            var screen = Rect("ArcadeScreen", canvas, new Vector2(400f, 600f), Vector2.zero);
            // The road is twice the screen's height and set 300 up, leaving room to scroll down.
            var road = Rect("Road", screen.gameObject, new Vector2(400f, 1200f), new Vector2(0f, 300f));
            var area = Rect("TrolleybusArea", screen.gameObject, new Vector2(400f, 600f), Vector2.zero);
            var objects = Rect("ArcadeObjects", screen.gameObject, new Vector2(400f, 600f), Vector2.zero);
            // The trolleybus is 60 by 100, placed 200 below the screen's centre.
            var trolleybus = Rect("Trolleybus", screen.gameObject, new Vector2(60f, 100f), new Vector2(0f, -200f));
            var start = Rect("StartGamePanel", screen.gameObject, new Vector2(400f, 600f), Vector2.zero);
            Ui.Text("StartGameText", start.gameObject, "Press any key");
            // The game over panel starts hidden; the start panel shows.
            var over = Rect("GameOverPanel", screen.gameObject, new Vector2(400f, 600f), Vector2.zero, false);
            // Spawn points sit 350 up, above the screen's 300 half-height, so objects appear off
            // screen.
            Transform Spot(string name, float x) => Rect(name, screen.gameObject, new Vector2(10f, 10f), new Vector2(x, 350f));
            // A prefab with only a sized RectTransform, used for passengers and cars.
            GameObject Template(string name, Vector2 size)
            {
                var t = EngineHost.NewPrefab(name);
                t.AddComponent<RectTransform>().sizeDelta = size;
                return t;
            }
            // Score goes up 1 every 0.1 s and 100 per passenger. Road speed starts at 200, rises
            // by 10 up to 600; passenger spawning goes from every 1 s down to 0.3 s, and car
            // spawning from every 1.5 s down to 0.5 s, each by 0.05.
            Placeholders.Fill(Fields.Set(arcade, ("localizationManagerSocket", Assets.Get<Localization.LocalizationManagerSocket>()),
                ("dataPersistanceManagerSocket", Assets.Get<DataPersistanceManagerSocket>()), ("trolleybusMoveRectTransform", area),
                ("objectsParentRectTransform", objects), ("canvasRectTransform", screen), ("scoreTMP", Ui.Text("Score", screen.gameObject, "0")),
                ("idleScoreAmount", 1), ("idleScoreInterval", 0.1f), ("passengerCollectScoreAmount", 100), ("initialRoadMoveSpeed", 200f),
                ("maxRoadMoveSpeed", 600f), ("roadMoveSpeedIncrement", 10f), ("roadObj", road.gameObject), ("moveTrolleybusSpeed", 400f),
                ("trolleybusObj", trolleybus.gameObject), ("moveTrolleybusAction", move), ("passengerPrefab", Template("ArcadePassenger", new Vector2(40f, 40f))),
                ("passengerSpawnLocations", new[] { Spot("PassengerLaneLeft", -120f), Spot("PassengerLaneRight", 120f) }),
                ("initialPassengerSpawnInterval", 1f), ("passengerSpawnIntervalDecrement", 0.05f), ("minPassengerSpawnInterval", 0.3f),
                ("carPrefab", Template("ArcadeCar", new Vector2(60f, 100f))), ("carMinSpeedIncrease", 0f), ("carMaxSpeedIncrease", 50f),
                ("carSpawnLocations", new[] { Spot("CarLane", 0f) }), ("initialCarSpawnInterval", 1.5f), ("carSpawnIntervalDecrement", 0.05f),
                ("minCarSpawnInterval", 0.5f), ("startGamePanel", start.gameObject), ("gameOverPanel", over.gameObject),
                ("gameOverScoreTMP", TemplateText("GameOverScore", over.gameObject, "Score {0}")), ("gameOverHighscoreTMP", TemplateText("GameOverHighscore", over.gameObject, "High score {0}")),
                ("startGameHighscoreTMP", TemplateText("StartGameHighscore", start.gameObject, "High score {0}")), ("cancelInteractionAction", cancel), ("radio", radio),
                ("withHanding", false), ("proceedEndsInteraction", false)), screen.gameObject);
        }

        /// <summary>A text whose localized template ("Score {0}") is put back each time it is shown, as its localized-string component does.</summary>
        private static TMPro.TMP_Text TemplateText(string name, GameObject parent, string template)
        {
            // The text starts with its template, e.g. "Score {0}".
            var text = Ui.Text(name, parent, template);
            // The component puts the template back each time the text is enabled.
            text.gameObject.AddComponent<LocalizedTemplate>().Template = template;
            return text;
        }

        private static void Decorating(DecoratingController decorating, PuttablesManager puttables, PuttablesManagerSocket socket, HubManagerSocket hubSocket,
            StateController state, InteractableRaycast raycast, GameObject bus, Route[] routes, GameObject menu, PauseMenu pauseMenu,
            InputActionReference interact, InputActionReference cancel)
        {
            // The decorating panel starts hidden, with day and night route columns.
            var panel = Ui.Node("DecoratingPanel", menu, false);
            var scrollbar = Ui.Node("DecoratingScrollbar", panel).AddComponent<SelectableScrollbar>();
            var dayRoutes = Ui.Node("DayRoutes", panel);
            var nightRoutes = Ui.Node("NightRoutes", panel);
            var preview = Ui.Node("PuttablePreview", menu, false);
            var upgradesLabel = Ui.Node("UpgradesAmount", menu);
            var upgradesText = Ui.Text("UpgradesAmountText", upgradesLabel);
            var upgradesPanelText = Ui.Text("UpgradesAmountPanelText", panel);
            // The decorating sounds sit on the player with the decorating controller.
            var sounds = Placeholders.Fill(decorating.gameObject.AddComponent<DecoratingSounds>());
            // The decorating controller also gets the shared Cancel action and the pause menu.
            Fields.Set(Placeholders.Fill(decorating, menu), ("puttablesManagerSocket", socket), ("choosePuttablePanel", panel),
                ("upgradesAmountLabel", upgradesLabel), ("choosePuttableScrollbar", scrollbar), ("choosePuttablePreviewPanel", preview),
                ("soundsController", sounds), ("cancelInteractionAction", cancel), ("pauseMenu", pauseMenu),
                ("scrollRect", panel.AddComponent<UnityEngine.UI.ScrollRect>()));
            ((GameObject)Fields.Get(decorating, "regularDecoratingUI")).SetActive(true);

            // Route column template: six buttons, E..S; each button spawns its puttable's ghost.
            var column = EngineHost.NewPrefab("RoutePuttables");
            // The column template is a UI prefab, which the puttables manager instantiates.
            column.AddComponent<RectTransform>();
            var columnUi = column.AddComponent<RoutePuttablesUI>();
            Fields.Set(columnUi, ("localizationManagerSocket", Assets.Get<Localization.LocalizationManagerSocket>()));
            Placeholders.Fill(columnUi, column);
            // Each grade gets a button, initially not interactable, assigned to a field named by
            // its lowercase first letter: grade E goes to ePuttableUI.
            foreach (var grade in RouteAssets.Grades)
            {
                var node = Ui.Node("Puttable" + grade, column);
                var button = node.AddComponent<UnityEngine.UI.Button>();
                button.interactable = false;
                var ui = node.AddComponent<PuttableUI>();
                Fields.Set(Placeholders.Fill(ui, node), ("puttablesManagerSocket", socket), ("puttableButton", button));
                // The field name is built from the grade, so only grades whose initial letters
                // match field names can be set.
                Fields.Set(columnUi, (char.ToLowerInvariant(grade[0]) + "PuttableUI", ui));
            }
            var slots = new List<ActivePuttableUpgradeUI>();
            // UpgradeSlot1..3, each with a remove button that calls its own RemovePuttable.
            for (int i = 0; i < UpgradesLimit; i++)
            {
                var slot = Ui.Node("UpgradeSlot" + (i + 1), menu).AddComponent<ActivePuttableUpgradeUI>();
                // The remove button is built under the slot it belongs to.
                Fields.Set(slot, ("removePuttableButton", Ui.Button("RemoveUpgrade" + (i + 1), slot.gameObject, slot.RemovePuttable)));
                slots.Add(Placeholders.Fill(slot, menu));
            }
            // The id of the route's first puttable ending in "-" plus the grade, e.g. "-E"; First
            // throws when a route has none.
            string Id(RouteType t, string g) => RouteAssets.Of(t).PuttableDatas.First(p => p.Id.EndsWith("-" + g)).Id;
            // The puttables manager gets B to decorate, right mouse to cancel putting, R to rotate
            // at 90 per second, and the three item groups.
            Fields.Set(Placeholders.Fill(puttables, menu), ("puttablesManagerSocket", socket), ("hubManagerSocket", hubSocket),
                ("stateController", state), ("interactableRaycast", raycast), ("isHub", true), ("busObject", bus), ("routes", routes),
                ("activateDecoratingStateAction", A("Decorate", "<Keyboard>/b")), ("cancelPuttinAction", A("CancelPutting", "<Mouse>/rightButton")),
                ("rotatePuttableAction", A("Rotate", "<Keyboard>/r")), ("choosePuttablePanel", panel), ("choosePuttableContentRectTransform", (RectTransform)panel.transform),
                ("choosePuttablePreviewPanel", preview), ("choosePuttableRegularRoutes", dayRoutes.transform), ("choosePuttableNightRoutes", nightRoutes.transform),
                ("routePuttablesLocation", dayRoutes.transform), ("routePuttablesUIPrefab", columnUi), ("rotateSpeed", 90f),
                ("interactionMainControl", interact), ("upgradesLimit", UpgradesLimit), ("upgradesAmountTMP", upgradesText),
                ("upgradesAmountTMPPanel", upgradesPanelText), ("activePuttablesUpgradesUIs", slots),
                ("sovietItemsDatas", new[] { RouteAssets.Puttable(Id(RouteType.Suburbs, "E")), RouteAssets.Puttable(Id(RouteType.Countryside, "E")) }),
                ("otherGamesItemsDatas", new[] { RouteAssets.Puttable(Id(RouteType.Beach, "E")), RouteAssets.Puttable(Id(RouteType.Space, "E")) }),
                ("momPaintingsItemsDatas", new[] { RouteAssets.Puttable(Id(RouteType.Prehistoric, "E")), RouteAssets.Puttable(Id(RouteType.Underwater, "E")) }),
                ("decorationTag", "Decoration"), ("upgradeTag", "Upgrade"));
        }

        /// <summary>The interaction icon table: hub stations (by their base type), puttables, the radio, the slot machine, the door button.</summary>
        private static TypeSprite[] TypeSprites()
        {
            // Each entry is a template with a component of type T, an icon named after it, and the
            // outline on.
            TypeSprite Entry<T>(string name, bool useBase = false) where T : MonoBehaviour
            {
                var template = EngineHost.NewPrefab(name + "Type");
                template.AddComponent<T>();
                return new TypeSprite { ObjectPrefab = template, InteractSprite = Assets.Sprite(name + "Icon"), EnableOutline = true, UseBaseType = useBase };
            }
            // Only the hub-object entry uses base type matching, so it covers all the stations
            // derived from it and not just RoutesTable.
            return new[]
            {
                Entry<RoutesTable>("HubObject", true), Entry<PuttableItem>("Puttable"), Entry<Radio>("Radio"),
                Entry<PuttableSlotMachine>("SlotMachine"), Entry<DoorButton>("DoorButton"), Entry<Generator>("Generator"),
            };
        }

        /// <summary>
        /// While the hand cursor is up, points it at the named object (a 3D button); otherwise turns the
        /// player's body and head camera to it. Reports what the interaction ray then hits.
        /// </summary>
        public override string Aim(string target)
        {
            // Matching is exact by name; an object with an enabled collider is preferred, since
            // that is what the ray can hit.
            var named = EngineHost.SceneObjects().Where(o => o.name == target).ToList();
            var go = named.FirstOrDefault(o => o.GetComponent<Collider>() is Collider c && c.enabled) ?? named.FirstOrDefault();
            if (go == null) return "no active object " + target;
            var camera = _camera.GetComponent<Camera>();
            // While the hand is up, the view is left as it is and only the hand moves.
            if (_hand != null && _hand.enabled)
            {
                // The screen point is null when the object is behind the camera.
                var point = View.ScreenPoint(camera, go.transform.position);
                if (point == null) return target + " is behind the view";
                // The smoothing coroutine is run to the end at once with duration 0, so the hand
                // is in place before this returns.
                var move = _hand.SetCursorPositionSmoothly(point.Value, 0f);
                while (move.MoveNext()) { }
                return "hand at " + target;
            }
            // Yaw and pitch are taken from the regular camera, which sets the view's eye point.
            var (yaw, pitch) = View.LookAngles(_regularCam.transform.position, go.transform.position);
            // Yaw turns the whole body and pitch only the head camera.
            _player.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            _regularCam.transform.localEulerAngles = new Vector3(pitch, 0f, 0f);
            // The controller's own pitch is set too, so the next Look input starts from the new
            // angle.
            Fields.Set(_player.GetComponent<CameraController>(), ("_cameraPitch", pitch));
            EngineHost.Step(2); // the brain puts the camera there after the first frame's LateUpdate
            // The same 8-unit reach and layers as the interaction raycast.
            var hits = Physics.RaycastAll(camera.transform.position, camera.transform.forward, 8f,
                GameLayers.Mask(GameLayers.Interactable, GameLayers.PuttableItem));
            // The closest hit names what the player can now interact with.
            var nearest = hits.OrderBy(h => h.distance).Select(h => h.collider.name).FirstOrDefault();
            var p = _player.transform.position;
            // The player's position and state are reported too.
            return "looking at " + (nearest ?? "nothing") + " (aimed at " + target + "; player at " + p.x.ToString("0.0") + " " + p.z.ToString("0.0")
                   + ", " + _player.GetComponent<StateController>().CurrentState + ")";
        }
    }

    /// <summary>Puts a text's localized template back when it is shown (the game then fills in its numbers).</summary>
    public class LocalizedTemplate : MonoBehaviour
    {
        /// <summary>
        /// The text put back on each enable.
        /// </summary>
        public string Template;
        /// <summary>
        /// Runs whenever the object becomes active, before the game writes its numbers into the
        /// template.
        /// </summary>
        private void OnEnable() => GetComponent<TMPro.TMP_Text>().text = Template;
    }

    /// <summary>A route page's turn as its clips show it: a folded page's buttons are out of reach of the hand's ray.</summary>
    public class PageFold : MonoBehaviour
    {
        /// <summary>
        /// Switches off the page's colliders, inactive children included, so a folded page cannot
        /// be pressed.
        /// </summary>
        private void Folded() { foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = false; }
        /// <summary>
        /// Switches the same colliders back on.
        /// </summary>
        private void Unfolded() { foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = true; }
    }

    /// <summary>
    /// The keyboard's part the actions don't cover. Escape is both Cancel and Pause: the pause press
    /// follows at the next frame's start, after the cancel handlers (the stations wait for the pause
    /// handling). A press typed between frames is seen by the next frame, as the engine handles input
    /// events at the start of a frame: that frame's WasPerformedThisFrame/triggered are true for it,
    /// and a key press sets the legacy Input.anyKeyDown (the arcade's start key) for that frame.
    /// </summary>
    public class HubKeys : MonoBehaviour
    {
        /// <summary>
        /// Actions performed between frames, held until the next frame starts.
        /// </summary>
        private readonly System.Collections.Generic.List<InputAction> _pending = new System.Collections.Generic.List<InputAction>();
        /// <summary>
        /// _inFrame is true from BeforeFrame to AfterLateUpdate; the other two flags carry a
        /// keyboard press and an escape press into the next frame.
        /// </summary>
        private bool _inFrame, _keyPending, _pausePending;

        /// <summary>
        /// These hooks are subscribed in Awake and dropped in OnDestroy.
        /// </summary>
        private void Awake()
        {
            InputSystem.onActionChange += OnChange;
            EngineHost.BeforeFrame += FrameStart;
            EngineHost.AfterLateUpdate += FrameEnd;
        }

        private void Start()
        {
            // Each Cancel press schedules one Pause press for the next frame start.
            Inputs.Action("Cancel").performed += _ => _pausePending = true;
            // The decorating panel's buttons, named by the puttable they take ("Puttable_suburbs-day-E"),
            // and their click (the prefab's persistent call) on each instance the puttables manager made.
            foreach (var ui in FindObjectsOfType<PuttableUI>(true))
            {
                // The buttons are renamed "Puttable_" plus the data id, e.g.
                // "Puttable_suburbs-day-E", so the click command can find them.
                ui.gameObject.name = "Puttable_" + ui.DataId;
                // The click listener is added here on each instance so a click spawns that
                // button's puttable.
                ui.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.SpawnPuttable);
            }
        }

        /// <summary>
        /// Only performances outside a frame are queued; inside a frame the action already counts
        /// as performed in that frame.
        /// </summary>
        private void OnChange(object action, InputActionChange change)
        {
            if (change != InputActionChange.ActionPerformed || _inFrame) return;
            _pending.Add((InputAction)action);
            // Only a press from the keyboard sets the legacy any-key flag.
            if (((InputAction)action).activeControl?.device is Keyboard) _keyPending = true;
        }

        private void FrameStart()
        {
            // The pause press comes first in the frame, after the cancel handlers of the earlier
            // frame.
            if (_pausePending)
            {
                _pausePending = false;
                var pause = Inputs.Find("Pause");
                // Press then release in a row gives Pause one full press.
                pause.SimulatePress();
                pause.SimulateRelease();
            }
            _inFrame = true;
            // Each queued action is stamped with this frame's number, so WasPerformedThisFrame and
            // triggered are true for it this frame.
            foreach (var action in _pending) Fields.Set(action, ("_performedFrame", Time.frameCount));
            _pending.Clear();
            // The any-key flag holds for this frame only and is cleared at its end.
            Input.anyKeyDown = _keyPending;
            _keyPending = false;
        }

        /// <summary>
        /// Ends the frame window and clears the any-key flag.
        /// </summary>
        private void FrameEnd()
        {
            _inFrame = false;
            Input.anyKeyDown = false;
        }

        /// <summary>
        /// Unsubscribes all hooks and clears the flag, so no handler outlives the object.
        /// </summary>
        private void OnDestroy()
        {
            InputSystem.onActionChange -= OnChange;
            EngineHost.BeforeFrame -= FrameStart;
            EngineHost.AfterLateUpdate -= FrameEnd;
            Input.anyKeyDown = false;
        }
    }
}
