// Stand-in for the game engine's UI graphics (Graphic, Image, RawImage, Text): they keep colour, material,
// sprite, texture and text; nothing is drawn. Active graphics with raycastTarget are hit by GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;
        private Material m_Material;

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        // The engine's shared UI material when none is set.
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material(Shader.Find("UI/Default"));
                }
                return defaultMaterial;
            }
            set { m_Material = value; }
        }

        // No masks or material modifiers change it in this stand-in.
        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The nearest enabled canvas on this object or above it.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }
}
