/*
 * Controls the drop the carried item leaves behind. It tosses itself with a random impulse on
 * Start. It explodes when it hits a collisionMask layer after canExplodeTime, or in any case once
 * explodeTime has passed. The explosion pushes nearby PassengerAI objects away and upward, plays
 * sound and particles, and destroys the drop. Picking it up increments a stats counter.
 */
using Pickupables;
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.Baban
{
    public class AdditionalBabanDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;

        [SerializeField] private float forceToApply;
        
        [SerializeField] private LayerMask collisionMask;
        
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private float explosionRadius;
        [SerializeField] private float explosionForce;
        
        [SerializeField] private AudioSource appearSound;
        [SerializeField] private AudioSource explodeSound;
        
        [SerializeField] private ParticleSystem explosionParticles;
        
        /// <summary>
        /// Time.time at Start; both explosion timers are measured from it.
        /// </summary>
        private float _appearTime;
        [SerializeField] private float canExplodeTime;
        [SerializeField] private float explodeTime;
        
        protected override void Start()
        {
            base.Start();
            ApplyForce();
            appearSound.Play();
            _appearTime = Time.time;
        }

        private void Update()
        {
            // If no qualifying collision happens first, the drop still explodes once explodeTime
            // has passed since it appeared.
            if (Time.time - _appearTime > explodeTime)
            {
                Explode();
            }
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            // The stats socket or its instance may be absent; the pickup still goes through, only
            // the counter is skipped.
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.SodaBottlesCaught += 1;
            }
        }

        public void ApplyForce()
        {
            // Sideways parts are in ±0.3 and the upward part in 0..0.4, so the toss is short and
            // random; forceToApply scales it as an impulse.
            var dir = new Vector3(
                Random.Range(-0.3f, 0.3f),
                Random.Range(0f, 0.4f),
                Random.Range(-0.3f, 0.3f)
                );
            rb.AddForce(dir * forceToApply, ForceMode.Impulse);
        }

        private void Explode()
        {
            var colliders = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);

            foreach (var colliderInRange in colliders)
            {
                var passenger = colliderInRange.GetComponent<PassengerAI>();

                if (passenger != null)
                {
                    // The push keeps the horizontal direction away from the drop and replaces y
                    // with 0.5 so it always lifts. For example, a passenger straight east gets (1,
                    // 0.5, 0) times explosionForce.
                    var pushDirection = colliderInRange.transform.position - transform.position;
                    passenger.HandleGettingHit(
                        new Vector3(pushDirection.normalized.x, 0.5f, pushDirection.normalized.z) * explosionForce, 
                        0f, ForceMode.Impulse);
                }
            }
            
            // PlayClipAtPoint plays on a temporary object, so the sound outlives the Destroy
            // below.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            explosionParticles.Play();
            // Moving the particles under _busTransform takes them out of the drop's hierarchy, so
            // the Destroy below does not remove them mid-play.
            explosionParticles.transform.SetParent(_busTransform);
            Destroy(gameObject);
        }

        public override void OnCollisionEnter(Collision other)
        {
            // Layer test: bit n of the mask is set when layer n is included. For example, layer 8
            // matches when the mask value has bit 256 set.
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                hitSound.Play();
                
                // Hits before canExplodeTime, such as right after spawning, only play the hit
                // sound.
                if (Time.time - _appearTime > canExplodeTime)
                {
                    Explode();
                }
            }
        }
    }
}
