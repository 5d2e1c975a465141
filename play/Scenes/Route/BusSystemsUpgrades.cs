// Host, route scenes: the in-bus upgrades. The puttables placed in the hub are saved with their
// place in the bus; PuttablesManager.LoadData puts each one's in-game template there. The templates
// (RouteAssets.InGamePrefab, empty) get their parts here, once: a body to point at (interactable
// kinds), an "Area" trigger in front of them and a PuttableTriggers component that passes what
// enters and leaves the area to the upgrade (the scene's trigger-event wiring), sounds, renderers.
// They follow the hub's placing: a wall item's forward (local +z) points out of the wall into the bus,
// its up stays up; a floor item's up is up, turned about it as the player chose.
// Which upgrade each puttable id is (grades D, B, S of each route, day and night): UpgradeKinds.
using System;
using System.Collections.Generic;
using System.Linq;
using Bus.Windows;
using Controllers;
using Hub.Puttables.Items;
using Passengers;
using Pickupables;
using Player;
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>The upgrade each upgrade puttable is (id "route-day|night-grade").</summary>
        public static readonly Dictionary<string, Type> UpgradeKinds = new Dictionary<string, Type>
        {
            ["suburbs-day-D"] = typeof(PuttableTipJar), ["suburbs-day-B"] = typeof(PuttableTicketPrinter), ["suburbs-day-S"] = typeof(PuttableSlotMachine),
            ["suburbs-night-D"] = typeof(PuttableSlowdownButton), ["suburbs-night-B"] = typeof(PuttablePOSPillar), ["suburbs-night-S"] = typeof(PuttableRulebreakerDetector),
            ["countryside-day-D"] = typeof(PuttableDoorSensor), ["countryside-day-B"] = typeof(PuttableMoodDispenser), ["countryside-day-S"] = typeof(PuttableInspectorTrap),
            ["countryside-night-D"] = typeof(PuttableSpeedPad), ["countryside-night-B"] = typeof(PuttableInspectorGum), ["countryside-night-S"] = typeof(PuttableCloudBlower),
            ["beach-day-D"] = typeof(PuttablePassengerWiper), ["beach-day-B"] = typeof(PuttableAbsorbentNewspapers), ["beach-day-S"] = typeof(PuttableValuablesMagnet),
            ["beach-night-D"] = typeof(PuttableTipJar), ["beach-night-B"] = typeof(PuttableSafeFieldGenerator), ["beach-night-S"] = typeof(PuttableSlotMachine),
            ["space-day-D"] = typeof(PuttableFoamSealant), ["space-day-B"] = typeof(PuttableSafeFieldGenerator), ["space-day-S"] = typeof(PuttableValuablesMagnet),
            ["space-night-D"] = typeof(PuttableSpeedPad), ["space-night-B"] = typeof(PuttableTicketPrinter), ["space-night-S"] = typeof(PuttableInspectorTrap),
            ["prehistoric-day-D"] = typeof(PuttableCloudBlower), ["prehistoric-day-B"] = typeof(PuttableMoodDispenser), ["prehistoric-day-S"] = typeof(PuttableInspectorGum),
            ["prehistoric-night-D"] = typeof(PuttableDoorSensor), ["prehistoric-night-B"] = typeof(PuttableRulebreakerDetector), ["prehistoric-night-S"] = typeof(PuttablePOSPillar),
            ["underwater-day-D"] = typeof(PuttableDrainPump), ["underwater-day-B"] = typeof(PuttableAbsorbentNewspapers), ["underwater-day-S"] = typeof(PuttableFoamSealant),
            ["underwater-night-D"] = typeof(PuttableDrainPump), ["underwater-night-B"] = typeof(PuttablePassengerWiper), ["underwater-night-S"] = typeof(PuttableSlowdownButton),
        };

        /// <summary>The length of the inspector trap's snapping clip.</summary>
        public const float TrapClip = 0.8f;

        private static readonly Type[] InteractableUpgrades =
            { typeof(PuttableTipJar), typeof(PuttableSlotMachine), typeof(PuttableTicketPrinter), typeof(PuttableSlowdownButton), typeof(PuttableDrainPump), typeof(PuttablePOSPillar) };

        private void BuildUpgrades()
        {
            foreach (var pair in UpgradeKinds) UpgradeTemplate(pair.Key, pair.Value);
            AddInteractTypes(InteractableUpgrades);
        }

        private static void UpgradeTemplate(string id, Type kind)
        {
            var prefab = RouteAssets.InGamePrefab(id);
            if (prefab.GetComponent(kind) != null) return;
            bool interactable = InteractableUpgrades.Contains(kind);
            prefab.layer = interactable ? GameLayers.Interactable : 0;
            if (interactable) RouteSupport.Box(prefab, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
            var renderer = prefab.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { Assets.Material("Upgrade") };
            var upgrade = prefab.AddComponent(kind);
            // The area in front of it (2.4 m along its forward: across the bus from the wall, the hub puts wall
            // items 0.05 m off it; 3 m along the bus), on a layer the interaction ray ignores.
            var area = RouteSupport.Node("Area", prefab, new Vector3(0f, 0f, 1.25f), 0);
            var areaBox = RouteSupport.Box(area, new Vector3(0f, -0.25f, 0f), new Vector3(3f, 3f, 2.4f), true);
            // Its own (kinematic) body: colliders of the bus's body do not meet the player, who rides in the bus.
            area.AddComponent<Rigidbody>().isKinematic = true;
            int people = GameLayers.Mask(GameLayers.Interactable), player = GameLayers.Mask(GameLayers.Player);
            int mask = kind == typeof(PuttableDoorSensor) || kind == typeof(PuttableSpeedPad) ? player
                : kind == typeof(PuttableValuablesMagnet) ? GameLayers.Mask(DropLayer) : people; // valuables lie about on the drops' layer
            Fields.Set(area.AddComponent<PuttableTriggers>(), ("mask", (LayerMask)mask));
            switch (upgrade)
            {
                case PuttableTipJar jar:
                    var money = RouteSupport.Node("MoneyInside", prefab, Vector3.zero);
                    money.SetActive(false);
                    Fields.Set(jar, ("leaveTipChance", 0.5f), ("minTipAmount", 1), ("maxTipAmount", 5), ("moneyObjects", new List<GameObject> { money }), ("moneyObjectStep", 50));
                    break;
                case PuttableSlotMachine slot:
                    var prize = RouteSupport.Node("PrizeSpawn", prefab, new Vector3(0f, 0f, 0.3f)); // in front, thrown forward
                    Fields.Set(slot, ("winChance", 0.3f), ("prizes", new PickupableItem[] { MoneyDropPrefab().GetComponent<PickupableMoney>(), WalletPrefab() }),
                        ("spawnPrizeLocation", prize.transform), ("prizeAppearForce", 2f), ("moneyAmountMinPrize", 5), ("moneyAmountMaxPrize", 20),
                        ("valuablesCostMultiplier", 2), ("minSpinSpeed", 720f), ("maxSpinSpeed", 1080f), ("interactCost", 5));
                    break;
                case PuttableTicketPrinter printer:
                    Fields.Set(printer, ("resetTicketTime", 10f), ("appearingTicketRenderer", RouteSupport.Node("Ticket", prefab, Vector3.zero).AddComponent<MeshRenderer>()));
                    break;
                case PuttableSlowdownButton slowdown:
                    Fields.Set(slowdown, ("speedDecreaseFactor", 2f));
                    break;
                case PuttableDrainPump pump:
                    Fields.Set(pump, ("meshRenderer", renderer), ("brokenColor", Color.red), ("brokenColorTickTime", 0.5f), ("breakDecisionCooldown", 20f),
                        ("breakChance", 0.2f), ("fixCost", 5), ("pumpForce", 0.3f));
                    break;
                case PuttablePOSPillar pillar:
                    Fields.Set(pillar, ("meshRenderer", renderer), ("passengersMask", (LayerMask)people), ("checkPassengersRadius", 3f), ("checkPassengersInterval", 2f),
                        ("checkPassengersCollider", areaBox), ("brokenColor", Color.red), ("brokenColorTickTime", 0.5f), ("breakDecisionCooldown", 20f),
                        ("breakChance", 0.2f), ("fixCost", 5));
                    break;
                case PuttableInspectorTrap trap:
                    // Its clip snaps the trap shut and ends by taking it away (one use).
                    var snap = prefab.AddComponent<Animator>();
                    snap.RegisterTransition("Activate", "Activate", TrapClip);
                    snap.RegisterEvent("Activate", TrapClip, "Destroy");
                    Fields.Set(trap, ("triggerCollider", areaBox), ("animator", snap));
                    break;
                case PuttableInspectorGum gum:
                    Fields.Set(gum, ("slowDownFactor", 2f));
                    break;
                case PuttableMoodDispenser dispenser:
                    Fields.Set(dispenser, ("sprayNPCsThreshold", 3), ("sprayCooldown", 20f));
                    break;
                case PuttablePassengerWiper wiper:
                    Fields.Set(wiper, ("timeToSpin", 1f));
                    break;
                case PuttableRulebreakerDetector detector:
                    Fields.Set(detector, ("decideDelay", 1f));
                    break;
                case PuttableSpeedPad pad:
                    Fields.Set(pad, ("playerSpeedModifier", 1.5f), ("duration", 5f));
                    break;
                case PuttableValuablesMagnet magnet:
                    Fields.Set(magnet, ("magnetForce", 300f)); // lifts a valuable (20 kg) off the floor
                    break;
                case PuttableCloudBlower blower:
                    // It blows (along its right) what stays in its own trigger, in front of it.
                    RouteSupport.Box(prefab, new Vector3(0f, -0.25f, 1.25f), new Vector3(6f, 3f, 2.4f), true);
                    Fields.Set(blower, ("cloudMask", (LayerMask)Physics.AllLayers), ("blowForce", 5f));
                    break;
                case PuttableFoamSealant sealant:
                    Fields.Set(sealant, ("radius", 3f), ("repairTime", 3f));
                    break;
            }
            RouteSupport.Fill(prefab);
        }
    }

    /// <summary>
    /// The trigger-event wiring of an in-bus upgrade (what the scene's trigger components do): the
    /// colliders of the mask's layers entering and leaving this trigger are passed to the upgrade on
    /// the parent object, to the handler it offers for them.
    /// </summary>
    public class PuttableTriggers : MonoBehaviour
    {
        [SerializeField] private LayerMask mask;

        /// <summary>
        /// The area lies across the inside of the bus, level with the upgrade, its forward from the upgrade's
        /// side to the other (as a wall item's already is; a floor item's is squared with the bus).
        /// </summary>
        private void Start()
        {
            var item = transform.parent;
            var bus = item != null ? item.parent : null;
            if (bus == null) return;
            var at = bus.InverseTransformPoint(item.position);
            transform.position = bus.TransformPoint(new Vector3(0f, at.y, at.z));
            transform.rotation = bus.rotation * Quaternion.LookRotation(at.x > 0f ? Vector3.left : Vector3.right);
        }

        private void OnTriggerEnter(Collider other) => Relay(other, true);

        private void OnTriggerExit(Collider other) => Relay(other, false);

        private void Relay(Collider other, bool enter)
        {
            if ((mask.value & 1 << other.gameObject.layer) == 0 || transform.parent == null) return;
            var passenger = other.GetComponent<Passenger>();
            foreach (var upgrade in transform.parent.GetComponents<MonoBehaviour>())
                switch (upgrade)
                {
                    case PuttableTipJar jar when enter: jar.HandlePassengersTriggerEnter(other); break;
                    case PuttablePOSPillar pillar when enter: pillar.HandlePassengersTriggerEnter(other); break;
                    case PuttableSafeFieldGenerator field:
                        if (enter) field.HandlePassengersTriggerEnter(other);
                        else field.HandlePassengersTriggerExit(other);
                        break;
                    case PuttablePassengerWiper wiper:
                        if (enter) wiper.HandlePassengersTriggerEnter(other);
                        else wiper.HandlePassengersTriggerExit(other);
                        break;
                    case PuttableMoodDispenser dispenser when passenger != null:
                        if (enter) dispenser.TryAddNPCInSight(other.gameObject);
                        else dispenser.TryRemoveNPCInSight(other.gameObject);
                        break;
                    case PuttableRulebreakerDetector detector when enter && passenger != null && passenger.IsInBus: detector.ScanNPC(passenger); break;
                    case PuttableAbsorbentNewspapers papers when enter && passenger != null: passenger.HandleNewspapersTriggerEnter(papers); break;
                    case PuttableDoorSensor sensor:
                        if (enter) sensor.HandlePlayerTriggerEnter();
                        else sensor.HandlePlayerTriggerExit();
                        break;
                    case PuttableSpeedPad pad when enter && other.GetComponent<PlayerController>() is PlayerController player: pad.ModifyPlayerSpeed(player); break;
                    case PuttableInspectorTrap trap when enter: trap.HandleControllerTriggerEnter(other); break;
                    case PuttableInspectorGum gum when other.GetComponent<ControllerAI>() is ControllerAI inspector:
                        if (enter) gum.SlowDownController(inspector);
                        else gum.ResetControllerSpeed(inspector);
                        break;
                    case PuttableValuablesMagnet magnet when other.GetComponentInParent<ValuablePickupableItem>() is ValuablePickupableItem valuable:
                        var body = valuable.GetComponent<Rigidbody>();
                        if (enter) magnet.AddValuable(body);
                        else magnet.RemoveValuable(body);
                        break;
                }
        }
    }
}
