/*
 * Card-payment tutorial step: it waits for the bus to stop at the chosen stop, makes the waiting
 * passengers passive and swaps them into the bus. It then guides the player through interacting,
 * opening the bag view, picking up the glowing POS, using it on the glowing card and giving a
 * ticket from the glowing roll. A progress panel runs until every remaining stop passenger has
 * paid and got a ticket, after which the panels are hidden and the bus speeds up.
 */
using System.Collections;
using System.Linq;

using Bus.Stops;

using Passengers;
using Passengers.Items.Card;

using Tickets;

using UnityEngine;
using UnityEngine.InputSystem;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 3")]
    public class TutorialActionsSequence3 : TutorialActionsSequence
    {
        [SerializeField] private InputActionReference interactAction;
        [SerializeField] private InputActionReference interactionMainControlAction;

        [SerializeField] private string interactTextKey;
        [SerializeField] private string scanWithPOSTextKey;
        [SerializeField] private string giveTicketTextKey;
        [SerializeField] private string serveAllTextKey;

        public override IEnumerator PerformActions()
        {
            var busUnit = tutorialManagerSocket.Instance.BusUnit;
            // Unlike the cash step, this step does not start the bus; it only waits for the bus to
            // stop.
            yield return new WaitUntil(() => busUnit.IsStopped);
            var busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            var busStopPassengers = new System.Collections.Generic.List<Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passenger>()));
            busStopPassengers.ForEach(p => p.CantBeAggressive = true);
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            busStopPassengers.ForEach(p => p.CantCancelInteraction = true);

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));

            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));
            // Both helpers start at once on the bus: MovingForbidden is cleared after two seconds
            // of scaled time, and it is set again, with the doors closed, once the bus is seen
            // moving.
            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { interactAction });
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);

            // Where(p != null) skips passengers destroyed since the snapshot, because Unity's ==
            // treats destroyed objects as null.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.InHandingStage));
            tutorialManagerSocket.Instance.PlayLowerScreenHint();
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { interactionMainControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(scanWithPOSTextKey);
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.DialogueController.IsBagViewOn);
            tutorialManagerSocket.Instance.StopLowerScreenHint();
            var pos = FindObjectOfType<POS>().gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(pos);
            // The POS glows until the hand holds it. The glow then moves to the card of the
            // passenger still InInteraction and stays there until a ticket is given.
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.HandController.HoldingPOS);
            tutorialManagerSocket.Instance.ResetGlowMaterial(pos);
            // List.Find returns null if no passenger is InInteraction at this point.
            var cardUnit = busStopPassengers.Find(p => p.InInteraction).GetComponentInChildren<CardUnit>().gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(cardUnit);

            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.HasPaid));

            tutorialManagerSocket.Instance.SetTutorialText(giveTicketTextKey);
            var ticketRoll = FindObjectOfType<TicketRoll>(true).gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(ticketRoll);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.GotTicket));
            tutorialManagerSocket.Instance.ResetGlowMaterial(ticketRoll);
            tutorialManagerSocket.Instance.ResetGlowMaterial(cardUnit);

            tutorialManagerSocket.Instance.ShowProgressPanel();
            tutorialManagerSocket.Instance.SetTutorialText(serveAllTextKey, true);
            // Served counts destroyed, kicked-out, and paid-and-ticketed passengers against the
            // whole snapshot, so 3 snapshotted with one kicked out and one done shows 2 of 3. The
            // loop ends once every surviving passenger has paid and got a ticket.
            while (!busStopPassengers.Where(p => p != null).All(p => p.HasPaid && p.GotTicket))
            {
                int passengersServed = busStopPassengers.Where(p => p == null || p.KickedOut || (p.HasPaid && p.GotTicket)).Count();
                int passengersAll = busStopPassengers.Count;
                tutorialManagerSocket.Instance.UpdateProgress(passengersServed, passengersAll);
                yield return null;
            }

            tutorialManagerSocket.Instance.HideProgressPanel();

            tutorialManagerSocket.Instance.HideTutorialPanels();

            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
