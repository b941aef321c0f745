/*
 * Keeps the window-settings menu overlay matched to the window it configures and hides the menu
 * when an overlay is grabbed. Each frame it reads the current parent overlay from Overlay_Manager.
 * It then sets the menu's width to 65% of the parent's, copies whether the parent can curve, and
 * scales the curve radius to suit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class AssignSettingsToOverlay : MonoBehaviour
{
    private Vector2 Res = new Vector2(0,0);
    [SerializeField] Text windowAlphaText;
    [SerializeField] TMP_Text WindowIDTitle;
    [SerializeField] Unity_Overlay ConfigMenuOverlay;
    [SerializeField] RectTransform ConfigMenuCanvas;
    
    private Unity_Overlay ParentOverlay;
    private Unity_Overlay CachedParentOverlay;

    private void OnEnable()
    {
        // The handler is subscribed only while the menu is enabled, so a hidden menu ignores
        // grabs.
        XSOEventSystem.OnGrabbedInteractedOverlay += DisableSelf;
    }

    private void OnDisable()
    {
        XSOEventSystem.OnGrabbedInteractedOverlay -= DisableSelf;
    }

    void DisableSelf()
    {
        // The menu is hidden through OVR_SpawnDespawnOverlay rather than being deactivated
        // directly; the activeSelf check skips this when it is already inactive.
        if(gameObject.activeSelf) gameObject.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable();
    }

    void Update()
    {
        // When no parent is set, ParentOverlay keeps its last value and the menu is left
        // unchanged.
        if (Overlay_Manager.Instance != null && Overlay_Manager.Instance.WindowSettingsMenuParentOverlay != null)
        {
            ParentOverlay = Overlay_Manager.Instance.WindowSettingsMenuParentOverlay;
            UpdateSettingsOfWindow();
        }

        CachedParentOverlay = ParentOverlay;

    }

    void UpdateSettingsOfWindow()
    {
        ConfigMenuOverlay.widthInMeters = ParentOverlay.widthInMeters * 0.65f;
        ConfigMenuOverlay.OverlayCanBeCurved = ParentOverlay.OverlayCanBeCurved;
        // The radius is recomputed from the two widths instead of copied, because the menu is
        // narrower; for example, a 1 m parent gives a 0.65 m menu.
        ConfigMenuOverlay.overlayCurveRadius = OVR_MeshCollision.CurveBasedOnPercentageScale(ParentOverlay.widthInMeters,ConfigMenuOverlay.widthInMeters,ParentOverlay.overlayCurveRadius);
    }
}
