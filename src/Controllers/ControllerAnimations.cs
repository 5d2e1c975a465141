using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// Drives the inspector's animator. The end-screen models use it too, without an AI, for the
    /// dance and the sad idle.
    /// </summary>
    public class ControllerAnimations : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private ControllerAI aiController;

        private void Update()
        {
            if (!aiController)
                return;
            animator.SetFloat("Speed", aiController.GetVelocity());
            animator.SetBool("IsFollowingPlayer", aiController.IsFollowingPlayer);
        }

        /// <summary>
        /// normalizedImpact (0..1) picks how hard the hit reaction plays.
        /// </summary>
        public void GetHit(float normalizedImpact)
        {
            animator.SetFloat("HitImpact", normalizedImpact);
            animator.SetTrigger("GetHit");
        }

        public void HappyDance()
        {
            animator.SetTrigger("HappyDance");
        }

        public void SadIdle()
        {
            animator.SetTrigger("SadIdle");
        }
    }
}
