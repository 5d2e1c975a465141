/*
 * Gives the holder a cane that swings by itself when enough passengers crowd around. Update
 * refills a limited stock of attacks over time and, at set intervals, counts nearby colliders;
 * past the threshold it calls Activate. Activate moves the cane into its attack pose, enables its
 * trigger collider and starts two coroutines: one plays the whoosh sound, and one calls
 * Deactivate, which restores the saved pose. While the cane is active, OnTriggerEnter knocks back
 * any other passenger it touches. The factory must inject the fight and animation controllers
 * before ApplyInitialEffect or Activate run.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.Cane
{ 
    public class AdditionalCane : PassengerAdditionalItem
    {
        /// <summary>
        /// Local pose used while swinging. The rotation is given as Euler angles in degrees.
        /// </summary>
        [SerializeField] private Vector3 attackingPosition;
        [SerializeField] private Vector3 attackingRotation;
        
        /// <summary>
        /// Local pose saved by Activate and restored by Deactivate.
        /// </summary>
        private Vector3 _basePos;
        private Vector3 _baseRot;
        
        [SerializeField] private float nearbyRadius;
        [SerializeField] private LayerMask passengersMask;
        /// <summary>
        /// A swing needs strictly more colliders than this within nearbyRadius. With 2, three
        /// colliders are needed.
        /// </summary>
        [SerializeField] private int attackThreshold;
        [SerializeField] private float attackCooldown;
        private float _lastAttackTime;
        [SerializeField] private float checkPassengersInterval;
        private float _nextCheckPassengersTime;
        [SerializeField] private int maxAttacks;
        /// <summary>
        /// Starts at maxAttacks. Each swing spends one, and Update restores one per
        /// attackRestoreInterval.
        /// </summary>
        private int _availableAttacks;
        [SerializeField] private float attackRestoreInterval;
        private float _nextAttackRestoreTime;
        [SerializeField] private float aggressivenessDivisor;
        [SerializeField] private float healthDivisor;
        
        private PassengerFight _passengerFightController;
        public PassengerFight PassengerFightController { set { _passengerFightController = value; } }
        private PassengerAnimations _passengerAnimationsController;
        public PassengerAnimations PassengerAnimationsController { set { _passengerAnimationsController = value; } }
        
        [SerializeField] private LayerMask attackableMask;
        [SerializeField] private Collider attackCollider;
        [SerializeField] private float attackTime;
        [SerializeField] private float knockPower;
        [SerializeField] private float whooshDelay;
        [SerializeField] private AudioSource whooshSound;
        
        private void Start()
        {
            // Fills the attack stock once when the component starts.
            _availableAttacks = maxAttacks;
        }

        public override void ApplyInitialEffect()
        {
            // Makes the holder touchier and frailer. With MaxHealth 100 and healthDivisor 2 the
            // result is 50; with 101 it is 50.5, which the int cast truncates to 50.
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);
        }
        
        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            
            base.Activate();
            
            // The current pose is saved before the attacking pose overwrites it. Otherwise
            // Deactivate would restore the attack pose.
            _basePos = transform.localPosition;
            _baseRot = transform.localRotation.eulerAngles;
            transform.localPosition = attackingPosition;
            transform.localRotation = Quaternion.Euler(attackingRotation);
            
            attackCollider.enabled = true;
            
            _passengerAnimationsController.AdditionalAttack();
            
            // The sound waits whooshDelay while the swing lasts attackTime. Both coroutines run
            // independently of each other.
            StartCoroutine(PlayWhooshSoundWithDelay(whooshDelay));
            
            StartCoroutine(DeactivateAfterTime(attackTime));
        }
        
        public override void Deactivate(bool fully = false)
        {
            // Returning when inactive keeps a stale or default _basePos from being written back
            // onto the transform.
            if (!_isActivated) return;
            
            transform.localPosition = _basePos;
            transform.localRotation = Quaternion.Euler(_baseRot);
            
            attackCollider.enabled = false;
            
            base.Deactivate(fully);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            // Layer test: layer 8 gives bit 256, which must also be set in attackableMask. Hits
            // count only during an active swing.
            if (_isActivated && ((1 << other.transform.gameObject.layer) & attackableMask) > 0)
            {
                // Ignores colliders that belong to the holder's own passenger.
                if (_holder == other.GetComponentInParent<Passenger>()) return;
                
                var passengerAI = other.GetComponentInParent<PassengerAI>();
                if (passengerAI)
                {
                    // Pushes the victim along the holder's forward plus up, so diagonally up and
                    // away, scaled by knockPower. It passes 0 as the second argument, whereas the
                    // club passes knockoutTime there.
                    passengerAI.HandleGettingHit((_holder.transform.forward + _holder.transform.up) * knockPower, 0, ForceMode.Impulse, false);
                }
            }
        }
        
        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            
            // Ends the swing with a non-full deactivation.
            Deactivate(false);
        }

        private IEnumerator PlayWhooshSoundWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            
            whooshSound.Play();
        }

        public override void Update()
        {
            if (!_canBeUsed) return;
            
            // Only one attack returns per interval. A drained stock of 3 takes three intervals to
            // refill.
            if (_availableAttacks < maxAttacks && Time.time > _nextAttackRestoreTime)
            {
                _availableAttacks++;
                _nextAttackRestoreTime = Time.time + attackRestoreInterval;
            }
            
            // No swinging while the holder is seated, interacting, knocked out, outside the bus or
            // flying. Like the other early returns, this also skips base.Update.
            if (_holder.IsSitting || _holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus || _holder.IsFlying) return;
            
            if (_availableAttacks <= 0) return;
            
            if (Time.time > _lastAttackTime + attackCooldown && Time.time > _nextCheckPassengersTime)
            {
                // The next check is scheduled before the physics query, so the sphere test runs at
                // most once per checkPassengersInterval.
                _nextCheckPassengersTime = Time.time + checkPassengersInterval;
                
                // Counts colliders on passengersMask, not distinct passengers.
                var colliders = Physics.OverlapSphere(transform.position, nearbyRadius, passengersMask).ToList();
                if (colliders.Count > attackThreshold)
                {
                    Activate();
                    _availableAttacks--;
                    _lastAttackTime = Time.time;
                }
            }
            
            base.Update();
        }
    }
}
