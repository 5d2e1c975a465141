/*
 * An urchin on a passenger that sheds spiky drops when the holder is hit or knocked out, or on a
 * random roll whose chance grows after each miss. Each activation uses one of totalDrops and
 * spawns a random number of drops 0.1 seconds apart. It then deactivates again at once through a
 * zero-second coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Passengers.AdditionalItems.SeaUrchin {
  public class AdditionalSeaUrchin : PassengerAdditionalItem {
    [SerializeField] private GameObject dropPrefab;
    [SerializeField] private int totalDrops;
    private int _dropsLeft;
    [SerializeField] private float makeDecisionCooldown;
    private float _lastDecisionTime;
    private float _dropChance;
    [SerializeField] private float initialDropChance;
    [SerializeField] private float dropChanceIncrement;

    [SerializeField] private int minDropsToSpawn;
    [SerializeField] private int maxDropsToSpawn;


    private void Start() {
      _dropsLeft = totalDrops;
      _dropChance = initialDropChance;
      // Starting the clock one cooldown ahead means the first random roll comes about two
      // cooldowns after Start.
      _lastDecisionTime = Time.time + makeDecisionCooldown;
      _holder.OnGettingHit += () => Activate();
      OnHolderKnockedOut += Activate;
    }


    public override void Activate() {
      if (!_canBeUsed) return;
      if (_isActivated) return;
      if (this == null) return;

      if (_dropsLeft <= 0) return;
      _dropsLeft--;

      // Integer Random.Range excludes its upper bound, so adding 1 makes it inclusive: min 2 and
      // max 4 give 2, 3 or 4 drops.
      var dropsToSpawn = Random.Range(minDropsToSpawn, maxDropsToSpawn + 1);
      StartCoroutine(SpawnDropsWithDelay(dropsToSpawn));

      base.Activate();
      StartCoroutine(DeactivateAfterTime(0));
    }

    private IEnumerator SpawnDropsWithDelay(int dropsToSpawn) {
      for (var i = 0; i < dropsToSpawn; i++) {
        var drop = Instantiate(dropPrefab, transform.position, Random.rotation)
                  .GetComponent<AdditionalSeaUrchinDrop>();
        // Each drop learns its holder so it does not knock back the passenger it came from.
        drop.Holder = _holder;
        yield return new WaitForSeconds(0.1f);
      }
    }

    public override void Deactivate(bool fully = false) {
      if (!_isActivated) return;

      base.Deactivate(fully);
    }

    public override void Update() {
      if (!_canBeUsed) return;
      if (_holder.IsKnockedOut || !_holder.IsInBus) return;

      if (_dropsLeft <= 0) {
        return;
      }

      if (Time.time > _lastDecisionTime + makeDecisionCooldown) {
        _lastDecisionTime = Time.time;

        if (!_isActivated)
          if (Random.value < _dropChance) {
            Activate();
            _dropChance = initialDropChance;
          } else {
            // Each miss raises the odds, clamped to 1: a chance of 0.1 with an increment of 0.05
            // goes 0.15, 0.2 and so on, until a drop resets it.
            _dropChance = Mathf.Clamp01(_dropChance + dropChanceIncrement);
          }
      }

      base.Update();
    }

    private IEnumerator DeactivateAfterTime(float time) {
      yield return new WaitForSeconds(time);
      Deactivate();
    }
  }
}
