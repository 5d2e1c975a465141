using System.Collections;
using System.Linq;
using NPCs;
using Passengers;
using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// The inspector's behaviour aboard: it walks from passenger to passenger and checks each.
    /// The first fare dodger it finds turns it on the player, whom it chases until it catches them
    /// (the run is lost) or is beaten. With nobody to fine, or once beaten, it walks to the nearest
    /// door and leaves at the next stop.
    /// </summary>
    public class ControllerAI : NpcAI<Controller, ControllerAnimations>
    {
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private Collider catchPlayerTrigger;
        [SerializeField] private LayerMask playerMask;
        /// <summary>
        /// How close the inspector comes before checking a passenger.
        /// </summary>
        [SerializeField] private float checkDistance = 1.2f;
        [SerializeField] private float followPlayerSpeed;
        /// <summary>
        /// How far past the door the inspector walks when it gets off.
        /// </summary>
        [SerializeField] private float exitDistance = 4f;
        /// <summary>
        /// Seconds after which an inspector that could not walk off is removed anyway.
        /// </summary>
        [SerializeField] private float exitTimeout = 10f;

        private GameObject _player;
        private Coroutine _checkCoroutine;
        private bool _isFollowingPlayer;
        private bool _isSlowedDown;
        private float _slowDownFactor = 1f;
        private float _stoppedUntil;
        private bool _isLeaving;

        public bool IsFollowingPlayer => _isFollowingPlayer;
        public bool IsSlowedDown => _isSlowedDown;

        private void Start()
        {
            _player = Camera.main.transform.parent.gameObject;
            TurnOffCatchPlayerTrigger();
        }

        /// <summary>
        /// Runs once the inspector is aboard and walks on its shadow agent.
        /// </summary>
        public void SetBusBehaviour()
        {
            _checkCoroutine = StartCoroutine(CheckPassengers());
        }

        private IEnumerator CheckPassengers()
        {
            var passengers = passengersManagerSocket.Instance.PassengersInBus.ToList();
            foreach (var passenger in passengers)
            {
                if (passenger == null || !passenger.IsInBus || passenger.IsKnockedOut)
                    continue;

                while (passenger != null && passenger.IsInBus && Vector3.Distance(transform.position, passenger.transform.position) > checkDistance)
                {
                    if (Time.time >= _stoppedUntil)
                        _shadowAgent.SetDestination(ToShadowSpace(passenger.transform.position));
                    yield return null;
                }
                if (passenger == null || !passenger.IsInBus)
                    continue;

                _shadowAgent.ResetPath();
                bool found = false;
                yield return StartCoroutine(regularController.StartCheckingPassenger(passenger.gameObject, result => found = result));
                regularController.StopCheckingPassenger();

                if (found)
                {
                    _checkCoroutine = null;
                    regularController.FoundScammer = true;
                    StartFollowingPlayer();
                    yield break;
                }
            }

            // Nobody to fine: the inspector gets off.
            _checkCoroutine = null;
            regularController.LeavingBus = true;
            yield return LeaveBus();
        }

        private void StartFollowingPlayer()
        {
            _isFollowingPlayer = true;
            ApplySpeed();
            TurnOnCatchPlayerTrigger();
            controllerManagerSocket.Instance.ActivateFollowPlayer();
        }

        /// <summary>
        /// The inspector disables its AI when it is thrown out or beaten on the spot; its own
        /// routines end with it.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
            _checkCoroutine = null;
            _isFollowingPlayer = false;
        }

        private void Update()
        {
            if (!_isFollowingPlayer || _shadowAgent == null || !_shadowAgent.enabled || ownAgent.enabled)
                return;
            if (Time.time < _stoppedUntil)
                return;

            _shadowAgent.SetDestination(ToShadowSpace(_player.transform.position));
        }

        /// <summary>
        /// The player is caught while inside the trigger, the chase is on and the inspector is not
        /// stunned; the tutorial switches catching off completely.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (!_isFollowingPlayer || !catchPlayerTrigger.enabled || regularController.TurnOffCatchPlayerTrigger)
                return;
            if (Time.time < _stoppedUntil || regularController.CaughtPlayer)
                return;
            if ((playerMask.value & (1 << other.gameObject.layer)) == 0)
                return;

            regularController.CaughtPlayer = true;
            _isFollowingPlayer = false;
            TurnOffCatchPlayerTrigger();
            controllerManagerSocket.Instance.ControllerCaughtPlayer();
        }

        /// <summary>
        /// Stops the chase and the checks, walks to the nearest door, waits there for a stop and
        /// walks off. Leaving the bus trigger then removes the inspector (Controller.OnTriggerExit).
        /// </summary>
        public IEnumerator LeaveBus()
        {
            if (_isLeaving)
                yield break;
            _isLeaving = true;

            if (_checkCoroutine != null)
            {
                StopCoroutine(_checkCoroutine);
                _checkCoroutine = null;
            }
            regularController.StopStartCheckingCoroutine();
            _isFollowingPlayer = false;
            TurnOffCatchPlayerTrigger();
            ApplySpeed();
            controllerManagerSocket.Instance.ControllerStartedLeavingBus();

            var busUnit = regularController.BusUnit;
            if (busUnit == null || _shadowAgent == null)
                yield break;

            var door = busUnit.EntrancesLocations
                .OrderBy(e => Vector3.Distance(e.position, transform.position))
                .First();

            while (Vector3.Distance(transform.position, door.position) > shadowAgentStoppingDistance + checkDistance)
            {
                if (!enabled)
                    yield break;
                if (Time.time >= _stoppedUntil)
                    _shadowAgent.SetDestination(ToShadowSpace(door.position));
                yield return null;
            }

            yield return new WaitUntil(() => busUnit.IsStopped);
            busUnit.UnblockAllDoors();
            busUnit.OpenDoors(true);

            // Off the bus the inspector walks on the stop's NavMesh with its own agent.
            ownAgent.enabled = true;
            SyncOwnAgentPosition();
            TurnOffTieToShadowAgent();
            var away = door.position - busUnit.transform.position;
            away.y = 0f;
            SetOwnAgentDestination(door.position + away.normalized * exitDistance);

            yield return new WaitForSeconds(exitTimeout);
            if (regularController != null && regularController.IsInBus)
            {
                DestroyShadowAgent();
                controllerManagerSocket.Instance.RemoveController();
            }
        }

        /// <summary>
        /// A stun: the inspector stands still for the given seconds (overlapping stuns extend it).
        /// </summary>
        public IEnumerator StopTemporarily(float seconds)
        {
            _stoppedUntil = Mathf.Max(_stoppedUntil, Time.time + seconds);
            if (_shadowAgent != null)
                _shadowAgent.isStopped = true;

            while (Time.time < _stoppedUntil)
                yield return null;

            if (_shadowAgent != null && _shadowAgent.enabled)
                _shadowAgent.isStopped = false;
        }

        public void TurnOnCatchPlayerTrigger()
        {
            catchPlayerTrigger.enabled = true;
        }

        public void TurnOffCatchPlayerTrigger()
        {
            catchPlayerTrigger.enabled = false;
        }

        public void SlowDown(float factor)
        {
            _isSlowedDown = true;
            _slowDownFactor = factor;
            ApplySpeed();
        }

        public void ResetSlowDown()
        {
            _isSlowedDown = false;
            _slowDownFactor = 1f;
            ApplySpeed();
        }

        /// <summary>
        /// Chasing uses followPlayerSpeed, otherwise the default speed; a slowdown divides either by its factor (2: half speed), as the bus's speed decrease does.
        /// </summary>
        private void ApplySpeed()
        {
            float speed = _isFollowingPlayer && followPlayerSpeed > 0f ? followPlayerSpeed : shadowAgentSpeed;
            ChangeCurrentShadowAgentSpeed(speed / (_isSlowedDown ? _slowDownFactor : 1f));
        }

        /// <summary>
        /// A point on the real bus mapped onto the shadow bus (both share the inspector's parent
        /// space).
        /// </summary>
        private Vector3 ToShadowSpace(Vector3 worldPosition) =>
            _shadowAgent.transform.parent.TransformPoint(transform.parent.InverseTransformPoint(worldPosition));
    }
}
