/// <summary>
/// How pointer clicks reach a captured desktop window (XSSettings.InputMethod): through the OS
/// mouse, or as touch input.
/// </summary>
public enum InputMethods
{
    EmulateMouse,
    FakeTouch
}
