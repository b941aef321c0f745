/*
 * Swaps between the keyboard layout and its settings panel.
 */
using Lachee.Discord;
using UnityEngine;
using UnityEngine.Events;

public class KeyboardSettingsManager : MonoBehaviour
{
    [SerializeField] private GameObject KeyboardLayoutHolder;
    [SerializeField] private GameObject KeyboardSettings;
    
    public void ToggleShowSettings()
    {
        // Each object flips on its own, so they only alternate if they start in opposite states.
        KeyboardLayoutHolder.SetActive(!KeyboardLayoutHolder.activeSelf);
        KeyboardSettings.SetActive(!KeyboardSettings.activeSelf);
    }
}
