/*
 * ScriptableObject factory that spawns the held sunscreen and parents it to the spawn transform
 * with the configured local offset and rotation. It sets the holder, which the sunscreen's Start
 * needs to subscribe to the hit event.
 */
using Passengers;
using UnityEngine;

namespace Passengers.AdditionalItems.Sunscreen
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Sunscreen Factory", order = 0)]
    public class AdditionalSunscreenFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalSunscreen additionalItem = Instantiate(additionalItemPrefab, spawnLocation.position,
                spawnLocation.rotation).GetComponent<AdditionalSunscreen>();

            additionalItem.transform.SetParent(spawnLocation);
            additionalItem.transform.localPosition = customSpawnPosition;
            additionalItem.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            additionalItem.Holder = holder;

            return additionalItem;
        }
    }
}
