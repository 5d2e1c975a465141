/*
 * Coordinates the hub scene. In Awake it registers itself in the shared HubManagerSocket so hub
 * objects can reach it. Start fills the routes table, shows a two-window notes tutorial until it
 * has once been completed, and swaps demo objects off and full-game objects on. It moves the
 * StateController between the regular state and the hub object state, remembering which object is
 * active. As a persistence listener, LoadData fills the routes and endless tables from saved
 * GameData and unlocks earned achievements, while SaveData writes nothing.
 */
using System.Collections;
using Menus;
using Routes;
using StateControl;
using UnityEngine;
using Utils;
using UnityEngine.InputSystem;
using DataPersistance;

namespace Hub{
    public class HubManager : MonoBehaviour, IHubManager, IDataPersistance{
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private StateController stateController;

        [SerializeField] private PauseMenu pauseMenu;
        [SerializeField] private InputActionReference proceedAction;

        [SerializeField] private Route[] routes;
        [SerializeField] private RoutesTable routesTable;
        [SerializeField] private EndlessTable endlessTable;
        [SerializeField] private EndlessTV endlessTV;

        [SerializeField] private GameObject dayTrophyPrefab;
        [SerializeField] private GameObject nightTrophyPrefab;

        [SerializeField] private Transform[] dayTrophiesLocations;
        [SerializeField] private Transform[] nightTrophiesLocations;

        [SerializeField] private GameObject notesTutorialPanel;
        [SerializeField] private GameObject notesTutorialFirstWindow;
        [SerializeField] private GameObject notesTutorialSecondWindow;
        
        [SerializeField] private GameObject[] notDemoObjects;
        [SerializeField] private GameObject[] demoObjects;

        public Route[] Routes => routes;

        /// <summary>
        /// Set by ActivateHubObjectState and cleared by ActivateRegularState, so it is null
        /// whenever no hub object is in use.
        /// </summary>
        private InteractableHubObject _activeHubObject;

        public InteractableHubObject ActiveHubObject => _activeHubObject;
        

        private void Awake(){
            // Registering in Awake makes the socket usable by hub objects from their Start onward.
            hubManagerSocket.Instance = this;
        }

        private void Start(){
            routesTable.InitializeRoutes(routes);
            
            // GetInt returns 0 for a missing key, so a first run shows the tutorial; the flag
            // becomes 1 only when both windows have been dismissed.
            if (PlayerPrefs.GetInt("showedNotesTutorial") == 0){
                StartCoroutine(ShowNotesTutorial());
            }

            foreach (var demoObject in demoObjects) demoObject.SetActive(false);
            foreach (var notDemoObject in notDemoObjects) notDemoObject.SetActive(true);


            // The tutorial coroutine polls this action, so it must be enabled for the windows to
            // be dismissable.
            proceedAction.action.Enable();
        }

        private IEnumerator ShowNotesTutorial(){
            notesTutorialPanel.SetActive(true);
            notesTutorialFirstWindow.SetActive(true);
            pauseMenu.PauseGame(false);

            // Unscaled time still advances when Time.timeScale is changed. A press during this
            // second is ignored, because the WaitUntil below starts polling only afterwards.
            yield return new WaitForSecondsRealtime(1);
            
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());

            notesTutorialFirstWindow.SetActive(false);
            notesTutorialSecondWindow.SetActive(true);
            
            yield return new WaitForSecondsRealtime(1);
            
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());
            
            pauseMenu.ResumeGame();
            notesTutorialSecondWindow.SetActive(false);
            notesTutorialPanel.SetActive(false);
            
            // Set only after the second window closes, so leaving the scene mid-tutorial shows it
            // again next time.
            PlayerPrefs.SetInt("showedNotesTutorial", 1);
        }

        public bool IsHubObjectStateActive(){
            return stateController.CurrentState == States.HubObjectState;
        }

        public void ActivateHubObjectState(InteractableHubObject obj){
            _activeHubObject = obj;
            stateController.ChangeState(States.HubObjectState, obj);
        }

        public void ActivateRegularState(){
            // Expects an active hub object: it asks that object to undo its interaction before
            // clearing the reference and returning to the regular state.
            _activeHubObject.DeactivateInteraction();
            _activeHubObject = null;
            stateController.ChangeState(States.RegularState, null);
        }

        public void LoadData(GameData data){
            routesTable.PopulateRoutesNotes(data.RoutesNotes, data.NightRoutesNotes);
            
            // Unlock achievements
            for (var i = 0; i < routes.Length; i++){
                // Any grade from E up to S unlocks the route's completion achievement, and S also
                // unlocks the S achievement. For example, 'B' unlocks only the first, while 'F' or
                // a missing entry unlocks neither.
                if (data.RoutesNotes.TryGetValue(routes[i].SceneId, out var note)){
                    if (note is 'E' or 'D' or 'C' or 'B' or 'A' or 'S'){
                        SteamManager.Instance.UnlockAchievement(routes[i].CompleteAchievementID);
                    }

                    if (note == 'S'){
                        SteamManager.Instance.UnlockAchievement(routes[i].CompleteWithSAchievementId);
                    }
                }

                // With no night grade for this route, the rest of the loop body is skipped and the
                // next route is checked.
                if (!data.NightRoutesNotes.TryGetValue(routes[i].NightSceneId, out var nightNote)) continue;
                if (nightNote is 'E' or 'D' or 'C' or 'B' or 'A' or 'S'){
                    SteamManager.Instance.UnlockAchievement(routes[i].CompleteNightAchievementID);
                }

                if (nightNote == 'S'){
                    SteamManager.Instance.UnlockAchievement(routes[i].CompleteWithSNightAchievementId);
                }
            }
            
            endlessTable.TryPopulateLastRun(data.LastEndlessData);
            endlessTable.TryUnlock(data.RoutesNotes, data.NightRoutesNotes);
            
            // The comparison is strict, so a highscore of exactly 10000 does not unlock the
            // achievement, while 10001 does.
            if (data.Arcade8bitHighscore > 10000){
                SteamManager.Instance.UnlockAchievement("ACH_ARCADE_10000_POINTS");
            }
        }
        
        public void SaveData(ref GameData data){ }
    }
}
