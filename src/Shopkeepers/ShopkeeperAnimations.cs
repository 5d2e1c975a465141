/*
 * Each frame sets the animator's Speed to the AI's velocity, or to 0 while the shopkeeper is in an
 * interaction. Separate calls turn the wrapped-hands pose on and off.
 */
using UnityEngine;

namespace Shopkeepers
{
    public class ShopkeeperAnimations : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private ShopkeeperAI aiController;
        [SerializeField] private Shopkeeper regularController;
        
        private void Update()
        {
            var speed = regularController.InInteraction ? 0 : aiController.GetVelocity();
            animator.SetFloat("Speed", speed);
        }

        public void WrapHands()
        {
            animator.SetBool("IsWrapped", true);
        }
        
        public void UnwrapHands()
        {
            animator.SetBool("IsWrapped", false);
        }
    }
}
