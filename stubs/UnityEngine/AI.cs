// Stand-in for UnityEngine.AI (Unity engine): NavMesh queries over a triangle mesh the host hands
// in (NavMesh.SetTriangulation; empty by default, as the baked data is not in the repo), and a
// NavMeshAgent that keeps its settings and destination. Nothing steers agents: they are not moved,
// and remainingDistance is the straight distance to the destination.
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

        /// <summary>The closest point on a triangle whose area is in areaMask, within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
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

    public class NavMeshAgent : Behaviour
    {
        [System.NonSerialized] private Vector3 _nextPosition;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool pathPending => false;
        [field: System.NonSerialized] public bool hasPath { get; private set; }
        [field: System.NonSerialized] public Vector3 destination { get; private set; }
        public Vector3 velocity { get; set; }

        public float remainingDistance => hasPath ? Vector3.Distance(nextPosition, destination) : 0f;

        /// <summary>The agent's simulated position; it is the transform's while updatePosition is on.</summary>
        public Vector3 nextPosition
        {
            get => updatePosition ? transform.position : _nextPosition;
            set { _nextPosition = value; if (updatePosition) transform.position = value; }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            _nextPosition = newPosition;
            ResetPath();
            return true;
        }
    }
}
