// Host, route scenes: the world — flat ground, a closed circular track (a spline of 8 knots),
// the bus stops on it (spawn, stop and reset triggers, spawn spots on the right of the road, links
// to the doors), the shadow bus with its seats and walkable floor, and the bus itself: trigger on
// the Bus layer, four door leaves, two entrances, night levers and generator, sounds.
using System.Collections.Generic;
using System.Linq;
using Bus;
using Bus.Doors;
using Bus.Night;
using Bus.Seats;
using Bus.Stops;
using Passengers;
using TMPro;
using Unity.AI.Navigation;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Splines;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>
        /// Radius in metres. With 8 knots the loop is close to a circle about 2π·40 ≈ 251 m long.
        /// </summary>
        public const float TrackRadius = 40f;
        /// <summary>
        /// 100 m below the ground, whose box spans y -1..0, which keeps the shadow bus floor well
        /// away from the world the player sees.
        /// </summary>
        public static readonly Vector3 ShadowBusPosition = new Vector3(0f, -100f, 0f);

        /// <summary>
        /// Every root object of the scene. Root fills it, and BuildUi adds the canvas and the
        /// loader.
        /// </summary>
        private readonly List<GameObject> _roots = new List<GameObject>();
        private SplineContainer _track;
        private BusStop[] _stops;
        private GameObject _shadowBus, _bus;
        private BusUnit _busUnit;
        private RouteController _routeController;
        private Seat[] _seats;
        private Generator _generator;

        /// <summary>
        /// Creates a parentless object and records it in _roots. Children such as each BusStop
        /// object are created with new GameObject and reached through their root instead.
        /// </summary>
        private GameObject Root(string name)
        {
            var go = new GameObject(name);
            _roots.Add(go);
            return go;
        }

        /// <summary>
        /// Builds the ground, track, stops and shadow bus in that order. Point reads _track, so the
        /// spline has to be finished and closed before the stops are placed.
        /// </summary>
        private void BuildWorld()
        {
            var ground = Root("Ground");
            ground.layer = GameLayers.Ground;
            // A 200 × 200 box, 1 m thick, centred half a metre down so that its top is at y = 0.
            RouteSupport.Box(ground, new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));

            _track = Root("Track").AddComponent<SplineContainer>();
            var spline = _track.Spline; // a container starts with one empty spline
            const int knots = 8;
            // Bezier handle length for a circular arc is radius · 4/3 · tan(θ/4) with θ = 2π/8, so
            // 40 · 4/3 · tan(π/16) ≈ 10.6 m.
            float handle = TrackRadius * 4f / 3f * Mathf.Tan(Mathf.PI / (2f * knots));
            for (int i = 0; i < knots; i++)
            {
                // Counter-clockwise seen from above, starting on the +x axis: the right of the road is outside.
                float a = -2f * Mathf.PI * i / knots;
                var pos = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * TrackRadius;
                // The tangent is perpendicular to the radius and points toward the next knot. The
                // in-tangent is its negation, so the curve stays smooth through each knot.
                var tangent = new Vector3(Mathf.Sin(a), 0f, -Mathf.Cos(a)) * handle;
                spline.Add(new BezierKnot(pos, -tangent, tangent));
            }
            // Closing adds the segment from the eighth knot back to the first.
            spline.Closed = true;

            // About 251 m; used to turn metre offsets into fractions of the loop.
            float length = _track.CalculateLength();
            var stopsRoot = Root("BusStops");
            _stops = new BusStop[Route.BusStopsPercentages.Length];
            for (int i = 0; i < _stops.Length; i++)
            {
                // p is a fraction of the loop, and Point wraps it, so values just outside 0..1
                // still land on the track.
                float p = Route.BusStopsPercentages[i];
                var go = new GameObject("BusStop" + i);
                go.transform.SetParent(stopsRoot.transform, false);
                go.transform.position = Point(p);
                // Faces along the track, from p toward a point 0.001 of the loop ahead (about 0.25
                // m).
                go.transform.rotation = Quaternion.LookRotation(Point(p + 0.001f) - Point(p), Vector3.up);
                // A 1 × 2 × 1 trigger at the track point that many metres from the stop, converted
                // into the stop's local space and lifted 1 m. For example, -15 m is -15/251 ≈
                // -0.06 of the loop, which Point wraps to about 0.94 for a stop at 0.
                BoxCollider Trigger(float metres) => RouteSupport.Box(go, go.transform.InverseTransformPoint(Point(p + metres / length)) + Vector3.up, new Vector3(1f, 2f, 1f), true);
                // The spawn trigger is 15 m before the stop, the stop trigger 5.5 m past it, and
                // the reset trigger 14 m past it.
                var spawn = Trigger(-15f);
                var stop = Trigger(5.5f);
                var reset = Trigger(14f);
                var spots = new Transform[6];
                for (int s = 0; s < spots.Length; s++)
                    spots[s] = RouteSupport.Node("Spot" + s, go, new Vector3(7f + s / 3, 0f, -2f + 2f * (s % 3))).transform;
                var links = new NavMeshLink[2];
                for (int l = 0; l < links.Length; l++) links[l] = RouteSupport.Node("Link" + l, go, Vector3.zero).AddComponent<NavMeshLink>();
                var sign = RouteSupport.Node("NameSign", go, new Vector3(4f, 2f, 3f));
                var stopComponent = go.AddComponent<BusStop>();
                // busMask is the single bit of GameLayers.Bus, the layer of the trigger BuildBus
                // puts on the bus. The passenger range comes from Options, and the reset time is 5
                // s.
                Fields.Set(stopComponent, ("_index", i), ("route", Route), ("spawnRoutePassengers", false), ("nameSign", sign),
                    ("nameTMP", Ui.Text("Name", sign)), ("spawnLocations", spots), ("busMask", (LayerMask)(1 << GameLayers.Bus)),
                    ("spawnTrigger", spawn), ("stopTrigger", stop), ("resetTrigger", reset), ("resetTime", 5f),
                    ("minPassengers", Options.MinPassengers), ("maxPassengers", Options.MaxPassengers), ("_links", links));
                _stops[i] = stopComponent;
            }

            // The shadow bus: a still copy of the bus floor the agents walk on; riders copy their agent's local place.
            _shadowBus = Root("ShadowBus");
            _shadowBus.transform.position = ShadowBusPosition;
            var seats = new List<Seat>();
            // Five seats run down the left side (x -0.8, z -3 to 3 in 1.5 m steps), plus one on
            // the right at the front (0.8, 3).
            foreach (var (x, z) in new[] { (-0.8f, -3f), (-0.8f, -1.5f), (-0.8f, 0f), (-0.8f, 1.5f), (-0.8f, 3f), (0.8f, 3f) })
            {
                var seat = RouteSupport.Node("Seat", _shadowBus, new Vector3(x, 0f, z));
                var sit = RouteSupport.Node("SitDown", seat, Vector3.zero);
                // GoTo sits half the seat's x offset toward the centre line: for x = -0.8 it is at
                // local +0.4, which is bus x -0.4.
                var goTo = RouteSupport.Node("GoTo", seat, new Vector3(-x * 0.5f, 0f, 0f));
                seats.Add(Fields.Set(seat.AddComponent<Seat>(), ("sitDownLocation", sit.transform), ("goToLocation", goTo.transform)));
            }
            _seats = seats.ToArray();
            var c = ShadowBusPosition;
            // Two quads: the 2.2 × 9 m bus floor around ShadowBusPosition and the 200 × 200 m
            // ground. Indices give two triangles per quad, and areas has one entry per triangle,
            // so the first two triangles are bus floor and the last two are stop area.
            NavMesh.SetTriangulation(new NavMeshTriangulation
            {
                // The shadow bus floor, and the ground where people walk to and from the stops.
                vertices = new[]
                {
                    c + new Vector3(-1.1f, 0f, -4.5f), c + new Vector3(1.1f, 0f, -4.5f), c + new Vector3(1.1f, 0f, 4.5f), c + new Vector3(-1.1f, 0f, 4.5f),
                    new Vector3(-100f, 0f, -100f), new Vector3(100f, 0f, -100f), new Vector3(100f, 0f, 100f), new Vector3(-100f, 0f, 100f),
                },
                indices = new[] { 0, 2, 1, 0, 3, 2, 4, 6, 5, 4, 7, 6 },
                areas = new[] { BusFloorArea, BusFloorArea, BusStopArea, BusStopArea },
            });
        }

        /// <summary>
        /// Wraps t into [0, 1) before evaluating, so 1.02 becomes 0.02 and -0.06 becomes 0.94. The
        /// float3 result is converted to Vector3.
        /// </summary>
        private Vector3 Point(float t)
        {
            t -= Mathf.Floor(t);
            return (float3)_track.EvaluatePosition(t);
        }

        /// <summary>Where the side windows are along the bus (centres), their length and height.</summary>
        public static readonly float[] WindowZ = { -3.6f, -1.2f, 1.2f, 3.6f };
        public const float WindowLength = 1.2f, WindowBottom = 1.2f, WindowTop = 2f;

        /// <summary>The solid stretches of a side wall (along the bus, -5.5..5.5) between the gaps.</summary>
        private static IEnumerable<(float, float)> Spans(IEnumerable<(float from, float to)> gaps)
        {
            float at = -5.5f;
            foreach (var (from, to) in gaps.OrderBy(g => g.from))
            {
                if (from > at) yield return (at, from);
                at = Mathf.Max(at, to);
            }
            if (at < 5.5f) yield return (at, 5.5f);
        }

        /// <summary>A piece of side wall (thick, so a fast body does not pass through within one physics step).</summary>
        private static void Wall(GameObject body, float side, float from, float to, float bottom, float top) =>
            RouteSupport.Box(body, new Vector3(1.6f * side, (bottom + top) / 2f, (from + to) / 2f), new Vector3(0.6f, top - bottom, to - from));

        /// <summary>
        /// Builds the bus body, doors, night gear and controllers. RouteController receives _track
        /// and _stops, so BuildWorld runs first.
        /// </summary>
        private void BuildBus()
        {
            _bus = Root("Bus");
            var rb = _bus.AddComponent<Rigidbody>();
            // Kinematic and without gravity, so the physics step does not move it.
            rb.isKinematic = true;
            rb.useGravity = false;
            // Sits on the Bus layer that each stop's busMask selects; the box is 2.6 × 2.5 × 10 m
            // with its bottom at the bus origin.
            var trigger = RouteSupport.Node("BusTrigger", _bus, Vector3.zero, GameLayers.Bus);
            RouteSupport.Box(trigger, new Vector3(0f, 1.25f, 0f), new Vector3(2.6f, 2.5f, 10f), true);
            var bottom = RouteSupport.Node("BottomPoint", _bus, Vector3.zero);
            // The body: walls and roof keep knocked-out riders inside. The side walls are open at the
            // windows (each window's pane closes its gap while it is whole, BuildWindows), the right one
            // at the doors too: a strip below and one above the windows, pillars between them.
            var body = RouteSupport.Node("Body", _bus, Vector3.zero, RouteLayers.BusBody);
            var windowGaps = WindowZ.Select(z => (z - WindowLength / 2f, z + WindowLength / 2f)).ToArray();
            foreach (var side in new[] { -1f, 1f })
            {
                // Only the right side (side > 0) has door gaps, each 1.2 m wide and centred on z
                // ±2.5, where the door leaves are placed.
                var doorGaps = side > 0f ? new[] { (-3.1f, -1.9f), (1.9f, 3.1f) } : new (float, float)[0];
                foreach (var (from, to) in Spans(doorGaps))
                {
                    // Below and above the window band, only the door gaps are left open.
                    Wall(body, side, from, to, 0f, WindowBottom);
                    Wall(body, side, from, to, WindowTop, 2.5f);
                }
                // The window band is also cut at the windows.
                foreach (var (from, to) in Spans(doorGaps.Concat(windowGaps)))
                    Wall(body, side, from, to, WindowBottom, WindowTop);
            }
            // End walls 0.6 m thick at z ±5.3, and a roof 11.2 m long at y 2.8, close the box.
            RouteSupport.Box(body, new Vector3(0f, 1.25f, 5.3f), new Vector3(3.8f, 2.5f, 0.6f));
            RouteSupport.Box(body, new Vector3(0f, 1.25f, -5.3f), new Vector3(3.8f, 2.5f, 0.6f));
            RouteSupport.Box(body, new Vector3(0f, 2.8f, 0f), new Vector3(3.8f, 0.6f, 11.2f));

            var doors = new List<BusDoor>();
            var entrances = new List<Transform>();
            foreach (var z in new[] { 2.5f, -2.5f })
            {
                foreach (var right in new[] { false, true })
                {
                    // Two leaves per doorway at x 1.3, 0.4 m either side of its centre: the front
                    // doorway at z 2.5, the rear at -2.5.
                    var leaf = RouteSupport.Node("Door" + (z > 0 ? "Front" : "Rear") + (right ? "R" : "L"), _bus, new Vector3(1.3f, 1f, z + (right ? -0.4f : 0.4f)), RouteLayers.BusBody);
                    // Its leaf closes half the doorway; its close clip ends by turning the leaf's collider back on.
                    var leafBox = RouteSupport.Box(leaf, new Vector3(0.3f, 0.25f, right ? 0.1f : -0.1f), new Vector3(0.6f, 2.5f, 0.6f));
                    var animator = leaf.AddComponent<Animator>();
                    animator.RegisterBoolTransition("IsOpen", false, "Close", 0.5f);
                    animator.RegisterEvent("Close", 0.5f, "EnableColliders");
                    // Doors are added in the order front L, front R, rear L, rear R, which is the
                    // order of the doors array, and all start closed.
                    doors.Add(Fields.Set(leaf.AddComponent<BusDoor>(), ("isRight", right), ("initialIsOpen", false), ("colliders", new Collider[] { leafBox })));
                }
                // Entrances are at floor level just inside the door line (x 1.1), front first,
                // then rear.
                entrances.Add(RouteSupport.Node("Entrance" + (z > 0 ? "Front" : "Rear"), _bus, new Vector3(1.1f, 0f, z)).transform);
            }
            var levers = new LightLever[4];
            for (int i = 0; i < 4; i++)
            {
                // Levers stand on the left at z -4, -2, 0 and 2 on the Interactable layer, each
                // with an Animator and an energyCostPerSecond of 1.
                var lever = RouteSupport.Node("LightLever" + (i + 1), _bus, new Vector3(-1f, 1.5f, -4f + 2f * i), GameLayers.Interactable);
                lever.AddComponent<Animator>();
                levers[i] = Fields.Set(lever.AddComponent<LightLever>(), ("energyCostPerSecond", 1f));
            }
            var generator = RouteSupport.Node("Generator", _bus, new Vector3(-1f, 0.5f, 4.5f), GameLayers.Interactable);
            generator.AddComponent<Animator>();
            // The generator gets all four levers, an interactCost of 10, a maxEnergy of 60 and no
            // energy icons.
            _generator = Fields.Set(generator.AddComponent<Generator>(), ("interactCost", 10), ("maxEnergy", 60f), ("lightLevers", levers),
                ("energyIcons", new Renderer[0]));
            var sounds = RouteSupport.Node("BusSounds", _bus, Vector3.zero).AddComponent<BusSounds>();

            _busUnit = _bus.AddComponent<BusUnit>();
            // The levers are also passed one by one as lever1..lever4. Stop time comes from
            // Options and night mode from IsNight, while random shakes and breakable windows are
            // off.
            Fields.Set(_busUnit, ("speedMultiplier", 1.5f), ("manuallyControlDoors", false), ("doors", doors.ToArray()),
                ("stopTime", Options.StopTime), ("entrancesLocations", entrances.ToArray()), ("isNight", IsNight),
                ("lever1", levers[0]), ("lever2", levers[1]), ("lever3", levers[2]), ("lever4", levers[3]), ("soundsController", sounds),
                ("enableRandomShakes", false), ("enableBreakableWindows", false), ("isHub", false), ("textSigns", RouteSupport.Node("TextSigns", _bus, Vector3.zero)),
                ("maxUnderwaterTime", 60f));
            _routeController = _bus.AddComponent<RouteController>();
            // The controller's discontent threshold starts at an Options value, with bounds
            // 0.5..0.9 and steps of 0.05. The shopkeeper's starts at another Options value, with
            // bounds 0.02..0.3 and steps of 0.02. hasDinosaur uses the same prehistoric test as
            // BuildUi.
            Fields.Set(_routeController, ("busController", _busUnit), ("track", _track), ("busStops", _stops), ("route", Route),
                ("isTutorial", false), ("isEndless", false), ("bottomPoint", bottom.transform), ("sideOffset", 0f),
                ("initialDistancePercentage", 0f), ("startConsideringNPCFraction", 0.5f), ("stopsWithoutNPCs", Options.StopsWithoutNpcs),
                ("controllerInitialDiscontentThreshold", Options.ControllerThreshold), ("controllerLowerDiscontentThreshold", 0.5f),
                ("controllerUpperDiscontentThreshold", 0.9f), ("controllerDiscontentThresholdDecrement", 0.05f),
                ("shopkeeperInitialDiscontentThreshold", Options.ShopkeeperThreshold), ("shopkeeperLowerDiscontentThreshold", 0.02f),
                ("shopkeeperUpperDiscontentThreshold", 0.3f), ("shopkeeperDiscontentThresholdIncrement", 0.02f),
                ("hasDinosaur", Route.RouteType == RouteType.Prehistoric), ("nearestDinosaurPosition", -12f), ("farthestDinosaurPosition", -40f),
                ("dinosaurMoveAnimationDuration", 0.5f), ("dinosaurRoar1Delay", 0.5f), ("dinosaurStartRunningDelay", 0.5f), ("dinosaurEndGameDelay", 1f));
            // Starts inactive, 40 m behind the bus centre (the front doors are at +z), matching
            // farthestDinosaurPosition.
            var dinosaur = RouteSupport.Node("Dinosaur", _bus, new Vector3(0f, 0f, -40f));
            dinosaur.SetActive(false);
            Fields.Set(_routeController, ("dinosaur", dinosaur), ("dinosaurAnimator", dinosaur.AddComponent<Animator>()));
        }
    }
}
