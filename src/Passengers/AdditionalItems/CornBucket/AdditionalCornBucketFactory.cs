/*
 * Builds a bucket from the prefab, parents it under the spawn transform, applies the configured
 * local position and rotation, and sets its holder. No fight or animation controllers are
 * injected.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.CornBucket
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional CornBucket Factory", order = 0)]
    public class AdditionalCornBucketFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalCornBucket createdItem = Instantiate(additionalItemPrefab, 
                spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalCornBucket>();
            
            createdItem.transform.SetParent(spawnLocation);
            
            createdItem.transform.localPosition = customSpawnPosition;
            createdItem.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            
            createdItem.Holder = holder;

            return createdItem;
        }
    }
}
