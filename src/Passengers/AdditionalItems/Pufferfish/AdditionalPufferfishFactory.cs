/*
 * Builds a pufferfish item for a passenger: it instantiates the prefab, parents it to the spawn
 * point, applies the configured local offset and Euler rotation, then assigns the holder.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Pufferfish {
  [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Pufferfish Factory",
      order = 0)]
  public class AdditionalPufferfishFactory : PassengerAdditionalItemsFactory {
    public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder) {
      // The prefab must carry an AdditionalPufferfish component.
      var obj = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation)
         .GetComponent<AdditionalPufferfish>();

      obj.transform.SetParent(spawnLocation);
      obj.transform.localPosition = customSpawnPosition;
      obj.transform.localRotation = Quaternion.Euler(customSpawnRotation);

      obj.Holder = holder;

      return obj;
    }
  }
}
