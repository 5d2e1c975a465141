/*
 * Makes the thrown mouthwash drop. On Start it receives an impulse along ForceDirection. On its
 * first collision with a collisionMask layer, it marks every passenger found within
 * explosionRadius as mouthwashed, plays its sound and particles, and destroys itself.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Mouthwash
{
    public class AdditionalMouthwashDrop : Pickupables.PickupableItem
    {
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private AudioSource appearSound;
        [SerializeField] private float forceToApply;
        private Vector3 _forceDirection;

        [SerializeField] private ParticleSystem explosionParticles;
        [SerializeField] private AudioSource explodeSound;
        [SerializeField] private float explosionRadius;
        [SerializeField] private LayerMask passengersMask;

        public Vector3 ForceDirection
        {
            set => _forceDirection = value;
        }

        protected override void Start()
        {
            base.Start();

            ApplyForce();
            appearSound.Play();
        }

        private void Explode()
        {
            var hits = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);
            foreach (var col in hits)
            {
                // A passenger with several colliders in range is marked once per collider.
                var passenger = col.GetComponent<Passenger>();
                if (passenger == null) passenger = col.GetComponentInParent<Passenger>();

                if (passenger != null)
                {
                    passenger.SetMouthwashed();
                }
            }

            // PlayClipAtPoint plays from a temporary object, so the sound outlives this drop,
            // which is destroyed below.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);

            explosionParticles.Play();
            // Reparenting under _busTransform moves the particle system out of this object's
            // hierarchy before Destroy, so a child system keeps playing.
            explosionParticles.transform.SetParent(_busTransform);
            Destroy(gameObject);
        }

        public void ApplyForce()
        {
            // If ForceDirection was never set, the vector is zero and no impulse is added.
            rb.AddForce(_forceDirection * forceToApply, ForceMode.Impulse);
        }

        public override void OnCollisionEnter(Collision other)
        {
            if ((collisionMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                Explode();
            }
        }
    }
}
