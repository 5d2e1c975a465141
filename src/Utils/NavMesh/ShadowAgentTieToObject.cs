using UnityEngine;
using UnityEngine.AI;

namespace Utils.NavMesh
{
    /// <summary>
    /// The bus moves, so an NPC aboard can't walk the bus's own NavMesh. Its agent walks on a
    /// static "shadow bus" instead, and while this component is enabled the NPC copies the shadow
    /// agent's local pose, which puts it at the same spot of the real bus.
    /// </summary>
    public class ShadowAgentTieToObject : MonoBehaviour
    {
        private NavMeshAgent _shadowAgent;

        /// <summary>
        /// Creates the agent as a child of the shadow bus, at the NPC's current local pose (the NPC
        /// must already be parented to the bus).
        /// </summary>
        public NavMeshAgent SpawnShadowAgent(GameObject shadowBus, float stoppingDistance, float radius, float speed)
        {
            var agentObject = new GameObject(name + " Shadow Agent");
            agentObject.transform.SetParent(shadowBus.transform, false);
            agentObject.transform.localPosition = transform.localPosition;
            agentObject.transform.localRotation = transform.localRotation;

            _shadowAgent = agentObject.AddComponent<NavMeshAgent>();
            _shadowAgent.stoppingDistance = stoppingDistance;
            _shadowAgent.radius = radius;
            _shadowAgent.speed = speed;
            _shadowAgent.Warp(agentObject.transform.position);
            return _shadowAgent;
        }

        /// <summary>
        /// Puts the shadow agent's object where the NPC now stands, so re-enabling the tie doesn't
        /// snap the NPC back.
        /// </summary>
        public void SyncAgentToTransform()
        {
            if (_shadowAgent == null)
                return;
            _shadowAgent.transform.localPosition = transform.localPosition;
            _shadowAgent.transform.localRotation = transform.localRotation;
        }

        private void LateUpdate()
        {
            if (_shadowAgent == null)
                return;
            transform.localPosition = _shadowAgent.transform.localPosition;
            transform.localRotation = _shadowAgent.transform.localRotation;
        }
    }
}
