/*
 * Runs a tutorial step as a coroutine that teaches checking a travel pass and handing out a
 * ticket. It waits for the bus to stop at the configured stop and boards that stop's passengers
 * with aggression, fighting and cancelling disabled. Each later stage waits with a WaitUntil on
 * passenger or hand state, then swaps the prompt text, the input icons and the glowing objects, so
 * the prompts follow the player's own progress. A per-frame loop then reports progress until every
 * remaining passenger holds a ticket, and finally hides the panels and speeds the bus up.
 */
using Bus.Stops;
using Passengers;
using Passengers.Items.TravelPass;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tickets;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 4", order = 0)]
    public class TutorialActionsSequence4 : TutorialActionsSequence
    {
        [SerializeField] private InputActionReference interactAction;
        [SerializeField] private InputActionReference interactionMainControlAction;
        [SerializeField] private string interactTextKey;
        [SerializeField] private string checkTravelPassTextKey;
        [SerializeField] private string giveTicketTextKey;
        [SerializeField] private string serveAllTextKey;

        public override IEnumerator PerformActions()
        {
            var busUnit = tutorialManagerSocket.Instance.BusUnit;

            yield return new WaitUntil(() => busUnit.IsStopped);

            // Uses the inherited busStopIndex; First throws if no stop in the list has that index.
            var busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            // Snapshot of the passengers waiting at this moment; every later check reads this
            // list, so passengers who arrive at the stop afterwards are never tracked.
            var busStopPassengers = new List<Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passenger>()));
            
            busStopPassengers.ForEach(p => p.CantBeAggressive = true);
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            busStopPassengers.ForEach(p => p.CantCancelInteraction = true);
            
            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            // Both boarding coroutines run on the bus stop's MonoBehaviour because this
            // ScriptableObject cannot start coroutines itself.
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));
            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));
            // Started on the bus object only after every tracked passenger is aboard, so the bus
            // cannot leave while someone is still boarding.
            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{interactAction});
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);
            // Null checks skip passengers whose objects have been destroyed, since Unity makes
            // destroyed objects compare equal to null.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Any(p => p.InHandingStage));
            // Relies on the passenger in the handing stage also being the one in interaction; the
            // pass object is kept so its glow can be reset after the ticket is given.
            var travelPassUnit = busStopPassengers.Find(p => p.InInteraction).GetComponentInChildren<TravelPassUnit>().gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(travelPassUnit);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{interactionMainControlAction});
            tutorialManagerSocket.Instance.SetTutorialText(checkTravelPassTextKey, false);
            // The pass hint starts only once the hand actually holds the pass, and it is stopped
            // after the pass has been shown and the hand is empty again.
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.HandController.HoldingTravelPass);
            tutorialManagerSocket.Instance.PlayTravelPassHint();
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Any(p => p.ShowedTravelPass && !tutorialManagerSocket.Instance.HandController.HoldingAnything));
            tutorialManagerSocket.Instance.StopTravelPassHint();
            tutorialManagerSocket.Instance.SetTutorialText(giveTicketTextKey, false);
            // Passing true makes the search include an inactive ticket roll.
            var ticketRoll = FindObjectOfType<TicketRoll>(true).gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(ticketRoll);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Any(p => p.GotTicket));
            tutorialManagerSocket.Instance.ResetGlowMaterial(travelPassUnit);
            tutorialManagerSocket.Instance.ResetGlowMaterial(ticketRoll);
            tutorialManagerSocket.Instance.ShowProgressPanel();
            tutorialManagerSocket.Instance.SetTutorialText(serveAllTextKey, true);
            
            while (!busStopPassengers.Where(p => p != null).All(p => p.GotTicket))
            {
                // Counts passengers who are gone, kicked out or ticketed; for example, with 4
                // tracked, 1 ticketed and 1 kicked out, the panel shows 2 of 4.
                var progress = busStopPassengers.Where(p => p == null || p.KickedOut || p.GotTicket).Count();
                var progressMax = busStopPassengers.Count;
                tutorialManagerSocket.Instance.UpdateProgress(progress, progressMax);
                yield return null;
            }
            tutorialManagerSocket.Instance.HideProgressPanel();
            tutorialManagerSocket.Instance.HideTutorialPanels();
            // Runs after every remaining passenger has a ticket, which lets the bus move on to the
            // next stop.
            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
