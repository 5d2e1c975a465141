/*
 * Borsch drop spawned by the tube. On Start it gets a small random impulse and plays its appear
 * sound. When it touches anything on collisionMask it explodes, marks every passenger within
 * explosionRadius as borsched, and destroys itself.
 */
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.TubeBorsch
{
    public class AdditionalTubeBorschDrop : PickupableItem
    {
        [SerializeField] private float forceToApply;
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private AudioSource appearSound;
        [SerializeField] private ParticleSystem explosionParticles;
        [SerializeField] private AudioSource explodeSound;
        [SerializeField] private float explosionRadius;
        [SerializeField] private LayerMask passengersMask;

        protected override void Start()
        {
            base.Start();
            ApplyForce();
            appearSound.Play();
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
        }

        public void ApplyForce()
        {
            // The horizontal components lie in [-0.3, 0.3] and the vertical one in [0, 0.15]. With
            // forceToApply 10, the impulse is at most 3 sideways per axis and 1.5 upward.
            var force = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0f, 0.15f), Random.Range(-0.3f, 0.3f));
            rb.AddForce(force * forceToApply, ForceMode.Impulse);
        }

        private void Explode()
        {
            var hits = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);
            foreach (var hit in hits)
            {
                var passenger = hit.GetComponent<Passenger>();
                if (passenger == null)
                {
                    // The overlap may hit a child collider, so the Passenger is looked up on the
                    // parents when the collider itself has none.
                    passenger = hit.GetComponentInParent<Passenger>();
                }

                if (passenger != null)
                {
                    passenger.SetBorsched();
                }
            }

            // PlayClipAtPoint plays from a temporary source, so the sound outlives this object's
            // Destroy. The particles are moved under the bus transform so they are not destroyed
            // with the drop.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            explosionParticles.Play();
            explosionParticles.transform.SetParent(_busTransform);
            Destroy(gameObject);
        }

        public override void OnCollisionEnter(Collision other)
        {
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                Explode();
            }
        }
    }
}
