/*
 * Builds a mouthwash item under spawnLocation at the custom local pose, sets its Holder, and hands
 * it the holder's fight, animation, AI and particle components.
 */
using UnityEngine;
using PassengerItem = Passengers.Passenger;

namespace Passengers.AdditionalItems.Mouthwash
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Mouthwash Factory", order = 0)]
    public class AdditionalMouthwashFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, PassengerItem holder)
        {
            AdditionalMouthwash item = Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<AdditionalMouthwash>();
            item.transform.SetParent(spawnLocation);
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);
            item.Holder = holder;
            // GetComponent returns null for any component the holder lacks, and the item would
            // then throw when drinking or passing out.
            item.PassengerFightController = holder.GetComponent<PassengerFight>();
            item.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();
            item.PassengerAIController = holder.GetComponent<PassengerAI>();
            item.PassengerParticlesController = holder.GetComponent<PassengerParticles>();

            return item;
        }
    }
}
