using UnityEngine;

/// <summary>
/// Marks the keyboard's lock button, so Overlay_Manager can find it and colour it by the lock
/// state.
/// </summary>
public class LockKeyboardButton : MonoBehaviour
{
}
