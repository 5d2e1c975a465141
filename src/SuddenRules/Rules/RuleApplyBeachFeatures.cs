/*
 * Forwards this asset's two passenger chances, sandy and wet, to the balance manager when the rule
 * is applied. The rule has no scene fields to fill, reports no violators or fine, and flags no
 * passenger.
 */
using Balance;
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
	[CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Apply Beach Features")]
	public class RuleApplyBeachFeatures : SuddenRule
	{
		[SerializeField]
		private BalanceManagerSocket balanceManagerSocket;

		[SerializeField]
		private float passengersSandyChance;

		[SerializeField]
		private float passengersWetChance;

		public override void Apply()
		{
			// The socket's Instance must already be set when the rule is applied, or this call
			// throws.
			balanceManagerSocket.Instance.ApplyBeachFeatures(passengersSandyChance, passengersWetChance);
		}

		public override void FillSceneFields() { }

		public override int GetRuleViolatorsAmount()
		{
			return 0;
		}

		public override int GetFineForRuleViolators()
		{
			return 0;
		}

		public override string TryGetNumber()
		{
			return "";
		}
		public override bool IsPassengerRuleViolator(Passenger passenger)
		{
			return false;
		}
	}
}
