/*
 * Gives a passenger a noisy item that switches itself on and off at random. While it is on, it
 * unsettles passengers within discontentRadius. Update rolls once per makeDecisionCooldown. The
 * chance grows after each failed roll and resets after a success. While active, Update rescans the
 * sphere every discontentUpdateInterval, applying the effect to newcomers and easing it for those
 * who left. Activate detaches the noise particles to world space and restores their pose on later
 * activations. The factory must set PassengerFightController before ApplyInitialEffect runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.Baby
{
    public class AdditionalBaby : PassengerAdditionalItem
    {
        [SerializeField] private float discontentRadius;
        [SerializeField] private float discontentIncrease;
        [SerializeField] private float minDiscontentBonusIncrease;
        
        [SerializeField] private float discontentUpdateInterval;
        /// <summary>
        /// Next Time.time at which the sphere is rescanned while the item is active.
        /// </summary>
        private float _nextDiscontentUpdateTime;
        /// <summary>
        /// Colliders currently holding this item's min-discontent bonus. The list is replaced on
        /// each rescan, and destroyed entries are dropped before use.
        /// </summary>
        private List<Collider> _affectedPassengersColliders;
        [SerializeField] private LayerMask passengersMask;
        
        [SerializeField] private AudioSource noiseSound;
        [SerializeField] private float aggressivenessDivisor;
        [SerializeField] private float healthMultiplier;
        private PassengerFight _passengerFightController;
        
        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        
        private float _turnOnChance;
        [SerializeField] private float initialTurnOnChance;
        [SerializeField] private float turnOnChanceIncrement;
        
        private float _turnOffChance;
        [SerializeField] private float initialTurnOffChance;
        [SerializeField] private float turnOffChanceIncrement;
        
        [SerializeField] private ParticleSystem noiseParticles;
        /// <summary>
        /// Original parent and local pose of the particles, saved on the first activation so later
        /// activations can place the detached particles where they would sit if still attached.
        /// </summary>
        private Transform _noiseParticlesParent;
        private Vector3 _noiseParticlesLocalPosition;
        private Quaternion _noiseParticlesLocalRotation;

        #region Public

        public PassengerFight PassengerFightController
        {
            set => _passengerFightController = value;
        }

        #endregion
        
        #region Unity

        private void Start()
        {
            _turnOnChance = initialTurnOnChance;
            _turnOffChance = initialTurnOffChance;
            // Starting one cooldown in the future means the first roll happens only after two
            // cooldowns. Update requires Time.time to exceed _lastDecisionTime plus the cooldown.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
        }

        private void OnDestroy()
        {
            // Detached particles are no longer destroyed with this object, so they are removed
            // here. A null parent together with a saved parent means Activate detached them.
            if (noiseParticles != null && _noiseParticlesParent != null && noiseParticles.transform.parent == null)
            {
                Destroy(noiseParticles.gameObject);
            }
        }

        #endregion
        
        #region Methods

        public override void ApplyInitialEffect()
        {
            // For example, threshold 10 with divisor 2 becomes 5, and MaxHealth 100 with
            // multiplier 1.5 becomes 150. The cast truncates any fraction.
            _passengerFightController.AggressivenessThreshold /= aggressivenessDivisor;
            _passengerFightController.MaxHealth = (int)(_passengerFightController.MaxHealth * healthMultiplier);
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
        
            // Snapshot of passengers in range. Each gets a one-off discontent increase and a
            // min-discontent bonus, which Deactivate or a later rescan withdraws.
            _affectedPassengersColliders = Physics.OverlapSphere(transform.position, discontentRadius, passengersMask)
                .ToList();
            _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;
            
            foreach (var collider in _affectedPassengersColliders)
            {
                var passenger = collider.GetComponent<Passenger>();
                
                if (passenger != null)
                {
                    passenger.IncreaseDiscontent(discontentIncrease);
                    passenger.IncreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                }
            }
            
            var particlesTransform = noiseParticles.transform;
            // First activation: the particles are still parented, so their parent and local pose
            // are saved before detaching.
            if (particlesTransform.parent != null)
            {
                _noiseParticlesParent = particlesTransform.parent;
                _noiseParticlesLocalPosition = particlesTransform.localPosition;
                _noiseParticlesLocalRotation = particlesTransform.localRotation;
            }
            else if (_noiseParticlesParent != null)
            {
                // On later activations the particles are already detached, so their world pose is
                // rebuilt from the saved parent's current transform and the saved local pose.
                particlesTransform.position = _noiseParticlesParent.TransformPoint(_noiseParticlesLocalPosition);
                particlesTransform.rotation = _noiseParticlesParent.rotation * _noiseParticlesLocalRotation;
            }
            // SetParent keeps the world pose, so the scale is reset to one explicitly instead of
            // keeping the scale inherited from the old parent.
            noiseParticles.transform.SetParent(null);
            noiseParticles.transform.localScale = Vector3.one;
            noiseParticles.Play();
            noiseSound.Play();
            
            base.Activate();
        }
        
        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;
            
            // Drops colliders destroyed since the last scan, so the loop below only touches live
            // passengers.
            _affectedPassengersColliders = _affectedPassengersColliders
                .Where(c => c != null).ToList();

            foreach (var collider in _affectedPassengersColliders)
            {
                if (collider == null) continue;
                
                var passenger = collider.GetComponent<Passenger>();

                if (passenger != null)
                {
                    // Only the min-discontent bonus is withdrawn; the discontent added on entry
                    // stays.
                    passenger.DecreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                }
            }
            
            noiseParticles.Stop();
            noiseSound.Stop();
            
            base.Deactivate(fully);
        }

        public override void Update()
        {
            if (!_canBeUsed) return;
            
            // No rolls and no rescans while the holder is knocked out, outside the bus or flying.
            // The current on or off state is kept, and base.Update is skipped.
            if (_holder.IsKnockedOut ||
                !_holder.IsInBus ||
                _holder.IsFlying)
            {
                return;
            }

            // Rolls at most once per makeDecisionCooldown seconds. The same roll either tries to
            // switch on or tries to switch off, depending on the current state.
            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;

                if (!_isActivated)
                {
                    if (!_cantBeRandomlyActivated)
                    {
                        if (Random.value < _turnOnChance)
                        {
                            Activate();
                            _turnOnChance = initialTurnOnChance;
                        }
                        else
                        {
                            // A failed roll raises the chance. For example, initial 0.1 with
                            // increment 0.05 gives 0.15, then 0.2, and so on up to 1. A success
                            // resets it to the initial value.
                            _turnOnChance = Mathf.Clamp01(_turnOnChance + turnOnChanceIncrement);
                        }
                    }
                }
                else
                {
                    if (!_cantBeRandomlyDeactivated)
                    {
                        if (Random.value < _turnOffChance)
                        {
                            Deactivate();
                            _turnOffChance = initialTurnOffChance;
                        }
                        else
                        {
                            // Same growth rule for switching off, clamped to 1 and reset to
                            // initialTurnOffChance once it deactivates.
                            _turnOffChance = Mathf.Clamp01(_turnOffChance + turnOffChanceIncrement);
                        }
                    }
                }
            }
            
            // An inactive item stops here, so base.Update runs only while the item is active.
            if (!_isActivated) return;
            
            if (Time.time > _nextDiscontentUpdateTime)
            {
                _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;
                
                // Compares the new scan with the stored list. Newcomers get the full effect.
                // Leavers lose the bonus and half the discontent increase; for example, an
                // increase of 10 gives back 5.
                var newAffectedColliders = Physics.OverlapSphere(transform.position, 
                    discontentRadius, passengersMask).ToList();
                
                // Removes destroyed colliders so the leaver loop below does not call GetComponent
                // on them.
                _affectedPassengersColliders.RemoveAll(c => c == null);
                
                foreach (var collider in newAffectedColliders)
                {
                    if (!_affectedPassengersColliders.Contains(collider))
                    {
                        var passenger = collider.GetComponent<Passenger>();
                        
                        if (passenger != null)
                        {
                            passenger.IncreaseDiscontent(discontentIncrease);
                            passenger.IncreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                        }
                    }
                }
                
                foreach (var collider in _affectedPassengersColliders)
                {
                    if (!newAffectedColliders.Contains(collider))
                    {
                        var passenger = collider.GetComponent<Passenger>();
                        
                        if (passenger != null)
                        {
                            passenger.DecreaseDiscontent(discontentIncrease / 2f, false);
                            passenger.DecreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                        }
                    }
                }
                
                // The new scan becomes the set holding the bonus, including colliders that have no
                // Passenger.
                _affectedPassengersColliders = newAffectedColliders;
            }

            base.Update();
        }
        
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // Editor gizmo showing the discontent radius.
            Gizmos.DrawWireSphere(transform.position, discontentRadius);
        }
        #endregion
    }
}
