/*
 * Lets the player take a ticket with two input actions. A take counts only when the game is not
 * paused and the inherited outline exists and is enabled. It counts on the main action being
 * performed, or on the additional action being performed while the main action is held. A take
 * raises the inherited taken event with a list that holds only this ticket. Handlers subscribed in
 * Start are removed in OnDestroy, and the collider can be switched on or off from outside.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Utils;
using static UnityEngine.InputSystem.InputAction;

namespace Tickets
{
    public class Ticket : TakeableItem
    {
        [SerializeField]
        Transform nextTicketLocation;
        [SerializeField]
        Collider col;
        [SerializeField]
        InputActionReference interactionMainControl, interactionAdditionalControl;

        public Transform NextTicketLocation
        {
            get
            {
                return nextTicketLocation;
            }
        }

        /// <summary>
        /// The new keyword hides the base Start, so base.Start is called explicitly first to keep
        /// the inherited setup before the input handlers are attached.
        /// </summary>
        protected new void Start()
        {
            base.Start();

            interactionMainControl.action.performed += HandleMainInteraction;
            interactionAdditionalControl.action.performed += HandleAdditionalInteraction;
        }

        void HandleMainInteraction(CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (Menus.PauseMenu.IsPaused)
            {
                return;
            }

            // A missing outline blocks the take just as a disabled one does, so a ticket without
            // an outline can never be taken this way.
            if (outline == null || !outline.enabled)
            {
                return;
            }

            // The event argument is a fresh single-item list; receivers get only this ticket,
            // never a batch.
            OnTaken(new TicketEventArgs(new List<Ticket> { this }));
        }

        void HandleAdditionalInteraction(CallbackContext context)
        {
            // The additional action works only as a chord: pressing it alone does nothing unless
            // the main action is held at that moment.
            if (!interactionMainControl.action.IsPressed())
            {
                return;
            }

            if (!context.performed)
            {
                return;
            }

            if (Menus.PauseMenu.IsPaused)
            {
                return;
            }

            if (outline == null || !outline.enabled)
            {
                return;
            }

            OnTaken(new TicketEventArgs(new List<Ticket> { this }));
        }

        public void TurnOnCollider()
        {
            col.enabled = true;
        }

        public void TurnOffCollider()
        {
            col.enabled = false;
        }

        public bool IsRendered()
        {
            return itemRenderer.enabled;
        }

        /// <summary>
        /// The input actions come from shared references, so without this the handlers would stay
        /// attached and keep running after the ticket is destroyed.
        /// </summary>
        void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
            interactionAdditionalControl.action.performed -= HandleAdditionalInteraction;
        }
    }
}
