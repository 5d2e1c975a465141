/*
 * Base for a handing stage component. Subclasses call StartHandingStage to show the bag, hand and
 * UI. While the stage runs, Update calls their ManageCamerasTransition every unpaused frame and
 * keeps the bag's pockets locked whenever the hand cannot hold cash. OnDisable puts the regular
 * camera back above the bag camera and stops the stage, so disabling the component is enough to
 * leave it.
 */
using Bag;
using Cinemachine;
using Menus;
using UnityEngine;

namespace Handing {
    public abstract class HandingState : MonoBehaviour {

        [SerializeField] protected CinemachineVirtualCamera regularVirtualCam;
        [SerializeField] protected CinemachineVirtualCamera bagVirtualCam;
        [SerializeField] protected BagUnit bag;
        [SerializeField] protected GameObject handingUI;
        [SerializeField] protected HandController handController;
        /// <summary>
        /// Fraction of Screen.height measured up from the bottom; for example, 0.2 on a 1080-pixel
        /// screen puts the edge at 216.
        /// </summary>
        [SerializeField] protected float lowerScreenThreshold;
        /// <summary>
        /// Fraction measured down from the top: 0.2 on a 1080-pixel screen gives 1080 − 216 = 864,
        /// and only y above 864 counts.
        /// </summary>
        [SerializeField] protected float upperScreenThreshold;

        protected bool _isBagViewOn;
        protected bool _isHandingStage;

        public bool IsBagViewOn => _isBagViewOn;
        public bool IsHandingStage => _isHandingStage;

        protected abstract void ManageCamerasTransition();

        protected virtual void OnEnable() {
            _isHandingStage = false;
        }

        protected virtual void Update() {
            if(PauseMenu.IsPaused) {
                return;
            }
            if(_isHandingStage) {
                ManageCamerasTransition();
                bag.ForbidPocketsInteraction = !handController.CanHoldCash;
            }
        }

        protected virtual void StartHandingStage() {
            bag.gameObject.SetActive(true);
            handController.enabled = true;
            handingUI.SetActive(true);
            _isHandingStage = true;
        }

        protected virtual void StopHandingStage() {
            bag.gameObject.SetActive(false);
            _isHandingStage = false;
            // Unity null checks, so stopping still works when the controller or UI was already
            // destroyed.
            if(handController) {
                handController.enabled = false;
            }
            if(handingUI) {
                handingUI.SetActive(false);
            }
        }

        protected virtual bool IsMouseInLowerScreen() {
            var wantedHeight = lowerScreenThreshold * Screen.height;
            return handController.Position.y < wantedHeight;
        }

        protected virtual bool IsMouseInUpperScreen() {
            var wantedHeight = Screen.height - upperScreenThreshold * Screen.height;
            return handController.Position.y > wantedHeight;
        }

        protected virtual void OnDisable() {
            regularVirtualCam.Priority = 1;
            bagVirtualCam.Priority = 0;
            _isBagViewOn = false;
            bag.BoxCollider.enabled = false;
            StopHandingStage();
        }
    }
}
