/*
 * A scriptable-object factory that spawns the bag item for a passenger. It instantiates the prefab
 * at the spawn point, parents it there, overrides its local pose with the configured offset and
 * Euler rotation, and assigns the holder.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.BlackHoleBag
{
    [CreateAssetMenu(
        menuName = "Scriptable Objects/Factories/Additional Items/Additional BlackHoleBag Factory",
        order = 0)]
    public class AdditionalBlackHoleBagFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var additionalItemObj = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation);
            // The prefab must carry an AdditionalBlackHoleBag component, or the lines below throw
            // on a null reference.
            var additionalItemScript = additionalItemObj.GetComponent<AdditionalBlackHoleBag>();
            
            additionalItemScript.transform.SetParent(spawnLocation);
            additionalItemScript.transform.localPosition = customSpawnPosition;
            additionalItemScript.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            additionalItemScript.Holder = holder;

            return additionalItemScript;
        }
    }
}
