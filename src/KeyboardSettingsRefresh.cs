/*
 * Enables the sound pack loader while this object is active, and disables it otherwise.
 */
using Lachee.Discord;
using UnityEngine;
using XSOverlay;

public class KeyboardSettingsRefresh : MonoBehaviour
{
    void OnEnable()
    {
        SoundPackLoader.SPL_Instance.Enable();
    }

    void OnDisable()
    {
        SoundPackLoader.SPL_Instance.Disable();
    }
}
