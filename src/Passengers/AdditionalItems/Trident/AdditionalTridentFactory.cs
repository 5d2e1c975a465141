/*
 * Builds a trident from the prefab, parents it under spawnLocation with the configured local
 * offset and Euler rotation, and assigns the holder. The holder's PassengerAnimations is handed
 * over too, because the trident's Activate calls AdditionalAttack on it without a null check.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Trident
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Trident Factory")]
    public class AdditionalTridentFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation)
                .GetComponent<AdditionalTrident>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;
            item.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();
            return item;
        }
    }
}
