/*
 * Contract for sudden rules: preparing a random rule, counting violators and their total fine,
 * testing one passenger, and an event Passenger listens to after each rule.
 */
using System;
using Passengers;
using SuddenRules.Rules;

namespace SuddenRules
{
    public interface ISuddenRulesManager
    {
        void PrepareApplyRandomRule();
        int GetTotalRuleViolatorsAmount();
        int GetTotalFineForRuleViolators();
        bool IsPassengerRuleViolator(Passenger passenger);
        event Action OnSuddenRuleApplied;
        float FinesMultiplier { get; }
        SuddenRule LastAppliedRule { get; }
    }
}
