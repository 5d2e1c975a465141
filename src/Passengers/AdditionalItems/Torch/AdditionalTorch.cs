/*
 * Torch that, once activated, stops its fire, destroys itself and spawns a drop in its place.
 * Activation comes from the holder being hit, from the holder's knock-out, or from a random roll
 * in Update. The roll runs every makeDecisionCooldown seconds while the holder is in the bus and
 * not interacting.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Torch
{
    public class AdditionalTorch : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
        [SerializeField] private ParticleSystem fireParticles;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float dropChance;

        private void Start()
        {
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += () =>
            {
                Activate();
            };
            // Detached so the particles are no longer a child when Destroy(gameObject) runs and
            // are not destroyed with the torch; the scale is reset because the parent's scale no
            // longer applies.
            fireParticles.transform.SetParent(null);
            fireParticles.transform.localScale = Vector3.one;
            // Offsetting by one cooldown delays the first roll to two cooldowns: with cooldown 3
            // at t = 10, the first roll happens after t = 16.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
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

            // Unity's == treats a destroyed component as null, so a hit event arriving after the
            // torch is gone does nothing.
            if (this == null)
            {
                return;
            }

            base.Activate();
            fireParticles.Stop();
            Destroy(gameObject);
            Instantiate(dropPrefab, transform.position, transform.rotation);
            _holder.AdditionalItemsFactory = null;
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
            if (_holder.InInteraction || !_holder.IsInBus)
            {
                return;
            }

            if (!_isActivated && Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;
                if (Random.value < dropChance)
                {
                    Activate();
                }
            }

            base.Update();
        }
    }
}
