/*
 * Each frame it copies width in meters and opacity, as the two flags select, from TargetOverlay
 * onto the sibling Unity_Overlay. Any direct change to those values on this overlay is overwritten
 * on the next frame.
 */
using UnityEngine;
using XSOverlay;

public class UI_ReplicateOverlaySettings : MonoBehaviour
{
    private Unity_Overlay Overlay;

    [SerializeField]
    private Unity_Overlay TargetOverlay;

    [SerializeField]
    private bool CopyScale;
    [SerializeField]
    private bool CopyOpacity;

    // Start is called before the first frame update
    void Start()
    {
        Overlay = GetComponent<Unity_Overlay>();
    }

    void Update()
    {
        if(TargetOverlay != null && Overlay != null)
        {
            if (CopyScale)
            {
                Overlay.widthInMeters = TargetOverlay.widthInMeters;
            }
            if (CopyOpacity)
            {
                Overlay.opacity = TargetOverlay.opacity;
            }
        }
    }
}
