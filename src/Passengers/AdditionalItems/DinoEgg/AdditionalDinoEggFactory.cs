/*
 * Spawns the dino egg prefab at spawnLocation and parents it there. It applies the asset's local
 * offset and rotation, then assigns the holder. The prefab must carry AdditionalDinoEgg, because
 * the result of GetComponent is used without a null check.
 */
using UnityEngine;


namespace Passengers.AdditionalItems.DinoEgg
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional DinoEgg Factory", order = 0)]
    public class AdditionalDinoEggFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item =
                Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<
                    AdditionalDinoEgg>();

            item.transform.SetParent(spawnLocation);
            // These are set after parenting, so customSpawnPosition and customSpawnRotation are
            // relative to spawnLocation.
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            // Holder is set last, after Instantiate has already run. Any setup on the item that
            // reads the holder must therefore wait until Start.
            item.Holder = holder;

            return item;
        }
    }
}
