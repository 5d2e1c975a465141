/*
 * Makes one ragdoll bone grabbable through IInteractable. While held, the bone is kinematic and
 * FixedUpdate moves it along the main camera's forward ray, stopping short of obstacles; releasing
 * the interact input returns it to physics. Through LocationToCopy it can instead follow another
 * transform every LateUpdate. It also tracks exits from bus triggers and plays weak, medium or
 * strong hit sounds by impact speed, with a cooldown. The owning controller supplies its masks and
 * input action before Start subscribes to the action's canceled event.
 */
using System;
using Bus;
using Menus;
using Passengers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace Utils.Ragdolls
{
    public class RagdollBone : MonoBehaviour, IInteractable
    {
        [SerializeField] private LayerMask busMask;

        /// <summary>
        /// Seconds that must pass after a hit sound before another one can play; Update counts the
        /// timer down.
        /// </summary>
        private float _ragdollBoneHitSoundCooldown = 1f;
        private float _hitWeakSoundThreshold = 2f;
        private float _hitMediumSoundThreshold = 5.5f;
        private float _hitStrongSoundThreshold = 10f;
        
        private LayerMask _collisionSoundMask;

        private bool _hasleftBus;

        private Rigidbody _rb;
        private PassengerSounds _soundsController;
        
        private float _ragdollBoneHitSoundCooldownTimer;
        private bool _forbidHitSounds;
        private bool _forbidInteraction;

        /// <summary>
        /// Holding distance never drops below 2.25, and the bone stays 0.5 short of the measured
        /// point.
        /// </summary>
        private float _minDistanceToCam = 2.25f;
        private float _distanceOffset = .5f;
        
        private LayerMask _obstaclesMask;

        private InputActionReference _interactAction;
        
        [SerializeField] private float interactionMoveSmooth = 15f;

        private bool _isInteracted;
        private float _initialDistanceToCam;
        private Camera _mainCam;

        private Vector3 _copyLocationPosOffset = Vector3.zero;

        private Transform _locationToCopy;
        /// <summary>
        /// A non-null value makes the bone kinematic with no gravity so LateUpdate can place it.
        /// Null restores physics and resets the offset, so set CopyLocationPosOffset after
        /// assigning a target.
        /// </summary>
        public Transform LocationToCopy
        {
            get => _locationToCopy;
            set
            {
                _locationToCopy = value;
                if (value != null)
                {
                    _rb.isKinematic = true;
                    _rb.useGravity = false;
                }
                else
                {
                    _rb.isKinematic = false;
                    _rb.useGravity = true;
                    _copyLocationPosOffset = Vector3.zero;
                }
            }
        }

        public Vector3 CopyLocationPosOffset
        {
            set => _copyLocationPosOffset = value;
        }

        public LayerMask CollisionSoundMask
        {
            set => _collisionSoundMask = value;
        }
        public bool HasLeftBus
        {
            get => _hasleftBus;
            set => _hasleftBus = value;
        }

        public bool ForbidHitSounds
        {
            set => _forbidHitSounds = value;
        }

        public bool ForbidInteraction
        {
            set => _forbidInteraction = value;
        }

        public LayerMask ObstaclesMask
        {
            set => _obstaclesMask = value;
        }

        public InputActionReference InteractAction
        {
            set => _interactAction = value;
        }

        public bool IsInteracted => _isInteracted;
        public event Action OnInteracted;

        public event Action OnStopInteracted;

        private void Start()
        {
            _rb = GetComponent<Rigidbody>();
            _mainCam = Camera.main;
            _soundsController = GetComponentInParent<PassengerSounds>();
            // _interactAction must already be assigned when Start runs, or this line throws.
            _interactAction.action.canceled += CancelInteraction;
        }

        public void Interact(GameObject interactor)
        {
            if (_forbidInteraction)
            {
                return;
            }
            TurnOnInteraction();
        }
        
        private void TurnOnInteraction()
        {
            // Listeners run before the bone changes its own state, so a listener that clears
            // LocationToCopy is overridden by the kinematic settings below.
            OnInteracted?.Invoke();
            
            _isInteracted = true;
            // The distance to the camera at grab time is kept minus the offset. For example, a
            // bone 3 units away is held at 2.5.
            _initialDistanceToCam =
                Vector3.Distance(_mainCam.transform.position, transform.position) - _distanceOffset;
            
            _rb.isKinematic = true;
            _rb.useGravity = false;
            _soundsController.PlayPickedUpSound();
        }

        public void TurnOffInteraction()
        {
            // _rb is assigned in Start, so a release before Start has run does nothing.
            if (_rb == null)
            {
                return;
            }
            _initialDistanceToCam = 0;
            _rb.isKinematic = false;
            _rb.useGravity = true;
            _isInteracted = false;
            _soundsController.PlayLetGoSound();

            OnStopInteracted?.Invoke();

        }

        public bool IsInteractable => true;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0f;

        private void OnTriggerExit(Collider other)
        {
            // Layer bit test: for example, a collider on layer 8 matches when bit 256 of the mask
            // is set.
            if ((busMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                _hasleftBus = true;
            }
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if ((busMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                _hasleftBus = false;
            }
        }
        
        private void OnCollisionEnter(Collision other)
        {
            // Cooldown and the muting flag are checked first, so these collisions produce no sound
            // and do not restart the timer.
            if (_ragdollBoneHitSoundCooldownTimer > 0)
            {
                return;
            }
            if (_forbidHitSounds)
            {
                return;
            }
            if ((_collisionSoundMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var magnitude = other.relativeVelocity.magnitude;
                // Impact speed picks the sound: 1.5 plays nothing, 3 plays weak, 7 plays medium
                // and 12 plays strong.
                if (magnitude < _hitWeakSoundThreshold)
                {
                    return;
                }
                if (magnitude < _hitMediumSoundThreshold)
                {
                    _soundsController.PlayRagdollBoneHitWeakSound();
                }
                else if (magnitude < _hitStrongSoundThreshold)
                {
                    _soundsController.PlayRagdollBoneHitMediumSound();
                }
                else
                {
                    _soundsController.PlayRagdollBoneHitStrongSound();
                }

                // The timer restarts only when a sound actually played.
                _ragdollBoneHitSoundCooldownTimer = _ragdollBoneHitSoundCooldown;
            }
        }

        private void Update()
        {
            if (_ragdollBoneHitSoundCooldownTimer > 0)
            {
                _ragdollBoneHitSoundCooldownTimer -= Time.deltaTime;
            }
        }

        private void LateUpdate()
        {
            if (_locationToCopy != null)
            {
                // Runs after Update so the bone follows the target's final position for the frame,
                // shifted by the offset but taking the target's rotation unchanged.
                transform.position = _locationToCopy.position + _copyLocationPosOffset;
                transform.rotation = _locationToCopy.rotation;
            }
        }

        private void CancelInteraction(InputAction.CallbackContext context)
        {
            if (!context.canceled)
            {
                return;
            }
            
            // A release that happens while the game is paused is ignored, and the bone stays held.
            if (PauseMenu.IsPaused)
            {
                return;
            }

            if (!_isInteracted)
            {
                return;
            }

            TurnOffInteraction();
        }

        private void FixedUpdate()
        {
            if (!_isInteracted)
            {
                return;
            }

            // Writes the field directly, not through the setter, so the kinematic settings from
            // the grab stay in place.
            _locationToCopy = null;
            
            var distance = _initialDistanceToCam;
            // For example, an initial distance of 1.5 is raised to 2.25.
            if (_initialDistanceToCam < _minDistanceToCam)
            {
                distance = _minDistanceToCam;
            }

            if (Physics.Raycast(_mainCam.transform.position, _mainCam.transform.forward, out var hit,
                    distance, _obstaclesMask))
            {
                // An obstacle on the camera ray shortens the distance. For example, a hit 3 units
                // away holds the bone at 2.5.
                distance = Vector3.Distance(_mainCam.transform.position, hit.point) - _distanceOffset;
            }

            var point = _mainCam.transform.position + _mainCam.transform.forward * distance;
            _rb.MovePosition(point);
        }

        public void TurnOnInterpolation()
        {
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
        }

        public void TurnOffInterpolation()
        {
            _rb.interpolation = RigidbodyInterpolation.None;
        }
    }
}
