/*
 * Builds a mesh of up to four long rectangular faces along every spline of a SplineSampler, in
 * edit mode as well as play mode. GetVerts samples each spline at resolution even steps plus its
 * end point and stores the four cross-section corners of each sample in four parallel lists.
 * BuildMesh then joins each pair of consecutive samples with one quad for each enabled side
 * (upper, left, right, lower), in this object's local space. Rebuild runs on Awake and whenever
 * any spline reports a change through the static Spline.Changed event, which is subscribed in
 * Awake and OnEnable and removed in OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

namespace Splines
{
    [ExecuteInEditMode]
    public class SplineCuboid : MonoBehaviour
    {
        /// <summary>
        /// Number of intervals per spline; each spline yields resolution + 1 samples. With 0, each
        /// spline gets only its end sample and no faces.
        /// </summary>
        [SerializeField]
        private int resolution;
        [SerializeField]
        private SplineSampler splineSampler;
        [SerializeField]
        private MeshFilter meshFilter;
        /// <summary>
        /// Parallel lists, one entry per sample, holding the four corners given by
        /// SampleSplineWidthAndHeight in world space. Splines are stored back to back with
        /// resolution + 1 entries each.
        /// </summary>
        private List<Vector3> _vertsP1;
        private List<Vector3> _vertsP2;
        private List<Vector3> _vertsP3;
        private List<Vector3> _vertsP4;
        /// <summary>
        /// Each enabled side adds one quad (4 vertices, 2 triangles) per interval.
        /// </summary>
        [SerializeField]
        private bool upper = true;

        [SerializeField]
        private bool drawCircles;

        [SerializeField]
        private bool left;

        [SerializeField]
        private bool right;

        [SerializeField]
        private bool lower;


        private void Awake()
        {
            // Awake and OnEnable both subscribe; OnEnable removes any earlier subscription first,
            // so the handler is attached once.
            Spline.Changed += OnSplineChanged;
            Rebuild();
        }


        /// <summary>
        /// GetVerts must run first because BuildMesh reads only the sample lists it fills.
        /// </summary>
        private void Rebuild()
        {
            GetVerts();
            BuildMesh();
        }

        private void GetVerts()
        {
            _vertsP1 = new List<Vector3>();
            _vertsP2 = new List<Vector3>();
            _vertsP3 = new List<Vector3>();
            _vertsP4 = new List<Vector3>();

            // With resolution 4, t takes 0, 0.25, 0.5 and 0.75; the end sample at t = 1 is added
            // after the loop, giving 5 samples.
            var step = 1f / resolution;
            for (int i = 0; i < splineSampler.NumSplines; i++)
            {
                for (int j = 0; j < resolution; j++)
                {
                    var t = step * j;
                    splineSampler.SampleSplineWidthAndHeight(i, t, out var p1, out var p2, out var p3, out var p4);
                    _vertsP1.Add(p1);
                    _vertsP2.Add(p2);
                    _vertsP3.Add(p3);
                    _vertsP4.Add(p4);
                }

                // The end is sampled explicitly at t = 1, so the last interval ends exactly at the
                // spline's end and not at one step short of it.
                splineSampler.SampleSplineWidthAndHeight(i, 1f, out var finalP1, out var finalP2, out var finalP3, out var finalP4);
                _vertsP1.Add(finalP1);
                _vertsP2.Add(finalP2);
                _vertsP3.Add(finalP3);
                _vertsP4.Add(finalP4);
            }
        }

        private void BuildMesh()
        {
            Mesh mesh = new Mesh();
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            List<Vector2> uvs = new List<Vector2>();
            int index = 0;
            var vertPerSpline = _vertsP2.Count;

            for (int s = 0; s < splineSampler.NumSplines; s++)
            {
                // The first sample of spline s is at s * (resolution + 1); with resolution 10 and
                // s = 2 that is 22.
                int vertOffset = resolution * s;

                vertOffset += s;
                float uvOffset = 0f;

                // Starts at 1 so each interval joins the sample at cInd - 1 to the one at cInd.
                for (int i = 1; i < resolution + 1; i++)
                {
                    var cInd = vertOffset + i;

                    var p1 = _vertsP1[cInd - 1];
                    var p2 = _vertsP2[cInd - 1];
                    var p3 = _vertsP3[cInd - 1];
                    var p4 = _vertsP4[cInd - 1];

                    var p1N = _vertsP1[cInd];
                    var p2N = _vertsP2[cInd];
                    var p3N = _vertsP3[cInd];
                    var p4N = _vertsP4[cInd];

                    // The samples are world positions, while mesh vertices are local, so all eight
                    // corners are converted into this object's space.
                    p1 = transform.InverseTransformPoint(p1);
                    p2 = transform.InverseTransformPoint(p2);
                    p3 = transform.InverseTransformPoint(p3);
                    p4 = transform.InverseTransformPoint(p4);
                    p1N = transform.InverseTransformPoint(p1N);
                    p2N = transform.InverseTransformPoint(p2N);
                    p3N = transform.InverseTransformPoint(p3N);
                    p4N = transform.InverseTransformPoint(p4N);

                    // numFacesPerSpline ends up as the vertex count of one interval (4 per enabled
                    // side), and numFacesPerIntervalPoint is the offset of the next side's first
                    // vertex within the interval.
                    var numFacesPerSpline = 0;
                    var numFacesPerIntervalPoint = 0;
                    if (upper)
                    {
                        numFacesPerSpline += 4;
                    }

                    if (left)
                    {
                        numFacesPerSpline += 4;
                    }

                    if (right)
                    {
                        numFacesPerSpline += 4;
                    }

                    if (lower)
                    {
                        numFacesPerSpline += 4;
                    }

                    // index equals the number of vertices already added. With upper and lower on
                    // (8 per interval) and resolution 10, spline 1 at i = 3 gives 8*10*1 + 8*2 =
                    // 96, which is 10 intervals of spline 0 plus 2 of spline 1.
                    index = numFacesPerSpline * resolution * s;
                    index += numFacesPerSpline * (i - 1);

                    // U follows the distance between the p1 samples in local space, so the texture
                    // keeps its scale along uneven sample spacing.
                    var dist = Vector3.Distance(p1, p1N);
                    var uvDist = uvOffset + dist;

                    if (upper)
                    {
                        // Each quad's vertices go in order: current pair, then next pair;
                        // AddTrisUVs depends on this layout.
                        verts.AddRange(new List<Vector3> { p1, p2, p1N, p2N });
                        AddTrisUVs(tris, uvs, verts, index, numFacesPerIntervalPoint, uvOffset, uvDist, false);
                        numFacesPerIntervalPoint += 4;
                    }

                    if (left)
                    {
                        verts.AddRange(new List<Vector3> { p1, p3, p1N, p3N });
                        // Left and lower pass true, which reverses the triangle winding so these
                        // faces point the opposite way from upper and right.
                        AddTrisUVs(tris, uvs, verts, index, numFacesPerIntervalPoint, uvOffset, uvDist, true);
                        numFacesPerIntervalPoint += 4;
                    }

                    if (right)
                    {
                        verts.AddRange(new List<Vector3> { p2, p4, p2N, p4N });
                        AddTrisUVs(tris, uvs, verts, index, numFacesPerIntervalPoint, uvOffset, uvDist, false);
                        numFacesPerIntervalPoint += 4;
                    }

                    if (lower)
                    {
                        verts.AddRange(new List<Vector3> { p3, p4, p3N, p4N });
                        AddTrisUVs(tris, uvs, verts, index, numFacesPerIntervalPoint, uvOffset, uvDist, true);
                    }

                    // Accumulates along one spline; uvOffset is reset to 0 for each spline. With
                    // intervals of 0.5, the quads span U 0..0.5, then 0.5..1.
                    uvOffset += dist;
                }
            }

            // All sides share submesh 0, and a new Mesh is assigned on every rebuild.
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.SetUVs(0, uvs);
            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Adds two triangles and four UVs for the quad whose first vertex is at offset +
        /// increment. Taking its vertices as 0..3 (current pair, then next pair), the triangles are
        /// (0,2,3),(3,1,0), or (0,1,3),(3,2,0) when isLeftOrLower is set. The UVs give V 0 and 1
        /// across the quad and U from uvOffset to uvDistance along it.
        /// </summary>
        private void AddTrisUVs(List<int> tris, List<Vector2> uvs, List<Vector3> verts, int offset, int increment, float uvOffset, float uvDistance, bool isLeftOrLower)
        {
            var zero = offset + increment;

            var z = verts[zero];
            var one = verts[zero + (isLeftOrLower ? 1 : 2)];
            var upAxis = verts[zero + 3];
            var normal = Vector3.Cross(one - z, upAxis - z).normalized;
            tris.AddRange(new List<int>
        {
            offset + increment, offset + increment + (isLeftOrLower ? 1 : 2), offset + increment + 3,
            offset + increment + 3, offset + increment + (isLeftOrLower ? 2 : 1), offset + increment
        });
            uvs.AddRange(new List<Vector2>
        {
            new(uvOffset, 0),
            new(uvOffset, 1),
            new(uvDistance, 0),
            new(uvDistance, 1)
        });
        }

        /// <summary>
        /// Removing the handler before adding it keeps one subscription after Awake; only the
        /// sample lists are refreshed here and the mesh is left as it is.
        /// </summary>
        private void OnEnable()
        {
            Spline.Changed -= OnSplineChanged;
            Spline.Changed += OnSplineChanged;
            GetVerts();
        }


        private void OnDisable()
        {
            Spline.Changed -= OnSplineChanged;
        }

        /// <summary>
        /// Fires for any spline change, not only this sampler's splines. Unity's null check skips
        /// components that are already destroyed.
        /// </summary>
        private void OnSplineChanged(Spline arg1, int arg2, SplineModification arg3)
        {
            if (this != null)
            {
                Rebuild();
            }
        }
    }
}
