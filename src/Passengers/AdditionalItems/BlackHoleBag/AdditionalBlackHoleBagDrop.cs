/*
 * Controls the drop released from the bag. It is tossed with a low random impulse. Its first hit
 * on a collisionMask layer collects every passenger and pickupable inside explosionRadius and
 * starts attracting them. While _isAttracting is set, FixedUpdate pulls the collected passenger
 * ragdolls and pickupable rigidbodies toward the drop on every physics step. After attractTime the
 * loop sound fades, the particles stop and the drop is destroyed half a second later. Picking it
 * up increments a stats counter.
 */
using System.Collections;
using System.Collections.Generic;
using Pickupables;
using Stats;
using UnityEngine;
using Utils;
using Utils.Ragdolls;

namespace Passengers.AdditionalItems.BlackHoleBag
{
    public class AdditionalBlackHoleBagDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private AudioSource appearSound;

        [SerializeField] private float forceToApply;
        
        [SerializeField] private ParticleSystem attractParticles;
        [SerializeField] private AudioSource explodeSound;
        [SerializeField] private float explosionRadius;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private LayerMask pickupablesMask;

        /// <summary>
        /// True from the explosion until attractTime ends; it gates both the pulling in FixedUpdate
        /// and any repeat explosion.
        /// </summary>
        private bool _isAttracting;
        [SerializeField] private float attractTime;
        [SerializeField] private float attractForce;
        [SerializeField] private AudioSource attractSound;

        /// <summary>
        /// Targets filled once by Explode and pulled every physics step afterwards. Entries
        /// destroyed in the meantime are skipped by the attract loops.
        /// </summary>
        private readonly List<PassengerRagdollController> _passengersRagdolls = new();
        private readonly List<Rigidbody> _pickupablesRigidbodies = new();

        protected override void Start()
        {
            base.Start();
            ApplyForce();
            appearSound.Play();
        }

        public void ApplyForce()
        {
            // The upward part is only 0..0.15, so the drop mostly slides or skims sideways before
            // it hits something.
            var dir = new Vector3(
                Random.Range(-0.3f, 0.3f),
                Random.Range(0f, 0.15f),
                Random.Range(-0.3f, 0.3f)
            );
            rb.AddForce(dir * forceToApply, ForceMode.Impulse);
        }

        private void Explode()
        {
            // While attracting, further collisions do not rescan, so targets are not added to the
            // lists twice.
            if (_isAttracting) return;
            
            // Two separate scans with the same radius: one collects passengers, the other collects
            // pickupable items.
            var passengersColliders = Physics.OverlapSphere(
                transform.position,
                explosionRadius,
                passengersMask
            );

            var pickupablesColliders = Physics.OverlapSphere(
                transform.position,
                explosionRadius,
                pickupablesMask
            );

            foreach (var passengerCollider in passengersColliders)
            {
                var passenger = passengerCollider.GetComponent<PassengerAI>();
                
                // The overlapped collider may sit on a child part of the passenger, so the search
                // falls back to its parents.
                if (passenger == null)
                {
                    passenger = passengerCollider.GetComponentInParent<PassengerAI>();
                }
                
                if (passenger != null)
                {
                    // The ragdoll controller is read from the PassengerAI's object; a null result
                    // is skipped later by AttractPassengers.
                    _passengersRagdolls.Add(passenger.GetComponent<PassengerRagdollController>());
                    // Passed a zero force vector; the movement comes from the attraction in
                    // FixedUpdate.
                    passenger.HandleGettingHit(Vector3.zero, 0, ForceMode.Impulse);
                }
            }

            foreach (var pickupableCollider in pickupablesColliders)
            {
                var pickupableItem = pickupableCollider.GetComponentInParent<PickupableItem>();

                if (pickupableItem != null)
                {
                    // The rigidbody is taken from the PickupableItem's object, which may differ
                    // from the collider's own object.
                    _pickupablesRigidbodies.Add(pickupableItem.GetComponent<Rigidbody>());
                }
            }
            
            // PlayClipAtPoint plays on a temporary object, so the sound is independent of this
            // drop's lifetime.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            attractParticles.Play();
            _isAttracting = true;
            // Fades the attraction loop in over 0.25 seconds.
            StartCoroutine(StaticUtils.GraduallyStartAudio(attractSound, 0.25f));
            StartCoroutine(DestroyAfterTime(attractTime));
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.BlackHolesCollected += 1;
            }
        }

        private void FixedUpdate()
        {
            // Forces are applied in FixedUpdate so that ForceMode.Force acts once per physics step
            // for as long as attraction lasts.
            if (!_isAttracting) return;
            
            AttractPassengers();
            AttractPickupables();
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, explosionRadius);
        }

        private void AttractPassengers()
        {
            foreach (var ragdoll in _passengersRagdolls)
            {
                if (ragdoll == null) continue;
                
                // Direction from the ragdoll root to the drop, normalized so the pull is
                // attractForce at any distance.
                var dir = transform.position - ragdoll.RagdollRoot.position;
                ragdoll.ApplyForceToRagdoll(dir.normalized * attractForce, ForceMode.Force);
            }
        }

        private void AttractPickupables()
        {
            foreach (var pickupableRb in _pickupablesRigidbodies)
            {
                if (pickupableRb == null) continue;
                
                // Same constant-magnitude pull for pickupables, aimed from each rigidbody's
                // position to the drop.
                var dir = transform.position - pickupableRb.position;
                pickupableRb.AddForce(dir.normalized * attractForce, ForceMode.Force);
            }
        }

        public override void OnCollisionEnter(Collision other)
        {
            // The first hit on a collisionMask layer triggers the explosion; later hits return
            // early inside Explode while attracting.
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                Explode();
            }
        }
        
        /// <summary>
        /// Ends the attraction. The sound fades over 0.5 seconds and pulling and emission stop. The
        /// same 0.5 seconds then pass before the object is destroyed, so the fade can finish.
        /// </summary>
        private IEnumerator DestroyAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            StartCoroutine(StaticUtils.GraduallyStopAudio(attractSound, 0.5f));
            _isAttracting = false;
            attractParticles.Stop();
            yield return new WaitForSeconds(0.5f);
            Destroy(gameObject);
        }
    }
}
