/*
 * Cash item holding a set of bills. It shows their total on valueTMP at Start, hides and shows
 * that text along with the item, and on the main interaction raises OnTaken with a CashEventArgs
 * carrying the bills. The input handler is subscribed in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Menus;
using Money;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Utils;
using Object = UnityEngine.Object;

namespace Passengers.Items.Cash
{
    /// <summary>
    /// Event data passed when cash is taken; Bills is fixed at construction.
    /// </summary>
    public class CashEventArgs : EventArgs
    {
        public CashEventArgs(List<Bill> bills)
        {
            Bills = bills;
        }

        public List<Bill> Bills { get; }
    }

    public class CashUnit : PassengerItem
    {
        [SerializeField] private TMP_Text valueTMP;
        
        private Bill[] _bills;

        public Bill[] Bills
        {
            get => _bills;
            set => _bills = value;
        }

        [FormerlySerializedAs("takeAction")] [SerializeField]
        private InputActionReference interactionMainControl;

        /// <summary>
        /// Bills must be set before Start, as CashFactory does, because Start sums them and a null
        /// array would throw.
        /// </summary>
        public int TotalCashNumber => _bills.Select(b => b.Value).Sum();

        private void Start()
        {
            RenderValue(GetTotalValue());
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

            // The !outline test also catches a missing or destroyed outline component, through
            // Unity's overloaded bool conversion.
            if (!outline || !outline.enabled)
            {
                return;
            }

            // ToList hands listeners a new list, so changing it does not alter _bills.
            OnTaken(new CashEventArgs(_bills.ToList()));
        }

        private void RenderValue(int value)
        {
            valueTMP.text = value.ToString();
        }

        public override void HideItem(Action callback = null, bool immediately = false)
        {
            base.HideItem(callback, immediately);
            valueTMP.enabled = false;
        }

        public override void RenderItem(Action callback = null)
        {
            // The callback is forwarded to the base, which invokes it.
            base.RenderItem(callback);
            valueTMP.enabled = true;
        }

        private int GetTotalValue()
        {
            return _bills.Select(_bill => _bill.Value).Sum();
        }

        private void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
        }
    }
}
