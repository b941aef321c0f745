using UnityEngine;

/// <summary>
/// Marks the keyboard's pin button, so Overlay_Manager can find it and colour it by the pin state.
/// </summary>
public class PinWindowButton : MonoBehaviour
{
}
