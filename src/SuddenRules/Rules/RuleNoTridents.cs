/*
 * Rule asset that fines each passenger holding a trident. The per-head fine is set once by Apply,
 * while the violator count is read fresh from the bus on every call.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No Tridents", order = 0)]
    public class RuleNoTridents : SuddenRule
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
            // An empty bus gives a count of 0, so GetFineForRuleViolators then returns 0 whatever
            // the fine is.
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.Trident).Count();
        }

        public override int GetFineForRuleViolators()
        {
            return GetRuleViolatorsAmount() * _fine;
        }

        public override string TryGetNumber()
        {
            // Shows only the per-violator fine, not the total. Before Apply it reads "0".
            return _fine.ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.Trident;
        }
    }
}
