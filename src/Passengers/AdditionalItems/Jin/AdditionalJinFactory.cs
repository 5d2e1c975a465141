/*
 * Spawns the Jin item prefab under spawnLocation with the asset's local pose and assigns the
 * holder. It then passes in four of the holder's components: fight, animations, AI and particles.
 * The prefab must carry AdditionalJin, and the holder is expected to have each component. Missing
 * ones are passed on as null.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Jin
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Jin Factory",
        order = 0)]
    public class AdditionalJinFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            var item =
                Instantiate(additionalItemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<
                    AdditionalJin>();

            item.transform.SetParent(spawnLocation);
            // The local pose is set after parenting, so it is relative to spawnLocation.
            item.transform.localPosition = customSpawnPosition;
            item.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            item.Holder = holder;
            item.PassengerFightController = holder.GetComponent<PassengerFight>();
            item.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();
            item.PassengerAIController = holder.GetComponent<PassengerAI>();
            item.PassengerParticlesController = holder.GetComponent<PassengerParticles>();

            return item;
        }
    }
}
