// Stand-in for Unity's engine (UnityEngine.UI): Graphic and MaskableGraphic, a UI element's colour, material and mesh (built by OnPopulateMesh and the IMeshModifiers when canvases update).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    [DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>(ReferenceEqualityComparer.Instance);
        private static Material s_DefaultUI;
        private static Texture2D s_WhiteTexture;
        private static Mesh s_Mesh;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [System.NonSerialized] private CanvasRenderer m_CanvasRenderer;
        [System.NonSerialized] private Coroutine m_Fade;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                {
                    s_DefaultUI = new Material(Shader.Find("UI/Default"));
                    s_DefaultUI.name = "Default UI Material";
                }
                return s_DefaultUI;
            }
        }

        protected static Texture2D s_WhiteTex
        {
            get
            {
                if (s_WhiteTexture == null) s_WhiteTexture = Texture2D.whiteTexture;
                return s_WhiteTexture;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value && m_Color.Equals(value)) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Material materialForRendering { get { return material; } }

        public virtual Texture mainTexture { get { return s_WhiteTex; } }

        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        // The mesh every graphic is built in before its CanvasRenderer takes a copy.
        protected static Mesh workerMesh
        {
            get
            {
                if (s_Mesh == null)
                {
                    s_Mesh = new Mesh();
                    s_Mesh.name = "Shared UI Mesh";
                }
                return s_Mesh;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// This is empty in the stub, while Unity marks the layout for rebuild through
        /// LayoutRebuilder.
        /// </summary>
        public virtual void SetLayoutDirty() { }

        public virtual void SetVerticesDirty()
        {
            s_Dirty.Add(this);
        }

        public virtual void SetMaterialDirty()
        {
            s_Dirty.Add(this);
        }

        internal static void RebuildDirtyGraphics()
        {
            Graphic[] pending = new Graphic[s_Dirty.Count];
            s_Dirty.CopyTo(pending);
            s_Dirty.Clear();
            foreach (Graphic g in pending)
            {
                if (g != null && g.IsActive()) g.Rebuild();
            }
        }

        /// <summary>
        /// This stub always redoes both the mesh and the material, whichever was marked dirty,
        /// while Unity keeps the two dirty flags apart and updates only the dirty part.
        /// </summary>
        public virtual void Rebuild()
        {
            UpdateGeometry();
            UpdateMaterial();
        }

        protected virtual void UpdateGeometry()
        {
            VertexHelper vh = new VertexHelper();
            // This stub always builds the mesh, while Unity clears it instead when the rect has a
            // negative width or height.
            OnPopulateMesh(vh);
            foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
            {
                Behaviour behaviour = modifier as Behaviour;
                if (behaviour == null || behaviour.enabled) modifier.ModifyMesh(vh);
            }
            vh.FillMesh(workerMesh);
            canvasRenderer.SetMesh(workerMesh);
        }

        protected virtual void UpdateMaterial()
        {
            canvasRenderer.SetMaterial(materialForRendering, 0);
            canvasRenderer.SetTexture(mainTexture);
        }

        // A quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// This stub always returns the plain rect, while Unity snaps it to whole pixels on a
        /// pixel-perfect canvas that is not in world space.
        /// </summary>
        public Rect GetPixelAdjustedRect()
        {
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
        }

        public virtual void SetNativeSize() { }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            Color from = canvasRenderer.GetColor();
            if (!useAlpha) targetColor.a = from.a;
            StartFade(from, targetColor, duration, ignoreTimeScale);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color from = canvasRenderer.GetColor();
            Color to = from;
            to.a = alpha;
            StartFade(from, to, duration, ignoreTimeScale);
        }

        private void StartFade(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            if (m_Fade != null)
            {
                StopCoroutine(m_Fade);
                m_Fade = null;
            }
            if (duration <= 0f || !IsActive())
            {
                canvasRenderer.SetColor(to);
                return;
            }
            m_Fade = StartCoroutine(Fade(from, to, duration, ignoreTimeScale));
        }

        private IEnumerator Fade(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            while (true)
            {
                float elapsed = (ignoreTimeScale ? Time.unscaledTime : Time.time) - start;
                float t = Mathf.Clamp01(elapsed / duration);
                canvasRenderer.SetColor(Color.Lerp(from, to, t));
                if (t >= 1f) break;
                yield return null;
            }
            m_Fade = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            // This stub leaves the CanvasRenderer's mesh in place, while Unity also clears the
            // renderer on disable, so the graphic stops drawing.
            s_Dirty.Remove(this);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            s_Dirty.Remove(this);
            base.OnDestroy();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
