/*
 * Fines every passenger in the bus whose age group is Older and whose sex is female. Apply draws
 * the per-passenger fine, and each query counts the passengers currently on board. Without Apply,
 * the fine is 0.
 */
using System.Linq;
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No Grandmas")]
    public class RuleNoGrandmas : SuddenRule
    {
        [SerializeField] private Passengers.PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;
        
        public override void Apply()
        {
            // maxFine is excluded from the int draw. The multiplied value is cut down to an int,
            // so a draw of 5 with a 1.5 multiplier gives 7.
            _fine = (int)(Random.Range(minFine, maxFine) * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }
        
        public override void FillSceneFields()
        {
            
        }

        public override int GetRuleViolatorsAmount()
        {
            return passengersManagerSocket.Instance.PassengersInBus.Where(p => p.AgeGroup == AgeGroups.Older && p.Sex == Sex.Female).Count();
        }
        public override int GetFineForRuleViolators() => GetRuleViolatorsAmount() * _fine;

        /// <summary>
        /// This has to agree with the filter in GetRuleViolatorsAmount, so that the passengers it
        /// flags match the ones that are fined.
        /// </summary>
        public override bool IsPassengerRuleViolator(Passengers.Passenger passenger) => passenger.AgeGroup == AgeGroups.Older && passenger.Sex == Sex.Female;
        public override string TryGetNumber() => _fine.ToString();
    }
}
