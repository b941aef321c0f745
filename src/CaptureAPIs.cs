/// <summary>
/// The capture method for windows (XSSettings.CaptureMethod): Auto picks the best one the system
/// supports, BitBlt forces the BitBlt copy.
/// </summary>
public enum CaptureAPIs
{
    Auto,
    BitBlt
}
