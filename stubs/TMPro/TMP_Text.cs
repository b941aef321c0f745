// Stand-in for TextMesh Pro's UI text: the text, size and colour are kept; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
