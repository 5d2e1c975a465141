/*
 * Moves a shopkeeper NPC to its nearest target location and shows the time UI, then counts down
 * its stay in one-second steps. A second coroutine reports the remaining time in step with that
 * countdown. When the countdown ends, the NPC loses interaction and is removed. A shared pause
 * flag holds both counts.
 */
using System.Collections;
using System.Linq;
using NPCs;
using UnityEngine;

namespace Shopkeepers
{
    public class ShopkeeperAI : NpcAI<Shopkeeper, ShopkeeperAnimations>
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        private bool _pausedWaitCoroutine;

        public void SetBusBehaviour()
        {
            SetClosestTarget();
            shopkeeperManagerSocket.Instance.ActivateShopkeeperTimeUI();
        }

        private void SetClosestTarget()
        {
            // Picks the target nearest the NPC's world position; First throws if the list is
            // empty. The destination is the target's local position mapped through the shadow
            // agent's parent transform.
            var closestTarget = shopkeeperManagerSocket.Instance.ShopkeeperTargetLocations
                .OrderBy(t => Vector3.Distance(t.position, transform.position))
                .First();

            _shadowAgent.SetDestination(_shadowAgent.transform.parent.TransformPoint(closestTarget.transform.localPosition));
        }
        
        public IEnumerator WaitAndDisappear()
        {
            StartCoroutine(UpdateTimer());
            var timeToWait = shopkeeperManagerSocket.Instance.ShopkeeperStayTime;
            // A stay time of -1 means no countdown and no removal; the timer started above also
            // ends at once, since -1 fails its loop test.
            if (timeToWait == -1f)
                yield break;
            
            while (timeToWait >= 0)
            {
                while (_pausedWaitCoroutine)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(1);
                // A second in which pausing began is not counted. With a stay time of 3 the loop
                // counts 3, 2, 1, 0, so removal comes after about four unpaused seconds.
                if (!_pausedWaitCoroutine)
                    timeToWait -= 1; 
            }

            regularController.ForbidInteraction();
            shopkeeperManagerSocket.Instance.ActivateRegularState();
            StartCoroutine(regularController.RemoveShopkeeperWithDelay(0f));
        }

        private IEnumerator UpdateTimer()
        {
            var time = shopkeeperManagerSocket.Instance.ShopkeeperStayTime;
            while (time >= 0)
            {
                while (_pausedWaitCoroutine)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(1);
                if (!_pausedWaitCoroutine)
                {
                    // Reports the value before decrementing, so a stay time of 3 shows 3, 2, 1, 0.
                    shopkeeperManagerSocket.Instance.UpdateShopkeeperTime(time);
                    time -= 1; 
                }
            }
        }
        
        public void PauseWaitCoroutine()
        {
            _pausedWaitCoroutine = true;
        }
 
        public void ResumeWaitCoroutine()
        {
            _pausedWaitCoroutine = false;
        }
    }
}
