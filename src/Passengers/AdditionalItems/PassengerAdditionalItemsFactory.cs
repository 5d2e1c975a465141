/*
 * ScriptableObject asset holding a prefab, a local spawn offset, a rotation in Euler degrees and
 * an item type. Concrete factories use these to build an item and attach it to a passenger.
 */
using UnityEngine;

namespace Passengers.AdditionalItems
{
    public abstract class PassengerAdditionalItemsFactory : ScriptableObject
    {
        [SerializeField] protected GameObject additionalItemPrefab;
        [SerializeField] protected Vector3 customSpawnPosition;
        [SerializeField] protected Vector3 customSpawnRotation;

        public abstract PassengerAdditionalItem CreateItem(Transform spawnLocation, Passenger holder);
        

        [SerializeField] protected AdditionalItem additionalItemType;

        public AdditionalItem AdditionalItemType => additionalItemType;
    }
}
