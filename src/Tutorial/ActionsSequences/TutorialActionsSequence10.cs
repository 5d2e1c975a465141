/*
 * Final tutorial step, built around the bus controller: once the bus stops with a controller
 * aboard, passengers swap at the stop, and after the controller boards the doors are closed and
 * blocked. A paused two-window panel explains the controller threshold. Five passengers are then
 * spawned and every passenger is reset for the search. The step waits for a scammer to be found
 * and for the controller to leave, then ends the tutorial.
 */
using System.Collections;
using System.Linq;

using Bus.Stops;

using Controllers;

using GameEnd;

using Menus;

using Passengers;

using UnityEngine;
using UnityEngine.InputSystem;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 10")]
    public class TutorialActionsSequence10 : TutorialActionsSequence
    {
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] protected GameEndManagerSocket gameEndManagerSocket;

        [SerializeField] private InputActionReference legAttackAction;
        [SerializeField] private InputActionReference proceedAction;

        [SerializeField] private string controllerSearchingTextKey;
        [SerializeField] private string startFightTextKey;

        public override IEnumerator PerformActions()
        {
            var busUnit = tutorialManagerSocket.Instance.BusUnit;

            // Both conditions are rechecked every frame, and ControllerInBus must be non-null
            // because the later steps dereference it.
            yield return new WaitUntil(() => busUnit.IsStopped && controllerManagerSocket.Instance.ControllerInBus != null);

            var busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            // The stop's coroutines are started on the stop itself, because a ScriptableObject
            // cannot host coroutines, and they run alongside this one.
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));

            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            yield return new WaitUntil(() => controllerManagerSocket.Instance.ControllerInBus.IsInBus);
            tutorialManagerSocket.Instance.BusUnit.CloseDoors(false, false);
            tutorialManagerSocket.Instance.BusUnit.BlockAllDoors();

            controllerManagerSocket.Instance.ControllerInBus.TurnOffCatchPlayerTriggerCompletely();

            FindObjectOfType<DiscontentBar>(true).ShowControllerThreshold();
            tutorialManagerSocket.Instance.PlayControllerThresholdHint();

            var pauseMenu = FindObjectOfType<PauseMenu>(true);

            tutorialManagerSocket.Instance.ShowControllerTutorialPanel();
            tutorialManagerSocket.Instance.ShowControllerTutorialFirstWindow();
            passengersManagerSocket.Instance.ActivateRegularState(true);
            // The game stays paused while both windows are shown, and each proceed press counts
            // only after a one-second realtime wait that runs on unscaled time.
            pauseMenu.PauseGame(false);
            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());
            tutorialManagerSocket.Instance.ShowControllerTutorialSecondWindow();
            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());
            pauseMenu.ResumeGame();
            tutorialManagerSocket.Instance.HideControllerTutorialPanel();

            // The five extra passengers join before the flags below are applied, so the loop
            // covers them too.
            for (int i = 0; i < 5; i++)
                passengersManagerSocket.Instance.SpawnPassenger();

            // Every passenger in AllPassengers, not just the new ones, is made non-interactable
            // and marked as having neither paid nor got a ticket.
            foreach (var passenger in passengersManagerSocket.Instance.AllPassengers)
            {
                passenger.CanBeInteracted = false;
                passenger.HasPaid = false;
                passenger.GotTicket = false;
            }

            tutorialManagerSocket.Instance.SetTutorialText(controllerSearchingTextKey, true);

            yield return new WaitUntil(() => controllerManagerSocket.Instance.ControllerInBus.FoundScammer);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { legAttackAction });
            tutorialManagerSocket.Instance.SetTutorialText(startFightTextKey, true);
            tutorialManagerSocket.Instance.StopControllerThresholdHint();

            yield return new WaitUntil(() => controllerManagerSocket.Instance.ControllerInBus.LeavingBus);
            // Doors are unblocked before they are opened, the reverse of the close-then-block
            // order used when the controller boarded.
            tutorialManagerSocket.Instance.BusUnit.UnblockAllDoors();
            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            tutorialManagerSocket.Instance.HideTutorialPanels();
            yield return new WaitUntil(() => !controllerManagerSocket.Instance.ControllerInBus.IsInBus);

            gameEndManagerSocket.Instance.EndTutorial();
        }
    }
}
