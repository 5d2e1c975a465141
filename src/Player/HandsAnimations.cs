/*
 * Forwards gameplay states to the left and right hand Animators as named bool parameters and
 * triggers. The locomotion methods keep walking and running exclusive on both hands. Mop, wipe,
 * fan and water pump are held bools that the caller must switch off, while hammer, grenade and
 * perfume are one-shot triggers.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Player
{
    public class HandsAnimations : MonoBehaviour
    {
        [SerializeField] private Animator leftHandAnimator;
        [SerializeField] private Animator rightHandAnimator;

        public UnityEvent OnTicketsGrenadeAnimation;

        private void OnEnable()
        {
            // Each hand's animator is told which side it plays through IsRight, and this is set
            // again on every enable.
            leftHandAnimator.SetBool("IsRight", false);
            rightHandAnimator.SetBool("IsRight", true);
        }

        /// <summary>
        /// Running is cleared before walking is set, so the two parameters are never both true on
        /// either hand.
        /// </summary>
        public void SetIsWalking()
        {
            leftHandAnimator.SetBool("LeftIsRunning", false);
            leftHandAnimator.SetBool("LeftIsWalking", true);

            rightHandAnimator.SetBool("RightIsRunning", false);
            rightHandAnimator.SetBool("RightIsWalking", true);
        }

        public void SetIsRunning()
        {
            leftHandAnimator.SetBool("LeftIsWalking", false);
            leftHandAnimator.SetBool("LeftIsRunning", true);

            rightHandAnimator.SetBool("RightIsWalking", false);
            rightHandAnimator.SetBool("RightIsRunning", true);
        }

        public void UnsetEverything()
        {
            leftHandAnimator.SetBool("LeftIsWalking", false);
            leftHandAnimator.SetBool("LeftIsRunning", false);

            rightHandAnimator.SetBool("RightIsWalking", false);
            rightHandAnimator.SetBool("RightIsRunning", false);
        }

        public void InspectorHammer()
        {
            rightHandAnimator.SetTrigger("InspectorHammer");
        }

        public void TicketsGrenade()
        {
            // Listeners run as soon as the trigger is set, not when the animation reaches any
            // particular frame.
            leftHandAnimator.SetTrigger("TicketsGrenade");
            OnTicketsGrenadeAnimation.Invoke();
        }

        public void Perfume()
        {
            rightHandAnimator.SetTrigger("Perfume");
        }

        /// <summary>
        /// Stays on until called with false; only the right-hand animator handles these tool
        /// states.
        /// </summary>
        public void Mop(bool value)
        {
            rightHandAnimator.SetBool("Mop", value);
        }

        public void Wipe(bool value)
        {
            rightHandAnimator.SetBool("Wipe", value);
        }

        public void Fan(bool value)
        {
            rightHandAnimator.SetBool("Fan", value);
        }

        public void WaterPump(bool value)
        {
            rightHandAnimator.SetBool("WaterPump", value);
        }
    }
}
