/*
 * Gives a passenger a bag that releases a limited number of drops. Each Activate spawns dropPrefab
 * at dropAppearLocation, hides blackHoleObj and schedules its own deactivation so it can fire
 * again. Releases happen when the holder is hit or knocked out. They also happen at random from
 * Update, where the chance grows after each failed roll. Once totalDrops are used up, nothing more
 * is released.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.BlackHoleBag
{
    public class AdditionalBlackHoleBag : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
        [SerializeField] private int totalDrops;
        /// <summary>
        /// Remaining releases, counted down from totalDrops; at zero both Activate and Update stop
        /// early.
        /// </summary>
        private int _dropsLeft;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;
        private float _dropChance;
        [SerializeField] private float initialDropChance;
        [SerializeField] private float dropChanceIncrement;

        [SerializeField] private Transform dropAppearLocation;
        [SerializeField] private GameObject blackHoleObj;

        private void Start()
        {
            _dropsLeft = totalDrops;
            _dropChance = initialDropChance;
            // Starting one cooldown in the future delays the first random roll until two cooldowns
            // after Start.
            _lastDecisionTime = Time.time + makeDecisionCooldown;
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
        }
        
        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            // Unity's overloaded null check is true after destruction, so a late hit or knockout
            // event does nothing.
            if (this == null) return;
            if (_dropsLeft <= 0) return;

            _dropsLeft -= 1;
            // Spawned with identity rotation and without a parent, so the drop moves on its own
            // from the bag's position.
            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);
            blackHoleObj.SetActive(false);

            base.Activate();
            // WaitForSeconds(0) resumes on a later frame. The item then returns to inactive and
            // can release again while drops remain.
            StartCoroutine(DeactivateAfterTime(0));
        }
        
        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;
            
            base.Deactivate(fully);
        }

        public override void Update()
        {
            if (!_canBeUsed) return;
            // Random releases are also skipped while the holder sits or is moving to sit. The hit
            // and knockout events call Activate directly and bypass these checks.
            if (_holder.IsKnockedOut ||
                _holder.IsSitting ||
                _holder.StartedTransitionToSitting ||
                !_holder.IsInBus ||
                _holder.IsFlying)
            {
                return;
            }

            // Out of drops: no more rolls, and base.Update is skipped.
            if (_dropsLeft <= 0) return;
            
            if (Time.time > _lastDecisionTime + makeDecisionCooldown)
            {
                _lastDecisionTime = Time.time;

                if (!_isActivated)
                {
                    if (Random.value < _dropChance)
                    {
                        Activate();
                        _dropChance = initialDropChance;
                    }
                    else
                    {
                        // A failed roll raises the chance. For example, initial 0.1 with increment
                        // 0.1 gives 0.2, then 0.3, and so on up to 1. A release resets it.
                        _dropChance = Mathf.Clamp01(_dropChance + dropChanceIncrement);
                    }
                }
            }

            base.Update();
        }

        private IEnumerator DeactivateAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            Deactivate();
        }
    }
}
