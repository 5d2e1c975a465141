/*
 * Drives the first-person view each frame: mouse input yaws this object and pitches the regular
 * Cinemachine camera, and while the player controller reports movement the camera's local height
 * bobs on a sine wave that also times footstep sounds. Look and bob both stop while the game is
 * paused or over. Start caches the Perlin noise component, the bag camera's pitch and the camera's
 * resting height, and later frames and shakes depend on these, so ShakeCamera needs Start to have
 * run first. Shakes, sensitivity and field of view are set from outside through the public
 * methods.
 */
using Cinemachine;
using GameEnd;
using Menus;
using System.Collections;
using Utils;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField] private CinemachineVirtualCamera regularVirtualCamera;
        [SerializeField] private CinemachineVirtualCamera bagVirtualCamera;
        [SerializeField] private CinemachineVirtualCamera freeVirtualCamera;

        [SerializeField] private float mouseSensitivity;
        [SerializeField] private InputActionReference mouseAxisCameraAction;
        [SerializeField] private PlayerController playerController;
        public float baseMoveSpeed = 10f;
        public float sprintMultiplier = 3f;
        private bool _freeCameraOn = false;
        [SerializeField] private InteractableRaycast interactableRaycast;

        private float _cameraPitch;

        [SerializeField] private float walkBobSpeed;
        [SerializeField] private float walkBobAmount;
        [SerializeField] private float runBobSpeed;
        [SerializeField] private float runBobAmount;
        private float _bobTimer;

        [SerializeField] private PlayerSounds soundsController;
        private bool _stepSoundPlayed;

        /// <summary>
        /// Resting local height of the regular camera, read in Start; bobbing offsets from it and
        /// idle frames return to it.
        /// </summary>
        private float _defaultYCamPos;
        float _bagCameraX;

        private Coroutine _shakeCoroutine;
        private CinemachineBasicMultiChannelPerlin noise;

        [SerializeField] Sway handsSway;

        [SerializeField] GameObject hands;
        [SerializeField] GameObject leg;

        private Vector2 rotation;

        private void OnEnable()
        {
            // Euler angles come back in 0..360, so a camera tilted 10 degrees upward reads 350;
            // subtracting 360 turns that into -10 so the -90..90 clamp starts from the right side.
            _cameraPitch = regularVirtualCamera.transform.eulerAngles.x;
            if (_cameraPitch > 90f)
            {
                _cameraPitch = _cameraPitch - 360f;
            }
            
            handsSway.enabled = true;
        }

        public void Start()
        {
            noise = regularVirtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            _bagCameraX = bagVirtualCamera.transform.localEulerAngles.x;
            _defaultYCamPos = regularVirtualCamera.transform.localPosition.y;

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        private void Update()
        {
            if (PauseMenu.IsPaused)
            {
                return;
            }

            if (GameEndManager.IsGameEnd)
            {
                return;
            }

            UpdateMouseLook();
            UpdateBobbing();
        }

        private void UpdateMouseLook()
        {
            Vector2 mouseDelta = new Vector2(mouseAxisCameraAction.action.ReadValue<Vector2>().x, mouseAxisCameraAction.action.ReadValue<Vector2>().y);

            // PlayerPrefs.GetInt returns 0 for a missing key, so both axes stay uninverted until
            // the setting is saved as 1.
            if (PlayerPrefs.GetInt("invertXAxis") == 1)
            {
                mouseDelta.x *= -1;
            }

            if (PlayerPrefs.GetInt("invertYAxis") == 1)
            {
                mouseDelta.y *= -1;
            }

            // Moving the mouse up gives a positive y, and in Unity a negative X rotation tilts the
            // view upward, hence the subtraction before clamping.
            _cameraPitch -= mouseDelta.y * mouseSensitivity;
            _cameraPitch = Mathf.Clamp(_cameraPitch, -90f, 90f);

            regularVirtualCamera.transform.localEulerAngles = Vector3.right * _cameraPitch;
            // The bag camera's local pitch is reset to its start value every frame, so it never
            // follows mouse pitch.
            bagVirtualCamera.transform.localEulerAngles = new Vector3(_bagCameraX, 0f, 0f);
            // Yaw goes on this object's own transform, while pitch stays on the camera's local
            // rotation.
            transform.Rotate(Vector3.up * mouseDelta.x * mouseSensitivity);
        }

        private void UpdateBobbing()
        {
            // A 0.1 dead zone on either move axis decides whether the player counts as moving.
            if (Mathf.Abs(playerController.MoveDirection.x) > 0.1f || Mathf.Abs(playerController.MoveDirection.y) > 0.1f)
            {
                if (playerController.IsRunning)
                {
                    // The timer grows by speed times frame time, so the sine completes a cycle
                    // every 2π/speed seconds; a runBobSpeed of 14 gives about 0.45 s per cycle.
                    _bobTimer += Time.deltaTime * runBobSpeed;
                    regularVirtualCamera.transform.localPosition = new Vector3(regularVirtualCamera.transform.localPosition.x, _defaultYCamPos + Mathf.Sin(_bobTimer) * runBobAmount, regularVirtualCamera.transform.localPosition.z);
                }
                else
                {
                    _bobTimer += Time.deltaTime * walkBobSpeed;
                    regularVirtualCamera.transform.localPosition = new Vector3(regularVirtualCamera.transform.localPosition.x, _defaultYCamPos + Mathf.Sin(_bobTimer) * walkBobAmount, regularVirtualCamera.transform.localPosition.z);
                }

                // One footstep per bob cycle: the sound plays when the sine dips below -0.95, near
                // its lowest point, and the flag blocks repeats until the sine climbs back above
                // that.
                if (Mathf.Sin(_bobTimer) < -0.95f && !_stepSoundPlayed)
                {
                    soundsController.PlayStepSound();
                    _stepSoundPlayed = true;
                }
                else if( _stepSoundPlayed && !(Mathf.Sin(_bobTimer) < -0.95f))
                {
                    _stepSoundPlayed = false;
                }
            }
            else
            {
                // Standing still snaps the camera back to its resting height; _bobTimer is kept,
                // so bobbing resumes from the same phase.
                regularVirtualCamera.transform.localPosition = new Vector3(regularVirtualCamera.transform.localPosition.x, _defaultYCamPos + 0, regularVirtualCamera.transform.localPosition.z);
            }

            
        }

        public void ShakeCamera(CameraShakeEventArgs args)
        {
            // A missing screenshake preference reads as 0, so shakes stay off until the setting is
            // stored as nonzero.
            if (PlayerPrefs.GetInt("screenshake") == 0)
            {
                return;
            }

            // Stopping a running shake first keeps its pending reset from zeroing the noise
            // partway through the new one.
            if (_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
            }

            _shakeCoroutine = StartCoroutine(ShakeCameraCoroutine(args));
        }

        /// <summary>
        /// Holds the given Perlin gains for args.Duration seconds of scaled time, so Time.timeScale
        /// stretches it, then sets both gains back to zero.
        /// </summary>
        private IEnumerator ShakeCameraCoroutine(CameraShakeEventArgs args)
        {
            noise.m_AmplitudeGain = args.Amplitude;
            noise.m_FrequencyGain = args.Frequency;

            yield return new WaitForSeconds(args.Duration);

            noise.m_AmplitudeGain = 0f;
            noise.m_FrequencyGain = 0f;
        }

        public void SetSensitivity(float sensitivity)
        {
            mouseSensitivity = sensitivity; 
        }

        /// <summary>
        /// Applies to the regular and free cameras only; the bag camera's lens is left unchanged.
        /// </summary>
        public void SetFOV(float fov)
        {
            regularVirtualCamera.m_Lens.FieldOfView = fov;
            freeVirtualCamera.m_Lens.FieldOfView = fov;
        }

        private void OnDisable()
        {
            handsSway.enabled = false;
        }

        private void ManageFreeCamera()
		{
			// Uses legacy Input Manager axes rather than the Input System action used for normal
			// look; pitch and yaw accumulate in rotation, and pitch is clamped to ±89 so the view
			// never flips past vertical.
			rotation.x += -Input.GetAxis("Mouse Y") * mouseSensitivity;
			rotation.y += Input.GetAxis("Mouse X") * mouseSensitivity;
			rotation.x = Mathf.Clamp(rotation.x, -89f, 89f);
            freeVirtualCamera.transform.rotation = Quaternion.Euler(rotation.x, rotation.y, 0);

			// Either Shift key multiplies the speed, e.g. 10 × 3 = 30 units per second with the
			// default values.
			float currentMoveSpeed = baseMoveSpeed;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				currentMoveSpeed *= sprintMultiplier;
			}
			Vector3 moveOffset = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));

			// E and Q add vertical movement on top of the horizontal and vertical axes.
			if (Input.GetKey(KeyCode.E))
			{
				moveOffset.y += 1f;
			}
			if (Input.GetKey(KeyCode.Q))
			{
				moveOffset.y -= 1f;
			}

            // Self space moves along the camera's own facing, and scaling by frame time keeps the
            // speed independent of frame rate.
            freeVirtualCamera.transform.Translate(moveOffset * currentMoveSpeed * Time.deltaTime, Space.Self);
		}
	}
}
