/*
 * Creates cash under spawnLocation with randomly generated bills and subscribes the given handler
 * to its ItemTaken event.
 */
using Money;
using UnityEngine;

namespace Passengers.Items.Cash
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Cash Factory")]
    public class CashFactory : PassengerItemsFactory
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;

        public override PassengerItem CreateItem(Transform spawnLocation, Passenger holder, System.EventHandler<System.EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation.position, spawnLocation.rotation).GetComponent<CashUnit>();
            item.transform.SetParent(spawnLocation);
            item.Bills = GenerateRandomBills(holder.AlwaysWithChange);
            item.ItemTaken += handler;
            return item;
        }

        public Bill[] GenerateRandomBills(bool alwaysWithChange = false)
        {
            var ticketCost = moneyManagerSocket.Instance.TicketCost;
            // The amount runs from the ticket cost (or two above it when the holder always needs
            // change) up to twenty above it. With TicketCost 5, the lower bound is 5 or 7 and the
            // upper is 25.
            var valueToGenerate =
                Random.Range(alwaysWithChange ? ticketCost + 2 : ticketCost, ticketCost + 20);
            // The second argument is true only when the amount equals the ticket cost, which
            // cannot happen with alwaysWithChange.
            return moneyManagerSocket.Instance.GetBillsFromAmount(valueToGenerate, valueToGenerate <= ticketCost)
                .ToArray();
        }
    }
}
