/*
 * Fixes the common interaction values for NPCs: always interactable, at no cost and without
 * holding. Subclasses supply the look-at point, the interaction distance, the interaction
 * behaviour and the sitting state.
 */
using UnityEngine;
using Utils;

namespace NPCs
{
    public abstract class InteractableNPC : MonoBehaviour, IInteractable
    {
        public bool IsInteractable => true;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0;
        public abstract Transform LookAtLevel { get; }
        public abstract float InteractionDistance { get; }

        public abstract void Interact(GameObject interactor);

        public abstract void ActivateInteraction(GameObject interactor);
        public abstract void DeactivateInteraction();

        public abstract bool IsSitting { get; set; }
    }
}
