using System.Collections.Generic;
using System.Linq;
using Menus;
using Money;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Bag
{
    /// <summary>
    /// The pouch ("kuliok") holding the money from stolen valuables. It is shown only in the shop
    /// stage; taking it moves its content into the hand, and the shopkeeper buys that content.
    /// </summary>
    public class KuliokUnit : TakeableItem
    {
        [SerializeField] private Collider col;
        [SerializeField] private TMP_Text amountTMP;
        [SerializeField] private InputActionReference interactionMainControl;

        private readonly List<Bill> _bills = new();

        protected override void Start()
        {
            base.Start();
            interactionMainControl.action.performed += HandleMainInteraction;
            // Out of the shop the pouch is not visible.
            HideItem(null, true);
            RenderAmount();
        }

        private void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
        }

        /// <summary>
        /// Taken only while outlined and not empty, so an empty pouch can't be sold.
        /// </summary>
        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed || PauseMenu.IsPaused)
                return;
            if (!outline || !outline.enabled || !col.enabled)
                return;
            if (_bills.Count == 0)
                return;

            OnTaken();
        }

        public void AddBills(List<Bill> bills)
        {
            _bills.AddRange(bills);
            RenderAmount();
        }

        /// <summary>
        /// A copy, so clearing the pouch afterwards doesn't empty the returned list.
        /// </summary>
        public List<Bill> GetBillsList() => new(_bills);

        public void ClearBills()
        {
            _bills.Clear();
            RenderAmount();
        }

        public void RenderAmount()
        {
            amountTMP.text = _bills.Sum(b => b.Value).ToString();
        }

        /// <summary>
        /// Blanks the label while the content is in the hand.
        /// </summary>
        public void ResetAmountTMP()
        {
            amountTMP.text = string.Empty;
        }

        public void ShowKuliok()
        {
            RenderAmount();
            RenderItem();
        }

        public void HideKuliok()
        {
            HideItem();
        }

        public void TurnOnCollider()
        {
            col.enabled = true;
        }

        public void TurnOffCollider()
        {
            col.enabled = false;
        }
    }
}
