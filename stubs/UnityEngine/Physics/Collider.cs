// Stand-in for Unity's Collider, BoxCollider and SphereCollider (UnityEngine): shapes that follow
// their Transform (position, rotation, lossyScale) and answer the physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// Base collider (abstract: asking GameObject.AddComponent for a bare Collider, e.g. through
    /// [RequireComponent(typeof(Collider))], adds a BoxCollider).
    public abstract class Collider : Component
    {
        bool _enabled = true;
        bool _isTrigger;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// Enabled, not destroyed, on an active GameObject.
        internal bool IsLive => this != null && _enabled && gameObject != null && gameObject.activeInHierarchy;

        /// For colliders from Object.FindObjectsByType (not destroyed, on active objects): enabled, not a wheel, and not a trigger unless orTrigger.
        internal bool IsSolid(bool orTrigger = false) => _enabled && (orTrigger || !_isTrigger) && !(this is WheelCollider);

        /// Ray (unit direction d) against the shape grown by `inflate`; inside = the ray starts within it.
        internal virtual bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 n, out bool inside)
        {
            t = 0f; n = Vector3.zero; inside = false;
            return false;
        }

        /// Sphere against this shape: n points out of this shape, depth is how far the sphere must move along n.
        internal abstract bool SpherePush(Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point);

        internal virtual bool TryGetBox(out OrientedBox box)
        {
            box = default;
            return false;
        }

        /// Round shapes describe themselves as a row of spheres (one for a sphere, several for a capsule).
        internal virtual float GetSpheres(List<Vector3> centers) => 0f;

        /// Whether two collider shapes overlap (box vs box by separating axes, otherwise sphere rows vs shape).
        internal static bool Overlaps(Collider a, Collider b)
        {
            bool aBox = a.TryGetBox(out OrientedBox ba), bBox = b.TryGetBox(out OrientedBox bb);
            if (aBox && bBox) return PhysicsGeometry.BoxesOverlap(ba, bb);
            if (aBox) { Collider tmp = a; a = b; b = tmp; }
            var centers = new List<Vector3>();
            float r = a.GetSpheres(centers);
            foreach (Vector3 c in centers)
                if (b.SpherePush(c, r, out _, out _, out _)) return true;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 _size = Vector3.one;

        public Vector3 size { get => _size; set => _size = value; }

        internal OrientedBox WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new OrientedBox
                {
                    center = transform.position,
                    rotation = transform.rotation,
                    half = new Vector3(Math.Abs(_size.x * s.x), Math.Abs(_size.y * s.y), Math.Abs(_size.z * s.z)) * 0.5f
                };
            }
        }

        internal override bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 n, out bool inside)
            => PhysicsGeometry.RayBox(WorldBox, o, d, inflate, out t, out n, out inside);

        internal override bool SpherePush(Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point)
            => PhysicsGeometry.SpherePushBox(WorldBox, c, r, out n, out depth, out point);

        internal override bool TryGetBox(out OrientedBox box)
        {
            box = WorldBox;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        const float Radius = 0.5f;

        internal Vector3 WorldCenter => transform.position;
        internal float WorldRadius => Radius * MaxAbs(transform.lossyScale);

        static float MaxAbs(Vector3 s) => Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));

        internal override bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 n, out bool inside)
            => PhysicsGeometry.RaySphere(WorldCenter, WorldRadius + inflate, o, d, out t, out n, out inside);

        internal override bool SpherePush(Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point)
            => PhysicsGeometry.SpherePushSphere(WorldCenter, WorldRadius, c, r, out n, out depth, out point);

        internal override float GetSpheres(List<Vector3> centers)
        {
            centers.Add(WorldCenter);
            return WorldRadius;
        }
    }
}
