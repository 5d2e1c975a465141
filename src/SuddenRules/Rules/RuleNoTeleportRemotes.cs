/*
 * Rule asset that fines passengers carrying a teleport remote. Apply must run first, because it
 * sets the per-violator fine that the total and the displayed number both read.
 */
using Passengers;
using System.Linq;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenuAttribute(menuName = "Scriptable Objects/Sudden Rules/Rule No TeleportRemotes", order = 0)]
    public class RuleNoTeleportRemotes : SuddenRule
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private int minFine;
        [SerializeField] private int maxFine;
        private int _fine;

        public override void Apply()
        {
            // When minFine equals maxFine, Random.Range returns minFine, so the fine becomes that
            // value times FinesMultiplier.
            _fine = (int)(Random.Range(minFine, maxFine)
                * suddenRulesManagerSocket.Instance.FinesMultiplier);
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            return passengersManagerSocket.Instance.PassengersInBus.Where((p) => p.AdditionalItemsFactory != null
            && p.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.TeleportRemote).Count();
        }

        public override int GetFineForRuleViolators()
        {
            // The count is taken again here, so the total covers the passengers on board right
            // now. Four violators at 25 give 100.
            return GetRuleViolatorsAmount() * _fine;
        }

        public override string TryGetNumber()
        {
            return _fine.ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            return passenger.AdditionalItemsFactory != null && passenger.AdditionalItemsFactory.AdditionalItemType == AdditionalItem.TeleportRemote;
        }
    }
}
