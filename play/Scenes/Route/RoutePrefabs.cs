// Host, route scenes: the templates a route spawns — the passenger (body, agents, hand, item
// spots, ragdoll hips), the ticket inspector and the shopkeeper. Made once per program.
using Controllers;
using Passengers;
using Shopkeepers;
using UnityEngine;
using UnityEngine.AI;
using Utils.NavMesh;
using Utils.OutlinedObject;
using Utils.Ragdolls;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>
        /// Builds the three person templates and the two pickup templates a route spawns. Each is
        /// built inside a factory passed to Assets.Get under a name. NpcBody gives every person the
        /// same upright capsule, rotation-locked rigidbody, NavMeshAgent and Animator, and each
        /// prefab method then adds its own child points, components and tuning. The constants are
        /// shared: the two area numbers go to every AI and to the player's NPC view, and
        /// StandUpClip sets both the stand-up length and the time of its last event. Other code
        /// reaches the templates through the public accessors, for example RoutePlayer's interact
        /// icons.
        /// </summary>
        public const int BusFloorArea = 3, BusStopArea = 4;
        private const float StandUpClip = 1f;

        public static GameObject PassengerPrefab() => Assets.Get<GameObject>("Passenger", null, () =>
        {
            var (p, body, rb, agent) = NpcBody("Passenger");
            agent.stoppingDistance = 0.1f;
            // The hips sit on the ragdoll layer with a kinematic rigidbody and a 0.2 radius
            // sphere. They become the ragdoll root below, while the main capsule and rigidbody
            // become mainCollider and mainRigidbody.
            var hips = RouteSupport.Node("Hips", p, new Vector3(0f, 1f, 0f), RouteLayers.Ragdoll);
            var hipsBody = hips.AddComponent<Rigidbody>();
            hipsBody.isKinematic = true;
            hips.AddComponent<SphereCollider>().radius = 0.2f;
            hips.AddComponent<RagdollBone>();
            // LookAt is at 1.6, near the top of the 1.8 capsule. The item spot is at hand height,
            // 1.45, in front of the body, and the additional spot is lower, at 1 and to the side.
            var look = RouteSupport.Node("LookAt", p, new Vector3(0f, 1.6f, 0f));
            var itemSpot = RouteSupport.Node("ItemSpawn", p, new Vector3(0.15f, 1.45f, 0.45f));
            var extraSpot = RouteSupport.Node("AdditionalItemSpawn", p, new Vector3(-0.3f, 1f, 0.2f));
            // The hand repeats the bag pattern from RoutePlayer: handing layer, a disabled trigger
            // box, the outline off and an OutlineOnMouseOver limited to the handing layer within
            // 20 units.
            var hand = RouteSupport.Node("Hand", p, new Vector3(-0.15f, 1.45f, 0.45f), RouteLayers.Handing);
            var handCollider = RouteSupport.Box(hand, Vector3.zero, new Vector3(0.15f, 0.1f, 0.15f), true);
            handCollider.enabled = false;
            var handOutline = hand.AddComponent<Outline>();
            handOutline.enabled = false;
            var handHover = hand.AddComponent<OutlineOnMouseOver>();
            Fields.Set(handHover, ("outline", handOutline), ("layerMask", (LayerMask)(1 << RouteLayers.Handing)), ("maxDistance", 20f));
            Fields.Set(hand.AddComponent<PassengerHand>(), ("col", handCollider), ("outline", handOutline));

            // All passenger behaviour components sit on the root object. Of them, only the ragdoll
            // controller, the passenger and the AI get settings here.
            var passenger = p.AddComponent<Passenger>();
            var ai = p.AddComponent<PassengerAI>();
            p.AddComponent<PassengerFight>();
            p.AddComponent<PassengerAnimations>();
            p.AddComponent<PassengerMaterial>();
            p.AddComponent<PassengerParticles>();
            p.AddComponent<PassengerPhrase>();
            p.AddComponent<PassengerSounds>();
            p.AddComponent<ShadowAgentTieToObject>();
            var ragdoll = p.AddComponent<PassengerRagdollController>();
            // Ragdoll obstacles combine the ground and bus-body layers through GameLayers.Mask,
            // and timeToTransitionBones is 0.3 seconds.
            Fields.Set(ragdoll, ("ragdollRoot", hips.transform), ("mainRigidbody", rb), ("mainCollider", body),
                ("obstaclesMask", (LayerMask)GameLayers.Mask(GameLayers.Ground, RouteLayers.BusBody)), ("interactAction", Inputs.Ref("Interact")),
                ("timeToTransitionBones", 0.3f));
            // passengerHand is read back with GetComponent from the hand object, so it relies on
            // the PassengerHand added above.
            Fields.Set(passenger, ("rb", rb), ("lookAtLevel", look.transform), ("interactionDistance", 1.2f), ("rotateSpeed", 6f),
                ("itemSpawnLocation", itemSpot.transform), ("additionalItemSpawnLocation", extraSpot.transform),
                ("busMask", (LayerMask)(1 << GameLayers.Bus)), ("passengerHand", hand.GetComponent<PassengerHand>()));
            // The shadow agent uses the same 0.3 stopping distance, 0.3 radius, speed 2 and 360
            // angular speed as the inspector and shopkeeper templates. The sand and water decal
            // templates are made fresh with EngineHost.NewPrefab, and money drops use the
            // DroppedMoney template.
            Fields.Set(ai, ("ownAgent", agent), ("shadowAgentStoppingDistance", 0.3f), ("shadowAgentRadius", 0.3f),
                ("shadowAgentSpeed", 2f), ("shadowAgentAngularSpeed", 360f), ("busFloorAreaType", BusFloorArea), ("busStopAreaType", BusStopArea),
                ("fliesCloudSpeed", 1f), ("fliesCloudAngularSpeed", 180f), ("toxicCloudSpeed", 1f), ("toxicCloudAngularSpeed", 180f),
                ("distToGroundToStandInitial", 0.3f), ("distToGroundIncrement", 0.1f), ("toSeatStoppingDistance", 0.1f),
                ("mayGetHitCooldown", 1f), ("transitionToSittingTime", 0.3f), ("groundMask", (LayerMask)(1 << GameLayers.Ground)),
                ("defaultKnockoutTime", 3f), ("resetBusBehaviourInterval", 30f), ("fliesCloudResetBehaviourInterval", 10f),
                ("toxicCloudResetBehaviourInterval", 10f), ("distanceToLeaveSand", 2f), ("distanceToLeaveWater", 2f),
                ("sandDecalPrefab", EngineHost.NewPrefab("SandDecal")), ("waterDecalPrefab", EngineHost.NewPrefab("WaterDecal")),
                ("moneyDropPrefab", MoneyDropPrefab()), ("busFloorHeight", 0f),
                ("mouthwashedPassOutTime", 10f), ("borschedPassOutTime", 10f), ("toxicCloudPassOutTime", 10f));
            // The stand-up clips (lying on the back or the front): their first frame hands the body back
            // to the main collider and rigidbody, their last lets the rider walk on.
            var animator = p.GetComponent<Animator>();
            // Both clips are registered the same way. The transition into each lasts StandUpClip,
            // the first event fires at 0 with argument 1, and the second fires at StandUpClip, the
            // end of a 1 second clip. Changing StandUpClip moves the length and the final event
            // together.
            foreach (var standUp in new[] { "StandUpFromBack", "StandUpFromFront" })
            {
                animator.RegisterTransition(standUp, standUp, StandUpClip);
                animator.RegisterEvent(standUp, 0f, "SwitchCollidersAndRigidbodies", 1);
                animator.RegisterEvent(standUp, StandUpClip, "BehaveAfterFlying");
            }
            RouteSupport.Fill(p);
            return p;
        });

        /// <summary>Something lying about to pick up (Interact): a rider's valuable (stolen into the pouch) or dropped money (into the bag).</summary>
        private static GameObject PickupablePrefab<T>(string name) where T : Pickupables.PickupableItem => Assets.Get<GameObject>(name, null, () =>
        {
            var p = EngineHost.NewPrefab(name);
            p.layer = DropLayer; // pointed at like the bus's things, but held in by the bus's walls and roof
            var box = RouteSupport.Box(p, Vector3.zero, new Vector3(0.2f, 0.1f, 0.2f));
            var rb = p.AddComponent<Rigidbody>();
            // Frozen rotation keeps knocks from tumbling the item; they only move it.
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            rb.mass = 20f; // a knock-out's blow (force/12 for a wallet, /15 for stolen money) tosses it a step, not over the bus
            var renderer = p.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Assets.Material(name);
            var outline = p.AddComponent<Outline>();
            outline.enabled = false;
            var item = p.AddComponent<T>();
            // Both kinds get a 0.5 second enableColliderDelay and a 3 second destroyDelay.
            // collisionSoundMask is the ground layer.
            Fields.Set(item, ("outline", outline), ("itemRenderer", renderer), ("itemCollider", box), ("enableColliderDelay", 0.5f),
                ("busMask", (LayerMask)(1 << GameLayers.Bus)), ("collisionSoundMask", (LayerMask)(1 << GameLayers.Ground)), ("rb", rb), ("destroyDelay", 3f));
            // The runtime type check chooses the extra settings. A ValuablePickupableItem such as
            // the wallet gets a cost between 10 and 30, a takeDiscontentIncrement of 0.2 and a
            // cost label; any other item only gets an amount text.
            if (item is Pickupables.ValuablePickupableItem)
            {
                Fields.Set(item, ("minPossibleCost", 10), ("maxPossibleCost", 30), ("takeDiscontentIncrement", 0.2f),
                    ("costTMP", Ui.Text("Cost", p)), ("costLabel", Ui.Node("CostLabel", p)));
            }
            else Fields.Set(item, ("amountTMP", Ui.Text("Amount", p)));
            RouteSupport.Fill(p);
            return p;
        });

        /// <summary>
        /// Returns the wallet's component rather than its object; RoutePlayer unwraps it with
        /// .gameObject for its interact icon.
        /// </summary>
        public static Pickupables.ValuablePickupableItem WalletPrefab() => PickupablePrefab<Pickupables.ValuablePickupableItem>("Wallet").GetComponent<Pickupables.ValuablePickupableItem>();

        public static GameObject MoneyDropPrefab() => PickupablePrefab<Pickupables.PickupableMoney>("DroppedMoney");

        /// <summary>A person template: an upright capsule with a body that doesn't tip over, an agent and an animator.</summary>
        private static (GameObject, CapsuleCollider, Rigidbody, NavMeshAgent) NpcBody(string name)
        {
            // People go on the interactable layer, the mask the player's raycast uses and the mask
            // LegAttack kicks, so every template built on this body falls inside both.
            var p = EngineHost.NewPrefab(name);
            p.layer = GameLayers.Interactable;
            // The capsule has the player's proportions, centre 0.9, radius 0.3 and height 1.8, so
            // it reaches from the feet to 1.8.
            var body = p.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.radius = 0.3f;
            body.height = 1.8f;
            var rb = p.AddComponent<Rigidbody>();
            // Frozen rotation stops physics from tipping the upright body over.
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            var agent = p.AddComponent<NavMeshAgent>();
            agent.speed = 3f;
            p.AddComponent<Animator>();
            return (p, body, rb, agent);
        }

        public static GameObject ControllerPrefab() => Assets.Get<GameObject>("Inspector", null, () =>
        {
            var (p, body, rb, agent) = NpcBody("Inspector");
            var hips = RouteSupport.Node("Hips", p, new Vector3(0f, 1f, 0f), RouteLayers.Ragdoll);
            // The catch trigger sits on a child on layer 0: a 1 by 2 by 1 box centred 1 up, so it
            // spans from the floor to 2. The AI gets it with the player layer as playerMask.
            var catchTrigger = RouteSupport.Box(RouteSupport.Node("CatchPlayer", p, Vector3.zero, 0), new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f), true);
            var controller = p.AddComponent<Controller>();
            var ai = p.AddComponent<ControllerAI>();
            p.AddComponent<ControllerAnimations>();
            p.AddComponent<ControllerSounds>();
            p.AddComponent<ShadowAgentTieToObject>();
            var ragdoll = p.AddComponent<RagdollController>();
            Fields.Set(ragdoll, ("ragdollRoot", hips.transform), ("mainRigidbody", rb), ("mainCollider", body));
            // Impact, mass, stop time and damage are each a min and max pair, for example damage
            // between 10 and 40. levelStrategy is the InspectorLevel asset whose maxHealth
            // WireManagers sets to 100.
            Fields.Set(controller, ("rb", rb), ("busMask", (LayerMask)(1 << GameLayers.Bus)), ("passengerRagdollsMask", (LayerMask)(1 << RouteLayers.Ragdoll)),
                ("levelStrategy", Assets.Get<ControllerStrategy>("InspectorLevel")), ("destroyDelay", 1f), ("rotateSpeed", 6f),
                ("minImpactToGetHit", 2f), ("maxImpactToGetHit", 10f), ("minMassToGetHit", 1f), ("maxMassToGetHit", 80f),
                ("minTimeToStop", 1f), ("maxTimeToStop", 3f), ("minDamageWhenGetHit", 10f), ("maxDamageWhenGetHit", 40f), ("mayGetHitCooldown", 1f));
            // followPlayerSpeed is 2.5, below the walkSpeed 3 and runSpeed 5 RoutePlayer gives the
            // player; checkDistance is 1.2, exitDistance 4 and exitTimeout 10.
            Fields.Set(ai, ("ownAgent", agent), ("catchPlayerTrigger", catchTrigger), ("playerMask", (LayerMask)(1 << GameLayers.Player)),
                ("shadowAgentStoppingDistance", 0.3f), ("shadowAgentRadius", 0.3f), ("shadowAgentSpeed", 2f), ("shadowAgentAngularSpeed", 360f),
                ("busFloorAreaType", BusFloorArea), ("busStopAreaType", BusStopArea), ("followPlayerSpeed", 2.5f),
                ("checkDistance", 1.2f), ("exitDistance", 4f), ("exitTimeout", 10f));
            RouteSupport.Fill(p);
            return p;
        });

        public static GameObject ShopkeeperPrefab() => Assets.Get<GameObject>("Shopkeeper", null, () =>
        {
            var (p, body, rb, agent) = NpcBody("Shopkeeper");
            // The pouch-receiving trigger is on the handing layer, the same layer as the player's
            // hand-held things, placed at chest height in front of the body.
            var receive = RouteSupport.Box(RouteSupport.Node("KuliokReceive", p, new Vector3(0f, 1.1f, 0.4f), RouteLayers.Handing), Vector3.zero, new Vector3(0.3f, 0.2f, 0.2f), true);
            var look = RouteSupport.Node("LookAt", p, new Vector3(0f, 1.6f, 0f));
            var shopkeeper = p.AddComponent<Shopkeeper>();
            var ai = p.AddComponent<ShopkeeperAI>();
            p.AddComponent<ShopkeeperAnimations>();
            p.AddComponent<ShopkeeperSounds>();
            p.AddComponent<ShadowAgentTieToObject>();
            var outline = p.AddComponent<Outline>();
            outline.enabled = false;
            // Three item spots 0.3 apart, at x = -0.3, 0 and 0.3 for i = 0, 1 and 2, passed on as
            // sellableItemsSpawnLocations.
            var spots = new Transform[3];
            for (int i = 0; i < spots.Length; i++) spots[i] = RouteSupport.Node("ItemSpot" + i, p, new Vector3(-0.3f + 0.3f * i, 1.1f, 0.5f)).transform;
            Fields.Set(shopkeeper, ("rb", rb), ("kuliokReceiveCollider", receive), ("bodyOutline", outline), ("busMask", (LayerMask)(1 << GameLayers.Bus)),
                ("lookAtLevel", look.transform), ("interactionDistance", 1.2f), ("rotateSpeed", 6f), ("destroyDelay", 1f),
                ("sellableItemsSpawnLocations", spots));
            // The shopkeeper AI only takes the agent, shadow-agent and area settings, with the
            // same values as the passenger and inspector templates.
            Fields.Set(ai, ("ownAgent", agent), ("shadowAgentStoppingDistance", 0.3f), ("shadowAgentRadius", 0.3f), ("shadowAgentSpeed", 2f),
                ("shadowAgentAngularSpeed", 360f), ("busFloorAreaType", BusFloorArea), ("busStopAreaType", BusStopArea));
            RouteSupport.Fill(p);
            return p;
        });
    }
}
