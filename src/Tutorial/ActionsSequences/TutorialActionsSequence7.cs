/*
 * Runs one tutorial step at a bus stop. It waits for the bus to stop, then boards the stop's
 * passengers with protective flags already set. The player must first deal with an activated
 * speaker carried by one passenger. Then every passenger has to be served while a progress panel
 * updates each frame, and finally the bus speeds up. All scene access goes through the shared
 * tutorial manager instance, and each phase starts only after the previous wait condition holds.
 */
using Bus;
using Passengers.AdditionalItems.Baby;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SocialPlatforms;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 7")]
    public class TutorialActionsSequence7 : TutorialActionsSequence
    {
        [SerializeField]
        InputActionReference stopAnnoyingAction;
        [SerializeField]
        string stopAnnoyingTextKey;
        [SerializeField]
        string stopAnnoyingAfterInteractionTextKey;
        [SerializeField]
        string serveAllTextKey;
        public override IEnumerator PerformActions()
        {
            BusUnit busUnit = tutorialManagerSocket.Instance.BusUnit;
            // Everything below reads the stop's passengers, so nothing happens until the bus is
            // standing still.
            yield return new WaitUntil(() => busUnit.IsStopped);

            Bus.Stops.BusStop busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            // This is a snapshot of the passengers at this moment. Entries can later compare equal
            // to null once destroyed, which is why later queries filter on p != null.
            List<Passengers.Passenger> busStopPassengers = new List<Passengers.Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passengers.Passenger>()));
            // These flags are set before the doors open, so no passenger can turn aggressive, be
            // fought or be hit while boarding.
            busStopPassengers.ForEach(p => p.CantBeAggressive = true);
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            busStopPassengers.ForEach(p => p.CantBeHit = true);

            // Random activation and deactivation are switched off so the speaker changes state
            // only through the Activate call below; includeInactive also finds it while inactive.
            Passengers.AdditionalItems.Speaker.AdditionalSpeaker speaker = Object.FindObjectOfType<Passengers.AdditionalItems.Speaker.AdditionalSpeaker>(includeInactive: true);
            speaker.CantBeRandomlyActivated = true;
            speaker.CantBeRandomlyDeactivated = true;

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));
            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));
            busStopPassengers.ForEach(p => p.CantBeHit = false);

            // A ScriptableObject cannot run coroutines itself, so both movement coroutines are
            // hosted on the bus unit.
            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            speaker.Activate();
            tutorialManagerSocket.Instance.SetGlowMaterial(speaker.gameObject);

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { stopAnnoyingAction });
            tutorialManagerSocket.Instance.SetTutorialText(stopAnnoyingTextKey, true);

            // The first live passenger whose additional item is the speaker; LINQ First throws if
            // there is none, so the stop must contain one.
            Passengers.Passenger passengerWithSpeaker = busStopPassengers.First(p => p != null && p.AdditionalItemsFactory.AdditionalItemType == Passengers.AdditionalItem.Speaker);
            passengerWithSpeaker.CantBeHit = true;
            // This passenger stays unhittable and cannot leave its interaction until the speaker
            // is no longer usable, at which point the cancel lock is lifted.
            passengerWithSpeaker.CantCancelInteraction = true;
            passengerWithSpeaker.DontCancelInteractionIfAdditionalItemActive = true;

            yield return new WaitUntil(() => passengerWithSpeaker.InInteraction);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { stopAnnoyingAction });
            tutorialManagerSocket.Instance.SetTutorialText(stopAnnoyingAfterInteractionTextKey, false);

            yield return new WaitUntil(() => !speaker.CanBeUsed);
            passengerWithSpeaker.CantCancelInteraction = false;
            tutorialManagerSocket.Instance.ResetGlowMaterial(speaker.gameObject);
            tutorialManagerSocket.Instance.ShowProgressPanel();

            tutorialManagerSocket.Instance.SetTutorialText(serveAllTextKey, true);

            // A baby item is optional here; when present it is forced active and highlighted like
            // the speaker.
            Passengers.AdditionalItems.Baby.AdditionalBaby baby = Object.FindObjectOfType<Passengers.AdditionalItems.Baby.AdditionalBaby>(includeInactive: true);
            if (baby)
            {
                baby.CantBeRandomlyActivated = true;
                baby.CantBeRandomlyDeactivated = true;
                baby.Activate();
                tutorialManagerSocket.Instance.SetGlowMaterial(baby.gameObject);
            }

            busStopPassengers.ForEach(p => p.CantBeHit = false);

            // The loop ends when every live passenger has no item or a fully deactivated one, has
            // paid and got both ticket and change; destroyed passengers are skipped.
            while (!busStopPassengers.Where(p => p != null).All(p => ((!p.HasAdditionalItem || p.ItemFullyDeactivated) && p.HasPaid && p.GotTicket && p.GotChange)))
            {
                // Progress also counts destroyed and kicked-out passengers as done. For example,
                // with 5 passengers, 1 kicked out and 2 fully served, the panel shows 3 of 5.
                int passengersLeftDuringTutorial = busStopPassengers.Where(p => p == null || p.KickedOut || ((!p.HasAdditionalItem || p.ItemFullyDeactivated) && p.HasPaid && p.GotTicket && p.GotChange)).Count();
                int totalPassengers = busStopPassengers.Count;
                // The baby's glow is removed as soon as it can no longer be used, checked once per
                // frame.
                if (baby != null && !baby.CanBeUsed)
                {
                    tutorialManagerSocket.Instance.ResetGlowMaterial(baby.gameObject);
                }
                tutorialManagerSocket.Instance.UpdateProgress(passengersLeftDuringTutorial, totalPassengers);
                yield return null;
            }

            // This resets the baby's glow once more in case the loop ended before that frame's
            // check ran.
            if (baby != null)
            {
                tutorialManagerSocket.Instance.ResetGlowMaterial(baby.gameObject);
            }

            tutorialManagerSocket.Instance.HideProgressPanel();
            tutorialManagerSocket.Instance.HideTutorialPanels();

            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
