// Stand-in for the Splines package (UnityEngine.Splines) and the Mathematics package's float3
// (Unity.Mathematics). A spline is a chain of cubic Bezier curves through its knots; knots carry
// tangents in the spline's space and no rotation, so the up vector is always the container's up.
// Evaluation is by distance along the spline (t = 0..1 of its length, from 32 samples per curve).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }
}

namespace UnityEngine.Splines
{
    using Unity.Mathematics;

    public enum SplineModification { Default, ClosedModified, KnotModified, KnotInserted, KnotRemoved, KnotReordered }

    public struct BezierKnot
    {
        public float3 Position;
        /// <summary>Offsets from Position (in the spline's space) to the incoming and outgoing control points.</summary>
        public float3 TangentIn, TangentOut;
        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut) { Position = position; TangentIn = tangentIn; TangentOut = tangentOut; }
    }

    public class Spline
    {
        private List<BezierKnot> _knots = new List<BezierKnot>();
        private bool _closed;

        /// <summary>Raised for any edit: the spline, the knot index (or -1) and what changed.</summary>
        public static event Action<Spline, int, SplineModification> Changed;

        public bool Closed
        {
            get => _closed;
            set { if (_closed == value) return; _closed = value; Changed?.Invoke(this, -1, SplineModification.ClosedModified); }
        }

        public void Add(BezierKnot knot) { _knots.Add(knot); Changed?.Invoke(this, _knots.Count - 1, SplineModification.KnotInserted); }

        public BezierKnot this[int index]
        {
            get => _knots[index];
            set { _knots[index] = value; Changed?.Invoke(this, index, SplineModification.KnotModified); }
        }

        internal int CurveCount => _knots.Count < 2 ? 0 : _closed ? _knots.Count : _knots.Count - 1;

        internal Vector3 CurvePoint(int curve, float u)
        {
            var a = _knots[curve];
            var b = _knots[(curve + 1) % _knots.Count];
            Vector3 p0 = a.Position, p1 = a.Position + a.TangentOut, p2 = b.Position + b.TangentIn, p3 = b.Position;
            float v = 1f - u;
            return p0 * (v * v * v) + p1 * (3f * v * v * u) + p2 * (3f * v * u * u) + p3 * (u * u * u);
        }

        internal Vector3 CurveDerivative(int curve, float u)
        {
            var a = _knots[curve];
            var b = _knots[(curve + 1) % _knots.Count];
            Vector3 p0 = a.Position, p1 = a.Position + a.TangentOut, p2 = b.Position + b.TangentIn, p3 = b.Position;
            float v = 1f - u;
            return (p1 - p0) * (3f * v * v) + (p2 - p1) * (6f * v * u) + (p3 - p2) * (3f * u * u);
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        private const int Samples = 32;
        private List<Spline> _splines = new List<Spline> { new Spline() };

        public IReadOnlyList<Spline> Splines => _splines;
        public Spline Spline => _splines.Count > 0 ? _splines[0] : null;

        /// <summary>World-space length of the first spline.</summary>
        public float CalculateLength() => CalculateLength(0);

        public float CalculateLength(int splineIndex)
        {
            var s = _splines[splineIndex];
            float length = 0f;
            for (int c = 0; c < s.CurveCount; c++)
            {
                var prev = transform.TransformPoint(s.CurvePoint(c, 0f));
                for (int i = 1; i <= Samples; i++)
                {
                    var p = transform.TransformPoint(s.CurvePoint(c, (float)i / Samples));
                    length += Vector3.Distance(prev, p);
                    prev = p;
                }
            }
            return length;
        }

        /// <summary>World position at t (0..1 of the first spline's length).</summary>
        public float3 EvaluatePosition(float t) => EvaluatePosition(0, t);

        public float3 EvaluatePosition(int splineIndex, float t)
        {
            Locate(_splines[splineIndex], t, out var c, out var u);
            return c < 0 ? (float3)transform.position : (float3)transform.TransformPoint(_splines[splineIndex].CurvePoint(c, u));
        }

        /// <summary>World position, tangent and up vector at t (0..1 of that spline's length).</summary>
        public bool Evaluate(int splineIndex, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            var s = _splines[splineIndex];
            Locate(s, t, out var c, out var u);
            upVector = transform.up;
            if (c < 0)
            {
                position = transform.position;
                tangent = Vector3.zero;
                return false;
            }
            position = transform.TransformPoint(s.CurvePoint(c, u));
            tangent = transform.TransformVector(s.CurveDerivative(c, u));
            return true;
        }

        // Finds the curve and its parameter at the distance t * length (t clamped to 0..1; a closed spline wraps).
        private static void Locate(Spline s, float t, out int curve, out float u)
        {
            curve = -1; u = 0f;
            int n = s.CurveCount;
            if (n == 0) return;
            t = s.Closed ? t - Mathf.Floor(t) : Mathf.Clamp01(t);
            var cumulative = new float[n * Samples + 1];
            int k = 0;
            for (int c = 0; c < n; c++)
            {
                var prev = s.CurvePoint(c, 0f);
                for (int i = 1; i <= Samples; i++)
                {
                    var p = s.CurvePoint(c, (float)i / Samples);
                    cumulative[k + 1] = cumulative[k] + Vector3.Distance(prev, p);
                    prev = p;
                    k++;
                }
            }
            float target = t * cumulative[k];
            int j = 0;
            while (j < k - 1 && cumulative[j + 1] < target) j++;
            float seg = cumulative[j + 1] - cumulative[j];
            float frac = seg > 0f ? (target - cumulative[j]) / seg : 0f;
            curve = j / Samples;
            u = (j % Samples + frac) / Samples;
        }
    }
}
