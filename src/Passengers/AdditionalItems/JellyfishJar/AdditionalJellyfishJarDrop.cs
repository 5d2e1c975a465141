/*
 * Spawns a pickupable jellyfish that is flung at spawn. In water it floats without gravity, with
 * sine-driven sway and bob. Out of water it falls and is hidden once it has stayed out longer than
 * noWaterDisappearTime. Touching a passenger pushes and knocks them out for knockoutPassengerTime
 * with a zap sound, and picking it up adds to JellyfishCollected. Its electricity particles are
 * detached in Start.
 */
using Pickupables;
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.JellyfishJar
{
    public class AdditionalJellyfishJarDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        
        [SerializeField] private float forceToApply;
        [SerializeField] private float hitPassengersForce;
        [SerializeField] private float knockoutPassengerTime;
        
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private LayerMask passengersMask;

        [SerializeField] private AudioSource appearSound;
        [SerializeField] private float hitSoundCooldown;
        private float _lastHitSoundTime;

        [SerializeField] private float swayStrength;
        [SerializeField] private float swayFrequency;
        [SerializeField] private float verticalFrequency;
        [SerializeField] private float verticalStrength;
        private float _swayTimer;
        private float _verticalTimer;

        [SerializeField] private ParticleSystem electricityParticles;
        [SerializeField] private AudioSource zapSound;
        
        [SerializeField] private float noWaterDisappearTime;
        private float _noWaterDisappearTimer;
        
        protected override void Start()
        {
            base.Start();
            
            // Starting the timer at spawn mutes hit sounds for the first hitSoundCooldown seconds.
            _lastHitSoundTime = Time.time;
            
            ApplyForce();

            appearSound.Play();
            // Once detached, the particles stay at their world position and no longer follow the
            // jellyfish.
            electricityParticles.transform.SetParent(null);
            
            _noWaterDisappearTimer = Time.time;
        }

        private void FixedUpdate()
        {
            if (!_isInWater)
            {
                // useGravity doubles as the water-state flag. False means the last step was in
                // water, so leaving water restores physics and restarts the out-of-water timer.
                if (!rb.useGravity)
                {
                    rb.useGravity = true;
                    rb.constraints = RigidbodyConstraints.None;
                    
                    _noWaterDisappearTimer = Time.time;
                }
                
                // The timer counts from Start or from the last exit from water, whichever is
                // later.
                if (Time.time - _noWaterDisappearTimer > noWaterDisappearTime)
                {
                    // Runs every physics step once expired, so HideItem may be called again until the
                    // object is gone.
                    HideItem(() => Destroy(gameObject));
                }
                
                return;
            }

            ApplyWaterForces();
        }

        private void ApplyWaterForces()
        {
            if (rb == null)
            {
                return;
            }

            // Entering water turns gravity off and locks tilt, leaving only yaw free.
            if (rb.useGravity)
            {
                rb.useGravity = false;
                rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }
            
            // Inside FixedUpdate, Time.deltaTime gives the fixed step. A frequency of 2 advances
            // the phase 2 radians per second, so one sway cycle takes about 3.1 seconds.
            _swayTimer += Time.deltaTime * swayFrequency;
            _verticalTimer += Time.deltaTime * verticalFrequency;

            float swayForce = Mathf.Sin(_swayTimer) * swayStrength;
            float verticalForce = Mathf.Sin(_verticalTimer) * verticalStrength;

            // The force acts only along world X and Y. Both parts swing between minus and plus
            // their strength.
            Vector3 targetForce = new Vector3(swayForce, verticalForce, 0);
            rb.AddForce(targetForce, ForceMode.Force);
            // Clears any tilt gained from collisions and keeps only yaw.
            transform.localRotation = Quaternion.Euler(0, transform.localRotation.eulerAngles.y, 0);
            
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.JellyfishCollected += 1;
            }
        }

        public void ApplyForce()
        {
            // The vertical part lies between 0.2 and 0.6, so the launch always has some upward
            // push.
            Vector3 direction = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.2f, 0.6f), Random.Range(-0.3f, 0.3f));
            rb.AddForce(direction * forceToApply, ForceMode.Impulse);
        }

        public override void OnCollisionEnter(Collision other)
        { 
            // The sound plays only if both tests pass: the layer must be in collisionMask and the
            // cooldown must have run out. A blocked contact does not reset the timer.
            if (((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0) && (Time.time - _lastHitSoundTime > hitSoundCooldown))
            {
                _lastHitSoundTime = Time.time;
                hitSound.Play();
            }
            
            if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var passenger = other.transform.GetComponent<PassengerAI>();
                if (passenger != null)
                {
                    var diff = other.transform.position - transform.position;
                    // Unlike the crab and the dino, this passes a knockout time instead of 0.
                    passenger.HandleGettingHit(new Vector3(diff.normalized.x, 0.5f, diff.normalized.z) * hitPassengersForce, knockoutPassengerTime, ForceMode.Impulse, false);
                    zapSound.Play();
                }
            }
        }
    }
}
