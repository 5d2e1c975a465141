/*
 * Fines every passenger in the bus who carries a crab bucket. Apply draws the per-passenger fine,
 * and each query counts the passengers on board at that moment. Asking before Apply yields 0,
 * because the fine field starts at 0.
 */
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule No CrabBuckets")]
    public class RuleNoCrabBuckets : SuddenRule
    {
        [SerializeField] private Passengers.PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;
        
        public override void Apply()
        {
            // The result ranges from minFine to maxFine minus one, scaled by the multiplier and
            // truncated by the int cast: a draw of 11 times 1.5 gives 16.
            _fine = (int)(Random.Range(minFine, maxFine) * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }
        
        
        public override void FillSceneFields()
        {
            
        }

        public override int GetRuleViolatorsAmount()
        {
            // The null guard has to come before AdditionalItemType, so that passengers without an
            // item factory are skipped.
            return passengersManagerSocket.Instance.PassengersInBus.Where(p => p.AdditionalItemsFactory != null && p.AdditionalItemsFactory.AdditionalItemType == Passengers.AdditionalItem.CrabBucket).Count();
        }
        /// <summary>
        /// Three crab bucket carriers at a fine of 16 give 48.
        /// </summary>
        public override int GetFineForRuleViolators() => GetRuleViolatorsAmount() * _fine;
        public override bool IsPassengerRuleViolator(Passengers.Passenger passenger) => passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == Passengers.AdditionalItem.CrabBucket;
        public override string TryGetNumber() => _fine.ToString();
    }
}
