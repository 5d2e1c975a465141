/*
 * Trident that a passenger swings when the crowd around them is dense, knocking back and pinning a
 * struck passenger. Update restores attack charges and periodically counts nearby colliders. Above
 * attackThreshold it calls Activate, which moves the trident to its attacking pose, enables
 * attackCollider and schedules Deactivate after attackTime. While active, OnTriggerEnter knocks
 * back passengers and catches one by pinning its nearest ragdoll bone to catchPassengerLocation.
 * UncatchPassenger releases that passenger when the holder is hit, knocked out or flying, or when
 * the ragdoll clears the location.
 */
using System.Collections;
using System.Linq;
using Passengers.AdditionalItems.TubeBorsch;
using Passengers.AdditionalItems.Torch;
using Stats;
using UnityEngine;
using Utils.Ragdolls;

namespace Passengers.AdditionalItems.Trident
{
    public class AdditionalTrident : PassengerAdditionalItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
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

        private PassengerAnimations _passengerAnimationsController;

        public PassengerAnimations PassengerAnimationsController
        {
            set => _passengerAnimationsController = value;
        }

        [SerializeField] private LayerMask attackableMask;
        [SerializeField] private Collider attackCollider;
        [SerializeField] private float attackTime;
        [SerializeField] private float knockPower;

        [SerializeField] private float whooshDelay;
        [SerializeField] private AudioSource whooshSound;

        [SerializeField] private Transform catchPassengerLocation;
        private Passenger _caughtPassenger;
        private RagdollBone _caughtBone;
        /// <summary>
        /// Whether the caught passenger was already knocked out, so that releasing them only clears
        /// a knock-out this trident caused.
        /// </summary>
        private bool _caughtPassengerWasKnockedOut;

        private void Start()
        {
            _availableAttacks = maxAttacks;
            _holder.OnGettingHit += UncatchPassenger;
            // This handler is added in Start, after the base knock-out handler from the Holder
            // setter. So the item is fully deactivated before the passenger is released.
            _holder.OnKnockedOut += _ =>
            {
                UncatchPassenger();
            };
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
            // The mask test checks the bit for the other collider's layer: a collider on layer 8
            // needs bit 1 << 8 = 256 set in attackableMask.
            if (_isActivated && ((attackableMask.value & (1 << other.transform.gameObject.layer)) > 0))
            {
                var otherPassenger = other.GetComponentInParent<Passenger>();
                if (_holder == otherPassenger)
                {
                    return;
                }

                if (otherPassenger.IsImmuned)
                {
                    return;
                }

                var otherPassengerAI = other.GetComponentInParent<PassengerAI>();
                if (otherPassengerAI)
                {
                    // The knockback pushes along the holder's forward plus up, scaled by
                    // knockPower. Every hit passenger that has a PassengerAI gets it, not only the
                    // caught one.
                    otherPassengerAI.HandleGettingHit(
                        (_holder.transform.forward + _holder.transform.up) * knockPower, 0f, ForceMode.Impulse, false);
                }

                // Only one passenger is held at a time; later hits in the same swing are knocked
                // back but not caught.
                if (_caughtPassenger == null)
                {
                    CatchPassenger(otherPassenger);
                }
            }
        }

        private void CatchPassenger(Passenger passenger)
        {
            _caughtPassenger = passenger;
            var passengerFight = _caughtPassenger.GetComponent<PassengerFight>();
            _caughtPassengerWasKnockedOut = passengerFight.IsKnockedOut;
            passengerFight.SetIsKnockedOut();

            var passengerRagdollController = _caughtPassenger.GetComponent<PassengerRagdollController>();
            passengerRagdollController.OnLocationToCopyNullified += UncatchPassenger;
            // Picks the bone closest to catchPassengerLocation; First needs at least one ragdoll
            // bone, otherwise it throws.
            var bone = passengerRagdollController.RagdollBones.OrderBy(b =>
                Vector3.Distance(b.transform.position, catchPassengerLocation.position)).First();
            _caughtBone = bone;
            _caughtBone.LocationToCopy = catchPassengerLocation;
        }

        private void UncatchPassenger()
        {
            if (_caughtPassenger == null)
            {
                return;
            }

            _caughtBone.LocationToCopy = null;

            if (!_caughtPassengerWasKnockedOut)
            {
                _caughtPassenger.GetComponent<PassengerFight>().UnsetIsKnockedOut();
            }

            _caughtPassengerWasKnockedOut = false;
            _caughtPassenger = null;
            _caughtBone = null;

            // Each release, whatever triggered it, adds one to PassengersUnpierced when a stats
            // manager is present.
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.PassengersUnpierced += 1;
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

            // One charge is restored per attackRestoreInterval. The timer is only re-armed when a
            // charge is restored. So after a spell at full charges, the first spent charge returns
            // on the next frame and later ones every attackRestoreInterval seconds.
            if (_availableAttacks < maxAttacks && Time.time > _nextAttackRestoreTime)
            {
                _availableAttacks += 1;
                _nextAttackRestoreTime = Time.time + attackRestoreInterval;
            }

            // Checked before the early return below, so a flying or knocked-out holder drops the
            // caught passenger even while the trident cannot attack.
            if (_holder.IsFlying || _holder.IsKnockedOut)
            {
                UncatchPassenger();
            }

            if (_holder.IsSitting || _holder.InInteraction || _holder.IsKnockedOut
                || !_holder.IsInBus)
            {
                return;
            }

            if (_availableAttacks <= 0)
            {
                return;
            }

            // Both timers must have passed. The check timer is re-armed even when no attack
            // follows, so crowd checks run at most once every checkPassengersInterval seconds.
            if (Time.time > _lastAttackTime + attackCooldown && Time.time > _nextCheckPassengersTime)
            {
                _nextCheckPassengersTime = Time.time + checkPassengersInterval;
                // Counts colliders, not passengers: with attackThreshold 2, an attack needs at
                // least three colliders on passengersMask within nearbyRadius. A passenger with
                // several such colliders counts several times.
                var colliders = Physics.OverlapSphere(transform.position, nearbyRadius, passengersMask).ToList();
                if (colliders.Count > attackThreshold)
                {
                    Activate();
                    _availableAttacks -= 1;
                    _lastAttackTime = Time.time;
                }
            }

            base.Update();
        }
    }
}
