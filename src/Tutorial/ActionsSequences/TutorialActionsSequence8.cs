/*
 * Runs the tutorial step that teaches fighting and picking up valuables. After the bus stops, the
 * stop's passengers board with protective flags set. The passenger carrying a valuable item prefab
 * is made aggressive. Once any passenger is in a fight, the doors close and the fight controller
 * gives infinite health and no action acceleration. The opponent is barred from punching until it
 * first takes damage. After someone is knocked out, the fight settings are restored and the
 * valuables dropped at that moment glow until one is taken. Then the bus speeds up.
 */
using Bus;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputAction;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 8")]
    public class TutorialActionsSequence8 : TutorialActionsSequence
    {
        [SerializeField]
        InputActionReference interactAction;
        [SerializeField]
        InputActionReference interactionMainControlAction;
        [SerializeField]
        InputActionReference punchLeftControlAction;
        [SerializeField]
        InputActionReference punchRightControlAction;
        [SerializeField]
        string interactTextKey;
        [SerializeField]
        string fightExplainTextKey;
        [SerializeField]
        string pickupValuableTextKey;
        public override IEnumerator PerformActions()
        {
            BusUnit busUnit = tutorialManagerSocket.Instance.BusUnit;
            yield return new WaitUntil(() => busUnit.IsStopped);

            Bus.Stops.BusStop busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            List<Passengers.Passenger> busStopPassengers = new List<Passengers.Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passengers.Passenger>()));
            // These flags are applied before boarding, so no one can be fought, hit or skip a
            // fight on the way in.
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            busStopPassengers.ForEach(p => p.CantBeHit = true);
            busStopPassengers.ForEach(p => p.CantSkipFight = true);

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));
            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            // The first passenger whose AI holds a valuable pickupable prefab; First throws if no
            // passenger has one. It is forced aggressive and kept in its interaction.
            Passengers.Passenger passengerWithPickupableInteraction = busStopPassengers.First(p => p.GetComponent<Passengers.PassengerAI>().ValuablePickupableItemPrefab != null);
            passengerWithPickupableInteraction.GetComponent<Passengers.PassengerFight>().SetAggressive();
            passengerWithPickupableInteraction.CantCancelInteraction = true;
            // Passengers already ready to fight stay unhittable, and the rest are barred from
            // becoming aggressive.
            busStopPassengers.Where(p => p.GetComponent<Passengers.PassengerFight>().ReadyToFight).ToList().ForEach(p => p.CantBeHit = true);
            busStopPassengers.Where(p => !p.GetComponent<Passengers.PassengerFight>().ReadyToFight).ToList().ForEach(p => p.CantBeAggressive = true);

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));

            busStopPassengers.ForEach(p => p.CantBeHit = false);

            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { interactAction });
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);

            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.InFight));

            // The first live passenger found in a fight is treated as the opponent for the rest of
            // the step.
            Passengers.PassengerFight passengerInFight = busStopPassengers.First(p => p != null && p.InFight).GetComponent<Passengers.PassengerFight>();
            passengerInFight.CanPunch = false;
            // Once a fight has started, the fight lock is lifted for every passenger in the
            // snapshot.
            busStopPassengers.ForEach(p => p.CantBeFought = false);

            Fight.FightController fightController = Object.FindObjectOfType<Fight.FightController>();
            tutorialManagerSocket.Instance.BusUnit.CloseDoors(false, false);
            fightController.SetInfiniteHealth();
            fightController.SetNoActionsAcceleration();
            // The prompt is given left, right, left, right as four separate entries.
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { punchLeftControlAction, punchRightControlAction, punchLeftControlAction, punchRightControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(fightExplainTextKey, false);

            yield return new WaitUntil(() => passengerInFight.TookDamage);
            passengerInFight.CanPunch = true;

            // Infinite health and the acceleration override last only until any live passenger is
            // knocked out.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.IsKnockedOut));
            fightController.UnsetInfiniteHealth();
            fightController.UnsetNoActionsAcceleration();
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { interactionMainControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(pickupValuableTextKey, true);

            // Only valuables that exist right now are collected. Each is stopped by zeroing its
            // velocity, and its first child renderer is made to glow.
            List<Pickupables.ValuablePickupableItem> valuablesDropped = Object.FindObjectsOfType<Pickupables.ValuablePickupableItem>().ToList();
            foreach (Pickupables.ValuablePickupableItem valuableDropped in valuablesDropped)
            {
                valuableDropped.GetComponent<Rigidbody>().velocity = Vector3.zero;
                tutorialManagerSocket.Instance.SetGlowMaterial(valuableDropped.GetComponentInChildren<Renderer>().gameObject);
            }

            // The step finishes when a passenger reports its valuable taken or any collected
            // valuable reports being taken.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.ValuableTaken) || valuablesDropped.Any(v => v.IsTaken));
            tutorialManagerSocket.Instance.HideTutorialPanels();

            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
