using UnityEngine;

/// <summary>
/// The user's settings. The public field names are the keys of config/overlaySettings.json and of
/// the UpdateSettings message; XSettingsManager.SetSetting changes them by the same names.
/// </summary>
public class XSSettings : ScriptableObject
{
    // Written by XSettingsManager on every load; files from older builds hold a lower number.
    public int VersionNumber = 0;
    public string UUID = "";

    // General
    public bool AllowAdminPermissions = false;
    public int Language = 0;
    // Folder of the language pack (holding ui.json); empty means the system language.
    public string LanguageURL = "";
    public bool SendAnalytics = false;
    public bool DiscordRichPresence = true;
    public string FavoriteLayout = "";

    // Input
    public Handedness DominantHand = Handedness.Right;
    public InputMethods InputMethod = InputMethods.EmulateMouse;
    public bool AutomaticMouseControl = true;
    public float DoubleClickDelay = 0.25f;
    public float ScrollSpeed = 1f;
    public float HapticsStrength = 1f;
    public InputBlockingBehavior InputBlockingBehavior = InputBlockingBehavior.OnLayoutMode;
    public bool BlockInputToBackgroundApplication = false;

    // Devices
    public bool LowBatterySound = true;
    public int LowBatteryWarningPercent = 20;

    // Windows
    public CaptureAPIs CaptureMethod = CaptureAPIs.Auto;
    public bool ShowWindowPreviews = true;
    public bool CurvedOverlays = true;
    public bool AutoRecenter = false;
    public float OverlayCurveBias = 1f;
    public int OverlayClipAngle = 60;
    public float OverlayDefaultScale = 1f;
    public float OverlayDefaultOpacity = 1f;
    public int OverlayDefaultMinFPS = 5;
    public int OverlayDefaultMaxFPS = 60;
    public bool ForceHigherQualityOverlays = false;

    // Moving windows
    public bool InvertScaleGesture = false;
    public int AimTarget = 0;
    public bool AimAtTarget = true;
    public float GrabSensitivity = 0.3f;
    public float PushSpeed = 0.05f;
    public float ScaleSpeed = 1f;
    public int PositionDampening = 10;
    public int RotationDampening = 10;
    public int SmartRollAngle = 45;
    public float PointerScale = 1f;

    // Wrist panel
    public bool HideWristOverlay = false;
    public bool AllowWristMovement = true;
    public float WristOpacity = 1f;
    public int WristClipAngle = 45;
    public float WristScale = 0.17f;
    public Vector3 WristOffsets = new Vector3(-0.0500867f, -0.0006036162f, -0.149436f);
    public Vector3 WristRotation = new Vector3(-2.668f, -273.702f, -129.031f);
    public bool ContinentalTimeFormat = false;
    public int DateFormat = 0;
    public bool AlwaysShowDetailedInformation = false;
    public bool DefaultShowBatteryPercentage = false;
    public bool AutoMediaDetection = true;
    public bool MediaThemeing = false;
    public int BatteryFontScale = 100;

    // Theme
    public bool UseDarkTheme = true;
    public float AdaptiveColor = 0.5f;
    public Color AccentColor = new Color(0f, 0.85f, 0.65f, 1f);
    public bool HideTooltips = false;

    // Notifications: width in metres and offset from the tracked point (right, up, forward)
    public float NotificationScale = 0.3f;
    public Vector3 NotificationOffsets = new Vector3(0f, -0.15f, 0.7f);

    // Night light: hours on a 12-hour clock, AMPM true means AM
    public bool NightLight = false;
    public float NightLightIntensity = 0.5f;
    public bool NightLightSchedule = false;
    public int NightLightStartHour = 9;
    public bool NightLightStartAMPM = false;
    public int NightLightEndHour = 7;
    public bool NightLightEndAMPM = true;

    // Keyboard
    public float KeyboardOpacity = 1f;
    public bool KeyboardTypingSounds = true;
    public bool ForceJISKeyboard = false;
    public int KeyboardSoundpackIndex = 0;
    public string KeyboardSoundpackName = "Default";
}
