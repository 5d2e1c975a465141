/*
 * Breaks one door button chosen at random from those found in the scene, and reports the chosen
 * door's order id as its number. FillSceneFields must run before Apply, and Apply before
 * TryGetNumber.
 */
using System;
using Bus.Doors;
using Passengers;
using UnityEngine;
using Random = System.Random;

namespace SuddenRules.Rules
{
	[CreateAssetMenu(menuName = "Scriptable Objects/Sudden Rules/Rule Door Break")]
	public class RuleDoorBreak : SuddenRule
	{
		private DoorButton[] _doorButtons;

		private DoorButton _chosenDoorButton;

		public override void Apply()
		{
			Random random = new Random();
			// Next's upper bound is exclusive, so any index from 0 to Length - 1 can be chosen. An
			// empty array makes this indexing throw.
			_chosenDoorButton = _doorButtons[random.Next(0, _doorButtons.Length)];
			_chosenDoorButton.Break();
		}

		public override void FillSceneFields()
		{
			_doorButtons = FindObjectsOfType<DoorButton>();
		}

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
			return _chosenDoorButton.OrderId.ToString();
		}
		public override bool IsPassengerRuleViolator(Passenger passenger)
		{
			return false;
		}
	}
}
