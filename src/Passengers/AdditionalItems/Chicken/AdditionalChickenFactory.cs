/*
 * Builds a chicken from the prefab, parents it under the spawn transform with the configured local
 * pose, and sets its holder. No extra controllers are injected, because the chicken only uses the
 * holder's events.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Chicken
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Chicken Factory", order = 0)]
    public class AdditionalChickenFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalChicken createdItem = Instantiate(additionalItemPrefab, 
                spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalChicken>();
            
            createdItem.transform.SetParent(spawnLocation);
            
            createdItem.transform.localPosition = customSpawnPosition;
            createdItem.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            
            createdItem.Holder = holder;

            return createdItem;
        }
    }
}
