/*
 * Recolors the UI components on its own GameObject, and the text in its children, from the palette
 * UIThemeHandler publishes. Components are looked up only when their Color* flag is set.
 * UpdateColors then copies the handler's live tones into local fields, applies Alpha and calls the
 * colorizer for each enabled component, using ColorPriority to pick the tone. This runs on Awake,
 * on every OnEnable and each time XSOEventSystem.OnUpdatedTheme fires while the object is enabled.
 * Images and text fade over TransitionTime through DOTween, while button, toggle and dropdown
 * color blocks change at once. PingPongColor and ResetColor let other code blend a button toward
 * another color for a while and then restore the theme.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class UI_ThemedObject : MonoBehaviour, IAnimateableUI
{
    /// <summary>
    /// Selects which theme tone a component uses. A colorizer with no case for the chosen value
    /// leaves that component's color unchanged, so AccentColor changes nothing and ContrastingTone
    /// only affects images and text.
    /// </summary>
    public enum _ColorPriority
    {
        MidTone,
        HiTone,
        DarkTone,
        ContrastingTone,
        AccentColor
    }

    public _ColorPriority ColorPriority;
    public bool ColorButton = false;
    public bool ColorText = false;
    public bool ColorImage = true;
    public bool ColorDropdown = false;
    public bool ColorToggle = false;

    /// <summary>
    /// Filled by UpdateColors from the handler: main is the mid tone, secondary the hi tone and
    /// tertiary the dark tone.
    /// </summary>
    public Color ThemeMainColor;
    public Color ThemeSecondaryColor;
    public Color ThemeTertiaryColor;
    public Color ContrastingColor;
    public Color AccentColor;
    /// <summary>
    /// When true, ContrastingColor keeps its inspector value and alpha instead of following the
    /// theme.
    /// </summary>
    public bool OverrideColors = false;

    /// <summary>
    /// Duration, in seconds, of the DOTween color fades for images and text.
    /// </summary>
    [SerializeField]
    private float TransitionTime = 0.1f;
    /// <summary>
    /// Written into the alpha of every theme color before it is applied; 1 is opaque.
    /// </summary>
    [SerializeField]
    private float Alpha = 1f;

    /// <summary>
    /// Cached components. Each stays null when its flag is off or the component is missing, and the
    /// colorizers for single components check for that.
    /// </summary>
    private Image UIImage;
    private RawImage UIRawImage;
    private Button UIButton;
    private TMP_Dropdown UIDropdown;
    private Toggle UIToggle;
    private TMP_Text[] UIText;
    private Text[] UIText_Unity;

    private void Awake()
    {
        // Awake and OnEnable both run before the first frame, so colors are applied twice on first
        // activation. OnEnable alone covers later re-enables and picks up theme changes made while
        // the object was disabled.
        GetComponentsIfNeeded();
        UpdateColors(Color.black, false);
    }

    private void OnEnable()
    {
        GetComponentsIfNeeded();
        UpdateColors(Color.black, false);
        // The subscription follows the enabled state, so disabled objects receive no theme
        // updates.
        SubscribeToEvents();
    }

    private void OnDisable()
    {
        UnsubscribeToEvents();
    }

    private void GetComponentsIfNeeded()
    {
        // Lookups only fill empty slots, so a flag switched on at runtime is honoured on the next
        // enable, and a component once found is never looked up again.
        if (UIImage == null && ColorImage)
        {
            UIImage = GetComponent<Image>();
        }
        if (UIButton == null && ColorButton)
        {
            UIButton = GetComponent<Button>();
        }
        // GetComponentsInChildren returns an array even when it finds nothing, and by default it
        // skips inactive children. Text added or activated after this first lookup is therefore
        // never colored.
        if (UIText == null && ColorText)
        {
            UIText = GetComponentsInChildren<TMP_Text>();
        }
        if (UIText_Unity == null && ColorText)
        {
            UIText_Unity = GetComponentsInChildren<Text>();
        }
        if (UIRawImage == null && ColorImage)
        {
            UIRawImage = GetComponent<RawImage>();
        }
        if (UIDropdown == null && ColorDropdown)
        {
            UIDropdown = GetComponent<TMP_Dropdown>();
        }
        if (UIToggle == null && ColorToggle)
        {
            UIToggle = GetComponent<Toggle>();
        }
    }

    private void UpdateColors(Color optionalColor, bool useOptional)
    {
        // Instance is read without a null check; only the settings manager and its settings are
        // checked. This relies on UIThemeHandler's Awake having run before any themed object
        // updates.
        var uiThemeHandler = UIThemeHandler.Instance;
        if (XSettingsManager.Instance != null && XSettingsManager.Instance.Settings != null)
        {
            ThemeMainColor = uiThemeHandler.T_MidTone;
            ThemeSecondaryColor = uiThemeHandler.T_HiTone;
            ThemeTertiaryColor = uiThemeHandler.T_DarkTone;
            AccentColor = uiThemeHandler.T_AccentColor;
            if (!OverrideColors)
            {
                ContrastingColor = uiThemeHandler.T_ConstrastingTone;
            }
            // Alpha replaces each tone's own alpha, so a translucent theme tone is drawn at this
            // object's Alpha.
            ThemeMainColor.a = Alpha;
            ThemeSecondaryColor.a = Alpha;
            ThemeTertiaryColor.a = Alpha;
            AccentColor.a = Alpha;
            if (!OverrideColors)
            {
                ContrastingColor.a = Alpha;
            }
            if (ColorImage)
            {
                ColorizeUIImage();
            }
            if (ColorButton)
            {
                ColorizeButton();
            }
            if (ColorText)
            {
                // Both legacy Text and TextMeshPro labels are colored under the same flag.
                ColorizeUnityText();
                ColorizeText();
            }
            if (ColorDropdown)
            {
                ColorizeDropdown();
            }
            if (ColorToggle)
            {
                ColorizeToggle();
            }
        }
    }

    private void ColorizeToggle()
    {
        if (UIToggle != null)
        {
            // ColorBlock is a struct, so the copy is edited and then assigned back; the assignment
            // is what updates the control. Only the normal, pressed and disabled colors change, so
            // highlighted and selected keep their existing colors. Pressed uses the hi tone for
            // the mid and dark priorities and the mid tone for the hi priority.
            var colorBlock = UIToggle.colors;
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    colorBlock.normalColor = ThemeMainColor;
                    colorBlock.pressedColor = ThemeSecondaryColor;
                    colorBlock.disabledColor = ThemeMainColor;
                    break;
                case _ColorPriority.HiTone:
                    colorBlock.normalColor = ThemeSecondaryColor;
                    colorBlock.pressedColor = ThemeMainColor;
                    colorBlock.disabledColor = ThemeSecondaryColor;
                    break;
                case _ColorPriority.DarkTone:
                    colorBlock.normalColor = ThemeTertiaryColor;
                    colorBlock.pressedColor = ThemeSecondaryColor;
                    colorBlock.disabledColor = ThemeTertiaryColor;
                    break;
            }
            UIToggle.colors = colorBlock;
        }
    }

    private void ColorizeDropdown()
    {
        if (UIDropdown != null)
        {
            // Same tone mapping as the toggle, applied to the dropdown's own color block.
            var colorBlock = UIDropdown.colors;
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    colorBlock.normalColor = ThemeMainColor;
                    colorBlock.pressedColor = ThemeSecondaryColor;
                    colorBlock.disabledColor = ThemeMainColor;
                    break;
                case _ColorPriority.HiTone:
                    colorBlock.normalColor = ThemeSecondaryColor;
                    colorBlock.pressedColor = ThemeMainColor;
                    colorBlock.disabledColor = ThemeSecondaryColor;
                    break;
                case _ColorPriority.DarkTone:
                    colorBlock.normalColor = ThemeTertiaryColor;
                    colorBlock.pressedColor = ThemeSecondaryColor;
                    colorBlock.disabledColor = ThemeTertiaryColor;
                    break;
            }
            UIDropdown.colors = colorBlock;
        }
    }

    private void ColorizeText()
    {
        // UIText holds every TMP_Text found from this object down, including one on the object
        // itself, so all nested labels fade to the same tone.
        foreach (var text in UIText)
        {
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    text.DOColor(ThemeMainColor, TransitionTime);
                    break;
                case _ColorPriority.HiTone:
                    text.DOColor(ThemeSecondaryColor, TransitionTime);
                    break;
                case _ColorPriority.DarkTone:
                    text.DOColor(ThemeTertiaryColor, TransitionTime);
                    break;
                case _ColorPriority.ContrastingTone:
                    text.DOColor(ContrastingColor, TransitionTime);
                    break;
            }
        }
    }

    private void ColorizeUnityText()
    {
        // Legacy Text version of ColorizeText, with the same tone mapping and fade time.
        foreach (var text in UIText_Unity)
        {
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    text.DOColor(ThemeMainColor, TransitionTime);
                    break;
                case _ColorPriority.HiTone:
                    text.DOColor(ThemeSecondaryColor, TransitionTime);
                    break;
                case _ColorPriority.DarkTone:
                    text.DOColor(ThemeTertiaryColor, TransitionTime);
                    break;
                case _ColorPriority.ContrastingTone:
                    text.DOColor(ContrastingColor, TransitionTime);
                    break;
            }
        }
    }

    private void ColorizeButton()
    {
        if (UIButton != null)
        {
            // Same mapping as the toggle, applied at once without a fade.
            var colorBlock = UIButton.colors;
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    colorBlock.normalColor = ThemeMainColor;
                    colorBlock.pressedColor = ThemeSecondaryColor;
                    colorBlock.disabledColor = ThemeMainColor;
                    break;
                case _ColorPriority.HiTone:
                    colorBlock.normalColor = ThemeSecondaryColor;
                    colorBlock.pressedColor = ThemeMainColor;
                    colorBlock.disabledColor = ThemeSecondaryColor;
                    break;
                case _ColorPriority.DarkTone:
                    colorBlock.normalColor = ThemeTertiaryColor;
                    colorBlock.pressedColor = ThemeSecondaryColor;
                    colorBlock.disabledColor = ThemeTertiaryColor;
                    break;
            }
            UIButton.colors = colorBlock;
        }
    }

    private void ColorizeUIImage()
    {
        // Image and RawImage are handled separately, so an object carrying both fades both to the
        // same tone.
        if (UIImage != null)
        {
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    UIImage.DOColor(ThemeMainColor, TransitionTime);
                    break;
                case _ColorPriority.HiTone:
                    UIImage.DOColor(ThemeSecondaryColor, TransitionTime);
                    break;
                case _ColorPriority.DarkTone:
                    UIImage.DOColor(ThemeTertiaryColor, TransitionTime);
                    break;
                case _ColorPriority.ContrastingTone:
                    UIImage.DOColor(ContrastingColor, TransitionTime);
                    break;
            }
        }
        if (UIRawImage != null)
        {
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    UIRawImage.DOColor(ThemeMainColor, TransitionTime);
                    break;
                case _ColorPriority.HiTone:
                    UIRawImage.DOColor(ThemeSecondaryColor, TransitionTime);
                    break;
                case _ColorPriority.DarkTone:
                    UIRawImage.DOColor(ThemeTertiaryColor, TransitionTime);
                    break;
                case _ColorPriority.ContrastingTone:
                    UIRawImage.DOColor(ContrastingColor, TransitionTime);
                    break;
            }
        }
    }

    private void SubscribeToEvents()
    {
        // UIThemeHandler raises this event after every palette change.
        XSOEventSystem.OnUpdatedTheme += UpdateColors;
    }

    private void UnsubscribeToEvents()
    {
        XSOEventSystem.OnUpdatedTheme -= UpdateColors;
    }

    /// <summary>
    /// Each call computes one blend from Time.time, so the caller must call it every frame to
    /// animate the button.
    /// </summary>
    public void PingPongColor(Color targetColor, float speed)
    {
        if (UIButton != null)
        {
            var colorBlock = UIButton.colors;
            switch (ColorPriority)
            {
                case _ColorPriority.MidTone:
                    colorBlock.normalColor = ThemeMainColor;
                    break;
                case _ColorPriority.HiTone:
                    colorBlock.normalColor = ThemeSecondaryColor;
                    break;
                case _ColorPriority.DarkTone:
                    colorBlock.normalColor = ThemeTertiaryColor;
                    break;
            }
            // The sine is mapped into 0..1, where PingPong with length 1 returns it unchanged.
            // When Time.time * speed is 0 the button is halfway to targetColor, at π/2 it is fully
            // targetColor and at 3π/2 it shows the theme tone. For the three tone priorities
            // normalColor is reset first, so successive calls do not compound.
            colorBlock.normalColor = Color.Lerp(colorBlock.normalColor, targetColor, Mathf.PingPong(Mathf.Sin(Time.time * speed) * 0.5f + 0.5f, 1f));
            UIButton.colors = colorBlock;
        }
    }

    public void ResetColor()
    {
        // Reapplies the theme tones, which overwrites any PingPongColor blend on the button.
        UpdateColors(Color.black, false);
    }
}
