// The engine's stand-in (see ../../README.md): plain physics (ENGINE.md point 9).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class PhysicMaterial : Object { }

    public class Rigidbody : Component
    {
        internal Vector3 vel, angVel;
        public Vector3 velocity { get => vel; set => vel = value; }
        public Vector3 angularVelocity { get => angVel; set => angVel = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float mass { get; set; } = 1;
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        /// <summary>
        /// The velocity changes at once here; Unity collects forces and applies them in the next
        /// physics step, so right after the call this stub's velocity already shows the change.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: vel += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: vel += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: vel += force / mass; break;
                case ForceMode.VelocityChange: vel += force; break;
            }
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForceAtPosition(force, position, ForceMode.Force);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            if (isKinematic) return;
            // The spin gained is scaled by mass alone, not by the inertia tensor Unity uses, so
            // the body's shape and size do not affect how fast it turns.
            Vector3 torque = Vector3.Cross(position - transform.position, force);
            float scale = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) scale /= mass;
            angVel += torque * scale;
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => vel + Vector3.Cross(angVel, worldPoint - transform.position);
    }

    public class Collider : Component
    {
        bool enabledValue = true;
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; } return null; }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        /// <summary>0 x, 1 y, 2 z.</summary>
        public int direction { get; set; } = 1;
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 point { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint[] contactList = new ContactPoint[0];
        public ContactPoint[] contacts => contactList;
        public int contactCount => contactList.Length;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b) => IgnoreCollision(a, b, true);
        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        // ---------- shapes ----------
        internal enum Kind { Box, Sphere, Capsule }
        internal struct Shape
        {
            public Kind kind;
            public Vector3 center, half, a, b; // box: center, rotation, half extents; capsule: segment a-b
            public Quaternion rot;
            public float radius;
        }

        internal static Shape ShapeOf(Collider c)
        {
            var t = c.transform;
            Vector3 ls = t.lossyScale;
            Vector3 scale = new Vector3(Math.Abs(ls.x), Math.Abs(ls.y), Math.Abs(ls.z));
            switch (c)
            {
                case SphereCollider sc:
                    return new Shape { kind = Kind.Sphere, center = t.TransformPoint(sc.center), radius = sc.radius * Math.Max(scale.x, Math.Max(scale.y, scale.z)) };
                case CapsuleCollider cc:
                {
                    Vector3 axis = cc.direction == 0 ? Vector3.right : cc.direction == 2 ? Vector3.forward : Vector3.up;
                    float axisScale = cc.direction == 0 ? scale.x : cc.direction == 2 ? scale.z : scale.y;
                    float r = cc.radius * (cc.direction == 0 ? Math.Max(scale.y, scale.z) : cc.direction == 2 ? Math.Max(scale.x, scale.y) : Math.Max(scale.x, scale.z));
                    float h = Math.Max(0, cc.height * axisScale / 2 - r);
                    Vector3 center = t.TransformPoint(cc.center), dir = t.rotation * axis;
                    return new Shape { kind = Kind.Capsule, center = center, a = center - dir * h, b = center + dir * h, radius = r };
                }
                case BoxCollider bc:
                    return new Shape { kind = Kind.Box, center = t.TransformPoint(bc.center), rot = t.rotation, half = Vector3.Scale(bc.size, scale) / 2 };
                // A mesh collider becomes the box around its mesh's vertices (a unit box when it
                // has no mesh), convex or not, while Unity tests against the mesh itself.
                case MeshCollider mc:
                {
                    var bounds = mc.sharedMesh != null ? mc.sharedMesh.bounds : new Bounds { size = Vector3.one };
                    return new Shape { kind = Kind.Box, center = t.TransformPoint(bounds.center), rot = t.rotation, half = Vector3.Scale(bounds.size, scale) / 2 };
                }
            }
            return new Shape { kind = Kind.Sphere, center = t.position };
        }

        static IEnumerable<Collider> Live() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        static bool Passes(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

        // Ray against a shape grown by r; false when the ray starts inside.
        static bool Cast(Shape s, Vector3 o, Vector3 d, float r, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            switch (s.kind)
            {
                case Kind.Sphere: return CastSphere(s.center, s.radius + r, o, d, out dist, out normal);
                case Kind.Capsule:
                {
                    bool hit = false; dist = float.MaxValue;
                    if (CastSphere(s.a, s.radius + r, o, d, out float d1, out Vector3 n1) && d1 < dist) { dist = d1; normal = n1; hit = true; }
                    if (CastSphere(s.b, s.radius + r, o, d, out float d2, out Vector3 n2) && d2 < dist) { dist = d2; normal = n2; hit = true; }
                    if (CastCylinder(s.a, s.b, s.radius + r, o, d, out float d3, out Vector3 n3) && d3 < dist) { dist = d3; normal = n3; hit = true; }
                    if (hit && SegmentDistance(o, s.a, s.b) < s.radius + r) return false;
                    return hit;
                }
                default:
                {
                    Quaternion inv = Quaternion.Inverse(s.rot);
                    Vector3 lo = inv * (o - s.center), ld = inv * d;
                    Vector3 h = s.half + Vector3.one * r;
                    float tNear = float.MinValue, tFar = float.MaxValue; int axis = -1; float sign = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        if (Math.Abs(ld[i]) < 1e-8f) { if (lo[i] < -h[i] || lo[i] > h[i]) return false; continue; }
                        float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                        float sg = -1;
                        if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; sg = 1; }
                        if (t1 > tNear) { tNear = t1; axis = i; sign = sg; }
                        if (t2 < tFar) tFar = t2;
                        if (tNear > tFar) return false;
                    }
                    if (axis < 0 || tNear < 0) return false;
                    Vector3 ln = Vector3.zero; ln[axis] = sign;
                    dist = tNear; normal = s.rot * ln;
                    return true;
                }
            }
        }

        static bool CastSphere(Vector3 c, float r, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0) return false;
            float disc = b * b - cc;
            if (b > 0 || disc < 0) return false;
            dist = -b - (float)Math.Sqrt(disc);
            normal = (o + d * dist - c).normalized;
            return true;
        }

        static bool CastCylinder(Vector3 a, Vector3 b, float r, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            Vector3 axis = b - a; float len = axis.magnitude;
            if (len < 1e-6f) return false;
            axis /= len;
            Vector3 m = Vector3.ProjectOnPlane(o - a, axis), dd = Vector3.ProjectOnPlane(d, axis);
            float qa = Vector3.Dot(dd, dd), qb = 2 * Vector3.Dot(m, dd), qc = Vector3.Dot(m, m) - r * r;
            if (qa < 1e-10f || qc <= 0) return false;
            float disc = qb * qb - 4 * qa * qc;
            if (disc < 0) return false;
            float t = (-qb - (float)Math.Sqrt(disc)) / (2 * qa);
            if (t < 0) return false;
            Vector3 p = o + d * t; float along = Vector3.Dot(p - a, axis);
            if (along < 0 || along > len) return false;
            dist = t; normal = Vector3.ProjectOnPlane(p - a, axis).normalized;
            return true;
        }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a; float l = Vector3.Dot(ab, ab);
            if (l < 1e-10f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b) => (p - ClosestOnSegment(p, a, b)).magnitude;

        static Vector3 ClosestOnBox(Shape s, Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(s.rot) * (p - s.center);
            l = new Vector3(Mathf.Clamp(l.x, -s.half.x, s.half.x), Mathf.Clamp(l.y, -s.half.y, s.half.y), Mathf.Clamp(l.z, -s.half.z, s.half.z));
            return s.center + s.rot * l;
        }

        // How far a sphere at p of radius r sinks into the shape, and the way out.
        static bool SphereInto(Shape s, Vector3 p, float r, out float depth, out Vector3 normal, out Vector3 point)
        {
            depth = 0; normal = Vector3.up; point = p;
            Vector3 q;
            float inner;
            switch (s.kind)
            {
                case Kind.Sphere: q = s.center; inner = s.radius; break;
                case Kind.Capsule: q = ClosestOnSegment(p, s.a, s.b); inner = s.radius; break;
                default:
                {
                    q = ClosestOnBox(s, p); inner = 0;
                    if ((q - p).sqrMagnitude < 1e-12f)
                    {
                        // Centre inside the box: out through the nearest face.
                        Vector3 l = Quaternion.Inverse(s.rot) * (p - s.center);
                        int axis = 0; float best = float.MaxValue;
                        for (int i = 0; i < 3; i++) { float gap = s.half[i] - Math.Abs(l[i]); if (gap < best) { best = gap; axis = i; } }
                        Vector3 ln = Vector3.zero; ln[axis] = l[axis] >= 0 ? 1 : -1;
                        normal = s.rot * ln; depth = best + r; point = p - normal * best;
                        return true;
                    }
                    break;
                }
            }
            Vector3 diff = p - q; float dist = diff.magnitude;
            depth = r + inner - dist;
            if (depth < 0) return false;
            normal = dist > 1e-6f ? diff / dist : Vector3.up;
            point = q + normal * inner;
            return true;
        }

        // Penetration of a (moving) into b: depth and the way out for a.
        internal static bool Overlap(Shape a, Shape b, out float depth, out Vector3 normal, out Vector3 point)
        {
            depth = 0; normal = Vector3.up; point = a.center;
            if (a.kind == Kind.Box && b.kind != Kind.Box)
            {
                bool hit = Overlap(b, a, out depth, out normal, out point);
                normal = -normal;
                return hit;
            }
            if (a.kind == Kind.Box)
            {
                // Box against box: the moving box as a sphere through its smallest half extent, sampled along its longest axis.
                float r = Math.Min(a.half.x, Math.Min(a.half.y, a.half.z));
                a = new Shape { kind = Kind.Capsule, center = a.center, radius = r, a = a.center + a.rot * new Vector3(0, -(a.half.y - r), 0), b = a.center + a.rot * new Vector3(0, a.half.y - r, 0) };
            }
            int samples = a.kind == Kind.Capsule ? 5 : 1;
            bool any = false;
            for (int i = 0; i < samples; i++)
            {
                Vector3 p = samples == 1 ? a.center : Vector3.Lerp(a.a, a.b, i / (float)(samples - 1));
                if (SphereInto(b, p, a.radius, out float d, out Vector3 n, out Vector3 pt) && d > depth)
                {
                    depth = d; normal = n; point = pt; any = true;
                }
            }
            return any;
        }

        // ---------- queries ----------
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, Mathf.Infinity, -1, QueryTriggerInteraction.UseGlobal);
        /// <summary>
        /// These short overloads pass -1 and so hit every layer, Ignore Raycast included, while
        /// Unity's default mask, Physics.DefaultRaycastLayers, leaves that layer out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) => Raycast(origin, direction, out hit, Mathf.Infinity, -1, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) => Raycast(origin, direction, out hit, maxDistance, -1, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) => Raycast(origin, direction, out hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            SphereCast(origin, 0, direction, out hit, maxDistance, layerMask, q);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = CastAll(origin, radius, direction, maxDistance, layerMask, q);
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>
        /// Hits arrive sorted nearest first here; Unity's results come in no set order.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = CastAll(origin, 0, direction, maxDistance, layerMask, q);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude < 1e-10f) return list;
            foreach (var c in Live())
            {
                if (!Passes(c, layerMask, q)) continue;
                if (Cast(ShapeOf(c), origin, d, radius, out float dist, out Vector3 n) && dist <= maxDistance)
                    list.Add(new RaycastHit { collider = c, distance = dist, normal = n, point = origin + d * dist - n * radius });
            }
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }

        // ---------- simulation ----------
        static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        internal static void Forget(Collider c)
        {
            foreach (var key in touching.Keys.Where(k => k.Item1 == (object)c || k.Item2 == (object)c).ToList()) touching.Remove(key);
        }

        internal static void Reset() { touching.Clear(); ignored.Clear(); gravity = new Vector3(0, -9.81f, 0); }

        internal static void Simulate(float dt)
        {
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            foreach (var rb in bodies)
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.vel += gravity * dt;
                rb.vel *= 1f / (1f + rb.drag * dt);
                rb.angVel *= 1f / (1f + rb.angularDrag * dt);
                rb.transform.position += rb.vel * dt;
                if (rb.angVel.sqrMagnitude > 1e-8f)
                    rb.transform.rotation = Quaternion.AngleAxis(rb.angVel.magnitude * dt * Mathf.Rad2Deg, rb.angVel) * rb.transform.rotation;
            }

            var colliders = Live().ToList();
            var now = new Dictionary<(Collider, Collider), (bool trigger, Collision a, Collision b)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb2 = b.attachedRigidbody;
                    // Pairs of a kinematic body and a static collider, or of two kinematic bodies,
                    // pass this check and get OnCollision messages here, whereas Unity sends
                    // collision messages only when a non-kinematic body takes part.
                    if ((ra == null && rb2 == null) || ra == rb2 || ignored.Contains((a, b))) continue;
                    int la = a.gameObject.layer, lb = b.gameObject.layer;
                    if (EngineHost.ignoredLayerPairs.Contains((la, lb)) || EngineHost.ignoredLayerPairs.Contains((lb, la))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // The dynamic side moves out.
                    bool aMoves = ra != null && !ra.isKinematic, bMoves = rb2 != null && !rb2.isKinematic;
                    Collider mover = aMoves ? a : bMoves ? b : a, other = mover == a ? b : a;
                    if (!Overlap(ShapeOf(mover), ShapeOf(other), out float depth, out Vector3 n, out Vector3 point)) continue;
                    // The mover is pushed out and loses only its speed into the surface; there is
                    // no bounce or friction and PhysicMaterial is never read, unlike Unity.
                    if (!trigger && depth > 0 && (aMoves || bMoves))
                    {
                        var body = mover.attachedRigidbody;
                        body.transform.position += n * depth;
                        float into = Vector3.Dot(body.vel, n);
                        if (into < 0) body.vel -= n * into;
                    }
                    Collision forMover = null, forOther = null;
                    if (!trigger)
                    {
                        forMover = new Collision { contactList = new[] { new ContactPoint { point = point, normal = n, otherCollider = other } } };
                        forOther = new Collision { contactList = new[] { new ContactPoint { point = point, normal = -n, otherCollider = mover } } };
                    }
                    now[(mover, other)] = (trigger, forMover, forOther);
                }

            foreach (var pair in now)
            {
                bool was = touching.ContainsKey(pair.Key);
                Send(pair.Key.Item1, pair.Key.Item2, pair.Value.trigger, was ? "Stay" : "Enter", pair.Value.a);
                Send(pair.Key.Item2, pair.Key.Item1, pair.Value.trigger, was ? "Stay" : "Enter", pair.Value.b);
            }
            foreach (var pair in touching.Keys.ToList())
                if (!now.ContainsKey(pair))
                {
                    bool trigger = touching[pair];
                    Send(pair.Item1, pair.Item2, trigger, "Exit", new Collision());
                    Send(pair.Item2, pair.Item1, trigger, "Exit", new Collision());
                }
            touching.Clear();
            foreach (var pair in now) touching[pair.Key] = pair.Value.trigger;
        }

        static void Send(Collider self, Collider other, bool trigger, string phase, Collision collision)
        {
            if (self == null || other == null) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go.GetComponents<MonoBehaviour>())
                    if (c.enabledState) EngineHost.SendMessage(c, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)other : collision);
        }
    }
}
