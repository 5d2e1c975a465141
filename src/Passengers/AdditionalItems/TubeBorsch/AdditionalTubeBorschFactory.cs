/*
 * Builds a borsch tube from the prefab, parents it under spawnLocation with the configured local
 * offset and Euler rotation, and assigns the holder, whose events the tube subscribes to in Start.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.TubeBorsch
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional TubeBorsch Factory")]
    public class AdditionalTubeBorschFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation)
                .GetComponent<AdditionalTubeBorsch>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;
            return item;
        }
    }
}
