/*
 * ScriptableObject factory that spawns the held spear at the spawn transform and parents it there
 * with the configured local offset and rotation. It wires the holder and the holder's
 * PassengerAnimations right after Instantiate, before the spear's Start runs, since Start
 * subscribes to the holder's hit event.
 */
using Passengers;
using Passengers.AdditionalItems.Torch;
using UnityEngine;

namespace Passengers.AdditionalItems.Spear
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Spear Factory", order = 0)]
    public class AdditionalSpearFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalSpear additionalTorch = Instantiate(additionalItemPrefab, spawnLocation.position,
                spawnLocation.rotation).GetComponent<AdditionalSpear>();

            additionalTorch.transform.SetParent(spawnLocation);
            additionalTorch.transform.localPosition = customSpawnPosition;
            additionalTorch.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            additionalTorch.Holder = holder;
            additionalTorch.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();
            return additionalTorch;
        }
    }
}
