/*
 * Rule asset that fines passengers holding a speaker. The fine per offender is fixed when Apply
 * runs and is multiplied by the live count of matching passengers whenever the total is requested.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No Speakers", order = 0)]
    public class RuleNoSpeakers : SuddenRule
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
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.Speaker).Count();
        }

        public override int GetFineForRuleViolators()
        {
            // Until Apply has run, _fine is still 0, so this total and TryGetNumber both report 0.
            // Three speakers at a fine of 19 give 57.
            return GetRuleViolatorsAmount() * _fine;
        }

        public override string TryGetNumber()
        {
            return _fine.ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            // The null check short-circuits, so a passenger without an item factory is never a
            // violator.
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.Speaker;
        }
    }
}
