using System;
using Menus;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Passengers.Items.TravelPass
{
    /// <summary>
    /// The pass a passenger holds out. The factory fills in what it shows; clicking it while
    /// outlined raises ItemTaken with a TravelPassEventArgs.
    /// </summary>
    public class TravelPassUnit : PassengerItem
    {
        [SerializeField] private InputActionReference interactionMainControl;

        private TravelPassEventArgs _content;
        private DateTime _expireDate;
        private bool _yearsCountDown;

        public bool ExpireDateFalsified { get; private set; }
        public bool AvatarFalsified { get; private set; }

        /// <summary>
        /// Called by the factory right after Instantiate, before Start.
        /// </summary>
        public void Initialize(TravelPassEventArgs content, DateTime expireDate, bool yearsCountDown,
            bool expireDateFalsified, bool avatarFalsified)
        {
            _content = content;
            _expireDate = expireDate;
            _yearsCountDown = yearsCountDown;
            ExpireDateFalsified = expireDateFalsified;
            AvatarFalsified = avatarFalsified;
        }

        /// <summary>
        /// True when the expiry date lies before currentDate. On BC routes years count down, so a
        /// larger year number is earlier.
        /// </summary>
        public bool IsExpiredOn(DateTime currentDate) => IsBefore(_expireDate, currentDate, _yearsCountDown);

        public static bool IsBefore(DateTime date, DateTime other, bool yearsCountDown)
        {
            return DateKey(date, yearsCountDown) < DateKey(other, yearsCountDown);
        }

        private static long DateKey(DateTime date, bool yearsCountDown)
        {
            return (yearsCountDown ? -date.Year : date.Year) * 10000L + date.Month * 100 + date.Day;
        }

        protected override void Start()
        {
            base.Start();
            interactionMainControl.action.performed += HandleMainInteraction;
        }

        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed || PauseMenu.IsPaused)
            {
                return;
            }

            // Only the targeted pass reacts to the shared action.
            if (!outline || !outline.enabled || _content == null)
            {
                return;
            }

            OnTaken(_content);
        }

        private void OnDestroy()
        {
            interactionMainControl.action.performed -= HandleMainInteraction;
        }
    }
}
