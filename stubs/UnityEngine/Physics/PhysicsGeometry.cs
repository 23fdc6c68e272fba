// Stand-in helper for Unity's physics (UnityEngine): the plain shape maths behind the colliders
// (ray vs oriented box / sphere / capsule, sphere vs shape push-out, box vs box separating axes).
using System;

namespace UnityEngine
{
    /// Oriented box in world units: centre, rotation and half extents (scale already applied).
    internal struct OrientedBox
    {
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;

        public Vector3 Axis(int i) => rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);
        public float ProjectedRadius(Vector3 dir) =>
            half.x * Math.Abs(Vector3.Dot(Axis(0), dir)) + half.y * Math.Abs(Vector3.Dot(Axis(1), dir)) + half.z * Math.Abs(Vector3.Dot(Axis(2), dir));
    }

    internal static class PhysicsGeometry
    {
        /// Slab test in the box's frame, the box grown by `inflate`. inside = the origin starts within it (t = 0).
        public static bool RayBox(OrientedBox b, Vector3 o, Vector3 d, float inflate, out float t, out Vector3 n, out bool inside)
        {
            t = 0f; n = -d; inside = false;
            Quaternion inv = Quaternion.Inverse(b.rotation);
            Vector3 lo = inv * (o - b.center), ld = inv * d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float h = b.half[i] + inflate;
                if (Math.Abs(ld[i]) < 1e-8f)
                {
                    if (Math.Abs(lo[i]) > h) return false;
                    continue;
                }
                float t1 = (-h - lo[i]) / ld[i], t2 = (h - lo[i]) / ld[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = ld[i] > 0f ? -1f : 1f; }
                if (t2 < tmax) tmax = t2;
            }
            if (tmax < tmin || tmax < 0f) return false;
            if (tmin < 0f || axis < 0) { inside = true; return true; }
            t = tmin;
            n = b.Axis(axis) * sign;
            return true;
        }

        public static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float t, out Vector3 n, out bool inside)
        {
            t = 0f; n = -d; inside = false;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) { inside = true; return true; }
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            n = (o + d * t - c) / r;
            return true;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            float s = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * s;
        }

        /// Ray vs capsule (segment a-b, radius r): the nearer of the two end spheres and the side cylinder.
        public static bool RayCapsule(Vector3 a, Vector3 b, float r, Vector3 o, Vector3 d, out float t, out Vector3 n, out bool inside)
        {
            t = 0f; n = -d; inside = false;
            if ((o - ClosestOnSegment(a, b, o)).sqrMagnitude <= r * r) { inside = true; return true; }
            float best = float.PositiveInfinity;
            if (RaySphere(a, r, o, d, out float ta, out _, out _)) best = Math.Min(best, ta);
            if (RaySphere(b, r, o, d, out float tb, out _, out _)) best = Math.Min(best, tb);
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float qa = baba - bard * bard;
            if (qa > 1e-8f)
            {
                float qb = baba * rdoa - baoa * bard, qc = baba * oaoa - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (h >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) best = Math.Min(best, tc);
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 p = o + d * t;
            n = (p - ClosestOnSegment(a, b, p)).normalized;
            return true;
        }

        /// Sphere (c, r) against a box: n points out of the box, depth is how far the sphere must move along n.
        public static bool SpherePushBox(OrientedBox b, Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.up; depth = 0f; point = c;
            Vector3 lc = Quaternion.Inverse(b.rotation) * (c - b.center);
            Vector3 q = new Vector3(Mathf.Clamp(lc.x, -b.half.x, b.half.x), Mathf.Clamp(lc.y, -b.half.y, b.half.y), Mathf.Clamp(lc.z, -b.half.z, b.half.z));
            Vector3 diff = lc - q;
            float d2 = diff.sqrMagnitude;
            if (d2 > 1e-12f)
            {
                if (d2 >= r * r) return false;
                float dist = (float)Math.Sqrt(d2);
                n = b.rotation * (diff / dist);
                depth = r - dist;
                point = b.center + b.rotation * q;
                return true;
            }
            int axis = 0; float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float pen = b.half[i] - Math.Abs(lc[i]);
                if (pen < least) { least = pen; axis = i; }
            }
            float sign = lc[axis] >= 0f ? 1f : -1f;
            n = b.Axis(axis) * sign;
            depth = least + r;
            q[axis] = b.half[axis] * sign;
            point = b.center + b.rotation * q;
            return true;
        }

        public static bool SpherePushSphere(Vector3 center, float radius, Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.up; depth = 0f; point = c;
            Vector3 diff = c - center;
            float d2 = diff.sqrMagnitude, sum = radius + r;
            if (d2 >= sum * sum) return false;
            float dist = (float)Math.Sqrt(d2);
            if (dist > 1e-6f) n = diff / dist;
            depth = sum - dist;
            point = center + n * radius;
            return true;
        }

        static bool Separated(OrientedBox a, OrientedBox b, Vector3 axis)
        {
            if (axis.sqrMagnitude < 1e-10f) return false;
            axis = axis.normalized;
            float dist = Math.Abs(Vector3.Dot(b.center - a.center, axis));
            return dist >= a.ProjectedRadius(axis) + b.ProjectedRadius(axis);
        }

        /// Separating-axis test over the 15 axes of two oriented boxes.
        public static bool BoxesOverlap(OrientedBox a, OrientedBox b)
        {
            for (int i = 0; i < 3; i++)
            {
                if (Separated(a, b, a.Axis(i)) || Separated(a, b, b.Axis(i))) return false;
                for (int j = 0; j < 3; j++)
                    if (Separated(a, b, Vector3.Cross(a.Axis(i), b.Axis(j)))) return false;
            }
            return true;
        }

        /// Box `a` against box `b`: push `a` out along the face axis of `b` with the smallest penetration.
        public static bool BoxPushBox(OrientedBox a, OrientedBox b, out Vector3 n, out float depth)
        {
            n = Vector3.up; depth = 0f;
            if (!BoxesOverlap(a, b)) return false;
            float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = b.Axis(i);
                float sep = Vector3.Dot(a.center - b.center, axis);
                float pen = a.ProjectedRadius(axis) + b.half[i] - Math.Abs(sep);
                if (pen < least) { least = pen; n = sep >= 0f ? axis : -axis; }
            }
            depth = least;
            return depth > 0f;
        }
    }
}
