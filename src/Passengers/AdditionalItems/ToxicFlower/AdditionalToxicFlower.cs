/*
 * Toxic flower that releases a limited number of clouds, one per activation, at
 * cloudAppearLocation. Activation comes from the holder being hit, from the holder's knock-out, or
 * from Update's periodic roll. The roll's chance grows after each miss and resets after each
 * success. Every activation schedules its own Deactivate, so the item is active only briefly.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.ToxicFlower
{
    public class AdditionalToxicFlower : PassengerAdditionalItem
    {
        [SerializeField] private GameObject cloudPrefab;
        [SerializeField] private int totalClouds;
        private int _cloudsLeft;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float initialCloudChance;
        private float _cloudChance;
        [SerializeField] private float cloudChanceIncrement;

        [SerializeField] private Transform cloudAppearLocation;

        void Start()
        {
            _cloudsLeft = totalClouds;
            _cloudChance = initialCloudChance;
            // Offsetting by one cooldown makes the first roll wait two cooldowns after Start.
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

            // Once totalClouds clouds have been used, further activations are ignored; a
            // totalClouds of zero or less means no cloud is ever released.
            if (_cloudsLeft <= 0)
            {
                return;
            }

            _cloudsLeft -= 1;
            Instantiate(cloudPrefab, cloudAppearLocation.position, Quaternion.identity);
            base.Activate();
            // Even a zero-second wait resumes on a later frame. So _isActivated stays true for the
            // rest of this frame and blocks a second cloud from another trigger.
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

            if (_holder.IsKnockedOut || !_holder.IsInBus)
            {
                return;
            }

            if (_cloudsLeft <= 0)
            {
                return;
            }

            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;
                if (!_isActivated)
                {
                    if (Random.value < _cloudChance)
                    {
                        Activate();
                        _cloudChance = initialCloudChance;
                    }
                    else
                    {
                        // The chance ramps upward: starting at 0.1 with increment 0.05, misses
                        // give 0.15, 0.2 and so on. Clamp01 caps it at 1, and a success resets it
                        // to initialCloudChance.
                        _cloudChance = Mathf.Clamp01(_cloudChance + cloudChanceIncrement);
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
