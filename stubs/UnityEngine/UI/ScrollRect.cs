// Stand-in for Unity's engine (UnityEngine.UI): ScrollRect, normalized scroll positions computed from the content and viewport rects and applied by moving the content.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        /// <summary>
        /// This stub only stores and zeroes the velocity and never moves the content by it, while
        /// Unity applies it each frame for inertia.
        /// </summary>
        private Vector2 m_Velocity;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect
        {
            get
            {
                if (m_Viewport != null) return m_Viewport;
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }

        // The view rect in its own space; the content rect placed by its local position and scale
        // (the content is a child of the view, as Unity sets a scroll view up).
        private void GetBounds(out Rect view, out Rect contentRect)
        {
            RectTransform vr = viewRect;
            view = vr != null ? vr.rect : new Rect(0f, 0f, 0f, 0f);
            contentRect = new Rect(0f, 0f, 0f, 0f);
            if (m_Content == null) return;
            Rect r = m_Content.rect;
            Vector3 pos = m_Content.localPosition;
            Vector3 scale = m_Content.localScale;
            // Rotation is ignored here, while Unity projects the content's world corners into the
            // view's space.
            contentRect = new Rect(pos.x + r.x * scale.x, pos.y + r.y * scale.y, r.width * scale.x, r.height * scale.y);
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private float GetNormalizedPosition(int axis)
        {
            Rect view, contentRect;
            GetBounds(out view, out contentRect);
            float contentSize = contentRect.size[axis];
            float viewSize = view.size[axis];
            float viewMin = view.min[axis];
            float contentMin = contentRect.min[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Rect view, contentRect;
            GetBounds(out view, out contentRect);
            float hiddenLength = contentRect.size[axis] - view.size[axis];
            float contentBoundsMinPosition = view.min[axis] - value * hiddenLength;
            float delta = contentBoundsMinPosition - contentRect.min[axis];
            Vector3 localPosition = m_Content.localPosition;
            float newLocalPosition = localPosition[axis] + delta;
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                localPosition[axis] = newLocalPosition;
                m_Content.localPosition = localPosition;
                Vector2 v = m_Velocity;
                v[axis] = 0f;
                m_Velocity = v;
                // The event fires at once in this stub, while Unity notices the moved content in
                // LateUpdate and fires onValueChanged then.
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
