// Stand-in for Unity's Physics (UnityEngine): gravity and scene queries (raycasts, sphere casts,
// overlaps, linecasts) over all enabled colliders on active GameObjects. Wheel colliders are never hit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>
        /// Gravity here has only a getter and always stays at the default (0, -9.81, 0), unlike
        /// Unity's Physics.gravity, which can also be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(Cast(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// Every hit along the ray, in no particular order.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction, false).ToArray();

        /// The ray thickened by `radius`; colliders already touching the start sphere come back with distance 0.
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, maxDistance, Math.Max(0f, radius), layerMask, queryTriggerInteraction, true).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 delta = end - start;
            return Nearest(Cast(start, delta, delta.magnitude, 0f, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        // ---- Overlap ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
                if (c.SpherePush(position, radius, out _, out _, out _)) result.Add(c);
            return result.ToArray();
        }

        /// Fills `results` with up to its length of overlapping colliders and returns how many were stored.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) return 0;
            int count = 0;
            foreach (Collider c in OverlapSphere(position, radius, layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length) break;
                results[count++] = c;
            }
            return count;
        }

        // ---- Internals ----
        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            // Triggers are hit unless the query ignores them (queriesHitTriggers is always on here).
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.IsSolid(q != QueryTriggerInteraction.Ignore) && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
            return list;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate,
            int layerMask, QueryTriggerInteraction q, bool reportStartOverlap)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
            Vector3 d = direction.normalized;
            foreach (Collider c in Candidates(layerMask, q))
                if (RayHit(c, origin, d, maxDistance, inflate, reportStartOverlap, out RaycastHit hit)) hits.Add(hit);
            return hits;
        }

        static bool RayHit(Collider c, Vector3 o, Vector3 d, float maxDistance, float inflate, bool reportStartOverlap, out RaycastHit hit)
        {
            hit = default;
            if (!c.RayShape(o, d, inflate, out float t, out Vector3 n, out bool inside)) return false;
            if (inside)
            {
                // Like Unity: a ray starting inside a collider does not hit it; a sphere cast reports it at distance 0.
                if (!reportStartOverlap) return false;
                // For a collider that the sweep starts inside, this stub reports the hit point as
                // the cast origin. Unity's SphereCastAll gives the zero vector as RaycastHit.point
                // for such start overlaps. Both set the distance to 0 and the normal opposite the
                // sweep direction.
                hit = new RaycastHit { m_Collider = c, point = o, normal = -d, distance = 0f };
                return true;
            }
            if (t > maxDistance) return false;
            hit = new RaycastHit { m_Collider = c, point = o + d * t - n * inflate, normal = n, distance = t };
            return true;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit nearest)
        {
            nearest = default;
            bool found = false;
            foreach (RaycastHit h in hits)
                if (!found || h.distance < nearest.distance) { nearest = h; found = true; }
            return found;
        }

        /// Nearest hit among the given solid colliders, skipping those of body `exclude` (used by wheels).
        internal static bool NearestHit(List<(Collider col, Rigidbody body)> solids, Rigidbody exclude,
            Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit nearest)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (var (col, body) in solids)
                if (body != exclude && RayHit(col, origin, d, maxDistance, 0f, false, out RaycastHit hit)) hits.Add(hit);
            return Nearest(hits, out nearest);
        }
    }
}
