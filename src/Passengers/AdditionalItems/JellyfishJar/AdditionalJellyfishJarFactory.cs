/*
 * Spawns the jellyfish jar prefab under spawnLocation, applies the asset's local offset and
 * rotation, and assigns the holder. The prefab must carry AdditionalJellyfishJar, since
 * GetComponent's result is not checked.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.JellyfishJar
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional JellyfishJar Factory",
        order = 0)]
    public class AdditionalJellyfishJarFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item =
                Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<
                    AdditionalJellyfishJar>();

            item.transform.SetParent(spawnLocation);
            // The local pose is set after parenting, so it is relative to spawnLocation.
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            item.Holder = holder;

            return item;
        }
    }
}
