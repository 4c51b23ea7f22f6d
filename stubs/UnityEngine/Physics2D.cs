// Stands in for Unity's 2D physics (Rigidbody2D, colliders, FixedJoint2D, SurfaceEffector2D, queries, collision and
// trigger messages), handing the simulation on to Aether.Physics2D.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AABB = nkast.Aether.Physics2D.Collision.AABB;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using ACircle = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;
using ACollision = nkast.Aether.Physics2D.Collision.Collision;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AEdge = nkast.Aether.Physics2D.Collision.Shapes.EdgeShape;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;
using AManifold = nkast.Aether.Physics2D.Collision.Manifold;
using APoints = nkast.Aether.Physics2D.Common.FixedArray2<nkast.Aether.Physics2D.Common.Vector2>;
using APolygon = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;
using AShape = nkast.Aether.Physics2D.Collision.Shapes.Shape;
using ATriangulate = nkast.Aether.Physics2D.Common.Decomposition.Triangulate;
using ATriangulation = nkast.Aether.Physics2D.Common.Decomposition.TriangulationAlgorithm;
using AVec = nkast.Aether.Physics2D.Common.Vector2;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;
using AWeld = nkast.Aether.Physics2D.Dynamics.Joints.WeldJoint;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;
using AXf = nkast.Aether.Physics2D.Common.Transform;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum CapsuleDirection2D { Vertical, Horizontal }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    // Unity semantics: collider, gameObject and transform are the OTHER object's; otherCollider is the receiver's.
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        private sealed class Pair
        {
            public Collider2D a;
            public Collider2D b;
            public bool trigger;
            public readonly List<ContactPoint2D> points = new List<ContactPoint2D>();
        }

        private static Vector2 gravityValue = new Vector2(0f, -9.81f);
        private static AWorld world;
        private static ABody ground;
        private static bool syncing;
        internal static int nextId;
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Joint2D> joints = new List<Joint2D>();
        private static readonly List<Collider2D> queue = new List<Collider2D>();
        private static readonly List<Rigidbody2D> massQueue = new List<Rigidbody2D>();
        private static readonly Dictionary<Tuple<Type, string>, bool> receivers = new Dictionary<Tuple<Type, string>, bool>();
        private static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

        static Physics2D()
        {
            Engine.OnFixedUpdate += Step;
            Engine.OnTransformChanged += TransformChanged;
            Engine.OnReset += Clear;
        }

        public static Vector2 gravity
        {
            get => gravityValue;
            set { gravityValue = value; world?.Gravity = ToA(value); }
        }

        public static float maxTranslationSpeed { get; set; } = 100f;

        public static bool queriesHitTriggers { get; set; } = true;

        // A zero direction (or a start inside a collider) answers the collider under the point, at distance 0.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Sync();
            AVec start = ToA(origin);
            Collider2D inside = null;
            world.QueryAABB(f =>
            {
                if (Accept(f, layerMask) && f.TestPoint(ref start))
                {
                    inside = (Collider2D)f.Tag;
                }
                return inside == null;
            }, new AABB(start, 0.002f, 0.002f));
            if (inside != null || direction.sqrMagnitude < 1e-12f || distance <= 0f)
            {
                return new RaycastHit2D { collider = inside, point = origin, normal = -direction.normalized };
            }
            float length = Math.Min(distance, 100000f);
            RaycastHit2D best = default(RaycastHit2D);
            world.RayCast((f, point, normal, fraction) =>
            {
                if (!Accept(f, layerMask))
                {
                    return -1f;
                }
                best = new RaycastHit2D { collider = (Collider2D)f.Tag, point = ToU(point), normal = ToU(normal), distance = fraction * length };
                return fraction;
            }, start, ToA(origin + direction.normalized * length));
            return best;
        }

        private static bool Accept(AFixture f, int layerMask)
        {
            Collider2D c = f.Tag as Collider2D;
            return c != null && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !f.IsSensor);
        }

        // ----- engine side -----

        internal static AWorld World
        {
            get
            {
                if (world == null)
                {
                    world = new AWorld(ToA(gravityValue));
                    world.ContactManager.PreSolve += PreSolve;
                    ground = world.CreateBody(new AVec(0f, 0f), 0f, ABodyType.Static);
                }
                return world;
            }
        }

        // The static body that joints without a connected body hold on to.
        internal static ABody Ground => World != null ? ground : null;

        internal static AVec ToA(Vector2 v) => new AVec(v.x, v.y);

        internal static Vector2 ToU(AVec v) => new Vector2(v.X, v.Y);

        private static void Clear()
        {
            world = null;
            ground = null;
            bodies.Clear();
            joints.Clear();
            queue.Clear();
            massQueue.Clear();
            touching = new Dictionary<long, Pair>();
        }

        internal static void Queue(Collider2D c)
        {
            if (!c.queued)
            {
                c.queued = true;
                queue.Add(c);
            }
        }

        internal static void QueueMass(Rigidbody2D rb)
        {
            if (!rb.massQueued)
            {
                rb.massQueued = true;
                massQueue.Add(rb);
            }
        }

        // Brings fixtures, masses and joints up to date with what changed since the last step or query.
        internal static void Sync()
        {
            if (World == null)
            {
                return;
            }
            for (int i = 0; i < queue.Count; i++)
            {
                queue[i].queued = false;
                if (queue[i].live)
                {
                    queue[i].Refresh();
                }
            }
            queue.Clear();
            foreach (Rigidbody2D rb in massQueue)
            {
                rb.massQueued = false;
                rb.ApplyMass();
            }
            massQueue.Clear();
            foreach (Joint2D joint in joints)
            {
                joint.Refresh();
            }
        }

        private static void TransformChanged(Transform t)
        {
            if (!syncing && world != null && !(t is RectTransform))
            {
                Touch(t);
            }
        }

        // A moved, turned, scaled or re-parented object: teleport its bodies and re-check its colliders.
        internal static void Touch(Transform t)
        {
            foreach (Component c in t.go.components)
            {
                if (c is Rigidbody2D rb && rb.body != null)
                {
                    rb.Teleport();
                }
                else if (c is Collider2D col && col.live)
                {
                    Queue(col);
                }
            }
            foreach (Transform child in t.children)
            {
                Touch(child);
            }
        }

        private static void Step()
        {
            if (world == null)
            {
                return;
            }
            Sync();
            float dt = Time.fixedDeltaTime;
            Rigidbody2D[] stepped = bodies.ToArray();
            foreach (Rigidbody2D rb in stepped)
            {
                rb.BeforeStep(dt);
            }
            world.Step(dt);
            syncing = true;
            try
            {
                foreach (Rigidbody2D rb in stepped.OrderBy(Depth))
                {
                    rb.AfterStep();
                }
            }
            finally
            {
                syncing = false;
            }
            Dictionary<long, Pair> before = touching;
            touching = CollectContacts();
            foreach (KeyValuePair<long, Pair> pair in touching)
            {
                Dispatch(pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
            }
            foreach (KeyValuePair<long, Pair> pair in before)
            {
                if (!touching.ContainsKey(pair.Key))
                {
                    pair.Value.points.Clear();
                    Dispatch(pair.Value, "Exit");
                }
            }
        }

        // Parents are written back before their children, so a child body's pose isn't moved by its parent's.
        private static int Depth(Rigidbody2D rb)
        {
            int depth = 0;
            for (Transform t = rb.transform.parentTransform; t != null; t = t.parentTransform)
            {
                depth++;
            }
            return depth;
        }

        // Touching collider pairs after the step, keyed by collider ids; normals run from pair.a to pair.b.
        private static Dictionary<long, Pair> CollectContacts()
        {
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            foreach (AContact contact in world.ContactList)
            {
                Collider2D ca = contact.FixtureA.Tag as Collider2D;
                Collider2D cb = contact.FixtureB.Tag as Collider2D;
                if (!contact.IsTouching || !contact.Enabled || ca == null || cb == null)
                {
                    continue;
                }
                bool swap = ca.id > cb.id;
                long key = swap ? ((long)cb.id << 32) | (uint)ca.id : ((long)ca.id << 32) | (uint)cb.id;
                Pair pair;
                if (!now.TryGetValue(key, out pair))
                {
                    pair = new Pair { a = swap ? cb : ca, b = swap ? ca : cb, trigger = contact.FixtureA.IsSensor || contact.FixtureB.IsSensor };
                    now[key] = pair;
                }
                if (!pair.trigger)
                {
                    AVec n;
                    APoints points;
                    contact.GetWorldManifold(out n, out points);
                    for (int i = 0; i < contact.Manifold.PointCount; i++)
                    {
                        pair.points.Add(new ContactPoint2D { point = ToU(points[i]), normal = ToU(n) * (swap ? -1f : 1f) });
                    }
                }
            }
            return now;
        }

        private static void Dispatch(Pair pair, string phase)
        {
            string message = (pair.trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            Deliver(pair.a, pair.b, pair, message, -1f);
            Deliver(pair.b, pair.a, pair, message, 1f);
        }

        // Sends the message to the scripts on the collider's object and on its rigidbody's object. Unity's contact
        // normal points from the other collider towards the receiver, hence the sign.
        private static void Deliver(Collider2D self, Collider2D other, Pair pair, string message, float sign)
        {
            if (Object.IsNull(self) || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            Rigidbody2D rb = self.attachedRigidbody;
            List<GameObject> targets = new List<GameObject> { self.gameObject };
            if (rb != null && rb.gameObject != self.gameObject)
            {
                targets.Add(rb.gameObject);
            }
            object arg = null;
            foreach (MonoBehaviour mb in targets.SelectMany(go => go.GetComponents<MonoBehaviour>()))
            {
                if (Object.IsNull(mb) || !HasReceiver(mb.GetType(), message))
                {
                    continue;
                }
                if (arg == null && pair.trigger)
                {
                    arg = other;
                }
                else if (arg == null)
                {
                    Rigidbody2D otherBody = Object.IsNull(other) ? null : other.attachedRigidbody;
                    arg = new Collision2D
                    {
                        collider = other,
                        otherCollider = self,
                        rigidbody = otherBody,
                        contacts = pair.points.Select(p => new ContactPoint2D { point = p.point, normal = p.normal * sign }).ToArray(),
                        relativeVelocity = (otherBody != null ? otherBody.preVelocity : Vector2.zero) - (rb != null ? rb.preVelocity : Vector2.zero)
                    };
                }
                Engine.Send(mb, message, arg);
            }
        }

        private static bool HasReceiver(Type type, string message)
        {
            Tuple<Type, string> key = Tuple.Create(type, message);
            bool found;
            if (!receivers.TryGetValue(key, out found))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && !found; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Any(m => m.Name == message && m.GetParameters().Length == 1);
                }
                receivers[key] = found;
            }
            return found;
        }

        // Surface effectors: a contact with a collider used by an enabled SurfaceEffector2D gets a tangent speed that
        // carries the other body towards the effector's +x at `speed`.
        private static void PreSolve(AContact contact, ref AManifold oldManifold)
        {
            Effect(contact, contact.FixtureA.Tag as Collider2D, 1f);
            Effect(contact, contact.FixtureB.Tag as Collider2D, -1f);
        }

        private static void Effect(AContact contact, Collider2D c, float sign)
        {
            SurfaceEffector2D effector = c != null && c.usedByEffector ? c.GetComponent<SurfaceEffector2D>() : null;
            if (effector != null && effector.isActiveAndEnabled)
            {
                AVec n;
                APoints points;
                contact.GetWorldManifold(out n, out points);
                Vector3 right = effector.transform.right;
                contact.TangentSpeed = sign * effector.speed * (n.Y * right.x - n.X * right.y);
            }
        }

        // Adds convex polygons for a closed outline given in body space (split into convex parts when needed).
        internal static void AddPolygon(List<AShape> shapes, IEnumerable<AVec> outline)
        {
            AVertices vertices = new AVertices(outline);
            if (vertices.Count < 3 || Math.Abs(vertices.GetSignedArea()) < 1e-6f)
            {
                return;
            }
            vertices.ForceCounterClockWise();
            List<AVertices> parts = vertices.Count <= nkast.Aether.Physics2D.Settings.MaxPolygonVertices && vertices.IsConvex()
                ? new List<AVertices> { vertices }
                : ATriangulate.ConvexPartition(vertices, ATriangulation.Bayazit, true, 0.001f, false);
            shapes.AddRange(parts.Where(p => p.Count >= 3 && Math.Abs(p.GetSignedArea()) >= 1e-6f).Select(p => new APolygon(p, 1f)));
        }
    }

    public class Rigidbody2D : Component
    {
        private RigidbodyType2D type;
        private float massValue = 1f;
        private float gravity = 1f;
        private bool isSimulated = true;
        [NonSerialized] internal ABody body;
        [NonSerialized] internal bool massQueued;
        [NonSerialized] internal Vector2 preVelocity;
        [NonSerialized] private Vector2 pendingVelocity;
        [NonSerialized] private float pendingAngular;
        [NonSerialized] private Vector2? targetPosition;
        [NonSerialized] private float? targetRotation;
        [NonSerialized] private AVec savedVelocity;
        [NonSerialized] private float savedAngular;

        public RigidbodyType2D bodyType
        {
            get => type;
            set
            {
                type = value;
                body?.BodyType = Map(value);
                body?.Awake = true;
                Physics2D.QueueMass(this);
            }
        }

        public bool isKinematic
        {
            get => type == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public bool simulated
        {
            get => isSimulated;
            set { isSimulated = value; body?.Enabled = value; }
        }

        public float mass
        {
            get => massValue;
            set { massValue = value; Physics2D.QueueMass(this); }
        }

        public float gravityScale
        {
            get => gravity;
            set { gravity = value; body?.IgnoreGravity = value != 1f; body?.Awake = true; }
        }

        public Vector2 velocity
        {
            get => body != null ? Physics2D.ToU(body.LinearVelocity) : pendingVelocity;
            set
            {
                pendingVelocity = value;
                body?.LinearVelocity = Physics2D.ToA(value);
                body?.Awake = body.Awake || value.sqrMagnitude > 0f;
            }
        }

        // Degrees per second, as in Unity (Aether works in radians).
        public float angularVelocity
        {
            get => body != null ? body.AngularVelocity * Mathf.Rad2Deg : pendingAngular;
            set
            {
                pendingAngular = value;
                body?.AngularVelocity = value * Mathf.Deg2Rad;
                body?.Awake = body.Awake || value != 0f;
            }
        }

        public Vector2 position
        {
            get => body != null ? Physics2D.ToU(body.Position) : (Vector2)transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        // Degrees, not wrapped.
        public float rotation
        {
            get => body != null ? body.Rotation * Mathf.Rad2Deg : transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        // Impulses change the velocity at once; forces act during the next step. Torque is in Box2D units.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                body?.ApplyLinearImpulse(Physics2D.ToA(force));
            }
            else
            {
                body?.ApplyForce(Physics2D.ToA(force));
            }
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                body?.ApplyAngularImpulse(torque);
            }
            else
            {
                body?.ApplyTorque(torque);
            }
        }

        // The body travels there during the next step (pushing what it meets) and ends exactly there.
        public void MovePosition(Vector2 position) => targetPosition = position;

        public void MoveRotation(float angle) => targetRotation = angle;

        public void Sleep() => body?.Awake = false;

        public void WakeUp() => body?.Awake = true;

        public bool IsSleeping() => body != null && !body.Awake;

        private void OnEnable()
        {
            Transform t = transform;
            body = Physics2D.World.CreateBody(new AVec(t.position.x, t.position.y), t.eulerAngles.z * Mathf.Deg2Rad, Map(type));
            body.Tag = this;
            body.AngularDamping = 0.05f;
            body.IgnoreGravity = gravity != 1f;
            body.LinearVelocity = Physics2D.ToA(pendingVelocity);
            body.AngularVelocity = pendingAngular * Mathf.Deg2Rad;
            body.Enabled = isSimulated;
            Physics2D.bodies.Add(this);
            Physics2D.Touch(t);
            Physics2D.QueueMass(this);
        }

        private void OnDisable()
        {
            Physics2D.bodies.Remove(this);
            body.World?.Remove(body);
            body = null;
            pendingVelocity = Vector2.zero;
            pendingAngular = 0f;
            targetPosition = null;
            targetRotation = null;
            Physics2D.Touch(transform);
        }

        private static ABodyType Map(RigidbodyType2D value)
        {
            return value == RigidbodyType2D.Dynamic ? ABodyType.Dynamic : value == RigidbodyType2D.Kinematic ? ABodyType.Kinematic : ABodyType.Static;
        }

        // Unity's mass is set, not derived from the colliders: spread it over the fixtures by area.
        internal void ApplyMass()
        {
            if (body == null || body.BodyType != ABodyType.Dynamic)
            {
                return;
            }
            float area = body.FixtureList.Sum(f => f.Shape.MassData.Area);
            foreach (AFixture f in body.FixtureList)
            {
                f.Shape.Density = area > 1e-9f ? massValue / area : 1f;
            }
            body.ResetMassData();
            if (area <= 1e-9f)
            {
                body.Mass = massValue;
            }
        }

        internal void Teleport()
        {
            Transform t = transform;
            AVec p = new AVec(t.position.x, t.position.y);
            if (p != body.Position || Mathf.Abs(Mathf.DeltaAngle(body.Rotation * Mathf.Rad2Deg, t.eulerAngles.z)) > 1e-4f)
            {
                body.SetTransform(p, t.eulerAngles.z * Mathf.Deg2Rad);
                body.Awake = true;
            }
        }

        internal void BeforeStep(float dt)
        {
            preVelocity = Physics2D.ToU(body.LinearVelocity);
            savedVelocity = body.LinearVelocity;
            savedAngular = body.AngularVelocity;
            if (targetPosition.HasValue)
            {
                body.LinearVelocity = (Physics2D.ToA(targetPosition.Value) - body.Position) * (1f / dt);
            }
            if (targetRotation.HasValue)
            {
                body.AngularVelocity = Mathf.DeltaAngle(body.Rotation * Mathf.Rad2Deg, targetRotation.Value) * Mathf.Deg2Rad / dt;
            }
            body.Awake = body.Awake || targetPosition.HasValue || targetRotation.HasValue;
            if (body.BodyType == ABodyType.Dynamic && body.Enabled)
            {
                if (gravity != 1f && gravity != 0f && body.Awake)
                {
                    body.ApplyForce(Physics2D.ToA(Physics2D.gravity * (gravity * body.Mass)));
                }
                Clamp();
            }
        }

        // Ends a MovePosition/MoveRotation on its target, caps the speed and copies the pose to the transform.
        internal void AfterStep()
        {
            if (body == null)
            {
                return;
            }
            if (targetPosition.HasValue)
            {
                body.SetTransform(Physics2D.ToA(targetPosition.Value), body.Rotation);
                body.LinearVelocity = savedVelocity;
            }
            if (targetRotation.HasValue)
            {
                body.SetTransform(body.Position, targetRotation.Value * Mathf.Deg2Rad);
                body.AngularVelocity = savedAngular;
            }
            targetPosition = null;
            targetRotation = null;
            if (body.BodyType == ABodyType.Static || !body.Enabled || !body.Awake)
            {
                return;
            }
            Clamp();
            Transform t = transform;
            t.position = new Vector3(body.Position.X, body.Position.Y, t.position.z);
            t.rotation = Quaternion.Euler(0f, 0f, body.Rotation * Mathf.Rad2Deg);
        }

        // Physics2D.maxTranslationSpeed caps the linear speed (Aether's own per-step limit is a constant).
        private void Clamp()
        {
            AVec v = body.LinearVelocity;
            float max = Physics2D.maxTranslationSpeed;
            if (body.BodyType == ABodyType.Dynamic && v.LengthSquared() > max * max)
            {
                body.LinearVelocity = v * (max / v.Length());
            }
        }
    }

    public class Collider2D : Behaviour
    {
        private bool trigger;
        private Vector2 offsetValue;
        [NonSerialized] internal bool live;
        [NonSerialized] internal bool queued;
        [NonSerialized] internal int id;
        [NonSerialized] private bool shapeDirty = true;
        [NonSerialized] private bool built;
        [NonSerialized] private readonly List<AFixture> fixtures = new List<AFixture>();
        [NonSerialized] private ABody ownBody;
        [NonSerialized] private Rigidbody2D attached;
        [NonSerialized] private Vector3 relativePosition;
        [NonSerialized] private float relativeAngle;
        [NonSerialized] private Vector3 builtScale;

        public bool isTrigger
        {
            get => trigger;
            set { trigger = value; Changed(); }
        }

        public Vector2 offset
        {
            get => offsetValue;
            set { offsetValue = value; Changed(); }
        }

        public bool usedByEffector { get; set; }

        // The Rigidbody2D on this object or the nearest parent that has a body.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                {
                    Rigidbody2D rb = t.go.GetComponent<Rigidbody2D>();
                    if (rb != null && rb.body != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Physics2D.Sync();
                Bounds result = new Bounds(transform.position, Vector3.zero);
                bool first = true;
                foreach (AABB box in Boxes())
                {
                    if (first)
                    {
                        result = new Bounds(new Vector3(box.Center.X, box.Center.Y), Vector3.zero);
                        first = false;
                    }
                    result.Encapsulate(new Vector3(box.LowerBound.X, box.LowerBound.Y));
                    result.Encapsulate(new Vector3(box.UpperBound.X, box.UpperBound.Y));
                }
                return result;
            }
        }

        private IEnumerable<AABB> Boxes()
        {
            foreach (AFixture f in fixtures)
            {
                AXf xf;
                f.Body.GetTransform(out xf);
                for (int i = 0; i < f.Shape.ChildCount; i++)
                {
                    AABB box;
                    f.Shape.ComputeAABB(out box, ref xf, i);
                    yield return box;
                }
            }
        }

        // The colliders whose shapes overlap this one, honouring the filter's layer mask and trigger setting.
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            Physics2D.Sync();
            List<Collider2D> found = new List<Collider2D>();
            foreach (AFixture f in fixtures)
            {
                AXf xfA;
                f.Body.GetTransform(out xfA);
                for (int i = 0; i < f.Shape.ChildCount; i++)
                {
                    AABB box;
                    f.Shape.ComputeAABB(out box, ref xfA, i);
                    int child = i;
                    Physics2D.World.QueryAABB(other =>
                    {
                        Collider2D c = other.Tag as Collider2D;
                        if (c == null || ReferenceEquals(c, this) || found.Contains(c) || (other.IsSensor && !contactFilter.useTriggers)
                            || (contactFilter.useLayerMask && (contactFilter.layerMask.value & (1 << c.gameObject.layer)) == 0))
                        {
                            return true;
                        }
                        AXf xfB;
                        other.Body.GetTransform(out xfB);
                        if (Enumerable.Range(0, other.Shape.ChildCount).Any(j => ACollision.TestOverlap(f.Shape, child, other.Shape, j, ref xfA, ref xfB)))
                        {
                            found.Add(c);
                        }
                        return true;
                    }, box);
                }
            }
            int count = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, count);
            return count;
        }

        protected void Changed()
        {
            shapeDirty = true;
            if (live)
            {
                Physics2D.Queue(this);
            }
        }

        private void OnEnable()
        {
            id = id == 0 ? ++Physics2D.nextId : id;
            live = true;
            Changed();
        }

        private void OnDisable()
        {
            live = false;
            RemoveFixtures();
        }

        // Adds the shapes: points in the collider's local space are scaled by `scale`, then `map` takes them to the body.
        internal virtual void Build(List<AShape> shapes, Vector2 scale, Func<Vector2, AVec> map)
        {
        }

        // Re-creates the fixtures when the attached body, the pose relative to it, the scale or the shape changed.
        internal void Refresh()
        {
            Rigidbody2D rb = attachedRigidbody;
            Transform t = transform;
            Vector3 rel = Vector3.zero;
            float angle = 0f;
            if (rb != null)
            {
                rel = Quaternion.Inverse(rb.transform.rotation) * (t.position - rb.transform.position);
                angle = t.eulerAngles.z - rb.transform.eulerAngles.z;
            }
            Vector3 scale = t.lossyScale;
            if (built && !shapeDirty && ReferenceEquals(rb, attached) && rel == relativePosition
                && Mathf.Abs(Mathf.DeltaAngle(angle, relativeAngle)) < 1e-3f && scale == builtScale)
            {
                ownBody?.SetTransform(new AVec(t.position.x, t.position.y), t.eulerAngles.z * Mathf.Deg2Rad);
                return;
            }
            RemoveFixtures();
            built = true;
            shapeDirty = false;
            attached = rb;
            relativePosition = rel;
            relativeAngle = angle;
            builtScale = scale;
            if (rb == null)
            {
                ownBody = Physics2D.World.CreateBody(new AVec(t.position.x, t.position.y), t.eulerAngles.z * Mathf.Deg2Rad, ABodyType.Static);
                ownBody.Tag = this;
            }
            float cos = Mathf.Cos(angle * Mathf.Deg2Rad), sin = Mathf.Sin(angle * Mathf.Deg2Rad);
            List<AShape> shapes = new List<AShape>();
            Build(shapes, new Vector2(scale.x, scale.y), p => new AVec(rel.x + cos * p.x - sin * p.y, rel.y + sin * p.x + cos * p.y));
            foreach (AShape shape in shapes)
            {
                AFixture f = (rb != null ? rb.body : ownBody).CreateFixture(shape);
                f.Tag = this;
                f.IsSensor = trigger;
                f.Friction = 0.4f;
                f.Restitution = 0f;
                fixtures.Add(f);
            }
            if (rb != null)
            {
                Physics2D.QueueMass(rb);
            }
        }

        private void RemoveFixtures()
        {
            foreach (AFixture f in fixtures.Where(f => f.Body?.World != null))
            {
                f.Body.Remove(f);
            }
            fixtures.Clear();
            ownBody?.World?.Remove(ownBody);
            ownBody = null;
            if (attached != null)
            {
                Physics2D.QueueMass(attached);
            }
            attached = null;
            built = false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 sizeValue = Vector2.one;

        public Vector2 size
        {
            get => sizeValue;
            set { sizeValue = value; Changed(); }
        }

        internal override void Build(List<AShape> shapes, Vector2 scale, Func<Vector2, AVec> map)
        {
            Vector2 h = sizeValue * 0.5f;
            Vector2[] corners = { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
            Physics2D.AddPolygon(shapes, corners.Select(p => map(Vector2.Scale(offset + p, scale))));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        private float radiusValue = 0.5f;

        public float radius
        {
            get => radiusValue;
            set { radiusValue = value; Changed(); }
        }

        internal override void Build(List<AShape> shapes, Vector2 scale, Func<Vector2, AVec> map)
        {
            float r = radiusValue * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            if (r > 0f)
            {
                shapes.Add(new ACircle(r, 1f) { Position = map(Vector2.Scale(offset, scale)) });
            }
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        private Vector2 sizeValue = new Vector2(0.5f, 1f);
        private CapsuleDirection2D directionValue;

        public Vector2 size
        {
            get => sizeValue;
            set { sizeValue = value; Changed(); }
        }

        public CapsuleDirection2D direction
        {
            get => directionValue;
            set { directionValue = value; Changed(); }
        }

        // Two circles joined by a box.
        internal override void Build(List<AShape> shapes, Vector2 scale, Func<Vector2, AVec> map)
        {
            Vector2 s = new Vector2(Mathf.Abs(sizeValue.x * scale.x), Mathf.Abs(sizeValue.y * scale.y));
            Vector2 c = Vector2.Scale(offset, scale);
            bool vertical = directionValue == CapsuleDirection2D.Vertical;
            float r = (vertical ? s.x : s.y) * 0.5f;
            float h = Mathf.Max(0f, (vertical ? s.y : s.x) * 0.5f - r);
            Vector2 axis = (vertical ? Vector2.up : Vector2.right) * h;
            Vector2 side = (vertical ? Vector2.right : Vector2.up) * r;
            if (r > 0f)
            {
                shapes.Add(new ACircle(r, 1f) { Position = map(c + axis) });
                shapes.Add(new ACircle(r, 1f) { Position = map(c - axis) });
                Physics2D.AddPolygon(shapes, new[] { c - axis - side, c - axis + side, c + axis + side, c + axis - side }.Select(map));
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> paths = new List<Vector2[]>
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }
        };

        public Vector2[] points
        {
            get => GetPath(0);
            set => SetPath(0, value);
        }

        public int pathCount
        {
            get => paths.Count;
            set
            {
                paths = Enumerable.Range(0, value).Select(i => i < paths.Count ? paths[i] : new Vector2[0]).ToList();
                Changed();
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();

        public void SetPath(int index, Vector2[] path)
        {
            pathCount = Math.Max(pathCount, index + 1);
            paths[index] = (Vector2[])path.Clone();
            Changed();
        }

        internal override void Build(List<AShape> shapes, Vector2 scale, Func<Vector2, AVec> map)
        {
            foreach (Vector2[] path in paths)
            {
                Physics2D.AddPolygon(shapes, path.Select(p => map(Vector2.Scale(offset + p, scale))));
            }
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] pointsValue = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get => (Vector2[])pointsValue.Clone();
            set { pointsValue = (Vector2[])value.Clone(); Changed(); }
        }

        internal override void Build(List<AShape> shapes, Vector2 scale, Func<Vector2, AVec> map)
        {
            for (int i = 0; i + 1 < pointsValue.Length; i++)
            {
                AVec a = map(Vector2.Scale(offset + pointsValue[i], scale));
                AVec b = map(Vector2.Scale(offset + pointsValue[i + 1], scale));
                if ((a - b).LengthSquared() > 1e-10f)
                {
                    shapes.Add(new AEdge(a, b));
                }
            }
        }
    }

    [RequireComponent(typeof(Rigidbody2D))]
    public class Joint2D : Behaviour
    {
        private Rigidbody2D connected;
        [NonSerialized] private AJoint joint;
        [NonSerialized] protected bool dirty = true;

        public Rigidbody2D connectedBody
        {
            get => connected;
            set { connected = value; dirty = true; }
        }

        private void OnEnable()
        {
            dirty = true;
            Physics2D.joints.Add(this);
        }

        private void OnDisable()
        {
            Physics2D.joints.Remove(this);
            joint?.World?.Remove(joint);
            joint = null;
        }

        // (Re)creates the joint once both bodies exist, and again whenever a body or an anchor changed.
        internal void Refresh()
        {
            Rigidbody2D own = GetComponent<Rigidbody2D>();
            ABody a = own != null ? own.body : null;
            ABody b = connected == null ? Physics2D.Ground : connected.body;
            if (joint != null && !dirty && joint.World != null && joint.BodyA == a && joint.BodyB == b)
            {
                return;
            }
            joint?.World?.Remove(joint);
            dirty = false;
            joint = a != null && b != null ? Create(a, b) : null;
            if (joint != null)
            {
                Physics2D.World.Add(joint);
            }
        }

        internal virtual AJoint Create(ABody a, ABody b) => null;
    }

    public class AnchoredJoint2D : Joint2D
    {
        private Vector2 anchorValue;
        private Vector2 connectedAnchorValue;

        public Vector2 anchor
        {
            get => anchorValue;
            set { anchorValue = value; dirty = true; }
        }

        // In the connected body's space, or a world point when there is no connected body.
        public Vector2 connectedAnchor
        {
            get => connectedAnchorValue;
            set { connectedAnchorValue = value; dirty = true; }
        }
    }

    // A weld: holds the anchors together and keeps the relative angle the bodies had when the joint was made.
    public class FixedJoint2D : AnchoredJoint2D
    {
        internal override AJoint Create(ABody a, ABody b) => new AWeld(a, b, Physics2D.ToA(anchor), Physics2D.ToA(connectedAnchor), false);
    }

    public class Effector2D : Behaviour
    {
    }

    public class SurfaceEffector2D : Effector2D
    {
        public float speed { get; set; }
    }
}
