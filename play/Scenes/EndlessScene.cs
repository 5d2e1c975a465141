// Host: the endless scene (build index RouteAssets.EndlessScene = 15), built on the route scene's
// set-up (Suburbs riders): a wide closed track split into 16 chunk locations (a corner piece every
// fourth, three straight pieces with a stop each in between), the EndlessManager with the straight
// chunk templates of three route types and a corner template, and at each location the streaming
// trigger (EndlessChunkStreamer) that spawns the chunk a few locations ahead and removes the one a
// few behind as the bus passes. The managers get their endless flags; the sudden rules are split
// into big (features, windows, gravity) and small (bans, percentages) pools; the score goes to the
// leaderboard "ENDLESS" that the hub's TV reads.
using System.Collections.Generic;
using System.Linq;
using Bus;
using Bus.Stops;
using Controllers;
using Endless;
using Menus;
using Passengers;
using Routes.Assessment;
using Shopkeepers;
using SuddenRules;
using SuddenRules.Rules;
using Unity.AI.Navigation;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

namespace Play
{
    public sealed class EndlessScene : SceneSetup
    {
        public const float TrackRadius = 80f;
        public const int Locations = 16, Ahead = 5, Behind = 2, StopsPerSide = 3;
        public static readonly RouteType[] ChunkTypes = { RouteType.Suburbs, RouteType.Countryside, RouteType.Beach };

        private readonly RouteScene _route = new RouteScene();
        private SplineContainer _track;

        public override void Build()
        {
            _route.Index = Index;
            _route.Build();
            T Find<T>() where T : Object => Object.FindObjectOfType<T>(true);
            if (!RouteScene.Options.Intros) PlayerPrefs.SetInt("showedEndlessTutorial", 1);

            // The route's own loop and stops give way to the endless track and its chunks.
            foreach (var stop in Object.FindObjectsOfType<BusStop>(true)) stop.gameObject.SetActive(false);
            _track = new GameObject("EndlessTrack").AddComponent<SplineContainer>();
            const int knots = 16;
            float handle = TrackRadius * 4f / 3f * Mathf.Tan(Mathf.PI / (2f * knots));
            for (int i = 0; i < knots; i++)
            {
                float a = -2f * Mathf.PI * i / knots;
                var tangent = new Vector3(Mathf.Sin(a), 0f, -Mathf.Cos(a)) * handle;
                _track.Spline.Add(new BezierKnot(new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * TrackRadius, -tangent, tangent));
            }
            _track.Spline.Closed = true;
            float length = _track.CalculateLength();

            var routeController = Find<RouteController>();
            Fields.Set(routeController, ("isEndless", true), ("track", _track), ("busStops", new BusStop[0]), ("initialDistancePercentage", 0f));
            Fields.Set(Find<PassengersManager>(), ("isEndless", true));
            Fields.Set(Find<ControllerManager>(), ("isEndless", true));
            Fields.Set(Find<ShopkeeperManager>(), ("isEndless", true));
            var assessment = Find<AssessmentManager>();
            var endMenu = Find<GameEndMenu>();
            var endPanel = (GameObject)Fields.Get(endMenu, "endlessEndPanel");
            var restart = Ui.Button("EndlessRestart", endPanel, endMenu.Restart);
            Ui.Button("EndlessHub", endPanel, endMenu.Hub);
            Ui.Button("EndlessMainMenu", endPanel, endMenu.MainMenu);
            Fields.Set(endMenu, ("firstItemEndless", restart.gameObject));
            Fields.Set(assessment, ("isEndless", true), ("leaderboardName", "ENDLESS"), ("endlessAssessmentBar", EndlessBar(endPanel)));
            SplitRules(Find<SuddenRulesManager>());

            // The chunk locations and their streaming triggers.
            var locationsRoot = new GameObject("ChunkLocations");
            var locations = new Transform[Locations];
            var rotations = new IndecesRotationsY[Locations];
            for (int i = 0; i < Locations; i++)
            {
                float t = (float)i / Locations;
                var go = RouteSupport.Node("Location" + i, locationsRoot, Point(t));
                float yaw = Quaternion.LookRotation(Point(t + 0.001f) - Point(t), Vector3.up).eulerAngles.y;
                rotations[i] = new IndecesRotationsY { index = i, rotationY = yaw };
                locations[i] = go.transform;
                var trigger = RouteSupport.Node("StreamTrigger", go, Vector3.zero);
                trigger.transform.position = Point(t + 0.5f / Locations) + Vector3.up;
                RouteSupport.Box(trigger, Vector3.zero, new Vector3(8f, 2f, 1f), true);
                Fields.Set(trigger.AddComponent<EndlessChunkStreamer>(), ("index", i), ("locations", Locations), ("ahead", Ahead), ("behind", Behind),
                    ("busMask", (LayerMask)(1 << GameLayers.Bus)));
            }

            var manager = new GameObject("EndlessManager").AddComponent<EndlessManager>();
            float chunk = 1f / Locations;
            Fields.Set(manager, ("chunkLocations", locations), ("indecesRotationsY", rotations), ("busStopsPerSide", StopsPerSide),
                ("straightChunksPrefabs", ChunkTypes.Select(t => StraightChunk(t, length)).ToArray()), ("cornerChunksPrefabs", new[] { CornerChunk() }),
                ("chunkIndexPassengersAmounts", new[] { Amount(0, 1), Amount(3, 2), Amount(9, 3), Amount(18, 4) }),
                ("initialChunks", Ahead), ("straightChunkDistance", chunk), ("cornerChunkDistance", chunk),
                ("pauseMenu", Find<PauseMenu>()), ("proceedAction", Inputs.Ref("Proceed", "<Keyboard>/space")));
            Fields.Set(manager, ("stopsSurvivedTMP", Ui.Text("StopsSurvived", endPanel)), ("highscoreStopsSurvivedTMP", Ui.Text("BestStops", endPanel)),
                ("timeSpentTMP", Ui.Text("TimeSpent", endPanel)));
            // The first-time endless intro sits with the route's intros (it pauses the run until Proceed).
            var intros = ((GameObject)Fields.Get(Find<Money.MoneyManager>(), "moneyGoalTutorialPanel")).transform.parent.gameObject;
            var intro = Ui.Node("EndlessIntro", intros, false);
            var introWindow = Ui.Node("Window1", intro, false);
            Ui.Text("Text", introWindow, "endless intro: the run goes on while the score stays above E");
            Fields.Set(manager, ("endlessTutorialPanel", intro), ("endlessTutorialFirstWindow", introWindow));
            RouteSupport.Fill(manager.gameObject, locationsRoot);
            EngineHost.Log("[Host] endless: " + Locations + " chunk locations, straight chunks of " + string.Join(", ", ChunkTypes));
        }

        public override string Aim(string target) => _route.Aim(target);

        private static ChunkIndexPassengersAmount Amount(int index, int amount) => new ChunkIndexPassengersAmount { chunkIndex = index, passengersAmount = amount };

        private Vector3 Point(float t)
        {
            t -= Mathf.Floor(t);
            return (float3)_track.EvaluatePosition(t);
        }

        /// <summary>The final bar of the endless panel (score against the thresholds and the best run's mark).</summary>
        private static AssessmentBar EndlessBar(GameObject panel)
        {
            var node = Ui.Node("EndlessAssessment", panel);
            var bar = node.AddComponent<AssessmentBar>();
            Fields.Set(bar, ("assessmentSlider", Ui.Slider("Score", node, 0f, 1f, _ => { })), ("assessmentAnimationDuration", 0.2f), ("isFinalBar", true),
                ("fillingCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))), ("noteImage", Ui.Image("Grade", node)));
            foreach (var g in new[] { "e", "d", "c", "b", "a", "s", "f" })
                Fields.Set(bar, (g + "NoteSprite", Assets.Sprite("Note" + g.ToUpperInvariant())));
            RouteSupport.Fill(node);
            return bar;
        }

        /// <summary>Big rules change the ride (features, windows, gravity, doors); small ones ban or tune.</summary>
        public static bool IsBigRule(SuddenRule rule)
        {
            var name = rule.GetType().Name;
            return name.StartsWith("RuleApply") || name.StartsWith("RuleEnable") || name == "RuleWeakerGravity" || name == "RuleDoorBreak";
        }

        private static void SplitRules(SuddenRulesManager rules)
        {
            var pool = (List<SuddenRule>)Fields.Get(rules, "suddenRulesOptions");
            Fields.Set(rules, ("bigSuddenRulesOptions", pool.Where(IsBigRule).ToList()), ("smallSuddenRulesOptions", pool.Where(r => !IsBigRule(r)).ToList()));
        }

        private static GameObject CornerChunk() => Assets.Get<GameObject>("EndlessCorner", null, () =>
        {
            var prefab = EngineHost.NewPrefab("EndlessCorner");
            Fields.Set(prefab.AddComponent<EndlessChunk>(), ("routeType", RouteType.Suburbs), ("isCorner", true));
            return prefab;
        });

        /// <summary>A straight chunk of a route type: its stop halfway along, with the spawn, stop and reset triggers and the riders' spots.</summary>
        private GameObject StraightChunk(RouteType type, float length) => Assets.Get<GameObject>("EndlessStraight" + type, null, () =>
        {
            var prefab = EngineHost.NewPrefab("EndlessStraight" + type);
            var chunk = prefab.AddComponent<EndlessChunk>();
            // The chunk's frame is the one of location 0; every location is the same piece of the circle turned.
            var origin = Point(0f);
            var frame = Quaternion.LookRotation(Point(0.001f) - origin, Vector3.up);
            Vector3 Local(float metres) => Quaternion.Inverse(frame) * (Point(metres / length) - origin);
            float middle = 0.5f * length / Locations;
            var stopGo = RouteSupport.Node("BusStop", prefab, Local(middle));
            stopGo.transform.localRotation = Quaternion.Inverse(frame) * Quaternion.LookRotation(Point((middle + 0.1f) / length) - Point(middle / length), Vector3.up);
            BoxCollider Trigger(float metres) => RouteSupport.Box(stopGo, stopGo.transform.InverseTransformPoint(prefab.transform.TransformPoint(Local(middle + metres))) + Vector3.up,
                new Vector3(1f, 2f, 1f), true);
            var spawn = Trigger(-12f);
            var stop = Trigger(5.5f);
            var reset = Trigger(14f);
            var spots = new Transform[6];
            for (int s = 0; s < spots.Length; s++)
                spots[s] = RouteSupport.Node("Spot" + s, stopGo, new Vector3(7f + s / 3, 0f, -2f + 2f * (s % 3))).transform;
            var links = new NavMeshLink[2];
            for (int l = 0; l < links.Length; l++) links[l] = RouteSupport.Node("Link" + l, stopGo, Vector3.zero).AddComponent<NavMeshLink>();
            var sign = RouteSupport.Node("NameSign", stopGo, new Vector3(4f, 2f, 3f));
            var busStop = stopGo.AddComponent<BusStop>();
            Fields.Set(busStop, ("route", RouteAssets.Of(type)), ("spawnRoutePassengers", false), ("nameSign", sign), ("nameTMP", Ui.Text("Name", sign)),
                ("spawnLocations", spots), ("busMask", (LayerMask)(1 << GameLayers.Bus)), ("spawnTrigger", spawn), ("stopTrigger", stop),
                ("resetTrigger", reset), ("resetTime", 5f), ("minPassengers", 1), ("maxPassengers", 1), ("_links", links),
                ("passengersToSpawn", new PassengerTypeToSpawn[0]));
            Fields.Set(chunk, ("routeType", type), ("busStop", busStop), ("isCorner", false));
            RouteSupport.Fill(prefab);
            return prefab;
        });
    }

    /// <summary>
    /// The endless track's streaming trigger at one chunk location: when the bus passes the middle
    /// of location i, the chunk `ahead` locations further on is laid (its slot was cleared when the
    /// bus passed it a lap before) and the one `behind` locations back is taken away.
    /// </summary>
    public class EndlessChunkStreamer : MonoBehaviour
    {
        [SerializeField] private EndlessManagerSocket endlessManagerSocket;
        [SerializeField] private int index;
        [SerializeField] private int locations;
        [SerializeField] private int ahead;
        [SerializeField] private int behind;
        [SerializeField] private LayerMask busMask;

        private void OnTriggerEnter(Collider other)
        {
            if ((busMask.value & 1 << other.gameObject.layer) == 0) return;
            endlessManagerSocket.Instance.RemoveChunksByIndeces(new[] { (index - behind + locations) % locations });
            endlessManagerSocket.Instance.SpawnChunksByIndeces(new[] { (index + ahead) % locations });
        }
    }
}
