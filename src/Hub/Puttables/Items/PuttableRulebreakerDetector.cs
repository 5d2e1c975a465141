/*
 * Scans a passenger handed to ScanNPC. Passengers not yet scanned get the scan animation and
 * sound. A sudden rule violator is marked with the rulebreaker icon and sound after decideDelay
 * seconds.
 */
namespace Hub.Puttables.Items
{
    using System.Collections;
    using Passengers;
    using UnityEngine;

    public class PuttableRulebreakerDetector : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private AudioSource scanSound;

        [SerializeField] private AudioSource rulebreakerSound;
        [SerializeField] private float decideDelay;

        public void ScanNPC(Passenger passenger)
        {
            if (!passenger.HasBeenScanned)
            {
                // PlayClipAtPoint plays the clip on a temporary source at this position, so the
                // sound does not depend on the scanSound object.
                AudioSource.PlayClipAtPoint(scanSound.clip, transform.position, scanSound.volume);
                animator.SetTrigger("Scan");
                if (passenger.IsSuddenRuleViolator)
                {
                    StartCoroutine(MarkRulebreaker(passenger, decideDelay));
                }
            }
        }

        /// <summary>
        /// The coroutine runs on this detector, so the mark is not applied if the detector is
        /// disabled or destroyed during the delay.
        /// </summary>
        private IEnumerator MarkRulebreaker(Passenger passenger, float delay)
        {
            yield return new WaitForSeconds(delay);
            passenger.SetRulebreakerIcon(true);
            rulebreakerSound.Play();
        }
    }
}
