/*
 * A whiteboard in the hub showing the player's accumulated statistics as text. PopulateStats
 * copies each value from a string-keyed dictionary into its own TMP_Text field, one fixed key per
 * field. Interaction follows the shared hub pattern: Interact hands this object to the hub
 * manager, and ActivateInteraction and DeactivateInteraction switch the close-up camera, the
 * scroll handler and the matching sound together.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Cinemachine;
using Utils;

namespace Hub{
    public class StatsWhiteboard : InteractableHubObject{
        [SerializeField] private HubManagerSocket hubManagerSocket;
        /// <summary>
        /// Enabled only during an interaction, so the board's content scrolls only while the player
        /// is looking at it.
        /// </summary>
        [SerializeField] private WorldCanvasScrollHandler scrollHandler;
        [SerializeField] private RectTransform contentRectTransform;
        [SerializeField] private float rectTransformDemoHeight;
        
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;
        
        /// <summary>
        /// Header only groups the fields in the Unity inspector; it has no effect at runtime.
        /// </summary>
        [Header("Stats Values")]
        [SerializeField] private TMP_Text routesCompletedTMP;
        [SerializeField] private TMP_Text stopsVisitedTMP;
        [SerializeField] private TMP_Text passengersServedTMP;
        [SerializeField] private TMP_Text moneyEarnedTMP;
        [SerializeField] private TMP_Text ticketsIssuedTMP;
        [SerializeField] private TMP_Text ticketsIssuedToScammersTMP;
        [SerializeField] private TMP_Text ticketInspectorsMetTMP;
        [SerializeField] private TMP_Text ticketInspectorsSentAwayTMP;
        [SerializeField] private TMP_Text goodsBoughtTMP;

        [SerializeField] private TMP_Text fightsStartedTMP;
        [SerializeField] private TMP_Text fightsWonTMP;
        [SerializeField] private TMP_Text passengersEjectedTMP;
        [SerializeField] private TMP_Text innocentPassengersEjectedTMP;
        [SerializeField] private TMP_Text valuablesStolenTMP;
        [SerializeField] private TMP_Text maxPassengersOnBoardTMP;
        [SerializeField] private TMP_Text mostMoneyEarnedOnARouteTMP;
        [SerializeField] private TMP_Text mostMoneyHeldTMP;
        
        [SerializeField] private TMP_Text sodaBottlesCaughtTMP;
        [SerializeField] private TMP_Text chickensCaughtTMP;
        [SerializeField] private TMP_Text picklesCollectedTMP;
        
        [SerializeField] private TMP_Text passengersPerfumedTMP;
        
        [SerializeField] private TMP_Text spillsCleanedTMP;
        [SerializeField] private TMP_Text passengersWipedTMP;
        
        [SerializeField] private TMP_Text beachBallsCollectedTMP;
        [SerializeField] private TMP_Text hotCornsCollectedTMP;
        [SerializeField] private TMP_Text passengersUnpiercedTMP;
        
        [SerializeField] private TMP_Text oxygenTanksCollectedTMP;
        [SerializeField] private TMP_Text blackHolesCollectedTMP;
        [SerializeField] private TMP_Text windowsRepairedTMP;
        
        [SerializeField] private TMP_Text dinosCaughtTMP;
        [SerializeField] private TMP_Text torchesCollectedTMP;
        [SerializeField] private TMP_Text spearsCollectedTMP;
        
        [SerializeField] private TMP_Text cloudsBlownAwayTMP;
        [SerializeField] private TMP_Text pufferfishCollectedTMP;
        [SerializeField] private TMP_Text crabsCollectedTMP;
        [SerializeField] private TMP_Text jellyfishCollectedTMP;

        [SerializeField] private GameObject passengersWipedLabel;
        [SerializeField] private GameObject beachBallsCollectedLabel;
        [SerializeField] private GameObject hotCornsCollectedLabel;
        [SerializeField] private GameObject passengersUnpiercedLabel;
        [SerializeField] private GameObject oxygenTanksCollectedLabel;
        [SerializeField] private GameObject blackHolesCollectedLabel;
        [SerializeField] private GameObject windowsRepairedLabel;
        [SerializeField] private GameObject dinosCaughtLabel;
        [SerializeField] private GameObject torchesCollectedLabel;
        [SerializeField] private GameObject spearsCollectedLabel;
        [SerializeField] private GameObject cloudsBlownAwayLabel;
        [SerializeField] private GameObject pufferfishCollectedLabel;
        [SerializeField] private GameObject crabsCollectedLabel;
        [SerializeField] private GameObject jellyfishCollectedLabel;
        
        void Start(){
        }

        public override void Interact(GameObject interactor){
            _interactor = interactor;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public override void ActivateInteraction(GameObject interactor){
            // Raising the priority to 1 lets this close-up camera win over cameras left at 0;
            // DeactivateInteraction restores 0.
            interactVirtualCamera.Priority = 1;
            _interactor = interactor;
            _inInteraction = true;
            // Scrolling is switched on together with the camera, and both are switched off
            // together in DeactivateInteraction.
            scrollHandler.enabled = true;
            interactSound.Play();
        }

        public override void DeactivateInteraction(){
            interactVirtualCamera.Priority = 0;
            _inInteraction = false;
            _interactor = null;
            scrollHandler.enabled = false;
            stopInteractSound.Play();
        }

        /// <summary>
        /// Every key read below must be present, because the indexer throws KeyNotFoundException on
        /// a missing key. Fields written before that key keep their new text, and fields after it
        /// keep their old text. Keys match with the dictionary's comparer, which is case-sensitive
        /// for strings unless the caller chose another. Values are printed with int.ToString(), so
        /// 12500 shows as 12500 with no grouping, and 0 shows as 0.
        /// </summary>
        public void PopulateStats(Dictionary<string, int> stats){
            routesCompletedTMP.text = stats["RoutesCompleted"].ToString();
            stopsVisitedTMP.text = stats["StopsVisited"].ToString();
            passengersServedTMP.text = stats["PassengersServed"].ToString();
            moneyEarnedTMP.text = stats["MoneyEarned"].ToString();
            ticketsIssuedTMP.text = stats["TicketsIssued"].ToString();
            ticketsIssuedToScammersTMP.text = stats["TicketsIssuedToScammers"].ToString();
            ticketInspectorsMetTMP.text = stats["TicketInspectorsMet"].ToString();
            ticketInspectorsSentAwayTMP.text = stats["TicketInspectorsSentAway"].ToString();
            goodsBoughtTMP.text = stats["GoodsBought"].ToString();

            // The blocks follow the order of the field groups; the order has no effect except in
            // deciding which texts were already updated when a missing key throws.
            fightsStartedTMP.text = stats["FightsStarted"].ToString();
            fightsWonTMP.text = stats["FightsWon"].ToString();
            passengersEjectedTMP.text = stats["PassengersEjected"].ToString();
            innocentPassengersEjectedTMP.text = stats["InnocentPassengersEjected"].ToString();
            valuablesStolenTMP.text = stats["ValuablesStolen"].ToString();
            // These values are written as given, so any maximum is expected to be computed by
            // whoever fills the dictionary.
            maxPassengersOnBoardTMP.text = stats["MaxPassengersOnBoard"].ToString();
            mostMoneyEarnedOnARouteTMP.text = stats["MostMoneyEarnedOnARoute"].ToString();
            mostMoneyHeldTMP.text = stats["MostMoneyHeld"].ToString();
            
            sodaBottlesCaughtTMP.text = stats["SodaBottlesCaught"].ToString();
            chickensCaughtTMP.text = stats["ChickensCaught"].ToString();
            picklesCollectedTMP.text = stats["PicklesCollected"].ToString();
            
            passengersPerfumedTMP.text = stats["PassengersPerfumed"].ToString();
            
            spillsCleanedTMP.text = stats["SpillsCleaned"].ToString();
            passengersWipedTMP.text = stats["PassengersWiped"].ToString();
            
            // All remaining lines follow the same key-to-text pattern, so adding a stat means
            // adding a TMP_Text field, assigning it in the inspector, and reading its key here.
            beachBallsCollectedTMP.text = stats["BeachBallsCollected"].ToString();
            hotCornsCollectedTMP.text = stats["HotCornsCollected"].ToString();
            passengersUnpiercedTMP.text = stats["PassengersUnpierced"].ToString();
            
            oxygenTanksCollectedTMP.text = stats["OxygenTanksCollected"].ToString();
            blackHolesCollectedTMP.text = stats["BlackHolesCollected"].ToString();
            windowsRepairedTMP.text = stats["WindowsRepaired"].ToString();
            
            dinosCaughtTMP.text = stats["DinosCaught"].ToString();
            torchesCollectedTMP.text = stats["TorchesCollected"].ToString();
            spearsCollectedTMP.text = stats["SpearsCollected"].ToString();
            
            // The last block; reaching its end means every key was found and every text field
            // shows the current values.
            cloudsBlownAwayTMP.text = stats["CloudsBlownAway"].ToString();
            pufferfishCollectedTMP.text = stats["PufferfishCollected"].ToString();
            crabsCollectedTMP.text = stats["CrabsCollected"].ToString();
            jellyfishCollectedTMP.text = stats["JellyfishCollected"].ToString();
        }
    }
}
