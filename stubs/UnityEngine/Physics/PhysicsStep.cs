// Stand-in for Unity's physics simulation step (UnityEngine): the Host hooks. Each fixed step:
// wheel forces, body integration, push-out contacts, then trigger enter/exit messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        static partial void StepPhysics(float dt) => PhysicsWorld.Step(dt);

        static partial void ResetPhysics()
        {
            Physics.ResetState();
            PhysicsWorld.Reset();
        }
    }

    internal static class PhysicsWorld
    {
        // (trigger, other) pairs that overlapped at the end of the last step, in the order they began.
        static List<(Collider trigger, Collider other)> s_pairs = new List<(Collider, Collider)>();

        internal static void Reset() => s_pairs.Clear();

        internal static void Step(float dt)
        {
            if (dt <= 0f) return;
            var colliders = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.IsLive) colliders.Add(c);
            Rigidbody[] bodies = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);

            // Solid shapes bodies and wheels collide with (controllers and wheels are not among them).
            var solids = new List<(Collider col, Rigidbody body)>();
            foreach (Collider c in colliders)
                if (!c.isTrigger && !(c is WheelCollider) && !(c is CharacterController))
                    solids.Add((c, c.attachedRigidbody));

            var wheels = new Dictionary<Rigidbody, List<WheelCollider>>();
            var wheelOrder = new List<Rigidbody>();
            foreach (Collider c in colliders)
            {
                if (!(c is WheelCollider w)) continue;
                Rigidbody rb = w.attachedRigidbody;
                if (rb == null) continue;
                if (!wheels.TryGetValue(rb, out var list)) { wheels[rb] = list = new List<WheelCollider>(); wheelOrder.Add(rb); }
                list.Add(w);
            }
            foreach (Rigidbody rb in wheelOrder)
                foreach (WheelCollider w in wheels[rb])
                    w.Step(rb, wheels[rb].Count, dt, solids);

            foreach (Rigidbody rb in bodies) rb.Integrate(dt);
            foreach (Rigidbody rb in bodies) rb.ResolveContacts(solids);

            UpdateTriggers(colliders, bodies);
        }

        static void UpdateTriggers(List<Collider> colliders, Rigidbody[] bodies)
        {
            // Movers: every body's non-trigger colliders (wheels included), and controllers without a body.
            var movers = new List<(Collider col, Rigidbody body)>();
            foreach (Rigidbody rb in bodies)
                foreach (Collider c in rb.GetComponentsInChildren<Collider>())
                    if (c.IsLive && !c.isTrigger && c.attachedRigidbody == rb) movers.Add((c, rb));
            foreach (Collider c in colliders)
                if (c is CharacterController && !c.isTrigger && c.attachedRigidbody == null) movers.Add((c, null));

            var current = new List<(Collider trigger, Collider other)>();
            var currentSet = new HashSet<(Collider, Collider)>();
            foreach (Collider t in colliders)
            {
                if (!t.isTrigger || t is WheelCollider) continue;
                Rigidbody tBody = t.attachedRigidbody;
                foreach (var (m, body) in movers)
                {
                    if ((body != null && tBody == body) || m.gameObject == t.gameObject) continue;
                    if (Collider.Overlaps(t, m) && currentSet.Add((t, m))) current.Add((t, m));
                }
            }

            var previous = new HashSet<(Collider, Collider)>(s_pairs);
            List<(Collider, Collider)> old = s_pairs;
            s_pairs = current;
            foreach (var pair in old)
                if (!currentSet.Contains(pair) && pair.Item1.IsLive && pair.Item2.IsLive)
                    Send("OnTriggerExit", pair.Item1, pair.Item2);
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
            if (bodyObject != null && bodyObject != own && receiver != null && argument != null)
                bodyObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
