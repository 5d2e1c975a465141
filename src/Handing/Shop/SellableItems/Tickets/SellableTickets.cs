/*
 * Ticket pack item whose size comes from its amount strategy. That amount is the only number on
 * its info tag, and buying adds it to the injected TicketRoll, which must be set before Apply
 * runs.
 */
namespace Handing.Shop.SellableItems.Tickets
{
    public class SellableTickets : AmountItem
    {
        private global::Tickets.TicketRoll _ticketRoll;

        public global::Tickets.TicketRoll TicketRoll
        {
            set => _ticketRoll = value;
        }

        protected override void OnStrategySet()
        {
            base.OnStrategySet();

            InitializeNumbersToInfoTag(new float[]{amountStrategy.Amount});
        }

        public override void Apply()
        {
            _ticketRoll.AddTickets(amountStrategy.Amount);
        }
    }
}
