/*
 * Abstract base for hub objects the player can interact with. It answers IInteractable with fixed
 * values: always interactable, zero cost, no hold. It also exposes the inspector flags, camera and
 * transforms that subclasses and the hub controller read. Each subclass supplies Interact,
 * ActivateInteraction and DeactivateInteraction.
 */
using UnityEngine;
using Utils;
using Cinemachine;

namespace Hub{
    public abstract class InteractableHubObject : MonoBehaviour, IInteractable{
        [SerializeField] private bool withHanding = true;
        
        /// <summary>
        /// Read by HubObjectController.Proceed; when false, the proceed input does not end the
        /// interaction.
        /// </summary>
        [SerializeField] private bool proceedEndsInteraction = true;
        
        [SerializeField] protected CinemachineVirtualCamera interactVirtualCamera;
        [SerializeField] protected Transform lookAtLevel;
        [SerializeField] protected Transform standLocation;

        public abstract void Interact(GameObject interactor);
        public abstract void ActivateInteraction(GameObject interactor);
        public abstract void DeactivateInteraction();

        public Transform LookAtLevel => lookAtLevel;

        public Transform StandLocation => standLocation;
        
        public bool IsInteractable => true;

        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0f;

        public bool WithHanding => withHanding;

        public bool ProceedEndsInteraction => proceedEndsInteraction;
    }
}
