/*
 * Gives a passenger a jar that spills pickles: each Activate spawns one pickle at
 * dropAppearLocation until totalDrops are used up. A spill also comes when the holder is hit or
 * knocked out. Update rolls a chance once per makeDecisionCooldown; the chance grows after each
 * miss and resets after a spill.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.PicklesJar
{
    public class AdditionalPicklesJar : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;

        [SerializeField] private int totalDrops;
        private int _dropsLeft;

        [SerializeField] private float makeDecisionCooldown;
        private float _lastDecisionTime;

        private float _dropChance;
        [SerializeField] private float initialDropChance;
        [SerializeField] private float dropChanceIncrement;

        [SerializeField] private Transform dropAppearLocation;

        private void Start()
        {
            _dropsLeft = totalDrops;
            _dropChance = initialDropChance;
            _lastDecisionTime = Time.time + makeDecisionCooldown;
            // Activations from hits and knockouts bypass the Update guards, so a sitting or
            // knocked-out holder can still drop a pickle. They also leave _dropChance unchanged.
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;

            // Unity's == reports a destroyed object as null, and the event subscriptions made in
            // Start stay in place after destruction.
            if (this == null) return;

            if (_dropsLeft <= 0) return;
            _dropsLeft--;

            Instantiate(dropPrefab, dropAppearLocation.position, Quaternion.identity);

            base.Activate();
            // Even a zero wait resumes no earlier than a later frame, so deactivation is deferred
            // past the current one.
            StartCoroutine(DeactivateAfterTime(0f));
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;

            base.Deactivate(fully);
        }

        public override void Update()
        {
            {
                if (!_canBeUsed) return;
                if (_holder.IsKnockedOut || _holder.IsSitting || _holder.StartedTransitionToSitting ||
                    !_holder.IsInBus) return;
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
                            // With initial 0.1 and increment 0.05, the chance rises to 0.15, 0.2
                            // and so on. After 18 misses it reaches 1.0, where the clamp holds it.
                            _dropChance = Mathf.Clamp01(_dropChance + dropChanceIncrement);
                        }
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
