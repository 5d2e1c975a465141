// Host: the project's Route data assets and puttable data assets, shared by the hub and the route scenes.
// Made once per program (remade after EngineHost.Reset), like the sockets:
//   RouteAssets.All                 the six Route assets, in RouteType order (Suburbs .. Underwater).
//   RouteAssets.Of(RouteType)       one of them.
//   RouteAssets.DayScene(t) = 3..8, NightScene(t) = 9..14 (build indices), RouteAssets.EndlessScene = 15.
//   RouteAssets.Puttables           all puttable data assets (6 day + 6 night per route, E..S order).
//   RouteAssets.Puttable(id)        one by id: "<route>-<day|night>-<grade>", e.g. "suburbs-day-E".
//   RouteAssets.InGamePrefab(id)    its in-game template (empty; a route scene may add components to it).
//   GameLayers                      the layer numbers the scenes use (named once in the layer table).
// Route values: name tags "Route<Type>Name", the night route opens from day grade C ('C' threshold),
// achievements "ACH_COMPLETE_<TYPE>[_NIGHT][_S]", money goal 100. Stops, passenger weights and the
// rest are left at their empty defaults for the route scenes to fill (Fields.Set on the asset).
// Puttables: grades D, B and S are upgrades, E, C and A decorations; wall items (not on the floor);
// none initially unlocked. Hub prefab: a PuttableItem with a 0.4 box collider on GameLayers.PuttableItem.
using System.Collections.Generic;
using System.Linq;
using Hub.Puttables;
using Passengers;
using Routes;
using UnityEngine;

namespace Play
{
    public static class GameLayers
    {
        public const int Interactable = 8, PuttableSurface = 9, PuttableItem = 10, Player = 11, Bus = 12, Ground = 13;

        /// <summary>Names the layers in the layer table (as the project's tag manager does).</summary>
        public static void Name()
        {
            LayerMask.SetLayerName(Interactable, "Interactable");
            LayerMask.SetLayerName(PuttableSurface, "PuttableSurface");
            LayerMask.SetLayerName(PuttableItem, "PuttableItem");
            LayerMask.SetLayerName(Player, "Player");
            LayerMask.SetLayerName(Bus, "Bus");
            LayerMask.SetLayerName(Ground, "Ground");
        }

        public static int Mask(params int[] layers) => layers.Aggregate(0, (m, l) => m | 1 << l);
    }

    public static class RouteAssets
    {
        public static readonly RouteType[] Types =
            { RouteType.Suburbs, RouteType.Countryside, RouteType.Beach, RouteType.Space, RouteType.Prehistoric, RouteType.Underwater };

        public static readonly string[] Grades = { "E", "D", "C", "B", "A", "S" };

        public const int EndlessScene = 15;
        public static int DayScene(RouteType t) => 3 + System.Array.IndexOf(Types, t);
        public static int NightScene(RouteType t) => 9 + System.Array.IndexOf(Types, t);

        public static Route[] All => Types.Select(Of).ToArray();

        public static IEnumerable<PuttableData> Puttables =>
            Types.SelectMany(t => Of(t).PuttableDatas.Concat(Of(t).NightPuttableDatas));

        public static PuttableData Puttable(string id) => Puttables.First(p => p.Id == id);

        public static GameObject InGamePrefab(string id) => Puttable(id).Puttable.InGamePrefab;

        public static Route Of(RouteType type) => Assets.Get<Route>(type.ToString(), route =>
        {
            GameLayers.Name();
            string upper = type.ToString().ToUpperInvariant();
            Fields.Set(route, ("routeType", type), ("sceneId", DayScene(type)), ("nightSceneId", NightScene(type)),
                ("routeNameTag", "Route" + type + "Name"), ("routeSprite", Assets.Sprite("Route" + type)),
                ("routeDescriptionTag", "Route" + type + "Description"), ("routeFeaturesTag", "Route" + type + "Features"),
                ("noteToUnlockNightRoute", 'C'), ("nightRouteFeaturesTag", "Route" + type + "NightFeatures"),
                ("nightRouteUnlocked", false), ("routeMoneyGoal", 100),
                ("completeAchievementID", "ACH_COMPLETE_" + upper), ("completeNightAchievementID", "ACH_COMPLETE_" + upper + "_NIGHT"),
                ("completeWithSAchievementID", "ACH_COMPLETE_" + upper + "_S"), ("completeWithSNightAchievementID", "ACH_COMPLETE_" + upper + "_NIGHT_S"));
            foreach (bool night in new[] { false, true })
                foreach (var grade in Grades)
                    Fields.Set(route, (char.ToLowerInvariant(grade[0]) + (night ? "NightPuttableData" : "PuttableData"), MakePuttable(type, night, grade)));
        });

        private static PuttableData MakePuttable(RouteType type, bool night, string grade)
        {
            string id = type.ToString().ToLowerInvariant() + (night ? "-night-" : "-day-") + grade;
            bool upgrade = grade is "D" or "B" or "S";
            return Assets.Get<PuttableData>(id, data => Fields.Set(data, ("id", id), ("puttablePrefab", HubPrefab(id)),
                ("puttableNameTag", "Puttable_" + id), ("puttableDescriptionTag", "Puttable_" + id + "_Description"),
                ("puttableIcon", Assets.Sprite("PuttableIcon_" + id)), ("isOnFloor", false), ("ignoreCornersWhenPutting", false),
                ("isUpgrade", upgrade), ("isNight", night), ("initiallyUnlocked", false), ("isTemplate", false)));
        }

        /// <summary>The hub template of a puttable: box, renderer, PuttableItem; its in-game template is an empty one.</summary>
        private static GameObject HubPrefab(string id)
        {
            var prefab = EngineHost.NewPrefab("Puttable_" + id);
            prefab.layer = GameLayers.PuttableItem;
            prefab.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.1f);
            var renderer = prefab.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { Assets.Material("PuttableDefault") };
            var item = prefab.AddComponent<PuttableItem>();
            Fields.Set(item, ("defaultMaterial", Assets.Material("PuttableDefault")), ("translucentMaterial", Assets.Material("PuttableTranslucent")),
                ("defaultColor", Color.white), ("unableToPutColor", Color.red), ("ableToPutColor", Color.green),
                ("meshRenderers", new[] { renderer }), ("inGamePrefab", EngineHost.NewPrefab("InGame_" + id)),
                ("puttableLayerMask", (LayerMask)GameLayers.Mask(GameLayers.PuttableSurface)),
                ("puttableBlockingLayersMask", (LayerMask)GameLayers.Mask(0, GameLayers.Interactable)),
                ("puttableItemLayerMask", (LayerMask)GameLayers.Mask(GameLayers.PuttableItem)),
                ("ghostDistance", 3f), ("materialToChangeIndex", 0));
            return prefab;
        }
    }
}
