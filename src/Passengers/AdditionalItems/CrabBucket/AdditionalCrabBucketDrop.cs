/*
 * Spawns a pickupable crab that plays appearSound at spawn and starts running after its first
 * contact with a collisionMask layer. It pushes passengers it touches and adds to CrabsCollected
 * when picked up. Update hides and destroys it once disappearTime has passed since Start. While it
 * moves, each frame keeps only its yaw, turns it and moves it forward. The turn direction flips
 * every changeDirectionInterval, giving a zigzag path.
 */
using Pickupables;
using Stats;
using UnityEngine;
using UnityEngine.AI;

namespace Passengers.AdditionalItems.CrabBucket
{
    public class AdditionalCrabBucketDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private Animator animator;
        
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private float hitPassengersForce;

        [SerializeField] private AudioSource appearSound;
        [SerializeField] private AudioSource movingSound;
        [SerializeField] private AudioSource pinchSound;

        private float _appearTime;
        [SerializeField] private float disappearTime;

        private bool _isMoving;
        [SerializeField] private float rotationSpeed;  
        private float rotationDirection = 1f;               
        [SerializeField] private float constantMoveForce;
        [SerializeField] private float changeDirectionInterval;
        private float _nextChangeDirectionTime;

        protected override void Start()
        {
            base.Start();
            
            appearSound.Play();
            _appearTime = Time.time;
        }

        private void Update()
        {
            if (Time.time - _appearTime > disappearTime)
            {
                // The age check stays true every frame after expiry, so HideItem can be called on
                // several frames before the destroy happens.
                HideItem(() => Destroy(gameObject));
            }
            
            if (_isMoving)
            {
                // Drops any pitch or roll that physics has added, so the turn and forward step
                // stay horizontal.
                transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
                transform.Rotate(Vector3.up, rotationSpeed * rotationDirection * Time.deltaTime);
                // constantMoveForce acts as a speed in units per second along the crab's facing,
                // not as a physics force.
                transform.Translate(transform.forward * constantMoveForce * Time.deltaTime, Space.World);
                
                if (Time.time > _nextChangeDirectionTime)
                {
                    _nextChangeDirectionTime = Time.time + changeDirectionInterval;
                    // Example: with rotationSpeed 90 and an interval of 1, the crab turns 90
                    // degrees one way each second, then 90 back.
                    rotationDirection *= -1;
                }
            }
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.CrabsCollected += 1;
            }
        }

        public override void OnCollisionEnter(Collision other)
        { 
            // Shifts 1 by the other object's layer index and ANDs it with the mask; a nonzero
            // result means the layer is in the mask. Layer 3 tests bit value 8.
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                hitSound.Play();

                // Only the first qualifying contact starts the run. Later contacts only replay
                // hitSound.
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
                    // The push points horizontally from the crab to the passenger, with a fixed
                    // upward part of 0.5, and is scaled by hitPassengersForce. A knockout time of
                    // 0 is passed.
                    passenger.HandleGettingHit(new Vector3(diff.normalized.x, 0.5f, diff.normalized.z) * hitPassengersForce, 0f, ForceMode.Impulse, false);
                    pinchSound.Play();
                }
            }
        }

        private void StartChaoticMovement()
        {
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            
            // The first direction flip comes one full interval after running starts.
            _nextChangeDirectionTime = Time.time + changeDirectionInterval;
            
            animator.SetBool("Run", true);
            _isMoving = true;
            movingSound.Play();
        }
    }
}
