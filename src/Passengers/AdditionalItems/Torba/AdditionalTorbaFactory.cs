/*
 * ScriptableObject factory that spawns the held bag and parents it to the spawn transform with the
 * configured local offset and rotation. It hands the bag the holder together with the holder's
 * PassengerFight and PassengerAnimations, which ApplyInitialEffect and Activate use without null
 * checks.
 */
using Passengers;
using UnityEngine;

namespace Passengers.AdditionalItems.Torba
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Additional Items/Additional Torba Factory", order = 0)]
    public class AdditionalTorbaFactory : PassengerAdditionalItemsFactory
    {
        public override PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder)
        {
            AdditionalTorba additionalTorba = Instantiate(additionalItemPrefab, spawnLocation.position, 
                spawnLocation.rotation).GetComponent<AdditionalTorba>();

            additionalTorba.transform.SetParent(spawnLocation);
            additionalTorba.transform.localPosition = customSpawnPosition;
            additionalTorba.transform.localRotation = Quaternion.Euler(customSpawnRotation);

            additionalTorba.Holder = holder;
            additionalTorba.PassengerFightController = holder.GetComponent<PassengerFight>();
            additionalTorba.PassengerAnimationsController = holder.GetComponent<PassengerAnimations>();

            return additionalTorba;
        }
    }
}
