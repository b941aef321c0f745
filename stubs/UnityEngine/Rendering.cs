// Stand-in for the game engine's renderer side: cameras, materials, render targets, colliders, gizmos. State is kept; drawing a texture into a render target is done on the CPU.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null when no shader of
        /// that name can be found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    // Properties are those the material was given (by the scene or by SetX); HasProperty answers from them.
    public class Material : Object
    {
        private Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return m_Properties.TryGetValue("_MainTex", out object v) ? v as Texture : null; }
            set { m_Properties["_MainTex"] = value; }
        }

        public bool HasProperty(string name)
        {
            return m_Properties.ContainsKey(name);
        }

        public void SetFloat(string name, float value) { m_Properties[name] = value; }
        public void SetColor(string name, Color value) { m_Properties[name] = value; }
        public void SetVector(string name, Vector4 value) { m_Properties[name] = value; }

        // Stand-in only: the value last set for a property, or null.
        public object GetProperty(string name)
        {
            return m_Properties.TryGetValue(name, out object v) ? v : null;
        }

        internal override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.m_Properties = new Dictionary<string, object>(m_Properties);
            return copy;
        }
    }

    public class RenderTexture : Texture
    {
        internal Color32[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public static RenderTexture active { get; set; }

        internal override Object CloneObject()
        {
            RenderTexture copy = (RenderTexture)base.CloneObject();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        // Draws a 2D texture into the active render target, through GL's pixel matrix.
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            RenderTexture rt = RenderTexture.active;
            Texture2D src = texture as Texture2D;
            if (rt == null || src == null || screenRect.width == 0f || screenRect.height == 0f)
            {
                return;
            }
            Rect m = GL.s_PixelMatrix ?? new Rect(0f, 0f, rt.m_Width, rt.m_Height);
            bool yDown = m.height < 0f;
            for (int py = 0; py < rt.m_Height; py++)
            {
                float my = m.y + (py + 0.5f) / rt.m_Height * m.height;
                float v = (my - screenRect.y) / screenRect.height;
                if (v < 0f || v > 1f)
                {
                    continue;
                }
                if (yDown)
                {
                    v = 1f - v;
                }
                for (int px = 0; px < rt.m_Width; px++)
                {
                    float mx = m.x + (px + 0.5f) / rt.m_Width * m.width;
                    float u = (mx - screenRect.x) / screenRect.width;
                    if (u < 0f || u > 1f)
                    {
                        continue;
                    }
                    Color c = src.filterMode == FilterMode.Point
                        ? src.GetPixel((int)(u * src.m_Width), (int)(v * src.m_Height))
                        : src.GetPixelBilinear(u, v);
                    rt.m_Pixels[py * rt.m_Width + px] = c;
                }
            }
        }
    }

    public static class GL
    {
        // x = left, y = bottom, width = right - left, height = top - bottom.
        internal static Rect? s_PixelMatrix;

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            s_PixelMatrix = new Rect(left, bottom, right - left, top - bottom);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt != null && clearColor)
            {
                Color32 c = backgroundColor;
                for (int i = 0; i < rt.m_Pixels.Length; i++)
                {
                    rt.m_Pixels[i] = c;
                }
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
    }

    public class Renderer : Component
    {
        private Material m_Material;

        public bool enabled { get; set; } = true;

        public Material material
        {
            // The first read creates a material with the Standard shader, and later reads return
            // that same object; Unity instead makes a copy of the shared material on first access.
            get { return m_Material ??= new Material(Shader.Find("Standard")); }
            set { m_Material = value; }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// DrawWireSphere and DrawRay draw nothing in this stub; Unity draws them in the Scene view
        /// when they are called from OnDrawGizmos.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    // A read-back of a texture's pixels; without a graphics device none is ever filled, so it reports an error.
    public struct AsyncGPUReadbackRequest
    {
        internal byte[] m_Data;

        public bool hasError
        {
            get { return m_Data == null; }
        }

        public bool done
        {
            get { return true; }
        }

        public NativeArray<T> GetData<T>(int layer) where T : struct
        {
            T[] items = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, T>(m_Data ?? new byte[0]).ToArray();
            return new NativeArray<T>(items, Allocator.None);
        }
    }
}
