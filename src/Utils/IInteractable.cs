using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Something the player can aim at and use: a button, a lever, an item, an NPC.
    /// </summary>
    public interface IInteractable
    {
        bool IsInteractable { get; }
        /// <summary>
        /// Money the interaction costs; 0 for free ones.
        /// </summary>
        int InteractCost { get; }
        /// <summary>
        /// True when the interact button has to be held for HoldTime seconds.
        /// </summary>
        bool IsHold { get; }
        float HoldTime { get; }
        void Interact(GameObject interactor);
        /// <summary>
        /// The collider a hold must keep hitting; null for interactables that don't track one.
        /// </summary>
        Collider Collider => null;
    }
}
