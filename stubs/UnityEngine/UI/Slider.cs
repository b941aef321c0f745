// Stand-in for the game engine's Slider and Scrollbar: values clamped to their range, onValueChanged raised
// on change, set from the pointer position while dragged; the handle's anchors follow the value.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;
        private RectTransform m_HandleRect;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; Set(m_Value); }
        }

        public float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set { m_HandleRect = value; UpdateVisuals(); }
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            bool changed = v != m_Value;
            m_Value = v;
            // A new range moves the handle even when the value stays.
            UpdateVisuals();
            if (changed)
            {
                onValueChanged.Invoke(v);
            }
        }

        // Left to right: the handle's anchors sit at the normalised value inside its parent.
        private void UpdateVisuals()
        {
            if (m_HandleRect != null)
            {
                float n = normalizedValue;
                m_HandleRect.anchorMin = new Vector2(n, m_HandleRect.anchorMin.y);
                m_HandleRect.anchorMax = new Vector2(n, m_HandleRect.anchorMax.y);
            }
        }

        // The value follows the pointer across the handle's parent rectangle.
        public virtual void OnDrag(PointerEventData eventData)
        {
            // Any pointer button drags here, unlike Unity, whose Slider drags only with the left
            // button. There is also no pointer-down offset, so the value jumps to the pointer,
            // where Unity keeps the grab point when the press lands on the handle.
            if (!IsActive() || !IsInteractable() || m_HandleRect == null)
            {
                return;
            }
            RectTransform area = m_HandleRect.parent as RectTransform;
            if (area == null || area.rect.width <= 0f || !CanvasPoint.ToLocal(area, eventData.position, out Vector2 local))
            {
                return;
            }
            normalizedValue = Mathf.Clamp01((local.x - area.rect.xMin) / area.rect.width);
        }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        private float m_Value;
        private float m_Size = 0.2f;
        private Direction m_Direction;
        private RectTransform m_HandleRect;
        private Vector2 m_Offset;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); }
        }

        public Direction direction
        {
            get { return m_Direction; }
            set { m_Direction = value; UpdateVisuals(); }
        }

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set { m_HandleRect = value; UpdateVisuals(); }
        }

        private int Axis
        {
            get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; }
        }

        private bool Reversed
        {
            get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; }
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp01(input);
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            UpdateVisuals();
            onValueChanged.Invoke(v);
        }

        // The handle covers `size` of its parent, at `value` of the remaining length.
        private void UpdateVisuals()
        {
            if (m_HandleRect == null)
            {
                return;
            }
            Vector2 min = m_HandleRect.anchorMin;
            Vector2 max = m_HandleRect.anchorMax;
            float start = m_Value * (1f - m_Size);
            if (Reversed)
            {
                start = 1f - start - m_Size;
            }
            min[Axis] = start;
            max[Axis] = start + m_Size;
            m_HandleRect.anchorMin = min;
            m_HandleRect.anchorMax = max;
        }

        // A drag that starts on the handle keeps the grab point under the pointer.
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            m_Offset = Vector2.zero;
            // This runs for any button, even when the scrollbar is inactive or not interactable,
            // and it reads the pointer's position when the drag starts. Unity checks for the left
            // button and uses the press position.
            if (m_HandleRect != null && CanvasPoint.ToLocal(m_HandleRect, eventData.position, out Vector2 local) && m_HandleRect.rect.Contains(local))
            {
                m_Offset = local - m_HandleRect.rect.center;
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // Any pointer button drags here, unlike Unity, which drags a Scrollbar only with the
            // left button.
            if (!IsActive() || !IsInteractable() || m_HandleRect == null)
            {
                return;
            }
            RectTransform area = m_HandleRect.parent as RectTransform;
            if (area == null || !CanvasPoint.ToLocal(area, eventData.position, out Vector2 local))
            {
                return;
            }
            Rect r = area.rect;
            float length = Axis == 0 ? r.width : r.height;
            float remaining = length * (1f - m_Size);
            if (remaining <= 0f)
            {
                return;
            }
            // Where the handle's low edge would be, measured from the area's low edge.
            float handleStart = (local - m_Offset)[Axis] - r.min[Axis] - length * m_Size * 0.5f;
            float v = Mathf.Clamp01(handleStart / remaining);
            value = Reversed ? 1f - v : v;
        }
    }
}
