// Host, route scenes: the passenger extras. Each extra item kind has a factory asset and an item
// template (the item script with its drop, decal or cloud templates: drops are pickupables, spills
// are cleanable slowing decals, the toxic cloud a flying cloud); the riders of a route carry the
// kinds ExtraItems lists (BusSystemsOptions.ExtraChance per rider). The stinky, sandy, wet and flies
// statuses come at the BusSystemsOptions chances; a flies cloud is a flying cloud over the rider.
// The items' tuning values are the templates' own (ExtraValue: by field name, as an inspector holds them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Passengers;
using Passengers.AdditionalItems;
using Pickupables;
using UnityEngine;
using Utils;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>The extra items riders of a route may carry.</summary>
        public static AdditionalItem[] ExtraItems(RouteType t) => t switch
        {
            RouteType.Suburbs => new[] { AdditionalItem.Beer, AdditionalItem.Speaker, AdditionalItem.Torba, AdditionalItem.Guitar, AdditionalItem.Cane,
                AdditionalItem.Baby, AdditionalItem.Baban, AdditionalItem.Jin, AdditionalItem.Mouthwash, AdditionalItem.TubeBorsch },
            RouteType.Countryside => new[] { AdditionalItem.Chicken, AdditionalItem.AnimalFeedBag, AdditionalItem.PicklesJar, AdditionalItem.LeafBlower,
                AdditionalItem.Cane, AdditionalItem.Torba },
            RouteType.Beach => new[] { AdditionalItem.SmallUmbrella, AdditionalItem.BeachBall, AdditionalItem.Sunscreen, AdditionalItem.Trident,
                AdditionalItem.CornBucket, AdditionalItem.Speaker, AdditionalItem.Beer },
            RouteType.Space => new[] { AdditionalItem.OxygenTank, AdditionalItem.BlackHoleBag, AdditionalItem.TeleportRemote },
            RouteType.Prehistoric => new[] { AdditionalItem.Club, AdditionalItem.DinoEgg, AdditionalItem.ToxicFlower, AdditionalItem.Torch, AdditionalItem.Spear },
            _ => new[] { AdditionalItem.CrabBucket, AdditionalItem.Pufferfish, AdditionalItem.JellyfishJar, AdditionalItem.SeaUrchin, AdditionalItem.ReefBlower,
                AdditionalItem.Trident },
        };

        /// <summary>The layer of the extra items' own colliders: they touch people, not the bus, its walls or the ground.</summary>
        public const int ExtraItemLayer = 17;

        /// <summary>
        /// The layer of the extras' catchable drops: pointed at like the bus's interactables (the interaction ray
        /// looks at both), but apart from the riders, so what looks for riders by layer (spills, swings) meets only them.
        /// </summary>
        public const int DropLayer = 18;

        private static Type GameType(string name) => typeof(PassengerAdditionalItem).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);

        private void BuildExtras()
        {
            var o = BusOptions;
            LayerMask.SetLayerName(ExtraItemLayer, "ExtraItem");
            LayerMask.SetLayerName(DropLayer, "Drop");
            Fields.Set(_raycast, ("interactableLayer", (LayerMask)((LayerMask)Fields.Get(_raycast, "interactableLayer") | 1 << DropLayer)));
            foreach (var window in _windows) Fields.Set(window, ("pickupablesMask", (LayerMask)GameLayers.Mask(GameLayers.Interactable, DropLayer)));
            // Items are held in the hand: the spot they appear at moves with the rider's bones (a knocked-out rider drops it).
            var spot = PassengerPrefab().transform.Find("AdditionalItemSpawn");
            if (spot != null) spot.SetParent(PassengerPrefab().transform.Find("Hips"), true);
            foreach (var layer in new[] { GameLayers.Bus, GameLayers.Ground, GameLayers.Player, RouteLayers.BusBody, ExtraItemLayer })
                Physics.IgnoreLayerCollision(ExtraItemLayer, layer);
            var t = Route.RouteType;
            float Status(float chance, bool onRoute) => chance >= 0f ? chance : onRoute ? o.ExtraChance : 0f;
            Fields.Set(_balance, ("additionalItemChance", o.ExtraChance), ("stinkyChance", Status(o.StinkyChance, t == RouteType.Countryside)),
                ("sandyChance", Status(o.SandyChance, t == RouteType.Beach)), ("wetChance", Status(o.WetChance, t == RouteType.Beach)),
                ("fliesChance", Status(o.FliesChance, t == RouteType.Prehistoric)));
            var factories = Enum.GetValues(typeof(AdditionalItem)).Cast<AdditionalItem>().Where(i => i != AdditionalItem.None)
                .Select(ExtraFactory).Where(f => f != null).ToArray();
            Fields.Set(_passengers, ("additionalItemFactories", factories));
            var items = ExtraItems(Route.RouteType);
            var bag = Bag(items.Select(i => (i, 1f)).ToArray());
            foreach (var group in new[] { "Men", "Women", "Boys", "Girls", "OldMen", "OldWomen", "Humans", "Aliens", "Robots", "Fishmen", "Crustaceans" })
                Fields.Set(Route, ("additionalItems" + group + "Weights", bag));
            var rider = PassengerPrefab().GetComponent<Passenger>();
            if (!(Fields.Get(rider, "fliesCloudPrefab") is GameObject cloud && cloud.GetComponent<FliesCloud>() != null))
                Fields.Set(rider, ("fliesCloudPrefab", CloudPrefab<FliesCloud>("FliesCloud")));
        }

        /// <summary>The factory asset of an extra item kind, with its item template (made once).</summary>
        public static PassengerAdditionalItemsFactory ExtraFactory(AdditionalItem item)
        {
            var factoryType = GameType("Additional" + item + "Factory");
            var itemType = GameType("Additional" + item);
            if (factoryType == null || itemType == null) return null;
            var get = typeof(Assets).GetMethod(nameof(Assets.Get)).MakeGenericMethod(factoryType);
            var factory = (PassengerAdditionalItemsFactory)get.Invoke(null, new object[] { factoryType.Name, null, null });
            if (factory.AdditionalItemType == item) return factory;
            var prefab = EngineHost.NewPrefab("Extra" + item);
            prefab.layer = ExtraItemLayer;
            prefab.AddComponent<MeshRenderer>().sharedMaterials = new[] { Assets.Material("Extra" + item) };
            if (item == AdditionalItem.SmallUmbrella)
            {
                // The umbrella's clips: opening swings it (its reach is live during the swing), closing folds it.
                var animator = prefab.AddComponent<Animator>();
                animator.RegisterBoolTransition("IsOpen", true, "Open", 0.5f);
                animator.RegisterEvent("Open", 0f, "PlayOpenSound");
                animator.RegisterEvent("Open", 0.1f, "TurnOnAttackCollider");
                animator.RegisterEvent("Open", 0.4f, "TurnOffAttackCollider");
                animator.RegisterBoolTransition("IsOpen", false, "Close", 0.3f);
                animator.RegisterEvent("Close", 0f, "PlayCloseSound");
            }
            var script = prefab.AddComponent(itemType);
            if (item == AdditionalItem.SmallUmbrella)
                Fields.Set(script, ("openSound", Sound(prefab, "OpenSound")), ("closeSound", Sound(prefab, "CloseSound")));
            Tune(script, prefab);
            RouteSupport.Fill(prefab);
            Fields.Set(factory, ("additionalItemPrefab", prefab), ("additionalItemType", item));
            RouteSupport.FillAsset(factory);
            return factory;
        }

        /// <summary>A catchable drop (a pickupable with its own body).</summary>
        private static GameObject DropPrefab(Type type) => Assets.Get<GameObject>(type.Name, null, () =>
        {
            var p = EngineHost.NewPrefab(type.Name);
            p.layer = DropLayer;
            var box = RouteSupport.Box(p, Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f));
            var rb = p.AddComponent<Rigidbody>();
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            var renderer = p.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Assets.Material(type.Name);
            var outline = p.AddComponent<Outline>();
            outline.enabled = false;
            var drop = p.AddComponent(type);
            Fields.Set(drop, ("outline", outline), ("itemRenderer", renderer), ("itemCollider", box), ("enableColliderDelay", 0.5f),
                ("busMask", (LayerMask)(1 << GameLayers.Bus)), ("collisionSoundMask", (LayerMask)(1 << GameLayers.Ground)), ("rb", rb), ("destroyDelay", 3f));
            Tune(drop, p);
            RouteSupport.Fill(p);
            return p;
        });

        /// <summary>A spill on the floor: a cleanable decal that slows who walks through it.</summary>
        private static GameObject DecalPrefab(Type type) => Assets.Get<GameObject>(type.Name, null, () =>
        {
            var p = EngineHost.NewPrefab(type.Name);
            RouteSupport.Box(p, Vector3.zero, new Vector3(1f, 0.1f, 1f), true);
            var decal = p.AddComponent(type);
            Tune(decal, p);
            RouteSupport.Fill(p);
            return p;
        });

        private static GameObject CloudPrefab<T>(string name) where T : FlyingCloud => Assets.Get<GameObject>(name, null, () =>
        {
            var p = EngineHost.NewPrefab(name);
            RouteSupport.Box(p, Vector3.zero, new Vector3(1f, 1f, 1f), true);
            p.AddComponent<Rigidbody>().isKinematic = true;
            p.AddComponent<T>();
            RouteSupport.Fill(p);
            return p;
        });

        /// <summary>Sets a template script's numbers, masks and templates by their names (its inspector values).</summary>
        private static void Tune(Component script, GameObject owner)
        {
            for (var t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<SerializeField>() == null && !f.IsPublic) continue;
                    object value = f.FieldType == typeof(float) ? (object)ExtraValue(f.Name)
                        : f.FieldType == typeof(int) ? (object)(int)Math.Max(1f, ExtraValue(f.Name))
                        : f.FieldType == typeof(LayerMask) ? (LayerMask)(f.Name.StartsWith("stuck") || f.Name.StartsWith("collision") ? GameLayers.Mask(GameLayers.Ground, GameLayers.Interactable)
                            : f.Name.StartsWith("mop") ? 1 << MopLayer : f.Name.StartsWith("player") ? GameLayers.Mask(GameLayers.Player)
                            // What a swing hits: the riders' bones (only people have them; bus parts share the people's layer).
                            : f.Name.StartsWith("attackable") ? GameLayers.Mask(RouteLayers.Ragdoll)
                            : f.Name.StartsWith("pickupables") ? GameLayers.Mask(GameLayers.Interactable, DropLayer) : GameLayers.Mask(GameLayers.Interactable))
                        : f.FieldType == typeof(GameObject) && f.Name == "dropPrefab" ? DropPrefab(GameType(script.GetType().Name + "Drop"))
                        : f.FieldType == typeof(GameObject) && f.Name == "decalPrefab" ? DecalPrefab(GameType(script.GetType().Name.Replace("Drop", "") + "Decal") ?? typeof(SpeedModifyingDecal))
                        : f.FieldType == typeof(GameObject) && f.Name == "cloudPrefab" ? CloudPrefab<FliesCloud>("ToxicCloud")
                        : typeof(PickupableItem).IsAssignableFrom(f.FieldType) ? DropPrefab(f.FieldType).GetComponent(f.FieldType)
                        : f.FieldType == typeof(Collider) && !(script is PickupableItem) ? AttackBox(owner)
                        : f.FieldType == typeof(AudioClip[]) ? new[] { Assets.Clip(f.Name, 2f) }
                        : f.FieldType == typeof(Transform[]) ? Enumerable.Range(0, 2).Select(i => RouteSupport.Node(f.Name + i, owner, new Vector3(0.1f * i, 0.2f, 0f)).transform).ToArray()
                        : f.FieldType == typeof(ParticleSystem[]) ? Enumerable.Range(0, 2).Select(i => RouteSupport.Node(f.Name + i, owner, Vector3.zero).AddComponent<ParticleSystem>()).ToArray()
                        : null;
                    var current = f.GetValue(script);
                    if (value != null && (f.FieldType.IsValueType ? Equals(current, Activator.CreateInstance(f.FieldType)) : current == null || current is Array a && a.Length == 0))
                        f.SetValue(script, value);
                }
        }

        /// <summary>An item's reach (a trigger in front of it, off until the item swings).</summary>
        private static BoxCollider AttackBox(GameObject owner)
        {
            var box = RouteSupport.Box(owner, new Vector3(0f, 0f, 0.6f), new Vector3(0.8f, 1f, 1.2f), true);
            box.enabled = false;
            return box;
        }

        /// <summary>The tuning value of an extra item's field, by its name.</summary>
        public static float ExtraValue(string name)
        {
            string n = name.ToLowerInvariant();
            if (n.Contains("increment") || n.Contains("discontentincrease")) return 0.05f;
            if (n.Contains("chance")) return 0.3f;
            if (n.Contains("mindiscontentbonus")) return 0.1f;
            if (n.Contains("teleportinterval")) return n.StartsWith("min") ? 10f : 20f;
            if (n.Contains("hitsoundcooldown") || n.Contains("checkpassengersinterval") || n.Contains("updateinterval")) return 1f;
            if (n.Contains("cooldown") || n.Contains("interval")) return 5f;
            if (n.Contains("time") || n.Contains("delay")) return 2f;
            if (n.Contains("radius")) return 2f;
            if (n.Contains("force") || n.Contains("power")) return 5f;
            if (n.Contains("divisor") || n.Contains("multiplier")) return 1.5f;
            if (n.Contains("modifier")) return 0.6f;
            if (n.Contains("angle")) return 45f;
            if (n.Contains("rotationspeed")) return 90f;
            if (n.Contains("height")) return 0f;
            if (n.Contains("maxattacks") || n.Contains("threshold") || n.Contains("drops") || n.Contains("clouds")) return 3f;
            return 1f;
        }
    }
}
