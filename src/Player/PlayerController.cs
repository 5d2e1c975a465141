/*
 * Drives first-person walking with a CharacterController. Each unpaused frame, the move input is
 * read, walk or run speed is chosen, the speed is scaled by the current modifier and the bus's
 * water slowdown, and gravity is added. Hand animations follow the result. In a level, the first
 * floor-layer collision records a height that is then pinned every frame. Bus triggers report
 * whether the player is aboard, and enabling or disabling the component turns the camera
 * controller and controls UI on or off with it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Cinemachine;
using Handing.Shop.SellableItems.LegUpgrade;
using StateControl;

namespace Player
{
    public class PlayerController : MonoBehaviour
    {
        [SerializeField] private StateController stateController;
        
        [SerializeField] private InputActionReference moveAction;
        [SerializeField] private CameraController cameraController;
        [SerializeField] private HandsAnimations handsAnimations;
        
        [SerializeField] private float walkSpeed;
        [SerializeField] private float runSpeed;
        private float _currentSpeed;
        private bool _isRunning;

        #region SpeedModifier

        private float _speedModifier = 1;

        #endregion
        
        [SerializeField] private float gravity;
        private float _velocityY;
        
        private CharacterController _controller;
        private Vector3 _moveDirection;

        public bool IsRunning => _isRunning;

        public Vector3 MoveDirection => _moveDirection;

        public bool IsMoving => _moveDirection != Vector3.zero;

        public bool CantMove
        {
            set => _cantMove = value;
        }

        [SerializeField] private bool isInLevel = true;
        [SerializeField] private LayerMask floorMask;
        /// <summary>
        /// −1 means no floor height has been recorded yet. Update and OnCollisionEnter both test
        /// against this sentinel.
        /// </summary>
        private float _floorYPos = -1;

        [SerializeField] private GameObject controlsUI;

        private bool _cantMove = false;

        private void OnEnable()
        {
            cameraController.enabled = true;
            controlsUI.SetActive(true);
        }

        private Bus.BusUnit _busUnit;
        [SerializeField] private LayerMask busMask;

        private void Awake()
        {
            _controller = GetComponent<CharacterController>();
            // The bus is looked up in the parents first, then anywhere in the scene.
            _busUnit = GetComponentInParent<Bus.BusUnit>();
            if (_busUnit == null)
            {
                _busUnit = FindObjectOfType<Bus.BusUnit>();
            }
            
            stateController.OnStunnedState += () =>
            {
                // Entering the stunned state shows the controls UI again.
                controlsUI.SetActive(true);
            };
        }

        private void Update()
        {
            if (Menus.PauseMenu.IsPaused) return;
            if (GameEnd.GameEndManager.IsGameEnd) return;
            // A locked player also skips animation updates and the height pin below.
            if (_cantMove) return;
            UpdateMovement();
            UpdateAnimations();
            if (isInLevel && _floorYPos != -1)
            {
                // Once recorded, the floor height overrides any vertical movement, so gravity and
                // slopes cannot change the player's Y in a level.
                transform.position = new Vector3(transform.position.x, _floorYPos, transform.position.z);
            }
        }
    

        private void UpdateMovement()
        {
            // The Vector2 input becomes a Vector3 with z = 0. Its y is the forward/back input,
            // which is used as forward below.
            _moveDirection = moveAction.action.ReadValue<Vector2>();

            if (_controller.isGrounded)
            {
                _velocityY = 0;  // Reset vertical velocity when grounded
            }
            // Gravity is still added after the reset, so a grounded player is pushed slightly down
            // each frame, which keeps the CharacterController reporting isGrounded.
            _velocityY += gravity * Time.deltaTime;  // Apply gravity
            
            _currentSpeed = _isRunning ? runSpeed : walkSpeed;
            // The factors multiply. For example, walkSpeed 4 with a modifier of 0.5 and a water
            // slowdown of 0.8 gives 4 × 0.5 × 0.8 = 1.6.
            _currentSpeed *= _speedModifier;

            if (_busUnit != null)
            {
                _currentSpeed *= _busUnit.WaterSlowdownModifier;
            }
            
            Vector3 move = (transform.forward * _moveDirection.y + transform.right * _moveDirection.x) * _currentSpeed + Vector3.up * _velocityY;
            // Horizontal speed and vertical velocity are both per second, so the whole vector is
            // scaled by deltaTime once.
            _controller.Move(move * Time.deltaTime);
        }

        public void Sprint(InputAction.CallbackContext context)
        {
            if (Menus.PauseMenu.IsPaused) return;
            if (context.performed)
            {
                // Running lasts from the sprint action's performed phase until its canceled phase.
                // Other phases leave the state unchanged.
                _isRunning = true;
            }
            else if (context.canceled)
            {
                _isRunning = false;
            }
        }
    
        private void UpdateAnimations()
        {
            if (_moveDirection == Vector3.zero)
            {
                handsAnimations.UnsetEverything();
            }
            else
            {
                if (!_isRunning)
                {
                    handsAnimations.SetIsWalking();
                }
                else
                {
                    handsAnimations.SetIsRunning();
                }
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            if(!isInLevel) return;
            // Only the first floor contact in a level sets the pinned height. Later contacts are
            // ignored.
            if (_floorYPos == -1 && (floorMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                _floorYPos = transform.position.y;
            }
        }

        public void ChangeSpeedModifier(float modifier)
        {
            // The modifier replaces the current value rather than stacking with it.
            // RefreshSpeedModifier puts it back to 1.
            _speedModifier = modifier;
        }

        public void RefreshSpeedModifier()
        {
            _speedModifier = 1;
        }

        private void OnDisable()
        {
            // controlsUI is null-checked here but not in OnEnable.
            if (controlsUI != null)
            {
                controlsUI.SetActive(false);
            }
            cameraController.enabled = false;
            handsAnimations.UnsetEverything();
        }

        private void OnTriggerEnter(Collider other)
        {
            if ((busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                // The bus is told when the player enters a bus-layer trigger and, in
                // OnTriggerExit, when the player leaves one.
                _busUnit.PlayerInBus = true;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if ((busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                _busUnit.PlayerInBus = false;
            }
        }
    }
}
