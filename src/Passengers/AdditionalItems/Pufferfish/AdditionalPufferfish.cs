/*
 * Sits on a passenger until the holder is hit or knocked out, then Activate swaps it for a drop
 * prefab at the same pose and clears the holder's item factory.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Pufferfish {
  public class AdditionalPufferfish : PassengerAdditionalItem {
    [SerializeField] private GameObject dropPrefab;

    private void Start() {
      _holder.OnGettingHit += () => Activate();
      OnHolderKnockedOut += Activate;
    }


    public override void Activate() {
      if (!_canBeUsed) return;
      if (_isActivated) return;
      if (this == null) return;

      // Destroy is deferred, so the transform can still be read by the Instantiate below.
      Destroy(gameObject);
      Instantiate(dropPrefab, transform.position, transform.rotation);

      base.Activate();
      _holder.AdditionalItemsFactory = null;
    }

    public override void Deactivate(bool fully = false) {
      if (!_isActivated) return;

      base.Deactivate(fully);
    }
  }
}
