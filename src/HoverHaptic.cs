/*
 * Holds one hover haptic duration, which is 500 unless set in the inspector.
 */
using UnityEngine;

public class HoverHaptic : MonoBehaviour
{
    public ushort duration = 500;
}
