/*
 * Gives a passenger mouthwash that is drunk at random moments: an animation and sound play, max
 * health is divided, and after spawnDropTime a drop is thrown forward from dropAppearLocation.
 * Update rolls drinkChance once per makeDecisionCooldown, under the same holder conditions as the
 * other drinks. Activate starts separate coroutines that end the drink, spawn the drop, and, with
 * passOutChance, knock the holder out after passOutDelay. The controller setters must be called
 * before use, because ApplyInitialEffect, Activate and the pass-out coroutine all dereference
 * them.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.Mouthwash
{
    public class AdditionalMouthwash : PassengerAdditionalItem
    {
        [SerializeField] private float healthDivisor;

        [SerializeField] private GameObject dropPrefab;
        [SerializeField] private Transform dropAppearLocation;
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
        [SerializeField] private float spawnDropTime;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        [SerializeField] private float drinkChance;

        [SerializeField] private AudioSource passOutSound;
        [SerializeField] private float passOutChance;
        [SerializeField] private float passOutDelay;

        private void Start()
        {
            // This delays the first roll to twice the cooldown. With makeDecisionCooldown 5 and
            // Start at t=10, _lastDecisionTime is 15, so the first roll comes once Time.time
            // passes 20.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
        }

        public override void ApplyInitialEffect()
        {
            // Every drink divides again in Activate. With healthDivisor 2, a MaxHealth of 100
            // becomes 50 here and 25 after the first drink; the int cast truncates.
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;

            _passengerAnimationsController.Drink();
            drinkSound.Play();

            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);

            StartCoroutine(DeactivateAfterTime(drinkTime));
            // The coroutines run independently, so the drop and the pass-out still happen even if
            // the drink has already been deactivated.
            StartCoroutine(SpawnDropAfterTime(spawnDropTime));
            if (Random.value < passOutChance) StartCoroutine(PassOutAfterTime(passOutDelay));

            base.Activate();
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;

            drinkSound.Stop();

            base.Deactivate(fully);
        }

        private IEnumerator SpawnDropAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            AdditionalMouthwashDrop spawned =
                Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity).GetComponent<AdditionalMouthwashDrop>();
            // The drop's Start reads this direction when it applies its impulse. Unity calls Start
            // after Instantiate returns, so setting the direction here comes in time. The
            // direction is the holder's facing when the drop spawns, not when the drink began.
            spawned.ForceDirection = _holder.transform.forward;
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            Deactivate();
        }

        private IEnumerator PassOutAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            // Pass-out sets the knocked-out state directly, then swaps the holder's particles to
            // the knockout effect.
            _passengerFightController.SetIsKnockedOut();
            _passengerAIController.HandleGettingHit(Vector3.zero, 0f, ForceMode.Impulse, false);
            _passengerParticlesController.PlayKnockoutParticles();
            _passengerParticlesController.StopStinkyParticles();
            _passengerParticlesController.StopSandyParticles();

            passOutSound.Play();
        }

        public override void Update()
        {
            {
                // A guard return here also skips base.Update for that frame.
                if (!_canBeUsed) return;
                if (_holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus || _holder.IsFlying) return;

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
