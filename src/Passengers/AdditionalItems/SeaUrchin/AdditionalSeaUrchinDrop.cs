/*
 * A short-lived urchin drop. It launches along its own up axis and knocks back passengers it hits,
 * except the one it came from, then destroys itself after disappearTime.
 */
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.SeaUrchin {
  public class AdditionalSeaUrchinDrop : PickupableItem {
    [SerializeField] private float forceToApply;
    [SerializeField] private float hitPassengersForce;
    [SerializeField] private AudioSource appearSound;
    private float _appearTime;
    [SerializeField] private float disappearTime;

    [SerializeField] private LayerMask passengersMask;


    private Passenger _holder;

    public Passenger Holder {
      set => _holder = value;
    }

    protected override void Start() {
      base.Start();
      ApplyForce();
      appearSound.Play();
      _appearTime = Time.time;
    }

    private void Update() {
      if (Time.time - _appearTime > disappearTime) Destroy(gameObject);
    }

    public override void Interact(GameObject interactor) {
      base.Interact(interactor);
    }

    public void ApplyForce() {
      // The spawner gives each drop a random rotation, so launching along transform.up sends it in
      // a random direction.
      rb.AddForce(transform.up * forceToApply, ForceMode.Impulse);
    }

    public override void OnCollisionEnter(Collision other) {
      base.OnCollisionEnter(other);
      if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0) {
        // If Holder was never set, this also skips any collider with no Passenger on its own
        // transform, since both sides are null.
        if (other.transform.GetComponent<Passenger>() == _holder) return;
        var passengerAI = other.transform.GetComponent<PassengerAI>();
        if (passengerAI != null) {
          var dir = other.transform.position - transform.position;
          passengerAI.HandleGettingHit(new Vector3(dir.normalized.x, 0.5f, dir.normalized.z) * hitPassengersForce);
        }
      }
    }
  }
}
