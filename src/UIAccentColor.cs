using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Applies the accent colour from settings to whatever Button, dropdown, Image, text or overlay
/// sits on the same object, and follows later changes.
/// </summary>
public class UIAccentColor : MonoBehaviour
{
    public Color AccentColor = new Color(0, 0, 0, 0);
    public bool SetColors = true;
    public bool OverrideColor;

    public void SetButtonOptionalColor(Color optionalColor)
    {
        // AccentColor is updated first, as the settings event does, so the controls take the colour
        // passed in.
        UpdateAccentColor(optionalColor, true);
        UpdateButtonAccentColors(optionalColor, true);
    }

    void OnEnable()
    {
        // With OverrideColor set, nothing subscribes and AccentColor stays as set in the
        // Inspector.
        if (!OverrideColor)
        {
            // Reads the saved settings colour at once, then subscribes for later changes; the
            // colour update is subscribed before the button update so AccentColor is current
            // before it is applied.
            UpdateAccentColor(Color.black, false);
            XSOverlay.XSettingsManager.UpdateAccentColors += UpdateAccentColor;

            if (SetColors)
            {
                UpdateButtonAccentColors(Color.black, false);
                XSOverlay.XSettingsManager.UpdateAccentColors += UpdateButtonAccentColors;
            }
        }
    }

    void OnDisable()
    {
        // Unsubscribing when nothing was subscribed does nothing, so this is fine for
        // OverrideColor objects.
        XSOverlay.XSettingsManager.UpdateAccentColors -= UpdateAccentColor;

        if (SetColors)
        {
            XSOverlay.XSettingsManager.UpdateAccentColors -= UpdateButtonAccentColors;
        }
    }

    public void UpdateAccentColor(Color optionalColor, bool useOptional)
    {
        // When useOptional is false, optionalColor is ignored and the settings colour is used;
        // this needs XSettingsManager.Instance to exist.
        AccentColor = useOptional == true ? optionalColor : XSOverlay.XSettingsManager.Instance.Settings.AccentColor;
    }

    /// <summary>
    /// Priority: a Button only gets its highlighted and selected colours, a dropdown likewise, and
    /// only a plain Image gets tinted, so control backgrounds keep their own colours.
    /// </summary>
    void UpdateButtonAccentColors(Color optionalColor, bool useOptional)
    {
        // Set Button Colors
        if (GetComponent<Button>() != null) 
        {
            // Set Selected Color
            ColorBlock colorBlock = GetComponent<Button>().colors;
            colorBlock.highlightedColor = AccentColor;
            colorBlock.selectedColor = AccentColor;
            GetComponent<Button>().colors = colorBlock;
        }

        // Set Dropdown Colors
        if (GetComponent<TMP_Dropdown>() != null && GetComponent<Button>() == null)
        {
            ColorBlock colorBlock = GetComponent<TMP_Dropdown>().colors;
            colorBlock.highlightedColor = AccentColor;
            colorBlock.selectedColor = AccentColor;
            GetComponent<TMP_Dropdown>().colors = colorBlock;
        }

        // Set UI Colors
        if (GetComponent<Image>() != null && GetComponent<TMP_Dropdown>() == null && GetComponent<Button>() == null)
        {
            // Set Image Color
            GetComponent<Image>().color = AccentColor;
        }

        // Text is recoloured even alongside an Image, but never on the Button object itself.
        if(GetComponent<Text>() != null && GetComponent<Button>() == null)
        {
            // Set Text Color
            GetComponent<Text>().color = AccentColor;
        }

        if (GetComponent<TMP_Text>() != null && GetComponent<Button>() == null)
        {
            // Set Text Color
            GetComponent<TMP_Text>().color = AccentColor;
        }

        // Set Overlay Tint
        if (GetComponent<Text>() == null && GetComponent<Button>() == null && GetComponent<Unity_Overlay>() != null)
        {
            // The overlay tint applies only when there is neither a legacy Text nor a Button on
            // the object.
            GetComponent<Unity_Overlay>().colorTint = AccentColor;
        }
    }


}
