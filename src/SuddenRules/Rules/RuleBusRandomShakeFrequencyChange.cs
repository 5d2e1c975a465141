/*
 * Raises the bus random-shake frequency by a percentage drawn when the rule is applied, and keeps
 * the drawn value so the rule can show it as a whole number. It reports no violators or fine.
 */
using System;
using Balance;
using Passengers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SuddenRules.Rules
{
	[CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Bus Random Shake Frequency Change")]
	public class RuleBusRandomShakeFrequencyChange : SuddenRule
	{
		[SerializeField]
		private BalanceManagerSocket balanceManagerSocket;

		[SerializeField]
		private float minPercentageChange;

		[SerializeField]
		private float maxPercentageChange;

		private float _newPercentage;

		public override void Apply()
		{
			// Unity's float Random.Range can return either bound.
			_newPercentage = Random.Range(minPercentageChange, maxPercentageChange);
			balanceManagerSocket.Instance.IncreaseBusRandomShakeFrequencyByPercentage(_newPercentage);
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
			// Scales the fraction to a percent and rounds to even, e.g. 0.125 gives 12.5, which
			// becomes "12". Called before Apply, it gives "0".
			return Math.Round(_newPercentage * 100f).ToString();
		}
		public override bool IsPassengerRuleViolator(Passenger passenger)
		{
			return false;
		}
	}
}
