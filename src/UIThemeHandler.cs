/*
 * Keeps the overlay's live palette in the T_ fields and republishes it whenever settings change or
 * a theme message arrives. UpdateTheme chooses the live tones. With the media theme off, it
 * derives the dark or light tones from the settings accent color and copies them into T_;
 * otherwise it copies the media tones. It then raises the theme-updated and web-app events that
 * themed UI objects listen to. SetTheme writes parsed colors into the T_ or T_Media fields and
 * then calls UpdateTheme, while GetThemeData turns the current palette back into the same message
 * shape. Instance is assigned in Awake, so readers need this object to have awoken first.
 */
using System;
using UnityEngine;
using XSOverlay;

public class UIThemeHandler : MonoBehaviour
{
    public enum ThemeType
    {
        None,
        Standard,
        MediaTheme
    }

    /// <summary>
    /// Colors travel as HTML color strings. SetTheme reads every string field except AccentBright,
    /// which only GetThemeData fills.
    /// </summary>
    [Serializable]
    public struct ThemeDataMessage
    {
        public ThemeType ThemeType;
        public bool UseMediaTheme;
        public string Hi;
        public string Mid;
        public string Dark;
        public string Contrast;
        public string Error;
        public string Warning;
        public string Confirm;
        public string Accent;
        public string AccentBright;
    }

    /// <summary>
    /// Set in Awake with no duplicate check, so the last handler to awake wins.
    /// </summary>
    public static UIThemeHandler Instance;
    [Header("DARK THEME COLORS")]
    public Color D_HiTone = new Color(0.2509804f, 0.2862745f, 0.3019608f, 1f);
    public Color D_MidTone = new Color(0.1921569f, 0.2235294f, 0.2392157f, 1f);
    public Color D_DarkTone = new Color(0.08908866f, 0.1188488f, 0.1320755f, 1f);
    public Color D_ContrastingTone = new Color(1f, 1f, 1f, 1f);
    [Header("LIGHT THEME COLORS")]
    public Color L_HiTone = new Color(0.9215687f, 0.9215687f, 0.9215687f, 1f);
    public Color L_MidTone = new Color(1f, 1f, 1f, 1f);
    public Color L_DarkTone = new Color(0.65f, 0.65f, 0.65f, 1f);
    public Color L_ConstrastingTone = new Color(0f, 0f, 0f, 1f);
    [Header("CURRENT THEME COLORS")]
    public Color T_HiTone = new Color(0.9215687f, 0.9215687f, 0.9215687f, 1f);
    public Color T_MidTone = new Color(1f, 1f, 1f, 1f);
    public Color T_DarkTone = new Color(0.65f, 0.65f, 0.65f, 1f);
    public Color T_ConstrastingTone = new Color(0f, 0f, 0f, 1f);
    [Header("MEDIA THEME")]
    public Color T_MediaHiTone = new Color(0.9215687f, 0.9215687f, 0.9215687f, 1f);
    public Color T_MediaMidTone = new Color(1f, 1f, 1f, 1f);
    public Color T_MediaDarkTone = new Color(0.65f, 0.65f, 0.65f, 1f);
    public Color T_MediaConstrastingTone = new Color(0f, 0f, 0f, 1f);
    public Color T_MediaAccentColor = new Color(0f, 0.85f, 0.65f);
    /// <summary>
    /// UpdateTheme never touches the error, warning and confirm tones, so whatever SetTheme parses
    /// into them persists across theme refreshes.
    /// </summary>
    public Color T_ErrTone = new Color(0.75f, 0.32f, 0.32f, 1f);
    public Color T_WarningTone = new Color(0.86f, 0.59f, 0.39f, 1f);
    public Color T_ConfirmTone = new Color(0.24f, 0.72f, 0.35f, 1f);
    public Color T_AccentColor = new Color(0f, 0.85f, 0.65f);

    /// <summary>
    /// Chooses the branch taken in UpdateTheme and the source fields used in GetThemeData.
    /// </summary>
    public bool IsUsingMediaTheme;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Builds the first palette at startup and raises the theme events once.
        UpdateTheme(Color.black, false);
    }

    private void OnEnable()
    {
        // Settings changes rerun UpdateTheme directly. The handler unsubscribes in OnDisable, so a
        // disabled handler stops reacting.
        XSettingsManager.UpdateMainColorTheme += UpdateTheme;
    }

    private void OnDisable()
    {
        XSettingsManager.UpdateMainColorTheme -= UpdateTheme;
    }

    public void SetTheme(ThemeDataMessage themeData)
    {
        // Every TryParseHtmlString call overwrites outColor, so the magenta start value never
        // reaches a field. A string that fails to parse leaves the field at its prior value
        // through the ternary.
        var outColor = Color.magenta;
        switch (themeData.ThemeType)
        {
            case ThemeType.Standard:
                T_HiTone = ColorUtility.TryParseHtmlString(themeData.Hi, out outColor) ?
                    outColor : T_HiTone;
                T_MidTone = ColorUtility.TryParseHtmlString(themeData.Mid, out outColor) ?
                    outColor : T_MidTone;
                T_DarkTone = ColorUtility.TryParseHtmlString(themeData.Dark, out outColor) ?
                    outColor : T_DarkTone;
                T_ConstrastingTone = ColorUtility.TryParseHtmlString(themeData.Contrast, out outColor) ?
                    outColor : T_ConstrastingTone;
                T_ErrTone = ColorUtility.TryParseHtmlString(themeData.Error, out outColor) ?
                    outColor : T_ErrTone;
                T_WarningTone = ColorUtility.TryParseHtmlString(themeData.Warning, out outColor) ?
                    outColor : T_WarningTone;
                T_ConfirmTone = ColorUtility.TryParseHtmlString(themeData.Confirm, out outColor) ?
                    outColor : T_ConfirmTone;
                T_AccentColor = ColorUtility.TryParseHtmlString(themeData.Accent, out outColor) ?
                    outColor : T_AccentColor;
                break;
            // Here a failed parse falls back to the live standard tone, not the previous media
            // tone, so a media message with bad or missing entries inherits the current palette
            // for them.
            case ThemeType.MediaTheme: //Media
                T_MediaHiTone = ColorUtility.TryParseHtmlString(themeData.Hi, out outColor) ?
                    outColor : T_HiTone;
                T_MediaMidTone = ColorUtility.TryParseHtmlString(themeData.Mid, out outColor) ?
                    outColor : T_MidTone;
                T_MediaDarkTone = ColorUtility.TryParseHtmlString(themeData.Dark, out outColor) ?
                    outColor : T_DarkTone;
                T_MediaConstrastingTone = ColorUtility.TryParseHtmlString(themeData.Contrast, out outColor) ?
                    outColor : T_ConstrastingTone;
                T_MediaAccentColor = ColorUtility.TryParseHtmlString(themeData.Accent, out outColor) ?
                    outColor : T_AccentColor;
                break;
        }
        // Applied for every ThemeType, including None. In that case no color changes and only the
        // flag and the refresh take effect.
        IsUsingMediaTheme = themeData.UseMediaTheme;
        UpdateTheme(Color.black, false);
    }

    private void UpdateTheme(Color optionalColor, bool useOptional)
    {
        if (!IsUsingMediaTheme)
        {
            // The accent must be set before the Generate call, because both generators read their
            // hue from T_AccentColor.
            T_AccentColor = XSettingsManager.Instance.Settings.AccentColor;
            var adaptiveAmount = XSettingsManager.Instance.Settings.AdaptiveColor;
            if (XSettingsManager.Instance.Settings.UseDarkTheme)
            {
                // Regenerates the D_ hi, mid and dark tones from the accent on every call,
                // replacing their inspector values. D_ContrastingTone stays as set.
                GenerateDarkThemeFromAccentColor(adaptiveAmount);
                T_HiTone = D_HiTone;
                T_MidTone = D_MidTone;
                T_DarkTone = D_DarkTone;
                T_ConstrastingTone = D_ContrastingTone;
            }
            else
            {
                GenerateLightThemeFromAccentColor(adaptiveAmount);
                T_HiTone = L_HiTone;
                T_MidTone = L_MidTone;
                T_DarkTone = L_DarkTone;
                T_ConstrastingTone = L_ConstrastingTone;
            }
        }
        else
        {
            T_AccentColor = T_MediaAccentColor;
            T_HiTone = T_MediaHiTone;
            T_MidTone = T_MediaMidTone;
            T_DarkTone = T_MediaDarkTone;
            T_ConstrastingTone = T_MediaConstrastingTone;
        }

        // Themed UI objects recolor on this event, so it must follow the T_ assignments above.
        XSOEventSystem.Current.EventUpdatedTheme(Color.black, false);
        XSOEventSystem.Current.EventUpdateWebAppThemes();
    }

    private void GenerateDarkThemeFromAccentColor(float adaptiveAmt)
    {
        // Only the accent's hue is kept; AdaptiveColor becomes the saturation and each tone has a
        // fixed brightness. For example, the default accent (0, 0.85, 0.65) has a hue of about
        // 0.461. With AdaptiveColor 0 the tones are plain greys of 0.3, 0.25 and 0.2, and larger
        // values tint them toward that hue.
        Color.RGBToHSV(T_AccentColor, out float hue, out float sat, out float val);
        D_HiTone = Color.HSVToRGB(hue, adaptiveAmt, 0.3f);
        D_MidTone = Color.HSVToRGB(hue, adaptiveAmt, 0.25f);
        D_DarkTone = Color.HSVToRGB(hue, adaptiveAmt, 0.2f);
    }

    private void GenerateLightThemeFromAccentColor(float adaptiveAmt)
    {
        // Same scheme as the dark variant, with brightness 1, 0.93 and 0.84, giving near-white
        // tones tinted by AdaptiveColor.
        Color.RGBToHSV(T_AccentColor, out float hue, out float sat, out float val);
        L_HiTone = Color.HSVToRGB(hue, adaptiveAmt, 1f);
        L_MidTone = Color.HSVToRGB(hue, adaptiveAmt, 0.93f);
        L_DarkTone = Color.HSVToRGB(hue, adaptiveAmt, 0.84f);
    }

    public ThemeDataMessage GetThemeData()
    {
        // The accent's HSV is computed here only to build AccentBright below.
        Color.RGBToHSV(IsUsingMediaTheme ? T_MediaAccentColor : T_AccentColor, out float hue, out float sat, out float val);
        // ToHtmlStringRGBA yields eight hex digits with no leading '#'. AccentBright raises the
        // hue by 0.025 and the brightness by 0.2, so hue 0.461 and value 0.85 become 0.486 and
        // 1.05. Error, warning and confirm always come from the T_ tones, whatever the media flag.
        return new ThemeDataMessage
        {
            ThemeType = IsUsingMediaTheme ? ThemeType.MediaTheme : ThemeType.Standard,
            UseMediaTheme = IsUsingMediaTheme,
            Hi = ColorUtility.ToHtmlStringRGBA(IsUsingMediaTheme ? T_MediaHiTone : T_HiTone),
            Mid = ColorUtility.ToHtmlStringRGBA(IsUsingMediaTheme ? T_MediaMidTone : T_MidTone),
            Dark = ColorUtility.ToHtmlStringRGBA(IsUsingMediaTheme ? T_MediaDarkTone : T_DarkTone),
            Contrast = ColorUtility.ToHtmlStringRGBA(IsUsingMediaTheme ? T_MediaConstrastingTone : T_ConstrastingTone),
            Error = ColorUtility.ToHtmlStringRGBA(T_ErrTone),
            Warning = ColorUtility.ToHtmlStringRGBA(T_WarningTone),
            Confirm = ColorUtility.ToHtmlStringRGBA(T_ConfirmTone),
            Accent = ColorUtility.ToHtmlStringRGBA(IsUsingMediaTheme ? T_MediaAccentColor : T_AccentColor),
            AccentBright = ColorUtility.ToHtmlStringRGBA(Color.HSVToRGB(hue + 0.025f, sat, val + 0.2f))
        };
    }
}
