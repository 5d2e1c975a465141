/*
 * Lets a passenger blow back a crowd. When more than attackThreshold colliders on passengersMask
 * lie within nearbyRadius, Update activates the blower, which plays sound and particles and
 * enables attackCollider for attackTime. While the blower is active, OnTriggerStay shoves every
 * other passenger inside that trigger. Charges limit the attacks: maxAttacks at Start, one spent
 * per attack, one restored per attackRestoreInterval. Attacks are also spaced by attackCooldown,
 * and crowd checks by checkPassengersInterval.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Passengers.AdditionalItems.LeafBlower
{
    public class AdditionalLeafBlower : PassengerAdditionalItem
    {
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
        [SerializeField] private LayerMask attackableMask;
        [SerializeField] private Collider attackCollider;
        [SerializeField] private float attackTime;
        [SerializeField] private float knockPower;
        [SerializeField] private AudioSource blowSound;
        [SerializeField] private ParticleSystem blowParticles;

        private void Start()
        {
            _availableAttacks = maxAttacks;
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;

            base.Activate();

            blowSound.Play();
            blowParticles.Play();
            attackCollider.enabled = true;

            StartCoroutine(DeactivateAfterTime(attackTime));
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;

            attackCollider.enabled = false;

            base.Deactivate(fully);
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);

            Deactivate(false);
        }

        /// <summary>
        /// This runs on every physics step of overlap, so a passenger who stays inside the trigger
        /// is hit again each step until Deactivate disables the collider.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (_isActivated)
            {
                if ((attackableMask.value & 1 << other.transform.gameObject.layer) > 0)
                {
                    // Colliders that belong to the holder itself are ignored.
                    if (_holder == other.GetComponentInParent<Passenger>()) return;
                    var enemyPassenger = other.GetComponentInParent<PassengerAI>();
                    if (enemyPassenger)
                    {
                        // Forward plus up gives a 45-degree lift for an upright holder. Forward
                        // (0,0,1) plus up (0,1,0) is (0,1,1) times knockPower, a length of about
                        // 1.41 times knockPower.
                        enemyPassenger.HandleGettingHit(
                            (_holder.transform.forward + _holder.transform.up) * knockPower, 0f,
                            ForceMode.Impulse, false);
                    }
                }
            }
        }

        public override void Update()
        {
            {
                // A guard return here also skips base.Update for that frame.
                if (!_canBeUsed) return;

                // This runs before the holder guards, so charges refill even while the holder sits
                // or is knocked out. _nextAttackRestoreTime starts at 0, so a charge spent after
                // no restore for attackRestoreInterval comes back on the next frame. Only a
                // restore within that interval of the previous one has to wait.
                if (_availableAttacks < maxAttacks && Time.time > _nextAttackRestoreTime)
                {
                    _availableAttacks++;
                    _nextAttackRestoreTime = Time.time + attackRestoreInterval;
                }

                if (_holder.IsSitting || _holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus) return;
                if (_availableAttacks <= 0) return;

                if (Time.time > _lastAttackTime + attackCooldown && Time.time > _nextCheckPassengersTime)
                {
                    _nextCheckPassengersTime = Time.time + checkPassengersInterval;
                    var hits = Physics.OverlapSphere(transform.position, nearbyRadius, passengersMask).ToList();
                    // This counts colliders, not passengers, and the count must exceed the
                    // threshold: with attackThreshold 3, four colliders are needed.
                    if (hits.Count > attackThreshold)
                    {
                        Activate();
                        _availableAttacks--;
                        _lastAttackTime = Time.time;
                    }
                }
            }

            base.Update();
        }
    }
}
