// Stand-in for Unity's engine (UnityEngine): 3D rigidbodies, colliders, joints, collisions and the Physics settings; nothing in 3D is simulated and no 3D collisions are reported (2D: Physics2D.cs).
using System;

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
        private static float s_BounceThreshold = 2f;
        private static float s_SleepThreshold = 0.005f;
        private static int s_DefaultSolverIterations = 6;

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }
        public static float bounceThreshold { get { return s_BounceThreshold; } set { s_BounceThreshold = value; } }
        public static float sleepThreshold { get { return s_SleepThreshold; } set { s_SleepThreshold = value; } }
        public static int defaultSolverIterations { get { return s_DefaultSolverIterations; } set { s_DefaultSolverIterations = value; } }
    }

    // Forces change the velocity at once (as over one fixed step for Force and Acceleration); positions are not moved.
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private Vector3 m_Velocity;
        [SerializeField] private Vector3 m_AngularVelocity;

        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(1E-07f, value); } }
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
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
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
