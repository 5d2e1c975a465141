/*
 * Runs a tutorial step as a coroutine that introduces the discontent bar and then has the player
 * fully serve a stop's passengers. Passengers board with aggression and fighting disabled, and
 * they cannot be hit until all of them are aboard. The discontent bar is shown with both
 * thresholds hidden, and a hint plays until the first passenger counts as done, after which the
 * text switches to the serve-all prompt. The progress loop requires payment, a ticket and change
 * for each remaining passenger.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bus.Stops;
using Passengers;
using UnityEngine;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 6", order = 0)]
    public class TutorialActionsSequence6 : TutorialActionsSequence
    {
        [SerializeField] private string interactTextKey;
        [SerializeField] private string serveAllText;
        /// <summary>
        /// Set just before the loop and cleared when the hint is replaced, so the swap to the
        /// serve-all text happens only once per run.
        /// </summary>
        private bool _discontentBarHintActive;

        public override IEnumerator PerformActions()
        {
            var busUnit = tutorialManagerSocket.Instance.BusUnit;

            yield return new WaitUntil(() => busUnit.IsStopped);

            var busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            var busStopPassengers = new List<Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passenger>()));
            
            busStopPassengers.ForEach(p => p.CantBeAggressive = true);
            busStopPassengers.ForEach(p => p.CantBeFought = true);
            // Hitting is blocked only while passengers board; it is enabled again once all of them
            // are inside.
            busStopPassengers.ForEach(p => p.CantBeHit = true);

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));
            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            // Passing true finds the bar even while it is inactive; BlockEnabling is cleared
            // before the bar is switched on.
            var discontentBar = FindObjectOfType<DiscontentBar>(true);
            discontentBar.BlockEnabling = false;
            discontentBar.gameObject.SetActive(true);
            discontentBar.HideControllerThreshold();
            discontentBar.HideShopkeeperThreshold();
            tutorialManagerSocket.Instance.PlayDiscontentBarHint();
            _discontentBarHintActive = true;

            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));
            busStopPassengers.ForEach(p => p.CantBeHit = false);
            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            tutorialManagerSocket.Instance.ShowProgressPanel();
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);
            
            while (!busStopPassengers.Where(p => p != null).All(p => p.HasPaid && p.GotTicket && p.GotChange))
            {
                // A passenger counts as done only with payment, ticket and change together; for
                // example, 3 tracked, where one has paid and got a ticket but no change, gives 0
                // of 3.
                var progress = busStopPassengers.Where(p => p == null || p.KickedOut || (p.HasPaid && p.GotTicket && p.GotChange)).Count();
                var progressMax = busStopPassengers.Count;

                // Fires on the first frame with exactly one passenger done; the flag stops it from
                // firing again on later frames.
                if (_discontentBarHintActive && progress == 1)
                {
                    tutorialManagerSocket.Instance.StopDiscontentBarHint();
                    tutorialManagerSocket.Instance.SetTutorialText(serveAllText, true);
                    _discontentBarHintActive = false;
                }
                
                tutorialManagerSocket.Instance.UpdateProgress(progress, progressMax);
                yield return null;
            }

            tutorialManagerSocket.Instance.HideProgressPanel();
            tutorialManagerSocket.Instance.HideTutorialPanels();
            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
