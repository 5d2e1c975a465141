/*
 * A scriptable-object factory that spawns the noisy item for a passenger. It instantiates the
 * prefab at the spawn point, parents it there, applies the configured local offset and Euler
 * rotation, and assigns the holder. It also hands over the holder's PassengerFight, which
 * ApplyInitialEffect needs.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Baby
{
    [CreateAssetMenu(
        menuName = "Scriptable Objects/Factories/Additional Items/Additional Baby Factory", 
        order = 0)]
    public class AdditionalBabyFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var additionalItemObj = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation);
            var additionalItemScript = additionalItemObj.GetComponent<AdditionalBaby>();
            
            additionalItemScript.transform.SetParent(spawnLocation);
            additionalItemScript.transform.localPosition = customSpawnPosition;
            additionalItemScript.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            additionalItemScript.Holder = holder;
            // If the holder lacks a PassengerFight, the item receives null and its stat changes
            // fail later.
            additionalItemScript.PassengerFightController = holder.GetComponent<PassengerFight>();

            return additionalItemScript;
        }
    }
}
