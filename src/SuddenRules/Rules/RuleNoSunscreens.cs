/*
 * Rule asset that bans sunscreen on the bus. It stores one randomly rolled, multiplier-scaled fine
 * when applied and charges it once for each passenger whose extra item is a sunscreen.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No Sunscreens", order = 0)]
    public class RuleNoSunscreens : SuddenRule
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;

        public override void Apply()
        {
            _fine = (int)(Random.Range(minFine, maxFine)
                * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            // This runs against PassengersInBus on each call, so the count follows boarding and
            // leaving. Passengers whose AdditionalItemsFactory is null are skipped before their
            // item type is read.
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.Sunscreen).Count();
        }

        public override int GetFineForRuleViolators()
        {
            return GetRuleViolatorsAmount() * _fine;
        }

        public override string TryGetNumber()
        {
            return _fine.ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            // Uses the same test as the count above, so a change to one must be made in the other.
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.Sunscreen;
        }
    }
}
