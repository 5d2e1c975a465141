/*
 * Spawns a pickupable dino that is flung at spawn and starts running after it first touches a
 * collisionMask layer. While running it zigzags and makes a sideways impulse jump every
 * jumpInterval. It pushes passengers it touches and adds to DinosCaught when picked up. Once
 * explodeTime has passed since Start, it pushes every passenger in range and plays a detached
 * sound and particles. It then destroys itself.
 */
using Pickupables;
using Stats;
using UnityEngine;


namespace Passengers.AdditionalItems.DinoEgg
{
    public class AdditionalDinoEggDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private Animator animator;
        
        [SerializeField] private float forceToApply;
        
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private LayerMask passengersMask;

        [SerializeField] private float explosionRadius;
        [SerializeField] private float explosionForce;
        [SerializeField] private float hitPassengersForce;

        [SerializeField] private AudioSource appearSound;
        [SerializeField] private AudioSource movingSound;
        [SerializeField] private AudioSource jumpSound;
        [SerializeField] private AudioSource explodeSound;

        [SerializeField] private ParticleSystem explosionParticles;

        private float _appearTime;
        [SerializeField] private float explodeTime;

        private bool _isMoving;
        [SerializeField] private float rotationSpeed;  
        private float rotationDirection = 1f;               
        [SerializeField] private float constantMoveForce;
        [SerializeField] private float changeDirectionInterval;
        private float _nextChangeDirectionTime;

        [SerializeField] private float jumpInterval;
        private float _nextJumpTime;
        [SerializeField] private float moveForce;
        [SerializeField] private float jumpForce;
        
        protected override void Start()
        {
            base.Start();

            // The launch impulse is applied once, right after base setup.
            ApplyForce();

            appearSound.Play();
            _appearTime = Time.time;
        }

        private void Update()
        {
            // Explode destroys the object, so this branch leads to at most one explosion frame.
            if (Time.time - _appearTime > explodeTime)
            {
                Explode();
            }
            
            if (_isMoving)
            {
                transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
                transform.Rotate(Vector3.up, rotationSpeed * rotationDirection * Time.deltaTime);
                transform.Translate(transform.forward * constantMoveForce * Time.deltaTime, Space.World);
                
                if (Time.time > _nextChangeDirectionTime)
                {
                    _nextChangeDirectionTime = Time.time + changeDirectionInterval;
                    rotationDirection *= -1;
                }

                // A jump adds an upward impulse of jumpForce plus a sideways one along
                // transform.right. With jumpForce 5 and moveForce 2, the impulse is (0,5,0) +
                // 2·right.
                if (Time.time > _nextJumpTime)
                {
                    _nextJumpTime = Time.time + jumpInterval;
                    rb.AddForce(Vector3.up * jumpForce + (transform.right * moveForce), ForceMode.Impulse);
                    jumpSound.Play();
                }
            }
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.DinosCaught += 1;
            }
        }

        public void ApplyForce()
        {
            // Both horizontal parts lie between -0.3 and 0.3, and the vertical part between 0 and
            // 0.4. The launch is never downward.
            Vector3 direction = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0, 0.4f), Random.Range(-0.3f, 0.3f));
            rb.AddForce(direction * forceToApply, ForceMode.Impulse);
        }

        private void Explode()
        {
            // Pushes every passenger whose collider overlaps the sphere. The direction is
            // horizontal away from the dino with a fixed upward part of 0.5.
            var affectedPassengersColliders = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);
            foreach (var col in affectedPassengersColliders)
            {
                var passenger = col.GetComponent<PassengerAI>();

                if (passenger != null)
                {
                    var diff = col.transform.position - transform.position;
                    passenger.HandleGettingHit(new Vector3(diff.normalized.x, 0.5f, diff.normalized.z) * explosionForce, 0f, ForceMode.Impulse, false);
                }
            }
            
            // PlayClipAtPoint plays on a temporary source, so the sound outlives the Destroy
            // below.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            
            explosionParticles.Play();
            // Reparenting to the bus keeps the particles playing after this object is gone.
            // Nothing here destroys them later.
            explosionParticles.transform.SetParent(_busTransform);

            Destroy(gameObject);
        }

        public override void OnCollisionEnter(Collision other)
        { 
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                hitSound.Play();

                // Only the first qualifying contact starts the run.
                if (!_isMoving)
                {
                    StartChaoticMovement();
                }
            }
            
            if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var passenger = other.transform.GetComponent<PassengerAI>();
                if (passenger != null)
                {
                    var diff = other.transform.position - transform.position;
                    // Same push as the explosion, but scaled by hitPassengersForce and with no
                    // sound.
                    passenger.HandleGettingHit(new Vector3(diff.normalized.x, 0.5f, diff.normalized.z) * hitPassengersForce, 0f, ForceMode.Impulse, false);
                }
            }
        }

        private void StartChaoticMovement()
        {
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            
            _nextChangeDirectionTime = Time.time + changeDirectionInterval;
            // The first jump and the first direction flip each wait one full interval after
            // running starts.
            _nextJumpTime = Time.time + jumpInterval;
            
            animator.SetBool("Run", true);
            _isMoving = true;
            movingSound.Play();
        }
    }
}
