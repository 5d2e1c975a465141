/*
 * Creates a card under spawnLocation at its pose. Unlike the cash factory, it ignores holder and
 * handler, so nothing is subscribed to the card being taken.
 */
using UnityEngine;

namespace Passengers.Items.Card
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Card Factory")]
    public class CardFactory : PassengerItemsFactory
    {
        public override PassengerItem CreateItem(Transform spawnLocation, Passenger holder,
            System.EventHandler<System.EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<CardUnit>();
            item.transform.SetParent(spawnLocation);
            return item;
        }
    }
}
