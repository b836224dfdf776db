// Stand-in for Unity's engine (UnityEngine): 3D rigidbodies moved by plain integration on the fixed step, trigger and collision-enter messages of box and sphere colliders, joints that keep values, and the Physics settings (2D: Physics2D.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public static class Physics
    {
        private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// The bounce threshold and solver iteration count are only stored, and nothing here reads
        /// them; Unity's solver uses both.
        /// </summary>
        private static float s_BounceThreshold = 2f;
        private static float s_SleepThreshold = 0.005f;
        private static int s_DefaultSolverIterations = 6;

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }
        public static float bounceThreshold { get { return s_BounceThreshold; } set { s_BounceThreshold = value; } }
        public static float sleepThreshold { get { return s_SleepThreshold; } set { s_SleepThreshold = value; } }
        public static int defaultSolverIterations { get { return s_DefaultSolverIterations; } set { s_DefaultSolverIterations = value; } }

        internal static readonly List<Rigidbody> _bodies = new List<Rigidbody>();
        internal static readonly List<Collider> _colliders = new List<Collider>();
        private static readonly HashSet<(Collider, Collider)> _overlaps = new HashSet<(Collider, Collider)>();

        // After the FixedUpdates: bodies move, then pairs with a body that came to overlap raise enter (trigger or collision), stay and exit.
        internal static void Step(float dt)
        {
            _bodies.RemoveAll(b => b._destroyed);
            _colliders.RemoveAll(c => c._destroyed);
            if (_bodies.Count == 0) { _overlaps.Clear(); return; }
            foreach (Rigidbody body in _bodies.ToArray())
                if (body.gameObject.activeInHierarchy && !body.isKinematic) body.Step(dt);

            List<Collider> live = _colliders.FindAll(c => c.enabled && c.gameObject.activeInHierarchy);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // Pairs of two kinematic bodies still get messages here; Unity sends collision
                    // messages only when at least one body is non-kinematic.
                    if ((ra == null && rb == null) || ra == rb || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (_overlaps.Contains((a, b)))
                    {
                        if (trigger) Send(a, b, "OnTriggerStay", b, a);
                    }
                    else if (trigger)
                        Send(a, b, "OnTriggerEnter", b, a);
                    else
                    {
                        Collision ca = Hit(a, b, ra, rb), cb = Hit(b, a, rb, ra);
                        Send(a, b, "OnCollisionEnter", ca, cb);
                    }
                }
            foreach ((Collider, Collider) pair in _overlaps)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2 && (pair.Item1.isTrigger || pair.Item2.isTrigger))
                    Send(pair.Item1, pair.Item2, "OnTriggerExit", pair.Item2, pair.Item1);
            _overlaps.Clear();
            _overlaps.UnionWith(now);
        }

        static void Send(Collider a, Collider b, string message, object toA, object toB)
        {
            EngineLoop.SendMessageTo(a.gameObject, message, toA);
            if (b) EngineLoop.SendMessageTo(b.gameObject, message, toB);
        }

        // What self's object is told of other; self's body bounces off along the contact normal.
        static Collision Hit(Collider self, Collider other, Rigidbody selfBody, Rigidbody otherBody)
        {
            Collision c = new Collision { m_Rigidbody = otherBody, m_Collider = other };
            c.m_RelativeVelocity = (selfBody != null ? selfBody.velocity : Vector3.zero) - (otherBody != null ? otherBody.velocity : Vector3.zero);
            if (selfBody == null) return c;
            Vector3 n = (self.Center - other.Closest(self.Center)).normalized;
            if (n == Vector3.zero) n = (self.Center - other.Center).normalized;
            float d = Vector3.Dot(selfBody.velocity, n);
            // The velocity into the other collider is mirrored, a full bounce that ignores mass
            // and leaves the colliders overlapping. Unity's solver pushes them apart, and with the
            // default material (bounciness 0) they do not bounce.
            if (d < 0f) selfBody.velocity -= 2f * d * n;
            return c;
        }

        static bool Overlap(Collider a, Collider b)
        {
            SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
            if (sa != null && sb != null) return (sa.Center - sb.Center).magnitude <= sa.Radius + sb.Radius;
            if (sa != null || sb != null) return ((sa != null ? b : a).Closest((sa ?? sb).Center) - (sa ?? sb).Center).magnitude <= (sa ?? sb).Radius;
            Vector3 ea = a.Extents, eb = b.Extents, d = a.Center - b.Center;
            return Mathf.Abs(d.x) <= ea.x + eb.x && Mathf.Abs(d.y) <= ea.y + eb.y && Mathf.Abs(d.z) <= ea.z + eb.z;
        }
    }

    // Forces change the velocity at once (as over one fixed step for Force and Acceleration).
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private Vector3 m_Velocity;
        [SerializeField] private Vector3 m_AngularVelocity;
        [SerializeField] private float m_Drag;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;

        public Rigidbody() { Physics._bodies.Add(this); }

        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        // The body's place is its transform's.
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        // Asleep while its mass-normalized kinetic energy is under Physics.sleepThreshold.
        public bool IsSleeping()
        {
            return 0.5f * (m_Velocity.sqrMagnitude + m_AngularVelocity.sqrMagnitude) < Physics.sleepThreshold;
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Velocity += force / m_Mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: m_Velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }

        // Semi-implicit Euler with linear damping.
        internal void Step(float dt)
        {
            // Only the position moves. angularVelocity never turns the transform, while Unity
            // rotates the body by it.
            if (m_UseGravity) m_Velocity += Physics.gravity * dt;
            m_Velocity *= 1f / (1f + dt * m_Drag);
            transform.position += m_Velocity * dt;
        }
    }

    // Placed by its transform's position and scale (no rotation): a box as an axis-aligned box, a sphere as a sphere.
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector3 m_Center;

        public Collider() { Physics._colliders.Add(this); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal Vector3 Center { get { return transform.TransformPoint(m_Center); } }
        internal virtual Vector3 Extents { get { return Vector3.zero; } }

        internal Vector3 Closest(Vector3 p)
        {
            Vector3 c = Center, e = Extents;
            return new Vector3(Mathf.Clamp(p.x, c.x - e.x, c.x + e.x), Mathf.Clamp(p.y, c.y - e.y, c.y + e.y), Mathf.Clamp(p.z, c.z - e.z, c.z + e.z));
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Vector3 Extents
        {
            get { Vector3 s = transform.lossyScale; return new Vector3(Mathf.Abs(s.x) * m_Size.x, Mathf.Abs(s.y) * m_Size.y, Mathf.Abs(s.z) * m_Size.z) * 0.5f; }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal float Radius { get { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
    }

    public class Collision
    {
        internal Rigidbody m_Rigidbody;
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;

        public Collision() { }

        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Transform transform { get { return m_Rigidbody != null ? m_Rigidbody.transform : (m_Collider != null ? m_Collider.transform : null); } }
        public GameObject gameObject { get { return m_Rigidbody != null ? m_Rigidbody.gameObject : (m_Collider != null ? m_Collider.gameObject : null); } }
    }

    [Serializable]
    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public class Joint : Component
    {
    }

    public class HingeJoint : Joint
    {
        [SerializeField] private JointSpring m_Spring;
        [SerializeField] private bool m_UseSpring;
        [SerializeField] private bool m_UseLimits;

        public JointSpring spring { get { return m_Spring; } set { m_Spring = value; } }
        public bool useSpring { get { return m_UseSpring; } set { m_UseSpring = value; } }
        public bool useLimits { get { return m_UseLimits; } set { m_UseLimits = value; } }
    }

    public class WindZone : Component
    {
        [SerializeField] private float m_Radius = 20f;
        [SerializeField] private float m_WindMain = 1f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float windMain { get { return m_WindMain; } set { m_WindMain = value; } }
    }
}
