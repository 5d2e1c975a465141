// Host, route scenes: the bought consumables. The HUD slot (Consumables > ActiveConsumable <icon>,
// Cooldown: seconds), the riders' x-ray look (a body renderer whose material turns XrayLegal or
// XrayScammer), and the player's two hands with the tools their clips bring out: the left throws
// the tickets grenade; the right swings the inspector hammer, sprays perfume, or holds the mop,
// wipe, fan or water pump while the use key is held. Use: ActivateConsumable (f, hold for the
// held tools), ConsumablesScroll to switch. What they act on: the spills a sandy or wet rider
// leaves (SandDecal, WaterDecal: the mop held on one cleans it), the flies cloud round a rider's
// head (the fan blows it away) and the water in the bus (the pump draws it down).
using Handing.Shop.SellableItems.Fan;
using Handing.Shop.SellableItems.InspectorHammer;
using Handing.Shop.SellableItems.Mop;
using Handing.Shop.SellableItems.Perfume;
using Handing.Shop.SellableItems.TicketsGrenade;
using Handing.Shop.SellableItems.WaterPump;
using Handing.Shop.SellableItems.Wipe;
using Passengers;
using Player;
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene
    {
        public const float GrenadeRadius = 3f, GrenadeThrowClip = 0.5f, HammerClip = 0.4f, PerfumeClip = 0.6f, SpillCleanTime = 1f;
        /// <summary>The mop's layer: the one spills answer to.</summary>
        public const int MopLayer = 19;

        /// <summary>An animator whose disappear clip (entered by the Disappear bool) ends by calling Disappear.</summary>
        private static Animator DisappearClip(GameObject owner)
        {
            var animator = owner.AddComponent<Animator>();
            animator.RegisterBoolTransition("Disappear", true, "Disappear", 0.3f);
            animator.RegisterEvent("Disappear", 0.3f, "Disappear");
            return animator;
        }

        partial void BuildConsumables()
        {
            // The riders' bodies, drawn with the x-ray materials while the glasses are on.
            var prefab = PassengerPrefab();
            if (prefab.transform.Find("Body") == null)
            {
                var body = RouteSupport.Node("Body", prefab, Vector3.zero).AddComponent<MeshRenderer>();
                body.sharedMaterial = Assets.Material("PassengerBody");
                Fields.Set(prefab.GetComponent<PassengerMaterial>(), ("bodyRenderers", new Renderer[] { body }),
                    ("xrayLegalMaterial", Assets.Material("XrayLegal")), ("xrayScammerMaterial", Assets.Material("XrayScammer")));
                // Flies buzz round the head, where the fan held out meets them.
                ((Transform)Fields.Get(prefab.GetComponent<Passenger>(), "fliesCloudLocation")).localPosition = new Vector3(0f, 1.6f, 0f);
                // The spills a sandy or wet rider leaves on the floor: they go once mopped for a moment.
                foreach (var field in new[] { "sandDecalPrefab", "waterDecalPrefab" })
                {
                    var spill = (GameObject)Fields.Get(prefab.GetComponent<PassengerAI>(), field);
                    RouteSupport.Box(spill, Vector3.zero, new Vector3(1f, 0.1f, 1f), true);
                    var animator = DisappearClip(spill);
                    var appear = RouteSupport.Node("AppearSound", spill, Vector3.zero).AddComponent<AudioSource>();
                    appear.clip = Assets.Clip("SpillAppear", 0.5f);
                    Fields.Set(spill.AddComponent<Utils.CleanableDecal>(), ("animator", animator), ("appearSound", appear),
                        ("npcsMask", (LayerMask)(1 << GameLayers.Interactable)), ("playerMask", (LayerMask)(1 << GameLayers.Player)),
                        ("mopMask", (LayerMask)(1 << MopLayer)), ("timeToClean", SpillCleanTime), ("walkSoundCooldown", 1f));
                    RouteSupport.Fill(spill);
                }
            }

            var hud = _canvas.transform.Find("Hud").gameObject;
            var slot = Ui.Node("Consumables", hud, false);
            var active = Ui.Image("ActiveConsumable", slot);
            var cooldown = Ui.Text("Cooldown", slot);
            cooldown.gameObject.SetActive(false);
            Fields.Set(_consumables, ("consumablesControl", slot), ("activeConsumableImage", active), ("activeConsumableCooldownTMP", cooldown),
                ("activeConsumableBackground", Ui.Image("ActiveBackground", slot)), ("previousConsumableImage", Ui.Image("PreviousConsumable", slot)),
                ("previousConsumableBackground", Ui.Image("PreviousBackground", slot)), ("previousConsumableArrow", Ui.Node("PreviousArrow", slot)),
                ("nextConsumableImage", Ui.Image("NextConsumable", slot)), ("nextConsumableBackground", Ui.Image("NextBackground", slot)),
                ("nextConsumableArrow", Ui.Node("NextArrow", slot)), ("scrollConsumablesTMP", Ui.Text("Scroll", slot)),
                ("grayscaleMaterial", Assets.Material("Grayscale")));
            foreach (var name in new[] { "XrayGlasses", "InspectorHammer", "TicketsGrenade", "Perfume", "Mop", "Wipe", "Fan", "WaterPump" })
                Fields.Set(_consumables, (char.ToLowerInvariant(name[0]) + name.Substring(1) + "Icon", Assets.Sprite(name + "Icon")));

            // The hands and their tools (each tool starts put away).
            var handsAnimations = _player.GetComponentInChildren<HandsAnimations>(true);
            var hands = handsAnimations.gameObject;
            Animator Hand(string name, Vector3 at)
            {
                var hand = RouteSupport.Node(name, hands, at);
                var animator = hand.AddComponent<Animator>();
                animator.RegisterState("Idle", 1f);
                animator.runtimeAnimatorController.defaultState = "Idle";
                hand.AddComponent<HandTools>();
                return animator;
            }
            var left = Hand("LeftHand", new Vector3(-0.25f, 0f, 0.2f));
            var right = Hand("RightHand", new Vector3(0.25f, 0f, 0.2f));
            Fields.Set(handsAnimations, ("leftHandAnimator", left), ("rightHandAnimator", right));

            GameObject Tool(Animator hand, string name, Vector3 at, Vector3 size)
            {
                var tool = RouteSupport.Node(name, hand.gameObject, at, 0); // not the player's layer: tools touch people
                RouteSupport.Box(tool, Vector3.zero, size, true);
                tool.SetActive(false);
                return tool;
            }
            int passengers = 1 << GameLayers.Interactable;
            // The grenade: shown and thrown by its clip; a body that flies and explodes.
            var grenade = Tool(left, "TicketsGrenade", new Vector3(0f, 0.1f, 0.2f), new Vector3(0.1f, 0.1f, 0.1f));
            var grenadeCollider = grenade.GetComponent<BoxCollider>();
            grenadeCollider.isTrigger = false;
            var grenadeBody = grenade.AddComponent<Rigidbody>();
            grenadeBody.mass = 0.3f;
            Fields.Set(grenade.AddComponent<TicketsGrenade>(), ("col", grenadeCollider), ("meshRenderer", grenade.AddComponent<MeshRenderer>()),
                ("rb", grenadeBody), ("forceToApply", 2f), ("explosionRadius", GrenadeRadius), ("discontentDecrease", 0.2f),
                ("throwClip", Assets.Get<AnimationClip>("TicketsGrenadeThrow", c => c.length = GrenadeThrowClip)), ("throwAnimationOffset", 0.1f),
                ("collisionMask", (LayerMask)(1 << GameLayers.Ground | passengers)), ("passengersMask", (LayerMask)passengers),
                ("busMask", (LayerMask)(1 << GameLayers.Bus)), ("canExplodeTime", 0.3f), ("explodeTime", 2f));
            left.RegisterTransition("TicketsGrenade", "TicketsGrenade", GrenadeThrowClip + 0.1f, "Idle");
            left.RegisterEvent("TicketsGrenade", 0f, "ShowTool", "TicketsGrenade");

            // The hammer: swung at what is in front (the inspector falls where he stands).
            var hammer = Tool(right, "InspectorHammer", new Vector3(0f, -0.4f, 0.8f), new Vector3(0.8f, 1.6f, 2f));
            Fields.Set(hammer.AddComponent<InspectorHammer>(), ("controllerMask", (LayerMask)passengers), ("col", hammer.GetComponent<BoxCollider>()),
                ("attackClip", Assets.Get<AnimationClip>("InspectorHammerSwing", c => c.length = HammerClip)));
            hammer.AddComponent<Rigidbody>().isKinematic = true;
            right.RegisterTransition("InspectorHammer", "InspectorHammer", HammerClip + 0.2f, "Idle");
            right.RegisterEvent("InspectorHammer", 0f, "ShowTool", "InspectorHammer");
            right.RegisterEvent("InspectorHammer", HammerClip + 0.2f, "HideTool", "InspectorHammer");

            // Perfume: a spray cloud in front for its clip.
            var perfume = Tool(right, "Perfume", new Vector3(0f, 0f, 0.8f), new Vector3(1f, 1.5f, 1.2f));
            Fields.Set(perfume.AddComponent<Perfume>(), ("passengersMask", (LayerMask)passengers));
            perfume.AddComponent<Rigidbody>().isKinematic = true;
            right.RegisterTransition("Perfume", "Perfume", PerfumeClip, "Idle");
            right.RegisterEvent("Perfume", 0.1f, "ShowTool", "Perfume");
            right.RegisterEvent("Perfume", PerfumeClip, "HideTool", "Perfume");

            // The held tools: out while their bool is set.
            var mop = Tool(right, "Mop", new Vector3(0f, -1.35f, 0.8f), new Vector3(0.6f, 0.3f, 0.8f)); // on the floor
            mop.layer = MopLayer;
            mop.AddComponent<Mop>();
            var wipe = Tool(right, "Wipe", new Vector3(0f, 0f, 0.6f), new Vector3(0.6f, 1.5f, 0.8f));
            Fields.Set(wipe.AddComponent<Wipe>(), ("passengersMask", (LayerMask)passengers));
            var fan = Tool(right, "Fan", new Vector3(0f, 0f, 1f), new Vector3(1f, 1f, 2f));
            Fields.Set(fan.AddComponent<Fan>(), ("blowForce", 5f), ("cloudMask", (LayerMask)Physics.AllLayers)); // (it blows what is a flying cloud)
            var pump = Tool(right, "WaterPump", new Vector3(0f, -1.2f, 0.6f), new Vector3(0.6f, 0.6f, 0.6f));
            Fields.Set(pump.AddComponent<WaterPump>(), ("triggerMask", (LayerMask)Physics.AllLayers), ("pumpForce", 1f));
            foreach (var held in new[] { mop, wipe, fan, pump }) held.AddComponent<Rigidbody>().isKinematic = true;
            Fields.Set(right.GetComponent<HandTools>(), ("animator", right), ("heldTools", new[] { mop, wipe, fan, pump }));
            Fields.Set(left.GetComponent<HandTools>(), ("animator", left), ("heldTools", new GameObject[0]));
        }
    }

    /// <summary>
    /// What a hand's clips do to its tools: an event shows or puts away a tool (by name), and a held
    /// tool is out while the hand's bool of its name is set (the clips of the held states).
    /// </summary>
    public class HandTools : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private GameObject[] heldTools;

        public void ShowTool(string tool) => transform.Find(tool).gameObject.SetActive(true);

        public void HideTool(string tool) => transform.Find(tool).gameObject.SetActive(false);

        private void Update()
        {
            foreach (var tool in heldTools)
                if (tool.activeSelf != animator.GetBool(tool.name)) tool.SetActive(!tool.activeSelf);
        }
    }
}
