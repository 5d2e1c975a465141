/*
 * Creates ticket pack items, each with an amount strategy picked at random. Ticket packs never
 * sell out or level up. A TicketRoll assigned through the setter goes to items created afterwards
 * and to the most recently created item.
 */
using System;
using UnityEngine;

namespace Handing.Shop.SellableItems.Tickets
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable Tickets Factory", order = 0)]
    public class SellableTicketsFactory : SellableItemsFactory
    {
        private SellableTickets _cachedItem;
        private global::Tickets.TicketRoll _ticketRoll;

        [SerializeField] private SellableAmountStrategy[] ticketsStrategies;

        public global::Tickets.TicketRoll TicketRoll
        {
            set
            {
                _ticketRoll = value;
                if (_cachedItem != null)
                {
                    _cachedItem.TicketRoll = _ticketRoll;
                }
            }
        }

        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => false;

        public override SellableItem CreateItem(Transform spawnLocation, EventHandler<EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableTickets>();
            item.transform.SetParent(spawnLocation);
            item.ItemTaken += handler;
            item.TicketRoll = _ticketRoll;
            // Random.Range with int arguments excludes the upper bound, so three strategies give
            // index 0, 1 or 2. An empty array gives 0, and the indexing throws.
            item.AmountStrategy = ticketsStrategies[UnityEngine.Random.Range(0, ticketsStrategies.Length)];

            _cachedItem = item;
            
            return item;
        }

        public override void ResetLevel()
        {
        }

        public override void UnsellItem()
        {
        }
    }
}
