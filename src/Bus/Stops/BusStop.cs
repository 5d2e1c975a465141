/*
 * Runs one bus stop through a cycle as a bus enters its triggers. The first entry spawns frozen
 * NPCs and tells the bus to prepare to stop. The second entry hooks boarding, alighting and
 * departure handlers onto the bus and aims the nav mesh links at its entrances. In endless mode, a
 * later entry re-arms both triggers after a delay. Boarding sends spawned NPCs to their nearest
 * entrance, and alighting sends riders whose destination index equals this stop's index to their
 * nearest spawn point. Departure moves any such rider still aboard on to the next stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Passengers;
using Shopkeepers;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Bus.Stops
{
    public class BusStop : MonoBehaviour
    {
        [SerializeField] private int _index;
        [SerializeField] private Routes.Route route;
        [SerializeField] private bool spawnRoutePassengers;
        [SerializeField] private bool manuallyGoIntoBus;
        [SerializeField] private bool manuallyLeaveBus;
        [SerializeField] private bool addController;
        /// <summary>
        /// Handed to the controller spawner; set only through AddController.
        /// </summary>
        private bool _controllerMaxLevel;
        [SerializeField] private bool addShopkeeper;

        [SerializeField] private PassengerTypeToSpawn[] passengersToSpawn;
        [SerializeField] private GameObject nameSign;
        [SerializeField] private TMP_Text nameTMP;
        [SerializeField] private Transform[] spawnLocations;
        [SerializeField] private LayerMask busMask;
        [SerializeField] private Collider spawnTrigger;
        [SerializeField] private Collider stopTrigger;
        [SerializeField] private Collider resetTrigger;
        [SerializeField] private float resetTime;
        /// <summary>
        /// Stops a second reset being scheduled while one is pending; WaitAndReset clears it.
        /// </summary>
        private bool _startedReset;

        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] private int minPassengers;
        [SerializeField] private int maxPassengers;
        private GameObject _shopkeeper;
        private GameObject _controller;
        /// <summary>
        /// Link k matches bus entrance k and is switched off when door 2k is broken.
        /// </summary>
        [SerializeField] private NavMeshLink[] _links;

        private bool _spawnedNPCs;

        #region Getters and setters

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Re-rolled on every read. The +1 makes maxPassengers inclusive because the integer
        /// Random.Range excludes its upper bound, so min 2 and max 4 gives 2, 3 or 4.
        /// </summary>
        private int _passengersAmount => Random.Range(minPassengers, maxPassengers + 1);

        public List<GameObject> CurrentPassengers => _currentPassengers;

        public bool SpawnedNPCs => _spawnedNPCs;

        #endregion
        
        
        public void SetName(string name)
        {
            nameTMP.text = name;
        }

        public void HideNameSign()
        {
            nameTMP.gameObject.SetActive(false);
            nameSign.SetActive(false);
        }

        /// <summary>
        /// Holds the NPCs spawned here until they are sent to the bus; GoIntoBus prunes destroyed
        /// entries and then clears it.
        /// </summary>
        private List<GameObject> _currentPassengers = new();
        
        
        /// <summary>
        /// The branch that runs depends on which trigger colliders are still enabled, not on which
        /// collider was entered. Spawn is checked first, then stop, then reset, and each of the
        /// first two disables its own trigger, so successive entries step through the cycle.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            // Passes only when the entering object's layer bit is set in busMask; for layer 8, bit
            // 1 << 8 must be set.
            if ((busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                BusUnit busComponent = other.GetComponentInParent<BusUnit>();
                
                if (spawnTrigger.enabled)
                {
                    if (spawnRoutePassengers)
                    {
                        // The route is assigned to the passenger manager before any passenger is
                        // spawned.
                        passengersManagerSocket.Instance.Route = route;
                    }
                    
                    SpawnNPCs();
                    _spawnedNPCs = true;
                    
                    StartCoroutine(busComponent.PrepareToStop(3f));
                    
                    spawnTrigger.enabled = false;
                    return;
                }
                
                if (stopTrigger.enabled)
                {
                    // A local function capturing busComponent, so the same delegate can be
                    // subscribed to OnStop and also passed to StopAndWaitAtBusStop.
                    void OnStop()
                    {
                        SetGoIntoBusEvent(busComponent);
                    }

                    if (!manuallyGoIntoBus)
                    {
                        // When a manual flag is set, the matching handler is not subscribed;
                        // GoIntoBus and LeaveBus stay public and can be called directly.
                        busComponent.OnStop += OnStop;
                    }
                    
                    if (!manuallyLeaveBus)
                    {
                        busComponent.OnStop += SetLeaveBusEvent;
                    }
                    // Always subscribed, so riders bound for this stop who did not get off are
                    // moved on when the bus departs.
                    busComponent.OnStartMoving += SetStopLeavingEvent;
                    
                    // Stays -1 unless this stop has a shopkeeper and boarding is automatic. In
                    // that case it takes the manager's BusStopTime, and any shopkeeper already
                    // aboard is told to wait and disappear.
                    float shopkeeperWaitTime = -1;
                    if (addShopkeeper && !manuallyGoIntoBus)
                    {
                        shopkeeperWaitTime = shopkeeperManagerSocket.Instance.BusStopTime;
                        shopkeeperManagerSocket.Instance.ShopkeeperInBus?.StartWaitAndDisappear();
                    }
                    
                    StartCoroutine(busComponent.StopAndWaitAtBusStop(shopkeeperWaitTime, addController, OnStop, SetLeaveBusEvent, SetStopLeavingEvent));
                    
                    for (int i = 0; i < _links.Length; i++)
                    {
                        // Link i ends at entrance i, converted into this stop's local space;
                        // EntrancesLocations needs at least as many entries as _links.
                        _links[i].endPoint = transform.InverseTransformPoint(busComponent.EntrancesLocations[i].position);
                        // The start keeps its own y and z but takes the end's x, so both ends
                        // share the same local x.
                        _links[i].startPoint = new Vector3(_links[i].endPoint.x, _links[i].startPoint.y, _links[i].startPoint.z);
                    }
                    
                    // Counts door pairs, not broken doors, and reads only even-indexed doors. With
                    // doors 0 to 3 and only door 2 broken, link 1 is turned off.
                    int broken = 0;
                    for (int i = 0; i < busComponent.Doors.Length; i+=2)
                    {
                        if (busComponent.Doors[i].IsBroken)
                        {
                            _links[broken].gameObject.SetActive(false);
                        }
                        broken++;
                    }

                    stopTrigger.enabled = false;
                    return;
                }
                
                if (resetTrigger.enabled)
                {
                    // Outside endless mode the stop stays spent after one visit.
                    if (!passengersManagerSocket.Instance.IsEndless)
                        return;
                    
                    // The reset trigger is never disabled, so repeated entries are filtered here
                    // until WaitAndReset clears the flag.
                    if (_startedReset)
                        return;

                    for (int i = 0; i < _links.Length; i++)
                    {
                       _links[i].gameObject.SetActive(true);
                    }
                    
                    _startedReset = true;
                    _spawnedNPCs = false;
                    StartCoroutine(WaitAndReset(resetTime));
                }
            }
        }

        /// <summary>
        /// A controller stop spawns only the controller and returns, so no passengers or shopkeeper
        /// appear there. Otherwise each NPC takes a random point that is then removed from a
        /// working copy, so no two share a point. There must be at least as many spawn points as
        /// passengers, plus one for a shopkeeper; with fewer, the emptied list is indexed at 0 and
        /// throws.
        /// </summary>
        private void SpawnNPCs()
        {
            if (addController)
            {
                // спавн контроллера в рандомном месте :)
                Transform spawnLocation = spawnLocations[Random.Range(0, spawnLocations.Length)];
                _controller = controllerManagerSocket.Instance.SpawnController(spawnLocation.position, this, _controllerMaxLevel, true);
                _controller.GetComponent<Controller>().FreezeRbPosition();
                return;
            }
            
            List<Transform> busStopPositions = spawnLocations.ToList();
            
            // если тип пассажиров задан, то спавним в первую очередь
            if (passengersToSpawn.Length != 0)
            {
                // Configured types replace the random count entirely, with one passenger per
                // entry.
                foreach (var passengerType in passengersToSpawn)
                {
                    Transform spawnLocation = busStopPositions[Random.Range(0, busStopPositions.Count)];
                    busStopPositions.Remove(spawnLocation);
                    
                    GameObject passenger = passengersManagerSocket.Instance.SpawnSpecificPassenger(passengerType.Type, passengerType.PayingMethod, passengerType.DesireToSit,
                        passengerType.PaymentType, passengerType.AdditionalItemsFactory, passengerType.ValuablePickupableItem,
                        spawnLocation.position, this);
                    passenger.GetComponent<Passenger>().FreezeRigidBody();
                    _currentPassengers.Add(passenger);
                }
            }
            
            else
            {
                for (int i = _passengersAmount; i > 0; i--)
                {
                    Transform spawnLocation = busStopPositions[Random.Range(0, busStopPositions.Count)];
                    busStopPositions.Remove(spawnLocation);
                
                    GameObject passenger = passengersManagerSocket.Instance.SpawnPassenger(spawnLocation.position, this, spawnRoutePassengers ? route : null);
                    passenger.GetComponent<Passenger>().FreezeRigidBody();
                    _currentPassengers.Add(passenger);
                }
            }

            if (addShopkeeper)
            {
                // The shopkeeper's point is drawn from those left after the passengers and is not
                // removed.
                Transform spawnLocation = busStopPositions[Random.Range(0, busStopPositions.Count)];
                _shopkeeper = shopkeeperManagerSocket.Instance.SpawnShopkeeper(spawnLocation.position, this);
                _shopkeeper.GetComponent<Shopkeeper>().FreezeRbPosition();
            }
        }

        private void SetGoIntoBusEvent(BusUnit busComponent)
        {
            StartCoroutine(GoIntoBus(busComponent));
        }
        
        /// <summary>
        /// At a controller stop, only the controller walks to its nearest entrance. Otherwise it
        /// waits until the manager reports no controller in the bus, then sends each surviving
        /// passenger and the shopkeeper to the entrance closest to it and unfreezes them. The list
        /// is then cleared, so a second call sends no passengers.
        /// </summary>
        public IEnumerator GoIntoBus(BusUnit busComponent)
        {
            if (addController)
            {
                _controller.GetComponent<Controller>().UnfreezeRbPosition();
                Transform busStopPosition = busComponent.EntrancesLocations.OrderBy(e => Vector3.Distance(e.position, _controller.transform.position)).First();
                _controller.GetComponent<ControllerAI>().SetOwnAgentDestination(busStopPosition.position);
                yield break;
            }
            
            yield return new
                WaitUntil(() => controllerManagerSocket?.Instance.ControllerInBus == null);
            
            // Unity's overloaded equality makes destroyed objects compare equal to null, so this
            // drops passengers destroyed since spawning.
            _currentPassengers = _currentPassengers.Where(p => p != null).ToList();

            foreach (var passenger in _currentPassengers)
            {
                Transform busStopPosition = busComponent.EntrancesLocations.OrderBy(e => Vector3.Distance(e.position, passenger.transform.position)).First();
                passenger.GetComponent<PassengerAI>().SetOwnAgentDestination(busStopPosition.position);
                passenger.GetComponent<Passenger>().UnfreezeRigidBody();
            }
            
            if (addShopkeeper)
            {
                Transform busStopPosition = busComponent.EntrancesLocations.OrderBy(e => Vector3.Distance(e.position, _shopkeeper.transform.position)).First();
                _shopkeeper.GetComponent<ShopkeeperAI>().SetOwnAgentDestination(busStopPosition.position);
                _shopkeeper.GetComponent<Shopkeeper>().UnfreezeRbPosition();
            }

            _currentPassengers.Clear();
        }


        private void SetLeaveBusEvent()
        {
            StartCoroutine(LeaveBus());
        }
        
        /// <summary>
        /// Nothing alights at a controller stop. Riders are picked by destination index once any
        /// controller has left the bus, and each goes to the spawn point nearest to it.
        /// </summary>
        public IEnumerator LeaveBus()
        {
            if (addController)
            {
                yield break;
            }
            
            yield return new WaitUntil(() => controllerManagerSocket?.Instance.ControllerInBus == null);
            
            Passenger[] passengersToLeave = passengersManagerSocket.Instance.PassengersInBus
                .Where(p => p != null && p.DestinationBusStopIndex == _index)
                .ToArray();
            
            for (int i = 0; i < passengersToLeave.Length; i++)
            {
                Passenger passenger = passengersToLeave[i];

                if (passenger == null)
                    continue;
            
                Transform busStopPosition = spawnLocations.OrderBy(sl => Vector3.Distance(sl.position, passenger.transform.position)).First();
                
                // Riders filtered out by the check below stay aboard, and SetStopLeavingEvent
                // moves them to the next stop on departure.
                PassengerAI passengerAI = passenger.GetComponent<PassengerAI>();
                // чтобы нельзя было вмешаться в выход пассажира из автобуса (взять, подтолкнуть и прочее)
                if (!passenger.InInteraction && !passengerAI.IsStandingUp && !passengerAI.IsFlying && 
                    !passenger.IsKnockedOut)
                {
                    // встаем сразу, чтобы не дожидаться пока сам встанет
                    if (passenger.IsSitting)
                    {
                        passengerAI.StandUp();
                    }
                    // The destination is set last, after the agent is enabled, synced to the
                    // passenger and released from the shadow-agent tie.
                    passengerAI.OwnAgent.enabled = true;
                    passengerAI.SyncOwnAgentPosition();
                    passengerAI.TurnOffTieToShadowAgent();
                    passengerAI.SetOwnAgentDestination(busStopPosition.position);
                }
            }
        }
        
        /// <summary>
        /// Runs on departure. Every rider still bound for this stop has its agent disabled and is
        /// re-tied to the shadow agent if it is standing, free and not flying. The manager then
        /// moves its destination to the next stop.
        /// </summary>
        private void SetStopLeavingEvent()
        {
            Passenger[] passengersToStopLeave = passengersManagerSocket.Instance.PassengersInBus
                .Where(p => p != null && p.DestinationBusStopIndex == _index)
                .ToArray();
            
            foreach (Passenger passenger in passengersToStopLeave)
            {
                if (passenger == null)
                    continue;

                PassengerAI passengerAI = passenger.GetComponent<PassengerAI>();
                passengerAI.OwnAgent.enabled = false;

                if (!passenger.IsSitting && !passenger.InInteraction && !passengerAI.IsFlying)
                {
                    passengerAI.TurnOnTieToShadowAgent();
                }
                
                passengersManagerSocket.Instance.TransitionDestinationBusStopToNext(passenger);
            }
        }

        /// <summary>
        /// Re-arms the spawn and stop triggers and clears the one-shot controller and shopkeeper
        /// flags, so the next visit is a plain passenger stop unless those are requested again.
        /// </summary>
        private IEnumerator WaitAndReset(float delay)
        {
            yield return new WaitForSeconds(delay);
            spawnTrigger.enabled = true;
            stopTrigger.enabled = true;
            addController = false;
            addShopkeeper = false;
            _startedReset = false;
        }

        /// <summary>
        /// Ignored once the spawn trigger has fired, because spawning is already done; otherwise it
        /// applies at the next spawn entry.
        /// </summary>
        public void AddController(bool maxLevel)
        {
            if (!spawnTrigger.enabled)
                return;
            
            addController = true;
            _controllerMaxLevel = maxLevel;
        }
        
        /// <summary>
        /// Follows the same rule as AddController: it is accepted only while the spawn trigger is
        /// still armed.
        /// </summary>
        public void AddShopkeeper()
        {
            if (!spawnTrigger.enabled)
                return;
            
            addShopkeeper = true;
        }

        /// <summary>
        /// Read at the next spawn through _passengersAmount, and unused when passengersToSpawn has
        /// entries.
        /// </summary>
        public void SetPassengersAmounts(int minAmount, int maxAmount)
        {
            minPassengers = minAmount;
            maxPassengers = maxAmount;
        }
    }
}
