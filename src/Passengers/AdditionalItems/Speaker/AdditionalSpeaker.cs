/*
 * A speaker that switches on at random and raises the discontent of passengers around it. On
 * activation, each passenger in range gets a one-time discontent increase plus a
 * minimum-discontent bonus. While it is active, Update rescans on an interval, charging newcomers
 * the same way and taking back half the increase and the bonus from those who left. A coroutine
 * plays noise clips back to back and may switch the speaker off after each one. Deactivate removes
 * the bonus from whoever is still tracked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Passengers.AdditionalItems.Speaker {
  public class AdditionalSpeaker : PassengerAdditionalItem {
    [SerializeField] private float discontentRadius;
    [SerializeField] private float discontentIncrease;
    [SerializeField] private float minDiscontentBonusIncrease;
    [SerializeField] private float discontentUpdateInterval;
    private float _nextDiscontentUpdateTime;

    /// <summary>
    /// Colliders that currently hold this speaker's bonus; a collider leaves the list only with a
    /// matching DecreaseMinDiscontentBonus, unless it was destroyed meanwhile.
    /// </summary>
    private List<Collider> _affectedPassengersColliders;

    [SerializeField] private LayerMask passengersMask;
    [SerializeField] private AudioSource noiseSound;
    [SerializeField] private AudioClip[] noisesClips;
    [SerializeField] private float makeDecisionCooldown;
    private float _lastDecisionTime;
    [SerializeField] private float turnOnChance;
    [SerializeField] private float turnOffAfterNoiseChance;
    [SerializeField] private ParticleSystem noiseParticles;


    private void Start() {
      _lastDecisionTime = Time.time + makeDecisionCooldown;
    }

    private void OnDestroy() {
      // Detached particles are not destroyed with the speaker.
      if (noiseParticles != null && noiseParticles.transform.parent == null) Destroy(noiseParticles.gameObject);
    }

    public override void Activate() {
      if (!_canBeUsed) return;
      if (_isActivated) return;

      _affectedPassengersColliders = Physics.OverlapSphere(transform.position, discontentRadius, passengersMask)
                                            .ToList();
      _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;

      foreach (var c in _affectedPassengersColliders) {
        var passenger = c.GetComponent<Passenger>();
        if (passenger != null) {
          passenger.IncreaseDiscontent(discontentIncrease);
          passenger.IncreaseMinDiscontentBonus(minDiscontentBonusIncrease);
        }
      }

      // Detaching leaves the particles in world space at the activation point instead of following
      // the holder, and the scale is set to one because it is now the world scale.
      noiseParticles.transform.SetParent(null);
      noiseParticles.transform.position = transform.position;
      noiseParticles.transform.localScale = Vector3.one;
      noiseParticles.Play();

      base.Activate();
      StartCoroutine(PlayNoises());
    }

    public override void Deactivate(bool fully = false) {
      if (!_isActivated) return;

      _affectedPassengersColliders = _affectedPassengersColliders.Where(c => c != null)
                                                                 .ToList();
      foreach (var c in _affectedPassengersColliders) {
        if (c == null) continue;
        var passenger = c.GetComponent<Passenger>();
        if (passenger != null) passenger.DecreaseMinDiscontentBonus(minDiscontentBonusIncrease);
      }

      noiseParticles.Stop();
      noiseSound.Stop();
      base.Deactivate(fully);
    }

    private List<AudioClip> _remainingClips = new();

    private IEnumerator PlayNoises() {
      // Clips are drawn without repeats: with three clips, each plays once in random order before
      // the list refills.
      _remainingClips = new(noisesClips);

      while (_isActivated) {
        if (_remainingClips.Count == 0) _remainingClips.AddRange(noisesClips);

        noiseSound.clip = _remainingClips[Random.Range(0, _remainingClips.Count)];
        noiseSound.Play();
        _remainingClips.Remove(noiseSound.clip);
        // This waits for the clip's full length, so the switch-off roll happens once per clip.
        yield return new WaitForSeconds(noiseSound.clip.length);

        if (!_cantBeRandomlyDeactivated && Random.value < turnOffAfterNoiseChance) Deactivate();
      }
    }

    private void OnDrawGizmos() {
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere(transform.position, discontentRadius);
    }

    public override void Update() {
      if (!_canBeUsed) return;
      if (_holder.IsKnockedOut || !_holder.IsInBus || _holder.IsFlying) return;

      if (!_isActivated) {
        // _lastDecisionTime starts one cooldown ahead, so the first roll comes about two cooldowns
        // after Start.
        if (!_cantBeRandomlyActivated && Time.time > _lastDecisionTime + makeDecisionCooldown) {
          _lastDecisionTime = Time.time;
          if (Random.value < turnOnChance) Activate();
        }

        return;
      }

      if (Time.time > _nextDiscontentUpdateTime) {
        _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;
        var newList = Physics.OverlapSphere(transform.position, discontentRadius, passengersMask)
                             .ToList();

        // Destroyed colliders are dropped without a refund, since no component is left to call.
        _affectedPassengersColliders.RemoveAll(c => c == null);

        foreach (var c in newList) {
          // Contains compares collider references, so passengers already in range are not charged
          // again.
          if (!_affectedPassengersColliders.Contains(c)) {
            var passenger = c.GetComponent<Passenger>();
            if (passenger != null) {
              passenger.IncreaseDiscontent(discontentIncrease);
              passenger.IncreaseMinDiscontentBonus(minDiscontentBonusIncrease);
            }
          }
        }

        foreach (var c in _affectedPassengersColliders) {
          if (!newList.Contains(c)) {
            var passenger = c.GetComponent<Passenger>();
            if (passenger != null) {
              // Leavers get back half the initial increase: with a discontentIncrease of 10 they
              // lose 5 discontent, and their bonus is removed.
              passenger.DecreaseDiscontent(discontentIncrease / 2f, false);
              passenger.DecreaseMinDiscontentBonus(minDiscontentBonusIncrease);
            }
          }
        }

        _affectedPassengersColliders = newList;
      }

      base.Update();
    }
  }
}
