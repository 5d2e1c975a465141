/*
 * Gives a passenger an oxygen tank that bursts only once. A burst comes when the holder is hit, is
 * knocked out, or wins a leakChance roll made every makeDecisionCooldown. Activate then removes
 * the tank, spawns a flying drop in its place, and knocks the holder with a zero-force hit.
 */
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.OxygenTank
{
    public class AdditionalOxygenTank : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float leakChance;

        private void Start()
        {
            // These subscriptions are never removed, so the events can still call Activate after
            // this object is destroyed.
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
            _lastDecisionTime = Time.time + makeDecisionCooldown;
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            // Unity's overloaded == reports a destroyed object as null, which stops calls that
            // arrive through the events after destruction.
            if (this == null) return;

            base.Activate();
            // Destroy takes effect at the end of the frame, so transform and components are still
            // readable below.
            Destroy(gameObject);

            AdditionalOxygenTankDrop spawnedDrop = Instantiate(dropPrefab, transform.position, transform.rotation).GetComponent<AdditionalOxygenTankDrop>();
            Utils.Ragdolls.RagdollBone boneToHoldTank =
                GetComponentInParent<Utils.Ragdolls.RagdollBone>(true);

            _holder.GetComponent<PassengerAI>().HandleGettingHit(Vector3.zero, 0f, ForceMode.Impulse, false);

            // Only a holder without immunity is tied to the tank; the drop's Start skips the
            // holder part when these values are not set.
            if (!_holder.IsImmuned)
            {
                spawnedDrop.Holder = _holder;
                spawnedDrop.BoneToHoldTank = boneToHoldTank;
            }

            _holder.AdditionalItemsFactory = null;
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;

            base.Deactivate(fully);
        }

        public override void Update()
        {
            {
                if (!_canBeUsed) return;
                // Knocked-out or sitting holders are not excluded here, so a leak roll can still
                // happen then.
                if (_holder.InInteraction || !_holder.IsInBus) return;

                if (!_isActivated && Time.time > _lastDecisionTime + makeDecisionCooldown)
                {
                    _lastDecisionTime = Time.time;

                    if (Random.value < leakChance)
                    {
                        Activate();
                    }
                }
            }

            base.Update();
        }
    }
}
