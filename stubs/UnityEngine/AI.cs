// Stand-in for UnityEngine.AI (Unity engine): NavMesh queries over a triangle mesh the host hands
// in (NavMesh.SetTriangulation; empty by default, as the baked data is not in the repo). With no
// triangles, SamplePosition finds the asked point itself (so scenes without a baked mesh work). A
// NavMeshAgent walks in a straight line to its destination at its speed, once per frame before the
// scripts' Update (hooked in PhysicsWorld.Install), until it is nearer than stoppingDistance;
// remainingDistance is the straight distance left. An agent placed (Warp) off the mesh lands on its
// nearest point within a few metres, as the engine places agents; it then walks in straight lines
// (the host's walkable areas are convex). There are no paths, obstacles or avoidance.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
        /// <summary>Area type of each triangle.</summary>
        public int[] areas;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static NavMeshTriangulation _mesh = new NavMeshTriangulation { vertices = new Vector3[0], indices = new int[0], areas = new int[0] };

        /// <summary>Host: the walkable triangles (world space).</summary>
        public static void SetTriangulation(NavMeshTriangulation triangulation) => _mesh = triangulation;

        public static NavMeshTriangulation CalculateTriangulation() => _mesh;

        /// <summary>The closest point on a triangle whose area is in areaMask, within maxDistance (the point itself when there are no triangles).</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            if (_mesh.indices == null || _mesh.indices.Length == 0)
            {
                hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
                return true;
            }
            float best = maxDistance;
            for (int t = 0; t * 3 + 2 < _mesh.indices.Length; t++)
            {
                if ((areaMask & (1 << _mesh.areas[t])) == 0) continue;
                var p = ClosestPointOnTriangle(sourcePosition, _mesh.vertices[_mesh.indices[t * 3]],
                    _mesh.vertices[_mesh.indices[t * 3 + 1]], _mesh.vertices[_mesh.indices[t * 3 + 2]]);
                float d = Vector3.Distance(sourcePosition, p);
                if (d <= best)
                {
                    best = d;
                    hit = new NavMeshHit { position = p, distance = d, hit = true };
                }
            }
            return hit.hit;
        }

        private static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }

    /// <summary>
    /// Walks straight to its destination each frame while enabled, active, with a path and not stopped;
    /// it stops once nearer than stoppingDistance (keeping its path), or on the destination when that
    /// is 0. With updatePosition off it moves only nextPosition; with updateRotation on it turns (at
    /// angularSpeed) to face where it walks.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private static readonly List<NavMeshAgent> s_agents = new List<NavMeshAgent>();
        private const float SnapDistance = 5f;

        [System.NonSerialized] private Vector3 _nextPosition;
        [System.NonSerialized] private bool _updatePosition = true;

        public NavMeshAgent() => s_agents.Add(this);

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool pathPending => false;
        [field: System.NonSerialized] public bool hasPath { get; private set; }
        [field: System.NonSerialized] public Vector3 destination { get; private set; }
        [field: System.NonSerialized] public Vector3 velocity { get; set; }
        [field: System.NonSerialized] public Vector3 desiredVelocity { get; private set; }

        public float remainingDistance => hasPath ? Vector3.Distance(nextPosition, destination) : 0f;

        /// <summary>Turning it back on moves the transform to the agent's simulated position.</summary>
        public bool updatePosition
        {
            get => _updatePosition;
            set
            {
                if (value == _updatePosition) return;
                if (value) transform.position = _nextPosition;
                else _nextPosition = transform.position;
                _updatePosition = value;
            }
        }

        /// <summary>The agent's simulated position; it is the transform's while updatePosition is on.</summary>
        public Vector3 nextPosition
        {
            get => updatePosition ? transform.position : _nextPosition;
            set { _nextPosition = value; if (updatePosition) transform.position = value; }
        }

        /// <summary>Logs the engine's error and returns false on an agent that is disabled or inactive.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath() { hasPath = false; velocity = desiredVelocity = Vector3.zero; }

        /// <summary>The nearest point of the mesh (the point itself when none is near).</summary>
        private static Vector3 OnMesh(Vector3 p) => NavMesh.SamplePosition(p, out var hit, SnapDistance, NavMesh.AllAreas) ? hit.position : p;

        public bool Warp(Vector3 newPosition)
        {
            newPosition = OnMesh(newPosition);
            transform.position = newPosition;
            _nextPosition = newPosition;
            ResetPath();
            return true;
        }

        internal static void MoveAll()
        {
            s_agents.RemoveAll(a => a.m_destroyed);
            foreach (var a in s_agents.ToArray()) a.Move(Time.deltaTime);
        }

        internal static void ResetAll()
        {
            s_agents.Clear();
            NavMesh.SetTriangulation(new NavMeshTriangulation { vertices = new Vector3[0], indices = new int[0], areas = new int[0] });
        }

        private void Move(float dt)
        {
            if (!enabled || !PhysicsWorld.Live(this) || !hasPath || isStopped || dt <= 0f)
            {
                velocity = desiredVelocity = Vector3.zero;
                return;
            }
            var from = nextPosition;
            var to = destination - from;
            float dist = to.magnitude;
            if (dist < stoppingDistance || dist < 1e-4f)
            {
                velocity = desiredVelocity = Vector3.zero;
                return;
            }
            var dir = to / dist;
            nextPosition = from + dir * Mathf.Min(speed * dt, dist);
            desiredVelocity = dir * speed;
            velocity = (nextPosition - from) / dt;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}
