/*
 * Hub object for the routes table, passing routes, grades and leaderboard queries through to
 * RoutesBook. Activation raises the close-up camera, shows the buttons canvas and leaderboards UI,
 * plays a sound and starts the book's interaction. Deactivation reverses each step and also hides
 * every leaderboard, so none is left open for the next visit.
 */
using UnityEngine;
using Cinemachine;
using DataPersistance;
using Routes;

namespace Hub{
    public class RoutesTable : InteractableHubObject{
        [SerializeField] private HubManagerSocket hubManagerSocket;
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private RoutesBook routesBook;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;
        [SerializeField] private GameObject buttonsCanvas;
        [SerializeField] private GameObject leaderboardsUI;

        /// <summary>
        /// HubObjectController reads this to decide whether the cancel input closes a leaderboard
        /// or leaves the table.
        /// </summary>
        public bool IsLeaderboardActive => routesBook.IsLeaderboardActive;


        /// <summary>
        /// While true, the cancel input is ignored entirely by HubObjectController.
        /// </summary>
        public bool IsLeaderboardScrollbarEditing =>
            routesBook.IsLeaderboardScrollbarEditing;

        public override void Interact(GameObject interactor){
            _interactor = interactor;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public void InitializeRoutes(Route[] routes){
            routesBook.InitializeRoutes(routes);
        }

        public override void ActivateInteraction(GameObject interactor){
            interactVirtualCamera.Priority = 1;
            buttonsCanvas.SetActive(true);
            leaderboardsUI.SetActive(true);
            _interactor = interactor;
            _inInteraction = true;
            interactSound.Play();
            routesBook.StartInteraction();
        }

        public override void DeactivateInteraction(){
            interactVirtualCamera.Priority = 0;
            buttonsCanvas.SetActive(false);
            leaderboardsUI.SetActive(false);
            routesBook.HideAllLeaderboards();
            _inInteraction = false;
            _interactor = null;
            stopInteractSound.Play();
            routesBook.StopInteraction();
        }

        /// <summary>
        /// HubManager passes saved grades here, day and night in separate dictionaries keyed by
        /// scene id, with one grade character per route.
        /// </summary>
        public void PopulateRoutesNotes(System.Collections.Generic.Dictionary<int, char> routesNotes, System.Collections.Generic.Dictionary<int, char> nightRoutesNotes){
            routesBook.PopulateRoutesNotes(routesNotes, nightRoutesNotes);
        }

        public void HideLeaderboards(){
            routesBook.HideAllLeaderboards();
        }
    }
}
