using System;
using UnityEngine;

namespace Passengers.Items
{
    /// <summary>
    /// Creates a passenger's payment item at the given spawn point. The handler, if given, is
    /// subscribed to the item's ItemTaken.
    /// </summary>
    public abstract class PassengerItemsFactory : ScriptableObject
    {
        [SerializeField] protected GameObject itemPrefab;

        public abstract PassengerItem CreateItem(Transform spawnLocation, Passenger holder,
            EventHandler<EventArgs> handler = null);
    }
}
