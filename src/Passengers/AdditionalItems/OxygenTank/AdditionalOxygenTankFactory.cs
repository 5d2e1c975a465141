/*
 * Builds an oxygen tank under spawnLocation, applies customSpawnPosition and the Euler
 * customSpawnRotation in that parent's space, and sets its Holder.
 */
using UnityEngine;
using PassengerItem = Passengers.Passenger;

namespace Passengers.AdditionalItems.OxygenTank
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional OxygenTank Factory", order = 0)]
    public class AdditionalOxygenTankFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, PassengerItem holder)
        {
            // The prefab must carry AdditionalOxygenTank; otherwise GetComponent returns null and
            // the next line throws.
            AdditionalOxygenTank item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalOxygenTank>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;

            return item;
        }
    }
}
