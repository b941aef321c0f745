// Stand-in for the game engine's screen-to-canvas mapping (what its RectTransformUtility does with the event camera).
// A pointer position is in the root canvas's pixel space: (0,0) is the bottom-left corner of the root
// canvas's rectangle and one pixel is one canvas unit. The point is carried into a RectTransform's plane
// along the root canvas's forward axis.
namespace UnityEngine.UI
{
    internal static class CanvasPoint
    {
        public static Canvas RootCanvas(Component c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    return canvas.rootCanvas;
                }
            }
            return null;
        }

        public static bool ToLocal(RectTransform rect, Vector2 position, out Vector2 local, out Vector3 world)
        {
            local = Vector2.zero;
            world = Vector3.zero;
            Canvas root = rect != null ? RootCanvas(rect) : null;
            if (root == null)
            {
                return false;
            }
            Transform rootTransform = root.transform;
            Rect r = root.transform is RectTransform rt ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            Vector3 origin = rootTransform.TransformPoint(new Vector3(r.xMin + position.x, r.yMin + position.y, 0f));
            Vector3 direction = rootTransform.forward;
            Vector3 normal = rect.forward;
            float denominator = Vector3.Dot(normal, direction);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            world = origin + direction * distance;
            local = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool ToLocal(RectTransform rect, Vector2 position, out Vector2 local)
        {
            return ToLocal(rect, position, out local, out Vector3 world);
        }
    }
}
