/*
 * Shows one upgrade slot. A PuttableData fills it with that item's icon and the full-slot sprite,
 * and ResetSlot puts back the empty sprite. It tells listeners when the pointer enters or leaves,
 * or when the slot is selected. RemovePuttable hands removal to the manager reached through the
 * serialized socket, and the slot does not reset itself there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace Hub.Puttables
{
    public class ActivePuttableUpgradeUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
    {
        public PuttableData PuttableData => _puttableData;
        public bool IsFull => _isFull;

        [SerializeField]
        PuttablesManagerSocket puttablesManagerSocket;

        [SerializeField]
        Image slotImage;
        [SerializeField]
        Sprite emptySlotSprite;
        [SerializeField]
        Sprite fullSlotSprite;

        [SerializeField]
        Image puttableIconImage;
        PuttableData _puttableData;

        bool _isFull;

        [SerializeField]
        Button removePuttableButton;

        public event Action<PuttableData> OnPointerEnterAction;
        public event Action<PuttableData> OnPointerExitAction;

        public void SetSlotItemData(PuttableData data)
        {
            // A null argument leaves the slot exactly as it was and does not clear it, so emptying
            // a slot goes through ResetSlot.
            if (data == null)
            {
                return;
            }

            _puttableData = data;

            puttableIconImage.enabled = true;
            puttableIconImage.sprite = data.PuttableIcon;
            slotImage.sprite = fullSlotSprite;
            _isFull = true;
            removePuttableButton.enabled = true;
        }

        public void ResetSlot()
        {
            slotImage.sprite = emptySlotSprite;
            puttableIconImage.sprite = null;
            puttableIconImage.enabled = false;
            _puttableData = null;
            _isFull = false;
            removePuttableButton.enabled = false;
        }

        public void RemovePuttable()
        {
            puttablesManagerSocket.Instance.RemovePuttable(_puttableData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnterAction?.Invoke(_puttableData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExitAction?.Invoke(_puttableData);
        }

        /// <summary>
        /// Keyboard or gamepad selection raises the same enter event as hovering, so listeners
        /// treat both alike; on an empty slot the payload is null.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            OnPointerEnterAction?.Invoke(_puttableData);
        }
    }
}
