/*
 * An umbrella that opens on its own when more than attackThreshold passenger colliders are nearby,
 * and closes once attackRestoreCooldown has passed since it opened. Opening and closing only set
 * the animator's IsOpen flag. The attack collider and sounds are switched by the public Turn and
 * Play methods. While it is activated, any other passenger entering the collider is knocked along
 * the holder's forward and up.
 */
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.SmallUmbrella {
  public class AdditionalSmallUmbrella : PassengerAdditionalItem {
    [SerializeField] private Animator animator;
    [SerializeField] private float nearbyRadius;
    [SerializeField] private LayerMask passengersMask;
    [SerializeField] private int attackThreshold;
    [SerializeField] private float checkPassengersInterval;
    private float _nextCheckPassengersTime;
    [SerializeField] private float attackRestoreCooldown;
    private float _lastAttackTime;

    [SerializeField] private LayerMask attackableMask;
    [SerializeField] private Collider attackCollider;
    [SerializeField] private float knockPower;
    [SerializeField] private AudioSource openSound;
    [SerializeField] private AudioSource closeSound;


    public override void Activate() {
      if (!_canBeUsed) return;
      if (_isActivated) return;

      base.Activate();
      animator.SetBool("IsOpen", true);
    }

    public override void Deactivate(bool fully = false) {
      if (!_isActivated) return;

      animator.SetBool("IsOpen", false);
      base.Deactivate(fully);
    }

    public void TurnOnAttackCollider() {
      attackCollider.enabled = true;
    }

    public void TurnOffAttackCollider() {
      attackCollider.enabled = false;
    }

    private void OnTriggerEnter(Collider other) {
      if (_isActivated && ((attackableMask.value & (1 << other.transform.gameObject.layer)) > 0)) {
        if (_holder == other.GetComponentInParent<Passenger>()) return;
        var passengerAI = other.GetComponentInParent<PassengerAI>();
        // OnTriggerEnter fires once per entry, so a passenger is hit at most once each time it
        // enters the collider.
        if (passengerAI) passengerAI.HandleGettingHit((_holder.transform.forward + _holder.transform.up) * knockPower);
      }
    }

    public void PlayOpenSound() {
      openSound.Play();
    }

    public void PlayCloseSound() {
      closeSound.Play();
    }

    public override void Update() {
      if (!_canBeUsed) return;

      // The close check runs before the holder-state gate, so the umbrella still closes while the
      // holder is busy, knocked out, flying or off the bus.
      if (_isActivated && Time.time > _lastAttackTime + attackRestoreCooldown) {
        Deactivate();
        return;
      }

      if (_holder.InInteraction || _holder.IsKnockedOut || !_holder.IsInBus || _holder.IsFlying) return;

      // While open, no new crowd checks run.
      if (_isActivated) return;

      if (Time.time > _nextCheckPassengersTime) {
        _nextCheckPassengersTime = Time.time + checkPassengersInterval;
        var passengers = Physics.OverlapSphere(transform.position, nearbyRadius, passengersMask)
                                .ToList();
        if (passengers.Count > attackThreshold) {
          Activate();
          _lastAttackTime = Time.time;
        }
      }

      base.Update();
    }
  }
}
