using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Forwards this button's click to one of the static events below, chosen by ButtonType.
/// </summary>
public class UI_2_WindowToolbar : MonoBehaviour
{
    public MoveWindowToolbars ToolbarMover;

    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check when
    /// nobody is subscribed.
    /// </summary>
    public static event Action OnSettingsClick = delegate { };
    public static event Action OnWindowSelectClick = delegate { };
    public static event Action OnMonitorSelectClick = delegate { };
    public static event Action<Unity_Overlay> OnDeleteWindowClick = delegate (Unity_Overlay a) { };

    private Button _Button;

    /// <summary>
    /// A listener is added on every enable and all listeners are removed on disable, so the button
    /// holds at most one forwarding listener across enable cycles.
    /// </summary>
    private void OnEnable()
    {
        if(_Button == null)
        {
            _Button = GetComponent<Button>();
        }

        switch (ButtonType)
        {
            case _ButtonType.Settings:
                _Button.onClick.AddListener(delegate { OnSettingsClick(); });
                break;
            case _ButtonType.WindowSelect:
                _Button.onClick.AddListener(() => {
                    OnWindowSelectClick();
                });
                break;
            case _ButtonType.MonitorSelect:
                _Button.onClick.AddListener(() => {
                    OnMonitorSelectClick();
                });
                break;
            case _ButtonType.DeleteWindow:
                _Button.onClick.AddListener(() => {
                    // ParentOverlay is read at click time, so the delete event carries whatever
                    // overlay the mover holds at that moment.
                    OnDeleteWindowClick(ToolbarMover.ParentOverlay);
                });
                break;
        }

    }

    private void OnDisable()
    {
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
