/*
 * Gives a passenger a held item that spawns copies of dropPrefab at dropAppearLocation, up to
 * totalDrops in all. A spawn is triggered when the holder is hit or knocked out, through events
 * subscribed in Start. It is also triggered by a timed random roll in Update. The roll's chance
 * grows after each miss and resets after a hit. Each Activate spends one drop, then deactivates
 * through a zero-second coroutine so the item can fire again. Once _dropsLeft reaches zero, both
 * paths stop.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.CrabBucket
{
    public class AdditionalCrabBucket : PassengerAdditionalItem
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
            // Update rolls only after _lastDecisionTime + makeDecisionCooldown, so the first roll
            // waits two cooldowns. With a cooldown of 3 starting at time 0, the first roll comes
            // after time 6.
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
            
            // Unity's overloaded equality makes a destroyed component compare equal to null. This
            // guards event calls that still arrive after destruction.
            if (this == null)
            {
                return;
            }

            if (_dropsLeft <= 0)
            {
                return;
            }

            // The drop is counted before spawning, so a spawn that throws still uses up a drop.
            _dropsLeft--;
            
            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);
            
            base.Activate();
            // WaitForSeconds(0) still waits at least one frame. Until then, _isActivated stays
            // true and blocks a second Activate.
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
            if(!_canBeUsed)
            {
                return;
            }
            
            if (_holder.IsKnockedOut || !_holder.IsInBus)
            {
                return;
            }
            
            if (_dropsLeft <= 0)
            {
                return;
            }
            
            // The cooldown is measured from the last roll, whether or not that roll succeeded.
            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;
                if (!_isActivated)
                {
                    // Example: with an initial chance of 0.1 and an increment of 0.05, two misses
                    // raise it to 0.2. A success sets it back to 0.1, and Clamp01 caps it at 1.
                    if (Random.value < _dropChance)
                    {
                        Activate();
                        _dropChance = initialDropChance;
                    }
                    else
                    {
                        _dropChance = Mathf.Clamp01(_dropChance + dropChanceIncrement);
                    }
                }
            }
            
            // This is skipped by every early return above, so the base update runs only while the
            // item can be used, the holder is in the bus and not knocked out, and drops remain.
            base.Update();
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            Deactivate();
        }
    }
}
