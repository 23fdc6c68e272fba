// Stand-in for Unity's physics simulation step (UnityEngine): the Host hooks. Each fixed step:
// wheel forces, body integration, push-out contacts, then trigger enter/exit messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Host
    {
        static partial void StepPhysics(float dt) => PhysicsWorld.Step(dt);

        static partial void ResetPhysics() => PhysicsWorld.Reset();
    }

    internal static class PhysicsWorld
    {
        // (trigger, other) pairs that overlapped at the end of the last step.
        static HashSet<(Collider trigger, Collider other)> s_pairs = new HashSet<(Collider, Collider)>();

        internal static void Reset() => s_pairs.Clear();

        internal static void Step(float dt)
        {
            if (dt <= 0f) return;
            var colliders = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.enabled) colliders.Add(c);
            Rigidbody[] bodies = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);

            // Solid shapes bodies and wheels collide with (controllers and wheels are not among them).
            var solids = new List<(Collider col, Rigidbody body)>();
            foreach (Collider c in colliders)
                if (c.IsSolid() && !(c is CharacterController))
                    solids.Add((c, c.attachedRigidbody));

            foreach (var wheels in colliders.OfType<WheelCollider>().GroupBy(w => w.attachedRigidbody))
                if (wheels.Key != null)
                    foreach (WheelCollider w in wheels)
                        w.Step(wheels.Key, wheels.Count(), dt, solids);

            foreach (Rigidbody rb in bodies) rb.Integrate(dt);
            foreach (Rigidbody rb in bodies) rb.ResolveContacts(solids);

            UpdateTriggers(colliders);
        }

        static void UpdateTriggers(List<Collider> colliders)
        {
            // Movers: every non-trigger collider of a body (wheels included), and controllers without a body.
            var movers = new List<(Collider col, Rigidbody body)>();
            foreach (Collider c in colliders)
            {
                if (c.isTrigger) continue;
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null || c is CharacterController) movers.Add((c, rb));
            }

            var current = new HashSet<(Collider trigger, Collider other)>();
            foreach (Collider t in colliders)
            {
                if (!t.isTrigger || t is WheelCollider) continue;
                Rigidbody tBody = t.attachedRigidbody;
                foreach (var (m, body) in movers)
                    if ((body == null || tBody != body) && m.gameObject != t.gameObject && Collider.Overlaps(t, m))
                        current.Add((t, m));
            }

            var previous = s_pairs;
            s_pairs = current;
            foreach (var pair in previous)
                if (!current.Contains(pair) && pair.trigger.IsLive && pair.other.IsLive)
                    Send("OnTriggerExit", pair.trigger, pair.other);
            foreach (var pair in current)
                if (!previous.Contains(pair))
                    Send("OnTriggerEnter", pair.trigger, pair.other);
        }

        /// To the trigger's GameObject (and its body's) with the other collider, and to the other's GameObject (and body's) with the trigger.
        static void Send(string message, Collider trigger, Collider other)
        {
            SendTo(message, trigger, other);
            SendTo(message, other, trigger);
        }

        static void SendTo(string message, Collider receiver, Collider argument)
        {
            if (receiver == null || argument == null) return;
            GameObject own = receiver.gameObject;
            Rigidbody body = receiver.attachedRigidbody;
            GameObject bodyObject = body != null ? body.gameObject : null;
            if (own != null) own.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            if (bodyObject != null && bodyObject != own)
                bodyObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
