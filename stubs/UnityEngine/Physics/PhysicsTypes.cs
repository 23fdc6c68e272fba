// Stand-in for Unity's small physics value types (UnityEngine): ForceMode, QueryTriggerInteraction,
// CollisionFlags, RaycastHit, JointSpring, WheelFrictionCurve.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        CollidedSides = 1,
        Above = 2,
        CollidedAbove = 2,
        Below = 4,
        CollidedBelow = 4
    }

    /// Result of a physics query: the hit point, surface normal, distance along the ray and the collider hit.
    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    /// Spring settings of a WheelCollider's suspension; targetPosition: 1 = fully extended, 0 = fully compressed.
    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    /// Tyre friction settings; this stand-in only uses stiffness (grip = stiffness × normal load).
    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }
}
