// Stand-in for the game engine's textures and sprites: CPU pixel buffers, PNG/JPEG through StbImageSharp, PNG out through StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using StbImageSharp;
using StbImageWriteSharp;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        BGRA32 = 14,
        RGBAFloat = 20
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public class Texture : Object
    {
        private static readonly Dictionary<IntPtr, WeakReference<Texture>> s_ByPointer = new Dictionary<IntPtr, WeakReference<Texture>>();
        private static long s_NextPointer = 0x10000;

        private IntPtr m_NativePtr;
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // A stable handle for this texture, standing in for the graphics device's texture pointer.
        public IntPtr GetNativeTexturePtr()
        {
            lock (s_ByPointer)
            {
                if (m_NativePtr == IntPtr.Zero)
                {
                    SetNativePtr(new IntPtr(s_NextPointer += 0x100));
                }
                return m_NativePtr;
            }
        }

        internal void SetNativePtr(IntPtr ptr)
        {
            lock (s_ByPointer)
            {
                m_NativePtr = ptr;
                s_ByPointer[ptr] = new WeakReference<Texture>(this);
            }
        }

        // Stand-in only: the texture a handle from GetNativeTexturePtr belongs to (null if none).
        public static Texture FromNativePtr(IntPtr ptr)
        {
            lock (s_ByPointer)
            {
                return s_ByPointer.TryGetValue(ptr, out WeakReference<Texture> w) && w.TryGetTarget(out Texture t) ? t : null;
            }
        }

        internal override Object CloneObject()
        {
            Texture copy = (Texture)base.CloneObject();
            copy.m_NativePtr = IntPtr.Zero;
            return copy;
        }
    }

    public class Texture2D : Texture
    {
        // Rows from the bottom up, as the engine stores them.
        internal Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// mipChain and linear are ignored, so this stub keeps no mip levels and no colour-space
        /// setting, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            format = textureFormat;
            m_Pixels = new Color32[m_Width * m_Height];
            if (textureFormat == TextureFormat.RGB24)
            {
                Fill(new Color32(0, 0, 0, 255));
            }
        }

        public TextureFormat format { get; private set; }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            Texture2D t = new Texture2D(width, height, format, mipChain, linear);
            t.SetNativePtr(nativeTex);
            return t;
        }

        private void Fill(Color32 c)
        {
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = c;
            }
        }

        public bool Reinitialize(int width, int height)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Pixels = new Color32[m_Width * m_Height];
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return m_Pixels[y * m_Width + x];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f;
            float y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x);
            int y0 = (int)Math.Floor(y);
            float fx = x - x0;
            float fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        /// <summary>
        /// The Apply overloads do nothing here, because reads come straight from the pixel buffer;
        /// Unity uploads the changes to the GPU and, when asked, rebuilds the mipmaps.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// makeNoLongerReadable is ignored, so the pixels stay readable, whereas Unity then
        /// discards its CPU copy of them.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        private int BytesPerPixel
        {
            get
            {
                switch (format)
                {
                    case TextureFormat.Alpha8: return 1;
                    case TextureFormat.ARGB4444:
                    case TextureFormat.RGB565: return 2;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.RGBAFloat: return 16;
                    default: return 4;
                }
            }
        }

        // Raw data of the top mip level in this texture's format, rows from the bottom up.
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < m_Pixels.Length * bpp)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.Alpha8: m_Pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.RGB24: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    default: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct
        {
            LoadRawTextureData(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data.m_Items)).ToArray());
        }

        // Copies from the active render target (RenderTexture.active) into this texture.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            // With no active render target this stub copies nothing, while Unity reads from the
            // screen instead; recalculateMipMaps is ignored.
            if (rt == null)
            {
                return;
            }
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    if (sx >= 0 && sy >= 0 && sx < rt.m_Width && sy < rt.m_Height)
                    {
                        SetPixel(destX + x, destY + y, rt.m_Pixels[sy * rt.m_Width + sx]);
                    }
                }
            }
        }

        // Decodes a PNG or JPEG into this texture, which takes the image's size.
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        /// <summary>
        /// markNonReadable is ignored here; Unity drops the CPU copy of the pixels when it is true.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // The engine shows an unreadable image as its small red-question-mark texture.
                Reinitialize(8, 8);
                Fill(new Color32(255, 0, 0, 255));
                return false;
            }
            m_Width = image.Width;
            m_Height = image.Height;
            format = TextureFormat.RGBA32;
            m_Pixels = new Color32[m_Width * m_Height];
            byte[] d = image.Data;
            for (int y = 0; y < m_Height; y++)
            {
                int srcRow = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    int o = srcRow + x * 4;
                    m_Pixels[y * m_Width + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
            {
                int dstRow = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    int o = dstRow + x * 4;
                    rgba[o] = c.r;
                    rgba[o + 1] = c.g;
                    rgba[o + 2] = c.b;
                    rgba[o + 3] = c.a;
                }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new ImageWriter().WritePng(rgba, m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        internal override Object CloneObject()
        {
            Texture2D copy = (Texture2D)base.CloneObject();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        private Sprite()
        {
        }

        /// <summary>
        /// The pivot is not kept by this stub, unlike Unity's Sprite, which exposes it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator
    {
        None = 0,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] m_Items;

        /// <summary>
        /// Any allocator is accepted and ignored here, Allocator.None included; Unity's NativeArray
        /// constructor throws for Allocator.None.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator)
        {
            m_Items = (T[])array.Clone();
        }

        public NativeArray(int length, Allocator allocator)
        {
            m_Items = new T[length];
        }

        public int Length
        {
            get { return m_Items?.Length ?? 0; }
        }

        public T this[int index]
        {
            get { return m_Items[index]; }
            set { m_Items[index] = value; }
        }

        public T[] ToArray()
        {
            return (T[])m_Items.Clone();
        }

        public void Dispose()
        {
            m_Items = null;
        }
    }
}
