/*
 * Hub object that shows a tutorial modal window while the player interacts with it. Activation
 * raises the close-up camera, shows the window, and unlocks and shows the cursor. Deactivation
 * hides the window and always leaves the cursor locked and hidden, whatever its state before.
 */
using UnityEngine;
using Cinemachine;

namespace Hub{
    public class TutorialDummy : InteractableHubObject{
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private GameObject tutorialModalWindow;
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;

        public override void Interact(GameObject interactor){
            _interactor = interactor;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public override void ActivateInteraction(GameObject interactor){
            interactVirtualCamera.Priority = 1;
            tutorialModalWindow.SetActive(true);
            // The window is active first, and the cursor is then freed, so the mouse can reach the
            // window while it is open.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            _interactor = interactor;
            _inInteraction = true;
            interactSound.Play();
        }

        public override void DeactivateInteraction(){
            interactVirtualCamera.Priority = 0;
            tutorialModalWindow.SetActive(false);
            // Locking and hiding the cursor undoes what ActivateInteraction changed.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            _inInteraction = false;
            _interactor = null;
            stopInteractSound.Play();
        }
    }
}
