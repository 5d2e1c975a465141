/*
 * Shows a feedback window when the player uses the hub microphone. Interact hands this object to
 * the hub manager; ActivateInteraction raises its camera, shows the window and frees the cursor,
 * and DeactivateInteraction reverses each of these steps.
 */
using UnityEngine;

namespace Hub
{
    public class ComplainmentMic : InteractableHubObject
    {
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private GameObject feedbackModalWindow;
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;

        public override void Interact(GameObject interactor)
        {
            _interactor = interactor;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public override void ActivateInteraction(GameObject interactor)
        {
            interactVirtualCamera.Priority = 1;
            feedbackModalWindow.SetActive(true);
            // Unlocked and visible so the window can be used with the mouse; DeactivateInteraction
            // locks and hides it again.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            _interactor = interactor;
            _inInteraction = true;
            interactSound.Play();
        }

        public override void DeactivateInteraction()
        {
            interactVirtualCamera.Priority = 0;
            feedbackModalWindow.SetActive(false);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            _inInteraction = false;
            _interactor = null;
            stopInteractSound.Play();
        }
    }
}
