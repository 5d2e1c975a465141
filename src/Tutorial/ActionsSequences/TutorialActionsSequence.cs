/*
 * Base for tutorial step assets whose PerformActions coroutines each script one stretch of play,
 * reaching the scene through socket assets and the stop picked by busStopIndex; its two helpers,
 * started on the bus, toggle MovingForbidden by time and by bus motion.
 */
using System.Collections;

using Bus;
using Passengers;
using Utils;

using UnityEngine;

namespace Tutorial.ActionsSequences
{
    public abstract class TutorialActionsSequence : ScriptableActionsSequence
    {
        [SerializeField] protected int busStopIndex;

        [SerializeField] protected TutorialManagerSocket tutorialManagerSocket;
        [SerializeField] protected PassengersManagerSocket passengersManagerSocket;

        protected IEnumerator AllowBusMovementWithDelay(BusUnit busUnit)
        {
            yield return new WaitForSeconds(2);
            busUnit.MovingForbidden = false;
        }

        protected IEnumerator ForbidBusMovementAfterStartMoving(BusUnit busUnit)
        {
            yield return new WaitUntil(() => !busUnit.IsStopped);
            busUnit.MovingForbidden = true;

            tutorialManagerSocket.Instance.BusUnit.CloseDoors(false, false);
        }
    }
}
