using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Passengers
{
    /// <summary>
    /// The passenger's side of a fight: health, readiness, punches and blocks. Health reaching 0
    /// ends the fight and knocks the passenger out (FightController has no path for that).
    /// </summary>
    public class PassengerFight : MonoBehaviour
    {
        [SerializeField] private Passenger passenger;
        [SerializeField] private PassengerAnimations animationsController;
        [SerializeField] private PassengerPhrase phrase;
        [SerializeField] private int maxHealth = 3;
        /// <summary>
        /// Discontent at or above which the passenger turns aggressive on its own.
        /// </summary>
        [SerializeField] private float aggressivenessThreshold = 1f;
        [SerializeField, Range(0f, 1f)] private float blockChance = .3f;
        [SerializeField] private float blockDuration = .4f;
        /// <summary>
        /// Time from the start of the punch animation until it lands (OnAttack).
        /// </summary>
        [SerializeField] private float punchLandDelay = .3f;

        private int _health;
        private bool _readyToFight;
        private bool _inFight;
        private bool _isBlocking;
        private bool _canPunch = true;
        private bool _tookDamage;
        private bool _isKnockedOut;

        public event Action OnAttack;
        public event Action<int> OnTakeDamage;

        /// <summary>
        /// Setting the maximum also refills health.
        /// </summary>
        public int MaxHealth
        {
            get => maxHealth;
            set
            {
                maxHealth = Mathf.Max(1, value);
                _health = maxHealth;
            }
        }

        public int Health => _health;

        public float AggressivenessThreshold
        {
            get => aggressivenessThreshold;
            set => aggressivenessThreshold = value;
        }

        public bool ReadyToFight => _readyToFight;
        public bool InFight => _inFight;
        public bool CanPunch { get => _canPunch; set => _canPunch = value; }
        public bool TookDamage => _tookDamage;

        /// <summary>
        /// Knocked out passengers lie as ragdolls and do not stand up. Fights and items that pin or
        /// pass a passenger out set it; only a fight knockout counts as a won fight.
        /// </summary>
        public bool IsKnockedOut => _isKnockedOut;

        private void Awake()
        {
            _health = maxHealth;
        }

        public void SetAggressive()
        {
            _readyToFight = true;
            if (phrase)
            {
                phrase.SetStartFightPhrase();
            }
        }

        /// <summary>
        /// A bribe calms the passenger down; the line said before the threat comes back.
        /// </summary>
        internal void UnsetAggressive()
        {
            _readyToFight = false;
            if (phrase)
            {
                phrase.SetBufferPhrase();
            }
        }

        public void SetIsKnockedOut() => _isKnockedOut = true;

        public void UnsetIsKnockedOut() => _isKnockedOut = false;

        public void StartFightingStage()
        {
            if (_health <= 0)
            {
                _health = maxHealth;
            }

            _inFight = true;
            _isBlocking = false;
            animationsController.StartFighting();
            passenger.HandleFightStarted();
        }

        public void StopFightingStage()
        {
            _inFight = false;
            _isBlocking = false;
            StopAllCoroutines();
            animationsController.StopFighting();
        }

        public void StartPunch()
        {
            if (!_inFight || !_canPunch)
            {
                return;
            }

            animationsController.Punch();
            StartCoroutine(LandPunch());
        }

        private IEnumerator LandPunch()
        {
            yield return new WaitForSeconds(punchLandDelay);
            if (_inFight)
            {
                OnAttack?.Invoke();
            }
        }

        public void TryBlockAttack(bool isLeft)
        {
            if (!_inFight || _isBlocking || Random.value >= blockChance)
            {
                return;
            }

            animationsController.Block(isLeft);
            StartCoroutine(HoldBlock());
        }

        private IEnumerator HoldBlock()
        {
            _isBlocking = true;
            yield return new WaitForSeconds(blockDuration);
            _isBlocking = false;
        }

        /// <summary>
        /// A blocked punch does nothing. Otherwise health drops by damage (not below 0) and
        /// OnTakeDamage reports the new health; at 0 the passenger is knocked out.
        /// </summary>
        public void TryTakeDamage(int damage, bool isLeft)
        {
            if (!_inFight || _isBlocking)
            {
                return;
            }

            _health = Mathf.Max(0, _health - damage);
            _tookDamage = true;
            animationsController.GetHit(isLeft);
            OnTakeDamage?.Invoke(_health);

            if (_health == 0)
            {
                _readyToFight = false;
                StopFightingStage();
                passenger.HandleKnockedOutInFight();
            }
        }
    }
}
