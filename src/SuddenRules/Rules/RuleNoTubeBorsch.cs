/*
 * Rule asset that bans tube borsch. Apply fixes a scaled random fine, and the violator count, the
 * total fine and the check for a single passenger all test the passenger's extra item type.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No TubeBorsch", order = 0)]
    public class RuleNoTubeBorsch : SuddenRule
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;

        public override void Apply()
        {
            // The upper bound is exclusive. With min 5, max 8 and a multiplier of 2, the possible
            // fines are 10, 12 and 14.
            _fine = (int)(Random.Range(minFine, maxFine)
                * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.TubeBorsch).Count();
        }

        public override int GetFineForRuleViolators()
        {
            return GetRuleViolatorsAmount() * _fine;
        }

        public override string TryGetNumber()
        {
            // This is the per-violator amount that SuddenRule.TryGetNumberString wraps in its
            // custom text.
            return _fine.ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.TubeBorsch;
        }
    }
}
