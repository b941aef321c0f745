using UnityEngine;

/// <summary>
/// Haptic durations for hover and click, in microseconds, as OpenVR's haptic pulse takes them.
/// </summary>
public class HapticButton : MonoBehaviour
{
    public ushort HapticHoverDuration = 500;
    public ushort HapticClickDuration = 2000;
}
