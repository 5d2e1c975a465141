/*
 * Gives a passenger a held spear that is thrown either when the holder is hit or on a random roll
 * made once per decision cooldown. Throwing replaces the held item with a spawned
 * AdditionalSpearDrop that carries the holder reference. It also plays the holder's extra attack
 * animation and clears the holder's AdditionalItemsFactory. The factory sets Holder and
 * PassengerAnimationsController before Start runs, because Start subscribes to the holder's hit
 * event.
 */
using Passengers;
using UnityEngine;

namespace Passengers.AdditionalItems.Spear
{
    public class AdditionalSpear : PassengerAdditionalItem
    {
        private PassengerAnimations _passengerAnimationsController;
        [SerializeField] private GameObject dropPrefab;
        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float throwChance;

        public PassengerAnimations PassengerAnimationsController
        {
            set => _passengerAnimationsController = value;
        }

        private void Start()
        {
            _holder.OnGettingHit += Activate;
            // Seeding with Time.time plus the cooldown makes the first roll wait two cooldowns:
            // with cooldown 3 at time 10, Update first rolls after time 16.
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

            // Unity's overloaded equality reports a destroyed component as null, so a hit event
            // that arrives after the spear was thrown and destroyed stops here.
            if (this == null)
            {
                return;
            }

            base.Activate();
            // Destroy takes effect at the end of the frame, so transform is still readable for
            // placing the drop below.
            Destroy(gameObject);

            Instantiate(dropPrefab, transform.position, transform.rotation)
                .GetComponent<AdditionalSpearDrop>().Holder = _holder;
            _passengerAnimationsController.AdditionalAttack();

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

            // The decision timer is not advanced while the holder is blocked, so an overdue roll
            // happens on the first free frame.
            if (_holder.InInteraction || !_holder.IsInBus || _holder.IsKnockedOut || _holder.IsSitting 
                || _holder.StartedTransitionToSitting)
            {
                return;
            }

            if (!_isActivated && Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;

                // Random.value lies in 0 to 1, so a throwChance of 0.25 throws on about one roll
                // in four.
                if (Random.value < throwChance)
                {
                    Activate();
                }
            }

            base.Update();
        }
    }
}
