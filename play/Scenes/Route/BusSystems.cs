// Host, route scenes: the bus systems (door buttons and the bell, breakable windows and the water,
// night lights and the generator, the radio) and the sudden rules (their assets, the rule panel,
// the in-bus icons, the info-overlay entries). Parts of the in-bus upgrades and passenger extras
// are in BusSystems*.cs. BuildBusSystems runs after the route's own build and wiring, before Fill.
// What a route has is decided by its type: Countryside shakes, Space and Underwater windows break
// (air leak / water), Prehistoric has the dinosaur; night scenes light the bus with four levers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bus;
using Bus.Doors;
using Bus.Night;
using Bus.Radio;
using Bus.Windows;
using Menus;
using Passengers;
using Player;
using SuddenRules;
using SuddenRules.Rules;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Tunable values of the bus systems, sudden rules and passenger extras; tests change them before
    /// loading. The defaults come from the settings GAME_SUDDEN_RULES_EVERY (a rule every N stops; unset:
    /// the route's own, every 2 stops) and GAME_EXTRAS_CHANCE (each rider's chance of an extra item and of the route's statuses:
    /// stinky in the countryside, sandy or wet at the beach, flies in prehistory; unset: 0.3).
    /// </summary>
    public class BusSystemsOptions
    {
        /// <summary>A sudden rule every that many stops (never at stop 0, the last stop, or with the inspector aboard; 0: the route's).</summary>
        public int RuleFrequency = int.TryParse(Environment.GetEnvironmentVariable("GAME_SUDDEN_RULES_EVERY"), out int n) && n > 0 ? n : 0;
        /// <summary>Rule asset names the draw is limited to (null: the route's pool).</summary>
        public string[] Rules;
        /// <summary>Window-break interval in seconds (null: the balance values of the route).</summary>
        public float? WindowBreakMin, WindowBreakMax;
        /// <summary>Chance of an extra item per rider.</summary>
        public float ExtraChance = float.TryParse(Environment.GetEnvironmentVariable("GAME_EXTRAS_CHANCE"), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out float c) ? c : 0.3f;
        /// <summary>The statuses' chances (negative: ExtraChance where the route has the status, else 0).</summary>
        public float StinkyChance = -1f, SandyChance = -1f, WetChance = -1f, FliesChance = -1f;
    }

    public sealed partial class RouteScene
    {
        public static BusSystemsOptions BusOptions = new BusSystemsOptions();

        private static readonly bool s_busOptionsReset = ResetBusOptions();

        private static bool ResetBusOptions()
        {
            EngineHost.Resetting += () => BusOptions = new BusSystemsOptions();
            return true;
        }

        private BreakableWindow[] _windows;

        partial void BuildBusSystems()
        {
            BuildDoorButtons();
            BuildNightParts();
            BuildWindows();
            BuildRadio();
            BuildSuddenRules();
            BuildUpgrades();
            BuildExtras();
            AddInteractTypes(typeof(DoorButton), typeof(BusButton), typeof(Radio), typeof(BreakableWindow));
        }

        /// <summary>Adds crosshair icons for interactable kinds (the raycast needs an entry for each kind it can point at).</summary>
        private void AddInteractTypes(params Type[] types)
        {
            var list = ((TypeSprite[])Fields.Get(_raycast, "typesData")).ToList();
            foreach (var type in types)
            {
                if (list.Any(t => t.ObjectPrefab.GetComponent<MonoBehaviour>().GetType() == type)) continue;
                var template = Assets.Get<GameObject>("InteractType" + type.Name, null, () =>
                {
                    var go = EngineHost.NewPrefab(type.Name + "Type");
                    go.AddComponent(type);
                    return go;
                });
                list.Add(new TypeSprite { ObjectPrefab = template, InteractSprite = Assets.Sprite("Interact" + type.Name), EnableOutline = true });
            }
            Fields.Set(_raycast, ("typesData", list.ToArray()));
        }

        /// <summary>An interactable part of the bus: a box on the Interactable layer (what the player's raycast hits).</summary>
        private GameObject BusPart(string name, Vector3 localPosition, Vector3 size, GameObject parent = null)
        {
            var go = RouteSupport.Node(name, parent ?? _bus, localPosition, GameLayers.Interactable);
            RouteSupport.Box(go, Vector3.zero, size);
            return go;
        }

        private static AudioSource Loop(AudioSource source)
        {
            source.loop = true;
            return source;
        }

        private static AudioSource Sound(GameObject owner, string name, float volume = 1f, float length = 1f)
        {
            var source = RouteSupport.Node(name, owner, Vector3.zero).AddComponent<AudioSource>();
            source.clip = Assets.Clip(name, length);
            source.volume = volume;
            return source;
        }

        // a button for the front doors and one for the rear doors (OrderId 1, 2), and the bell button.
        private void BuildDoorButtons()
        {
            var doors = _busUnit.Doors;
            foreach (var door in doors)
                Fields.Set(door, ("openSound", Sound(door.gameObject, "OpenSound")), ("closeSound", Sound(door.gameObject, "CloseSound")));
            for (int i = 0; i < 2; i++)
            {
                var button = BusPart(i == 0 ? "FrontDoorButton" : "RearDoorButton", new Vector3(0.9f, 1.3f, i == 0 ? 1.7f : -1.7f), new Vector3(0.15f, 0.15f, 0.1f));
                button.AddComponent<Animator>();
                Fields.Set(button.AddComponent<DoorButton>(), ("orderId", i + 1), ("doors", doors.Skip(2 * i).Take(2).ToArray()),
                    ("pressSound", Sound(button, "PressSound")), ("deactivatedSound", Sound(button, "DeactivatedSound")), ("openTime", 3f));
            }
            var bell = BusPart("BellButton", new Vector3(0.9f, 1.3f, 0f), new Vector3(0.15f, 0.15f, 0.1f));
            bell.AddComponent<Animator>();
            var ring = Sound(bell, "BellSound");
            var busButton = bell.AddComponent<BusButton>();
            Fields.Set(busButton, ("pressSound", Sound(bell, "PressSound")));
            ((UnityEngine.Events.UnityEvent)Fields.Get(busButton, "OnPressed") ?? SetEvent(busButton)).AddListener(ring.Play);
        }

        private static UnityEngine.Events.UnityEvent SetEvent(BusButton button)
        {
            var e = new UnityEngine.Events.UnityEvent();
            Fields.Set(button, ("OnPressed", e));
            return e;
        }

        // the levers get a handle box, a lamp (a light under a renderer) and the area they light;
        // the generator a box and four energy icons. On day routes BusUnit.Start hides them.
        private void BuildNightParts()
        {
            var levers = (LightLever[])Fields.Get(_generator, "lightLevers");
            for (int i = 0; i < levers.Length; i++)
            {
                var lever = levers[i];
                lever.transform.localPosition = new Vector3(-1f, 2.1f, -3f + 2f * i); // within reach from the aisle, above the seated riders' heads
                RouteSupport.Box(lever.gameObject, Vector3.zero, new Vector3(0.3f, 0.5f, 0.3f));
                var lamp = RouteSupport.Node("Lamp", lever.gameObject, new Vector3(1f, 0.8f, 0f));
                lamp.AddComponent<MeshRenderer>().sharedMaterials = new[] { Assets.Material("Lamp") };
                var light = RouteSupport.Node("Light", lamp, Vector3.zero).AddComponent<Light>();
                light.enabled = false;
                var area = RouteSupport.Node("LitArea", lever.gameObject, new Vector3(1f, -0.5f, 0f), 0);
                RouteSupport.Box(area, Vector3.zero, new Vector3(2.6f, 2.5f, 2f), true);
                area.AddComponent<Rigidbody>().isKinematic = true; // its own body, to meet the player riding in the bus
                Fields.Set(area.AddComponent<LightLeverTrigger>(), ("lightLever", lever),
                    ("saveLitObjectsMask", (LayerMask)GameLayers.Mask(GameLayers.Interactable, GameLayers.Player)));
                Fields.Set(lever, ("lights", new[] { light }), ("pullSound", Sound(lever.gameObject, "PullSound")));
            }
            var g = _generator.gameObject;
            g.transform.localPosition = new Vector3(1f, 0.4f, 0.9f); // on the floor by the right wall between the doors, clear of the seats
            RouteSupport.Box(g, Vector3.zero, new Vector3(0.6f, 0.8f, 0.5f));
            var icons = new Renderer[4];
            for (int i = 0; i < icons.Length; i++)
                icons[i] = RouteSupport.Node("EnergyIcon" + (i + 1), g, new Vector3(0.3f, 0.2f * i, 0f)).AddComponent<MeshRenderer>();
            Fields.Set(_generator, ("energyIcons", icons), ("greenMaterial", Assets.Material("EnergyGreen")), ("yellowMaterial", Assets.Material("EnergyYellow")),
                ("orangeMaterial", Assets.Material("EnergyOrange")), ("redMaterial", Assets.Material("EnergyRed")),
                ("turnOnSound", Sound(g, "TurnOnSound")), ("lightOnSound", Sound(g, "LightOnSound")), ("outageSound", Sound(g, "OutageSound", 1f, 5f)),
                ("lowEnergySound", Sound(g, "LowEnergySound", 1f, 60f)));
        }

        // eight windows in the gaps of the side walls (a broken one's gap is open: the air leak pulls riders
        // and pickups out through it); the water surface (hidden at the floor) rises up to 2 m; under 1.5 m of
        // water the underwater profile and the drowning countdown start.
        private void BuildWindows()
        {
            var t = Route.RouteType;
            var windows = new List<BreakableWindow>();
            for (int i = 0; i < 8; i++)
            {
                float side = i < 4 ? -1.3f : 1.3f;
                var w = BusPart("Window" + (i + 1), new Vector3(side, (WindowBottom + WindowTop) / 2f, WindowZ[i % 4]),
                    new Vector3(0.1f, WindowTop - WindowBottom, WindowLength));
                w.GetComponent<BoxCollider>().isTrigger = true; // what is pointed at; the pane below holds bodies in
                // The glass closes the window's gap in the side wall (as thick as the wall) while the window is whole.
                var pane = RouteSupport.Node("Pane", w, Vector3.zero, RouteLayers.BusBody);
                var paneBox = RouteSupport.Box(pane, new Vector3(Mathf.Sign(side) * 0.3f, 0f, 0f), new Vector3(0.6f, WindowTop - WindowBottom, WindowLength));
                // The leak pulls outwards and up a little, so a body lying on the floor by the wall is lifted to the gap.
                var attract = RouteSupport.Node("AttractLocation", w, new Vector3(side * 2f, 0.6f, 0f));
                var window = w.AddComponent<BreakableWindow>();
                Fields.Set(window, ("meshRenderer", w.AddComponent<MeshRenderer>()), ("defaultMaterial", Assets.Material("WindowGlass")),
                    ("brokenMaterial", Assets.Material("WindowBroken")), ("timeToRepair", 2), ("col", w.GetComponent<Collider>()),
                    ("breakSound", Sound(w, "BreakSound")), ("repairSound", Sound(w, "RepairSound")),
                    ("airHissSound", Loop(Sound(w, "AirHissSound", 1f, 60f))), ("waterPouringSound", Loop(Sound(w, "WaterPouringSound", 1f, 60f))),
                    ("isUnderwater", t == RouteType.Underwater), ("attractLocation", attract.transform), ("radiusToAttractPassengers", 2f),
                    ("radiusToAttractPickupables", 2f), ("attractForce", 1500f), ("checkForThingsInterval", 0.5f),
                    ("passengersMask", (LayerMask)GameLayers.Mask(GameLayers.Interactable, RouteLayers.Ragdoll)), // standing, or down (their bones)
                    ("pickupablesMask", (LayerMask)GameLayers.Mask(GameLayers.Interactable)));
                Fields.Set(w.AddComponent<WindowPane>(), ("window", window), ("pane", paneBox));
                windows.Add(window);
            }
            _windows = windows.ToArray();
            var water = RouteSupport.Node("WaterSurface", _bus, Vector3.zero);
            water.SetActive(false);
            // The water in the bus, up to its surface: what floats in it, and what the water pump draws from.
            RouteSupport.Box(water, new Vector3(0f, -1f, 0f), new Vector3(2.6f, 2f, 10f), true);
            water.AddComponent<Rigidbody>().isKinematic = true;
            Fields.Set(water.AddComponent<Utils.Triggers.WaterSurfaceTrigger>(), ("passengersMask", (LayerMask)GameLayers.Mask(GameLayers.Interactable)),
                ("pickupablesMask", (LayerMask)GameLayers.Mask(DropLayer)), // only pickups there: the people share the bus parts' layer
                ("waterBehaviourObjects", new[] { "AdditionalPufferfishDrop", "AdditionalJellyfishJarDrop" }.Select(n => DropPrefab(GameType(n))).ToArray()));
            var volume = Root("GlobalVolume").AddComponent<Volume>();
            var regular = Assets.Get<VolumeProfile>("RegularProfile");
            volume.profile = regular;
            var drowning = Ui.Image("Drowning", _canvas);
            drowning.enabled = false;
            Fields.Set(_busUnit, ("windows", _windows), ("enableBreakableWindows", t == RouteType.Space || t == RouteType.Underwater),
                ("enableSpaceWindows", t == RouteType.Space), ("enableUnderwaterWindows", t == RouteType.Underwater),
                ("enableRandomShakes", t == RouteType.Countryside), ("waterSurface", water), ("maxWaterSurfaceY", 2f),
                ("minWaterSlowdownModifier", 0.4f), ("passengersWaterModifierUpdateInterval", 1f), ("underwaterProfileThreshold", 1.5f),
                ("drowningImage", drowning), ("minDrowningImageScale", 0.2f), ("drowningSound", Sound(_bus, "DrowningSound")),
                ("globalVolume", volume), ("underwaterProfile", Assets.Get<VolumeProfile>("UnderwaterProfile")), ("regularProfile", regular),
                ("busShakeCameraEventArgs", new Player.CameraShakeEventArgs(1f, 1f, 1f)));
            // Where windows break (Space, Underwater), the balance's interval holds unless the options set one.
            if (BusOptions.WindowBreakMin is float min)
                Fields.Set(_balance, ("busWindowBreakMinInterval", min), ("busWindowBreakMaxInterval", BusOptions.WindowBreakMax ?? Math.Max(min, _balance.BusWindowBreakMaxInterval)));
        }

        // the radio above the driver's seat, in fade mode: the calm part plays, the tense part comes in while an inspector is due.
        private void BuildRadio()
        {
            var radio = BusPart("Radio", new Vector3(0.9f, 2f, 2.6f), new Vector3(0.3f, 0.15f, 0.15f));
            var calm = Sound(radio, "CalmPart", 0.65f, 120f);
            calm.loop = true;
            var tense = Sound(radio, "TensePart", 0f, 120f);
            tense.loop = true;
            Fields.Set(radio.AddComponent<Radio>(), ("music", calm), ("calmPart", calm), ("tensePart", tense), ("initiallyPlaying", true),
                ("switchSound", Sound(radio, "SwitchSound")), ("fadeMode", true), ("fadeTime", 1f));
        }
    }

    /// <summary>
    /// A window's glass (the scene's part of a breakable window): its collider fills the window's gap in
    /// the bus's side wall while the window is whole and leaves it open while it is broken.
    /// </summary>
    public class WindowPane : MonoBehaviour
    {
        [SerializeField] private BreakableWindow window;
        [SerializeField] private Collider pane;

        private void Update() => pane.enabled = !window.IsBroken;
    }
}
