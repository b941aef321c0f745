/*
 * Hooks the sibling Button to an XSOEventSystem call on enable and clears it on disable, so
 * repeated enable cycles leave one handler from this component. Settings passes 0 to
 * EventShowWindowSettings, while WindowSelect and MonitorSelect both pass 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Forwards this button's click to the XSOEventSystem event chosen by ButtonType.
/// </summary>
public class UI_2_WindowToolbar : MonoBehaviour
{
    public MoveWindowToolbars ToolbarMover;

    private Button _Button;

    private void OnEnable()
    {
        if(_Button == null)
        {
            _Button = GetComponent<Button>();
        }

        switch (ButtonType)
        {
            case _ButtonType.Settings:
                _Button.onClick.AddListener(delegate { XSOverlay.XSOEventSystem.Current.EventShowWindowSettings(0); });
                break;
            case _ButtonType.WindowSelect:
                _Button.onClick.AddListener(() => {
                    XSOverlay.XSOEventSystem.Current.EventShowWindowSettings(1);
                });
                break;
            case _ButtonType.MonitorSelect:
                _Button.onClick.AddListener(() => {
                    XSOverlay.XSOEventSystem.Current.EventShowWindowSettings(1);
                });
                break;
            case _ButtonType.DeleteWindow:
                _Button.onClick.AddListener(() => {
                    // ParentOverlay is read at click time, so it follows whichever window the
                    // toolbar serves at that moment.
                    XSOverlay.XSOEventSystem.Current.EventDeleteWindowClick(ToolbarMover.ParentOverlay);
                });
                break;
        }

    }

    private void OnDisable()
    {
        // This also removes runtime listeners added by other scripts; OnEnable adds back only the
        // one for ButtonType.
        _Button.onClick.RemoveAllListeners();
    }

    public enum _ButtonType
    {
        Settings,
        WindowSelect,
        MonitorSelect,
        DeleteWindow,
    }

    public _ButtonType ButtonType;
}
