/*
 * Tube of borsch that releases a limited number of drops, one per activation, at
 * dropAppearLocation. Triggers are the holder being hit, the holder's knock-out, and a periodic
 * roll in Update whose chance rises after each miss and resets on a success. The roll is skipped
 * while the holder is knocked out, sitting, starting to sit or outside the bus. Each activation
 * schedules its own Deactivate, so the item stays active only briefly.
 */
using System.Collections;
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.TubeBorsch
{
    public class AdditionalTubeBorsch : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
        [SerializeField] private int totalDrops;
        private int _dropsLeft;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float initialDropChance;
        private float _dropChance;
        [SerializeField] private float dropChanceIncrement;

        [SerializeField] private Transform dropAppearLocation;

        void Start()
        {
            _dropsLeft = totalDrops;
            _dropChance = initialDropChance;
            // The first roll waits two cooldowns: with makeDecisionCooldown 4 and Start at t = 0,
            // the first roll comes after t = 8.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += () =>
            {
                Activate();
            };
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

            // Further activations do nothing once totalDrops drops have been released.
            if (_dropsLeft <= 0)
            {
                return;
            }

            _dropsLeft -= 1;
            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);
            base.Activate();
            // The zero-second wait still resumes on a later frame, keeping _isActivated true so a
            // second trigger in the same frame cannot release another drop.
            StartCoroutine(DeactivateAfterTime(0));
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

            if (_holder.IsKnockedOut || _holder.IsSitting || _holder.StartedTransitionToSitting ||
                !_holder.IsInBus)
            {
                return;
            }

            if (_dropsLeft <= 0)
            {
                return;
            }

            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;
                if (!_isActivated)
                {
                    if (Random.value < _dropChance)
                    {
                        Activate();
                        _dropChance = initialDropChance;
                    }
                    else
                    {
                        // Clamp01 keeps the ramped chance at most 1; for example, 0.9 plus 0.2
                        // clamps to 1.
                        _dropChance = Mathf.Clamp01(_dropChance + dropChanceIncrement);
                    }
                }
            }

            base.Update();
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            Deactivate(false);
        }
    }
}
