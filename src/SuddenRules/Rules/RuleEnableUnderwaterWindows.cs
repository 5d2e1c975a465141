/*
 * Turns on the bus's breakable and underwater windows when the rule is applied. No passenger ever
 * counts as a violator, so the count and the fine both stay at zero.
 */
using Bus;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Enable Underwater Windows")]
    public class RuleEnableUnderwaterWindows : SuddenRule
    {
        [SerializeField] private Balance.BalanceManagerSocket balanceManagerSocket;
        
        public override void Apply()
        {
            // Each line searches the scene for a BusUnit, so both need one to be loaded; with
            // none, FindObjectOfType returns null and the assignment throws.
            FindObjectOfType<BusUnit>().EnableBreakableWindows = true;
            FindObjectOfType<BusUnit>().EnableUnderwaterWindows = true;
        }
        
        public override void FillSceneFields()
        {
            
        }
        
        public override int GetRuleViolatorsAmount() => 0;
        public override int GetFineForRuleViolators() => 0;
        public override string TryGetNumber() => "";
        public override bool IsPassengerRuleViolator(Passengers.Passenger passenger) => false;
    }
}
