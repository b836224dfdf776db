// Stand-in for Unity's engine (UnityEngine): Renderer and its kinds (MeshRenderer, SpriteRenderer, SpriteMask, TrailRenderer), keeping materials, sorting and their settings (nothing is drawn).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private Material[] m_Instances;
        [NonSerialized] private int m_InstancesOwner;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// Here a renderer counts as visible whenever it is enabled and its GameObject is active,
        /// unlike Unity, where isVisible is true only while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value ?? "Default"; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
                m_Instances = null;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Instances = null;
            }
        }

        // The first read makes this renderer its own copies of the shared materials, as Unity does.
        public Material material
        {
            get
            {
                Material[] instances = Instances();
                return instances.Length > 0 ? instances[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return (Material[])Instances().Clone(); }
            set { sharedMaterials = value; }
        }

        private Material[] Instances()
        {
            if (m_Instances == null || m_Instances.Length != m_Materials.Length || m_InstancesOwner != GetInstanceID())
            {
                m_InstancesOwner = GetInstanceID();
                m_Instances = new Material[m_Materials.Length];
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    Material shared = m_Materials[i];
                    if (shared == null) continue;
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    m_Instances[i] = copy;
                }
                m_Materials = (Material[])m_Instances.Clone();
            }
            return m_Instances;
        }

        public virtual Bounds bounds
        {
            // The base bounds here always have zero size at the transform's position, unlike
            // Unity, which gives the world-space box around what the renderer draws.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                if (value != null) m_Size = value.bounds.size;
            }
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                // Only the sprite's local box, the transform's local scale and its world position
                // are used, so rotation and any parent's scale are left out; Unity's bounds are
                // the world-space box of the fully transformed sprite.
                Bounds local = m_Sprite.bounds;
                Vector3 scale = transform.localScale;
                Vector3 center = transform.position + Vector3.Scale(local.center, scale);
                Vector3 size = Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
                return new Bounds(center, size);
            }
        }
    }

    public sealed class SpriteMask : Renderer
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] private float m_Time = 5f;

        public float time { get { return m_Time; } set { m_Time = value; } }
    }
}
