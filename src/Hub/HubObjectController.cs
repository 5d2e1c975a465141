/*
 * Handing state active while the player is engaged with a hub object. Subscribed in Start, the
 * cancel input returns the hub to the regular state through the socket. It returns early when the
 * state is disabled or the game is paused, and when a routes table leaderboard should take the
 * input instead. Proceed ends the interaction only for objects that allow it. On enable and
 * disable it raises UnityEvents and switches off bag pocket colliders, and its handing stage hides
 * the handing UI and the bag.
 */
using Handing;
using Menus;
using UnityEngine;
using Cinemachine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Hub{
    public class HubObjectController : HandingState{
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private HandingSounds soundsController;

        /// <summary>
        /// Write-only; setting true starts the handing stage immediately, while false only stores
        /// the flag.
        /// </summary>
        private bool _withHanding;
        public bool WithHanding{
            set{
                _withHanding = value;
                if (value){
                    StartHandingStage();
                }
            }
        }
        public UnityEvent OnEnabled;
        public UnityEvent OnDisabled;

        [SerializeField] private InputActionReference cancelInteractionAction;
        [SerializeField] private PauseMenu pauseMenu;
        

        void Start(){
            cancelInteractionAction.action.performed += CancelInteraction;
        }

        protected override void OnEnable(){
            base.OnEnable();
            OnEnabled?.Invoke();
            bag.TurnOffPocketsColliders();
        }

        protected override void Update(){
            base.Update();
            if (PauseMenu.IsPaused){ }
        }

        public void CancelInteraction(InputAction.CallbackContext context){
            if (!context.performed) return;
            // A destroyed Unity object compares equal to null, so this check stops a late callback
            // from acting on it.
            if (this == null || !enabled) return;
            if (PauseMenu.IsPaused) return;

            // While a routes table leaderboard is open, a gamepad cancel only closes the
            // leaderboards and other devices do nothing. The interaction is left only when no
            // leaderboard is open, and never while its scrollbar is being edited.
            if (hubManagerSocket.Instance.ActiveHubObject is RoutesTable){
                var table = hubManagerSocket.Instance.ActiveHubObject as RoutesTable;
                if (table.IsLeaderboardScrollbarEditing) return;

                if (table.IsLeaderboardActive){
                    if (context.control.device is Gamepad){
                        table.HideLeaderboards();
                    }
                    return;
                }
            }
            
            StartCoroutine(CancelInteractionConsideringPause(context.control.device is Gamepad));
        }

        private System.Collections.IEnumerator CancelInteractionConsideringPause(bool isGamepad){
            // For non-gamepad input it raises the pause menu's PauseProcessing flag and waits
            // until the pause menu clears it before leaving; gamepad input leaves on the same
            // frame.
            if (!isGamepad){
                pauseMenu.PauseProcessing = true;
                yield return new WaitUntil(() => !pauseMenu.PauseProcessing);
            }
            
            hubManagerSocket.Instance.ActivateRegularState();
        }

        public void Proceed(InputAction.CallbackContext context){
            if (!enabled) return;
            if (!context.performed) return;
            if (PauseMenu.IsPaused) return;

            // Objects with proceedEndsInteraction off ignore the proceed input entirely.
            if (!hubManagerSocket.Instance.ActiveHubObject.ProceedEndsInteraction) return;
            hubManagerSocket.Instance.ActivateRegularState();
        }

        protected override void StartHandingStage(){
            base.StartHandingStage();
            handingUI.SetActive(false);
            bag.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike the base transition, this always returns to the regular camera and marks the bag
        /// view off.
        /// </summary>
        protected override void ManageCamerasTransition(){
            regularVirtualCam.Priority = 1;
            bagVirtualCam.Priority = 0;
            _isBagViewOn = false;
        }

        protected override void OnDisable(){
            base.OnDisable();
            OnDisabled?.Invoke();
            bag.TurnOffPocketsColliders();
            bag.TurnOffOulineOnMouseOver();
        }

        private void OnDestroy(){
            cancelInteractionAction.action.performed -= CancelInteraction;
        }
    }
}
