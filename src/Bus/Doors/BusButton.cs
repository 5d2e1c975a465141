/*
 * Pressable bus button that, when interacted with, fires its inspector-assigned event, then
 * triggers the "Press" animation and plays the press sound; it is always usable, free and instant.
 */
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Bus.Doors
{
    public class BusButton : MonoBehaviour, IInteractable
    {
        [SerializeField] private AudioSource pressSound;
        [SerializeField] private Animator animator;
        [SerializeField] private UnityEvent OnPressed;

        public bool IsInteractable => true;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0;

        public void Interact(GameObject interactor)
        {
            OnPressed?.Invoke();
            animator.SetTrigger("Press");
            pressSound.Play();
        }
    }
}
