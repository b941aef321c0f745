/*
 * Scales a haptic pulse by the user's strength setting before sending it to OpenVR.
 */
using UnityEngine;
using Valve.VR;

namespace XSOverlay
{
    public class HapticsManager : MonoBehaviour
    {
        public static void Haptics(uint handIndex, uint axisID, ushort duration)
        {
            // A strength of 0.5 turns 1000 into 500; a strength of 0 gives 0, and then no pulse is
            // sent.
            ushort adjustedDuration = (ushort)(Mathf.Clamp01(XSettingsManager.Instance.Settings.HapticsStrength) * duration);

            if (adjustedDuration != 0)
            {
                OpenVR.System.TriggerHapticPulse(handIndex, axisID, adjustedDuration);
            }
        }
    }
}
