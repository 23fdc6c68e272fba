// Stand-in for Unity's CharacterController (UnityEngine): an upright capsule moved by Move(), which
// stops against solid colliders, stands on what is below it and reports each touch through
// OnControllerColliderHit. No step climbing or slope limit handling.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        const float Height = 2f, Radius = 0.5f;
        Vector3 _center;
        bool _grounded;

        public Vector3 center { get => _center; set => _center = value; }
        public bool isGrounded => _grounded;

        /// The capsule as a vertical segment a (bottom) .. b (top) with radius r, in world space.
        internal void Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            r = Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0f, Height * Math.Abs(s.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(_center);
            a = c - Vector3.up * half;
            b = c + Vector3.up * half;
        }

        internal override bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 n, out bool inside)
        {
            Capsule(out Vector3 a, out Vector3 b, out float r);
            return PhysicsGeometry.RayCapsule(a, b, r + inflate, o, d, out t, out n, out inside);
        }

        internal override bool SpherePush(Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point)
        {
            Capsule(out Vector3 a, out Vector3 b, out float cr);
            return PhysicsGeometry.SpherePushSphere(PhysicsGeometry.ClosestOnSegment(a, b, c), cr, c, r, out n, out depth, out point);
        }

        internal override float GetSpheres(List<Vector3> centers)
        {
            Capsule(out Vector3 a, out Vector3 b, out float r);
            float len = (b - a).magnitude;
            int n = Math.Max(1, (int)Math.Ceiling(len / Math.Max(1e-3f, r)));
            for (int i = 0; i <= n; i++) centers.Add(Vector3.Lerp(a, b, (float)i / n));
            return r;
        }

        /// Moves by `motion` in passes, pushed out of solid colliders (not triggers, not this GameObject's own colliders).
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return CollisionFlags.None;

            var solids = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.IsSolid() && c.gameObject != gameObject)
                    solids.Add(c);

            // The capsule's spheres, taken again whenever the controller has moved.
            var centers = new List<Vector3>();
            float radius = GetSpheres(centers);
            CollisionFlags flags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            var touched = new HashSet<Collider>();

            // As Unity's controller: the up part, the side part, then the down part of the motion, each
            // reporting what it moves into with its own direction.
            Vector3 side = new Vector3(motion.x, 0f, motion.z), vertical = new Vector3(0f, motion.y, 0f);
            foreach (Vector3 pass in motion.y > 0f ? new[] { vertical, side } : new[] { side, vertical })
            {
                float distance = pass.magnitude;
                int steps = Math.Min(200, Math.Max(1, (int)Math.Ceiling(distance / Math.Max(0.01f, radius * 0.5f))));
                Vector3 step = pass / steps;
                for (int s = 0; s < steps; s++)
                {
                    transform.position += step;
                    centers.Clear(); GetSpheres(centers);
                    for (int iter = 0; iter < 4; iter++)
                    {
                        bool pushed = false;
                        foreach (Collider c in solids)
                        {
                            float bestDepth = 0f; Vector3 bestN = Vector3.zero;
                            foreach (Vector3 center in centers)
                                if (c.SpherePush(center, radius, out Vector3 n, out float depth, out _) && depth > bestDepth)
                                { bestDepth = depth; bestN = n; }
                            if (bestDepth <= 0f) continue;

                            transform.position += bestN * bestDepth;
                            centers.Clear(); GetSpheres(centers);
                            pushed = true;
                            // The rest of the motion no longer goes into this surface (slides along it).
                            float into = Vector3.Dot(step, bestN);
                            if (into < 0f) step -= bestN * into;
                            if (bestN.y > 0.3f) flags |= CollisionFlags.Below;
                            else if (bestN.y < -0.3f) flags |= CollisionFlags.Above;
                            else flags |= CollisionFlags.Sides;
                            if (into < 0f && touched.Add(c))
                                hits.Add(new ControllerColliderHit(c, pass / distance));
                        }
                        if (!pushed) break;
                    }
                }
            }

            _grounded = (flags & CollisionFlags.Below) != 0;
            foreach (ControllerColliderHit hit in hits)
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            return flags;
        }
    }

    /// What a CharacterController touched during Move, passed to OnControllerColliderHit.
    public class ControllerColliderHit
    {
        internal ControllerColliderHit(Collider collider, Vector3 moveDirection)
        {
            this.collider = collider;
            this.moveDirection = moveDirection;
        }

        public Collider collider { get; }
        public Vector3 moveDirection { get; }
    }
}
