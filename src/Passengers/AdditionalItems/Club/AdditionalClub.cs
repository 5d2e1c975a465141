/*
 * Gives the holder a club that swings by itself when enough passengers crowd around. Update
 * restores attacks over time and periodically counts nearby colliders to trigger Activate.
 * Activate enables the trigger collider, plays the attack animation and starts coroutines that
 * play the whoosh and later call Deactivate. Hits knock back and knock out non-immune passengers
 * other than the holder. Unlike the cane, the club does not move the item and does not change
 * health.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.Club
{ 
    public class AdditionalClub : PassengerAdditionalItem
    {
        [SerializeField] private float nearbyRadius;
        [SerializeField] private LayerMask passengersMask;
        /// <summary>
        /// A swing needs strictly more colliders than this number inside nearbyRadius.
        /// </summary>
        [SerializeField] private int attackThreshold;
        [SerializeField] private float attackCooldown;
        private float _lastAttackTime;
        [SerializeField] private float checkPassengersInterval;
        private float _nextCheckPassengersTime;
        [SerializeField] private int maxAttacks;
        private int _availableAttacks;
        [SerializeField] private float attackRestoreInterval;
        private float _nextAttackRestoreTime;
        [SerializeField] private float aggressivenessDivisor;
        
        private PassengerFight _passengerFightController;
        public PassengerFight PassengerFightController { set { _passengerFightController = value; } }
        private PassengerAnimations _passengerAnimationsController;
        public PassengerAnimations PassengerAnimationsController { set { _passengerAnimationsController = value; } }
        
        [SerializeField] private LayerMask attackableMask;
        [SerializeField] private Collider attackCollider;
        [SerializeField] private float attackTime;
        /// <summary>
        /// Passed to HandleGettingHit as the second argument, where the cane passes 0.
        /// </summary>
        [SerializeField] private float knockoutTime;
        [SerializeField] private float knockPower;
        [SerializeField] private float whooshDelay;
        [SerializeField] private AudioSource whooshSound;
        
        private void Start()
        {
            _availableAttacks = maxAttacks;
        }

        public override void ApplyInitialEffect()
        {
            // With an aggressivenessDivisor of 2, the holder's AggressivenessThreshold is halved.
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
        }
        
        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            
            base.Activate();
            
            // The trigger collider is live only between Activate and Deactivate. OnTriggerEnter
            // also checks _isActivated.
            attackCollider.enabled = true;
            
            _passengerAnimationsController.AdditionalAttack();
            
            StartCoroutine(PlayWhooshSoundWithDelay(whooshDelay));
            
            StartCoroutine(DeactivateAfterTime(attackTime));
        }
        
        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;
            
            attackCollider.enabled = false;
            
            base.Deactivate(fully);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (_isActivated && ((1 << other.transform.gameObject.layer) & attackableMask) > 0)
            {
                var passenger = other.GetComponentInParent<Passenger>();
                // Skips the holder itself and colliders that belong to no passenger. This null
                // check must come before IsImmuned is read.
                if (_holder == passenger || passenger == null) return;
                
                var passengerAI = other.GetComponentInParent<PassengerAI>();
                
                // Immune passengers take no hit at all.
                if (passenger.IsImmuned) return;

                if (passengerAI)
                {
                    // Knocks the victim along the holder's forward plus up, scaled by knockPower.
                    passengerAI.HandleGettingHit((_holder.transform.forward + _holder.transform.up) * knockPower, knockoutTime, ForceMode.Impulse, false);
                }
            }
        }
        
        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            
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
            
            // Restores one attack per attackRestoreInterval, up to maxAttacks.
            if (_availableAttacks < maxAttacks && Time.time > _nextAttackRestoreTime)
            {
                _availableAttacks++;
                _nextAttackRestoreTime = Time.time + attackRestoreInterval;
            }
            
            // Unlike the cane, this check does not stop the club while the holder is flying.
            if (_holder.IsSitting || _holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus) return;
            
            if (_availableAttacks <= 0) return;
            
            if (Time.time > _lastAttackTime + attackCooldown && Time.time > _nextCheckPassengersTime)
            {
                // The time is scheduled before the query, which limits sphere checks to one per
                // interval.
                _nextCheckPassengersTime = Time.time + checkPassengersInterval;
                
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
