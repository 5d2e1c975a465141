/*
 * ScriptableObject factory that spawns the torch prefab, takes its AdditionalTorch component,
 * parents it to the spawn transform with the configured local offset and rotation, and sets its
 * holder.
 */
using Passengers;
using UnityEngine;

namespace Passengers.AdditionalItems.Torch
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Torch Factory", order = 0)]
    public class AdditionalTorchFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalTorch additionalTorch = Instantiate(additionalItemPrefab, spawnLocation.position,
                spawnLocation.rotation).GetComponent<AdditionalTorch>();

            additionalTorch.transform.SetParent(spawnLocation);
            additionalTorch.transform.localPosition = customSpawnPosition;
            additionalTorch.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            // Only the holder is wired here; no other controllers from the holder are passed in.
            additionalTorch.Holder = holder;
            return additionalTorch;
        }
    }
}
