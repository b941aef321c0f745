using UnityEngine;
using XSOverlay;

/// <summary>
/// Knows which window the window toolbar and window settings belong to: the last capture or plugin
/// window a pointer hovered (XSOEventSystem.OnTransferOwnershipOfWindowSettings).
/// </summary>
public class MoveWindowToolbars : MonoBehaviour
{
    public static MoveWindowToolbars Instance;

    public Unity_Overlay ParentOverlay;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        XSOEventSystem.OnTransferOwnershipOfWindowSettings += SetParentOverlay;
    }

    private void OnDisable()
    {
        XSOEventSystem.OnTransferOwnershipOfWindowSettings -= SetParentOverlay;
    }

    private void SetParentOverlay(Unity_Overlay overlay)
    {
        ParentOverlay = overlay;
    }
}
