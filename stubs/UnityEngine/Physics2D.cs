// Stand-in for Unity's 2D physics module: plain circle/box contacts, no physics engine.
// Colliders are circles and axis-aligned boxes (a rotated box counts as its bounding box, a capsule as a box).
// Each fixed step (Physics2D.Step, run by the host after FixedUpdate) moves the bodies, solves the joints,
// pushes dynamic bodies out of solid colliders and sends the enter and exit messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        internal Vector2 force;
        internal float torque;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        /// <summary>
        /// The value defaults to the body's origin and is never derived from the colliders, unlike
        /// Unity, which computes it from the attached colliders unless it is set.
        /// </summary>
        public Vector2 centerOfMass { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        internal float inverseMass => isKinematic ? 0f : 1f / Mathf.Max(mass, 0.0001f);

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
                velocity += f * inverseMass;
            else
                force += f;
        }

        public void AddForceAtPosition(Vector2 f, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(f, mode);
            Vector2 arm = position - (Vector2)transform.TransformPoint(centerOfMass);
            AddTorque(arm.x * f.y - arm.y * f.x, mode);
        }

        public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                if (!isKinematic)
                    angularVelocity += t / Physics2D.Inertia(this) * Mathf.Rad2Deg;
            }
            else
                torque += t;
        }

        public int GetContacts(ContactPoint2D[] contacts) => Physics2D.CopyContacts(this, contacts);
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                Physics2D.Shape s = Physics2D.ShapeOf(this, null);
                return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), new Vector3(s.half.x * 2f, s.half.y * 2f, 0f));
            }
        }

        internal virtual bool IsCircle => false;
        internal virtual Vector2 BoxSize => Vector2.zero;
        internal virtual float Radius => 0f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override bool IsCircle => true;
        internal override float Radius => radius;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 BoxSize => size;
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
        internal override Vector2 BoxSize => size;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public class HingeJoint2D : Joint2D
    {
        internal bool configured;
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    /// <summary>
    /// Unity's TargetJoint2D pulls its body toward the target through a spring limited by maxForce.
    /// This stub moves the body onto the target and zeroes its velocity.
    /// </summary>
    public class TargetJoint2D : Joint2D
    {
        internal bool targetSet;
        Vector2 targetPoint;

        public Vector2 target
        {
            get => targetPoint;
            set
            {
                targetPoint = value;
                targetSet = true;
            }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        // Points from collider (the other one) towards otherCollider (the receiver's own).
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        // Shapes closer than this touch; it keeps a resting contact alive from one step to the next.
        const float Skin = 0.005f;
        // Overlaps shallower than this are left alone (rounding noise at the seams between boxes).
        const float Slop = 0.0005f;
        const int JointIterations = 10;
        const int MaxSubsteps = 16;

        internal class Shape
        {
            public Collider2D collider;
            public Body body;
            public bool circle;
            public Vector2 center, half;
            public float radius;
        }

        internal class Body
        {
            public Rigidbody2D rb;
            public readonly List<Shape> shapes = new List<Shape>();
            public bool pinned;
            public int index;
        }

        class Contact
        {
            public Collider2D a, b;
            public Rigidbody2D bodyA, bodyB;
            public bool trigger;
            public Vector2 point, normal; // normal points from b towards a
        }

        // A pair of objects, in either order, compared by reference (a destroyed Object equals null).
        struct Pair : IEquatable<Pair>
        {
            readonly object a, b;
            public Pair(object a, object b)
            {
                this.a = a;
                this.b = b;
            }
            public bool Equals(Pair o) => (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
            public bool Holds(Func<object, bool> test) => test(a) || test(b);
        }

        static readonly HashSet<Pair> ignored = new HashSet<Pair>();
        static Dictionary<Pair, Contact> contacts = new Dictionary<Pair, Contact>();
        static readonly Dictionary<Rigidbody2D, List<ContactPoint2D>> bodyContacts = new Dictionary<Rigidbody2D, List<ContactPoint2D>>(ReferenceEqualityComparer.Instance);
        static int steps;

        // the state of the step being run
        static readonly List<Shape> shapes = new List<Shape>();
        static readonly List<Body> bodies = new List<Body>();
        static readonly Dictionary<Rigidbody2D, Body> bodyOf = new Dictionary<Rigidbody2D, Body>(ReferenceEqualityComparer.Instance);
        static readonly List<Joint2D> joints = new List<Joint2D>();
        static readonly HashSet<Pair> jointed = new HashSet<Pair>();
        static Dictionary<Pair, Contact> now = new Dictionary<Pair, Contact>();
        static readonly List<(Shape mine, Shape other, float area)> touching = new List<(Shape mine, Shape other, float area)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
                ignored.Add(new Pair(collider1, collider2));
            else
                ignored.Remove(new Pair(collider1, collider2));
        }

        // ---- queries (triggers count; the layer "Ignore Raycast" is left out by default, as in Unity) ----

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var probe = new Shape { circle = true, center = point, radius = radius, half = new Vector2(radius, radius) };
            var found = new List<Collider2D>();
            foreach (Shape s in Live(layerMask))
                if (Separation(probe, s, out _, out _) <= 0f)
                    found.Add(s.collider);
            return found.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, layerMask);
        }

        static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var hit = new RaycastHit2D();
            float best = float.PositiveInfinity;
            foreach (Shape s in Live(layerMask))
                if (CastAt(s, origin, radius, d, out float t, out Vector2 n, out Vector2 p) && t <= distance && t < best)
                {
                    best = t;
                    hit = new RaycastHit2D { collider = s.collider, point = p, normal = n, distance = t };
                }
            return hit;
        }

        // Where a circle of radius r (0 for a ray) sent from o along d first touches s; a start inside counts at 0.
        static bool CastAt(Shape s, Vector2 o, float r, Vector2 d, out float t, out Vector2 n, out Vector2 p)
        {
            var probe = new Shape { circle = true, center = o, radius = r, half = new Vector2(r, r) };
            if (Separation(probe, s, out _, out Vector2 touch) <= 0f)
            {
                t = 0f;
                n = -d;
                p = r > 0f ? touch : o;
                return true;
            }
            t = float.PositiveInfinity;
            n = Vector2.zero;
            if (s.circle)
            {
                if (RayCircle(o, d, s.center, s.radius + r, out t))
                    n = (o + d * t - s.center).normalized;
            }
            else
            {
                if (RayBox(o, d, s.center, s.half + new Vector2(r, 0f), out float t1, out Vector2 n1) && t1 < t)
                {
                    t = t1;
                    n = n1;
                }
                if (r > 0f)
                {
                    if (RayBox(o, d, s.center, s.half + new Vector2(0f, r), out float t2, out Vector2 n2) && t2 < t)
                    {
                        t = t2;
                        n = n2;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        Vector2 corner = s.center + new Vector2(i % 2 == 0 ? -s.half.x : s.half.x, i < 2 ? -s.half.y : s.half.y);
                        if (RayCircle(o, d, corner, r, out float t3) && t3 < t)
                        {
                            t = t3;
                            n = (o + d * t3 - corner).normalized;
                        }
                    }
                }
            }
            p = o + d * t - n * r;
            return !float.IsPositiveInfinity(t);
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = float.PositiveInfinity;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = Vector2.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f)
                return false;
            float disc = b * b - cc;
            if (disc < 0f)
                return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }

        static bool RayBox(Vector2 o, Vector2 d, Vector2 c, Vector2 h, out float t, out Vector2 n)
        {
            float enter = float.NegativeInfinity, leave = float.PositiveInfinity;
            t = float.PositiveInfinity;
            n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oi = axis == 0 ? o.x - c.x : o.y - c.y;
                float di = axis == 0 ? d.x : d.y;
                float hi = axis == 0 ? h.x : h.y;
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (Mathf.Abs(oi) > hi)
                        return false;
                    continue;
                }
                float s = di > 0f ? 1f : -1f;
                float t0 = (-s * hi - oi) / di, t1 = (s * hi - oi) / di;
                if (t0 > enter)
                {
                    enter = t0;
                    n = axis == 0 ? new Vector2(-s, 0f) : new Vector2(0f, -s);
                }
                leave = Mathf.Min(leave, t1);
            }
            if (enter > leave || leave < 0f)
                return false;
            t = Mathf.Max(0f, enter);
            return true;
        }

        // Every collider a query can see now.
        static List<Shape> Live(int layerMask)
        {
            var list = new List<Shape>();
            foreach (GameObject go in GameObject.all)
            {
                if (!go || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                    if (c is Collider2D col && !col.destroyed && col.enabled)
                    {
                        Rigidbody2D rb = col.attachedRigidbody;
                        if (rb == null || rb.simulated)
                            list.Add(ShapeOf(col, null));
                    }
            }
            return list;
        }

        // ---- shapes ----

        internal static Shape ShapeOf(Collider2D c, Body body)
        {
            var s = new Shape { collider = c, body = body };
            Refresh(s);
            return s;
        }

        static void Refresh(Shape s)
        {
            Collider2D c = s.collider;
            Transform t = c.transform;
            Vector3 scale = t.lossyScale;
            float sx = Mathf.Abs(scale.x), sy = Mathf.Abs(scale.y);
            Quaternion rot = t.rotation;
            Vector3 offset = rot * new Vector3(c.offset.x * scale.x, c.offset.y * scale.y, 0f);
            s.center = new Vector2(t.position.x + offset.x, t.position.y + offset.y);
            s.circle = c.IsCircle;
            if (s.circle)
            {
                s.radius = Mathf.Abs(c.Radius) * Mathf.Max(sx, sy);
                s.half = new Vector2(s.radius, s.radius);
            }
            else
            {
                Vector3 ax = rot * new Vector3(Mathf.Abs(c.BoxSize.x) * sx * 0.5f, 0f, 0f);
                Vector3 ay = rot * new Vector3(0f, Mathf.Abs(c.BoxSize.y) * sy * 0.5f, 0f);
                s.half = new Vector2(Mathf.Abs(ax.x) + Mathf.Abs(ay.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y));
            }
        }

        // How far a is from b (negative when they overlap), with the normal from b towards a and a contact point.
        static float Separation(Shape a, Shape b, out Vector2 n, out Vector2 p)
        {
            if (a.circle && b.circle)
            {
                Vector2 d = a.center - b.center;
                float dist = d.magnitude;
                n = dist > 1e-6f ? d / dist : Vector2.up;
                p = b.center + n * b.radius;
                return dist - a.radius - b.radius;
            }
            if (a.circle)
                return CircleBox(a.center, a.radius, b, out n, out p);
            if (b.circle)
            {
                float s = CircleBox(b.center, b.radius, a, out n, out p);
                n = -n;
                return s;
            }
            Vector2 ab = a.center - b.center;
            float ox = a.half.x + b.half.x - Mathf.Abs(ab.x), oy = a.half.y + b.half.y - Mathf.Abs(ab.y);
            float x0 = Mathf.Max(a.center.x - a.half.x, b.center.x - b.half.x), x1 = Mathf.Min(a.center.x + a.half.x, b.center.x + b.half.x);
            float y0 = Mathf.Max(a.center.y - a.half.y, b.center.y - b.half.y), y1 = Mathf.Min(a.center.y + a.half.y, b.center.y + b.half.y);
            p = new Vector2((x0 + x1) * 0.5f, (y0 + y1) * 0.5f);
            if (ox < oy - Slop)
            {
                n = new Vector2(Mathf.Sign(ab.x), 0f);
                return -ox;
            }
            n = new Vector2(0f, Mathf.Sign(ab.y));
            return -oy;
        }

        // Circle against box: the normal points from the box towards the circle.
        static float CircleBox(Vector2 c, float r, Shape box, out Vector2 n, out Vector2 p)
        {
            Vector2 min = box.center - box.half, max = box.center + box.half;
            Vector2 q = new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y));
            Vector2 d = c - q;
            float dist = d.magnitude;
            if (dist > 1e-6f)
            {
                n = d / dist;
                p = q;
                return dist - r;
            }
            float left = c.x - min.x, right = max.x - c.x, down = c.y - min.y, up = max.y - c.y;
            float m = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
            if (m == left)
            {
                n = Vector2.left;
                p = new Vector2(min.x, c.y);
            }
            else if (m == right)
            {
                n = Vector2.right;
                p = new Vector2(max.x, c.y);
            }
            else if (m == down)
            {
                n = Vector2.down;
                p = new Vector2(c.x, min.y);
            }
            else
            {
                n = Vector2.up;
                p = new Vector2(c.x, max.y);
            }
            return -(m + r);
        }

        // The area the two bounding boxes share, to order the pushes.
        static float BoundsOverlap(Shape a, Shape b)
        {
            float ox = a.half.x + b.half.x - Mathf.Abs(a.center.x - b.center.x);
            float oy = a.half.y + b.half.y - Mathf.Abs(a.center.y - b.center.y);
            return Mathf.Max(ox, 0f) * Mathf.Max(oy, 0f);
        }

        // ---- the step ----

        internal static void Step(float dt)
        {
            ClearStep();
            Gather();
            foreach (Body b in bodies)
                Accelerate(b, dt);
            foreach (Body b in bodies)
                Move(b, dt);
            SolveJoints();
            foreach (Shape s in shapes)
                Refresh(s);
            foreach (Body b in bodies)
                Touch(b, true);

            Dictionary<Pair, Contact> before = contacts;
            contacts = now;
            bodyContacts.Clear();
            foreach (Contact c in now.Values)
                if (!c.trigger)
                {
                    AddBodyContact(c.bodyA, c, true);
                    AddBodyContact(c.bodyB, c, false);
                }
            var exits = new List<Contact>();
            var enters = new List<Contact>();
            foreach (KeyValuePair<Pair, Contact> kv in before)
                if (!now.TryGetValue(kv.Key, out Contact c) || c.trigger != kv.Value.trigger)
                    exits.Add(kv.Value);
            foreach (KeyValuePair<Pair, Contact> kv in now)
                if (!before.TryGetValue(kv.Key, out Contact c) || c.trigger != kv.Value.trigger)
                    enters.Add(kv.Value);
            foreach (Contact c in exits)
                Dispatch(c, false);
            foreach (Contact c in enters)
                Dispatch(c, true);

            if (++steps % 500 == 0)
                ignored.RemoveWhere(p => p.Holds(o => !(Object)o));
        }

        static void ClearStep()
        {
            shapes.Clear();
            bodies.Clear();
            bodyOf.Clear();
            joints.Clear();
            jointed.Clear();
            now = new Dictionary<Pair, Contact>();
        }

        internal static void Reset()
        {
            ClearStep();
            ignored.Clear();
            contacts.Clear();
            bodyContacts.Clear();
            gravity = new Vector2(0f, -9.81f);
        }

        internal static int CopyContacts(Rigidbody2D rb, ContactPoint2D[] into)
        {
            if (!bodyContacts.TryGetValue(rb, out List<ContactPoint2D> list))
                return 0;
            int n = Mathf.Min(list.Count, into.Length);
            list.CopyTo(0, into, 0, n);
            return n;
        }

        internal static float Inertia(Rigidbody2D rb)
        {
            float m = Mathf.Max(rb.mass, 0.0001f);
            Collider2D c = rb.GetComponent<Collider2D>();
            if (c == null)
                return m;
            Shape s = ShapeOf(c, null);
            float i = s.circle ? m * s.radius * s.radius * 0.5f : m * (s.half.x * s.half.x + s.half.y * s.half.y) / 3f;
            return Mathf.Max(i, 0.0001f);
        }

        // The enabled colliders on active objects (leaving out those of bodies not simulated), the bodies and the joints.
        static void Gather()
        {
            foreach (GameObject go in GameObject.all)
            {
                if (!go || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    if (c.destroyed)
                        continue;
                    if (c is Collider2D col && col.enabled)
                    {
                        Rigidbody2D rb = col.attachedRigidbody;
                        if (rb != null && !rb.simulated)
                            continue;
                        Body body = rb != null ? BodyFor(rb) : null;
                        Shape s = ShapeOf(col, body);
                        shapes.Add(s);
                        if (body != null)
                            body.shapes.Add(s);
                    }
                    else if (c is Rigidbody2D r && r.simulated)
                        BodyFor(r);
                    else if (c is Joint2D j && j.enabled)
                        joints.Add(j);
                }
            }
            foreach (Joint2D j in joints)
            {
                Body b = JointBody(j);
                if (b == null)
                    continue;
                if (j is TargetJoint2D)
                    b.pinned = true;
                else if (!ReferenceEquals(j.connectedBody, null))
                    jointed.Add(new Pair(b.rb, j.connectedBody));
            }
        }

        static Body BodyFor(Rigidbody2D rb)
        {
            if (!bodyOf.TryGetValue(rb, out Body b))
            {
                b = new Body { rb = rb, index = bodies.Count };
                bodyOf[rb] = b;
                bodies.Add(b);
            }
            return b;
        }

        static Body JointBody(Joint2D j)
        {
            Rigidbody2D rb = j.GetComponent<Rigidbody2D>();
            return rb != null && bodyOf.TryGetValue(rb, out Body b) ? b : null;
        }

        static bool Dynamic(Body b) => b != null && !b.rb.isKinematic;

        static float Weight(Body b) => Dynamic(b) && !b.pinned ? b.rb.inverseMass : 0f;

        static void Accelerate(Body b, float dt)
        {
            Rigidbody2D rb = b.rb;
            if (Dynamic(b))
            {
                Vector2 v = rb.velocity + (gravity * rb.gravityScale + rb.force * rb.inverseMass) * dt;
                rb.velocity = v * (1f / (1f + dt * Mathf.Max(rb.drag, 0f)));
                float w = rb.angularVelocity;
                if (rb.torque != 0f)
                    w += rb.torque / Inertia(rb) * Mathf.Rad2Deg * dt;
                if (w != 0f)
                    rb.angularVelocity = w * (1f / (1f + dt * Mathf.Max(rb.angularDrag, 0f)));
            }
            rb.force = Vector2.zero;
            rb.torque = 0f;
        }

        // Moves a body by its velocity in steps short enough not to pass through thin colliders.
        static void Move(Body b, float dt)
        {
            Rigidbody2D rb = b.rb;
            Transform t = rb.transform;
            if (rb.angularVelocity != 0f)
            {
                t.rotation = Quaternion.Euler(0f, 0f, rb.angularVelocity * dt) * t.rotation;
                RefreshBody(b);
            }
            float dist = rb.velocity.magnitude * dt;
            if (dist <= 0f)
                return;
            float size = float.PositiveInfinity;
            foreach (Shape s in b.shapes)
                size = Mathf.Min(size, Mathf.Min(s.half.x, s.half.y));
            int n = size > 1e-4f ? Mathf.Clamp(Mathf.CeilToInt(dist / (0.5f * size)), 1, MaxSubsteps) : 1;
            for (int i = 0; i < n; i++)
            {
                Shift(b, rb.velocity * (dt / n));
                if (i < n - 1)
                    Touch(b, false); // the last one is the final pass's
            }
        }

        static void Shift(Body b, Vector2 delta)
        {
            if (b == null || delta.sqrMagnitude == 0f)
                return;
            Transform t = b.rb.transform;
            Vector3 p = t.position;
            t.position = new Vector3(p.x + delta.x, p.y + delta.y, p.z);
            RefreshBody(b);
        }

        static void RefreshBody(Body b)
        {
            foreach (Shape s in b.shapes)
                Refresh(s);
        }

        static bool Ignored(Shape a, Shape b)
        {
            if (a.body != null && b.body != null && jointed.Count > 0 && jointed.Contains(new Pair(a.body.rb, b.body.rb)))
                return true;
            return ignored.Count > 0 && ignored.Contains(new Pair(a.collider, b.collider));
        }

        // Finds what a body's colliders touch, records the contacts and pushes a dynamic body out of solid colliders,
        // deepest overlap first (so a body resting on a row of boxes is not caught on the seams).
        static void Touch(Body b, bool finalPass)
        {
            touching.Clear();
            foreach (Shape s in b.shapes)
                foreach (Shape o in shapes)
                    Consider(b, s, o, finalPass);
            touching.Sort((x, y) => y.area.CompareTo(x.area));
            foreach ((Shape s, Shape o, float _) in touching)
            {
                float sep = Separation(s, o, out Vector2 n, out Vector2 p);
                bool trigger = s.collider.isTrigger || o.collider.isTrigger;
                if (!trigger && sep < -Slop)
                {
                    Push(b, o.body, -sep, n, Mathf.Max(s.collider.sharedMaterial?.bounciness ?? 0f, o.collider.sharedMaterial?.bounciness ?? 0f));
                    sep = Separation(s, o, out n, out p);
                }
                if (sep <= Skin)
                {
                    var c = new Contact { a = s.collider, b = o.collider, bodyA = b.rb, bodyB = o.body?.rb, trigger = trigger, point = p, normal = n };
                    now[new Pair(c.a, c.b)] = c;
                }
            }
        }

        // Keeps o for the pushes if it is near s and the pair can touch.
        static void Consider(Body b, Shape s, Shape o, bool finalPass)
        {
            if (o.body == b)
                return;
            if (Mathf.Abs(o.center.x - s.center.x) > o.half.x + s.half.x + Skin || Mathf.Abs(o.center.y - s.center.y) > o.half.y + s.half.y + Skin)
                return;
            bool trigger = s.collider.isTrigger || o.collider.isTrigger;
            if (!trigger && !Dynamic(b) && !Dynamic(o.body))
                return;
            if (finalPass && o.body != null && o.body.index < b.index)
                return; // that body's own pass has seen this pair
            if (Ignored(s, o))
                return;
            touching.Add((s, o, BoundsOverlap(s, o)));
        }

        // Pushes a (and b, by their masses) apart along n, the normal from b towards a, and stops them along it,
        // or with a bouncy material sends them back (bounce 1: as fast as they came).
        static void Push(Body a, Body b, float depth, Vector2 n, float bounce)
        {
            float wa = Weight(a), wb = Weight(b), w = wa + wb;
            if (w <= 0f)
                return;
            Shift(a, n * (depth * wa / w));
            Shift(b, n * (-depth * wb / w));
            Vector2 vb = b != null ? b.rb.velocity : Vector2.zero;
            float vn = Vector2.Dot(a.rb.velocity - vb, n);
            if (vn >= 0f)
                return;
            // Only the velocity along n changes, so a body keeps its sliding speed along a
            // surface. Unity also applies friction from the colliders' materials.
            a.rb.velocity -= n * (vn * (1f + bounce) * wa / w);
            if (wb > 0f)
                b.rb.velocity += n * (vn * (1f + bounce) * wb / w);
        }

        // TargetJoint2D pins its body at the target; HingeJoint2D keeps its body at the anchor's distance from
        // the connected anchor (a world point when there is no connected body). Bodies do not rotate with joints.
        static void SolveJoints()
        {
            if (joints.Count == 0)
                return;
            for (int iteration = 0; iteration < JointIterations; iteration++)
                foreach (Joint2D j in joints)
                {
                    Body a = JointBody(j);
                    if (a == null)
                        continue;
                    Transform t = a.rb.transform;
                    if (j is TargetJoint2D tj)
                    {
                        if (!tj.targetSet)
                            tj.target = t.position;
                        Shift(a, tj.target - (Vector2)t.position);
                        a.rb.velocity = Vector2.zero;
                    }
                    else if (j is HingeJoint2D hj)
                        SolveHinge(hj, a);
                }
        }

        static void SolveHinge(HingeJoint2D hj, Body a)
        {
            Transform t = a.rb.transform;
            Body b = null;
            if (!ReferenceEquals(hj.connectedBody, null) && !bodyOf.TryGetValue(hj.connectedBody, out b))
                return;
            if (hj.autoConfigureConnectedAnchor && !hj.configured)
            {
                Vector3 world = t.TransformPoint(hj.anchor);
                hj.connectedAnchor = b != null ? (Vector2)b.rb.transform.InverseTransformPoint(world) : (Vector2)world;
            }
            hj.configured = true;
            Vector2 pivot = b != null ? (Vector2)b.rb.transform.TransformPoint(hj.connectedAnchor) : hj.connectedAnchor;
            float r = ((Vector2)(t.TransformPoint(hj.anchor) - t.position)).magnitude;
            float wa = Weight(a), wb = Weight(b), w = wa + wb;
            if (w <= 0f)
                return;
            Vector2 d = (Vector2)t.position - pivot;
            float dist = d.magnitude;
            Vector2 vb = b != null ? b.rb.velocity : Vector2.zero;
            if (r < 1e-5f)
            {
                Shift(a, -d * (wa / w));
                Shift(b, d * (wb / w));
                Vector2 dv = a.rb.velocity - vb;
                a.rb.velocity -= dv * (wa / w);
                if (wb > 0f)
                    b.rb.velocity += dv * (wb / w);
                return;
            }
            if (dist < 1e-6f)
                return;
            Vector2 n = d / dist;
            Shift(a, n * (-(dist - r) * wa / w));
            Shift(b, n * ((dist - r) * wb / w));
            float vn = Vector2.Dot(a.rb.velocity - vb, n);
            a.rb.velocity -= n * (vn * wa / w);
            if (wb > 0f)
                b.rb.velocity += n * (vn * wb / w);
        }

        static void AddBodyContact(Rigidbody2D rb, Contact c, bool sideA)
        {
            if (rb == null)
                return;
            if (!bodyContacts.TryGetValue(rb, out List<ContactPoint2D> list))
            {
                list = new List<ContactPoint2D>();
                bodyContacts[rb] = list;
            }
            list.Add(PointFor(c, sideA));
        }

        // The contact as the receiving side sees it: collider is the other one, the normal points towards the receiver.
        static ContactPoint2D PointFor(Contact c, bool sideA)
        {
            return new ContactPoint2D
            {
                point = c.point,
                normal = sideA ? c.normal : -c.normal,
                collider = sideA ? c.b : c.a,
                otherCollider = sideA ? c.a : c.b,
                rigidbody = sideA ? c.bodyB : c.bodyA
            };
        }

        static void Dispatch(Contact c, bool enter)
        {
            // Only Enter and Exit messages are sent. Unity also sends OnCollisionStay2D and
            // OnTriggerStay2D on every step a contact lasts.
            string message = (c.trigger ? "OnTrigger" : "OnCollision") + (enter ? "Enter2D" : "Exit2D");
            for (int side = 0; side < 2; side++)
            {
                bool sideA = side == 0;
                Collider2D self = sideA ? c.a : c.b;
                Rigidbody2D body = sideA ? c.bodyA : c.bodyB;
                object arg;
                if (c.trigger)
                    arg = sideA ? c.b : c.a;
                else
                    arg = new Collision2D
                    {
                        collider = sideA ? c.b : c.a,
                        otherCollider = self,
                        rigidbody = sideA ? c.bodyB : c.bodyA,
                        otherRigidbody = body,
                        contacts = enter ? new[] { PointFor(c, sideA) } : new ContactPoint2D[0]
                    };
                GameObject go = self.gameObject;
                if (go)
                    go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
                if (body && body.gameObject != go)
                    body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
