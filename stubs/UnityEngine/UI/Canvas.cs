// Stand-in for the game engine's Canvas and CanvasGroup: they keep the state the UI code sets; nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }

        // The canvas nearest the top of the hierarchy, or this one.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }
    }

    // Read by Selectable (interactable) and the graphic raycaster (blocksRaycasts) for everything below it.
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // False if an enabled group on the component's object or above it turns the flag off.
        internal static bool Allows(Component c, bool raycasts)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !(raycasts ? g.blocksRaycasts : g.interactable))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
