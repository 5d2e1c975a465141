/*
 * Ends a play session in one of three ways: route finished, tutorial finished or endless run over.
 * It registers itself in the shared socket on Awake so that code holding the socket can reach it.
 * Each path first checks the static IsGameEnd flag and then sets it, so only the first ending in a
 * scene takes effect, and OnDestroy clears the flag for the next scene. Every path shows its end
 * panel, removes passengers and plays an end animation; route and endless endings also start the
 * assessment, and route wins unlock achievements.
 */
using Controllers;
using Routes;
using Routes.Assessment;
using Passengers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Rendering;
using Menus;
using Endless;
using Stats;

namespace GameEnd
{
    public class GameEndManager : MonoBehaviour, IGameEndManager
    {

        [SerializeField] private GameEndManagerSocket gameEndManagerSocket;
        [SerializeField] private AssessmentManagerSocket assessmentManagerSocket;
        [SerializeField] private EndlessManagerSocket endlessManagerSocket;
        [SerializeField] private PassengersManagerSocket passengerManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;

        /// <summary>
        /// Static, so it is shared across instances and reachable from any code; it is cleared only
        /// in OnDestroy.
        /// </summary>
        public static bool IsGameEnd;

        [SerializeField] private Route route;
        [SerializeField] private GameEndMenu gameEndMenu;

        [SerializeField] private ControllerAnimations controllerAnimationsGameEnd;
        [SerializeField] private ControllerAnimations controllerAnimationsTutorialEnd;
        [SerializeField] private ControllerAnimations controllerAnimationsEndlessEnd;

        [SerializeField] private LocalizeStringEvent routeInfoLocalizeEvent;
        [SerializeField] private LocalizedString routeCompletedKey;
        [SerializeField] private LocalizedString routeFailedKey;
        private void Awake()
        {
            gameEndManagerSocket.Instance = this;
        }

        public void EndGame(bool isWon, bool artificialMaxScore = false)
        {
            if (IsGameEnd) return;
            // In endless mode a route ending is ignored without setting IsGameEnd, which leaves
            // EndEndless free to run.
            if(assessmentManagerSocket.Instance.IsEndless) return;
            
            if (isWon)
            {
                // The stats socket is optional; with no instance the counter is skipped.
                if(statsManagerSocket?.Instance != null)
                    statsManagerSocket.Instance.RoutesCompleted++;
            }
            
            IsGameEnd = true;
            
            gameEndMenu.ShowGameEndPanel(isWon, assessmentManagerSocket.Instance.IsNight);
            passengerManagerSocket.Instance.RemoveAllPassengers(true);
            // The grade in Note is read further down, after this call has run.
            assessmentManagerSocket.Instance.InitializeAssessment(isWon, artificialMaxScore);
            
            if (isWon)
            {
                controllerAnimationsGameEnd.HappyDance();
                routeInfoLocalizeEvent.StringReference = routeCompletedKey;
                // Night and day routes unlock separate completion achievements, plus an extra one
                // each when the grade is 'S'.
                if (assessmentManagerSocket.Instance.IsNight)
                {
                    SteamManager.Instance.UnlockAchievement(route.CompleteNightAchievementID); 
                    if(assessmentManagerSocket.Instance.Note=='S')
                        SteamManager.Instance.UnlockAchievement(route.CompleteWithSNightAchievementId);
                }
                else
                {
                    SteamManager.Instance.UnlockAchievement(route.CompleteAchievementID);
                    if(assessmentManagerSocket.Instance.Note=='S')
                        SteamManager.Instance.UnlockAchievement(route.CompleteWithSAchievementId);
                }
            }
            else
            {
                controllerAnimationsGameEnd.SadIdle();
                routeInfoLocalizeEvent.StringReference = routeFailedKey;
            }
        }

        public void EndTutorial()
        {
            if (IsGameEnd) return;

            IsGameEnd = true;

            gameEndMenu.ShowTutorialEndPanel();
            passengerManagerSocket.Instance.RemoveAllPassengers(true);

            controllerAnimationsTutorialEnd.HappyDance();
            SteamManager.Instance.UnlockAchievement("ACH_COMPLETED_TUTORIAL");
        }
        
        public void EndEndless()
        {
            if (IsGameEnd) return;
            if (!assessmentManagerSocket.Instance.IsEndless) return;
            

            IsGameEnd = true;

            gameEndMenu.ShowEndlessEndPanel();
            // Endless endings always pass isWon false and no artificial max score.
            assessmentManagerSocket.Instance.InitializeAssessment(false, false);
            endlessManagerSocket.Instance.InitializeEndScreenStats();
            passengerManagerSocket.Instance.RemoveAllPassengers(true);

            controllerAnimationsEndlessEnd.HappyDance();
        }

        private void OnDestroy()
        {
            // Resets the static flag so the next scene can end a session again.
            IsGameEnd = false;
        }
    }
}
