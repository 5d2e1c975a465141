/*
 * Declares what a passenger manager offers the rest of the game: spawning and removing passengers,
 * switching between stunned, dialogue, fight and regular states, and exposing seats, route, date
 * and discontent data. It publishes events for cash and travel-pass takes, serving, kick-outs,
 * rule changes and fights. It also forwards discontent-bar work such as showing, hiding and
 * placing the controller, shopkeeper and dinosaur thresholds. Only HasActivePassenger has a body
 * here.
 */
using System;
using Bus;
using Bus.Stops;
using Passengers.AdditionalItems;
using Passengers.Items;
using Passengers.Items.Cash;
using Passengers.Items.TravelPass;
using Pickupables;
using Routes;
using UnityEngine;

namespace Passengers
{
    public interface IPassengersManager
    {
        /// <summary>
        /// Default interface member, reachable only through the interface type; it calls
        /// GetActivePassenger on every access, so it reflects whatever the implementer returns at
        /// that moment.
        /// </summary>
        public bool HasActivePassenger => GetActivePassenger() != null;

        Bus.Seats.Seat[] Seats { get; }
        DateTime CurrentDate { get; }
        Passenger[] AllPassengers { get; }
        Passenger[] PassengersInBus { get; }
        float AverageDiscontent { get; }


        /// <summary>
        /// All three arguments are optional, so a bare call leaves position, starting stop and
        /// route to the implementer.
        /// </summary>
        GameObject SpawnPassenger(Vector3? spawnPos = null, BusStop startBusStop = null, Route specificRoute = null);

        /// <summary>
        /// Unlike SpawnPassenger, every trait of the passenger is passed in explicitly; only the
        /// position and starting stop stay optional.
        /// </summary>
        GameObject SpawnSpecificPassenger(PassengerData typeToSpawn, PayingMethods payingMethod,
            DesireToSit desireToSit, PaymentTypes paymentType,
            PassengerAdditionalItemsFactory additionalItemsFactory, ValuablePickupableItem valuablePickupableItem,
            Vector3? spawnPos = null, BusStop startBusStop = null);

        void RemovePassenger(Passenger passenger, bool withValuable = false);

        /// <summary>
        /// setBufferPhrase defaults to true for both the stunned and regular switches, while the
        /// dialogue and fight switches take the passenger concerned.
        /// </summary>
        void ActivateStunnedState(bool setBufferPhrase = true);
        void ActivateDialogueState(Passenger passenger);
        void ActivateFightState(Passenger passenger);
        void ActivateRegularState(bool setBufferPhrase = true);
        Passenger GetActivePassenger();

        event EventHandler<CashEventArgs> OnCashTake;
        event EventHandler<TravelPassEventArgs> OnTravelPassTake;


        Route Route { get; set; }


        /// <summary>
        /// Takes a general EventArgs, so one entry point can carry CashEventArgs or
        /// TravelPassEventArgs, the argument types of the two take events declared above.
        /// </summary>
        void RaiseItemTakeEvent(EventArgs e, PassengerItem item);


        float BusStandOnYPos { get; }


        event Action<Passenger> OnPassengerEnteredBus;
        event Action<Passenger> OnPassengerWasServed;
        event Action<Passenger> OnPassengerWasUnserved;

        event Action<Passenger> OnScammerWasServed;
        event Action<Passenger> OnPassengerLegallyArriveAtDestination;

        event Action<Passenger> OnScammerKickedOut;
        event Action<Passenger> OnSuddenRuleViolatorKickedOut;
        event Action<Passenger> OnNonScammerKickedOut;

        event Action<Passenger> OnBecomeSuddenRuleViolator;
        event Action<Passenger> OnBecomeLegal;

        event Action<Passenger> OnStartFight;

        // Fight
        event Action<Passenger> OnWonFight;
        /// <summary>
        /// Unlike the other fight event, losing carries no passenger.
        /// </summary>
        event Action OnLostFight;
        event Action OnBusStop;


        bool ResetBusBehaviourOccasionally { get; }


        float StealInDarkChance { get; }


        bool IsEndless { get; }
        int PassengersServedOnRoute { get; }
        /// <summary>
        /// Along with Route, one of only two properties here with a setter, so callers can change
        /// the count directly.
        /// </summary>
        int PicklesInBus { set; get; }


        public void TransitionDestinationBusStopToNext(Passenger passenger);

        // ================== Discontent =======================
        public void IncreaseAvgDiscontent();

        public void ShowDiscontentThresholds();

        public void HideDiscontentThresholds(bool withoutDinosaurOne = true);

        /// <summary>
        /// Parameters match DiscontentBar.SetThresholdsVisual, except that the dinosaur value has
        /// no default here.
        /// </summary>
        public void SetThresholdsOnDiscontentBar(float controllerThresholdValue, float shopkeeperThresholdValue,
            float dinosaurThresholdValue, bool smoothly = true);

        /// <summary>
        /// Parameters match DiscontentBar.SetDinosaurThresholdVisual, including smoothly defaulting
        /// to true.
        /// </summary>
        public void SetDinosaurThresholdOnDiscontentBar(float dinosaurThresholdValue, bool smoothly = true);


        public void HitPartOfPassengers(float percentage, float knockoutTime = 0f);

        public void RemoveAllPassengers(bool withValuables = false);


        public bool ArePassengerAndPlayerUnlit(GameObject passenger, GameObject player);

        public void HideNightBusAttributes();
        public void TurnOffNightBusAttributesColliders();

        public string GetCurrentDateString();
    }
}
