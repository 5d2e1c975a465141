/*
 * Asset that spawns the feed-bag item under a passenger's spawn point and links it to that
 * passenger as its holder.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.AnimalFeedBag
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional AnimalFeedBag Factory", order = 0)]
    public class AdditionalAnimalFeedBagFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalAnimalFeedBag item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalAnimalFeedBag>();
            // The custom local position and rotation below replace the transform inherited from
            // spawnLocation, so the prefab's offset comes only from the factory's settings.
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            item.Holder = holder;
            return item;
        }
    }
}
