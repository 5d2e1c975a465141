/*
 * Drives a bus passenger's movement, seating, payment reactions and ragdoll knockdowns.
 * Destinations are set on a shadow nav agent, and while seated the body is pinned to its seat in
 * the space of the shadow agent's parent. Update reads the passenger's status flags each frame.
 * From them it drops sand and water decals, triggers timed pass-outs, re-plans the route now and
 * then, follows or avoids the player over payment, and starts sitting once a reserved seat is
 * reached. HandleGettingHit switches the body to ragdoll and drops any valuable or stolen money.
 * Update then detects landing and starts TransitionToStanding, which ends in the stand-up
 * animation, and BehaveAfterFlying resumes pathing.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Bus.Seats;
using Utils;
using Utils.NavMesh;
using Pickupables;

namespace Passengers
{
    // Classes

    public class PassengerAI : NPCs.NpcAI<Passenger, PassengerAnimations>
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private PassengerSounds soundsController;
        [SerializeField] private PassengerParticles particlesController;
        [SerializeField] private Utils.Ragdolls.PassengerRagdollController ragdollController;
        /// <summary>
        /// The working copy _distToGroundToStand starts at this value and grows by
        /// distToGroundIncrement per second while airborne, so a ragdoll that never settles close
        /// to the ground still qualifies as landed in time. It is reset on every hit and on every
        /// failed stand-up.
        /// </summary>
        [SerializeField] private float distToGroundToStandInitial;
        private float _distToGroundToStand;
        [SerializeField] private float distToGroundIncrement;
        [SerializeField] private float toSeatStoppingDistance;
        public bool IsFlying => _isFlying;
        private bool _isFlying;
        public bool IsStandingUp { get => _isStandingUp; set => _isStandingUp = value; }
        private bool _isStandingUp;
        /// <summary>
        /// HandleGettingHit ignores hits before this time; each accepted hit sets it to the current
        /// time plus mayGetHitCooldown.
        /// </summary>
        private float nextMayGetHitTime;
        [SerializeField] private float mayGetHitCooldown;
        private GameObject _player;
        private bool _followPlayer;
        /// <summary>
        /// Seat reserved by this passenger. It is marked occupied as soon as it is chosen, freed by
        /// StandUp, and freed again when another seat is picked before sitting.
        /// </summary>
        private Seat _chosenSeat;
        private bool _isSitting;
        /// <summary>
        /// True while TransitionToSitting blends the body onto the seat; Update stops pinning
        /// position and rotation to the seat during that blend.
        /// </summary>
        private bool _startedTransitionToSitting;
        [SerializeField] private float transitionToSittingTime;
        [SerializeField] private LayerMask groundMask;
        public event Action OnGettingHit;
        public event Action<float> OnValuablePickupableTake;
        private PayingMethods _paymentMethod;
        private DesireToSit _desireToSit;
        private ValuablePickupableItem _valuablePickupableItemPrefab;
        private ValuablePickupableItem _valuablePickupableItemInstance;
        private bool _droppedItem;
        [SerializeField] private GameObject moneyDropPrefab;
        private Coroutine _delayStandUpCoroutine;
        private Coroutine _transitionBonesCoroutine;
        [SerializeField] private float defaultKnockoutTime;
        private float _knockoutTime;
        [SerializeField] private float resetBusBehaviourInterval;
        /// <summary>
        /// These reset timestamps are compared with Time.time. While the passenger is off the bus
        /// or in an interaction they grow by deltaTime each frame, which pushes the next re-plan
        /// later by the time spent there.
        /// </summary>
        private float _resetBusBehaviourTime;
        [SerializeField] private float fliesCloudResetBehaviourInterval;
        private float _fliesCloudResetBehaviourTime;
        [SerializeField] private float toxicCloudResetBehaviourInterval;
        private float _toxicCloudResetBehaviourTime;
        [SerializeField] private float distanceToLeaveSand;
        [SerializeField] private float distanceToLeaveWater;
        /// <summary>
        /// Shadow agent local position from the previous frame and the distance walked since the
        /// last decal; together they space sand and water decals.
        /// </summary>
        private Vector3 _lastPosition;
        private float _distanceMeasurer;
        [SerializeField] private GameObject sandDecalPrefab;
        [SerializeField] private GameObject waterDecalPrefab;
        [SerializeField] private float busFloorHeight;
        /// <summary>
        /// Requires a reserved seat, an enabled and running shadow agent with no pending path, no
        /// seat yet taken and no player following. The remaining distance must be nonzero and below
        /// the stopping distance that SetRandomSeat or SetFurthestSeat set to
        /// toSeatStoppingDistance.
        /// </summary>
        private bool ShouldSitDown => _chosenSeat != null && _shadowAgent.enabled && !_shadowAgent.isStopped && !_shadowAgent.pathPending && !_isSitting && _shadowAgent.remainingDistance != 0 && _shadowAgent.remainingDistance < _shadowAgent.stoppingDistance && !_followPlayer;
        public bool StartedTransitionToSitting => _startedTransitionToSitting;
        [SerializeField] private float mouthwashedPassOutTime;
        [SerializeField] private float borschedPassOutTime;
        [SerializeField] private float toxicCloudPassOutTime;
        /// <summary>
        /// One timestamp is shared by the mouthwash, borsch and toxic cloud timers, so a pass-out
        /// from any of them restarts the wait for all three.
        /// </summary>
        private float _lastPassOutTime;

        // Property Getters & Setters

        public PayingMethods PayingMethod { get => _paymentMethod; set => _paymentMethod = value; }
        public DesireToSit DesireToSit { get => _desireToSit; set => _desireToSit = value; }
        public ValuablePickupableItem ValuablePickupableItemPrefab { get => _valuablePickupableItemPrefab; set => _valuablePickupableItemPrefab = value; }
        public bool DroppedItem => _droppedItem;
        public float DefaultKnockoutTime { get => defaultKnockoutTime; set => defaultKnockoutTime = value; }

        // Methods

        private void Start()
        {
            // The player object is the parent of the main camera; its localPosition is later
            // converted to world space through the shadow agent's parent.
            _player = Camera.main.transform.parent.gameObject;
            ragdollController.EnableAnimator(true);
            _distToGroundToStand = distToGroundToStandInitial;

            // The valuable is created up front but kept hidden and parented to the ragdoll root,
            // so it travels with the body until the first hit reveals it.
            if (_valuablePickupableItemPrefab)
            {
                _valuablePickupableItemInstance = Instantiate(_valuablePickupableItemPrefab, transform.position, Quaternion.identity);
                _valuablePickupableItemInstance.gameObject.SetActive(false);
                _valuablePickupableItemInstance.transform.localScale = Vector3.one;
                _valuablePickupableItemInstance.transform.SetParent(ragdollController.RagdollRoot);
                particlesController.PlayValuableItemParticles();
            }

            // Starting at the interval rather than zero delays the first periodic reset. For
            // example, with an interval of 10 the check in Update first passes once Time.time
            // exceeds 20.
            _resetBusBehaviourTime = resetBusBehaviourInterval;

            // Starting the pass-out timer at spawn means status effects cannot knock the passenger
            // out sooner than their interval.
            _lastPassOutTime = Time.time;
        }
        
        /// <summary>
        /// Picks a new goal from payment method and seating desire. Waiting passengers who want to
        /// sit take a random free seat, and avoiders take the furthest free seat; both fall back to
        /// a random floor point when no seat is free, as do passengers who prefer standing. Payment
        /// methods other than Wait and Avoid leave the path unchanged. With initial true, the
        /// in-bus, inspection and own-agent guards are skipped and a seated passenger is not stood
        /// up.
        /// </summary>
        public void SetBusBehaviour(bool initial = false)
        {
            // Resets the baseline that the decal distance measure compares against.
            _lastPosition = transform.localPosition;

            if (!initial)
            {
                if (!regularController.IsInBus) return;
                if (regularController.IsBeingChecked) return;
                if (ownAgent.enabled) return;

                // Standing up frees the occupied seat before a new one is reserved.
                if (_isSitting) StandUp();
            }

            if (_paymentMethod == PayingMethods.Wait)
            {
                if (_desireToSit == DesireToSit.Sit)
                {
                    if (!SetRandomSeat()) SetRandom();
                }
                else if (_desireToSit == DesireToSit.Stand)
                {
                    SetRandom();
                }
            }
            else if (_paymentMethod == PayingMethods.Avoid)
            {
                if (_desireToSit == DesireToSit.Sit)
                {
                    if (!SetFurthestSeat()) SetRandom();
                }
                else if (_desireToSit == DesireToSit.Stand)
                {
                    SetRandom();
                }
            }
        }

        /// <summary>
        /// Returns false when every seat is taken; by then the previous unsat reservation has
        /// already been released, so the caller's fallback starts with no seat held.
        /// </summary>
        private bool SetRandomSeat()
        {
            // A seat the passenger is sitting in stays occupied here; callers stand the passenger
            // up first when needed.
            if (_chosenSeat != null && !_isSitting) _chosenSeat.IsOccupied = false;

            var unoccupiedSeats = passengersManagerSocket.Instance.Seats.Where(s => !s.IsOccupied).ToList();

            if (unoccupiedSeats.Count == 0) return false;

            // The integer Random.Range excludes its upper bound, so the index always falls between
            // 0 and Count minus one.
            _chosenSeat = unoccupiedSeats[UnityEngine.Random.Range(0, unoccupiedSeats.Count)];
            _shadowAgent.stoppingDistance = toSeatStoppingDistance;
            _shadowAgent.SetDestination(_chosenSeat.GoToLocation.position);
            _chosenSeat.IsOccupied = true;

            return true;
        }

        private bool SetFurthestSeat()
        {
            if (_chosenSeat != null && !_isSitting) _chosenSeat.IsOccupied = false;

            var unoccupiedSeats = passengersManagerSocket.Instance.Seats.Where(s => !s.IsOccupied).ToList();

            if (unoccupiedSeats.Count == 0) return false;

            // Distance is measured from the body's local position converted to world space through
            // the shadow agent's parent, so the free seat farthest from the body wins.
            _chosenSeat = unoccupiedSeats.OrderByDescending(s => Vector3.Distance(s.transform.position, _shadowAgent.transform.parent.TransformPoint(transform.localPosition))).First();
            _shadowAgent.stoppingDistance = toSeatStoppingDistance;
            _shadowAgent.SetDestination(_chosenSeat.GoToLocation.position);
            _chosenSeat.IsOccupied = true;

            return true;
        }

        private void SetRandom()
        {
            // Keeps sampling random bus floor points until one lies beyond the shadow stopping
            // distance from the agent, so the new destination is never reached the moment it is
            // set.
            _shadowAgent.stoppingDistance = shadowAgentStoppingDistance;
            Vector3 newShadowAgentDestination = _shadowAgent.transform.position;
            while (Vector3.Distance(newShadowAgentDestination, _shadowAgent.transform.position) <= shadowAgentStoppingDistance)
                newShadowAgentDestination = RandomNavMeshPoint.GetRandomPointOnNavMesh(busFloorAreaType);
            _shadowAgent.SetDestination(newShadowAgentDestination);
        }

        /// <summary>
        /// Uses the same point selection as SetRandom but warps the shadow agent there at once
        /// instead of pathing. It first stands the passenger up and ends any interaction through
        /// the manager.
        /// </summary>
        public void TeleportToRandom()
        {
            if (_isSitting) StandUp();
            if (regularController.InInteraction) passengersManagerSocket.Instance.ActivateRegularState(true);

            Vector3 newShadowAgentDestination = _shadowAgent.transform.position;
            while (Vector3.Distance(newShadowAgentDestination, _shadowAgent.transform.position) <= shadowAgentStoppingDistance)
                newShadowAgentDestination = RandomNavMeshPoint.GetRandomPointOnNavMesh(busFloorAreaType);
            
            _shadowAgent.Warp(newShadowAgentDestination);
        }

        private void Update()
        {
            // While seated and not mid-transition, the body is pinned each frame to the seat's sit
            // point, expressed in the shadow agent parent's local space.
            if (_isSitting && !_startedTransitionToSitting) transform.localPosition = _shadowAgent.transform.parent.InverseTransformPoint(_chosenSeat.SitDownLocation.position);
            
            // Off the bus or during an interaction, only the reset timers advance and the rest of
            // Update is skipped.
            if (!regularController.IsInBus || regularController.InInteraction)
            {
                _resetBusBehaviourTime += Time.deltaTime;
                
                if (regularController.IsFliesCloud) _fliesCloudResetBehaviourTime += Time.deltaTime;
                if (regularController.IsToxicCloud) _toxicCloudResetBehaviourTime += Time.deltaTime;
                
                return;
            }

            // Walked distance adds up only while the passenger is not ragdolled. Each time it
            // passes a threshold, a decal is dropped at the body, parented to the passenger's
            // parent and set to busFloorHeight, and the count restarts. For example, with a sand
            // threshold of 0.5, four frames of 0.15 reach 0.6 and drop one decal.
            if (regularController.IsSandy || regularController.IsWet)
            {
                if (!_isFlying)
                {
                    _distanceMeasurer += Vector3.Distance(_shadowAgent.transform.localPosition, _lastPosition);

                    if (regularController.IsSandy && _distanceMeasurer >= distanceToLeaveSand)
                    {
                        _distanceMeasurer = default;
                        var sand = Instantiate(sandDecalPrefab, transform.position, sandDecalPrefab.transform.rotation);
                        sand.transform.SetParent(transform.parent);
                        sand.transform.localPosition = new Vector3(sand.transform.localPosition.x, busFloorHeight, sand.transform.localPosition.z);
                    }

                    // When the passenger is both sandy and wet, a sand decal in the same frame has
                    // already zeroed the counter, so this check then waits for the next build-up.
                    if (regularController.IsWet && _distanceMeasurer >= distanceToLeaveWater)
                    {
                        _distanceMeasurer = default;
                        var water = Instantiate(waterDecalPrefab, transform.position, waterDecalPrefab.transform.rotation);
                        water.transform.SetParent(transform.parent);
                        water.transform.localPosition = new Vector3(water.transform.localPosition.x, busFloorHeight, water.transform.localPosition.z);
                    }

                    _lastPosition = _shadowAgent.transform.localPosition;
                }
            }
            
            // Each effect knocks the passenger down with zero force once its interval has passed
            // since the last pass-out. Because the timestamp is shared, with 5 s mouthwash and 8 s
            // borsch both active, only the 5 s timer ever fires. The timestamp and sound update
            // even if HandleGettingHit rejects the hit.
            if (regularController.IsMouthwashed && !regularController.IsKnockedOut)
            {
                if (Time.time > _lastPassOutTime + mouthwashedPassOutTime)
                {
                    HandleGettingHit(Vector3.zero);
                    _lastPassOutTime = Time.time;
                    soundsController.PlayPassOutSound();
                }
            }

            if (regularController.IsBorsched && !regularController.IsKnockedOut)
            {
                if (Time.time > _lastPassOutTime + borschedPassOutTime)
                {
                    HandleGettingHit(Vector3.zero);
                    _lastPassOutTime = Time.time;
                    soundsController.PlayPassOutSound();
                }
            }
            
            if (regularController.IsToxicCloud && !regularController.IsKnockedOut)
            {
                if (Time.time > _lastPassOutTime + toxicCloudPassOutTime)
                {
                    HandleGettingHit(Vector3.zero);
                    _lastPassOutTime = Time.time;
                    soundsController.PlayPassOutSound();
                }
            }

            // The rotation is pinned to the seat for the same reason as the position above.
            if (_isSitting && !_startedTransitionToSitting) transform.localRotation = _chosenSeat.SitDownLocation.rotation;

            // While ragdolled and not knocked out, the stand-up starts once the hips are within
            // the current ground distance; otherwise that distance widens. TransitionToStanding
            // clears _isFlying at once, so only one stand-up is started per landing.
            if (_isFlying && !regularController.IsKnockedOut)
            {
                if (ragdollController.HipsCloseToGround(_distToGroundToStand, groundMask)) _delayStandUpCoroutine = StartCoroutine(TransitionToStanding(_knockoutTime));
                else _distToGroundToStand += distToGroundIncrement * Time.deltaTime;
            }

            // During an inspection, the passenger keeps its current goal: no re-planning, payment
            // handling, following or sitting.
            if (regularController.IsBeingChecked) return;

            // Periodic resets happen only when the manager enables them; the cloud resets run on
            // their own intervals.
            if (passengersManagerSocket.Instance.ResetBusBehaviourOccasionally && Time.time > _resetBusBehaviourTime + resetBusBehaviourInterval)
            {
                SetBusBehaviour();
                _resetBusBehaviourTime = Time.time;
            }

            if (regularController.IsFliesCloud && Time.time > _fliesCloudResetBehaviourTime + fliesCloudResetBehaviourInterval)
            {
                SetBusBehaviour();
                _fliesCloudResetBehaviourTime = Time.time;
            }

            if (regularController.IsToxicCloud && Time.time > _toxicCloudResetBehaviourTime + toxicCloudResetBehaviourInterval)
            {
                SetBusBehaviour();
                _toxicCloudResetBehaviourTime = Time.time;
            }

            // Only standing passengers who have not paid, shown a pass or got a ticket act on
            // payment. Immediate payers start following the player and avoiders keep away.
            if (!regularController.HasPaid && !regularController.ShowedTravelPass && !regularController.GotTicket && !_isSitting)
            {
                if (_paymentMethod == PayingMethods.Immediate) HandleImmediatePaying();
                else if (_paymentMethod == PayingMethods.Avoid) HandleAvoidPaying(7.5f, 10f);
            }

            // Following re-targets the player's position every frame with the normal stopping
            // distance, which also keeps ShouldSitDown false.
            if (_followPlayer)
            {
                if (_isSitting) StandUp();

                _shadowAgent.SetDestination(_shadowAgent.transform.parent.TransformPoint(_player.transform.localPosition));
                _shadowAgent.stoppingDistance = shadowAgentStoppingDistance;
            }

            // The started flag stops a second sitting coroutine from starting while the first one
            // blends.
            if (ShouldSitDown && !_startedTransitionToSitting) StartCoroutine(TransitionToSitting());
        }

        private void HandleImmediatePaying()
        {
            // Follow mode is switched on only while the passenger is standing and the shadow agent
            // is running.
            if (_isSitting || _shadowAgent.isStopped) return;

            if (!_followPlayer)
            {
                _followPlayer = true;
            }
        }

        private void HandleAvoidPaying(float startSearchingDistance, float minDistanceForPoint)
        {
            // A standing avoider re-paths when its current destination lies within
            // startSearchingDistance of the player. It samples floor points until one is at least
            // minDistanceForPoint away. For example, with 7.5 and 10, a destination 6 m from the
            // player is replaced by one 10 m or more away.
            if (_desireToSit == DesireToSit.Stand)
            {
                if (Vector3.Distance(_shadowAgent.destination, _shadowAgent.transform.parent.TransformPoint(_player.transform.localPosition)) < startSearchingDistance)
                {
                    Vector3 randDest = RandomNavMeshPoint.GetRandomPointOnNavMesh(busFloorAreaType);

                    while (Vector3.Distance(randDest, _shadowAgent.transform.parent.TransformPoint(_player.transform.localPosition)) < minDistanceForPoint)
                    {
                        randDest = RandomNavMeshPoint.GetRandomPointOnNavMesh(busFloorAreaType);
                    }

                    _shadowAgent.SetDestination(randDest);
                }
            }
            else if (_desireToSit == DesireToSit.Sit)
            {
                // This branch acts only on a seated passenger and measures the player's distance
                // to the body itself.
                if (!_isSitting) return;

                if (Vector3.Distance(transform.position, _player.transform.position) < startSearchingDistance)
                {
                    // StandUp frees the current seat first, so SetFurthestSeat picks among the
                    // other free seats; if none is free, no new destination is set.
                    StandUp();
                    SetFurthestSeat();
                }
            }
        }

        // Second Stages

        public void HandleHasPaid()
        {
            // A missing ticket or missing change puts the passenger into follow mode to collect
            // it. Otherwise a standing passenger who wants to sit takes a random seat or a random
            // point, and one who wants to stand takes a random point.
            if (!regularController.GotTicket || !regularController.GotChange) _followPlayer = true;

            if (_followPlayer) return;

            if (!_isSitting && _desireToSit == DesireToSit.Sit)
            {
                if (!SetRandomSeat()) SetRandom();
            }
            else if (_desireToSit == DesireToSit.Stand)
            {
                SetRandom();
            }
        }

        public void HandleShowedTravelPass()
        {
            // A pass marked as incorrect never starts following here, even when ticket or change
            // are missing.
            if (!regularController.GotTicket || !regularController.GotChange) if (regularController.PaymentType != PaymentTypes.TravelPassIncorrect) _followPlayer = true;

            if (_followPlayer) return;

            if (!_isSitting && _desireToSit == DesireToSit.Sit)
            {
                if (!SetRandomSeat()) SetRandom();
            }
            else if (_desireToSit == DesireToSit.Stand)
            {
                SetRandom();
            }
        }

        public void HandleGotChange()
        {
            // Follow mode is cleared, then switched back on only when a payment type is set and
            // the ticket is still outstanding.
            if (_followPlayer) _followPlayer = false;
            if (!regularController.GotTicket && regularController.PaymentType != PaymentTypes.None) _followPlayer = true;

            if (_followPlayer) return;

            if (!_isSitting && _desireToSit == DesireToSit.Sit)
            {
                if (!SetRandomSeat()) SetRandom();
            }
            else if (_desireToSit == DesireToSit.Stand)
            {
                SetRandom();
            }
        }

        public void HandleGotTicket()
        {
            // Following resumes only while change is still owed.
            if (_followPlayer) _followPlayer = false;
            if (!regularController.GotChange) _followPlayer = true;

            if (_followPlayer) return;

            if (!_isSitting && _desireToSit == DesireToSit.Sit)
            {
                if (!SetRandomSeat()) SetRandom();
            }
            else if (_desireToSit == DesireToSit.Stand)
            {
                SetRandom();
            }
        }

        // Sitting Down & Standing Up

        private IEnumerator TransitionToSitting()
        {
            // The seat target is captured before SitDown detaches the body from the shadow agent.
            // Position and rotation then blend in parallel over transitionToSittingTime, and
            // waiting on the rotation alone marks the end of the blend.
            _startedTransitionToSitting = true;

            var seatLocalPos = _shadowAgent.transform.parent.InverseTransformPoint(_chosenSeat.SitDownLocation.position);
            var targetLocalRot = _chosenSeat.SitDownLocation.rotation;

            SitDown();

            StartCoroutine(StaticUtils.MoveLocallyToPosition(transform, seatLocalPos, transitionToSittingTime));

            yield return StartCoroutine(StaticUtils.RotateLocallyToTargetRot(transform, targetLocalRot, transitionToSittingTime));

            _startedTransitionToSitting = false;
        }

        public IEnumerator TransitionToStanding(float delay)
        {
            // Clearing _isFlying stops Update from starting a second stand-up while this one
            // waits. After the knockout delay, if a new hit set flying again or the hips have left
            // the ground, the passenger returns to flying with the ground distance reset, so
            // Update can retry. Otherwise the ragdoll is aligned, the knockout particles stop and
            // the bone blend starts.
            _isStandingUp = true;
            _isFlying = false;

            yield return new WaitForSeconds(delay);

            if (_isFlying || !ragdollController.HipsCloseToGround(_distToGroundToStand, groundMask))
            {
                _isStandingUp = false;
                _isFlying = true;
                _distToGroundToStand = distToGroundToStandInitial;

                yield break;
            }

            ragdollController.DetermineDirection();
            ragdollController.AlignRotationToHips();
            ragdollController.AlignPositionToHips(groundMask);
            ragdollController.PopulateRagdollBoneTransforms();
            particlesController.StopKnockoutParticles();

            StartCoroutine(TransitionRagdollToStandUp());
        }

        private void SitDown()
        {
            // Clears the path, detaches the body from the shadow agent, switches to the sitting
            // animation and freezes the rigidbody; Update then holds the body on the seat.
            _isSitting = true;
            regularController.IsSitting = true;

            _shadowAgent.ResetPath();

            TurnOffTieToShadowAgent();

            // StandUp restores the radius to 0.3.
            _shadowAgent.radius = 0f;
            animationsController.StartSitting();
            regularController.FreezeRigidBody();
        }

        public void StandUp()
        {
            // Needs a chosen seat, because it frees the seat and clears the reference; callers
            // check _isSitting before calling.
            _isSitting = false;
            regularController.IsSitting = false;

            _chosenSeat.IsOccupied = false;
            _chosenSeat = null;

            TurnOnTieToShadowAgent();

            _shadowAgent.radius = 0.3f;
            _shadowAgent.ResetPath();

            animationsController.StopSitting();
            regularController.UnfreezeRigidBody();
        }

        // Getting Hit

        public void HandleGettingHit(Vector3 force, float knockoutTime = 0f, ForceMode forceMode = ForceMode.Impulse, bool hitByPlayer = false)
        {
            // Guards: immunity is ignored for hits by the player, and CantBeHit blocks only a
            // passenger who is not already knocked out. Hits outside the bus, during an inspection
            // or inside the cooldown are dropped.
            if (!hitByPlayer && regularController.IsImmuned) return;
            if (regularController.CantBeHit && !regularController.IsKnockedOut) return;
            if (!regularController.IsInBus) return;
            if (regularController.IsBeingChecked) return;
            if (nextMayGetHitTime > Time.time) return;

            if (_isSitting) StandUp();

            // The body is released from whichever agent drives it before the ragdoll takes over.
            if (ownAgent.enabled) TurnOffOwnAgent();
            else TurnOffTieToShadowAgent();

            regularController.HasBeenHit = true;

            ragdollController.EnableRagdoll(true);
            ragdollController.ApplyForceToRagdoll(force, forceMode);
            soundsController.PlayGetHitSound();

            // The hidden valuable drops only once. It is placed beside and above the ragdoll root,
            // shown, and pushed with a twelfth of the hit force. Taking it raises
            // OnValuablePickupableTake with the item's discontent increment.
            if (_valuablePickupableItemPrefab != null && !_droppedItem)
            {
                var ragPos = new Vector3(ragdollController.RagdollRoot.transform.position.x - 0.25f, ragdollController.RagdollRoot.transform.position.y + 0.75f, ragdollController.RagdollRoot.transform.position.z);
                _valuablePickupableItemInstance.transform.position = ragPos;
                _valuablePickupableItemInstance.gameObject.SetActive(true);
                _valuablePickupableItemInstance.transform.position = ragPos;
                _valuablePickupableItemInstance.GetComponent<Rigidbody>().AddForce(force / 12, ForceMode.Impulse);
                _valuablePickupableItemInstance.ItemTaken += (object sender, EventArgs e) => OnValuablePickupableTake?.Invoke(_valuablePickupableItemInstance.TakeDiscontentIncrement);
                _droppedItem = true;
                _valuablePickupableItemInstance.PlayDroppedSound();
                particlesController.StopValuableItemParticles();
            }

            // Stolen money spawns as one pickup holding the whole amount and is pushed with a
            // fifteenth of the hit force. Zeroing the total makes it drop only once.
            if (regularController.MoneyStolen != 0)
            {
                var moneyDrop = Instantiate(moneyDropPrefab, ragdollController.RagdollRoot.position, Quaternion.identity).GetComponent<PickupableMoney>();
                moneyDrop.MoneyAmount = regularController.MoneyStolen;
                regularController.MoneyStolen = 0;
                moneyDrop.GetComponent<Rigidbody>().AddForce(force / 15f, ForceMode.Impulse);
            }

            // A nonzero DefaultKnockoutTime overrides the argument. For example, a default of 3
            // turns a call with 1 into a 3 second knockout; with a default of 0 the argument is
            // used.
            if (defaultKnockoutTime != 0f) knockoutTime = defaultKnockoutTime;

            ResetGettingHitValues(knockoutTime);
            
            // Knockout particles play only for a nonzero knockout; TransitionToStanding stops
            // them.
            if (_knockoutTime != 0f) particlesController.PlayKnockoutParticles();

            nextMayGetHitTime = Time.time + mayGetHitCooldown;

            OnGettingHit?.Invoke();
        }

        public void ResetGettingHitValues(float knockoutTime)
        {
            // Stops any running bone blend and pending stand-up, stores the knockout delay and
            // puts the passenger back into flying with the ground distance reset. A fresh hit
            // therefore restarts landing detection from scratch.
            if (_transitionBonesCoroutine != null) StopCoroutine(_transitionBonesCoroutine);
            _transitionBonesCoroutine = null;

            _knockoutTime = knockoutTime;

            _isFlying = true;
            _isStandingUp = false;
            _distToGroundToStand = distToGroundToStandInitial;

            if (_delayStandUpCoroutine != null) StopCoroutine(_delayStandUpCoroutine);
        }

        public void RemoveValuablePickupableItem()
        {
            // The instance is destroyed whether it is still hidden on the ragdoll or already
            // dropped.
            if (_valuablePickupableItemInstance != null)
            {
                _valuablePickupableItemInstance.ItemTaken -= (object sender, EventArgs e) => OnValuablePickupableTake?.Invoke(_valuablePickupableItemInstance.TakeDiscontentIncrement);
                Destroy(_valuablePickupableItemInstance.gameObject);
            }
        }

        // Standup Flying Functions

        public void BehaveAfterFlying()
        {
            // Resumes after the stand-up animation. With the own agent enabled, the passenger
            // heads for the closest bus stop point. If instead the shadow agent is stopped, the
            // body re-ties to it and picks a seat or a random point by seating desire. During an
            // interaction nothing happens; in every other case only _isStandingUp is cleared.
            if (regularController.InInteraction) return;

            if (_transitionBonesCoroutine != null) StopCoroutine(_transitionBonesCoroutine);
            _transitionBonesCoroutine = null;

            if (ownAgent.enabled)
            {
                TurnOnOwnAgent();

                _isFlying = false;
                SetDestinationToClosestPoint(busStopAreaType);
            }
            else if (_shadowAgent != null && _shadowAgent.isStopped)
            {
                TurnOnTieToShadowAgent();

                _isFlying = false;

                if (_desireToSit == DesireToSit.Sit)
                {
                    if (!SetRandomSeat()) SetRandom();
                }
                else if (_desireToSit == DesireToSit.Stand)
                {
                    SetRandom();
                }
            }

            _isStandingUp = false;
        }

        // Animation Transition

        private IEnumerator TransitionRagdollToStandUp()
        {
            // The bone blend's handle is kept so a new hit can stop it. The stand-up animation,
            // chosen from back or front by ragdoll facing, starts only after the blend finishes.
            yield return _transitionBonesCoroutine = StartCoroutine(ragdollController.TransitionBonesToStandUp());

            ragdollController.EnableAnimator(false);

            animationsController.PlayStandUp(ragdollController.IsFacingUp);
            soundsController.PlayStandUpSound();
        }

        public void StopFollowingPlayer()
        {
            _followPlayer = false;
        }

        // VIR Responses

        public void SetDestination(Vector3 localPos)
        {
            // Takes a point in the shadow agent parent's local space. It is ignored off the bus,
            // during an interaction or inspection, and while ragdolled unless knocked out; a
            // seated passenger is stood up first.
            if (!regularController.IsInBus || regularController.InInteraction) return;
            if (_isFlying && !regularController.IsKnockedOut) return;
            if (regularController.IsBeingChecked) return;

            if (_isSitting) StandUp();

            _shadowAgent.SetDestination(_shadowAgent.transform.parent.TransformPoint(localPos));
        }
    }
}
