// Stand-in for the game engine's GraphicRaycaster: hits the graphics of its canvas under a pointer position.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        // eventData.position is in the root canvas's pixel space (see CanvasPoint). A graphic is hit when
        // it belongs to this raycaster's canvas (its nearest canvas), is active and enabled, has
        // raycastTarget, is not under a CanvasGroup that stops raycasts, and its rectangle holds the
        // point. Hits are appended front-most first: later in the hierarchy draws on top.
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled || !IsActive())
            {
                return;
            }
            Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
            var hits = new List<RaycastResult>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic g = graphics[depth];
                if (!g.isActiveAndEnabled || !g.raycastTarget || g.canvas != canvas || g.rectTransform == null)
                {
                    continue;
                }
                if (!CanvasPoint.ToLocal(g.rectTransform, eventData.position, out Vector2 local, out _))
                {
                    continue;
                }
                if (!g.rectTransform.rect.Contains(local) || !CanvasGroup.Allows(g, true))
                {
                    continue;
                }
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    depth = depth
                });
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            resultAppendList.AddRange(hits);
        }
    }
}
