using System;
using System.Collections;
using Bus;
using Bus.Stops;
using GameEnd;
using Stats;
using UnityEngine;
using UnityEngine.UI;

namespace Controllers
{
    /// <summary>
    /// Spawns the ticket inspector at a stop, relays the events of its visit, shows its health bar
    /// once it chases the player, ends the run when it catches the player, and removes it again.
    /// </summary>
    public class ControllerManager : MonoBehaviour, IControllerManager
    {
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private GameEndManagerSocket gameEndManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private RouteController routeController;

        [SerializeField] private GameObject controllerPrefab;
        /// <summary>
        /// The static copy of the bus the inspector's shadow agent walks on.
        /// </summary>
        [SerializeField] private GameObject shadowBus;
        /// <summary>
        /// Given to inspectors spawned with maxLevel; the others keep their prefab's strategy.
        /// </summary>
        [SerializeField] private ControllerStrategy maxLevelStrategy;
        [SerializeField] private bool isEndless;

        [SerializeField] private GameObject followPlayerUI;
        [SerializeField] private Image healthFillImage;
        [SerializeField] private Image alertImage;
        [SerializeField] private float alertAnimationDuration;

        private Controller _controllerInBus;

        public Controller ControllerInBus => _controllerInBus;

        public event Action OnNextStopBecomeForController;
        public event Action OnControllerRemoved;
        public event Action OnControllerStartLeavingBus;
        public event Action OnControllerEnteredBus;
        public event Action OnActivateFollowPlayer;

        private void Awake()
        {
            controllerManagerSocket.Instance = this;
        }

        private void Start()
        {
            if (routeController)
                routeController.OnNextStopBecomeForController += () => OnNextStopBecomeForController?.Invoke();
        }

        public GameObject SpawnController(Vector3 position, BusStop busStop, bool maxLevel, bool faceStopDirection)
        {
            var rotation = faceStopDirection && busStop != null
                ? Quaternion.LookRotation(busStop.transform.forward)
                : Quaternion.identity;

            var controllerObject = Instantiate(controllerPrefab, position, rotation);
            var controller = controllerObject.GetComponent<Controller>();
            // The shadow bus must be known before the inspector boards and spawns its shadow agent.
            controllerObject.GetComponent<ControllerAI>().ShadowBus = shadowBus;
            if (maxLevel && maxLevelStrategy != null)
                controller.SetLevelStrategy(maxLevelStrategy);

            controller.OnEnteredBus += () => OnControllerEnteredBus?.Invoke();
            controller.OnEnteredBus += () => { if (statsManagerSocket?.Instance != null) statsManagerSocket.Instance.TicketInspectorsMet++; };
            _controllerInBus = controller;
            return controllerObject;
        }

        public void RemoveController()
        {
            if (_controllerInBus == null)
                return;

            if (followPlayerUI)
                followPlayerUI.SetActive(false);

            _controllerInBus.GetComponent<ControllerAI>().DestroyShadowAgent();
            // The reference is kept: destroyed, it compares equal to null for the "no inspector"
            // checks, while a script still waiting on this inspector (the tutorial) can read it.
            Destroy(_controllerInBus.gameObject);

            OnControllerRemoved?.Invoke();
        }

        public void UpdateControllerHealthbar(float health)
        {
            if (_controllerInBus == null || _controllerInBus.MaxHealth <= 0f)
                return;
            healthFillImage.fillAmount = Mathf.Clamp01(health / _controllerInBus.MaxHealth);
        }

        public void ActivateFollowPlayerUI()
        {
            followPlayerUI.SetActive(true);
        }

        public void ActivateFollowPlayer()
        {
            ActivateFollowPlayerUI();
            OnActivateFollowPlayer?.Invoke();
        }

        public void ControllerStartedLeavingBus()
        {
            OnControllerStartLeavingBus?.Invoke();
        }

        public void ControllerCaughtPlayer()
        {
            if (isEndless)
                gameEndManagerSocket.Instance.EndEndless();
            else
                gameEndManagerSocket.Instance.EndGame(false);
        }

        /// <summary>
        /// Pops the alert icon in, pulses it for alertAnimationDuration and pops it out.
        /// </summary>
        public IEnumerator PlayAlertImageAnimation() => Utils.StaticUtils.PulseAlert(alertImage.transform, alertAnimationDuration);
    }
}
