/*
 * A scriptable-object factory that spawns the carried item for a passenger. It instantiates the
 * prefab at the spawn point and parents it there. It then overrides the local pose with the
 * configured offset and Euler rotation and assigns the holder.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Baban
{
    [CreateAssetMenu(
        menuName = "Scriptable Objects/Factories/Additional Items/Additional Baban Factory",
        order = 0)]
    public class AdditionalBabanFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var additionalItemObj = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation);
            // The prefab must carry an AdditionalBaban component, or the lines below throw on a
            // null reference.
            var additionalItemScript = additionalItemObj.GetComponent<AdditionalBaban>();
            
            additionalItemScript.transform.SetParent(spawnLocation);
            additionalItemScript.transform.localPosition = customSpawnPosition;
            additionalItemScript.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            additionalItemScript.Holder = holder;

            return additionalItemScript;
        }
    }
}
