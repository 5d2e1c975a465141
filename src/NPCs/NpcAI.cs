/*
 * Drives an NPC with two NavMeshAgents: its own agent and a "shadow" agent spawned on the shadow
 * bus through ShadowAgentTieToObject. The TurnOn/TurnOff pairs hand control between them by
 * stopping one agent and detaching its transform updates, then resyncing the other before resuming
 * it. Speed changes go through a current speed that a water modifier multiplies before it reaches
 * the shadow agent. Fly-cloud and toxic-cloud presets overwrite the current speeds until they are
 * refreshed to the defaults. Calls made before the shadow agent exists only update the stored
 * values.
 */
using UnityEngine;
using UnityEngine.AI;
using Utils.NavMesh;

namespace NPCs
{
    public abstract class NpcAI<R, A> : NpcAIBase
    {
        [SerializeField] protected R regularController;
        [SerializeField] protected A animationsController;
        [SerializeField] protected NavMeshAgent ownAgent;
        public NavMeshAgent OwnAgent => ownAgent;
        /// <summary>
        /// Exists only after SpawnShadowAgent and is cleared only when DestroyShadowAgent destroys
        /// its object.
        /// </summary>
        protected NavMeshAgent _shadowAgent;
        [SerializeField] protected ShadowAgentTieToObject shadowAgentTieToObject;
        protected GameObject _shadowBus;
        public GameObject ShadowBus
        {
            set => _shadowBus = value;
        }
        [SerializeField] protected float shadowAgentStoppingDistance;
        [SerializeField] protected float shadowAgentRadius;
        /// <summary>
        /// Current speed before the water modifier; the applied speed is this value times
        /// _waterSlowdownModifier.
        /// </summary>
        private float _currentShadowAgentSpeed;
        [SerializeField] protected float shadowAgentSpeed;
        /// <summary>
        /// Angular speed ignores the water modifier.
        /// </summary>
        private float _currentShadowAgentAngularSpeed;
        [SerializeField] protected float shadowAgentAngularSpeed;
        private float _waterSlowdownModifier = 1f;

        [SerializeField] protected int busFloorAreaType;
        [SerializeField] protected int busStopAreaType;

        [SerializeField] protected float fliesCloudSpeed;
        [SerializeField] protected float fliesCloudAngularSpeed;
        
        [SerializeField] protected float toxicCloudSpeed;
        [SerializeField] protected float toxicCloudAngularSpeed;

        private void Awake()
        {
            // Starts the current values at the serialized defaults so later refreshes and changes
            // have a base.
            _currentShadowAgentSpeed = shadowAgentSpeed;
            _currentShadowAgentAngularSpeed = shadowAgentAngularSpeed;
        }

        public void SpawnShadowAgent()
        {
            // The shadow agent is created with the current speed as it stands, not multiplied by
            // the water modifier.
            _shadowAgent = shadowAgentTieToObject.SpawnShadowAgent(_shadowBus, shadowAgentStoppingDistance, shadowAgentRadius, _currentShadowAgentSpeed);
            shadowAgentTieToObject.enabled = true;
        }

        public float GetVelocity()
        {
            // The shadow agent's speed counts only while the own agent is disabled; otherwise the
            // own agent's velocity is used.
            return _shadowAgent && !ownAgent.enabled ? _shadowAgent.velocity.magnitude : ownAgent.velocity.magnitude;
        }

        public void TurnOffTieToShadowAgent()
        {
            if (_shadowAgent == null || !_shadowAgent.enabled)
                return;
            shadowAgentTieToObject.enabled = false;
            // With updatePosition and updateRotation off, the agent keeps simulating but no longer
            // moves the transform, so the other agent can take over.
            _shadowAgent.updatePosition = false;
            _shadowAgent.updateRotation = false;
            _shadowAgent.isStopped = true;
        }

        public void TurnOffOwnAgent()
        {
            if (!ownAgent.enabled)
                return;
            ownAgent.updatePosition = false;
            ownAgent.updateRotation = false;
            ownAgent.isStopped = true;
        }

        public void TurnOnTieToShadowAgent()
        {
            if (_shadowAgent == null)
                return;
            if (!_shadowAgent.enabled)
                return;
            // Proceeds only when the own agent is disabled, so both agents never drive this object
            // together.
            if (ownAgent.enabled)
                return;
            // Places the shadow agent at the point in its parent's space that matches this
            // object's local position, so resuming does not jump it to a stale position.
            _shadowAgent.nextPosition = _shadowAgent.transform.parent.TransformPoint(transform.localPosition);
            _shadowAgent.updatePosition = true;
            _shadowAgent.updateRotation = true;
            _shadowAgent.isStopped = false;
            shadowAgentTieToObject.SyncAgentToTransform();
            shadowAgentTieToObject.enabled = true;
        }
        
        public void TurnOnOwnAgent()
        {
            // Only an enabled own agent is resumed; this mirrors the check in TurnOffOwnAgent.
            if (!ownAgent.enabled)
                return;
            // Resets the agent's simulated position to the transform before it drives the
            // transform again, since the two can drift apart while updatePosition is off.
            ownAgent.nextPosition = transform.position;
            ownAgent.updatePosition = true;
            ownAgent.updateRotation = true;
            ownAgent.isStopped = false;
        }

        public void SyncOwnAgentPosition()
        {
            ownAgent.nextPosition = transform.position;
        }

        public void DestroyShadowAgent()
        {
            if (_shadowAgent != null)
            {
                Destroy(_shadowAgent.gameObject);
            }
        }

        public void SetOwnAgentDestination(Vector3 dest)
        {
            if (ownAgent != null)
            {
                ownAgent.SetDestination(dest);
            }
        }

        protected void SetDestinationToClosestPoint(int areaType)
        {
            // Searches within 10 units using only the given area: areaType 3 gives mask 1 << 3 =
            // 8. If nothing is found, the destination stays as it was.
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 10f, 1 << areaType))
            {
                ownAgent.SetDestination(hit.position);
            }   
        }

        public override void ModifyShadowAgentSpeed(float modifier)
        {
            if (_shadowAgent != null)
            {
                // Scales the live speed without touching the current speed, so
                // RefreshShadowAgentSpeedToCurrent undoes it. For example, current 4 and water 0.5
                // give 2, Modify(1.5) gives 3 and a refresh gives 2 again.
                _shadowAgent.speed *= modifier;
            }
        }
        
        public override void ChangeCurrentShadowAgentSpeed(float newSpeed)
        {
            _currentShadowAgentSpeed = newSpeed;
            if (_shadowAgent != null)
            {
                _shadowAgent.speed = _currentShadowAgentSpeed * _waterSlowdownModifier;
            }
        }

        public override void RefreshShadowAgentSpeedToCurrent()
        {
            if (_shadowAgent != null)
            {
                _shadowAgent.speed = _currentShadowAgentSpeed * _waterSlowdownModifier;
            }
        }

        public override void RefreshCurrentShadowAgentSpeedToDefault()
        {
            _currentShadowAgentSpeed = shadowAgentSpeed;
            if (_shadowAgent != null)
            {
                _shadowAgent.speed = _currentShadowAgentSpeed * _waterSlowdownModifier;
            }
        }

        public override void ChangeCurrentShadowAgentAngularSpeed(float newSpeed)
        {
            _currentShadowAgentAngularSpeed = newSpeed;
            if (_shadowAgent != null)
            {
                _shadowAgent.angularSpeed = _currentShadowAgentAngularSpeed;
            }
        }

        public override void RefreshCurrentShadowAgentAngularSpeedToDefault()
        {
            _currentShadowAgentAngularSpeed = shadowAgentAngularSpeed;
            if (_shadowAgent != null)
            {
                _shadowAgent.angularSpeed = _currentShadowAgentAngularSpeed;
            }
        }

        public override void ChangeCurrentSpeedsToFliesCloud()
        {
            ChangeCurrentShadowAgentSpeed(fliesCloudSpeed);
            ChangeCurrentShadowAgentAngularSpeed(fliesCloudAngularSpeed);
        }

        public override void ChangeCurrentSpeedsToToxicCloud()
        {
            ChangeCurrentShadowAgentSpeed(toxicCloudSpeed);
            ChangeCurrentShadowAgentAngularSpeed(toxicCloudAngularSpeed);
        }

        public override void RefreshCurrentSpeedsToDefault()
        {
            RefreshCurrentShadowAgentSpeedToDefault();
            RefreshCurrentShadowAgentAngularSpeedToDefault();
        }

        public override void ChangeWaterSlowdownModifier(float modifier)
        {
            // Also reapplies the modifier to the current speed right away, so entering or leaving
            // water takes effect without a separate refresh.
            _waterSlowdownModifier = modifier;
            if (_shadowAgent != null)
            {
                _shadowAgent.speed = _currentShadowAgentSpeed * _waterSlowdownModifier;
            }
        }
    }
}
