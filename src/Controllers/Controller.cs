/*
 * Runs one AI character's time in a bus. Entering a bus trigger parents it to the bus, hands its
 * navigation to a shadow agent and locks the doors. Passenger ragdolls that collide with it deal
 * damage scaled by impact and mass. It leaves by losing all health, being kicked out, being
 * destroyed in place or leaving the trigger, and the last three end in RemoveControllerWithDelay.
 * Passenger checks run as a coroutine that freezes the rigidbody while Update turns the character
 * toward the passenger; StopStartCheckingCoroutine and StopCheckingPassenger undo that. Health,
 * the hit cooldown and the bus flags are shared by the collision, hit and exit paths.
 */
using Passengers;
using Player.Leg;
using System;
using System.Collections;
using System.Collections.Generic;
using Utils;
using Utils.Ragdolls;
using UnityEngine;
using Bus;
using Stats;

namespace Controllers
{
    public class Controller : MonoBehaviour
    {
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private ControllerAI aiController;
        [SerializeField] private ControllerAnimations animationsController;
        [SerializeField] private ControllerSounds soundsController;
        [SerializeField] private RagdollController ragdollController;
        [SerializeField] private Rigidbody rb;
        [SerializeField] private SkinnedMeshRenderer meshRenderer;
        [SerializeField] private Transform centerPoint;
        [SerializeField] private float destroyDelay;
        private bool _foundScammer;
        private bool _leavingBus;
        private bool _caughtPlayer;
        private bool _turnOffCatchPlayerTrigger;
        private bool _isInBus;
        private BusUnit _busUnit;

        [SerializeField] private LayerMask busMask;
        [SerializeField] private LayerMask passengerRagdollsMask;

        private bool _busBehaviourSet;

        [SerializeField] private float flyOutPower;
        [SerializeField] private float rotateSpeed;

        private bool _isCheckingPassenger;
        private GameObject _passengerBeingChecked;
        
        
        [SerializeField] private float minImpactToGetHit;
        [SerializeField] private float maxImpactToGetHit;
        [SerializeField] private float minMassToGetHit;
        [SerializeField] private float maxMassToGetHit;
        [SerializeField] private float minTimeToStop;
        [SerializeField] private float maxTimeToStop;
        [SerializeField] private float minDamageWhenGetHit;
        [SerializeField] private float maxDamageWhenGetHit;
        /// <summary>
        /// Time before which every hit is ignored; only a hit that doesn't kill sets it, so a
        /// lethal hit leaves no cooldown.
        /// </summary>
        private float nextMayGetHitTime;
        [SerializeField] private float mayGetHitCooldown;
        private float _health;

        [SerializeField] private ControllerStrategy levelStrategy;

        private Coroutine _startCheckingCoroutine;

        public SkinnedMeshRenderer MeshRenderer => meshRenderer;
        public Transform CenterPoint => centerPoint;
        public bool FoundScammer { get => _foundScammer; set => _foundScammer = value; }
        public bool LeavingBus { get => _leavingBus; set => _leavingBus = value; }
        public bool CaughtPlayer { get => _caughtPlayer; set => _caughtPlayer = value; }
        public bool TurnOffCatchPlayerTrigger => _turnOffCatchPlayerTrigger;
        public bool IsInBus => _isInBus;
        public BusUnit BusUnit => _busUnit;
        public bool IsFollowingPlayer => aiController.IsFollowingPlayer;
        public float MaxHealth => levelStrategy.MaxHealth;
        public ControllerStrategy LevelStrategy => levelStrategy;

        /// <summary>
        /// Distinct ragdolls that collided while the character was in the bus. They are added
        /// before the CantHitController and impact checks, so ragdolls that dealt no damage also
        /// count toward the one-passenger achievement test.
        /// </summary>
        private List<PassengerRagdollController> _passengersThatHitController = new List<PassengerRagdollController>();
        private LegAttack _legAttack;

        public event Action OnEnteredBus;

        /// <summary>
        /// The LegAttack lookup includes inactive objects; its LevelStrategy supplies the damage
        /// and stun multipliers, so collisions depend on Start having run first.
        /// </summary>
        private void Start()
        {
            _health = levelStrategy.MaxHealth;
            controllerManagerSocket.Instance.UpdateControllerHealthbar(_health);
            _legAttack = FindObjectOfType<LegAttack>(true);
        }

        private void Update()
        {
            // Turns only about the vertical axis: the target point takes the passenger's own y, so
            // dir is horizontal. The turn is capped at rotateSpeed radians per second.
            if (_isCheckingPassenger && _passengerBeingChecked != null)
            {
                Vector3 dir = _passengerBeingChecked.transform.position - new Vector3(
                    transform.position.x,
                    _passengerBeingChecked.transform.position.y,
                    transform.position.z);
                dir.Normalize();
                
                Vector3 current = transform.forward;
                float maxDelta = rotateSpeed * Time.deltaTime;
                Vector3 newDir = Vector3.RotateTowards(current, dir, maxDelta, 0f);
                transform.rotation = Quaternion.LookRotation(newDir);
            }
        }

        /// <summary>
        /// FreezeRotationY stops physics from turning the body, so only Update rotates it. The
        /// enclosing coroutine waits until the passenger's check finishes and passes its result to
        /// SetValue. The stored handle lets StopStartCheckingCoroutine cancel the check.
        /// </summary>
        public IEnumerator StartCheckingPassenger(GameObject passengerObj, Action<bool> SetValue)
        {
            _isCheckingPassenger = true;
            rb.constraints |= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY |
                              RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            
            _passengerBeingChecked = passengerObj;
            Passenger passenger = _passengerBeingChecked.GetComponent<Passenger>();
            yield return _startCheckingCoroutine = StartCoroutine(passenger.StartGettingChecked(gameObject, (val) =>
            {
                SetValue.Invoke(val);
            }));
        }

        public void StopStartCheckingCoroutine()
        {
            // Releases the rigidbody and the passenger first, then stops the coroutine, so
            // stopping never leaves the body frozen.
            if (_passengerBeingChecked != null)
            {
                StopCheckingPassenger();
            }
            if (_startCheckingCoroutine != null)
            {
                StopCoroutine(_startCheckingCoroutine);
                _startCheckingCoroutine = null;
            }
        }

        public void StopCheckingPassenger()
        {
            _isCheckingPassenger = false;
            // Clears only the bits set when the check started; other constraints are kept.
            // UnfreezeRbPosition clears the same position bits.
            rb.constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY |
                              RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY);
            if (_passengerBeingChecked != null)
            {
                _passengerBeingChecked.GetComponent<Passenger>().StopGettingChecked();
            }
            _passengerBeingChecked = null;
        }

        private void OnTriggerEnter(Collider other)
        {
            // The mask test checks the bit for the other collider's layer. _busBehaviourSet is
            // never reset here, so this setup runs only on the first bus entry.
            if (!_busBehaviourSet && (busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                _isInBus = true;
                OnEnteredBus?.Invoke();

                // Parents to the trigger's parent so the character moves with the bus, and
                // disables its own agent in favour of the shadow agent.
                transform.SetParent(other.transform.parent);
                aiController.SpawnShadowAgent();
                aiController.OwnAgent.enabled = false;
                aiController.SetBusBehaviour();
                _busBehaviourSet = true;
                _busUnit = other.GetComponentInParent<BusUnit>();

                _busUnit.CloseDoors(true, true);
                _busUnit.BlockAllDoors();
                StartCoroutine(controllerManagerSocket.Instance.PlayAlertImageAnimation());
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Only leaving a bus trigger while still marked in the bus starts removal. The kick
            // and destroy paths clear _isInBus, so this can't start a second removal after them.
            if (_isInBus && (busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                transform.SetParent(null);
                aiController.enabled = false;
                StartCoroutine(RemoveControllerWithDelay(destroyDelay));

                _isInBus = false;
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            if (!aiController.IsFollowingPlayer)
                return;
            // Collisions count only while the AI follows the player and the cooldown has run out.
            if (nextMayGetHitTime > Time.time)
                return;

            if (_isInBus && (passengerRagdollsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {            
                float rawImpact = other.relativeVelocity.magnitude;

                if (other.rigidbody != null && other.rigidbody.mass < minMassToGetHit) {
                    return; 
                }

                PassengerRagdollController otherRagdoll = other.gameObject.GetComponentInParent<PassengerRagdollController>();
                if (!_passengersThatHitController.Contains(otherRagdoll))
                {
                    _passengersThatHitController.Add(otherRagdoll);
                }

                if (otherRagdoll.CantHitController) {
                    return;
                }


                // Heavier bodies hit harder. With minMass 10, maxMass 50 and mass 30,
                // normalizedMass is 0.5 and the impact is scaled by 1.25, so a relative speed of 8
                // becomes 10.
                float adjustedImpact = rawImpact;
                float normalizedMass = Mathf.Clamp01((other.rigidbody.mass - minMassToGetHit) / (maxMassToGetHit - minMassToGetHit));
                adjustedImpact = adjustedImpact * (1f + 0.5f * normalizedMass);

                if (adjustedImpact < minImpactToGetHit) {
                    return;
                }

                if (adjustedImpact > maxImpactToGetHit) {
                    adjustedImpact = maxImpactToGetHit;
                }

                // With minImpact 5 and maxImpact 15, an adjusted impact of 10 gives 0.5, so the
                // damage is midway between the min and max damage, times the level's damage
                // multiplier.
                float normalizedImpact = Mathf.Clamp01((Mathf.Min(adjustedImpact, maxImpactToGetHit) - minImpactToGetHit) / (maxImpactToGetHit - minImpactToGetHit));
                float damageFromPassenger = Mathf.Lerp(minDamageWhenGetHit, maxDamageWhenGetHit, normalizedImpact) * _legAttack.LevelStrategy.InspectorDamageMultiplier;
                HandleGettingHit(damageFromPassenger, normalizedImpact);
                otherRagdoll.TurnOffBoneInteraction();
            }
        }

        /// <summary>
        /// Public entry that also checks the cooldown, so callers outside collisions respect it
        /// too. Health isn't clamped and can go below zero; the healthbar gets the raw value.
        /// </summary>
        public void HandleGettingHit(float damage, float normalizedImpact = 1f)
        {
            if (nextMayGetHitTime > Time.time) 
                return;

            soundsController.PlayGetHitSound();
            animationsController.GetHit(normalizedImpact);

            _health -= damage;
            controllerManagerSocket.Instance.UpdateControllerHealthbar(_health);
            aiController.TurnOffCatchPlayerTrigger();

            if (_health <= 0)
            {
                // The achievement needs exactly one distinct ragdoll in the list when health runs
                // out.
                if (_passengersThatHitController.Count == 1) {
                    SteamManager.Instance.UnlockAchievement("ACH_BEAT_INSPECTOR_WITH_ONE_PASSENGER");
                }
                _leavingBus = true;
                if (statsManagerSocket?.Instance != null) statsManagerSocket.Instance.TicketInspectorsSentAway++;
                StartCoroutine(aiController.LeaveBus());
            }
            else
            {
                // Harder hits stun longer: with normalizedImpact 0.5 the stop time is midway
                // between minTimeToStop and maxTimeToStop, then scaled by the level's stun
                // multiplier.
                float stopTime = Mathf.Lerp(minTimeToStop, maxTimeToStop, normalizedImpact);
                StartCoroutine(aiController.StopTemporarily(stopTime * _legAttack.LevelStrategy.InspectorStunMultiplier));
                aiController.TurnOnCatchPlayerTrigger();

                nextMayGetHitTime = Time.time + mayGetHitCooldown;
            }
        }

        /// <summary>
        /// Waits, then shrinks the ragdoll root to zero over 0.75 seconds before dropping the
        /// shadow agent and telling the manager to remove this character.
        /// </summary>
        private IEnumerator RemoveControllerWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            soundsController.PlayShrinkSound();
            yield return StartCoroutine(StaticUtils.ChangeScale(ragdollController.RagdollRoot, Vector3.zero, 0.75f));

            aiController.DestroyShadowAgent();
            _isInBus = false;
            controllerManagerSocket.Instance.RemoveController();
        }

        /// <summary>
        /// The impulse along the parent's right axis must come before unparenting, since it needs
        /// the bus transform. If there is no parent, the ragdoll is enabled with no push and no
        /// sound.
        /// </summary>
        public void GetKickedOutOfBus()
        {
            if (!_isInBus) 
                return;

            SteamManager.Instance.IncreaseStat("INSPECTOR_DEFEATED", 1);
            if (statsManagerSocket?.Instance != null) statsManagerSocket.Instance.TicketInspectorsSentAway++;

            ragdollController.EnableRagdoll(true);
            if (transform.parent) {
                ragdollController.ApplyForceToRagdoll(transform.parent.right * flyOutPower, ForceMode.Impulse);
                soundsController.PlayLeaveBusSound();
            }
            
            transform.SetParent(null);
            aiController.enabled = false;
            aiController.DestroyShadowAgent();
            StartCoroutine(RemoveControllerWithDelay(destroyDelay));

            _isInBus = false;
            // Doors are closed with both flags false, unlike the entry call, which passes true
            // twice.
            _busUnit.CloseDoors(false, false);
        }

        /// <summary>
        /// Has no in-bus guard and uses a downward impulse at a quarter of flyOutPower. The doors
        /// are unblocked and opened, and removal starts after a fixed one-second delay instead of
        /// destroyDelay.
        /// </summary>
        public void GetDestroyedAtPlace() {
            SteamManager.Instance.IncreaseStat("INSPECTOR_DEFEATED", 1);
            if (statsManagerSocket?.Instance != null) statsManagerSocket.Instance.TicketInspectorsSentAway++;
            
            if (_passengerBeingChecked != null)
            {
                StopCheckingPassenger();
            }
            controllerManagerSocket.Instance.ActivateFollowPlayerUI();
            aiController.TurnOffCatchPlayerTrigger();
            aiController.TurnOffTieToShadowAgent();

            _health = 0;
            _leavingBus = true;
            controllerManagerSocket.Instance.UpdateControllerHealthbar(_health);
            soundsController.PlayGetHitSound();

            ragdollController.EnableRagdoll(true);
            ragdollController.ApplyForceToRagdoll(Vector3.down * flyOutPower / 4, ForceMode.Impulse);

            aiController.enabled = false;
            aiController.DestroyShadowAgent();
            _busUnit.UnblockAllDoors();
            _busUnit.OpenDoors(true);
            StartCoroutine(RemoveControllerWithDelay(1));
        }
        
        /// <summary>
        /// Freezes position only; rotation constraints are left as they are.
        /// </summary>
        public void FreezeRbPosition()
        {
            rb.constraints |= RigidbodyConstraints.FreezePositionX | 
            RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionY;
        }

        public void UnfreezeRbPosition()
        {
            rb.constraints &= ~(RigidbodyConstraints.FreezePositionX |
            RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionY);
        }

        /// <summary>
        /// Resets health to the new maximum but does not refresh the healthbar.
        /// </summary>
        public void SetLevelStrategy(ControllerStrategy strategy) {
            levelStrategy = strategy;
            _health = levelStrategy.MaxHealth;
        }

        /// <summary>
        /// Sets the flag exposed by TurnOffCatchPlayerTrigger. The temporary toggles in
        /// HandleGettingHit leave this flag unchanged.
        /// </summary>
        public void TurnOffCatchPlayerTriggerCompletely()
        {
            aiController.TurnOffCatchPlayerTrigger();
            _turnOffCatchPlayerTrigger = true;
        }

        public void TurnOnCatchPlayerTriggerCompletely()
        {
            aiController.TurnOnCatchPlayerTrigger();
            _turnOffCatchPlayerTrigger = false;
        }
    }
}
