/*
 * Rule that raises the ticket price: Apply picks a new cost relative to the current one and writes
 * it into the money manager. ApplyInitial instead records the existing cost without changing it.
 * The rule has no violators and no fines.
 */
using Money;
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Ticket Price Change", order = 0)]
    public class RuleTicketPriceChange : SuddenRule
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private int minTicketPriceIncrease;
        [SerializeField] private int maxTicketPriceIncrease;
        private int _newTicketCost;

        public override void Apply()
        {
            // The range is built on the current price and excludes the upper end. With a cost of
            // 50 and an increase from 5 to 10, the new cost is 55 to 59. Each Apply builds on the
            // price left by the previous one.
            _newTicketCost = Random.Range(moneyManagerSocket.Instance.TicketCost + minTicketPriceIncrease,
                moneyManagerSocket.Instance.TicketCost + maxTicketPriceIncrease);
            moneyManagerSocket.Instance.TicketCost = _newTicketCost;
        }

        /// <summary>
        /// Copies the current price so TryGetNumber can show it without a random change being made.
        /// </summary>
        public void ApplyInitial()
        {
            _newTicketCost = moneyManagerSocket.Instance.TicketCost;
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            return 0;
        }

        public override int GetFineForRuleViolators()
        {
            return 0;
        }

        public override string TryGetNumber()
        {
           return _newTicketCost.ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            return false;
        }
    }
}
