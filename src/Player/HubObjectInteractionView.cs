/*
 * While a hub object is assigned, eases the player each frame toward that object's stand location
 * and turns the body and camera to face its look-at point. Assigning the property also starts the
 * object's interaction with this GameObject, and disabling the component drops the target, which
 * stops the easing.
 */
using Cinemachine;
using Hub;
using UnityEngine;

namespace Player
{
    public class HubObjectInteractionView : MonoBehaviour
    {
        [SerializeField] private CameraController cameraController;
        [SerializeField] private CinemachineVirtualCamera regularVirtualCam;
        [SerializeField] private float transitionMovementSpeed;
        [SerializeField] private float transitionRotationSpeed;
        private InteractableHubObject _activeHubObject;

        public InteractableHubObject ActiveHubObject { set { _activeHubObject = value; 
                _activeHubObject.ActivateInteraction(gameObject); } }

        private void Update()
        {
            UpdateTransform();
        }

        private void UpdateTransform()
        {
            if (_activeHubObject == null)
            {
                return;
            }

            // The direction runs from the camera, not the body, to the look target, so the camera
            // ends up aimed at it.
            Vector3 lookDirection = _activeHubObject.LookAtLevel.transform.position - regularVirtualCam.transform.position;
            lookDirection.Normalize();
            Quaternion newBodyRotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookDirection), transitionRotationSpeed * Time.deltaTime);
            // Only yaw is kept, so the body stays upright while the camera takes the pitch.
            transform.eulerAngles = new Vector3(0, newBodyRotation.eulerAngles.y, 0);

            Quaternion newCamRotation = Quaternion.Slerp(regularVirtualCam.transform.rotation, Quaternion.LookRotation(lookDirection), transitionRotationSpeed * Time.deltaTime);
            regularVirtualCam.transform.eulerAngles = newCamRotation.eulerAngles;


            // Lerping by speed × deltaTime covers a fixed share of the remaining gap each frame,
            // e.g. speed 6 at 60 fps closes 10% per frame and slows as it nears the spot.
            transform.position = Vector3.Lerp(transform.position, _activeHubObject.StandLocation.position, transitionMovementSpeed * Time.deltaTime);
        }

        private void OnDisable()
        {
            _activeHubObject = null;
        }
    }
}
