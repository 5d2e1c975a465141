/*
 * Makes the holder spill drops from a bucket, up to totalDrops in all. Each decision tick, Update
 * rolls against a chance that grows after every miss and resets after a drop. Being hit or knocked
 * out also triggers a drop directly. Activate spawns one drop and deactivates on a following
 * frame, so the item is ready for the next trigger.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.CornBucket
{ 
    public class AdditionalCornBucket : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;

        [SerializeField] private int totalDrops;
        private int _dropsLeft;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        
        /// <summary>
        /// Running chance, starting at initialDropChance. With 0.1 and an increment of 0.2, the
        /// misses give 0.1, 0.3, 0.5, 0.7, 0.9, then 1.0 (clamped).
        /// </summary>
        private float _dropChance;
        [SerializeField] private float initialDropChance;
        [SerializeField] private float dropChanceIncrement;

        [SerializeField] private Transform dropAppearLocation;
        
        private void Start()
        {
            _dropsLeft = totalDrops;
            _dropChance = initialDropChance;
            // Setting the time in the future makes the first decision wait two cooldowns. With a
            // cooldown of 3 at time 0, it comes after time 6.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
            
            _holder.OnGettingHit += Activate;
            // Hits and knockouts bypass the chance roll but are still limited by _dropsLeft and
            // _isActivated.
            OnHolderKnockedOut += Activate;
        }
        
        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            if (this == null) return;

            // Returns before base.Activate once the stock is empty, so the item never becomes
            // active again.
            if (_dropsLeft <= 0) return;
                
            _dropsLeft--;
            
            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);
            
            base.Activate();
            
            // WaitForSeconds(0) still resumes on a later frame, so _isActivated stays true for at
            // least this frame.
            StartCoroutine(DeactivateAfterTime(0));
        }
        
        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;
            
            base.Deactivate(fully);
        }

        public override void Update()
        {
            if (!_canBeUsed) return;
            
            // Drops are rolled only while the holder is standing in the bus, awake, grounded and
            // not moving to sit.
            if (_holder.IsKnockedOut || _holder.IsSitting || _holder.StartedTransitionToSitting || !_holder.IsInBus || _holder.IsFlying) return;
            
            if (_dropsLeft <= 0) return;
            
            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;
            
                // The cooldown is consumed even when the item is still active, so that tick makes
                // no roll.
                if (!_isActivated)
                {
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
            
            base.Update();
        }
        
        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            
            Deactivate();
        }
    }
}
