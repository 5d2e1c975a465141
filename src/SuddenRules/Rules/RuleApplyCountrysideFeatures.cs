/*
 * Forwards five values to the balance manager when the rule is applied: the stinky chance, the hit
 * percentage, the knockout time and an interval range. It then turns on random shakes for the bus
 * in the scene. It reports no violators or fine and flags no passenger.
 */
using Balance;
using Bus;
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
	[CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Apply Countryside Features")]
	public class RuleApplyCountrysideFeatures : SuddenRule
	{
		[SerializeField]
		private BalanceManagerSocket balanceManagerSocket;

		[SerializeField]
		private float passengersStinkyChance;

		[SerializeField]
		private float passengersPercentageHit;

		[SerializeField]
		private float passengersKnockoutTime;

		[SerializeField]
		private float minInterval;

		[SerializeField]
		private float maxInterval;

		public override void Apply()
		{
			balanceManagerSocket.Instance.ApplyCountrysideFeatures(passengersStinkyChance, passengersPercentageHit, passengersKnockoutTime, minInterval, maxInterval);
			// FindObjectOfType searches the loaded scene at apply time, so a BusUnit must exist
			// then or setting the property throws.
			FindObjectOfType<BusUnit>().EnableRandomShakes = true;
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
