// Stand-in for UnityEngine's physics module: plain colliders and rigidbodies, and ray/overlap queries over the live colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public GameObject gameObject => collider?.gameObject;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    /// <summary>
    /// Only the values are stored: no physics step here applies velocity, angular velocity or
    /// gravity to the transform, whereas Unity's simulation integrates them every fixed update.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// Taken as the transform position, so GetPointVelocity spins about that point. Unity
        /// derives the centre of mass from the attached colliders unless it has been set.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.position;

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
    }

    // Ray tests work in the collider's local space, so rotation and (non-uniform) scale of the transform are honoured.
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        protected abstract bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal);
        protected abstract Bounds LocalBounds { get; }

        public Bounds bounds
        {
            get
            {
                Bounds lb = LocalBounds;
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z)));
                return b;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = Quaternion.Inverse(transform.rotation) * ray.direction;
            Vector3 s = transform.lossyScale;
            d = new Vector3(d.x / NonZero(s.x), d.y / NonZero(s.y), d.z / NonZero(s.z));
            // A ray that starts inside the shape is reported here as a hit at its origin, since
            // the box, sphere and capsule tests clamp t to 0. Unity does not detect a collider
            // that contains the ray origin.
            if (!LocalRaycast(o, d, out float t, out Vector3 n) || t < 0f) return false;
            Vector3 worldPoint = transform.TransformPoint(o + d * t);
            float dist = Vector3.Distance(ray.origin, worldPoint);
            if (dist > maxDistance) return false;
            Vector3 wn = transform.rotation * (new Vector3(n.x / NonZero(s.x), n.y / NonZero(s.y), n.z / NonZero(s.z)));
            hitInfo = new RaycastHit { point = worldPoint, normal = wn.normalized, distance = dist, collider = this };
            return true;
        }

        static float NonZero(float v) => Math.Abs(v) < 1e-12f ? 1e-12f : v;

        protected static bool Box(Vector3 center, Vector3 size, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 nMin = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float half = Math.Max(Math.Abs(size[i]) * 0.5f, 1e-5f);
                float lo = center[i] - half, hi = center[i] + half;
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo || o[i] > hi) { t = 0f; return false; }
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                Vector3 axis = Vector3.zero;
                axis[i] = 1f;
                Vector3 n1 = -axis;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; n1 = axis; }
                if (t1 > tMin) { tMin = t1; nMin = n1; }
                tMax = Math.Min(tMax, t2);
            }
            if (tMax < tMin || tMax < 0f) { t = 0f; return false; }
            t = tMin >= 0f ? tMin : 0f;
            normal = tMin >= 0f ? nMin : -d.normalized;
            return true;
        }

        protected static bool Sphere(Vector3 center, float radius, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            Vector3 m = o - center;
            float a = Vector3.Dot(d, d), b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            float disc = b * b - a * c;
            t = 0f; normal = Vector3.zero;
            if (a < 1e-12f || disc < 0f || (c > 0f && b > 0f)) return false;
            t = Math.Max(0f, (-b - (float)Math.Sqrt(disc)) / a);
            normal = (o + d * t - center).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        protected override Bounds LocalBounds => new Bounds(center, size);
        protected override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n) => Box(center, size, o, d, out t, out n);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        protected override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
        protected override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n) => Sphere(center, radius, o, d, out t, out n);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        protected override Bounds LocalBounds { get { Vector3 s = Vector3.one * radius * 2f; s[direction] = Math.Max(height, radius * 2f); return new Bounds(center, s); } }

        protected override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            Vector3 axis = Vector3.zero;
            axis[direction] = Math.Max(0f, height * 0.5f - radius);
            Vector3 p = center - axis, q = center + axis;
            t = float.PositiveInfinity; n = Vector3.zero;
            bool hit = false;
            foreach (Vector3 cap in new[] { p, q })
                if (Sphere(cap, radius, o, d, out float ts, out Vector3 ns) && ts < t) { t = ts; n = ns; hit = true; }
            // Cylinder side between the two caps.
            Vector3 ab = q - p, ao = o - p;
            float abab = Vector3.Dot(ab, ab);
            if (abab > 1e-12f)
            {
                Vector3 dPerp = d - ab * (Vector3.Dot(d, ab) / abab), oPerp = ao - ab * (Vector3.Dot(ao, ab) / abab);
                float a = Vector3.Dot(dPerp, dPerp), b = Vector3.Dot(oPerp, dPerp), c = Vector3.Dot(oPerp, oPerp) - radius * radius;
                float disc = b * b - a * c;
                if (a > 1e-12f && disc >= 0f)
                {
                    float tc = Math.Max(0f, (-b - (float)Math.Sqrt(disc)) / a);
                    float along = Vector3.Dot(ao + d * tc, ab) / abab;
                    if (along >= 0f && along <= 1f && tc < t && (c <= 0f || b <= 0f)) { t = tc; n = (oPerp + dPerp * tc).normalized; hit = true; }
                }
            }
            return hit;
        }
    }

    // A mesh collider is tested against its mesh's bounds; a flat mesh (quad, plane) becomes a thin box.
    // Without a mesh of its own it uses its object's MeshFilter mesh, as Unity does when one is added.
    public class MeshCollider : Collider
    {
        Mesh _mesh;
        public Mesh sharedMesh { get => _mesh ?? GetComponent<MeshFilter>()?.sharedMesh; set => _mesh = value; }
        protected override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds();
        protected override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n) { Bounds b = LocalBounds; return Box(b.center, b.size, o, d, out t, out n); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        static readonly bool[,] ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer2 < 0 || layer1 > 31 || layer2 > 31) throw new ArgumentException("Layer numbers must be between 0 and 31.");
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored[layer1, layer2];

        // Active, enabled colliders on the layers of the mask (triggers included, as Unity's default).
        static IEnumerable<Collider> Live(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            var r = new Ray(ray.origin, ray.direction.normalized);
            foreach (Collider c in Live(layerMask))
                if (c.Raycast(r, out RaycastHit h, maxDistance)) hits.Add(h);
            // Hits come back sorted nearest first. Unity's RaycastAll returns them in no
            // guaranteed order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        /// <summary>
        /// A collider counts when the sphere reaches its world-space bounding box, not its true
        /// shape. Sphere, capsule and rotated box colliders can therefore match near their corners,
        /// where Unity's shape-accurate overlap would not.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) =>
            Live(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                var p = new Vector3(Math.Max(b.min.x, Math.Min(position.x, b.max.x)), Math.Max(b.min.y, Math.Min(position.y, b.max.y)), Math.Max(b.min.z, Math.Min(position.z, b.max.z)));
                return (p - position).sqrMagnitude <= radius * radius;
            }).ToArray();
    }
}
