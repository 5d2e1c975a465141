/*
 * Applies a temporary speed modifier to a player and starts a coroutine that restores the player's
 * speed after duration seconds.
 */
using System.Collections;
using Player;
using UnityEngine;

namespace Hub.Puttables.Items
{
    public class PuttableSpeedPad: MonoBehaviour
    {
        [SerializeField] private float playerSpeedModifier;
        [SerializeField] private float duration;
        [SerializeField] private AudioSource speedUpSound;
        private Coroutine _resetCoroutine;
        
        public void ModifyPlayerSpeed(PlayerController playerController)
        {
            // Only one reset is pending per pad: a new trigger cancels the old timer, so stepping
            // on the pad again restarts the full duration instead of being cut short.
            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
                _resetCoroutine = null; 
            }
            playerController.ChangeSpeedModifier(playerSpeedModifier);
            speedUpSound.Play();
            _resetCoroutine = StartCoroutine(ResetPlayerSpeedAfterDelay(playerController));
        }
        
        private IEnumerator ResetPlayerSpeedAfterDelay(PlayerController playerController)
        {
            yield return new WaitForSeconds(duration);
            playerController.RefreshSpeedModifier();
        }
    }
}
