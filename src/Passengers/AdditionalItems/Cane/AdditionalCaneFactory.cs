/*
 * Builds a cane from the prefab, attaches it under the given spawn transform with the configured
 * local pose, and wires it to its holder. It also fetches the holder's PassengerFight and
 * PassengerAnimations components, which the cane dereferences in ApplyInitialEffect and Activate.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Cane
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Cane Factory", order = 0)]
    public class AdditionalCaneFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalCane createdItem = Instantiate(additionalItemPrefab, 
                spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalCane>();
            
            // Parenting happens before the local pose is set, so customSpawnPosition and
            // customSpawnRotation are relative to spawnLocation.
            createdItem.transform.SetParent(spawnLocation);
            
            createdItem.transform.localPosition = customSpawnPosition;
            createdItem.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            
            createdItem.Holder = holder;

            createdItem.PassengerFightController = holder.GetComponent<PassengerFight>();
            createdItem.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();

            return createdItem;
        }
    }
}
