/*
 * A blower that a passenger uses on its own when too many passenger colliders crowd around it,
 * limited by charges that refill over time. Each use picks blow or suck at random and enables the
 * attack collider for attackTime. While the collider is on, it pushes or pulls any other passenger
 * or pickupable item it touches along the holder's forward-and-up direction.
 */
using System.Collections;
using System.Linq;
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.ReefBlower {
  public class AdditionalReefBlower : PassengerAdditionalItem {
    [SerializeField] private float nearbyRadius;
    [SerializeField] private LayerMask passengersMask;
    [SerializeField] private int attackThreshold;
    [SerializeField] private float attackCooldown;
    private float _lastAttackTime;
    [SerializeField] private float checkPassengersInterval;
    private float _nextCheckPassengersTime;
    [SerializeField] private int maxAttacks;
    /// <summary>
    /// Remaining uses: this starts at maxAttacks, drops by one per crowd-triggered use, and regains
    /// one each time the restore time passes.
    /// </summary>
    private int _availableAttacks;
    [SerializeField] private float attackRestoreInterval;
    private float _nextAttackRestoreTime;

    [SerializeField] private LayerMask attackableMask;
    [SerializeField] private Collider attackCollider;
    [SerializeField] private float attackTime;
    [SerializeField] private float knockPower;
    [SerializeField] private AudioSource blowSound;
    [SerializeField] private ParticleSystem blowParticles;
    [SerializeField] private ParticleSystem unblowParticles;

    private float _knockPowerFinal;


    private void Start() {
      _availableAttacks = maxAttacks;
    }

    public override void Activate() {
      if (!_canBeUsed) return;
      if (_isActivated) return;

      base.Activate();

      // Coin flip: a positive knockPower sends targets along the holder's forward and up, while
      // the negated value sends them back and down.
      if (Random.value > 0.5f) {
        _knockPowerFinal = knockPower;
        blowParticles.Play();
      } else {
        _knockPowerFinal = -knockPower;
        unblowParticles.Play();
      }

      blowSound.Play();
      attackCollider.enabled = true;
      StartCoroutine(DeactivateAfterTime(attackTime));
    }

    public override void Deactivate(bool fully = false) {
      if (!_isActivated) return;

      attackCollider.enabled = false;
      base.Deactivate(fully);
    }

    private IEnumerator DeactivateAfterTime(float time) {
      yield return new WaitForSeconds(time);
      Deactivate(false);
    }
    private void OnTriggerStay(Collider other) {
      // OnTriggerStay fires every physics step while overlapping, so a target inside the collider
      // is pushed again and again for the whole attackTime.
      if (_isActivated && ((attackableMask.value & (1 << other.transform.gameObject.layer)) > 0)) {
        if (_holder == other.GetComponentInParent<Passenger>()) return;
        var passengerAI = other.GetComponentInParent<PassengerAI>();
        // Passengers take the hit and stop here; only colliders with no PassengerAI in their
        // parents fall through to the item check.
        if (passengerAI) {
          passengerAI.HandleGettingHit((_holder.transform.forward + _holder.transform.up) * _knockPowerFinal);
          return;
        }

        var item = other.GetComponent<PickupableItem>();
        if (item) item.ApplyForce((_holder.transform.forward + _holder.transform.up) * _knockPowerFinal);
      }
    }

    public override void Update() {
      if (!_canBeUsed) return;

      if (_availableAttacks < maxAttacks && Time.time > _nextAttackRestoreTime) {
        _availableAttacks++;
        _nextAttackRestoreTime = Time.time + attackRestoreInterval;
      }

      // Charges keep refilling above this gate even while the holder is seated, busy, knocked out
      // or off the bus.
      if (_holder.IsSitting || _holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus)
        return;

      if (_availableAttacks <= 0) return;

      if (Time.time > _lastAttackTime + attackCooldown && Time.time > _nextCheckPassengersTime) {
        _nextCheckPassengersTime = Time.time + checkPassengersInterval;
        var passengers = Physics.OverlapSphere(transform.position, nearbyRadius, passengersMask)
                                .ToList();
        // OverlapSphere counts colliders, and the test is strict: a threshold of 3 needs at least
        // 4 colliders on the mask in range.
        if (passengers.Count > attackThreshold) {
          Activate();
          _availableAttacks--;
          _lastAttackTime = Time.time;
        }
      }

      base.Update();
    }
  }
}
