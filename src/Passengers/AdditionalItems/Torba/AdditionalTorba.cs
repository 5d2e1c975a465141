/*
 * A held bag that the holder swings at crowds. Every checkPassengersInterval, once attackCooldown
 * has passed, Update counts colliders on passengersMask within nearbyRadius and attacks when the
 * count exceeds attackThreshold. An attack moves the bag into its attacking pose, enables its
 * trigger collider, and plays the extra attack animation and a delayed whoosh; after attackTime,
 * Deactivate restores the stored pose. While active, the trigger knocks any other AI passenger it
 * touches forward and up. Attacks spend charges from maxAttacks that come back one per
 * attackRestoreInterval, and ApplyInitialEffect lowers the holder's aggressiveness threshold and
 * max health.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.Torba
{
    public class AdditionalTorba : PassengerAdditionalItem
    {
        [SerializeField] private Vector3 attackingPosition;
        [SerializeField] private Vector3 attackingRotation;
        private Vector3 _basePos;
        private Vector3 _baseRot;
        [SerializeField] private float nearbyRadius;
        [SerializeField] private LayerMask passengersMask;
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
        [SerializeField] private float healthDivisor;
        private PassengerFight _passengerFightController;
        private PassengerAnimations _passengerAnimationsController;
        [SerializeField] private LayerMask attackableMask;
        [SerializeField] private Collider attackCollider;
        [SerializeField] private float attackTime;
        [SerializeField] private float knockPower;
        [SerializeField] private float whooshDelay;
        [SerializeField] private AudioSource whooshSound;

        public PassengerFight PassengerFightController
        {
            set => _passengerFightController = value;
        }

        public PassengerAnimations PassengerAnimationsController
        {
            set => _passengerAnimationsController = value;
        }

        private void Start()
        {
            _availableAttacks = maxAttacks;
        }

        public override void ApplyInitialEffect()
        {
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            // The health cast truncates: MaxHealth 100 with healthDivisor 3 becomes 33. The
            // threshold is divided without truncation, so 0.9 with divisor 1.5 becomes 0.6.
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth / healthDivisor);
        }

        public override void Activate()
        {
            if (!_canBeUsed)
            {
                return;
            }

            if (_isActivated)
            {
                return;
            }

            base.Activate();

            // Saves the pose from before the swing for Deactivate to restore; the _isActivated
            // guard above keeps a second Activate from overwriting it mid-swing.
            _basePos = transform.localPosition;
            _baseRot = transform.localRotation.eulerAngles;

            transform.localPosition = attackingPosition;
            transform.localRotation = Quaternion.Euler(attackingRotation);
            attackCollider.enabled = true;

            _passengerAnimationsController.AdditionalAttack();

            StartCoroutine(PlayWhooshSoundWithDelay(whooshDelay));
            StartCoroutine(DeactivateAfterTime(attackTime));
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated)
            {
                return;
            }

            transform.localPosition = _basePos;
            transform.localRotation = Quaternion.Euler(_baseRot);
            attackCollider.enabled = false;

            base.Deactivate(fully);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Hits count only during a swing and only on attackableMask layers.
            if (_isActivated && (attackableMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                if (_holder == other.GetComponentInParent<Passenger>())
                {
                    return;
                }

                PassengerAI otherAI = other.GetComponentInParent<PassengerAI>();
                
                if (otherAI)
                {
                    // The impulse points along forward plus up, which is a 45-degree launch of
                    // about 1.41 times knockPower when the holder stands upright.
                    otherAI.HandleGettingHit((_holder.transform.forward + _holder.transform.up) * knockPower, 0f,
                        ForceMode.Impulse);
                }
            }
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            Deactivate();
        }

        private IEnumerator PlayWhooshSoundWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            whooshSound.Play();
        }

        public override void Update()
        {
            if (!_canBeUsed)
            {
                return;
            }

            // The refill runs before the holder-state check, so charges come back even while the
            // holder sits or is knocked out. With maxAttacks 3 and attackRestoreInterval 5, one
            // charge returns every 5 s until full.
            if (_availableAttacks < maxAttacks && Time.time > _nextAttackRestoreTime)
            {
                _availableAttacks++;
                _nextAttackRestoreTime = Time.time + attackRestoreInterval;
            }

            if (_holder.IsSitting || _holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus)
            {
                return;
            }

            if (_availableAttacks <= 0)
            {
                return;
            }

            if (Time.time > _lastAttackTime + attackCooldown 
                && Time.time > _nextCheckPassengersTime)
            {
                // Set before the scan, so a scan that finds too few also waits the full interval.
                _nextCheckPassengersTime = Time.time + checkPassengersInterval;

                // OverlapSphere returns colliders, so a passenger with several colliders on the
                // mask counts several times; with attackThreshold 2, at least 3 colliders are
                // needed.
                if (Physics.OverlapSphere(transform.position, nearbyRadius, passengersMask).ToList().Count
                    > attackThreshold)
                {
                    Activate();

                    // The charge and cooldown are spent here, after Activate.
                    _availableAttacks--;
                    _lastAttackTime = Time.time;
                }
            }

            base.Update();
        }
    }
}
