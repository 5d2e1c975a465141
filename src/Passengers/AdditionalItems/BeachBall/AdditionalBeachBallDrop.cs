/*
 * Controls the bouncing drop left by the carried item. It is tossed upward with a random impulse
 * on Start. On collisions it plays a rate-limited hit sound, and it knocks PassengerAI objects it
 * touches away and upward. Picking it up increments a stats counter.
 */
using Pickupables;
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.BeachBall
{
    public class AdditionalBeachBallDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        
        [SerializeField] private float forceToApply;
        [SerializeField] private float hitPassengersForce;

        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private LayerMask passengersMask;
        
        [SerializeField] private AudioSource appearSound;
        
        [SerializeField] private float hitSoundCooldown;
        /// <summary>
        /// Time of the last hit sound; Start sets it, so bounces within the first cooldown stay
        /// silent.
        /// </summary>
        private float _lastHitSoundTime;
        
        protected override void Start()
        {
            base.Start();
            
            _lastHitSoundTime = Time.time;
            
            ApplyForce();
            appearSound.Play();
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.BeachBallsCollected += 1;
            }
        }

        public void ApplyForce()
        {
            // The upward part is 0.2..0.6, so the toss always rises; the sideways parts are ±0.3
            // and forceToApply scales the impulse.
            var dir = new Vector3(
                Random.Range(-0.3f, 0.3f),
                Random.Range(0.2f, 0.6f),
                Random.Range(-0.3f, 0.3f)
            );
            rb.AddForce(dir * forceToApply, ForceMode.Impulse);
        }

        public override void OnCollisionEnter(Collision other)
        {
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                // Plays at most one hit sound per hitSoundCooldown seconds, so rapid bounces do
                // not stack sounds.
                if (Time.time - _lastHitSoundTime > hitSoundCooldown)
                {
                    _lastHitSoundTime = Time.time;
                    hitSound.Play();
                }
            }
            
            // Checked separately from collisionMask, so one collision can both sound and push if
            // its layer is in both masks.
            if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var passenger = other.transform.GetComponent<PassengerAI>();
                
                if (passenger != null)
                {
                    var pushDirection = other.transform.position - transform.position;
                    // The push keeps the horizontal direction away from the ball and replaces y
                    // with 0.5. For example, a passenger straight north gets (0, 0.5, 1) times
                    // hitPassengersForce.
                    passenger.HandleGettingHit(new Vector3(pushDirection.normalized.x, 0.5f, pushDirection.normalized.z) 
                                                           * hitPassengersForce, 0, ForceMode.Impulse);
                }
            }
        }
    }
}
