using UnityEngine;

/// <summary>
/// Haptic durations for hover and click, in units not shown here.
/// </summary>
public class HapticButton : MonoBehaviour
{
    public ushort HapticHoverDuration = 500;
    public ushort HapticClickDuration = 2000;
}
