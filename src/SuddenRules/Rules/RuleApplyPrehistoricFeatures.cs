/*
 * Forwards the flies chance and the dinosaur threshold to the balance manager when the rule is
 * applied. It then switches on the dinosaur flags of the scene's route controller and discontent
 * bar. It reports no violators or fine and flags no passenger.
 */
using Balance;
using Bus;
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
	[CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Apply Prehistoric Features")]
	public class RuleApplyPrehistoricFeatures : SuddenRule
	{
		[SerializeField]
		private BalanceManagerSocket balanceManagerSocket;

		[SerializeField]
		private float passengersFliesChance;

		[SerializeField]
		private float dinosaurThreshold;

		public override void Apply()
		{
			balanceManagerSocket.Instance.ApplyPrehistoricFeatures(passengersFliesChance, dinosaurThreshold);
			// Both scene lookups happen at apply time, so each object must exist then or the
			// assignment throws.
			FindObjectOfType<RouteController>().HasDinosaur = true;
			FindObjectOfType<DiscontentBar>().HasDinosaurThreshold = true;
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
