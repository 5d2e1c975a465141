/*
 * Controls the loose chicken from its spawn until it is picked up or explodes. Start launches it
 * with a random impulse, plays a sound and records the time. The first hit on collisionMask
 * switches it into chaotic movement: it turns left and right and hops. Update explodes it once
 * explodeTime has passed. The explosion knocks back each passenger in range once and keeps its
 * sound and particles alive after the object is destroyed. Picking it up increments the
 * ChickensCaught stat.
 */
using System.Collections.Generic;
using Pickupables;
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.Chicken
{
    public class AdditionalChickenDrop : PickupableItem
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
        
        /// <summary>
        /// Remembers which passengers the explosion has already pushed. A passenger with several
        /// colliders in the sphere is hit only once.
        /// </summary>
        private List<PassengerAI> _passengersAffected = new List<PassengerAI>();
        
        private float _appearTime;
        [SerializeField] private float explodeTime;
        private bool _isMoving;
        
        [SerializeField] private float moveForce;
        [SerializeField] private float rotationSpeed;
        [SerializeField] private float changeDirectionInterval;
        private float _nextChangeDirectionTime;
        [SerializeField] private float jumpInterval;
        private float _nextJumpTime;
        [SerializeField] private float jumpForce;
        /// <summary>
        /// Holds +1 or -1 and flips sign every changeDirectionInterval, which makes the turning
        /// alternate.
        /// </summary>
        private float rotationDirection = 1f;

        protected override void Start()
        {
            base.Start();
            
            ApplyForce();
            
            appearSound.Play();
            
            _appearTime = Time.time;
        }

        private void Update()
        {
            // Checked every frame. Destroy in Explode is deferred, so the movement code below
            // still runs this frame.
            if (Time.time - _appearTime > explodeTime)
                Explode();
            
            if (_isMoving)
            {
                // Keeps only the yaw, so tumbling from physics never tilts the direction the
                // chicken turns and hops in.
                transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
                
                transform.Rotate(Vector3.up, rotationSpeed * rotationDirection * Time.deltaTime);

                if (Time.time > _nextChangeDirectionTime)
                {
                    _nextChangeDirectionTime = Time.time + changeDirectionInterval;
                    rotationDirection *= -1f;
                }
                
                if (Time.time > _nextJumpTime)
                {
                    _nextJumpTime = Time.time + jumpInterval;
                    
                    // Each hop jumps up and sideways along the chicken's current right, which is
                    // how it wanders while turning.
                    rb.AddForce(Vector3.up * jumpForce + transform.right * moveForce, ForceMode.Impulse);
                    
                    jumpSound.Play();
                }
            }
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            // Counts the catch only when the socket and its instance exist.
            if (statsManagerSocket?.Instance != null)
                statsManagerSocket.Instance.ChickensCaught += 1;
        }
        
        public void ApplyForce()
        {
            // Each axis is random: x and z in ±0.3, y in 0 to 0.4. With forceToApply 10, that is
            // up to 3 sideways and 4 upward.
            var randomForce = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0f, 0.4f), Random.Range(-0.3f, 0.3f));
            rb.AddForce(randomForce * forceToApply, ForceMode.Impulse);
        }
        
        private void Explode()
        {
            var colliders = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);
            foreach (var col in colliders)
            {
                // Looks up the parent, so a hit on a child collider still finds the passenger's
                // AI.
                var passengerAI = col.GetComponentInParent<PassengerAI>();
                if (passengerAI != null && !_passengersAffected.Contains(passengerAI))
                {
                    _passengersAffected.Add(passengerAI);
                    
                    var direction = col.transform.position - transform.position;
                    // The horizontal direction away from the chicken is normalized, and the
                    // vertical part is fixed at 0.5 before scaling by explosionForce, so every
                    // victim gets the same lift.
                    passengerAI.HandleGettingHit(new Vector3(direction.normalized.x, 0.5f, direction.normalized.z) 
                                                 * explosionForce, 0, ForceMode.Impulse, false);
                }
            }
            
            if (_passengersAffected.Count >= 5)
                SteamManager.Instance.UnlockAchievement("ACH_CHICKEN_EXPLOSION_5_PASSENGERS");
            
            // PlayClipAtPoint plays on a temporary object, so the sound outlives this one.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            
            explosionParticles.Play();
            // Reparents the particles to the bus so they are not destroyed with the chicken.
            explosionParticles.transform.SetParent(_busTransform);
            
            Destroy(gameObject);
        }
        
        public override void OnCollisionEnter(Collision other)
        {
            // Does not call the base handler. It plays hitSound itself and starts moving only on
            // the first qualifying hit.
            if (((1 << other.transform.gameObject.layer) & collisionMask) > 0)
            {
                hitSound.Play();
                
                if (!_isMoving)
                    StartChaoticMovement();
            }
            
            if (((1 << other.transform.gameObject.layer) & passengersMask) > 0)
            {
                // Uses GetComponent on the hit transform itself, unlike Explode's parent lookup.
                var passengerAI = other.transform.GetComponent<PassengerAI>();
                if (passengerAI != null)
                {
                    var direction = other.transform.position - transform.position;
                    passengerAI.HandleGettingHit(new Vector3(direction.normalized.x, 0.5f, direction.normalized.z) 
                                                 * hitPassengersForce, 0, ForceMode.Impulse, false);
                }
            }
        }
        
        private void StartChaoticMovement()
        {
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            
            // Both timers start a full interval ahead, so the first flip and the first hop wait
            // one interval.
            _nextChangeDirectionTime = Time.time + changeDirectionInterval;
            _nextJumpTime = Time.time + jumpInterval;
            
            animator.SetBool("Run", true);
            
            _isMoving = true;
            
            movingSound.Play();
        }
    }
}
