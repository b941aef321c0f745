// Stand-in for the game engine's layout components. Layout is not computed: RectTransforms keep the
// positions and sizes that are set on them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Nothing to rebuild: no layout group arranges its children in this stand-in.
        }
    }
}
