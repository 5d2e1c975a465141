/*
 * Cash-payment tutorial step: it starts the bus, and when it stops at the chosen stop the waiting
 * passengers are made passive and swapped into the bus. It then walks the player through
 * interacting, taking cash, opening the bag view, giving change from glowing pockets and giving a
 * ticket from the glowing roll, with each stage waiting for a passenger flag. A paused two-window
 * panel explains change before that stage. A progress panel then runs until every remaining stop
 * passenger has change and a ticket, after which the panels are hidden and the bus speeds up.
 */
using System.Collections;
using System.Linq;

using Bag;

using Bus.Stops;

using Menus;

using Passengers;
using Passengers.Items.Cash;

using Tickets;

using UnityEngine;
using UnityEngine.InputSystem;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 2")]
    public class TutorialActionsSequence2 : TutorialActionsSequence
    {
        [SerializeField] private InputActionReference proceedAction;
        [SerializeField] private InputActionReference interactAction;
        [SerializeField] private InputActionReference interactionMainControlAction;
        [SerializeField] private InputActionReference interactionAdditionalControlAction;

        [SerializeField] private string proceedTextKey;
        [SerializeField] private string interactTextKey;
        [SerializeField] private string takeCashTextKey;
        [SerializeField] private string giveChangeTextKey;
        [SerializeField] private string giveTicketTextKey;
        [SerializeField] private string serveAllTextKey;

        public override IEnumerator PerformActions()
        {
            var busUnit = tutorialManagerSocket.Instance.BusUnit;
            busUnit.StartMoving();
            yield return new WaitUntil(() => busUnit.IsStopped);
            var busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            // The stop's passengers are snapshotted when the bus stops, and later checks use only
            // this list, so passengers who arrive afterwards are not tracked.
            var busStopPassengers = new System.Collections.Generic.List<Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passenger>()));
            busStopPassengers.ForEach(p => p.CantBeAggressive = true);
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            busStopPassengers.ForEach(p => p.CantCancelInteraction = true);

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));

            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));
            // This is started on the bus because a ScriptableObject cannot host coroutines. The
            // helper waits for the bus to move again, then sets MovingForbidden and closes the
            // doors.
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { interactAction });
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);
            // From here on, Where(p != null) skips passengers destroyed since the snapshot, since
            // Unity's overloaded == treats destroyed objects as null.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.InInteraction));

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { proceedAction });
            tutorialManagerSocket.Instance.SetTutorialText(proceedTextKey);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.InHandingStage));

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { interactionMainControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(takeCashTextKey);
            // The passenger in the handing stage is expected to still be InInteraction, because
            // List.Find returns null when nothing matches. The cash unit glows until payment, and
            // then its glow is reset.
            var cashUnit = busStopPassengers.Find(p => p.InInteraction).GetComponentInChildren<CashUnit>().gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(cashUnit);
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.HandController.HoldingCash);
            // The lower-screen hint plays from when the hand holds the cash until the bag view is
            // open.
            tutorialManagerSocket.Instance.PlayLowerScreenHint();
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.DialogueController.IsBagViewOn);
            tutorialManagerSocket.Instance.StopLowerScreenHint();

            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.HasPaid));

            tutorialManagerSocket.Instance.PlayChangeHint();

            tutorialManagerSocket.Instance.ResetGlowMaterial(cashUnit);
            // The true argument includes inactive pockets, so they glow too, and the same list is
            // used to reset them once change is given.
            var bagPockets = FindObjectsOfType<BagPocket>(true).ToList();
            foreach (var pocket in bagPockets)
                tutorialManagerSocket.Instance.SetGlowMaterial(pocket.gameObject);

            var pauseMenu = FindObjectOfType<PauseMenu>(true);

            tutorialManagerSocket.Instance.ShowChangeTutorialPanel();
            tutorialManagerSocket.Instance.ShowChangeTutorialFirstWindow();
            // The game stays paused for both windows, and each proceed press counts only after a
            // one-second realtime wait that runs on unscaled time.
            pauseMenu.PauseGame(false);
            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());
            tutorialManagerSocket.Instance.ShowChangeTutorialSecondWindow();
            // The second window gets both interaction controls to display, the same pair shown in
            // the give-change prompt below.
            tutorialManagerSocket.Instance.PutKeyBindingsIntoChangeTutorialSecondWindow(new[]
            {
                interactionMainControlAction,
                interactionAdditionalControlAction
            });
            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => proceedAction.action.triggered);
            pauseMenu.ResumeGame();
            tutorialManagerSocket.Instance.HideChangeTutorialPanel();

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { interactionMainControlAction, interactionAdditionalControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(giveChangeTextKey);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.GotChange));
            tutorialManagerSocket.Instance.StopChangeHint();
            foreach (var pocket in bagPockets)
                tutorialManagerSocket.Instance.ResetGlowMaterial(pocket.gameObject);

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { interactionMainControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(giveTicketTextKey);
            var ticketRoll = FindObjectOfType<TicketRoll>(true).gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(ticketRoll);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null).Any(p => p.GotTicket));
            tutorialManagerSocket.Instance.ResetGlowMaterial(ticketRoll);

            tutorialManagerSocket.Instance.ShowProgressPanel();
            tutorialManagerSocket.Instance.SetTutorialText(serveAllTextKey, true);
            // The loop runs once per frame until every surviving snapshotted passenger has both a
            // ticket and change. Served counts destroyed, kicked-out and fully served passengers
            // against the whole snapshot: with 4 snapshotted, one destroyed and one served,
            // progress shows 2 of 4.
            while (!busStopPassengers.Where(p => p != null).All(p => p.GotTicket && p.GotChange))
            {
                int passengersServed = busStopPassengers.Where(p => p == null || p.KickedOut || (p.GotTicket && p.GotChange)).Count();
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
