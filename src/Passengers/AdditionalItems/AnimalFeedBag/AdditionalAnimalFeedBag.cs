/*
 * Makes a passenger's feed bag spawn drop prefabs, up to totalDrops times. A drop happens when the
 * holder is hit or knocked out, or from a timed random roll while the holder is standing in the
 * bus. Each drop sets the item's activated state through the base class and clears it on a later
 * frame. The roll's chance grows after each miss and resets after each drop.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.AnimalFeedBag
{
    public class AdditionalAnimalFeedBag : PassengerAdditionalItem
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
            // The first roll needs Time.time > _lastDecisionTime + makeDecisionCooldown; with a
            // cooldown of 5 and a start at 0, that is after 10 seconds.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
            
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
        }

        public override void Activate()
        {
            if (!_canBeUsed)
                return;
            if (_isActivated)
                return;
            // Unity's overloaded null check catches a destroyed component whose handlers are still
            // subscribed to the holder's events.
            if (this == null)
                return;
            if (_dropsLeft <= 0)
                return;
            
            _dropsLeft--;

            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);
            
            base.Activate();
            
            // A zero wait still resumes on a later frame, so the activated state lasts at least
            // one frame.
            StartCoroutine(DeactivateAfterTime(0f));
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated)
                return;
            base.Deactivate(fully);
        }

        public override void Update()
        {
            if (!_canBeUsed)
                return;
            
            // Rolls only while the holder is standing in the bus, not knocked out, sitting, moving
            // to a seat or flying.
            if (_holder.IsKnockedOut || _holder.IsSitting || _holder.StartedTransitionToSitting || !_holder.IsInBus || _holder.IsFlying)
                return;

            if (_dropsLeft <= 0)
                return;
            
            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;

                // Skipping the roll while activated still uses up this cooldown window.
                if (!_isActivated)
                {
                    if (Random.value < _dropChance)
                    {
                        Activate();
                        _dropChance = initialDropChance;
                    }
                    else
                    {
                        // Each miss raises the chance, capped at 1: with an initial 0.1 and an
                        // increment of 0.05, two misses give 0.2.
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
