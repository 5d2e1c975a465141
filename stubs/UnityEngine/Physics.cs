// Stand-in for UnityEngine's physics (Unity engine): colliders with world bounds, rigidbodies, layers and
// scene queries (Raycast/RaycastAll/OverlapSphere/CheckSphere). Boxes and spheres are hit as
// their shapes; capsules and character controllers as their world bounds. The fixed-step
// simulation (integration, trigger and collision messages) is in PhysicsWorld.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    /// <summary>Layer bits; the names table starts with the engine's built-in layers and the host adds its own.</summary>
    public struct LayerMask
    {
        private static readonly string[] s_names = new string[32];

        static LayerMask() => ResetNames();

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };

        /// <summary>Host: names a layer (as the project's tag manager does).</summary>
        public static void SetLayerName(int layer, string name) => s_names[layer] = name;

        internal static void ResetNames()
        {
            Array.Clear(s_names, 0, 32);
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
        }
    }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~0x4;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>Whether queries with QueryTriggerInteraction.UseGlobal hit triggers.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The nearest collider the ray enters within maxDistance (one the ray starts inside is not hit).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }

        /// <summary>Every collider the ray enters, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>Colliders whose shape comes within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<Collider>();
            foreach (var c in PhysicsWorld.Queryable(layerMask, queryTriggerInteraction))
                if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) list.Add(c);
            return list.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (var c in PhysicsWorld.Queryable(layerMask, qti))
                if (c.RaycastShape(origin, dir, out float t, out var n) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, point = origin + dir * t, normal = n, distance = t });
            return hits;
        }
    }

    /// <summary>
    /// A collider on its GameObject's layer. Its world bounds follow the transform (center, size, radius,
    /// height and the lossy scale). It takes part in queries and contacts while enabled and active.
    /// </summary>
    public class Collider : Component
    {
        public Collider() => PhysicsWorld.Add(this);

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The nearest Rigidbody on this object or up its parents.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; !(t is null); t = t.parent)
                    foreach (var c in t.gameObject.m_components)
                        if (c is Rigidbody rb && !rb.m_destroyed) return rb;
                return null;
            }
        }

        /// <summary>World-space box around the collider (a point at the object for a shape without a size).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The point of the collider nearest to position (position itself when inside).</summary>
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            var b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) =>
            PhysicsWorld.RayBox(origin, dir, bounds.min, bounds.max, out distance, out normal);

        internal static float MaxAbs(Vector3 v) => Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(PhysicsWorld.Corner(i), size)));
                return b;
            }
        }

        private Vector3 Half => new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            var clamped = Vector3.Min(Vector3.Max(local, center - Half), center + Half);
            return clamped == local ? position : transform.TransformPoint(clamped);
        }

        // In the box's own space the ray keeps its length scale, so the slab distance is the world distance.
        internal override bool RaycastShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            var lo = transform.InverseTransformPoint(origin);
            var ld = transform.InverseTransformPoint(origin + dir) - lo;
            bool hit = PhysicsWorld.RayBox(lo, ld, center - Half, center + Half, out distance, out var ln);
            normal = transform.TransformDirection(ln).normalized;
            return hit;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);
        private float WorldRadius => Mathf.Abs(radius) * MaxAbs(transform.lossyScale);

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var d = position - WorldCenter;
            return d.magnitude <= WorldRadius ? position : WorldCenter + d.normalized * WorldRadius;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            var oc = origin - WorldCenter;
            float b = Vector3.Dot(oc, dir), c = oc.sqrMagnitude - WorldRadius * WorldRadius;
            float disc = b * b - c;
            distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
            normal = (origin + dir * distance - WorldCenter).normalized;
            return disc >= 0f && c > 0f && distance >= 0f;
        }
    }

    /// <summary>A capsule along its direction axis (0 = X, 1 = Y, 2 = Z).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds => PhysicsWorld.CapsuleBounds(transform, center, radius, height, direction);
        public override Vector3 ClosestPoint(Vector3 position) => PhysicsWorld.CapsuleClosest(transform, center, radius, height, direction, position);
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive: the other collider and its body.</summary>
    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    /// <summary>
    /// Moved by PhysicsWorld each fixed step unless kinematic: forces added since the last step, gravity
    /// (useGravity), drag, then velocity; frozen axes keep still. MovePosition takes effect at
    /// the next step. Bodies joined by CharacterJoints move as one piece (see PhysicsWorld).
    /// </summary>
    public class Rigidbody : Component
    {
        [NonSerialized] internal Vector3 m_impulse, m_deltaV;
        [NonSerialized] internal Vector3? m_movePosition;
        [NonSerialized] internal Rigidbody m_anchor;
        [NonSerialized] internal Vector3 m_offset;
        [NonSerialized] internal Quaternion m_offsetRotation;

        public Rigidbody() => PhysicsWorld.Add(this);

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position) => m_movePosition = position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_impulse += force * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: m_deltaV += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_impulse += force; break;
                case ForceMode.VelocityChange: m_deltaV += force; break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
    }

    /// <summary>
    /// A capsule (height along Y) moved by Move. Moving down onto the top of a solid collider beneath it
    /// stops it there and makes it grounded; sideways it stops at solid colliders above its step (it
    /// slides along them).
    /// </summary>
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        [field: NonSerialized] public bool isGrounded { get; private set; }
        [field: NonSerialized] public Vector3 velocity { get; private set; }

        public override Bounds bounds => PhysicsWorld.CapsuleBounds(transform, center, radius, height, 1);
        public override Vector3 ClosestPoint(Vector3 position) => PhysicsWorld.CapsuleClosest(transform, center, radius, height, 1, position);

        public CollisionFlags Move(Vector3 motion)
        {
            var before = transform.position;
            float bottomBefore = bounds.min.y;
            transform.position = before + motion;
            transform.position += PhysicsWorld.SidePush(this, bottomBefore + stepOffset, -motion);
            isGrounded = false;
            if (motion.y <= 0f && PhysicsWorld.GroundBelow(this, bottomBefore + stepOffset, out float top) && top >= bounds.min.y - skinWidth)
            {
                transform.position += Vector3.up * Mathf.Max(0f, top - bounds.min.y);
                isGrounded = true;
            }
            velocity = Time.deltaTime > 0f ? (transform.position - before) / Time.deltaTime : Vector3.zero;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>Holds its body to connectedBody (see PhysicsWorld: joined bodies move as one piece).</summary>
    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool enableCollision { get; set; }
    }

    /// <summary>A 2D collider; PhysicsWorld sends OnTriggerEnter2D/Stay2D/Exit2D for overlapping pairs where one is a trigger.</summary>
    public class Collider2D : Behaviour
    {
        public Collider2D() => PhysicsWorld.Add(this);

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        /// <summary>World rectangle (x/y of the transform; a point for a shape without a size).</summary>
        internal virtual Rect WorldRect
        {
            get
            {
                var p = transform.TransformPoint(offset);
                return new Rect(p.x, p.y, 0f, 0f);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Rect WorldRect
        {
            get
            {
                Vector3 a = transform.TransformPoint((Vector3)(offset - size * 0.5f)), b = transform.TransformPoint((Vector3)(offset + size * 0.5f));
                return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
            }
        }
    }
}
