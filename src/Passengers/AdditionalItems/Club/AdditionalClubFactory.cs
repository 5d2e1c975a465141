/*
 * Builds a club from the prefab, parents it under the spawn transform with the configured local
 * pose, sets its holder, and injects the holder's fight and animation components that the club
 * dereferences.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Club
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Club Factory", order = 0)]
    public class AdditionalClubFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalClub createdItem = Instantiate(additionalItemPrefab, 
                spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalClub>();
            
            createdItem.transform.SetParent(spawnLocation);
            
            createdItem.transform.localPosition = customSpawnPosition;
            createdItem.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            
            createdItem.Holder = holder;

            // Must be set before ApplyInitialEffect or Activate run, since both use these
            // references without null checks.
            createdItem.PassengerFightController = holder.GetComponent<PassengerFight>();
            createdItem.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();

            return createdItem;
        }
    }
}
