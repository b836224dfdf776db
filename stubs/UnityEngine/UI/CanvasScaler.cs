// Stand-in for Unity's engine (UnityEngine.UI): CanvasScaler, works out its Canvas's scale factor from the screen size each frame as Unity's does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96f;
        [SerializeField] protected float m_DefaultSpriteDPI = 96f;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        /// <summary>
        /// The stub has no OnDisable, so a disabled scaler leaves its last scale factor and pixels
        /// per unit on the canvas, while Unity resets them to 1 and 100.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            if (canvas.renderMode == RenderMode.WorldSpace)
            {
                // This stub always uses 1 here, while Unity uses the scaler's dynamicPixelsPerUnit
                // setting, which this stub does not have.
                canvas.scaleFactor = 1f;
                canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
                return;
            }
            float factor;
            float ppu = m_ReferencePixelsPerUnit;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    factor = ScreenSizeFactor();
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    float dpi = Screen.dpi;
                    float currentDpi = dpi == 0f ? m_FallbackScreenDPI : dpi;
                    float targetDpi = 1f;
                    switch (m_PhysicalUnit)
                    {
                        case Unit.Centimeters: targetDpi = 2.54f; break;
                        case Unit.Millimeters: targetDpi = 25.4f; break;
                        case Unit.Inches: targetDpi = 1f; break;
                        case Unit.Points: targetDpi = 72f; break;
                        case Unit.Picas: targetDpi = 6f; break;
                    }
                    factor = currentDpi / targetDpi;
                    ppu = m_ReferencePixelsPerUnit * targetDpi / m_DefaultSpriteDPI;
                    break;
                default:
                    factor = m_ScaleFactor;
                    break;
            }
            canvas.scaleFactor = factor;
            canvas.referencePixelsPerUnit = ppu;
        }

        private float ScreenSizeFactor()
        {
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            // This guard is the stub's own: a zero or negative reference or screen size gives a
            // factor of 1, while Unity divides without checking.
            if (m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f || screenSize.x <= 0f || screenSize.y <= 0f) return 1f;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                default:
                    float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2f);
                    float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2f);
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    return Mathf.Pow(2f, logWeightedAverage);
            }
        }
    }
}
