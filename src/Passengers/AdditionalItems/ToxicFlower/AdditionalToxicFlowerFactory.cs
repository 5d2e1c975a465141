/*
 * Builds a toxic flower from the prefab, parents it under spawnLocation with the configured local
 * offset and Euler rotation, and assigns the holder before returning. The holder must be set here
 * because the flower's Start subscribes to the holder's events.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.ToxicFlower
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional ToxicFlower Factory")]
    public class AdditionalToxicFlowerFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation)
                .GetComponent<AdditionalToxicFlower>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;
            return item;
        }
    }
}
