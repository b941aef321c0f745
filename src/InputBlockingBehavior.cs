/// <summary>
/// When the overlay takes input priority from the background application
/// (XSSettings.InputBlockingBehavior): while in layout mode, or while a pointer hovers an overlay.
/// </summary>
public enum InputBlockingBehavior
{
    OnLayoutMode,
    OnHover
}
