/*
 * Moves and turns the player into a talking position when an NPC becomes active. Setting ActiveNpc
 * stores the NPC and starts its interaction, and Update then eases the body's yaw and the camera's
 * pitch toward the NPC's LookAtLevel point. Once per enable, FindDirectionForPlayer picks a local
 * target spot around the NPC: first a direction with no obstacle within reach, then the nearest
 * blocked-ring point whose spot is free, and otherwise the player's own spot. Each choice is
 * snapped onto the bus-floor NavMesh area. Disabling clears the NPC and snaps the player back onto
 * the floor.
 */
using Cinemachine;
using Handing.Shop.SellableItems.LegUpgrade;
using NPCs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

namespace Player
{
    public class NPCInteractionView : MonoBehaviour
    {
        [SerializeField] private CinemachineVirtualCamera regularVirtualCam;

        private InteractableNPC _activeNPC;
        public InteractableNPC ActiveNpc
        {
            // The setter also calls ActivateInteraction with this object.
            set { _activeNPC = value; _activeNPC.ActivateInteraction(gameObject); }
        }

        [SerializeField] private float minInteractionDistance;
        [SerializeField] private float maxInteractionDistance;

        [SerializeField] private float transitionMovementSpeed;
        [SerializeField] private float transitionRotationSpeed;

        private Vector3 _targetPos;

        private bool _playerDirectionFound;

        [SerializeField] private LayerMask obstaclesMask;
        [SerializeField] private LayerMask sittingObstaclesMask;
        [SerializeField] private float checkObstaclesHeight;

        [SerializeField] protected int busFloorAreaType;
        private void OnEnable()
        {
            _playerDirectionFound = false;
        }

        private void Update()
        {
            UpdateTransform();
        }

        private void UpdateTransform()
        {
            // Nothing moves until an NPC has been assigned.
            if(_activeNPC == null) return;
            Vector3 directionToTarget = _activeNPC.LookAtLevel.transform.position - regularVirtualCam.transform.position;
            directionToTarget.Normalize();
            Quaternion bodyRotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(directionToTarget), transitionRotationSpeed * Time.deltaTime);
            // Only the yaw is kept for the body, so the player never tilts.
            transform.eulerAngles = new Vector3(0, bodyRotation.eulerAngles.y, 0); //Rotate to look at target body

            Quaternion cameraRotation = Quaternion.Slerp(regularVirtualCam.transform.rotation,
                Quaternion.LookRotation(directionToTarget), transitionRotationSpeed * Time.deltaTime);
            // The camera takes only the pitch, on its local x axis. Body yaw plus camera pitch
            // together aim the view at the NPC's head.
            regularVirtualCam.transform.localEulerAngles = new Vector3(cameraRotation.eulerAngles.x, 0, 0); //Rotate the camera to look at target head

            if (!_playerDirectionFound)
            {
                // The search runs once per enable, because OnEnable clears the flag. Re-searching
                // every frame would make the target jump as the player moves.
                FindDirectionForPlayer();
                _playerDirectionFound = true;
            }

            // The target's height is replaced with the current local height, so the Lerp below
            // moves the player only horizontally.
            _targetPos = new Vector3(_targetPos.x, transform.localPosition.y, _targetPos.z);
            transform.localPosition = Vector3.Lerp(transform.localPosition, _targetPos,
                transitionMovementSpeed* Time.deltaTime);
        }

        private void FindDirectionForPlayer()
        {
            // Rays start from the NPC's position raised by checkObstaclesHeight.
            Vector3 checkingPos = new Vector3(_activeNPC.transform.position.x, _activeNPC.transform.position.y + checkObstaclesHeight, _activeNPC.transform.position.z);
            // The NPC's forward is turned into the parent's local space, so target points can be
            // built in local coordinates. Raycasts use localForward, which is in world space
            // despite its name.
            Vector3 targetedForward = _activeNPC.transform.parent.InverseTransformDirection(_activeNPC.transform.forward);
            Vector3 localForward = _activeNPC.transform.forward;
            Vector3[] points = new Vector3[16];
            float[] distances = new float[16];
            // Each step i tests angle i × 22.5° to the right of the NPC's forward (0° to 157.5°).
            // For i from 1 to 6 it then tests the mirrored angle to the left (−22.5° to −135°).
            // Directions closest to the front are tried first, and the first clear ray wins.
            for (int i = 0; i < 8; i++)
            {
                // For example, i = 2 gives 45°, so pointPosition is about (0.707, 0, 0.707),
                // diagonally right and in front of the NPC.
                float angle = i * ((360.0f / 16) * Mathf.Deg2Rad); 

                Vector3 pointPosition = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
                Vector3 direction = Quaternion.LookRotation(localForward) * pointPosition;

                // A sitting NPC uses a different obstacle mask. The ray reaches 0.75 past the
                // interaction distance, so a spot right at the edge of an obstacle is not counted
                // as clear.
                if (!Physics.Raycast(checkingPos, direction.normalized, _activeNPC.InteractionDistance + 0.75f, _activeNPC.IsSitting ? sittingObstaclesMask : obstaclesMask))
                {
                    Vector3 targetDirection = Quaternion.LookRotation(targetedForward) * pointPosition;
                    _targetPos = _activeNPC.transform.localPosition +
                                 targetDirection * _activeNPC.InteractionDistance;
                    NavMeshHit hit;
                    // The chosen spot is snapped to the nearest bus-floor NavMesh point within 3
                    // units. SamplePosition needs world space, so the result is converted back
                    // into the parent's local space.
                    if (NavMesh.SamplePosition(transform.parent.TransformPoint(_targetPos), out hit, 3f, 1 << busFloorAreaType))
                    {
                        _targetPos = transform.parent.InverseTransformPoint(hit.position);
                    }
                    return;
                }
                else
                {
                    points[i] = _activeNPC.transform.localPosition +
                                pointPosition * _activeNPC.InteractionDistance;
                    distances[i] = Vector3.Distance(checkingPos,
                        _activeNPC.transform.localPosition +
                        pointPosition * _activeNPC.InteractionDistance);
                }

                // The mirrored test is skipped at i = 0, where it would repeat 0°, and at i = 7.
                if (i == 0 || i == 7)
                {
                    continue;
                }
                
                float secondAngle = i * ((-360.0f / 16) * Mathf.Deg2Rad); 

                Vector3 secondPointPosition = new Vector3(Mathf.Sin(secondAngle), 0, Mathf.Cos(secondAngle));
                Vector3 secondDirection = Quaternion.LookRotation(localForward) * secondPointPosition;

                // The mirrored ray reaches only 0.5 past the interaction distance, not 0.75.
                if (!Physics.Raycast(checkingPos, secondDirection.normalized, _activeNPC.InteractionDistance + 0.5f, _activeNPC.IsSitting ? sittingObstaclesMask : obstaclesMask))
                {
                    Vector3 secondTargetDirection = Quaternion.LookRotation(targetedForward) * secondPointPosition;
                    _targetPos = _activeNPC.transform.localPosition +
                                 secondTargetDirection * _activeNPC.InteractionDistance;
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(transform.parent.TransformPoint(_targetPos), out hit, 3f, 1 << busFloorAreaType))
                    {
                        _targetPos = transform.parent.InverseTransformPoint(hit.position);
                    }
                    return;
                }
                else
                {
                    points[i + 8] = _activeNPC.transform.localPosition +
                                    secondPointPosition * _activeNPC.InteractionDistance;
                    distances[i + 8] = Vector3.Distance(checkingPos,
                        _activeNPC.transform.localPosition +
                        secondPointPosition * _activeNPC.InteractionDistance);
                }
            }

            // When every ray is blocked, the recorded ring points are tried in order of closeness
            // to the player's current local position. The first one whose small sphere at test
            // height touches no obstacle becomes the target.
            List<Vector3> pointsByDistance = points.OrderBy(p => Vector3.Distance(transform.localPosition, p)).ToList();
            foreach (Vector3 pos in pointsByDistance)
            {
                Vector3 obstaclePos = new Vector3(pos.x, transform.position.y + checkObstaclesHeight, pos.z);
                if (!Physics.CheckSphere(transform.parent.TransformPoint(obstaclePos), 0.1f, _activeNPC.IsSitting ? sittingObstaclesMask : obstaclesMask))
                {
                    _targetPos = pos;
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(transform.parent.TransformPoint(_targetPos), out hit, 3f, 1 << busFloorAreaType))
                    {
                        _targetPos = transform.parent.InverseTransformPoint(hit.position);
                    }
                    return;
                }
            }
            NavMeshHit floorHit;
            // If no ring point is free, the target falls back to the player's own spot snapped
            // onto the floor. If that sampling also fails, _targetPos keeps its earlier value.
            if(NavMesh.SamplePosition(transform.position, out floorHit, 3f, 1 << busFloorAreaType))
            {
                _targetPos = transform.parent.InverseTransformPoint(floorHit.position);
            }
        }

        private void OnDisable()
        {
            _activeNPC = null;
            _playerDirectionFound = false;
            _targetPos = Vector3.zero;
            NavMeshHit hit;
            // On leaving the interaction, the player is snapped onto the bus floor within 5 units,
            // so the talking position does not leave them off the NavMesh.
            if (NavMesh.SamplePosition(transform.position, out hit, 5f, 1 << busFloorAreaType))
            {
                transform.localPosition = transform.parent.InverseTransformPoint(hit.position);
            }
        }
    }
}
