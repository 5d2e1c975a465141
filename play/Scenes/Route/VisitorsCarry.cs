// Host, route scenes: the kick and carried passengers. The leg's levels (the leg upgrade: knock
// power, inspector damage and stun); a rider's ragdoll weighs as a person does (60 kg on the hips,
// so knock-outs and kicks throw it a step or two); the interaction ray also finds ragdoll bones, so
// a knocked-out rider is picked up by its hips (hold Interact), carried in front of the camera and
// dropped on release — out of the door it leaves the route, onto the inspector it hurts him.
using Handing.Shop.SellableItems.LegUpgrade;
using Player;
using Player.Leg;
using UnityEngine;
using Utils.Ragdolls;

namespace Play
{
    public sealed partial class RouteScene
    {
        public const float RagdollMass = 60f;

        /// <summary>The leg upgrade's levels (level 1 is where a run starts).</summary>
        public static LegLevelStrategy[] LegLevels() => new[]
        {
            Assets.Get<LegLevelStrategy>("LegLevel1", s => Fields.Set(s, ("price", 0), ("levelNumber", 1), ("knockPower", 300f),
                ("inspectorDamageMultiplier", 1f), ("inspectorStunMultiplier", 1f), ("hitShakeMultiplier", 1.5f))),
            Assets.Get<LegLevelStrategy>("LegLevel2", s => Fields.Set(s, ("price", 20), ("levelNumber", 2), ("knockPower", 450f),
                ("inspectorDamageMultiplier", 1.5f), ("inspectorStunMultiplier", 1.5f), ("hitShakeMultiplier", 2f))),
            Assets.Get<LegLevelStrategy>("LegLevel3", s => Fields.Set(s, ("price", 40), ("levelNumber", 3), ("knockPower", 600f),
                ("inspectorDamageMultiplier", 2f), ("inspectorStunMultiplier", 2f), ("hitShakeMultiplier", 2.5f))),
        };

        partial void BuildKick()
        {
            var levels = LegLevels();
            var leg = _player.GetComponentInChildren<LegAttack>(true);
            Fields.Set(leg, ("levelStrategy", levels[0]));
            Fields.Set(Assets.Get<SellableLegUpgradeFactory>("SellableLegUpgradeFactory"), ("legLevelStrategies", levels));

            // Carrying: ragdoll bones are interactable (they allow it only while the rider is down).
            // (limbs and the crowded bus slow a falling body: some drag; a knock-out pushes it a step or two).
            var hips = PassengerPrefab().GetComponent<PassengerRagdollController>().RagdollRoot.GetComponent<Rigidbody>();
            hips.mass = RagdollMass;
            hips.drag = 1f;
            Fields.Set(PassengerPrefab().GetComponent<Passengers.Passenger>(), ("knockoutForce", 150f));
            Fields.Set(_raycast, ("interactableLayer", (LayerMask)(((LayerMask)Fields.Get(_raycast, "interactableLayer")).value | 1 << RouteLayers.Ragdoll)));
            var types = new System.Collections.Generic.List<TypeSprite>((TypeSprite[])Fields.Get(_raycast, "typesData"));
            types.Add(new TypeSprite
            {
                ObjectPrefab = PassengerPrefab().GetComponent<PassengerRagdollController>().RagdollRoot.gameObject,
                InteractSprite = Assets.Sprite("InteractCarry"), EnableOutline = false,
            });
            Fields.Set(_raycast, ("typesData", types.ToArray()));

            // The bus body: what lies in it rides along; a spot out of the right-hand doors to throw things to.
            Fields.Set(_bus.AddComponent<BusInterior>(), ("space", _bus.transform.Find("BusTrigger").GetComponent<BoxCollider>()),
                ("doors", Fields.Get(_busUnit, "doors")));
            RouteSupport.Node("OutOfTheDoor", _bus, new Vector3(6f, 1.2f, 2.5f));
            Fields.Set(_bus.GetComponent<BusInterior>(), ("downedMarker", RouteSupport.Node("KnockedOutRider", _bus, Vector3.down * 50f).transform));
        }
    }

    /// <summary>
    /// The bus's floor and walls, which the scene leaves out: loose bodies inside the bus move with it
    /// each physics step, as its floor and walls would carry them, and a loose body out of the bus
    /// (a rider thrown out of the door, still under the bus until it is found outside) stays where it is. Also keeps the `aim` spot KnockedOutRider on
    /// the hips of a rider lying in the bus.
    /// </summary>
    public class BusInterior : MonoBehaviour
    {
        [SerializeField] private BoxCollider space;
        [SerializeField] private Transform downedMarker;
        [SerializeField] private Bus.Doors.BusDoor[] doors;
        private readonly System.Collections.Generic.HashSet<Rigidbody> _inside = new System.Collections.Generic.HashSet<Rigidbody>();
        private Vector3 _lastPosition;
        private Quaternion _lastRotation;

        private void Start()
        {
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;
        }

        private void LateUpdate()
        {
            var down = System.Array.Find(FindObjectsOfType<Passengers.Passenger>(), p => p.IsInBus && p.IsKnockedOut);
            downedMarker.position = down ? down.GetComponent<PassengerRagdollController>().RagdollRoot.position : transform.position + Vector3.down * 50f;
        }

        private void FixedUpdate()
        {
            Walls();
            if (transform.position == _lastPosition && transform.rotation == _lastRotation) return;
            var turn = transform.rotation * Quaternion.Inverse(_lastRotation);
            foreach (var body in FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic || body.transform == transform) continue;
                // Where the body was in the bus before this move; bodies under the bus have moved with it already.
                bool under = body.transform.IsChildOf(transform);
                if (under && body.gameObject.layer != RouteLayers.Ragdoll) continue; // riders' bodies follow their agents
                var was = under ? Quaternion.Inverse(turn) * (body.position - transform.position) + _lastPosition : body.position;
                var local = Quaternion.Inverse(_lastRotation) * (was - _lastPosition) - space.transform.localPosition - space.center;
                var half = space.size * 0.5f;
                bool inside = Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
                if (inside == under) continue;
                body.transform.position = inside ? transform.position + turn * (was - _lastPosition) : was;
                body.transform.rotation = inside ? turn * body.transform.rotation : Quaternion.Inverse(turn) * body.transform.rotation;
            }
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;
        }

        /// <summary>
        /// The walls: a fallen rider flung about inside stays inside (a little within the bus trigger),
        /// unless a door is open; one carried out (held bodies are kinematic) is let go where it is.
        /// </summary>
        private void Walls()
        {
            bool doorOpen = System.Array.Exists(doors, d => d.IsOpen);
            var half = space.size * 0.5f - new Vector3(0.15f, 0f, 0.15f);
            foreach (var body in GetComponentsInChildren<Rigidbody>())
            {
                if (body.gameObject.layer != RouteLayers.Ragdoll) continue;
                if (body.isKinematic)
                {
                    _inside.Remove(body);
                    continue;
                }
                var local = transform.InverseTransformPoint(body.position) - space.transform.localPosition - space.center;
                bool within = Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.z) <= half.z;
                bool inBus = Mathf.Abs(local.x) <= half.x + 0.15f && Mathf.Abs(local.z) <= half.z + 0.15f;
                if (!inBus && !_inside.Contains(body)) continue;
                if (!_inside.Contains(body) || within || doorOpen)
                {
                    if (inBus) _inside.Add(body);
                    else _inside.Remove(body);
                    if (within || doorOpen) continue;
                }
                local.x = Mathf.Clamp(local.x, -half.x, half.x);
                local.z = Mathf.Clamp(local.z, -half.z, half.z);
                body.transform.position = transform.TransformPoint(local + space.transform.localPosition + space.center);
                var v = transform.InverseTransformDirection(body.velocity);
                body.velocity = transform.TransformDirection(new Vector3(0f, v.y, 0f));
            }
        }
    }
}
