/*
 * A scriptable-object factory that spawns the drink item for a passenger. It instantiates the
 * prefab at the spawn point, parents it there, applies the configured local offset and Euler
 * rotation, and assigns the holder. It also passes the holder's PassengerFight and
 * PassengerAnimations, which the item uses on every drink.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Beer
{
    [CreateAssetMenu(
        menuName = "Scriptable Objects/Factories/Additional Items/Additional Beer Factory", 
        order = 0)]
    public class AdditionalBeerFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var additionalItemObj = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation);
            var additionalItemScript = additionalItemObj.GetComponent<AdditionalBeer>();
            
            additionalItemScript.transform.SetParent(spawnLocation);
            additionalItemScript.transform.localPosition = customSpawnPosition;
            additionalItemScript.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            additionalItemScript.Holder = holder;
            // Both controllers are read from the holder's own object. If one is missing, the item
            // gets null and fails when it first applies effects.
            additionalItemScript.PassengerFightController = holder.GetComponent<PassengerFight>();
            additionalItemScript.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();

            return additionalItemScript;
        }
    }
}
