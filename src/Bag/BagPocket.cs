using System.Collections.Generic;
using Handing;
using Menus;
using Money;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bag
{
    /// <summary>
    /// One pocket of the bag, for one bill denomination. Pressing the main control while the pocket
    /// is outlined puts one of its bills into the hand.
    /// </summary>
    public class BagPocket : MonoBehaviour
    {
        [SerializeField] private BagUnit bag;
        [SerializeField] private Bill bill;
        [SerializeField] private Collider col;
        [SerializeField] private Outline outline;
        [SerializeField] private HandController handController;
        [SerializeField] private TMP_Text amountTMP;
        /// <summary>
        /// Bill models shown in the pocket; the first n are visible when it holds n bills.
        /// </summary>
        [SerializeField] private GameObject[] billObjects;
        [SerializeField] private InputActionReference interactionMainControl;

        public Bill Bill => bill;

        private void Start()
        {
            interactionMainControl.action.performed += HandleMainInteraction;
        }

        private void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
        }

        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed || PauseMenu.IsPaused)
                return;
            if (!outline || !outline.enabled || !col.enabled)
                return;
            if (bag.ForbidPocketsInteraction || !handController.CanHoldCash)
                return;

            if (bag.TakeBill(bill))
                handController.AddCashToHand(new List<Bill> { bill });
        }

        public void SetAmount(int amount)
        {
            if (amountTMP)
                amountTMP.text = amount.ToString();

            for (int i = 0; i < billObjects.Length; i++)
                billObjects[i].SetActive(i < amount);
        }

        public void TurnOnCollider()
        {
            col.enabled = true;
        }

        public void TurnOffCollider()
        {
            col.enabled = false;
            if (outline)
                outline.enabled = false;
        }
    }
}
