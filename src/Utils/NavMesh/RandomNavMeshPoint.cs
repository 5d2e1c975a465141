using UnityEngine;
using UnityEngine.AI;

namespace Utils.NavMesh
{
    /// <summary>
    /// Picks random points on the baked NavMesh.
    /// </summary>
    public static class RandomNavMeshPoint
    {
        /// <summary>
        /// A uniformly random point on the triangles of one area (by area index). Triangles are
        /// weighted by their size, so large floors are not under-sampled. Returns Vector3.zero when
        /// the area has no triangles.
        /// </summary>
        public static Vector3 GetRandomPointOnNavMesh(int areaType)
        {
            NavMeshTriangulation triangulation = UnityEngine.AI.NavMesh.CalculateTriangulation();
            var vertices = triangulation.vertices;
            var indices = triangulation.indices;

            int triangleCount = indices.Length / 3;
            var cumulative = new float[triangleCount];
            float total = 0f;
            int lastAreaTriangle = 0;
            for (int i = 0; i < triangleCount; i++)
            {
                if (triangulation.areas[i] == areaType)
                {
                    lastAreaTriangle = i;
                    var a = vertices[indices[i * 3]];
                    total += Vector3.Cross(vertices[indices[i * 3 + 1]] - a, vertices[indices[i * 3 + 2]] - a).magnitude * 0.5f;
                }
                cumulative[i] = total;
            }

            if (total <= 0f)
                return Vector3.zero;

            float roll = Random.Range(0f, total);
            int triangle = 0;
            while (triangle < triangleCount - 1 && (cumulative[triangle] <= roll || triangulation.areas[triangle] != areaType))
                triangle++;
            // A roll equal to the total (Random.Range includes its maximum) takes the last one.
            if (triangulation.areas[triangle] != areaType)
                triangle = lastAreaTriangle;

            // Uniform point inside the triangle: fold the unit square onto it.
            float u = Random.value;
            float v = Random.value;
            if (u + v > 1f)
            {
                u = 1f - u;
                v = 1f - v;
            }

            var p0 = vertices[indices[triangle * 3]];
            var p1 = vertices[indices[triangle * 3 + 1]];
            var p2 = vertices[indices[triangle * 3 + 2]];
            return p0 + u * (p1 - p0) + v * (p2 - p0);
        }
    }
}
