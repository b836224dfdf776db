// Stand-in for Unity's engine (UnityEngine): 2D physics: rigidbodies moved by plain integration on the fixed step, and the trigger messages of box colliders that come to overlap or part.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        private static Vector2 s_Gravity = new Vector2(0f, -9.81f);
        internal static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> _colliders = new List<Collider2D>();
        private static readonly HashSet<(Collider2D, Collider2D)> _overlaps = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        // After the FixedUpdates: every awake body moves by its velocities, then the trigger pairs are brought up to date.
        internal static void Step(float dt)
        {
            _bodies.RemoveAll(b => b._destroyed);
            _colliders.RemoveAll(c => c._destroyed);
            if (_bodies.Count == 0) { _overlaps.Clear(); return; }
            foreach (Rigidbody2D body in _bodies.ToArray())
                if (body.gameObject.activeInHierarchy) body.Step(dt);

            List<Collider2D> live = _colliders.FindAll(c => c.isActiveAndEnabled);
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // Only pairs with a trigger count. Solid pairs pass through each other with no
                    // OnCollisionEnter2D, and OnTriggerStay2D is never sent; Unity sends both.
                    if (!(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || ra == rb || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    if (!_overlaps.Contains((a, b))) Send(a, b, "OnTriggerEnter2D");
                }
            foreach ((Collider2D, Collider2D) pair in _overlaps)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2) Send(pair.Item1, pair.Item2, "OnTriggerExit2D");
            _overlaps.Clear();
            _overlaps.UnionWith(now);
        }

        static void Send(Collider2D a, Collider2D b, string message)
        {
            EngineLoop.SendMessageTo(a.gameObject, message, b);
            if (b) EngineLoop.SendMessageTo(b.gameObject, message, a);
        }

        // Separating axes of two boxes placed by their transforms (position, rotation, scale).
        static bool Overlap(Collider2D a, Collider2D b)
        {
            Vector2[] ca = a.Corners(), cb = b.Corners();
            foreach (Vector2[] c in new[] { ca, cb })
                for (int e = 0; e < 2; e++)
                {
                    Vector2 edge = c[e + 1] - c[e];
                    Vector2 axis = new Vector2(-edge.y, edge.x);
                    float minA, maxA, minB, maxB;
                    Project(ca, axis, out minA, out maxA);
                    Project(cb, axis, out minB, out maxB);
                    if (maxA < minB || maxB < minA) return false;
                }
            return true;
        }

        static void Project(Vector2[] corners, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 c in corners)
            {
                float d = Vector2.Dot(c, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_AngularVelocity;
        [SerializeField] private float m_Rotation;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private float m_GravityScale = 1f;
        private float? m_MoveRotation;

        public Rigidbody2D() { Physics2D._bodies.Add(this); }

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        // Asleep while slower than Unity's default 2D sleep tolerances (0.01 units/s, 2 degrees/s).
        public bool IsSleeping()
        {
            // The body counts as asleep the moment it is under these tolerances. Unity also waits
            // Physics2D.timeToSleep (0.5 s by default) before it sleeps.
            return m_Velocity.magnitude < 0.01f && Mathf.Abs(m_AngularVelocity) < 2f;
        }

        // Degrees a second about z.
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        // Degrees about z, not wrapped.
        public float rotation { get { return m_Rotation; } set { m_Rotation = value; Place(); } }

        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }

        // Reached at the next fixed step.
        public void MoveRotation(float angle) { m_MoveRotation = angle; }

        // Semi-implicit Euler with Box2D's damping, as Unity's 2D engine steps a dynamic body.
        internal void Step(float dt)
        {
            m_Velocity += Physics2D.gravity * m_GravityScale * dt;
            m_Velocity *= 1f / (1f + dt * m_Drag);
            m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + m_Velocity.x * dt, p.y + m_Velocity.y * dt, p.z);
            if (m_MoveRotation.HasValue)
            {
                m_Rotation = m_MoveRotation.Value;
                m_MoveRotation = null;
            }
            else
                m_Rotation += m_AngularVelocity * dt;
            Place();
        }

        void Place()
        {
            Vector3 euler = transform.eulerAngles;
            transform.eulerAngles = new Vector3(euler.x, euler.y, m_Rotation);
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        public Collider2D() { Physics2D._colliders.Add(this); }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal virtual Vector2[] Corners()
        {
            return new Vector2[] { transform.TransformPoint(m_Offset), transform.TransformPoint(m_Offset), transform.TransformPoint(m_Offset) };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Vector2[] Corners()
        {
            Vector2 h = m_Size * 0.5f;
            Vector2[] c = new Vector2[4];
            int i = 0;
            foreach (Vector2 d in new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) })
                c[i++] = transform.TransformPoint(offset + d);
            return c;
        }
    }

    /// <summary>
    /// Holds nothing here; Unity's Collision2D carries the other collider, its rigidbody and the
    /// contact points.
    /// </summary>
    public class Collision2D
    {
    }
}
