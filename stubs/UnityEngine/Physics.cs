// Stand-in for the Unity engine: bodies, colliders and a small physics step. Colliders are taken as
// the boxes that bound them; bodies fall, rest on static colliders and report their contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public RigidbodyConstraints constraints;
    internal float mass = 1f;
    internal Vector3 force, torque, angularVelocity;

    public void AddForce(Vector3 force) => this.force += force;
    public void AddTorque(Vector3 torque) => this.torque += torque;
}

public struct Bounds
{
    public Vector3 center, extents;
    public Vector3 min => center - extents;
    internal Vector3 max => center + extents;

    internal bool Intersects(Bounds other)
    {
        Vector3 gap = center - other.center, reach = extents + other.extents;
        return Math.Abs(gap.x) <= reach.x && Math.Abs(gap.y) <= reach.y && Math.Abs(gap.z) <= reach.z;
    }
}

public abstract class Collider : Component
{
    public bool isTrigger;
    public Vector3 center;
    internal abstract Vector3 Size { get; }

    public Bounds bounds
    {
        get
        {
            Quaternion r = transform.rotation;
            Vector3 half = Size * 0.5f;
            Vector3 a = r * new Vector3(half.x, 0, 0), b = r * new Vector3(0, half.y, 0), c = r * new Vector3(0, 0, half.z);
            return new Bounds
            {
                center = transform.position + r * center,
                extents = new Vector3(
                    Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x),
                    Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y),
                    Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z)),
            };
        }
    }
}

public class BoxCollider : Collider
{
    public Vector3 size = new(1, 1, 1);
    internal override Vector3 Size => size;
}

public class CapsuleCollider : Collider
{
    public float radius = 0.5f;
    internal float height = 2f;
    internal override Vector3 Size => new(radius * 2, height, radius * 2);
}

public class Collision
{
    public GameObject gameObject;
    public Rigidbody rigidbody;
}

public struct Ray
{
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction.normalized;
    }

    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public struct RaycastHit
{
    public Collider collider;
    public Vector3 point;
    internal float distance;
    public Transform transform => collider.transform;
}

public static class LayerMask
{
    static readonly List<string> _layers = new() { "Default" };

    public static int NameToLayer(string layerName)
    {
        // A name not yet known is added as a new layer, where Unity returns -1 for a layer that is
        // not defined.
        if (!_layers.Contains(layerName)) _layers.Add(layerName);
        return _layers.IndexOf(layerName);
    }

    public static int GetMask(string layerName) => 1 << NameToLayer(layerName);
}

public static class Physics
{
    const float Gravity = 9.81f, Friction = 0.6f;
    static HashSet<(GameObject, GameObject, bool)> _contacts = new();

    static List<Collider> Colliders() => Engine.Live<Collider>().ToList();

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
        Raycast(new Ray(origin, direction), out hitInfo);

    // The nearest collider on the ray, leaving out those that hold its origin.
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
    {
        hitInfo = new RaycastHit { distance = maxDistance };
        foreach (Collider collider in Colliders())
        {
            Bounds b = collider.bounds;
            if (b.Intersects(new Bounds { center = ray.origin })) continue;
            float near = 0f, far = hitInfo.distance;
            for (int i = 0; i < 3; i++)
            {
                if (ray.direction[i] == 0f)
                {
                    if (ray.origin[i] < b.min[i] || ray.origin[i] > b.max[i]) far = -1f;
                    continue;
                }
                float t1 = (b.min[i] - ray.origin[i]) / ray.direction[i], t2 = (b.max[i] - ray.origin[i]) / ray.direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near <= far && near < hitInfo.distance)
            {
                hitInfo = new RaycastHit { collider = collider, point = ray.GetPoint(near), distance = near };
            }
        }
        return hitInfo.collider is not null;
    }

    // The capsule is taken as the box that bounds it.
    public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
    {
        Vector3 span = end - start;
        var capsule = new Bounds
        {
            center = (start + end) * 0.5f,
            extents = new Vector3(Math.Abs(span.x) / 2 + radius, Math.Abs(span.y) / 2 + radius, Math.Abs(span.z) / 2 + radius),
        };
        return Colliders().Any(c => (layerMask & 1 << c.gameObject.layer) != 0 && c.bounds.Intersects(capsule));
    }

    internal static void Simulate(float dt)
    {
        List<Collider> colliders = Colliders();
        // Bodies collide only with solids that have no Rigidbody, so two bodies pass through each
        // other, unlike Unity, where they push apart; they still get OnCollisionEnter below.
        List<Collider> solid = colliders.Where(c => !c.isTrigger && c.GetComponent<Rigidbody>() == null).ToList();
        foreach (Rigidbody body in Engine.Live<Rigidbody>().ToList())
        {
            Vector3 force = body.force, torque = body.torque;
            body.force = body.torque = default;
            if (body.constraints == RigidbodyConstraints.FreezeAll) continue;

            body.velocity += (force * (1f / body.mass) - Vector3.up * Gravity) * dt;
            body.angularVelocity += torque * (dt / body.mass);
            body.transform.position += body.velocity * dt;
            float spin = body.angularVelocity.magnitude * dt / Mathf.Deg2Rad;
            if (spin > 0f) body.transform.rotation = Quaternion.AngleAxis(spin, body.angularVelocity) * body.transform.rotation;

            foreach (Collider own in body.gameObject.components.OfType<Collider>().Where(c => !c.isTrigger))
            {
                // A body overlapping a solid is always lifted onto its top, even when it meets the
                // solid from the side or below; Unity pushes it out along the shortest way.
                foreach (Collider ground in solid.Where(s => s.bounds.Intersects(own.bounds)))
                {
                    // Resting on top: no more falling, friction slows the sliding and the spin
                    // stops.
                    body.transform.position += Vector3.up * (ground.bounds.max.y - own.bounds.min.y);
                    Vector3 slide = new(body.velocity.x, 0, body.velocity.z);
                    float speed = slide.magnitude;
                    slide = slide * (Math.Max(0f, speed - Friction * Gravity * dt) / Math.Max(speed, 1e-6f));
                    body.velocity = new Vector3(slide.x, Math.Max(body.velocity.y, 0f), slide.z);
                    body.angularVelocity = default;
                }
            }
        }

        // Each pair of objects that begins to touch gets one message each way.
        var contacts = new HashSet<(GameObject, GameObject, bool)>();
        for (int i = 0; i < colliders.Count; i++)
        {
            for (int j = i + 1; j < colliders.Count; j++)
            {
                Collider a = colliders[i], b = colliders[j];
                Rigidbody ra = a.GetComponent<Rigidbody>(), rb = b.GetComponent<Rigidbody>();
                if (a.gameObject == b.gameObject || ra == null && rb == null || !a.bounds.Intersects(b.bounds)) continue;
                bool trigger = a.isTrigger || b.isTrigger;
                var pair = (a.gameObject, b.gameObject, trigger);
                // Only the enter messages exist: no Stay or Exit message is sent while a pair
                // keeps touching or when it parts, unlike Unity.
                if (!contacts.Add(pair) || _contacts.Contains(pair)) continue;
                if (trigger)
                {
                    Engine.Send(a.gameObject, "OnTriggerEnter", b);
                    Engine.Send(b.gameObject, "OnTriggerEnter", a);
                }
                else
                {
                    Engine.Send(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject, rigidbody = rb });
                    Engine.Send(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject, rigidbody = ra });
                }
            }
        }
        _contacts = contacts;
    }
}
