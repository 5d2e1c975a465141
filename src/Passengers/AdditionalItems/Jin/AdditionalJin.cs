/*
 * Gives a passenger a drink that, at random moments, plays a drink animation and sound, divides
 * the holder's aggressiveness threshold and max health, and may later knock the holder down.
 * Update rolls drinkChance once per makeDecisionCooldown, but only while the holder is in the bus
 * and not interacting, knocked out or flying. Activate applies the effect and starts a coroutine
 * that ends the drink after drinkTime. With passOutChance it also starts a second coroutine that
 * fires after passOutDelay. The controller setters must be called before ApplyInitialEffect or
 * Activate, because both dereference those controllers.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.Jin
{
    public class AdditionalJin : PassengerAdditionalItem
    {
        [SerializeField] private float aggressivenessDivisor;
        [SerializeField] private float healthDivisor;

        private PassengerFight _passengerFightController;
        public PassengerFight PassengerFightController
        {
            set => _passengerFightController = value;
        }
        private PassengerAnimations _passengerAnimationsController;
        public PassengerAnimations PassengerAnimationsController
        {
            set => _passengerAnimationsController = value;
        }
        private PassengerAI _passengerAIController;
        public PassengerAI PassengerAIController
        {
            set => _passengerAIController = value;
        }
        private PassengerParticles _passengerParticlesController;
        public PassengerParticles PassengerParticlesController
        {
            set => _passengerParticlesController = value;
        }

        [SerializeField] private AudioSource drinkSound;
        [SerializeField] private float drinkTime;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float drinkChance;

        [SerializeField] private AudioSource passOutSound;
        [SerializeField] private float passOutChance;
        [SerializeField] private float passOutDelay;

        /// <summary>
        /// Applies the same divisions as every drink: with healthDivisor 2, a MaxHealth of 100
        /// becomes 50 here, and the int cast truncates toward zero.
        /// </summary>
        public override void ApplyInitialEffect()
        {
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;

            _passengerAnimationsController.Drink();
            drinkSound.Play();

            // The divisions compound over drinks. With divisor 2, a MaxHealth of 100 goes to 50,
            // then 25, then 12 after the third drink.
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);

            StartCoroutine(DeactivateAfterTime(drinkTime));
            // The roll happens once per drink. The pass-out coroutine runs on its own, so it still
            // fires after passOutDelay even if the drink has already ended.
            if (Random.value < passOutChance) StartCoroutine(PassOutAfterTime(passOutDelay));

            base.Activate();
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;

            drinkSound.Stop();

            base.Deactivate(fully);
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            Deactivate();
        }

        private IEnumerator PassOutAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            _passengerAIController.HandleGettingHit(Vector3.zero, 2f, ForceMode.Impulse, false);

            passOutSound.Play();
        }

        public override void Update()
        {
            {
                // Each guard return leaves the whole method, so base.Update is also skipped in
                // those frames.
                if (!_canBeUsed) return;
                if (_holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus || _holder.IsFlying) return;

                // _lastDecisionTime starts at 0, so the first roll can come as soon as Time.time
                // passes makeDecisionCooldown.
                if (Time.time > _lastDecisionTime + makeDecisionCooldown)
                {
                    _lastDecisionTime = Time.time;

                    if (Random.value < drinkChance)
                    {
                        Activate();
                    }
                }
            }

            base.Update();
        }
    }
}
