/*
 * Builds a pickles jar under spawnLocation, overrides its pose with customSpawnPosition and the
 * Euler customSpawnRotation in that parent's space, and sets its Holder.
 */
using UnityEngine;
using PassengerItem = Passengers.Passenger;

namespace Passengers.AdditionalItems.PicklesJar
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional PicklesJar Factory", order = 0)]
    public class AdditionalPicklesJarFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, PassengerItem holder)
        {
            // The prefab must carry AdditionalPicklesJar; otherwise GetComponent returns null and
            // the next line throws.
            AdditionalPicklesJar item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalPicklesJar>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;

            return item;
        }
    }
}
