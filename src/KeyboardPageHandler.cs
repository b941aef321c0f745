/*
 * Switches a keyboard view between its layout and a settings panel by setting the alpha and
 * interactability of two canvas groups; settings start hidden, and ToggleSettings flips between
 * the two states.
 */
using UnityEngine;

public class KeyboardPageHandler : MonoBehaviour
{
    private bool ShowingSettings = false;
    [SerializeField] CanvasGroup KeyboardSettings;
    [SerializeField] CanvasGroup KeyboardLayout;
    private void Start()
    {
        HideSettings();
    }
    private void Update()
    {
    }
    public void ToggleSettings()
    {
        // The flag starts false and Start hides the settings, so the first toggle shows them.
        ShowingSettings = !ShowingSettings;
        if (ShowingSettings)
        {
            ShowSettings();
        }
        else
        {
            HideSettings();

        }
    }
    private void ShowSettings()
    {
        KeyboardSettings.alpha = 1;
        KeyboardSettings.interactable = true;

        KeyboardLayout.alpha = 0.75f;
        KeyboardLayout.interactable = false;
    }

    private void HideSettings()
    {
        KeyboardSettings.alpha = 0;
        KeyboardSettings.interactable = false;

        KeyboardLayout.alpha = 1;
        KeyboardLayout.interactable = true;


    }
}
