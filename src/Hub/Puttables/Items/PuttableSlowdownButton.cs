/*
 * A button that slows the bus each time it is pressed, using the RouteController found once in
 * Awake, and plays a press animation and sound. It is always interactable and costs nothing.
 */
using Bus;
using UnityEngine;
using Utils;

namespace Hub.Puttables.Items
{
    public class PuttableSlowdownButton : MonoBehaviour, IInteractable
    {
        [SerializeField] private AudioSource pressSound;
        
        [SerializeField] private Animator animator;
        private RouteController _routeController;
        [SerializeField] private float speedDecreaseFactor;
        
        public bool IsInteractable => true;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0f;
        
        private void Awake()
        {
            _routeController = FindObjectOfType<RouteController>();
        }

        public void Interact(GameObject interactor)
        {
            if (!IsInteractable) return;
            
            // Each press calls DecreaseBusSpeed again with the same factor.
            _routeController.DecreaseBusSpeed(speedDecreaseFactor);
            animator.SetTrigger("Press");
            pressSound.Play();
        }
    }
}
