/*
 * A held sunscreen that drops up to totalDrops AdditionalSunscreenDrop pickups from
 * dropAppearLocation. Each drop comes from Activate, which runs on a random roll every decision
 * cooldown, when the holder is hit, or when the holder is knocked out. Activate spawns the drop
 * and deactivates through a zero-second coroutine, so the item is ready for the next drop. The
 * roll's chance grows after each miss and resets after a drop.
 */
using Pickupables;
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.Sunscreen
{
    public class AdditionalSunscreen : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
        [SerializeField] private int totalDrops;
        private int _dropsLeft;
        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        private float _dropChance;
        [SerializeField] private float initialDropChance;
        [SerializeField] private float dropChanceIncrement;
        [SerializeField] private Transform dropAppearLocation;

        private void Start()
        {
            _dropsLeft = totalDrops;
            _dropChance = initialDropChance;
            _lastDecisionTime = Time.time + makeDecisionCooldown;

            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate; 
        }

        public override void Activate()
        {
            if (!_canBeUsed)
            {
                return;
            }

            if (_isActivated)
            {
                return;
            }

            if (this == null) 
            {
                return;
            }

            // This check also applies to hit and knockout activations, so events cannot spawn more
            // than totalDrops.
            if (_dropsLeft <= 0) 
            {
                return;
            }

            _dropsLeft--;

            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);

            base.Activate();
            StartCoroutine(DeactivateAfterTime(0f));
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated)
            {
                return;
            }

            base.Deactivate(fully);
        }

        public override void Update()
        {
            if (!_canBeUsed)
            {
                return;
            }

            if (_holder.IsKnockedOut || _holder.IsSitting || _holder.StartedTransitionToSitting || !_holder.IsInBus)
            {
                return;
            }

            if (_dropsLeft <= 0)
            {
                return;
            }

            // The timer restarts on every check, even while the item is still activated, so such a
            // check is spent without a roll.
            if (Time.time > _lastDecisionTime + makeDecisionCooldown) 
            {
                _lastDecisionTime = Time.time;

                if (!_isActivated)
                {
                    if (Random.value < _dropChance)
                    {
                        Activate();

                        // Resets after a drop, so the next drop starts from the low initial chance
                        // again.
                        _dropChance = initialDropChance;
                    }
                    else
                    {
                        // The chance climbs with each miss and is capped at 1; an initial 0.1 with
                        // increment 0.2 gives 0.3, 0.5 and 0.7 after three misses.
                        _dropChance = Mathf.Clamp01(_dropChance + dropChanceIncrement);
                    }
                }
            }

            base.Update();
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            Deactivate();
        }
    }
}
