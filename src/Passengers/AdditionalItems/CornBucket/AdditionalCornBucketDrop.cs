/*
 * Controls a bucket drop that is launched with a random impulse and can be picked up for the
 * HotCornsCollected stat. After explodeTime it explodes: it knocks back passengers in range,
 * spawns dropsToSpawn smaller drops, and leaves its sound and particles behind before destroying
 * itself. On collision it also pushes passengers it touches.
 */
using Pickupables;
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.CornBucket
{
    public class AdditionalCornBucketDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        
        [SerializeField] private float forceToApply;
        [SerializeField] private float hitPassengersForce;
        
        [SerializeField] private AudioSource appearSound;
        private float _appearTime;
        
        [SerializeField] private float explodeTime;
        [SerializeField] private float explosionRadius;
        [SerializeField] private float explosionForce;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private AudioSource explodeSound;
        [SerializeField] private ParticleSystem explosionParticles;
        
        [SerializeField] private AdditionalCornBucketDropDrop dropPrefab;
        [SerializeField] private int dropsToSpawn;
        
        protected override void Start()
        {
            base.Start();
            
            ApplyForce();
            
            appearSound.Play();
            
            _appearTime = Time.time;
        }

        private void Update()
        {
            // Checked every frame. Destroy is deferred to the end of the frame.
            if (Time.time - _appearTime > explodeTime)
                Explode();
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            if (statsManagerSocket?.Instance != null)
                statsManagerSocket.Instance.HotCornsCollected += 1;
        }
        
        public void ApplyForce()
        {
            // x and z are in ±0.15 and y in 0 to 0.3, a narrower spread than the chicken's.
            var randomForce = new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(0f, 0.3f), Random.Range(-0.15f, 0.15f));
            rb.AddForce(randomForce * forceToApply, ForceMode.Impulse);
        }
        
        private void Explode()
        {
            var colliders = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);
            foreach (var col in colliders)
            {
                // GetComponent on the collider itself, so only colliders carrying PassengerAI are
                // pushed. There is no per-passenger dedup here.
                var passengerAI = col.GetComponent<PassengerAI>();
                if (passengerAI != null)
                {
                    var direction = col.transform.position - transform.position;
                    // The direction away from the drop is normalized in x and z, the lift is fixed
                    // at 0.5, and the whole vector is scaled by explosionForce.
                    passengerAI.HandleGettingHit(new Vector3(direction.normalized.x, 0.5f, direction.normalized.z) 
                                                 * explosionForce, 0, ForceMode.Impulse, false);
                }
            }
            
            // Spawns the smaller drops before this object is destroyed, all at its position. Each
            // one scatters with its own random force in its Start.
            SpawnDrops();
            
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            
            explosionParticles.Play();
            // Reparented to the bus so the effect survives Destroy.
            explosionParticles.transform.SetParent(_busTransform);
            
            Destroy(gameObject);
        }
        
        private void SpawnDrops()
        {
            for (int i = 0; i < dropsToSpawn; i++)
                Instantiate(dropPrefab, transform.position, Quaternion.identity);
        }
        
        public override void OnCollisionEnter(Collision other)
        {
            // Runs the base collision handling first, then adds the passenger knockback.
            base.OnCollisionEnter(other);
            
            if (((1 << other.transform.gameObject.layer) & passengersMask) > 0)
            {
                var passengerAI = other.transform.GetComponent<PassengerAI>();
                if (passengerAI != null)
                {
                    var direction = other.transform.position - transform.position;
                    passengerAI.HandleGettingHit(new Vector3(direction.normalized.x, 0.5f, direction.normalized.z) 
                                                 * hitPassengersForce, 0, ForceMode.Impulse, false);
                }
            }
        }
    }
}
