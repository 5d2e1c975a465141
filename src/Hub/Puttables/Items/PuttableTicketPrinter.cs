/*
 * Hands out one ticket at a time to the scene's TicketRoll, then hides the ticket until
 * resetTicketTime has passed, checking the timer in Update.
 */
using Tickets;
using UnityEngine;
using Utils;

namespace Hub.Puttables.Items
{
    public class PuttableTicketPrinter : MonoBehaviour, IInteractable
    {
        private TicketRoll _ticketRoll;

        /// <summary>
        /// Starts false, and Start stamps the timer, so the first ticket appears only
        /// resetTicketTime after the scene starts.
        /// </summary>
        private bool _isInteractable;
        [SerializeField] private float resetTicketTime;
        private float _lastTicketTime;

        [SerializeField] private MeshRenderer appearingTicketRenderer;
        
        [SerializeField] private AudioSource takeTicketSound;
        [SerializeField] private AudioSource ticketAppearSound;
        
        public bool IsInteractable => _isInteractable;
        
        public int InteractCost => 0;

        public bool IsHold => false;
        
        public float HoldTime => 0f;
        
        private void Start()
        {
            _lastTicketTime = Time.time;
            // The true argument lets this find a TicketRoll on an inactive object as well.
            _ticketRoll = FindObjectOfType<TicketRoll>(true);
        }

        public void Interact(GameObject interactor)
        {
            _ticketRoll.AddTickets(1);
            _isInteractable = false;
            _lastTicketTime = Time.time;
            takeTicketSound.Play();
            appearingTicketRenderer.enabled = false;
        }

        private void Update()
        {
            if (!_isInteractable)
            {
                // Strict comparison: with resetTicketTime 5 and a ticket taken at time 10, the
                // ticket returns on the first frame after time 15.
                if (Time.time - _lastTicketTime > resetTicketTime)
                {
                    _isInteractable = true;
                    ticketAppearSound.Play();
                    appearingTicketRenderer.enabled = true;
                }
            }
        }
    }
}
