/*
 * Spawns the guitar prefab under spawnLocation with the asset's local pose and assigns the holder.
 * It also passes in the holder's PassengerAnimations, which AdditionalGuitar calls in Activate and
 * Deactivate without a null check.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Guitar
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Guitar Factory", order = 0)]
    public class AdditionalGuitarFactory: PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalGuitar>();
            
            item.transform.SetParent(spawnLocation);
            // The local pose is set after parenting, so it is relative to spawnLocation.
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            
            item.Holder = holder;
            // The holder must have a PassengerAnimations component, or later play and stop calls
            // fail.
            item.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();

            return item;
        }
    }
}
