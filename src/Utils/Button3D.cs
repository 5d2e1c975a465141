/*
 * A clickable button in the 3D world, pointed at by the hand controller's screen position and not
 * by the mouse directly. Each frame Update raycasts from the main camera and sets the hover colour
 * and animator state, or clears the hold when the pointer leaves. The main interaction action sets
 * the hold on performed and fires OnButtonClicked on canceled, so a click needs both a press and a
 * release over the button with no exit in between. Awake caches the camera, an instance of the
 * renderer's material and the hand controller before OnEnable first colours it.
 */
using Handing;
using Menus;
using Player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Utils
{
    public class Button3D : MonoBehaviour
    {
        private Camera _mainCam;
        [SerializeField]
        private LayerMask layerMask;
        [SerializeField]
        private float maxDistance;
        private HandController _handController;
        [SerializeField]
        private Animator animator;
        private Material _buttonMaterial;
        [SerializeField]
        private Color disabledColor;
        [SerializeField]
        private Color regularColor;
        [SerializeField]
        private Color hoverColor;
        [SerializeField]
        private Color holdColor;

        public bool IsHeld => _isHeld;
        /// <summary>
        /// Set by a press over the button; cleared when the pointer leaves, or after a click.
        /// </summary>
        private bool _isHeld;
        [SerializeField]
        public UnityEvent OnButtonClicked;
        [SerializeField]
        private InputActionReference interactionMainControl;

        /// <summary>
        /// Relies on Awake having run first to fill _buttonMaterial.
        /// </summary>
        private void OnEnable()
        {
            _buttonMaterial.color = regularColor;
        }

        private void Awake()
        {
            _mainCam = Camera.main;
            _buttonMaterial = GetComponent<Renderer>().material;
            _handController = FindObjectOfType<HandController>();

            if (!enabled)
            {
                _buttonMaterial.color = disabledColor;
            }
        }

        /// <summary>
        /// The handlers stay subscribed while the component is disabled and are removed only in
        /// OnDestroy, so HandleMainInteraction checks enabled itself.
        /// </summary>
        private void Start()
        {
            interactionMainControl.action.performed += HandleMainInteraction;
            interactionMainControl.action.canceled += HandleMainInteraction;
        }

        private void Update()
        {
            if (IsMouseOver())
            {
                _buttonMaterial.color = hoverColor;
                animator.SetBool("IsHover", true);
            }
            else
            {
                _buttonMaterial.color = regularColor;
                _isHeld = false;
                animator.SetBool("IsHover", false);
                animator.SetBool("IsHold", false);
            }
        }

        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                return;
            }

            // Input is ignored while paused or disabled, or when the cursor isn't over this button.
            if (PauseMenu.IsPaused || !enabled)
            {
                return;
            }

            if (!IsMouseOver())
            {
                return;
            }

            if (context.performed)
            {
                _isHeld = true;
                _buttonMaterial.color = holdColor;
                animator.SetBool("IsHold", true);
                animator.SetBool("IsHover", false);
                return;
            }

            // Release counts as a click only after a press on this button; Update has already
            // cleared _isHeld if the pointer left in between.
            if (context.canceled && _isHeld)
            {
                OnButtonClicked?.Invoke();
                _isHeld = false;
                animator.SetBool("IsHold", false);
            }
        }


        /// <summary>
        /// Tests every hit and not just the nearest, so another collider in the mask lying in front
        /// does not hide this button.
        /// </summary>
        private bool IsMouseOver()
        {
            if (_mainCam == null || _handController == null)
            {
                return false;
            }

            if (!_handController.enabled)
            {
                return false;
            }

            var ray = _mainCam.ScreenPointToRay(_handController.Position);
            var collisions = Physics.RaycastAll(ray, maxDistance, layerMask);

            foreach (var collision in collisions)
            {
                if (gameObject == collision.collider.gameObject)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnDisable()
        {
            _buttonMaterial.color = disabledColor;
        }

        private void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
            interactionMainControl.action.canceled -= HandleMainInteraction;
        }
    }
}
