/*
 * Raises the sandy chance by a random percentage when the rule is applied, and remembers the value
 * so it can be displayed. No passenger counts as a violator, so the rule never imposes a fine.
 */
using System;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenuAttribute(menuName = "Scriptable Objects/Sudden Rules/Rule More Sandy")]
    public class RuleMoreSandy : SuddenRule
    {
        [SerializeField] private Balance.BalanceManagerSocket balanceManagerSocket;
        [SerializeField] private float minPercentageChange;
        [SerializeField] private float maxPercentageChange;
        private float _newPercentage;
        
        public override void Apply()
        {
            // The draw falls between the two bounds and may equal either one. It is stored before
            // it is passed to the balance manager, so the number displayed matches what was
            // applied.
            _newPercentage = UnityEngine.Random.Range(minPercentageChange, maxPercentageChange);
            balanceManagerSocket.Instance.IncreaseSandyChanceByPercentage(_newPercentage);
        }

        public override void FillSceneFields()
        {
            
        }

        public override int GetRuleViolatorsAmount() => 0;
        public override int GetFineForRuleViolators() => 0;
        /// <summary>
        /// The value times 100, rounded half to even: a draw of 0.3 shows 30. Before Apply it shows
        /// 0.
        /// </summary>
        public override string TryGetNumber() => Math.Round(_newPercentage *  100).ToString();
        public override bool IsPassengerRuleViolator(Passengers.Passenger passenger) => false;
    }
}
