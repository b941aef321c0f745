// Stand-in for the uWindowCapture desktop capture library: the component that shows one display or window, the ray cast onto it, and the (memberless) texture manager type.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace uWindowCapture
{
    public struct RayCastResult
    {
        public bool hit;
        public Vector2 desktopCoord;
    }

    public class UwcWindowTexture : MonoBehaviour
    {
        private static readonly List<UwcWindowTexture> enabledTextures = new List<UwcWindowTexture>();

        public WindowTextureType type = WindowTextureType.Window;
        public int desktopIndex = 0;
        public string partialWindowTitle = "";
        public CaptureMode captureMode = CaptureMode.WindowsGraphicsCapture;
        public bool drawCursor = true;
        public bool DoCapture = true;
        public UnityEvent<UwcWindow, UwcWindow> onWindowChanged = new UnityEvent<UwcWindow, UwcWindow>();

        private UwcWindow target;

        public UwcWindow window
        {
            get { return target; }
            set
            {
                if (value == target)
                {
                    return;
                }
                UwcWindow old = target;
                target = value;
                onWindowChanged.Invoke(value, old);
            }
        }

        private void OnEnable()
        {
            enabledTextures.Add(this);
        }

        private void OnDisable()
        {
            enabledTextures.Remove(this);
        }

        // Without a window, the target is looked up from type with desktopIndex or partialWindowTitle.
        private void Update()
        {
            if (window != null)
            {
                return;
            }
            if (type == WindowTextureType.Desktop)
            {
                window = UwcManager.FindDesktop(desktopIndex);
            }
            else if (!string.IsNullOrEmpty(partialWindowTitle))
            {
                window = UwcManager.Find(partialWindowTitle, true);
            }
        }

        public void RequestCapture()
        {
            if (DoCapture && window != null)
            {
                window.RequestCapture(CapturePriority.High);
            }
        }

        // The ray meets the nearest enabled window texture on the mask's layers: its RectTransform's rect, or
        // without one the unit quad centred on its transform, in the local XY plane. The hit point maps to the
        // window's desktop pixel, with the top of the rect at the window's top edge.
        public static RayCastResult RayCast(Vector3 from, Vector3 dir, float distance, LayerMask layerMask)
        {
            RayCastResult result = new RayCastResult();
            float nearest = float.MaxValue;
            foreach (UwcWindowTexture texture in enabledTextures)
            {
                UwcWindow w = texture.window;
                if (w == null || (layerMask.value & (1 << texture.gameObject.layer)) == 0)
                {
                    continue;
                }
                Transform t = texture.transform;
                Vector3 normal = t.forward;
                float facing = Vector3.Dot(dir, normal);
                if (Mathf.Abs(facing) < 1e-6f)
                {
                    continue;
                }
                float along = Vector3.Dot(t.position - from, normal) / facing;
                if (along < 0f || along > distance || along >= nearest)
                {
                    continue;
                }
                Vector3 local = t.InverseTransformPoint(from + dir * along);
                Rect rect = t is RectTransform rt ? rt.rect : new Rect(-0.5f, -0.5f, 1f, 1f);
                float u = (local.x - rect.xMin) / rect.width;
                float v = (local.y - rect.yMin) / rect.height;
                if (u < 0f || u > 1f || v < 0f || v > 1f)
                {
                    continue;
                }
                nearest = along;
                result.hit = true;
                result.desktopCoord = new Vector2(w.x + u * w.width, w.y + (1f - v) * w.height);
            }
            return result;
        }
    }

    public class UwcWindowTextureManager : MonoBehaviour
    {
    }
}
