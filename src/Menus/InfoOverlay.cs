/*
 * Shows an information overlay only while a bound input action is held. The performed callback
 * opens the panel and refreshes the assessment bar, stats and ticket count, and the cancel
 * callback closes it again. Each time the sudden rules manager reports an applied rule, a new UI
 * entry is added to a growing list. Both managers are reached through sockets, and the ticket roll
 * is looked up once at start, inactive objects included.
 */
using Routes.Assessment;
using SuddenRules;
using SuddenRules.Rules;
using Tickets;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using Stats;

namespace Menus {
    public class InfoOverlay : MonoBehaviour {
        [SerializeField] private AssessmentManagerSocket assessmentManagerSocket;
        [SerializeField] private SuddenRulesManagerSocket suddenRulesManagerSocket;
        private TicketRoll _ticketRoll;
        [SerializeField] private GameObject infoOverlayPanel;
        [SerializeField] private InputActionReference toggleInfoOverlayAction;
        [SerializeField] private GameObject suddenRuleUIPrefab;
        [SerializeField] private Transform suddenRulesTransform;
        [SerializeField] private TMP_Text ticketsAmountTMP;
        [SerializeField] private GameObject infoOverlayControl;

        private void Start() {
            _ticketRoll = FindObjectOfType<TicketRoll>(true);
            suddenRulesManagerSocket.Instance.OnSuddenRuleApplied += AddSuddenRuleUI;
            toggleInfoOverlayAction.action.performed += ToggleInfoOverlay;
            toggleInfoOverlayAction.action.canceled += ToggleInfoOverlay;
        }
        private void ToggleInfoOverlay(InputAction.CallbackContext context) {
            // The input callbacks stay subscribed after this component is destroyed, and Unity's
            // overloaded null check catches that case so a dead component is never touched.
            if (this == null || !enabled) {
                return;
            }
            if (infoOverlayPanel == null) {
                return;
            }
            // Opening is ignored at game end and during pause so the overlay does not cover those screens.
            if (GameEnd.GameEndManager.IsGameEnd && context.performed) {
                return;
            }
            if (PauseMenu.IsPaused && context.performed) {
                return;
            }

            // Closing is never blocked, so releasing the action during a pause or after the game
            // ends still hides the panel.
            if (context.performed) {
                infoOverlayPanel.SetActive(true);
                assessmentManagerSocket.Instance.UpdateInfoOverlayAssessmentBar();
                assessmentManagerSocket.Instance.UpdateInfoOverlayStats();
                ticketsAmountTMP.text = _ticketRoll.Amount.ToString();
                // infoOverlayControl is hidden while the panel is shown and restored when the
                // panel closes.
                infoOverlayControl.SetActive(false);
            } else if (context.canceled) {
                infoOverlayPanel.SetActive(false);
                infoOverlayControl.SetActive(true);
            }
        }
        
        private void AddSuddenRuleUI() {
            // Reads the manager's last applied rule, so this relies on running when the event
            // fires. Entries are never removed here, so each applied rule adds one more child
            // under the container.
            SuddenRule suddenRule = suddenRulesManagerSocket.Instance.LastAppliedRule;
            GameObject suddenRuleUIGobj = Instantiate(suddenRuleUIPrefab, suddenRulesTransform);
            SuddenRuleUI suddenRuleUI = suddenRuleUIGobj.GetComponent<SuddenRuleUI>();
            suddenRuleUI.SetRule(suddenRule);
        }
    }
}
