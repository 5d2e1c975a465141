/*
 * Runs a tutorial step as a coroutine that teaches the player to deal with a passenger whose
 * travel pass is fake. After boarding, passengers paying with an incorrect pass have the whole
 * pass marked falsified. A hint names the forged parts, the leg attack is unlocked, and the player
 * kicks the passenger, picks up the body, opens the doors with now-active door buttons and throws
 * the passenger out. Objects that matter at each step glow only for that step. A final progress
 * loop runs until every remaining passenger has both paid and received a ticket.
 */
using Bus.Doors;
using Bus.Stops;
using Passengers;
using Passengers.Items.TravelPass;
using Player.Leg;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 5", order = 0)]
    public class TutorialActionsSequence5 : TutorialActionsSequence
    {
        [SerializeField] private InputActionReference cancelAction;
        [SerializeField] private InputActionReference legAttackAction;
        [SerializeField] private InputActionReference interactAction;
        [SerializeField] private InputActionReference interactionMainControlAction;
        [SerializeField] private InputActionReference interactionAdditionalControlAction;
        [SerializeField] private string interactTextKey;
        [SerializeField] private string kickTextKey;
        [SerializeField] private string kickAfterDialogueTextKey;
        [SerializeField] private string pickUpTextKey;
        [SerializeField] private string openDoorsTextKey;
        [SerializeField] private string kickOutTheBusTextKey;
        [SerializeField] private string serveAllTextKey;

        public override IEnumerator PerformActions()
        {
            var busUnit = tutorialManagerSocket.Instance.BusUnit;

            yield return new WaitUntil(() => busUnit.IsStopped);

            var busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            var busStopPassengers = new List<Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passenger>()));
            
            // Unlike the ticket step, cancelling is not blocked here, because the player is later
            // prompted to use the cancel action on the fake pass.
            busStopPassengers.ForEach(p => p.CantBeAggressive = true);
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            
            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));
            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            // ToList is needed because IEnumerable has no ForEach; the flag is set while boarding
            // is still under way, before the pass is ever shown.
            busStopPassengers.Where(p => p.PaymentType == PaymentTypes.TravelPassIncorrect)
                .ToList().ForEach(p => p.WholeTravelPassFalsified = true);

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));
            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{interactAction});
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);
            // Only passengers with an incorrect pass count, so serving an honest passenger first
            // does not advance the tutorial.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Where(p => p.PaymentType == PaymentTypes.TravelPassIncorrect).Any(p => p.ShowedTravelPass));
            // First throws if no tracked passenger is in interaction at this frame; the pass
            // unit's two flags tell the hint which parts of the pass are forged.
            var tpu = busStopPassengers.First(p => p.InInteraction).GetComponentInChildren<TravelPassUnit>();
            tutorialManagerSocket.Instance.PlayTravelPassFalsifiedHint(
                tpu.ExpireDateFalsified, 
                tpu.AvatarFalsified);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Where(p => p.PaymentType == PaymentTypes.TravelPassIncorrect).Any(p => p.ShowedTravelPass 
                                                                                        && !tutorialManagerSocket.Instance.HandController.HoldingAnything));
            // The leg attack is enabled only after the fake pass was shown and the hand is empty;
            // passing true finds the component even while it is inactive.
            FindObjectOfType<LegAttack>(true).CanAttack = true;
            
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{cancelAction, legAttackAction});
            tutorialManagerSocket.Instance.SetTutorialText(kickTextKey, false);
            // Waits until the dialogue has left the handing stage, which happens once the player
            // cancels the interaction.
            yield return new WaitUntil(() => !tutorialManagerSocket.Instance.DialogueController.IsHandingStage);
            tutorialManagerSocket.Instance.StopTravelPassFalsifiedHint();
            // The doors are closed before the kick prompt, so opening them later through the door
            // buttons becomes its own step.
            busUnit.CloseDoors(false, false);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{legAttackAction});
            tutorialManagerSocket.Instance.SetTutorialText(kickAfterDialogueTextKey, true);
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Where(p => p.PaymentType == PaymentTypes.TravelPassIncorrect).Any(p => p.HasBeenHit));
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{interactionAdditionalControlAction});
            tutorialManagerSocket.Instance.SetTutorialText(pickUpTextKey, true);

            // Takes the first airborne tracked passenger, expected to be the one just kicked, and
            // collects every skinned-mesh object so the whole body glows; First throws if none is
            // flying.
            var passengerBody = busStopPassengers.First(p => p.IsFlying)
                .GetComponentsInChildren<SkinnedMeshRenderer>().Select(smr => smr.gameObject).ToList();
            // Finds the PassengerAI upward from the first body part and sets its knockout time to
            // 2, in the unit that class uses.
            passengerBody[0].GetComponentInParent<PassengerAI>().DefaultKnockoutTime = 2;
            foreach (var go in passengerBody)
            {
                tutorialManagerSocket.Instance.SetGlowMaterial(go);
            }

            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Where(p => p.PaymentType == PaymentTypes.TravelPassIncorrect)
                .Any(p => p.BoneHasBeenInteracted));

            // The search includes inactive objects, so door buttons hidden earlier in the tutorial
            // are switched on here.
            FindObjectsOfType<DoorButton>(true).ToList().ForEach(db => db.gameObject.SetActive(true));
            foreach (var go in passengerBody)
            {
               tutorialManagerSocket.Instance.ResetGlowMaterial(go);
            }
            
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new []{interactionMainControlAction});
            tutorialManagerSocket.Instance.SetTutorialText(openDoorsTextKey, true);
            // Only the bus's own buttons are collected; each button's mesh-renderer objects are
            // gathered so every visible part glows.
            var doorButtons = busUnit.GetComponentsInChildren<DoorButton>().ToList();
            var doorButtonsGameObjects = new List<GameObject>();
            foreach (var doorButton in doorButtons)
            {
                doorButtonsGameObjects.AddRange(doorButton.GetComponentsInChildren<MeshRenderer>().Select(r => r.gameObject));
            }
            
            foreach (var go in doorButtonsGameObjects)
            {
                tutorialManagerSocket.Instance.SetGlowMaterial(go);
            }
            
            // Any single open door ends this stage.
            yield return new WaitUntil(() => busUnit.AnyDoorOpen);
            
            foreach (var go in doorButtonsGameObjects)
            {
                tutorialManagerSocket.Instance.ResetGlowMaterial(go);
            }

            tutorialManagerSocket.Instance.SetTutorialText(kickOutTheBusTextKey, true);
            // Completes once an incorrect-pass passenger is no longer in the bus, which means they
            // were thrown out through the open door.
            yield return new WaitUntil(() => busStopPassengers.Where(p => p != null)
                .Where(p => p.PaymentType == PaymentTypes.TravelPassIncorrect).Any(p => !p.IsInBus));
            tutorialManagerSocket.Instance.ShowProgressPanel();
            tutorialManagerSocket.Instance.SetTutorialText(serveAllTextKey, true);
            
            while (!busStopPassengers.Where(p => p != null).All(p => p.HasPaid && p.GotTicket))
            {
                // Serving now needs both payment and a ticket; for example, 5 tracked, 2 paid and
                // ticketed and 1 kicked out gives 3 of 5.
                var progress = busStopPassengers.Where(p => p == null || p.KickedOut || (p.HasPaid && p.GotTicket)).Count();
                var progressMax = busStopPassengers.Count;
                tutorialManagerSocket.Instance.UpdateProgress(progress, progressMax);
                yield return null;
            }
            tutorialManagerSocket.Instance.HideProgressPanel();
            tutorialManagerSocket.Instance.HideTutorialPanels();
            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
