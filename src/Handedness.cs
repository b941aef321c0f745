/// <summary>
/// The user's dominant hand (XSSettings.DominantHand); the wrist panel goes on the other one.
/// </summary>
public enum Handedness
{
    Left,
    Right
}
