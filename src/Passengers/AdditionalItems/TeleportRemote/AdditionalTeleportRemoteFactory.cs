/*
 * ScriptableObject factory that spawns the held teleport remote and parents it to the spawn
 * transform with the configured local offset and rotation. It hands the remote the holder plus the
 * holder's PassengerAI and PassengerParticles, which the teleport coroutine calls without null
 * checks.
 */
using Passengers;
using UnityEngine;

namespace Passengers.AdditionalItems.TeleportRemote
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional TeleportRemote Factory", order = 0)]
    public class AdditionalTeleportRemoteFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalTeleportRemote additionalTeleportRemote = Instantiate(additionalItemPrefab, spawnLocation.position, 
                spawnLocation.rotation).GetComponent<AdditionalTeleportRemote>();

            additionalTeleportRemote.transform.SetParent(spawnLocation);
            additionalTeleportRemote.transform.localPosition = customSpawnPosition;
            additionalTeleportRemote.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            additionalTeleportRemote.Holder = holder;
            // Both components are read from the holder's own GameObject, not from its children.
            additionalTeleportRemote.AiController = holder.GetComponent<PassengerAI>();
            additionalTeleportRemote.ParticlesController = holder.GetComponent<PassengerParticles>();

            return additionalTeleportRemote;
        }
    }
}
