/*
 * A held remote that teleports its holder at random intervals between minTeleportInterval and
 * maxTeleportInterval. Update checks the timer only while the holder is in the bus and not knocked
 * out, flying or being checked. When the timer is due, it runs a coroutine that plays sound and
 * particles, waits teleportDelay, and moves the holder through PassengerAI.TeleportToRandom. The
 * particles stop half a delay later. Teleports never go through Activate.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.TeleportRemote
{
    public class AdditionalTeleportRemote : PassengerAdditionalItem
    {
        private PassengerAI _aiController;
        private PassengerParticles _particlesController;
        private float _nextTeleportTime;
        [SerializeField] private float minTeleportInterval;
        [SerializeField] private float maxTeleportInterval;
        [SerializeField] private float teleportDelay;
        [SerializeField] private AudioSource teleportSound;

        public PassengerAI AiController
        {
            set => _aiController = value;
        }

        public PassengerParticles ParticlesController
        {
            set => _particlesController = value;
        }

        private void Start()
        {
            _nextTeleportTime = Time.time + Random.Range(minTeleportInterval, maxTeleportInterval);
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

            base.Activate();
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

            // The timer is not pushed back while the holder is blocked, so an overdue teleport
            // fires as soon as the holder is free again.
            if (_holder.IsKnockedOut || _holder.IsFlying || _holder.IsBeingChecked || !_holder.IsInBus)
            {
                return;
            }

            if (Time.time > _nextTeleportTime) 
            {
                // One teleport spans 1.5 times teleportDelay: with a delay of 2 it moves the
                // holder at 2 s and stops the particles at 3 s. An interval shorter than that lets
                // runs overlap.
                StartCoroutine(Teleport());

                _nextTeleportTime = Time.time + Random.Range(minTeleportInterval, maxTeleportInterval);
            }

            base.Update();
        }

        private IEnumerator Teleport()
        {
            teleportSound.Play();
            _particlesController.PlayTeleportParticles();

            yield return new WaitForSeconds(teleportDelay);

            _aiController.TeleportToRandom();

            yield return new WaitForSeconds(teleportDelay / 2);

            _particlesController.StopTeleportParticles();
        }
    }
}
