// Stand-in for the game engine's ScrollRect: moves its content inside the view when dragged or when its
// scrollbars or normalised position change, clamped to the content's edges, and keeps the scrollbars in step.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Scrollbar m_HorizontalScrollbar;
        private Scrollbar m_VerticalScrollbar;
        private bool m_Dragging;
        private Vector2 m_PointerStart;
        private Vector3 m_ContentStart;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// This is only stored, because this stub handles no scroll-wheel events; Unity's
        /// ScrollRect scrolls by this amount when they arrive.
        /// </summary>
        public float scrollSensitivity { get; set; } = 1f;

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set { Listen(false); m_HorizontalScrollbar = value; Listen(isActiveAndEnabled); }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { Listen(false); m_VerticalScrollbar = value; Listen(isActiveAndEnabled); }
        }

        // 0 shows the content's left edge, 1 its right edge.
        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        private RectTransform ViewRect
        {
            get { return viewport != null ? viewport : transform as RectTransform; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Listen(true);
        }

        protected override void OnDisable()
        {
            Listen(false);
            base.OnDisable();
        }

        // While enabled, moving a scrollbar scrolls the content.
        private void Listen(bool on)
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(OnHorizontalScrollbar);
                if (on)
                {
                    m_HorizontalScrollbar.onValueChanged.AddListener(OnHorizontalScrollbar);
                }
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(OnVerticalScrollbar);
                if (on)
                {
                    m_VerticalScrollbar.onValueChanged.AddListener(OnVerticalScrollbar);
                }
            }
        }

        private void OnHorizontalScrollbar(float value)
        {
            SetNormalized(value, 0);
        }

        private void OnVerticalScrollbar(float value)
        {
            SetNormalized(value, 1);
        }

        // The view's rectangle and the content's bounds, both in the view's local space.
        private void GetBounds(out Rect view, out Rect bounds)
        {
            RectTransform viewRect = ViewRect;
            view = viewRect.rect;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector2 p = viewRect.InverseTransformPoint(corner);
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
            }
            bounds = new Rect(min, max - min);
        }

        private float GetNormalized(int axis)
        {
            if (content == null || ViewRect == null)
            {
                return 0f;
            }
            GetBounds(out Rect view, out Rect bounds);
            float hidden = bounds.size[axis] - view.size[axis];
            if (hidden <= 0f)
            {
                return view.min[axis] > bounds.min[axis] ? 1f : 0f;
            }
            return (view.min[axis] - bounds.min[axis]) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null || ViewRect == null)
            {
                return;
            }
            GetBounds(out Rect view, out Rect bounds);
            float hidden = bounds.size[axis] - view.size[axis];
            if (hidden <= 0f)
            {
                return;
            }
            float offset = view.min[axis] - Mathf.Clamp01(value) * hidden - bounds.min[axis];
            if (Mathf.Abs(offset) > 0.001f)
            {
                Move(axis == 0 ? new Vector2(offset, 0f) : new Vector2(0f, offset));
            }
        }

        private void Move(Vector2 viewDelta)
        {
            content.position += ViewRect.TransformVector(viewDelta);
        }

        // Keeps the content covering the view; content smaller than the view sits at its pivot.
        private void Clamp()
        {
            GetBounds(out Rect view, out Rect bounds);
            Vector2 offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (bounds.size[axis] <= view.size[axis])
                {
                    offset[axis] = view.min[axis] - bounds.min[axis] + (view.size[axis] - bounds.size[axis]) * content.pivot[axis];
                }
                else if (bounds.min[axis] > view.min[axis])
                {
                    offset[axis] = view.min[axis] - bounds.min[axis];
                }
                else if (bounds.max[axis] < view.max[axis])
                {
                    offset[axis] = view.max[axis] - bounds.max[axis];
                }
            }
            if (offset != Vector2.zero)
            {
                Move(offset);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Any pointer button starts a drag here; Unity's ScrollRect drags only with the left
            // button.
            if (!IsActive() || content == null || ViewRect == null)
            {
                return;
            }
            m_Dragging = CanvasPoint.ToLocal(ViewRect, eventData.position, out m_PointerStart);
            m_ContentStart = content.position;
        }

        // The content follows the pointer from where the drag began.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive() || !CanvasPoint.ToLocal(ViewRect, eventData.position, out Vector2 local))
            {
                return;
            }
            Vector2 delta = local - m_PointerStart;
            if (!horizontal)
            {
                delta.x = 0f;
            }
            if (!vertical)
            {
                delta.y = 0f;
            }
            content.position = m_ContentStart + ViewRect.TransformVector(delta);
            // The content stops at its edges at once and halts when the drag ends; Unity's default
            // Elastic movement lets it overshoot and spring back, and its inertia carries it on
            // after release.
            Clamp();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_Dragging = false;
        }

        // The scrollbars show how much of the content is in view and where.
        protected virtual void LateUpdate()
        {
            if (content == null || ViewRect == null)
            {
                return;
            }
            GetBounds(out Rect view, out Rect bounds);
            UpdateScrollbar(m_HorizontalScrollbar, 0, view, bounds);
            UpdateScrollbar(m_VerticalScrollbar, 1, view, bounds);
        }

        private void UpdateScrollbar(Scrollbar bar, int axis, Rect view, Rect bounds)
        {
            if (bar == null)
            {
                return;
            }
            bar.size = bounds.size[axis] > 0f ? Mathf.Clamp01(view.size[axis] / bounds.size[axis]) : 1f;
            bar.value = GetNormalized(axis);
        }
    }
}
