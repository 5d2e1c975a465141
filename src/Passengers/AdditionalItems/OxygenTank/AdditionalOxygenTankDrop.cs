/*
 * Drives a burst oxygen tank. For leakTime it is pushed on every physics step by a jet from one
 * leak location, which switches at random every leakLocationChangeCooldown, and while flying it
 * shoves the passengers it hits. When a holder was set, the holder's ragdoll bone follows the tank
 * and the holder stays knocked out until UntieHolder runs after untieHolderTime, or until
 * OnDestroy if the tank is destroyed first. Picking the tank up counts toward
 * OxygenTanksCollected.
 */
using Stats;
using UnityEngine;
using Utils.Ragdolls;

namespace Passengers.AdditionalItems.OxygenTank
{
    public class AdditionalOxygenTankDrop : Pickupables.PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;

        private bool _isFlying = true;
        /// <summary>
        /// This starts true even when there is no holder; OnDestroy then finds nothing to undo.
        /// </summary>
        private bool _holderTied = true;

        /// <summary>
        /// leakLocations and leakParticles share one index, so leakParticles needs an entry for
        /// every leak location.
        /// </summary>
        [SerializeField] private Transform[] leakLocations;
        [SerializeField] private ParticleSystem[] leakParticles;
        private int _leakLocationIndex;
        [SerializeField] private float leakForce;
        [SerializeField] private float leakTime;

        [SerializeField] private float untieHolderTime;

        private float _leakStartTime;

        [SerializeField] private float leakLocationChangeCooldown;
        private float _lastLeakLocationChangeTime;

        private Passenger _holder;
        private bool _holderWasKnockedOut;

        private RagdollBone _boneToHoldTank;
        [SerializeField] private Vector3 holdPosOffset;

        public Passenger Holder
        {
            set => _holder = value;
        }
        public RagdollBone BoneToHoldTank
        {
            set => _boneToHoldTank = value;
        }

        [SerializeField] private float hitPassengersForce;
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private AudioSource appearSound;

        [SerializeField] private float hitSoundCooldown;
        private float _lastHitSoundTime;

        [SerializeField] private AudioSource airHissSound;

        protected override void Start()
        {
            base.Start();

            _lastHitSoundTime = Time.time;
            appearSound.Play();

            _leakStartTime = Time.time;
            // The int overload excludes the maximum, so the index runs from 0 to
            // leakLocations.Length - 1.
            _leakLocationIndex = Random.Range(0, leakLocations.Length);
            leakParticles[_leakLocationIndex].Play();
            _lastLeakLocationChangeTime = Time.time;

            // An immune holder was not tied to the tank (see AdditionalOxygenTank.Activate).
            if (_holder == null) return;

            _boneToHoldTank.LocationToCopy = transform;
            _boneToHoldTank.CopyLocationPosOffset = holdPosOffset;

            var fight = _holder.GetComponent<PassengerFight>();
            // Remembers an earlier knockout, so releasing the holder does not wake a passenger who
            // was knocked out by something else.
            _holderWasKnockedOut = fight.IsKnockedOut;
            fight.SetIsKnockedOut();

            StartCoroutine(UntieHolder());
        }

        private System.Collections.IEnumerator UntieHolder()
        {
            yield return new WaitForSeconds(untieHolderTime);
            // Marks the holder as released, so OnDestroy does not undo the tie a second time.
            _holderTied = false;
            if (_holder != null && !_holderWasKnockedOut)
            {
                _holder.GetComponent<PassengerFight>().UnsetIsKnockedOut();
            }
            _boneToHoldTank.LocationToCopy = null;
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);

            // The pickup is counted only when the stats manager instance exists.
            if (statsManagerSocket?.Instance != null) statsManagerSocket.Instance.OxygenTanksCollected++;
        }

        public void FixedUpdate()
        {
            if (!_isFlying) return;

            // After leakTime the jet stops. The rest of this step still applies force once.
            if (Time.time - _leakStartTime > leakTime)
            {
                airHissSound.Stop();
                leakParticles[_leakLocationIndex].Stop();
                _isFlying = false;
            }

            // With a cooldown of 0.5, the jet moves to a different nozzle about every half second.
            // The loop below re-rolls until the new index differs from the current one.
            if (Time.time - _lastLeakLocationChangeTime > leakLocationChangeCooldown)
            {
                _lastLeakLocationChangeTime = Time.time;
                leakParticles[_leakLocationIndex].Stop();
                int randomIndex;
                do
                {
                    randomIndex = Random.Range(0, leakLocations.Length);
                } while (randomIndex == _leakLocationIndex);

                _leakLocationIndex = randomIndex;
                leakParticles[_leakLocationIndex].Play();
            }

            // Thrust points opposite to the nozzle direction and is applied in world space
            // every physics step.
            Vector3 forceDirection = -leakLocations[_leakLocationIndex].forward;

            // ForceMode.Force is scaled by the physics step and resisted by the body's mass, so
            // leakForce acts as a steady thrust rather than a kick.
            rb.AddForce(forceDirection * leakForce, ForceMode.Force);
        }

        public override void OnCollisionEnter(Collision other)
        {
            {
                if ((collisionMask.value & 1 << other.transform.gameObject.layer) > 0)
                {
                    // The hit sound plays at most once per hitSoundCooldown, and it keeps working
                    // after the jet has stopped.
                    if (Time.time - _lastHitSoundTime > hitSoundCooldown)
                    {
                        _lastHitSoundTime = Time.time;
                        hitSound.Play();
                    }
                }
            }

            if (!_isFlying) return;

            if ((passengersMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                // PassengerAI must be on the hit transform itself, because parents are not
                // searched.
                var passenger = other.transform.GetComponent<PassengerAI>();
                if (passenger != null)
                {
                    // The push is horizontal from tank to passenger, with a fixed upward part. An
                    // offset of (3,0,4) normalizes to (0.6,0,0.8), which gives (0.6,0.5,0.8) times
                    // hitPassengersForce.
                    var forceVec = other.transform.position - transform.position;
                    passenger.HandleGettingHit(new Vector3(forceVec.normalized.x, 0.5f, forceVec.normalized.z) * hitPassengersForce, 0f, ForceMode.Impulse, false);
                }
            }
        }

        private void OnDestroy()
        {
            // Once UntieHolder has run, there is nothing left to undo.
            if (!_holderTied) return;
            if (_holder != null && !_holderWasKnockedOut)
            {
                _holder.GetComponent<PassengerFight>().UnsetIsKnockedOut();
            }

            if (_boneToHoldTank != null) _boneToHoldTank.LocationToCopy = null;
        }
    }
}
