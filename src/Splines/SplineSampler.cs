/*
 * Computes a rectangular cross-section around a spline of a SplineContainer at a given index and
 * position t. The cuboid mesh builder reads these corners as world positions.
 */
using System;
using UnityEngine;
using UnityEngine.Splines;

namespace Splines
{
    [ExecuteInEditMode]
    public class SplineSampler : MonoBehaviour
    {
        [SerializeField]
        private SplineContainer splineContainer;
        [SerializeField]
        [Range(0, 1)]
        private float time;

        private Unity.Mathematics.float3 _position;
        private Unity.Mathematics.float3 _tangent;
        private Unity.Mathematics.float3 _upVector;

        private Unity.Mathematics.float3 _p1;
        private Unity.Mathematics.float3 _p2;

        [SerializeField]
        private float width;
        [SerializeField]
        private float height;

        public int NumSplines => splineContainer.Splines.Count;

        /// <summary>
        /// p1 and p2 lie width/2 to either side along cross(tangent, up); p3 and p4 are the same
        /// points moved height along -up. With width 2 and height 1: p1 = pos + side, p2 = pos -
        /// side, p3 = pos - up + side, p4 = pos - up - side. If there is no container, all four
        /// corners are zero.
        /// </summary>
        public void SampleSplineWidthAndHeight(int index, float t, out Vector3 p1, out Vector3 p2, out Vector3 p3, out Vector3 p4)
        {
            if (splineContainer == null)
            {
                p1 = Vector3.zero;
                p2 = Vector3.zero;
                p3 = Vector3.zero;
                p4 = Vector3.zero;
                return;
            }
            splineContainer.Evaluate(index, t, out var pos, out var tan, out var up);
            Unity.Mathematics.float3 normUp = Vector3.Cross(tan, up).normalized;

            p1 = pos + normUp * (width / 2);
            p2 = pos + -normUp * (width / 2);
            p3 = pos + (-up * height + normUp * (width / 2));
            p4 = pos + (-up * height - normUp * (width / 2));
        }
    }
}
