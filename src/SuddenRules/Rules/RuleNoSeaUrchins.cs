/*
 * Defines a rule asset that fines each passenger on the bus who carries a sea urchin item. Apply
 * rolls the fine per violator once, and the violator count and the total are worked out again from
 * the bus contents on every call.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No SeaUrchins", order = 0)]
    public class RuleNoSeaUrchins : SuddenRule
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;

        public override void Apply()
        {
            // Unity's integer Random.Range leaves out maxFine, so with 10 and 20 the roll is 10 to
            // 19. A roll of 13 times a multiplier of 1.5 gives 19.5, which the cast cuts down to
            // 19.
            _fine = (int)(Random.Range(minFine, maxFine)
                * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.SeaUrchin).Count();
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
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.SeaUrchin;
        }
    }
}
