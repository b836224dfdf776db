// Stand-in for Unity's engine (UnityEngine): Canvas and RenderMode, keeping the canvas settings; ForceUpdateCanvases rebuilds dirty UI graphics.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        private Camera m_Camera;
        private bool m_OverrideSorting;
        private int m_SortingOrder;
        private string m_SortingLayerName = "Default";
        private float m_ScaleFactor = 1f;
        private float m_ReferencePixelsPerUnit = 100f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

        // Position in the order the live canvases are drawn: by sorting order, then the order they were made in.
        public int renderOrder
        {
            get
            {
                Canvas[] all = FindObjectsOfType<Canvas>();
                System.Array.Sort(all, (a, b) => a.m_SortingOrder != b.m_SortingOrder ? a.m_SortingOrder.CompareTo(b.m_SortingOrder) : b.GetInstanceID().CompareTo(a.GetInstanceID()));
                return System.Array.IndexOf(all, this);
            }
        }

        public bool isRootCanvas
        {
            get
            {
                Transform parent = transform.parent;
                return parent == null || parent.GetComponentInParent<Canvas>() == null;
            }
        }

        public static void ForceUpdateCanvases()
        {
            UnityEngine.UI.Graphic.RebuildDirtyGraphics();
        }
    }
}
