/*
 * Casts a ray from the child camera every frame to find the nearest IInteractable, outlines it,
 * shows a type-specific prompt sprite with its cost, and fills a progress bar for hold-type
 * targets. Awake turns the Inspector's typesData into three lookups keyed by component type: the
 * sprite, whether outlines show, and which of two input actions triggers the object. Presses go
 * through Interact, which checks the key, the hold mode and the money before calling the target
 * and deducting its cost. Hold interactions complete inside ManageInteractUI once the hold time is
 * reached. Update keeps the target, its GameObject and its type in step for both paths.
 */
using Menus;
using Money;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using Utils;
using System;

namespace Player
{
    public class InteractableRaycast : MonoBehaviour
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private int maxDistance;
        /// <summary>
        /// GameObject of the collider currently targeted; when it changes, hold progress and
        /// outlines are reset.
        /// </summary>
        private GameObject _raycastedObj;
        private IInteractable _interactableObject;
        private Camera _mainCamera;

        [SerializeField] private Image crosshair;
        [SerializeField] private LayerMask interactableLayer;
        private bool _isCrosshairActive = false;

        [SerializeField] private GameObject canvas;

        /// <summary>
        /// Seconds the interact key has been held on the current hold-type target.
        /// </summary>
        private float _currentObjTime;

        [SerializeField] private InputActionReference interactAction;

        [SerializeField] TypeSprite[] typesData;
        /// <summary>
        /// Key into the three lookups for the current target; stays null until a target has been
        /// set up.
        /// </summary>
        private Type _currentType = null;
        private Dictionary<Type, Sprite> _typesSprites = new Dictionary<Type, Sprite>();
        private Dictionary<Type, bool> _typesOutlines = new Dictionary<Type, bool>();
        private Dictionary<Type, bool> _typesUseAdditionalKey = new Dictionary<Type, bool>();

        [SerializeField] private Image interactImage;
        [SerializeField] private Image interactProgress;
        [SerializeField] private GameObject interactCostLabel;
        [SerializeField] private TMP_Text interactCostTMP;
        [SerializeField] private Animator interactionCostLabelAnimator;
        [SerializeField] private AudioSource notEnoughMoneySound;
        private bool _crosshairAndInteractImageDisabled = false;

        [SerializeField] private InputActionReference interactMain;
        [SerializeField] private InputActionReference interactAdditional;

        /// <summary>
        /// Outlines under the current target, kept so they can be switched off when the target
        /// changes or is lost.
        /// </summary>
        List<Outline> _raycastedObjOutlines = new List<Outline>();

        private bool _uiTurnedOff = false;

        public bool UITurnedOff { get => _uiTurnedOff; }

        private void OnEnable()
        {
            crosshair.enabled = true;
        }

        private void Awake()
        {
            // The first Camera among this object's children supplies the ray's origin and
            // direction.
            _mainCamera = GetComponentInChildren<Camera>();

            for (int i = 0; i < typesData.Length; i++)
            {
                // UseBaseType keys the entry by the parent class of the prefab's first
                // MonoBehaviour, so its subclasses share one entry; otherwise only that exact
                // class matches. A type listed twice keeps its last entry.
                if (typesData[i].UseBaseType)
                {
                    _typesSprites[typesData[i].ObjectPrefab.GetComponent<MonoBehaviour>().GetType().BaseType] = typesData[i].InteractSprite;
                    _typesOutlines[typesData[i].ObjectPrefab.GetComponent<MonoBehaviour>().GetType().BaseType] = typesData[i].EnableOutline;
                    _typesUseAdditionalKey[typesData[i].ObjectPrefab.GetComponent<MonoBehaviour>().GetType().BaseType] = typesData[i].UseAdditionalInteractKey;
                }
                else
                {
                    _typesSprites[typesData[i].ObjectPrefab.GetComponent<MonoBehaviour>().GetType()] = typesData[i].InteractSprite;
                    _typesOutlines[typesData[i].ObjectPrefab.GetComponent<MonoBehaviour>().GetType()] = typesData[i].EnableOutline;
                    _typesUseAdditionalKey[typesData[i].ObjectPrefab.GetComponent<MonoBehaviour>().GetType()] = typesData[i].UseAdditionalInteractKey;
                }
            }

            _currentObjTime = 0;

            // Both actions feed the same Interact handler, which uses the target's type to decide
            // which one it accepts.
            interactMain.action.Enable();
            interactAdditional.action.Enable();

            interactMain.action.performed += Interact;
            interactAdditional.action.performed += Interact;
        }

        private void Update()
        {
            RaycastHit[] hits;
            // RaycastAll returns every collider on the layer within maxDistance in no set order,
            // so the nearest target is chosen further down.
            hits = Physics.RaycastAll(_mainCamera.transform.position, _mainCamera.transform.forward, maxDistance, interactableLayer);

            if (hits.Length != 0)
            {
                // Hits on the layer that carry no IInteractable count as looking at nothing.
                if (!hits.Any(h => h.collider?.GetComponent<IInteractable>() != null))
                {
                    DeactivateCrosshair();
                    _interactableObject = null;
                    return;
                }

                // While a hold-type target is being held and the ray still passes through its
                // collider, it stays selected even if another target is now nearer, so its
                // progress is not lost.
                if (_interactableObject != null && _interactableObject.IsInteractable && _interactableObject.IsHold && interactAction.action.IsPressed())
                {
                    if (hits.Any(h => h.collider == _interactableObject.Collider))
                    {
                        ManageInteractUI(hits.First(h => h.collider == _interactableObject.Collider));
                        return;
                    }
                }

                // Nearest hit that has an IInteractable; the check above guarantees at least one
                // exists.
                RaycastHit hit = hits.Where(h => h.collider?.GetComponent<IInteractable>() != null).OrderBy(h => h.distance).First();
                _interactableObject = hit.collider?.GetComponent<IInteractable>();

                if (_interactableObject != null && _interactableObject.IsInteractable)
                {
                    // Setup runs only when the crosshair was off or the target object changed, not
                    // on every frame spent on the same object.
                    if (!_isCrosshairActive || _raycastedObj != hit.collider.gameObject)
                    {
                        if (_raycastedObj != hit.collider.gameObject)
                        {
                            _currentObjTime = 0;
                            interactProgress.fillAmount = 0;
                        }
                        _raycastedObj = hit.collider.gameObject;

                        // Remove outlines of all objejcts
                        if (_raycastedObjOutlines.Count > 0)
                        {
                            foreach (var outline in _raycastedObjOutlines)
                            {
                                if (outline)
                                {
                                    outline.enabled = false;
                                }
                            }
                        }

                        // A fresh outline list from the new target and its children replaces the
                        // one just disabled.
                        _raycastedObjOutlines = _raycastedObj.GetComponentsInChildren<Outline>().ToList();

                        // Tries the exact class first, then its parent class, which matches
                        // entries registered with UseBaseType.
                        _currentType = _raycastedObj.GetComponent<MonoBehaviour>().GetType();
                        if (!_typesSprites.ContainsKey(_currentType))
                        {
                            _currentType = _raycastedObj.GetComponent<MonoBehaviour>().GetType().BaseType;
                        }

                        ActivateCrosshair();
                    }

                    ManageInteractUI(hit);
                }
                else if (_isCrosshairActive)
                {
                    // A target that stops being interactable while looked at loses its highlight
                    // and its selection.
                    DeactivateCrosshair();
                    _interactableObject = null;
                }
            }
            else if (_isCrosshairActive)
            {
                DeactivateCrosshair();
                _interactableObject = null;
            }
        }

        public void Interact(InputAction.CallbackContext context)
        {
            if (!context.performed)   
            {
                return;
            }
            // The handler stays subscribed to the actions whether or not this component is
            // enabled, and Unity's overloaded == reports a destroyed component as null, so both
            // cases are filtered out here.
            if(this == null || !this.enabled)
            {
                return;
            }

            // A target never interactable since the scene started has no type to look up yet.
            if (PauseMenu.IsPaused || _interactableObject == null || _currentType == null)
            {
                return;
            }

            // Types flagged UseAdditionalInteractKey answer only to interactAdditional, and all
            // other types answer only to interactMain.
            if (_typesUseAdditionalKey[_currentType] && context.action == interactMain.action)
            {
                return;
            }

            if (!_typesUseAdditionalKey[_currentType] && context.action == interactAdditional.action)
            {
                return;
            }

            // Hold-type targets ignore presses; they complete in ManageInteractUI after their hold
            // time.
            if (_interactableObject.IsHold)
            {
                return;
            }

            if(!_interactableObject.IsInteractable)
            {
                return;
            }

            // The cost is checked before interacting and deducted afterwards; a shortfall only
            // plays the label animation and the sound.
            if(!moneyManagerSocket.Instance.HasEnoughMoney(_interactableObject.InteractCost))
            {
                interactionCostLabelAnimator.SetTrigger("NotEnoughMoney");
                notEnoughMoneySound.Play();
                return;
            }

            _interactableObject.Interact(gameObject);
            moneyManagerSocket.Instance.DeductAmountFromBag(_interactableObject.InteractCost);

            // Clearing the target makes a repeat press before the next Update do nothing; Update
            // selects it again if it is still in view.
            _interactableObject = null;
        }

        private void ManageInteractUI(RaycastHit hit)
        {
            if (_currentType == null)
            {
                return;
            }

            if(_crosshairAndInteractImageDisabled)
            {
                return; 
            }

            if (_raycastedObj == hit.collider.gameObject)
            {
                // Progress is elapsed hold time over HoldTime, e.g. 0.5 s into a 2 s hold fills
                // 0.25; releasing the key resets it to 0.
                if (_interactableObject.IsHold && interactAction.action.IsPressed())
                {
                    _currentObjTime += Time.deltaTime;
                    interactProgress.fillAmount = _currentObjTime / _interactableObject.HoldTime;
                }
                else
                {
                    _currentObjTime = 0;
                    interactProgress.fillAmount = 0;
                }

                // On completion the target is used, its cost is deducted and progress restarts, so
                // keeping the key down can fire it again after another full HoldTime.
                if (_interactableObject.IsHold && _currentObjTime >= _interactableObject.HoldTime)
                {
                    _interactableObject.Interact(gameObject);
                    moneyManagerSocket.Instance.DeductAmountFromBag(_interactableObject.InteractCost);
                    _currentObjTime = 0;
                    interactProgress.fillAmount = 0;
                }

                // The prompt and cost label are set up once, when the prompt becomes visible,
                // rather than every frame; the label appears only for a positive cost.
                if (!interactImage.gameObject.activeSelf)
                {
                    interactImage.gameObject.SetActive(true);

                    if(_interactableObject.InteractCost > 0)
                    {
                        interactCostLabel.SetActive(true);
                        interactCostTMP.text = _interactableObject.InteractCost.ToString();
                    }
                    else
                    {
                        interactCostLabel.SetActive(false);
                    }
                }
            }
            else
            {
                // The hit is not the tracked object, so progress and the prompt are cleared.
                _currentObjTime = 0;
                interactProgress.fillAmount = 0;
                interactImage.gameObject.SetActive(false);
                interactCostLabel.SetActive(false);
            }
        }

        private void ActivateCrosshair()
        {
            // Outlines light up only if the type's entry enables them; the active flag is set even
            // when the prompt UI is suppressed.
            if (_typesOutlines[_currentType])
            {
                foreach (var outline in _raycastedObjOutlines)
                {
                    outline.enabled = true;
                }
            }

            _isCrosshairActive = true;

            if(_crosshairAndInteractImageDisabled)
            {
                return;
            }

            interactImage.enabled = true;
            if(_interactableObject.InteractCost > 0)
            {
                interactCostLabel.SetActive(true);
                interactCostTMP.text = _interactableObject.InteractCost.ToString();
            }

            if (_currentType != null)
            {
                interactImage.sprite = _typesSprites[_currentType];
            }
        }

        /// <summary>
        /// With resetTime false, hold progress and the prompt's GameObject state are kept, and only
        /// the image component and the cost label are hidden.
        /// </summary>
        private void DeactivateCrosshair(bool resetTime = true)
        {
            if (_currentType != null)
            {
                if (_typesOutlines[_currentType])
                {
                    foreach (var outline in _raycastedObjOutlines)
                    {
                        // Unity's bool conversion skips Outline components destroyed since the
                        // list was built.
                        if (outline)
                        {
                            outline.enabled = false;
                        }
                    }
                }
            }

            _isCrosshairActive = false;

            if (_crosshairAndInteractImageDisabled)
            {
                return;
            }

            if (interactImage)
            {
                interactImage.enabled = false;

                interactCostLabel.SetActive(false);
            }

            if (resetTime)
            {
                _currentObjTime = 0;
                interactProgress.fillAmount = 0;
                interactImage.gameObject.SetActive(false);
                interactCostLabel.SetActive(false);
            }
        }

        private void OnDisable()
        {
            _isCrosshairActive = false;
            // Passing false keeps hold progress; the crosshair, prompt and label below are then
            // hidden, each checked in case it was already destroyed.
            DeactivateCrosshair(false);

            if (crosshair)
                crosshair.enabled = false;

            if (interactImage)
                interactImage.enabled = false;

            if (interactCostLabel) 
                interactCostLabel.SetActive(false);
        }
    }
}
