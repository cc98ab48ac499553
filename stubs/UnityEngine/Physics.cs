// Stands in for the Unity engine (ray casts against box colliders, 3D and 2D).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>A box from center/size in the object's local space (so it turns and scales with the object).</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; } = Vector2.zero;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D h) => !(h.collider is null);
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool any = false;
            foreach (BoxCollider c in World.FindLive(typeof(BoxCollider)))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Transform t = c.transform;
                Vector3 o = t.InverseTransformPoint(ray.origin) - c.center;
                Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - c.center - o;
                // A ray whose origin lies inside the box gets a hit at distance 0 here, because
                // Slab starts its entry value at 0; Unity's Physics.Raycast does not report
                // colliders that the ray starts inside.
                if (!Slab(o, d, c.size * 0.5f, 3, out float enter)) continue;
                float dist = enter * ray.direction.magnitude;
                if (dist > maxDistance || any && dist >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(dist), distance = dist, collider = c };
                any = true;
            }
            return any;
        }

        /// <summary>Where the line o + s*d (s >= 0) enters the box |p| <= half, in the first n axes.</summary>
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 half, int n, out float enter)
        {
            float lo = 0, hi = float.PositiveInfinity;
            enter = 0;
            for (int i = 0; i < n; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (Math.Abs(o[i]) > half[i]) return false;
                    continue;
                }
                float a = (-half[i] - o[i]) / d[i], b = (half[i] - o[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                lo = Math.Max(lo, a);
                hi = Math.Min(hi, b);
                if (lo > hi) return false;
            }
            enter = lo;
            return true;
        }
    }

    public static class Physics2D
    {
        /// <summary>A zero direction tests the point itself, as Unity does.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers)
        {
            RaycastHit2D best = default;
            foreach (BoxCollider2D c in World.FindLive(typeof(BoxCollider2D)))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Transform t = c.transform;
                float z = t.position.z;
                Vector3 o = t.InverseTransformPoint(new Vector3(origin.x, origin.y, z)) - (Vector3)c.offset;
                Vector3 d = t.InverseTransformPoint(new Vector3(origin.x + direction.x, origin.y + direction.y, z)) - (Vector3)c.offset - o;
                if (!Physics.Slab(o, d, (Vector3)(c.size * 0.5f), 2, out float enter)) continue;
                float dist = enter * direction.magnitude;
                if (dist > distance || best && dist >= best.distance) continue;
                best = new RaycastHit2D { point = origin + direction * enter, distance = dist, collider = c };
            }
            return best;
        }
    }
}
