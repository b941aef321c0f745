// Stand-in for the game engine's event data: BaseEventData, PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }

        public virtual void Reset()
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        // In the pixel space of the canvas being raycast: (0,0) at the bottom-left corner of the
        // root canvas's rectangle, one unit per canvas unit (see GraphicRaycaster).
        public Vector2 position { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public int depth;
    }
}
