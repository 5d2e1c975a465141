/*
 * Gives a passenger a held guitar that the holder randomly starts and stops playing. Playing moves
 * the guitar to a playing pose and starts the holder's animation. It also plays a random noise
 * clip and detached particles, and raises discontent for passengers within discontentRadius. Every
 * discontentUpdateInterval the tracked colliders are compared with a fresh overlap. Newcomers get
 * discontent and a min-bonus increase. Leavers get half the discontent back and lose the bonus.
 * Stopping removes the bonus from those still tracked, and getting hit stops playing.
 * PassengerAnimationsController must be set before the first Activate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.Guitar
{
    public class AdditionalGuitar : PassengerAdditionalItem
    {
        [SerializeField] private Vector3 playingPosition;
        [SerializeField] private Vector3 playingRotation;
        private Vector3 _basePos;
        private Vector3 _baseRot;
        
        [SerializeField] private float discontentRadius;
        [SerializeField] private float discontentIncrease;
        [SerializeField] private float minDiscontentBonusIncrease;
        [SerializeField] private float discontentUpdateInterval;
        private float _nextDiscontentUpdateTime;
        /// <summary>
        /// Holds the colliders that currently carry the min-discontent bonus. It is null until the
        /// first Activate, and Deactivate's _isActivated check keeps it from being read before
        /// then.
        /// </summary>
        private List<Collider> _affectedPassengersColliders;
        [SerializeField] private LayerMask passengersMask;

        [SerializeField] private AudioSource noiseSound;
        [SerializeField] private AudioClip[] noisesClips;

        private PassengerAnimations _passengerAnimationsController;
        public PassengerAnimations PassengerAnimationsController
        {
            set => _passengerAnimationsController = value;
        }

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        private float _turnOnChance;
        [SerializeField] private float initialTurnOnChance;
        [SerializeField] private float turnOnChanceIncrement;
        private float _turnOffChance;
        [SerializeField] private float initialTurnOffChance;
        [SerializeField] private float turnOffChanceIncrement;

        [SerializeField] private ParticleSystem noiseParticles;
        private Transform _particlesParent;
        private Vector3 _particlesLocalPos;
        private Quaternion _particlesLocalRot;
        
        private void OnDestroy()
        {
            // Detached particles are not destroyed with the guitar.
            if (noiseParticles != null && noiseParticles.transform.parent == null)
            {
                Destroy(noiseParticles.gameObject);
            }
        }

        private void Start()
        {
            // Deactivate has an optional parameter, so the method group cannot be used directly as
            // a parameterless handler. The lambda supplies the default.
            _holder.OnGettingHit += () => { Deactivate(); };
            
            // Original placement of the particles, used to bring them back to the guitar on each start.
            _particlesParent = noiseParticles.transform.parent;
            _particlesLocalPos = noiseParticles.transform.localPosition;
            _particlesLocalRot = noiseParticles.transform.localRotation;
            
            _turnOnChance = initialTurnOnChance;
            _turnOffChance = initialTurnOffChance;
            // As with the other items, the first turn-on roll waits two cooldowns.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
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
            
            // The current pose is saved on each activation so Deactivate can restore it.
            _basePos = transform.localPosition;
            _baseRot = transform.localRotation.eulerAngles;
            
            transform.localPosition = playingPosition;
            transform.localRotation = Quaternion.Euler(playingRotation);
            
            _passengerAnimationsController.StartPlayingGuitar();
            
            // Every passenger in range when playing starts gets the full increase at once. The
            // periodic refresh then adds only newcomers.
            _affectedPassengersColliders = Physics.OverlapSphere(transform.position, discontentRadius, passengersMask).ToList();
            _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;
            foreach (var col in _affectedPassengersColliders)
            {
                var passenger = col.GetComponent<Passenger>();

                if (passenger != null)
                {
                    passenger.IncreaseDiscontent(discontentIncrease);
                    passenger.IncreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                }
            }
            
            if (_particlesParent != null)
            {
                // Puts the particles back at their saved spot relative to the original parent.
                // Detaching then leaves them fixed in the world while the guitar moves.
                noiseParticles.transform.SetPositionAndRotation(_particlesParent.TransformPoint(_particlesLocalPos), _particlesParent.rotation * _particlesLocalRot);
            }
            noiseParticles.transform.SetParent(null);
            // Scale is reset after detaching, so the inherited world scale no longer applies.
            noiseParticles.transform.localScale = Vector3.one;
            noiseParticles.Play();
            
            // The int overload of Random.Range excludes its upper bound, so any clip can be
            // picked. noisesClips needs at least one entry.
            noiseSound.clip = noisesClips[Random.Range(0, noisesClips.Length)];
            noiseSound.Play();
            
            base.Activate();
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated)
            {
                return;
            }
            
            transform.localPosition = _basePos;
            transform.localRotation = Quaternion.Euler(_baseRot);
            
            _passengerAnimationsController.StopPlayingGuitar();
            
            
            // Unity's null check drops colliders destroyed while the guitar was playing.
            _affectedPassengersColliders = _affectedPassengersColliders.Where(c => c != null).ToList();
            foreach (var col in _affectedPassengersColliders)
            {
                if (col == null)
                {
                    continue;
                }
                
                var passenger = col.GetComponent<Passenger>();
                if (passenger != null)
                {
                    // Only the bonus is taken back; the discontent added while playing stays.
                    passenger.DecreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                }
            }
            
            noiseParticles.Stop();
            noiseSound.Stop();

            base.Deactivate(fully);
        }
        
        public override void Update()
        {
            if(!_canBeUsed)
            {
                return;
            }
            
            // While the holder is busy or out of the bus, no rolls happen and the discontent
            // refresh and base.Update are skipped too.
            if (_holder.IsKnockedOut || _holder.IsFlying || _holder.IsSitting || _holder.InInteraction || _holder.StartedTransitionToSitting || !_holder.IsInBus || _holder.IsStandingUp)
            {
                return;
            }

            // One roll per cooldown. It decides turning on when idle and turning off when playing,
            // and each chance grows on a miss.
            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;
                if (!_isActivated)
                {
                    if (Random.value < _turnOnChance)
                    {
                        Activate();
                        _turnOnChance = initialTurnOnChance;
                    }
                    else
                    {
                        // Example: with a start of 0.2 and an increment of 0.1, three misses give
                        // 0.5. Clamp01 caps the chance at 1.
                        _turnOnChance = Mathf.Clamp01(_turnOnChance + turnOnChanceIncrement);
                    }
                }
                else
                {
                    if (Random.value < _turnOffChance)
                    {
                        Deactivate();
                        _turnOffChance = initialTurnOffChance;
                    }
                    else
                    {
                        _turnOffChance = Mathf.Clamp01(_turnOffChance + turnOffChanceIncrement);
                    }
                }
            }
            
            if (!_isActivated)
            {
                return;
            }

            // The first refresh happens one interval after Activate, which set the timer.
            if (Time.time > _nextDiscontentUpdateTime)
            {
                _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;

                var newColliders = Physics.OverlapSphere(transform.position, discontentRadius, passengersMask).ToList();
                // Destroyed colliders are removed before the comparison, so they are neither
                // treated as leavers nor used for GetComponent.
                _affectedPassengersColliders.RemoveAll(c => c == null);
                
                foreach (var col in newColliders)
                {
                    // Contains compares collider references. Only passengers not already tracked
                    // get the increase, which stops them being raised every interval.
                    if (!_affectedPassengersColliders.Contains(col))
                    {
                        var passenger = col.GetComponent<Passenger>();
                        if (passenger != null)
                        {
                            passenger.IncreaseDiscontent(discontentIncrease);
                            passenger.IncreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                        }
                    }
                }

                foreach (var col in _affectedPassengersColliders)
                {
                    if (!newColliders.Contains(col))
                    {
                        var passenger = col.GetComponent<Passenger>();
                        if (passenger != null)
                        {
                            // Example: with discontentIncrease 10, entering adds 10 and leaving
                            // takes 5 away, a net gain of 5. The bonus is fully removed.
                            passenger.DecreaseDiscontent(discontentIncrease / 2);
                            passenger.DecreaseMinDiscontentBonus(minDiscontentBonusIncrease);
                        }
                    }
                }

                // The fresh overlap becomes the tracked set, so a passenger who comes back counts
                // as a newcomer again.
                _affectedPassengersColliders = newColliders;
            }
            
            base.Update();
        }
        
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;

            // Shows the discontent radius in the editor.
            Gizmos.DrawWireSphere(transform.position, discontentRadius);
        }
    }
}
