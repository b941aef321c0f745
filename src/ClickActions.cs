using Valve.VR;

/// <summary>
/// One click on a desktop window, sent with XSOEventSystem.EventDesktopClick. ActionIndex is the
/// button (0 left, 1 right, 2 middle); IsHoldingMouseClick asks for a press or a release
/// (ShouldRelease) instead of a full click; IsTouch sends it as touch input.
/// </summary>
public class ClickActions
{
    public SteamVR_Input_Sources InputSource;
    public bool IsTouch;
    public bool IsHoldingMouseClick;
    public bool ShouldRelease;
    public int ActionIndex;
}
