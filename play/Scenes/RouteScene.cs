// Host: the route scenes (build indices 3..8 by day, 9..14 by night), one set-up for all of them;
// the route's type and day/night come from its Route asset (RouteAssets). The scene holds the
// managers, a closed track with its bus stops, the bus (doors, seats, trigger, player inside),
// the shadow bus the passengers' agents walk on, the HUD and the menus. Parts are in Scenes/Route/.
// `aim X` turns the player to the object X (regular state) or puts the hand cursor on it (while
// handing); X is an object name, "passenger" (the nearest rider) or "passenger:N" (the Nth aboard).
using System.Linq;
using Passengers;
using Routes;
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene : SceneSetup
    {
        /// <summary>The values a route scene is built with; tests and the start option may change them before loading.</summary>
        public static RouteOptions Options = new RouteOptions();

        static RouteScene() => EngineHost.Resetting += () => Options = new RouteOptions();

        public Route Route { get; private set; }
        public bool IsNight { get; private set; }

        /// <summary>The route asset and day/night of a build index (3..8 day, 9..14 night).</summary>
        public static (Route route, bool night) RouteOf(int index)
        {
            foreach (var route in RouteAssets.All)
            {
                if (route.SceneId == index) return (route, false);
                if (route.NightSceneId == index) return (route, true);
            }
            return (RouteAssets.All[0], false);
        }

        public override void Build()
        {
            RouteSupport.UseRepositoryResources();
            RouteSupport.FetchSockets();
            Inputs.Action("Interact", "<Mouse>/leftButton"); // bound before the name-only Inputs.Ref("Interact") calls below
            GameLayers.Name();
            RouteLayers.Name();
            (Route, IsNight) = RouteOf(Index);
            if (Options.Seed != 0) Random.InitState(Options.Seed + Index);
            if (!Options.Intros)
                foreach (var intro in new[] { "MoneyGoal", "Night", "Countryside", "Beach", "Prehistoric", "Underwater", "Space", "BanningRules" })
                    PlayerPrefs.SetInt("showed" + intro + "Tutorial", 1);
            ConfigureRoute();

            Common.SteamManager();
            Common.EventSystem();
            Fields.Set(Common.LocalizationManager(), ("phrasePriorities", PhrasePriorities()));
            Texts();
            Root("Keys").AddComponent<HubKeys>(); // Escape is Cancel and Pause; presses between frames land in the next frame
            BuildManagers();
            BuildWorld();
            BuildBus();
            BuildPlayer();
            BuildUi();
            WireManagers();
            BuildFightsAndVisitors();
            BuildBusSystems();
            RouteSupport.Fill(_roots.ToArray());
            Common.DataPersistanceManager(); // last: its Start loads the save into objects whose Start has run
            EngineHost.Log("[Host] route " + Route.RouteType + (IsNight ? " (night)" : " (day)") + ": " + _stops.Length + " stops");
        }

        public override string Aim(string target) => AimAt(target);

        /// <summary>The fights, inspector, shopkeeper and consumables parts (Route/Visitors*.cs), when present.</summary>
        partial void BuildFightsAndVisitors();

        /// <summary>The bus systems, extras, in-bus upgrades and sudden rules parts (Route/BusSystems*.cs), when present.</summary>
        partial void BuildBusSystems();
    }

    /// <summary>Tunable values of a route scene (plain defaults; tests shorten them).</summary>
    public class RouteOptions
    {
        public int Stops = 5;
        public float BusSpeed = 12f;
        public float StopTime = 2f;
        public int MinPassengers = 1, MaxPassengers = 2;
        public int StopsWithoutNpcs = 1;
        public int TicketCost = 5;
        public int Tickets = 20;
        /// <summary>Chance that a rider carries a valuable (a wallet).</summary>
        public float ValuableChance = 0.1f;
        /// <summary>Night routes: chance, every few seconds, that a rider next to the conductor in the dark takes money from the bag.</summary>
        public float StealInDarkChance = 0.5f;
        /// <summary>Route payment weights for waiting payers: cash, card, pass, fake cash, invalid card, forged pass.</summary>
        public float[] PaymentWeights = { 3f, 2f, 1f, 0.5f, 0.5f, 0.5f };
        public float ControllerThreshold = 0.8f, ShopkeeperThreshold = 0.05f;
        /// <summary>false: the first-time intros count as seen (their PlayerPrefs flags are set at load).</summary>
        public bool Intros = true;
        /// <summary>Seeds the random numbers at load, so a route plays the same each time (0: left to the clock).</summary>
        public int Seed = 1;
    }

    /// <summary>Layers the route scenes add to GameLayers.</summary>
    public static class RouteLayers
    {
        public const int Handing = 14, Ragdoll = 15, BusBody = 16;

        public static void Name()
        {
            LayerMask.SetLayerName(Handing, "Handing");
            LayerMask.SetLayerName(Ragdoll, "Ragdoll");
            LayerMask.SetLayerName(BusBody, "BusBody");
            // The bus's walls hold in thrown and knocked-out bodies (ragdoll bones); the riders walk by their agents.
            Physics.IgnoreLayerCollision(BusBody, GameLayers.Interactable);
            // Handed things (items, hands, bag, ticket roll) are only pointed at, never touch anything (the layer collision matrix).
            for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(Handing, layer);
            // The player's body does not shove the people in the bus (they are placed by their agents), nor their bones.
            Physics.IgnoreLayerCollision(GameLayers.Player, GameLayers.Interactable);
            Physics.IgnoreLayerCollision(GameLayers.Player, Ragdoll);
        }
    }
}
