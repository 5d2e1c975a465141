/*
 * Card terminal that listens to the main interaction input from Start until OnDestroy. It calls
 * OnTaken when the action fires while the game is unpaused and its outline is enabled. Its
 * collider can be switched on and off from outside.
 */
using Menus;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Utils;

namespace Passengers.Items.Card
{
    public class POS : TakeableItem
    {
        [SerializeField] private Collider col;

        [SerializeField] private InputActionReference interactionMainControl;

        private void Start()
        {
            interactionMainControl.action.performed += HandleMainInteraction;
        }

        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (PauseMenu.IsPaused)
            {
                return;
            }

            // The action notifies every subscriber, so the enabled outline is the check that ties
            // an input to this terminal.
            if (!outline.enabled)
            {
                return;
            }

            OnTaken();
        }

        public void TurnOnCollider()
        {
            col.enabled = true;
        }

        public void TurnOffCollider()
        {
            col.enabled = false;
        }

        private void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
        }
    }
}
