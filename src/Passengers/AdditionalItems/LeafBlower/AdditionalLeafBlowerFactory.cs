/*
 * Builds a leaf blower under spawnLocation, replaces its pose with customSpawnPosition and
 * customSpawnRotation (Euler degrees) in that parent's space, and sets its Holder.
 */
using UnityEngine;
using PassengerItem = Passengers.Passenger;

namespace Passengers.AdditionalItems.LeafBlower
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional LeafBlower Factory", order = 0)]
    public class AdditionalLeafBlowerFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, PassengerItem holder)
        {
            // The prefab must carry AdditionalLeafBlower; otherwise GetComponent returns null and
            // the next line throws.
            AdditionalLeafBlower item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalLeafBlower>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;

            return item;
        }
    }
}
