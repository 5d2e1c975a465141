/*
 * Gives a passenger a drink that weakens fight stats. ApplyInitialEffect divides the
 * aggressiveness threshold and max health once. Each Activate plays the drink animation and sound
 * and divides them again, so the effects compound. A coroutine deactivates the item after
 * drinkTime. Update rolls a fixed drinkChance once per makeDecisionCooldown while the holder is
 * not interacting, not knocked out, in the bus and not flying. The factory must supply the fight
 * and animation controllers before any of this runs.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.Beer
{
    public class AdditionalBeer : PassengerAdditionalItem
    {
        [SerializeField] private float aggressivenessDivisor;
        [SerializeField] private float healthDivisor;
        
        private PassengerFight _passengerFightController;
        private PassengerAnimations _passengerAnimationsController;
        
        [SerializeField] private AudioSource drinkSound;
        [SerializeField] private float drinkTime;
        
        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float drinkChance;

        #region Public

        public PassengerFight PassengerFightController
        {
            set => _passengerFightController = value;
        }
        
        public PassengerAnimations PassengerAnimationsController
        {
            set => _passengerAnimationsController = value;
        }
        #endregion

        #region Unity

        private void Start()
        {
            // Starting one cooldown in the future delays the first roll until two cooldowns after
            // Start.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
        }

        #endregion

        #region Public

        public override void ApplyInitialEffect()
        {
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            // The int cast truncates; for example, MaxHealth 7 with divisor 2 becomes 3.
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            
            _passengerAnimationsController.Drink();
            drinkSound.Play();
            
            // Each drink divides again, and Deactivate does not restore the values. For example,
            // MaxHealth 100 with divisor 2 becomes 50 at start, then 25 and 12 after two drinks.
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);
            
            // _isActivated stays set until this coroutine calls Deactivate, so any roll in between
            // is ignored by the check above.
            StartCoroutine(DeactivateAfterTime(drinkTime));
            
            base.Activate();
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;
            
            drinkSound.Stop();
            
            base.Deactivate(fully);
        }
        
        #endregion

        #region Private

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            Deactivate();
        }

        public override void Update()
        {
            if (!_canBeUsed) return;

            // No rolls while the holder is busy, knocked out, outside the bus or flying;
            // base.Update is skipped as well.
            if (_holder.InInteraction || 
                _holder.IsKnockedOut ||
                !_holder.IsInBus ||
                _holder.IsFlying)
            {
                return;
            }

            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;

                // The chance per roll stays fixed; it does not grow after failed rolls.
                if (Random.value < drinkChance)
                {
                    Activate();
                }
            }

            base.Update();
        }
        #endregion
    }
}
