/*
 * Drives one puttable's card in the selection UI. The card shows the item's localized name, icon,
 * type icon and a label sprite picked by the night and upgrade flags. It tracks two states:
 * unlocked, which makes it interactable, and put, which greys it out and shows the equipped mark.
 * Pointer and selection events forward the data to listeners and enlarge the icon, and
 * SpawnPuttable hands the item to the puttables manager to place.
 */
namespace Hub.Puttables
{
    using System;
    using Localization;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Localization.Components;

    public class PuttableUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
    {
        [SerializeField] private PuttablesManagerSocket puttablesManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;

        [SerializeField] private PuttableData puttableData;

        [SerializeField] private UnityEngine.UI.Image backgroundImage;

        [SerializeField] private UnityEngine.UI.Button puttableButton;
        [SerializeField] private Sprite upgradeHoverSprite;

        [SerializeField] private UnityEngine.UI.Image puttableNameLabelImage;
        [SerializeField] private Sprite decorationNameLabelSprite;
        [SerializeField] private Sprite decorationNightNameLabelSprite;
        [SerializeField] private Sprite upgradeNameLabelSprite;
        [SerializeField] private Sprite upgradeNightNameLabelSprite;

        [SerializeField] private LocalizeStringEvent puttableNameLocalizeEvent;
        [SerializeField] private TMP_Text puttableNameTMP;

        [SerializeField] private UnityEngine.UI.Image puttableIconImage;
        [SerializeField] private UnityEngine.UI.Image puttableTypeImage;
        [SerializeField] private Sprite decorationIcon;
        [SerializeField] private Sprite upgradeIcon;
        [SerializeField] private GameObject lockIcon;
        [SerializeField] private Material grayscaleMaterial;

        /// <summary>
        /// _isPut marks the item as already placed. It is set by BlockPuttable and cleared by
        /// UnblockPuttable.
        /// </summary>
        private bool _isPut = false;
        private bool _isUnlocked = false;

        public string DataId => puttableData.Id;
        public bool IsUnlocked => _isUnlocked;

        /// <summary>
        /// Raised with this card's data on pointer enter and on selection, so mouse hover and
        /// navigation selection reach the same listeners.
        /// </summary>
        public event Action<PuttableData> OnPointerEnterAction;
        public event Action<PuttableData> OnPointerExitAction;

        private void Awake()
        {
            if (puttableData == null)
            {
                return;
            }

            // Cards assigned their data in the inspector fill themselves here. Cards given no data
            // wait for SetPuttableData.
            RefrestPuttableData();
        }

        private void RefrestPuttableData()
        {
            // The name is set through a localized string reference, not plain text, so it follows
            // language changes.
            puttableNameLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetPuttableItemsString(puttableData.PuttableNameTag);
            puttableIconImage.sprite = puttableData.PuttableIcon;
            puttableTypeImage.sprite = puttableData.IsUpgrade ? upgradeIcon : decorationIcon;

            // Two flags choose among four label sprites. For example, a night upgrade gets
            // upgradeNightNameLabelSprite.
            if (puttableData.IsNight)
            {
                puttableNameLabelImage.sprite = puttableData.IsUpgrade
                    ? upgradeNightNameLabelSprite
                    : decorationNightNameLabelSprite;
            }
            else
            {
                puttableNameLabelImage.sprite =
                    puttableData.IsUpgrade ? upgradeNameLabelSprite : decorationNameLabelSprite;
            }

            // White text on night labels and black text on day labels.
            puttableNameTMP.color = puttableData.IsNight ? Color.white : Color.black;

            // The type icon is only ever hidden here, never shown again, so a card that once held
            // a template keeps it hidden.
            if (puttableData.IsTemplate)
            {
                puttableTypeImage.gameObject.SetActive(false);
            }

            if (puttableData.InitiallyUnlocked)
            {
                // UnlockPuttable clears the icon material and re-enables the button. That would
                // undo the grey look of an item already put, so BlockPuttable is reapplied after
                // it.
                UnlockPuttable();
                if (_isPut)
                {
                    BlockPuttable();
                }
            }
        }

        public void SetPuttableData(PuttableData data)
        {
            // Null data is ignored, and the card keeps its current data.
            if (data == null)
            {
                return;
            }

            puttableData = data;
            //image and text color according to night mode in Refresh

            if (data.IsUpgrade)
            {
                backgroundImage.sprite = upgradeBackground;

                // SpriteState is a struct, so it is copied, changed and assigned back. Changing
                // puttableButton.spriteState directly would not take effect.
                UnityEngine.UI.SpriteState tempPuttableButtonSpriteState = puttableButton.spriteState;
                tempPuttableButtonSpriteState.highlightedSprite = upgradeHoverSprite;
                tempPuttableButtonSpriteState.pressedSprite = upgradeHoverSprite;
                tempPuttableButtonSpriteState.selectedSprite = upgradeHoverSprite;
                puttableButton.spriteState = tempPuttableButtonSpriteState;
            }
            else
            {
                // Only the background changes for decorations. Hover sprites set earlier for an
                // upgrade stay in place.
                backgroundImage.sprite = decorationBackground;
            }

            RefrestPuttableData();
        }

        public void ShowArrow()
        {
            arrowImage.SetActive(true);
        }

        [SerializeField] private PuttableData templatePuttableData;
        [SerializeField] private GameObject demoTextObj;

        [SerializeField] private Sprite decorationBackground;
        [SerializeField] private Sprite upgradeBackground;

        [SerializeField] private GameObject equippedImage;
        [SerializeField] private GameObject arrowImage;

        /// <summary>
        /// Shows the demo text and loads the template data, which hides the type icon during the
        /// refresh.
        /// </summary>
        public void SetTemplatePuttableData()
        {
            demoTextObj.SetActive(true);
            puttableData = templatePuttableData;
            RefrestPuttableData();
        }

        /// <summary>
        /// Unlocking does not touch _isPut or the equipped mark. Callers that need the put state
        /// must call BlockPuttable afterwards, as the refresh does.
        /// </summary>
        public void UnlockPuttable()
        {
            _isUnlocked = true;
            puttableButton.interactable = true;
            puttableIconImage.material = null;
            puttableIconImage.color = Color.white;
            lockIcon.SetActive(false);
        }

        /// <summary>
        /// Marks the item as put and greys out its icon. The button stops taking clicks until
        /// UnblockPuttable is called.
        /// </summary>
        public void BlockPuttable()
        {
            _isPut = true;
            puttableButton.interactable = false;
            puttableIconImage.material = grayscaleMaterial;
            equippedImage.SetActive(true);
        }

        public void UnblockPuttable()
        {
            _isPut = false;
            puttableButton.interactable = true;
            puttableIconImage.material = null;
            equippedImage.SetActive(false);
        }

        /// <summary>
        /// Passes this card along with the item's floor and corner settings to the manager
        /// registered in the socket. Instance must be set before this is called.
        /// </summary>
        public void SpawnPuttable()
        {
            puttablesManagerSocket.Instance.SpawnPuttableGhost(puttableData.Puttable,
                this,
                puttableData.IsOnFloor,
                puttableData.IgnoreCornersWhenPutting);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnterAction?.Invoke(puttableData);
            // The icon grows by 10% only on cards that can still be picked: unlocked and not yet
            // put.
            if (_isUnlocked && !_isPut)
            {
                puttableIconImage.transform.localScale = Vector3.one * 1.1f;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExitAction?.Invoke(puttableData);
            // The scale is reset without checking state, so an enlarged icon always shrinks back.
            puttableIconImage.transform.localScale = Vector3.one;
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnPointerEnterAction?.Invoke(puttableData);
            if (_isUnlocked && !_isPut)
            {
                puttableIconImage.transform.localScale = Vector3.one * 1.1f;
            }
        }

        /// <summary>
        /// Resetting here keeps an icon from staying enlarged if the menu is hidden while the
        /// pointer is over it.
        /// </summary>
        private void OnDisable()
        {
            puttableIconImage.transform.localScale = Vector3.one;
        }
    }
}
