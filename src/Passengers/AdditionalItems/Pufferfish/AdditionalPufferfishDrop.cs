/*
 * A pufferfish drop that pops out with a random upward impulse, drifts on sine-wave forces while
 * in water, and falls under gravity out of it. It knocks back passengers it bumps, and after
 * explodeTime it explodes, shoving passengers in range, then destroys itself. Picking it up adds
 * one to the collected-pufferfish stat.
 */
using Pickupables;
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.Pufferfish {
  public class AdditionalPufferfishDrop : PickupableItem {
    [SerializeField] private StatsManagerSocket statsManagerSocket;
    [SerializeField] private float forceToApply;
    [SerializeField] private float hitPassengersForce;

    [SerializeField] private LayerMask collisionMask;
    [SerializeField] private LayerMask passengersMask;
    [SerializeField] private AudioSource appearSound;
    [SerializeField] private float hitSoundCooldown;
    /// <summary>
    /// Start sets this to the spawn time, so no hit sound plays during the first hitSoundCooldown
    /// seconds.
    /// </summary>
    private float _lastHitSoundTime;


    [SerializeField] private float swayStrength;
    [SerializeField] private float swayFrequency;
    [SerializeField] private float verticalFrequency;
    [SerializeField] private float verticalStrength;
    [SerializeField] private float rotationSpeed;

    private float _swayTimer;
    private float _verticalTimer;


    [SerializeField] private AudioSource explodeSound;
    [SerializeField] private ParticleSystem explosionParticles;
    private float _appearTime;
    [SerializeField] private float explodeTime;
    [SerializeField] private float explosionRadius;
    [SerializeField] private float explosionForce;


    protected override void Start() {
      base.Start();
      _lastHitSoundTime = Time.time;
      ApplyForce();
      appearSound.Play();
      _appearTime = Time.time;
    }

    private void FixedUpdate() {
      // Explode calls Destroy, which is deferred, so the rest of this step still runs.
      if (Time.time - _appearTime > explodeTime) Explode();

      // Out of water, gravity comes back on and drift and rotation are skipped; only
      // ApplyWaterForces turns gravity off.
      if (!_isInWater) {
        if (!rb.useGravity) rb.useGravity = true;
        return;
      }

      ApplyWaterForces();
      RotateTowardsMovement();
    }

    private void ApplyWaterForces() {
      if (rb == null) return;

      if (rb.useGravity)
        rb.useGravity = false;

      // Each timer advances by frequency times the step, so a swayFrequency of 2 completes one
      // sine period in about 3.14 seconds; inside FixedUpdate, Time.deltaTime is the fixed step.
      _swayTimer += Time.deltaTime * swayFrequency;
      _verticalTimer += Time.deltaTime * verticalFrequency;

      var swayForce = Mathf.Sin(_swayTimer) * swayStrength;
      var verticalForce = Mathf.Sin(_verticalTimer) * verticalStrength;

      var horizontalSway = new Vector3(swayForce, verticalForce, 0);
      rb.AddForce(horizontalSway, ForceMode.Force);
    }

    private void RotateTowardsMovement() {
      var currentVelocity = rb.velocity;

      // A squared threshold of 0.01 means speeds under 0.1 leave rotation alone, which avoids
      // LookRotation on a near-zero vector.
      if (currentVelocity.sqrMagnitude > 0.01f) {
        var movementDirection = -currentVelocity.normalized;
        // Faces away from the velocity, then yaws by -90 degrees about the resulting local up
        // axis.
        var targetRotation = Quaternion.LookRotation(movementDirection, Vector3.up) *
                             Quaternion.Euler(0, -90, 0);

        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation,
                                              Time.deltaTime * rotationSpeed);
      }
    }

    public override void Interact(GameObject interactor) {
      base.Interact(interactor);
      if (statsManagerSocket?.Instance != null)
        statsManagerSocket.Instance.PufferfishCollected += 1;
    }

    public void ApplyForce() {
      // y always lies between 0.2 and 0.6, so every launch has an upward part; x and z add up to
      // 0.3 of sideways spread before scaling.
      var randomDirection = new Vector3(
          Random.Range(-0.3f, 0.3f),
          Random.Range(0.2f, 0.6f),
          Random.Range(-0.3f, 0.3f)
      );
      rb.AddForce(randomDirection * forceToApply, ForceMode.Impulse);
    }

    public override void OnCollisionEnter(Collision other) {
      // Layer test: layer 8 gives 1 << 8 = 256, and the AND is nonzero only when that bit is set
      // in the mask.
      if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0 &&
          Time.time - _lastHitSoundTime > hitSoundCooldown) {
        _lastHitSoundTime = Time.time;
        hitSound.Play();
      }

      if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0) {
        var passengerAI = other.transform.GetComponent<PassengerAI>();
        if (passengerAI != null) {
          var dir = other.transform.position - transform.position;
          // The knock uses only the horizontal part of the normalized offset plus a fixed 0.5
          // lift, scaled by hitPassengersForce.
          passengerAI.HandleGettingHit(new Vector3(dir.normalized.x, 0.5f, dir.normalized.z) * hitPassengersForce);
        }
      }
    }


    private void Explode() {
      foreach (var c in Physics.OverlapSphere(transform.position, explosionRadius, passengersMask)) {
        var passengerAI = c.GetComponent<PassengerAI>();
        if (passengerAI != null) {
          var dir = c.transform.position - transform.position;
          passengerAI.HandleGettingHit(new Vector3(dir.normalized.x, 0.5f, dir.normalized.z) * explosionForce);
        }
      }

      // PlayClipAtPoint plays on a temporary object, so the sound outlives this drop after
      // Destroy.
      AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
      explosionParticles.Play();
      // Re-parenting moves the particles out of this object's hierarchy, so the Destroy below does
      // not take them with it.
      explosionParticles.transform.SetParent(_busTransform);
      Destroy(gameObject);
    }
  }
}
