using System;
using System.Collections;
using Bus.Stops;
using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// Shared ticket-inspector services: spawning and removing the inspector, its UI, and the
    /// events of a visit.
    /// </summary>
    public interface IControllerManager
    {
        /// <summary>
        /// The inspector of the current visit, from its spawn at the stop until it is removed;
        /// null when there is none.
        /// </summary>
        Controller ControllerInBus { get; }

        /// <summary>
        /// maxLevel gives the inspector the max-level strategy; faceStopDirection turns it the way
        /// the stop faces.
        /// </summary>
        GameObject SpawnController(Vector3 position, BusStop busStop, bool maxLevel, bool faceStopDirection);
        void RemoveController();

        void UpdateControllerHealthbar(float health);
        void ActivateFollowPlayerUI();
        IEnumerator PlayAlertImageAnimation();

        /// <summary>
        /// Called by the inspector's AI when it found a fare dodger and starts chasing the player.
        /// </summary>
        void ActivateFollowPlayer();
        void ControllerStartedLeavingBus();
        /// <summary>
        /// The inspector caught the player: the run is lost.
        /// </summary>
        void ControllerCaughtPlayer();

        event Action OnNextStopBecomeForController;
        event Action OnControllerRemoved;
        event Action OnControllerStartLeavingBus;
        event Action OnControllerEnteredBus;
        event Action OnActivateFollowPlayer;
    }
}
