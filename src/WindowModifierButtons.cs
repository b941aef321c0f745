/*
 * Wires one button to a window action chosen in the inspector. Pin, lock, mouse-block and
 * auto-hide raise static events. The attach actions look up the settings menu's parent overlay at
 * click time and reparent it to a hand, the head or the world. Listeners are added in OnEnable and
 * removed in OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class WindowModifierButtons : MonoBehaviour
{
    public enum _Action
    {
        Pin,
        Lock,
        MouseBlock,
        AutoHide,
        AttachLeftHand,
        AttachRightHand,
        AttachHead,
        AttachNone
    }

    [SerializeField]
    private _Action Modifier;
    [SerializeField]
    private Button _Button;

    /// <summary>
    /// Starting each event with an empty delegate means raising it with no subscribers does nothing
    /// instead of throwing.
    /// </summary>
    public static event Action PinWindow = () => { };
    public static event Action LockWindow = () => { };
    public static event Action MouseBlockWindow = () => { };
    public static event Action AutoHideWindow = () => { };

    private void OnEnable()
    {
        if (_Button == null)
            _Button = GetComponent<Button>();

        // Each case adds exactly one listener and returns.
        switch (Modifier)
        {
            case _Action.Pin: _Button.onClick.AddListener(() => { PinWindow(); }); return;
            case _Action.Lock: _Button.onClick.AddListener(() => { LockWindow(); }); return;
            case _Action.MouseBlock: _Button.onClick.AddListener(() => { MouseBlockWindow(); }); return;
            case _Action.AutoHide: _Button.onClick.AddListener(() => { AutoHideWindow(); }); return;

            // The target is resolved on each click through the parent overlay's OverlayIdentifier
            // top-level object and its WindowAttachementManager.
            case _Action.AttachLeftHand: _Button.onClick.AddListener(() => { Overlay_Manager.Instance.WindowSettingsMenuParentOverlay.GetComponent<OverlayIdentifier>().OverlayTopLevelObject.GetComponent<WindowAttachementManager>().SetParentToLeftHand(); }); return;
            case _Action.AttachRightHand: _Button.onClick.AddListener(() => { Overlay_Manager.Instance.WindowSettingsMenuParentOverlay.GetComponent<OverlayIdentifier>().OverlayTopLevelObject.GetComponent<WindowAttachementManager>().SetParentToRightHand(); }); return;
            case _Action.AttachHead: _Button.onClick.AddListener(() => { Overlay_Manager.Instance.WindowSettingsMenuParentOverlay.GetComponent<OverlayIdentifier>().OverlayTopLevelObject.GetComponent<WindowAttachementManager>().SetParentToHead(); }); return;
            case _Action.AttachNone: _Button.onClick.AddListener(() => { Overlay_Manager.Instance.WindowSettingsMenuParentOverlay.GetComponent<OverlayIdentifier>().OverlayTopLevelObject.GetComponent<WindowAttachementManager>().SetParentToWorld(); }); return;
        }
    }

    private void OnDisable()
    {
        // Without this, every re-enable would add another duplicate listener.
        _Button.onClick.RemoveAllListeners();
    }
}
