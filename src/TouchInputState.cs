/// <summary>
/// The state of a pointer's touch contact on a desktop window in FakeTouch mode.
/// </summary>
public enum TouchInputState
{
    ReleaseOrInactive,
    Hover,
    Touch
}
