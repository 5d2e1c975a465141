/*
 * Rule asset that bans toxic flowers. It rolls one fine on Apply, then counts matching passengers
 * in the bus each time the count, the total or a single passenger is checked.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenuAttribute(menuName = "Scriptable Objects/Sudden Rules/Rule No ToxicFlowers", order = 0)]
    public class RuleNoToxicFlowers : SuddenRule
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;

        public override void Apply()
        {
            // The multiplier is read only here, so a later change to FinesMultiplier has no effect
            // on this rule until Apply runs again.
            _fine = (int)(Random.Range(minFine, maxFine)
                * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.ToxicFlower).Count();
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
            // This repeats the filter in GetRuleViolatorsAmount. Keep both in step, or the check
            // for a single passenger and the totals will disagree.
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.ToxicFlower;
        }
    }
}
