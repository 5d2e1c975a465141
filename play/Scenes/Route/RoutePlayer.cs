// Host, route scenes: the player inside the bus — body (CharacterController), camera with its
// brain and the regular, bag and free virtual cameras, the interaction raycast, the state
// controller with the dialogue, fight, shop (and unused hub) states, the leg, the hand-held
// things in view (bag with its pockets, pouch, ticket roll, POS) and the PlayerInput wiring.
using System.Collections.Generic;
using Bag;
using Cinemachine;
using Decorating;
using Fight;
using Handing;
using Handing.Dialogue;
using Handing.Shop;
using Hub;
using Passengers;
using Passengers.Items.Card;
using Player;
using Player.Leg;
using Shopkeepers;
using StateControl;
using Tickets;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils.OutlinedObject;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>
        /// Builds the first-person player inside the bus and connects its parts: a
        /// CharacterController body, a Cinemachine camera rig, the kicking leg, the things held in
        /// view while handing, and the scripts that move, look, interact and switch states.
        /// BuildPlayer creates objects before the scripts that receive them, so dialogue, shop and
        /// the state controller all get the same bag, ticket roll, POS and pouch. The results stay
        /// in the fields below, which WireManagers later passes to the managers. The method reads
        /// _bus, _busUnit, _generator and Options, so the world has to exist first, and it ends by
        /// routing input actions to their handlers.
        /// </summary>
        private GameObject _player;
        private Camera _camera;
        private StateController _stateController;
        private InteractableRaycast _raycast;
        private CameraController _cameraController;
        private DialogueController _dialogue;
        private FightController _fight;
        private ShopController _shop;
        private HandController _hand;
        private BagUnit _bag;
        private KuliokUnit _kuliok;
        private TicketRoll _ticketRoll;
        private POS _pos;
        /// <summary>
        /// The same pocket components the bag receives as an array, one per BillValues entry and in
        /// that order.
        /// </summary>
        private readonly List<BagPocket> _pockets = new List<BagPocket>();

        /// <summary>Something the hand can point at: a trigger on the handing layer, outlined while the hand is over it.</summary>
        private static Outline Hoverable(GameObject go, Vector3 size)
        {
            // The layer is set before the hover script, and the hover mask is exactly that handing
            // layer with a 20 unit reach; the outline starts switched off.
            go.layer = RouteLayers.Handing;
            RouteSupport.Box(go, Vector3.zero, size, true);
            var outline = go.AddComponent<Outline>();
            outline.enabled = false;
            Fields.Set(go.AddComponent<OutlineOnMouseOver>(), ("outline", outline), ("layerMask", (LayerMask)(1 << RouteLayers.Handing)), ("maxDistance", 20f));
            return outline;
        }

        /// <summary>
        /// Order inside matters: the leg, bag, hands and cameras must exist before the scripts that
        /// receive them, and the input handlers are hooked up last, once every target component
        /// exists.
        /// </summary>
        private void BuildPlayer()
        {
            _player = RouteSupport.Node("Player", _bus, new Vector3(0f, 0f, 0f), GameLayers.Player);
            var body = _player.AddComponent<CharacterController>();
            // The body is centred 0.9 up with a height of 1.8, so it spans from the feet at 0 to
            // 1.8; the camera objects sit at 1.7, just under the top of that capsule.
            body.center = new Vector3(0f, 0.9f, 0f);
            body.radius = 0.3f;
            body.height = 1.8f;
            // Tagged MainCamera so Unity's Camera.main returns it; the CinemachineBrain on it
            // follows whichever active virtual camera has the highest priority.
            var cameraGo = RouteSupport.Node("MainCamera", _player, new Vector3(0f, 1.7f, 0f));
            cameraGo.tag = "MainCamera";
            _camera = cameraGo.AddComponent<Camera>();
            cameraGo.AddComponent<CinemachineBrain>();
            // The regular camera starts in charge with priority 1 over the bag and free cameras at
            // 0. The bag camera is pitched 50 degrees down, and the free camera also starts
            // inactive. CameraController gets all three.
            var regularCam = RouteSupport.Node("RegularCamera", _player, new Vector3(0f, 1.7f, 0f)).AddComponent<CinemachineVirtualCamera>();
            regularCam.Priority = 1;
            RouteSupport.Node("Noise", regularCam.gameObject, Vector3.zero).AddComponent<CinemachineBasicMultiChannelPerlin>();
            var bagCam = RouteSupport.Node("BagCamera", _player, new Vector3(0f, 1.7f, 0f)).AddComponent<CinemachineVirtualCamera>();
            bagCam.transform.localEulerAngles = new Vector3(50f, 0f, 0f);
            bagCam.Priority = 0;
            var freeCam = RouteSupport.Node("FreeCamera", _player, new Vector3(0f, 1.7f, 0f)).AddComponent<CinemachineVirtualCamera>();
            freeCam.Priority = 0;
            freeCam.gameObject.SetActive(false);

            // The hands sit ahead of and below the camera. Sway reads the same Look action (mouse
            // delta) that CameraController uses, with a smoothness of 5.
            var hands = RouteSupport.Node("Hands", _player, new Vector3(0f, 1.4f, 0.3f));
            var handsAnimations = hands.AddComponent<HandsAnimations>();
            var sway = hands.AddComponent<Sway>();
            Fields.Set(sway, ("lookAction", Inputs.Ref("Look", "<Mouse>/delta")), ("smoothness", 5f));
            var sounds = RouteSupport.Node("PlayerSounds", _player, Vector3.zero).AddComponent<PlayerSounds>();
            // Pitch varies between 0.9 and 1.1. A kick that hits plays at pitch 1 with 1.5 times
            // the volume; one that misses plays at pitch 1.2.
            Fields.Set(sounds, ("minPitch", 0.9f), ("maxPitch", 1.1f), ("legHasHitPitch", 1f), ("legHasNotHitPitch", 1.2f), ("legHasHitVolumeMultiplier", 1.5f));
            var leg = RouteSupport.Node("Leg", _player, new Vector3(0.2f, 0.8f, 0.3f), 0); // the kick reaches the people the body passes through
            // The kick clip: the attack starts, lands and ends by animation events.
            var legAnimator = leg.AddComponent<Animator>();
            // The Attack trigger leads into a 0.5 second Kick that returns to Empty. The four
            // events fall inside that half second: attacking from 0.05, impact at 0.25, attacking
            // off at 0.45 and the end at exactly 0.5. Changing the clip length means moving these
            // times with it.
            legAnimator.RegisterTransition("Attack", "Kick", 0.5f, "Empty");
            legAnimator.RegisterState("Empty", 1f);
            legAnimator.RegisterEvent("Kick", 0.05f, "SetIsAttacking");
            legAnimator.RegisterEvent("Kick", 0.25f, "OnImpact");
            legAnimator.RegisterEvent("Kick", 0.45f, "UnsetIsAttacking");
            legAnimator.RegisterEvent("Kick", 0.5f, "OnAnimationEnd");
            // A trigger box one unit deep that reaches 0.5 ahead of the leg.
            var legCollider = RouteSupport.Box(leg, new Vector3(0f, 0f, 0.5f), new Vector3(0.4f, 0.6f, 1f), true);
            // The kinematic, gravity-free rigidbody lets the trigger report contacts without
            // physics moving the leg.
            var legBody = leg.AddComponent<Rigidbody>();
            legBody.isKinematic = true;
            legBody.useGravity = false;
            // A disabled collider reports no contacts, so the box stays off until an attack;
            // LegAttack receives it as attackCollider.
            legCollider.enabled = false;
            var legAttack = leg.AddComponent<LegAttack>();
            // The shared LegLevelStrategy asset is tuned first and then fetched again by the same
            // name for LegAttack. Kicks use the interactable layer as their mask, the layer
            // NpcBody puts every person template on.
            Fields.Set(Assets.Get<Handing.Shop.SellableItems.LegUpgrade.LegLevelStrategy>("LegLevelStrategy"), ("knockPower", 3f), ("hitShakeMultiplier", 1.5f),
                ("inspectorDamageMultiplier", 1f), ("inspectorStunMultiplier", 1f));
            Fields.Set(legAttack, ("levelStrategy", Assets.Get<Handing.Shop.SellableItems.LegUpgrade.LegLevelStrategy>("LegLevelStrategy")), ("attackCollider", legCollider), ("attackableMask", (LayerMask)(1 << GameLayers.Interactable)), ("playerSounds", sounds));

            // Things in view while handing: the bag (pockets, one per bill), the pouch, the ticket roll and the POS.
            var bagGo = RouteSupport.Node("Bag", _player, new Vector3(0f, 0.9f, 0.7f), RouteLayers.Handing);
            // The bag's own box starts disabled. Its hover uses the same handing mask and 20 unit
            // reach as Hoverable but is built inline here.
            var bagBox = RouteSupport.Box(bagGo, Vector3.zero, new Vector3(0.7f, 0.15f, 0.35f), true);
            bagBox.enabled = false;
            var bagOutline = bagGo.AddComponent<Outline>();
            bagOutline.enabled = false;
            var bagHover = bagGo.AddComponent<OutlineOnMouseOver>();
            Fields.Set(bagHover, ("outline", bagOutline), ("layerMask", (LayerMask)(1 << RouteLayers.Handing)), ("maxDistance", 20f));
            _bag = bagGo.AddComponent<BagUnit>();
            var pockets = new List<BagPocket>();
            // One pocket per BillValues entry, spaced 0.12 apart starting at x = -0.3; the third
            // pocket (i = 2) sits at -0.3 + 0.24 = -0.06. Each pocket reads back the BoxCollider
            // that Hoverable added, so Hoverable must run before that lookup.
            for (int i = 0; i < BillValues.Length; i++)
            {
                var pocketGo = RouteSupport.Node("Pocket" + BillValues[i], bagGo, new Vector3(-0.3f + 0.12f * i, 0.1f, 0f));
                var outline = Hoverable(pocketGo, new Vector3(0.1f, 0.05f, 0.2f));
                var pocket = pocketGo.AddComponent<BagPocket>();
                Fields.Set(pocket, ("bag", _bag), ("bill", Bill(BillValues[i])), ("col", pocketGo.GetComponent<BoxCollider>()), ("outline", outline),
                    ("amountTMP", Ui.Text("Amount", pocketGo)), ("billObjects", new GameObject[0]), ("interactionMainControl", Inputs.Ref("Interact")));
                pockets.Add(pocket);
            }
            _pockets.AddRange(pockets);
            // The bag gets the pockets in BillValues order, along with its disabled box, its hover
            // script and a newly added MeshRenderer.
            Fields.Set(_bag, ("pockets", pockets.ToArray()), ("boxCollider", bagBox), ("outlineOnMouseOver", bagHover), ("bagRenderer", bagGo.AddComponent<MeshRenderer>()));
            // Deactivated after wiring, so the bag and every pocket under it stay hidden until
            // something turns the object back on.
            bagGo.SetActive(false);

            // The pouch, ticket roll and POS all follow the Hoverable pattern, each taking its col
            // from the BoxCollider Hoverable added.
            var kuliokGo = RouteSupport.Node("Pouch", _player, new Vector3(0.25f, 1.25f, 0.7f));
            var kuliokOutline = Hoverable(kuliokGo, new Vector3(0.1f, 0.1f, 0.1f));
            _kuliok = kuliokGo.AddComponent<KuliokUnit>();
            Fields.Set(_kuliok, ("outline", kuliokOutline), ("col", kuliokGo.GetComponent<BoxCollider>()), ("interactionMainControl", Inputs.Ref("Interact")));
            var rollGo = RouteSupport.Node("TicketRoll", _player, new Vector3(0.3f, 1.5f, 0.8f));
            var rollOutline = Hoverable(rollGo, new Vector3(0.1f, 0.1f, 0.1f));
            _ticketRoll = rollGo.AddComponent<TicketRoll>();
            // The roll starts with Options.Tickets tickets; its few-tickets threshold is 5 with a
            // 0.5 second tick, and the count colour is white by default and red when few.
            Fields.Set(_ticketRoll, ("outline", rollOutline), ("initialAmount", Options.Tickets), ("amountTMP", Ui.Text("TicketsLeft", rollGo)),
                ("col", rollGo.GetComponent<BoxCollider>()), ("fewTicketsAnimationThreshold", 5), ("fewTicketsAnimationTickDuration", 0.5f),
                ("defaultTicketsTMPColor", Color.white), ("fewTicketsTMPColor", Color.red), ("interactionMainControl", Inputs.Ref("Interact")));
            var posGo = RouteSupport.Node("POS", _player, new Vector3(-0.3f, 1.5f, 0.8f));
            var posOutline = Hoverable(posGo, new Vector3(0.1f, 0.1f, 0.1f));
            _pos = posGo.AddComponent<POS>();
            Fields.Set(_pos, ("outline", posOutline), ("col", posGo.GetComponent<BoxCollider>()), ("interactionMainControl", Inputs.Ref("Interact")));

            // Scripts on the player's body.
            var controller = _player.AddComponent<PlayerController>();
            _cameraController = _player.AddComponent<CameraController>();
            _raycast = _player.AddComponent<InteractableRaycast>();
            var npcView = _player.AddComponent<NPCInteractionView>();
            var hubView = _player.AddComponent<HubObjectInteractionView>();
            var states = RouteSupport.Node("States", _player, Vector3.zero);
            _stateController = states.AddComponent<StateController>();
            _dialogue = states.AddComponent<DialogueController>();
            _fight = states.AddComponent<FightController>();
            _shop = states.AddComponent<ShopController>();
            var hubObject = states.AddComponent<HubObjectController>();
            var decorating = states.AddComponent<DecoratingController>();
            // Every state script except PlayerController starts disabled, and so do both
            // interaction views.
            _dialogue.enabled = _fight.enabled = _shop.enabled = hubObject.enabled = decorating.enabled = false;
            npcView.enabled = hubView.enabled = false;
            var playerInput = _player.AddComponent<PlayerInput>();
            // The control scheme is chosen by name, and every binding in this method is a keyboard
            // or mouse path.
            playerInput.currentControlScheme = "Keyboard&Mouse";

            // Walking speed is 3, running speed is 5 and gravity is -9.81. The floor and the bus
            // are checked through separate layer masks.
            Fields.Set(controller, ("stateController", _stateController), ("moveAction", Inputs.Ref("Move", "<Keyboard>/w")),
                ("cameraController", _cameraController), ("handsAnimations", handsAnimations), ("walkSpeed", 3f), ("runSpeed", 5f),
                ("gravity", -9.81f), ("isInLevel", true), ("floorMask", (LayerMask)(1 << GameLayers.Ground)), ("busMask", (LayerMask)(1 << GameLayers.Bus)));
            Fields.Set(_cameraController, ("regularVirtualCamera", regularCam), ("bagVirtualCamera", bagCam), ("freeVirtualCamera", freeCam),
                ("mouseSensitivity", 0.1f), ("mouseAxisCameraAction", Inputs.Ref("Look", "<Mouse>/delta")), ("playerController", controller),
                ("interactableRaycast", _raycast), ("soundsController", sounds), ("handsSway", sway), ("hands", hands), ("leg", leg));
            var interactMain = Inputs.Ref("Interact", "<Mouse>/leftButton");
            // Each entry pairs a template with its interact icon. The lever is looked up by name
            // on _busUnit, and Transform.Find returns null when no LightLever1 child exists, so
            // the .gameObject access would then throw.
            var types = new List<TypeSprite>
            {
                new TypeSprite { ObjectPrefab = PassengerPrefab(), InteractSprite = Assets.Sprite("InteractPassenger"), EnableOutline = true },
                new TypeSprite { ObjectPrefab = ShopkeeperPrefab(), InteractSprite = Assets.Sprite("InteractShopkeeper"), EnableOutline = true },
                new TypeSprite { ObjectPrefab = WalletPrefab().gameObject, InteractSprite = Assets.Sprite("InteractValuable"), EnableOutline = true },
                new TypeSprite { ObjectPrefab = MoneyDropPrefab(), InteractSprite = Assets.Sprite("InteractMoney"), EnableOutline = true },
                new TypeSprite { ObjectPrefab = _generator.gameObject, InteractSprite = Assets.Sprite("InteractGenerator"), EnableOutline = true },
                new TypeSprite { ObjectPrefab = _busUnit.transform.Find("LightLever1").gameObject, InteractSprite = Assets.Sprite("InteractLever"), EnableOutline = true },
            };
            // Interactions reach 4 units on the interactable layer. The left-button Interact
            // reference is given as both interactAction and interactMain, with E as the additional
            // interaction.
            Fields.Set(_raycast, ("maxDistance", 4), ("interactableLayer", (LayerMask)(1 << GameLayers.Interactable)), ("interactAction", interactMain),
                ("typesData", types.ToArray()), ("interactMain", interactMain), ("interactAdditional", Inputs.Ref("InteractAdditional", "<Keyboard>/e")));
            // NPC interaction uses a distance between 0.8 and 1.5, checks obstacles on the ground
            // layer at height 1 and takes BusFloorArea as the floor's area type.
            Fields.Set(npcView, ("regularVirtualCam", regularCam), ("minInteractionDistance", 0.8f), ("maxInteractionDistance", 1.5f),
                ("transitionMovementSpeed", 5f), ("transitionRotationSpeed", 8f), ("obstaclesMask", (LayerMask)(1 << GameLayers.Ground)),
                ("sittingObstaclesMask", (LayerMask)(1 << GameLayers.Ground)), ("checkObstaclesHeight", 1f), ("busFloorAreaType", BusFloorArea));
            Fields.Set(hubView, ("cameraController", _cameraController), ("regularVirtualCam", regularCam));
            // One script per state plus the views, raycast, leg attack and hands; this same state
            // controller is what WireManagers passes as stateController to most managers.
            Fields.Set(_stateController, ("regularStateScript", controller), ("dialogueStateScript", _dialogue), ("fightStateScript", _fight),
                ("shopStateScript", _shop), ("hubObjectStateScript", hubObject), ("decoratingStateScript", decorating), ("npcInteractionView", npcView),
                ("hubObjectInteractionView", hubView), ("interactableRaycast", _raycast), ("legAttack", legAttack), ("hands", hands));
            RouteSupport.Leave(hubObject, "hubManagerSocket");
            RouteSupport.Leave(decorating, "choosePuttableScrollbar", "scrollRect");

            // One shared array of five handing settings goes to both dialogue and shop, so a
            // change here reaches both; each then gets its own extras. The screen thresholds are
            // 0.15 at the top and at the bottom.
            var handing = new (string, object)[]
            {
                ("regularVirtualCam", regularCam), ("bagVirtualCam", bagCam), ("bag", _bag), ("lowerScreenThreshold", 0.15f), ("upperScreenThreshold", 0.15f),
            };
            Fields.Set(_dialogue, handing);
            Fields.Set(_shop, handing);
            // Skipping a fight costs 10. Dialogue also gets the fight controller and the
            // PlayerInput component.
            Fields.Set(_dialogue, ("skipFightPrice", 10), ("ticketRoll", _ticketRoll), ("pos", _pos), ("kuliok", _kuliok), ("playerInput", playerInput),
                ("fightController", _fight), ("showMagnifyingGlass", true), ("cancelInteractionAction", Inputs.Ref("Cancel", "<Keyboard>/escape")));
            Fields.Set(_shop, ("ticketRoll", _ticketRoll), ("pos", _pos), ("kuliok", _kuliok), ("cancelInteractionAction", Inputs.Ref("Cancel", "<Keyboard>/escape")));
            // Fight actions start at speed 200 with acceleration 5 and a maximum of 400. At most 2
            // blocks and 3 punches come in a row, and losing stuns for 2 seconds.
            Fields.Set(_fight, ("cancelInteractionAction", Inputs.Ref("Cancel", "<Keyboard>/escape")),
                ("leftPunchControl", Inputs.Ref("LeftPunch", "<Mouse>/leftButton")), ("rightPunchControl", Inputs.Ref("RightPunch", "<Mouse>/rightButton")),
                ("lostStunTime", 2f), ("initialActionsSpeed", 200f), ("maxActionsSpeed", 400f), ("initialActionsAcceleration", 5f),
                ("actionsSpawnRate", 1f), ("maxBlocksInARow", 2), ("maxPunchesInARow", 3), ("timeToDetermineAction", 0.1f));
            Fields.Set(hubObject, ("cancelInteractionAction", Inputs.Ref("Cancel", "<Keyboard>/escape")));
            Fields.Set(decorating, ("cancelInteractionAction", Inputs.Ref("Cancel", "<Keyboard>/escape")));

            // These actions are declared with default keys. F serves both Fight and the consumable
            // activation set in WireManagers, and the left button serves both Interact and the
            // left punch.
            Inputs.Action("Proceed", "<Keyboard>/space");
            Inputs.Action("Fight", "<Keyboard>/f");
            Inputs.Action("StopAnnoyance", "<Keyboard>/r");
            Inputs.Action("SkipFight", "<Keyboard>/b");
            Inputs.Action("Sprint", "<Keyboard>/leftShift");
            Inputs.Action("Kick", "<Keyboard>/q");
            // The scene's PlayerInput "Invoke Unity Events" (the handlers no script subscribes itself); the idle
            // magnifying glass is taken with the left button, as the other handed things are.
            var events = _player.AddComponent<PlayerInputEvents>();
            // Proceed goes to both dialogue and shop, and Interact goes to the dialogue's idle
            // magnifying glass. Each On returns the events object, which lets all the handlers
            // chain in one statement.
            events.On("Proceed", _dialogue.Proceed).On("Proceed", _shop.Proceed).On("Fight", _dialogue.Fight).On("StopAnnoyance", _dialogue.StopAnnoyance)
                .On("SkipFight", _dialogue.SkipFight).On("TakeIdleTravelPass", _dialogue.TakeIdleTravelPass)
                .On("Interact", _dialogue.TakeIdleMagnifyingGlass).On("Sprint", controller.Sprint).On("Kick", legAttack.Attack);
        }
    }
}
