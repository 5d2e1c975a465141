/*
 * Builds an AdditionalCrabBucket from the prefab, parents it under the spawn transform, applies
 * the configured local position and Euler rotation, and assigns the holder. It returns the created
 * component and injects no fight or animation controllers.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.CrabBucket
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional CrabBucket Factory", order = 0)]
    public class AdditionalCrabBucketFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalCrabBucket createdItem = Instantiate(additionalItemPrefab, 
                spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalCrabBucket>();
            
            createdItem.transform.SetParent(spawnLocation);
            
            createdItem.transform.localPosition = customSpawnPosition;
            createdItem.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            
            createdItem.Holder = holder;

            return createdItem;
        }
    }
}
