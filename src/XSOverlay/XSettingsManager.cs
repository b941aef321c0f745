/*
 * Manages the app's single settings object. At Awake it loads the settings from a JSON file under
 * Unity's persistent data path, or writes fresh defaults when no file exists, and keeps them in
 * memory as a ScriptableObject. SetSetting changes one setting by name: it parses the string
 * value, applies side effects on overlays, SteamVR settings or theme events, then raises a
 * changed-setting event and saves. Saving first captures the wrist overlay's pose, and loading
 * restores that pose, snapping it back to a per-hand default point when it lies too far away. The
 * component also writes SteamVR supersampling and input-priority keys through OpenVR.Settings, and
 * it creates or reads a simulator control binding file. Awake must run before everything else,
 * since it sets the save path, the Instance singleton and the Settings object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DG.Tweening;
using Microsoft.Win32;
using Newtonsoft.Json;
using UnityEngine;
using Valve.VR;
using static XSOverlay.Websockets.API.Objects;
using Application = UnityEngine.Application;
using Formatting = Newtonsoft.Json.Formatting;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using System.Runtime.Serialization.Formatters.Binary;

namespace XSOverlay
{
    /// <summary>
    /// Kept across scene loads by DontDestroyOnLoad and exposed through the static Instance.
    /// </summary>
    public class XSettingsManager: MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to run Awake; a later instance that finds it already taken
        /// calls Destroy on itself and leaves Instance pointing at the first one.
        /// </summary>
        public static XSettingsManager Instance;

        /// <summary>
        /// Holds every persisted value. It is created once in Awake and afterwards only overwritten
        /// in place by FromJsonOverwrite, so the same object stays referenced across loads and
        /// resets.
        /// </summary>
        public XSSettings Settings;

        /// <summary>
        /// Wrist overlay whose local pose and width are stored in Settings on save and restored on
        /// load; it must be assigned in the inspector before Awake, because loading reads and moves
        /// it.
        /// </summary>
        [SerializeField]
        Unity_Overlay SVR_WristOverlay = null;
        /// <summary>
        /// World-space anchors for the wrist overlay on each hand. SetWristOffsets copies their
        /// pose when resetting, and the store and load checks measure the overlay's distance from
        /// the anchor of the non-dominant hand.
        /// </summary>
        public Transform WristDefaultPointLeft = null;
        public Transform WristDefaultPointRight = null;

        /// <summary>
        /// Popup whose widthInMeters follows NotificationScale, both at load and when that setting
        /// changes.
        /// </summary>
        [SerializeField]
        Unity_Overlay NotificationPopupOverlay = null;
        /// <summary>
        /// Tracker whose offset mirrors NotificationOffsets, both at load and when each axis
        /// changes.
        /// </summary>
        [SerializeField]
        TrackToObject NotificationTracker = null;

        /// <summary>
        /// Keyboard overlay whose opacity follows the KeyboardOpacity slider and the stored value.
        /// </summary>
        [SerializeField]
        Unity_Overlay KeyboardOverlay;
        [SerializeField]
        UnityEngine.UI.Toggle KeyboardAudioToggle;
        [SerializeField]
        UnityEngine.UI.Toggle KeyboardJISToggle;
        [SerializeField]
        UnityEngine.UI.Slider KeyboardOpacity;

        [SerializeField]
        UnityEngine.UI.Button ButtonResetSettings;

        [SerializeField]
        UnityEngine.UI.Image ColorSwatch;

        /// <summary>
        /// Local pose, in metres and Euler degrees, that ResetWristPosition restores on the wrist
        /// overlay; unlike SetWristOffsets, that path does not use the default-point transforms.
        /// </summary>
        Vector3 WristOffsetsDefault = new Vector3(-0.0500867f, -0.0006036162f, -0.149436f);
        Vector3 WristRotationDefault = new Vector3(-2.668f, -273.702f, -129.031f);

        /// <summary>
        /// Folder under Application.persistentDataPath. It stays null until Awake sets it, so
        /// FilePath and OldFilePath must not run before then.
        /// </summary>
        string SaveDataPath;
        /// <summary>
        /// Gate for SaveSettings: it stays false until a config has been loaded or freshly written,
        /// so no save can overwrite the file before loading finishes.
        /// </summary>
        public bool IsSettingsExist = false;

        public static event Action OnSwitchInputMethod;

        /// <summary>
        /// Initialised with an empty delegate so the unconditional invoke in SetSetting works with
        /// no subscribers; it is raised with the current NightLight flag after any setting whose
        /// name starts with NightLight.
        /// </summary>
        public static event Action<bool> SetNightLight = delegate { };

        /// <summary>
        /// Subscribers to both theme events receive Color.black and false at every call in this
        /// class, while the changed values themselves are in Settings.
        /// </summary>
        public static event Action<Color, bool> UpdateMainColorTheme = delegate { };
        public static event Action<Color, bool> UpdateAccentColors = delegate { };

        /// <summary>
        /// Template written to the simulator binding file when that file does not exist: every
        /// action key with an empty binding.
        /// </summary>
        Dictionary<string, string> DefaultSimFile = new Dictionary<string, string>
        {
            {"Sim_EnterSimulationMode", "" },
            {"Sim_GrabWindow", "" },
            {"Sim_PushWindow", "" },
            {"Sim_PullWindow", "" },
            {"Sim_ScaleWindowUp", "" },
            {"Sim_ScaleWindowDown", "" },
            {"Sim_Interact", "" },
            {"Sim_CreateWindow", "" }
        };

        /// <summary>
        /// Replaced by the parsed binding file when it already exists at startup; on a run where
        /// the file is only being created, it stays this empty dictionary.
        /// </summary>
        public Dictionary<string, string> Sim_Controls = new Dictionary<string, string>();

        /// <summary>
        /// Order matters: logging, save path, singleton, then a new Settings object that
        /// LoadSettings overwrites in place. LoadSettings also touches UI and wrist overlay fields,
        /// which are serialized references already set when Awake runs.
        /// </summary>
        void Awake()
        {
            StartupLogging();

            SaveDataPath = Application.persistentDataPath + "/config";

            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                //adding a new single instance means an old one got orphaned, which shouldn't be happening ever so just destroy it since it's a Monobehavior.
                Destroy(this);
            }

            Settings = ScriptableObject.CreateInstance<XSSettings>();
            // Keeps this object, and with it Settings, alive across scene changes.
            DontDestroyOnLoad(this);
            LoadSettings();
            SetupSimulatorControlFiles();

            // Presizes DOTween's pools for 5000 tweeners and 50 sequences.
            DOTween.SetTweensCapacity(5000, 50);
        }

        /// <summary>
        /// Awake has already run when OnEnable fires, so the UI listeners added here are not yet
        /// attached while LoadSettings pushes values into the slider and toggles at startup.
        /// </summary>
        void OnEnable()
        {
            SubscribeToEvents();
        }

        void OnDisable()
        {
            UnsubscribeToEvents();
        }

        /// <summary>
        /// Writes the build number and hardware details to the log once at startup, before any
        /// config is read.
        /// </summary>
        void StartupLogging()
        {
            XSTools.log("Starting up...");
            XSTools.log("Build Number : " + Application.version);
            XSTools.log("\n\n--- SYSTEM SPECS ---\n");
            XSTools.log($"GPU: {SystemInfo.graphicsDeviceName} | VRAM: {SystemInfo.graphicsMemorySize} | {SystemInfo.graphicsDeviceVersion}\n");
            XSTools.log($"CPU: {SystemInfo.processorType} | THREAD COUNT: {SystemInfo.processorCount} | CLOCK: {SystemInfo.processorFrequency}MHz\n");
            XSTools.log($"SYSTEM MEMORY: {SystemInfo.systemMemorySize}MB\n");
            XSTools.log($"OPERATING SYSTEM: {System.Environment.OSVersion.VersionString}");
            XSTools.log("\n\n--- END SYSTEM SPECS ---\n\n");
        }

        bool FolderExists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// Does nothing until IsSettingsExist is set. It first captures the wrist overlay pose into
        /// Settings so the JSON holds the current wrist position, creates the folder if needed, and
        /// then overwrites the whole file with pretty-printed JsonUtility output.
        /// </summary>
        public void SaveSettings()
        {
            if (IsSettingsExist)
            {
                StoreWristOffsets();
                if (!FolderExists(SaveDataPath))
                {
                    Directory.CreateDirectory(SaveDataPath);
                }
                var settingsJson = UnityEngine.JsonUtility.ToJson(Settings, true);
                File.WriteAllText(FilePath(), settingsJson);
                XSTools.log("Saved config to: " + SaveDataPath);
            }
        }

        /// <summary>
        /// When a file is present, its fields are laid over the existing Settings, so fields absent
        /// from an older file keep the defaults already in the object; when no file exists,
        /// ResetSettings writes and loads defaults. UI setup, wrist pose and version follow in that
        /// order.
        /// </summary>
        public void LoadSettings()
        {
			if (File.Exists(FilePath()))
            {
                IsSettingsExist = true;

                UnityEngine.JsonUtility.FromJsonOverwrite(File.ReadAllText(FilePath()), Settings);
                XSTools.log($"Loaded config file from: {SaveDataPath}");

                //Special fix for configs before Emulate Mouse switch input method
                if (Settings.VersionNumber < 600)
                {
                    XSTools.log("Old user detected, setting mouse input method to Emulate Mouse for first startup!");
                    Settings.InputMethod = InputMethods.EmulateMouse;
                }
            }
            else
            {
                XSTools.log("New user detected, initializing fresh settings!");
                ResetSettings();
            }

            InitializeOldUI();
            LoadWristOffsets();
            // Runs after LoadWristOffsets so that method's version check also sees the version
            // from the file rather than the running build's.
            SetVersion();
            // Keeps GrabSensitivity within 0.1–0.75 even when it comes from a hand-edited file:
            // 0.05 becomes 0.1 and 0.9 becomes 0.75.
            Settings.GrabSensitivity = Mathf.Clamp(Settings.GrabSensitivity, 0.1f, 0.75f);
        }

        /// <summary>
        /// Application.version must be a plain integer string; Convert.ToInt32 throws
        /// FormatException for anything else, such as a dotted version.
        /// </summary>
        void SetVersion()
        {
            Settings.VersionNumber = Convert.ToInt32(Application.version);
        }

        /// <summary>
        /// Assigns a random GUID only when none is stored, then saves at once, so later calls find
        /// it in Settings.UUID and leave it unchanged.
        /// </summary>
        public void GetUUID()
        {
            if (String.IsNullOrEmpty(Settings.UUID))
            {
                Settings.UUID = Guid.NewGuid().ToString();
                SaveSettings();
            }
        }
        
        /// <summary>
        /// Reads the pre-JSON binary save, which holds the JSON text as one serialized string, and
        /// lays it over Settings. OldFilePath must exist, because FileMode.Open throws when the
        /// file is missing.
        /// </summary>
        void CheckAndLoadOldSettingsFormat()
        {
            BinaryFormatter bf = new BinaryFormatter();
            // The binder throws for every type the formatter asks it to resolve, so any payload
            // that needs a type lookup ends in SerializationException instead of an object.
            bf.Binder = new StringOnlyBinder();
            FileStream file = File.Open(OldFilePath(), FileMode.Open);
            UnityEngine.JsonUtility.FromJsonOverwrite((string)bf.Deserialize(file), Settings);
            file.Close();
            IsSettingsExist = true;
            XSTools.log("Loading old save file found from previous version of XSOverlay, as the save format has changed and it needs to be converted. This should only happen once!!!");
        }

        //the old save file only ever holds a single string, so no other type may be bound while reading it.
        sealed class StringOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Throws for every assembly and type name, ending deserialization with the rejected
            /// type name in the message.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in old settings file: " + typeName);
            }
        }

        /// <summary>
        /// Ensures the Etc folder exists, then either writes the empty-binding template or loads
        /// the existing bindings into Sim_Controls; a malformed file makes JsonConvert throw here,
        /// during Awake.
        /// </summary>
        public void SetupSimulatorControlFiles()
        {
            //Setup Simulator controls
            CheckForEtcFolder();     

            var fileJson = JsonConvert.SerializeObject(DefaultSimFile, Formatting.Indented);
            var filePath = Application.dataPath + "/StreamingAssets/Etc/" + "SimControlBindings.json";
            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, fileJson);
                XSTools.log("Creating Simulation Control Files, as they were missing.");
            }
            else
            {
                var jsonString = File.ReadAllText(filePath);
                Sim_Controls = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
                XSTools.log("File for Simulation controls already exists! Initializing...");
            }
        }
        
        /// <summary>
        /// Directory.CreateDirectory also creates a missing StreamingAssets parent along the way.
        /// </summary>
        void CheckForEtcFolder()
        {
            var etcFolder = Application.dataPath + "/StreamingAssets/Etc/";
            
            if (!FolderExists(etcFolder))
            {
                XSTools.log("No folder for Etc files found, creating it at " + etcFolder);
                Directory.CreateDirectory(etcFolder);
            }
        }

        /// <summary>
        /// Maps three flags to DateFormat 0, 1 or 2. The checks run in order and the last true flag
        /// wins: ddFirst and yyFirst both true gives 2, and all false leaves DateFormat unchanged.
        /// </summary>
        private void ChangeDateFormat(bool ddFirst, bool mmFirst, bool yyFirst)
        {
            if (ddFirst)
            {
                Settings.DateFormat = 0;
            }

            if (mmFirst)
            {
                Settings.DateFormat = 1;
            }

            if (yyFirst)
            {
                Settings.DateFormat = 2;
            }
        }

        /// <summary>
        /// Moves the wrist overlay to the hand opposite the new dominant hand and snaps it to that
        /// hand's default point.
        /// </summary>
        void ChangeDominantHand(bool left)
        {
            SetWristOffsets(left, true);
        }

        /// <summary>
        /// Rebuilds AccentColor with one channel replaced (0 red, 1 green, 2 blue); for example,
        /// channel 1 with 0.4 on (1, 0.2, 0.2) gives (1, 0.4, 0.2). Any other channel leaves RGB as
        /// it is, yet alpha is still forced to 1 and both theme events still fire.
        /// </summary>
        public void ChangeColorChannel(int channel, float value)
        {
            // i'm sorry
            switch (channel)
            {
                case 0:
                    Settings.AccentColor = new Color(value, Settings.AccentColor.g, Settings.AccentColor.b);
                    break;
                case 1:
                    Settings.AccentColor = new Color(Settings.AccentColor.r, value, Settings.AccentColor.b);
                    break;
                case 2:
                    Settings.AccentColor = new Color(Settings.AccentColor.r, Settings.AccentColor.g, value);
                    break;
            }

            Settings.AccentColor.a = 1f;

            UpdateAccentColors?.Invoke(Color.black, false);
            UpdateMainColorTheme?.Invoke(Color.black, false);
        }

        /// <summary>
        /// Replaces the config file with one built from a fresh XSSettings, then reads that file
        /// back into the existing Settings object so references to it stay valid. Theme events
        /// fire, the wrist overlay is reloaded from the default offsets, and IsSettingsExist is set
        /// at the end, enabling later saves.
        /// </summary>
        public void ResetSettings()
        {
            if (!System.IO.Directory.Exists(SaveDataPath))
            {
                System.IO.Directory.CreateDirectory(SaveDataPath);
            }

            if (File.Exists(FilePath()))
            {
                File.Delete(FilePath());
            }

            // The defaults are whatever XSSettings gives its fields when created.
            var settings = ScriptableObject.CreateInstance<XSSettings>();
            File.WriteAllText(FilePath(), UnityEngine.JsonUtility.ToJson(settings, true));

            var settingsSaveData = File.ReadAllText(FilePath());
            UnityEngine.JsonUtility.FromJsonOverwrite(settingsSaveData, Settings);
            Debug.Log(settingsSaveData);
            
            UpdateMainColorTheme?.Invoke(Color.black, false);
            UpdateAccentColors?.Invoke(Color.black, false);

            LoadWristOffsets();
            IsSettingsExist = true;
        }

        void SendAnalyticsChangedSetting(string name, string value, string value1, bool sendAnalytics, bool forceNow)
        {
        }

        //this is always the proper way to change the settings to write it to the save file. Always do
        //the switch here if you need to do something special when your setting changes!
        public void SetSetting(string name, string value, string value1, bool sendAnalytics=true)
        {
            //We make a copy of the value here because we need it later for the actual settings.
            //Use this value instead of the given value parameter in the switch code!
            string finalvalue = value;
            // Stays true on every path through the switch, so each call that gets past it ends
            // with SaveSettings.
            bool success = true;

            // Built on every call but used only by the link cases, which set its title and queue
            // it through the event system.
            var NotificationData = new NotificationObject
            {
                messageType = 1,
                timeout = 5,
                sourceApp = "XSOverlay Help Button",
                audioPath = "default",
                volume = 0.5f,
            };


            // Dispatches on the exact, case-sensitive setting name. Booleans use bool.Parse, which
            // accepts true or false in any letter case; floats use invariant-culture float.Parse,
            // so "0.5" works under any locale; ints and enums use int.Parse. A value that fails to
            // parse throws out of this method before the event and the save below. Names with no
            // case fall through and are still announced and saved, and action names ignore value.
            switch (name)
            {
                case "AllowAdminPermissions":
                    Settings.AllowAdminPermissions = bool.Parse(finalvalue);
                    break;
                case "DominantHand":
                    // The int is cast straight to Handedness; ChangeDominantHand then receives
                    // true only for Left, which moves the wrist to the right hand and resets its
                    // pose.
                    Settings.DominantHand = (Handedness)int.Parse(finalvalue);
                    ChangeDominantHand(Settings.DominantHand == Handedness.Left);
                    break;
                case "Language":
                    Settings.Language = int.Parse(finalvalue);
                    // value1 is read only here, as the language pack URL stored next to the index.
                    Settings.LanguageURL = value1;
                    LocalizationLoader.Instance.LanguagePackLoaded = false;
                    break;
                case "InputMethod":
                    Settings.InputMethod = (InputMethods) int.Parse(finalvalue);

                    //PostEvents for any input system changed listeners, Mouse Controller for instance to handle input method changes
                    XSOEventSystem.Current.EventSwitchInputMethod();

                    break;
                case "AutomaticMouseControl":
                    Settings.AutomaticMouseControl = bool.Parse(finalvalue);
                    break;
                case "DoubleClickDelay":
                    Settings.DoubleClickDelay = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "ScrollSpeed":
                    Settings.ScrollSpeed = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "DiscordRichPresence":
                    Settings.DiscordRichPresence = bool.Parse(finalvalue);
                    break;
                case "LowBatterySound":
                    Settings.LowBatterySound = bool.Parse(finalvalue);
                    break;
                case "LowBatteryWarningPercent":
                    Settings.LowBatteryWarningPercent = int.Parse(finalvalue);
                    break;
                case "HapticsStrength":
                    Settings.HapticsStrength = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "SendAnalytics":
                    SendAnalyticsChangedSetting(name, value, value1, sendAnalytics, true);
                    Settings.SendAnalytics = bool.Parse(finalvalue);
                    break;
                case "FavoriteLayout":
                    Settings.FavoriteLayout = finalvalue;
                    break;
                case "CaptureMethod":
                    Settings.CaptureMethod = (CaptureAPIs) int.Parse(finalvalue);
                    break;
                case "ShowWindowPreviews":
                    Settings.ShowWindowPreviews = bool.Parse(finalvalue);
                    break;
                case "CurvedOverlays":
                    Settings.CurvedOverlays = bool.Parse(finalvalue);
                    // Turning curves off resets curve and cache state on the overlay manager;
                    // turning them on asks it to recover the curve status.
                    if (!Settings.CurvedOverlays)
                    {
                        Overlay_Manager.Instance.ResetCurvedAndCacheStatus();
                    }
                    else
                    {
                        Overlay_Manager.Instance.RecoverCurveStatus();
                    }
                    break;
                case "AutoRecenter":
                    Settings.AutoRecenter = bool.Parse(finalvalue);
                    break;
                case "InvertScaleGesture":
                    Settings.InvertScaleGesture = bool.Parse(finalvalue);
                    break;
                case "OverlayCurveBias":
                    Settings.OverlayCurveBias = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "OverlayClipAngle":
                    Settings.OverlayClipAngle = int.Parse(finalvalue);
                    break;
                case "OverlayDefaultScale":
                    Settings.OverlayDefaultScale = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "OverlayDefaultOpacity":
                    Settings.OverlayDefaultOpacity = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "OverlayDefaultMinFPS":
                    Settings.OverlayDefaultMinFPS = int.Parse(finalvalue);
                    break;
                case "OverlayDefaultMaxFPS":
                    Settings.OverlayDefaultMaxFPS = int.Parse(finalvalue);
                    break;
                case "AimTarget":
                    Settings.AimTarget = int.Parse(finalvalue);
                    break;
                case "AimAtTarget":
                    Settings.AimAtTarget = bool.Parse(finalvalue);
                    break;
                case "GrabSensitivity":
                    Settings.GrabSensitivity = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    Settings.GrabSensitivity = Mathf.Clamp(Settings.GrabSensitivity, 0.1f, 0.75f);
                    break;
                case "PushSpeed":
                    Settings.PushSpeed = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "ScaleSpeed":
                    Settings.ScaleSpeed = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "PositionDampening":
                    Settings.PositionDampening = int.Parse(finalvalue);
                    break;
                case "RotationDampening":
                    Settings.RotationDampening = int.Parse(finalvalue);
                    break;
                case "SmartRollAngle":
                    Settings.SmartRollAngle = int.Parse(finalvalue);
                    break;
                case "HideWristOverlay":
                    Settings.HideWristOverlay = bool.Parse(finalvalue);
                    break;
                case "AllowWristMovement":
                    Settings.AllowWristMovement = bool.Parse(finalvalue);
                    // Applies the flag to the live wrist overlay's isMoveable immediately, not
                    // only to the stored value.
                    Overlay_Manager.Instance.WristOverlaySteamVROverlay.isMoveable = Settings.AllowWristMovement;
                    break;
                case "ResetWristPosition":
                    // Restores the default local pose and a 0.17 m width on all three width
                    // fields, then StoreWristOffsets copies them into Settings. If the reset pose
                    // is more than 0.1 m from the current hand's default point, that copy skips
                    // position and rotation, though WristScale is still taken.
                    SVR_WristOverlay.transform.localPosition = WristOffsetsDefault;
                    SVR_WristOverlay.transform.localRotation = Quaternion.Euler(WristRotationDefault);
                    SVR_WristOverlay.widthInMeters = 0.17f;
                    SVR_WristOverlay.UntouchedWidthInMeters = 0.17f;
                    SVR_WristOverlay.savedWidthInMeters = 0.17f;
                    StoreWristOffsets();
                    break;
                case "WristOpacity":
                    Settings.WristOpacity = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    WristOverlay.Instance.SetOpacity(Settings.WristOpacity);
                    break;
                case "WristClipAngle":
                    Settings.WristClipAngle = int.Parse(finalvalue);
                    break;
                case "ContinentalTimeFormat":
                    Settings.ContinentalTimeFormat = bool.Parse(finalvalue);
                    break;
                case "DateFormat":
                    Settings.DateFormat = int.Parse(finalvalue);
                    break;
                case "AlwaysShowDetailedInformation":
                    Settings.AlwaysShowDetailedInformation = bool.Parse(finalvalue);
                    break;
                case "DefaultShowBatteryPercentage":
                    Settings.DefaultShowBatteryPercentage = bool.Parse(finalvalue);
                    break;
                case "AutoMediaDetection":
                    Settings.AutoMediaDetection = bool.Parse(finalvalue);
                    break;
                case "MediaThemeing":
                    Settings.MediaThemeing = bool.Parse(finalvalue);
                    break;
                case "BatteryFontScale":
                    Settings.BatteryFontScale = int.Parse(finalvalue);
                    break;
                case "UseDarkTheme":
                    Settings.UseDarkTheme = bool.Parse(finalvalue);
                    UpdateMainColorTheme?.Invoke(Color.black, false);
                    break;
                case "AdaptiveColor":
                    Settings.AdaptiveColor = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    UpdateMainColorTheme?.Invoke(Color.black, false);
                    break;
                case "AccentColorR":
                    // Each channel goes through ChangeColorChannel, which also raises both theme
                    // events.
                    ChangeColorChannel(0, float.Parse(finalvalue, CultureInfo.InvariantCulture));
                    break;
                case "AccentColorG":
                    ChangeColorChannel(1, float.Parse(finalvalue, CultureInfo.InvariantCulture));
                    break;
                case "AccentColorB":
                    ChangeColorChannel(2, float.Parse(finalvalue, CultureInfo.InvariantCulture));
                    break;
                case "HideTooltips":
                    Settings.HideTooltips = bool.Parse(finalvalue);
                    // Sends a hide for any visible tooltip first, then signals listeners that the
                    // visibility setting changed.
                    XSOEventSystem.Current.EventShowTooltip(false);
                    XSOEventSystem.Current.EventUpdateTooltipVisibility();
                    break;
                case "PointerScale":
                    Settings.PointerScale = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    XSOEventSystem.Current.EventSetPointerScale(Settings.PointerScale);
                    break;
                case "NotificationScale":
                    var notiscale = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    // Values within 0.1 of zero snap to 0: 0.05 and -0.09 become 0, while 0.1
                    // stays 0.1. For the scale, any entry below 0.1 therefore gives a zero-width
                    // popup.
                    if (Mathf.Abs(notiscale) < 0.1f) notiscale = 0;

                    Settings.NotificationScale = notiscale;
                    NotificationPopupOverlay.widthInMeters = notiscale;
                    break;
                case "NotificationPositionX":
                    var noti_x = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    // Same dead zone as the scale; each axis is written to both Settings and the
                    // live tracker, so the popup moves at once.
                    if (Mathf.Abs(noti_x) < 0.1f) noti_x = 0;

                    Settings.NotificationOffsets.x = noti_x;
                    NotificationTracker.offset.x = noti_x;
                    break;
                case "NotificationPositionY":
                    var noti_y = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    if (Mathf.Abs(noti_y) < 0.1f) noti_y = 0;

                    NotificationTracker.offset.y = noti_y;
                    Settings.NotificationOffsets.y = noti_y;
                    break;
                case "NotificationPositionZ":
                    var noti_z = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    if (Mathf.Abs(noti_z) < 0.1f) noti_z = 0;

                    NotificationTracker.offset.z = noti_z;
                    Settings.NotificationOffsets.z = noti_z;
                    break;
                case "SmallNotificationTest":
                    XSTools.log("Sending Test Notification - Small");
                    NotificationHandler.Instance.CreateSmallTestNotification();
                    break;
                case "LargeNotificationTest":
                    XSTools.log("Sending Test Notification - Large");
                    NotificationHandler.Instance.CreateLargeTestNotification();
                    break;
                case "ForceHigherQualityOverlays":
                    Settings.ForceHigherQualityOverlays = bool.Parse(finalvalue);
                    // When the flag is false, OverrideSteamVRVrSettingsAutoRenderScale returns
                    // without writing anything to SteamVR.
                    OverrideSteamVRVrSettingsAutoRenderScale();
                    break;
                case "BlockInputToBackgroundApplication":
                    Settings.BlockInputToBackgroundApplication = bool.Parse(finalvalue);
                    // Writes the flag into SteamVR's globalActionSetPriority key right away.
                    SetInputBlocking(Settings.BlockInputToBackgroundApplication);
                    break;
                case "InputBlockingBehavior":
                    // Read only by OnToggleLayoutMode, which ties input blocking to layout mode
                    // when this equals OnLayoutMode.
                    Settings.InputBlockingBehavior = (InputBlockingBehavior) int.Parse(finalvalue);
                    break;
                case "NightLight":
                    Settings.NightLight = bool.Parse(finalvalue);
                    break;
                case "NightLightIntensity":
                    Settings.NightLightIntensity = float.Parse(finalvalue, CultureInfo.InvariantCulture);
                    break;
                case "NightLightSchedule":
                    Settings.NightLightSchedule = bool.Parse(finalvalue);
                    break;
                case "NightLightStartHour":
                    Settings.NightLightStartHour = int.Parse(finalvalue);
                    break;
                case "NightLightEndHour":
                    Settings.NightLightEndHour = int.Parse(finalvalue);
                    break;
                case "NightLightStartAMPM":
                    Settings.NightLightStartAMPM = bool.Parse(finalvalue);
                    break;
                case "NightLightEndAMPM":
                    Settings.NightLightEndAMPM = bool.Parse(finalvalue);
                    break;
                case "EasterEggBee":
                    // Only a true value unlocks; false still reaches the event and save below.
                    if (bool.Parse(finalvalue)) EasterEggHandler.Instance.UnlockBee(transform);
                    break;
                case "Documentation":
                    // Each link case opens the desktop browser and queues a notification (timeout
                    // 5, volume 0.5) whose title starts with the setting name.
                    Application.OpenURL("https://docs.overlay-app.example/");
                    NotificationData.title = name + " link opened in desktop browser!";
                    XSOEventSystem.Current.EventQueueNotification(NotificationData);
                    break;
                case "Discord":
                    Application.OpenURL("https://chat.overlay-app.example/invite");
                    NotificationData.title = name + " link opened in desktop browser!";
                    XSOEventSystem.Current.EventQueueNotification(NotificationData);
                    break;
                case "Twitter":
                    Application.OpenURL("https://social.overlay-app.example/dev");
                    NotificationData.title = name + " link opened in desktop browser!";
                    XSOEventSystem.Current.EventQueueNotification(NotificationData);
                    break;
                case "Github":
                    Application.OpenURL("https://issues.overlay-app.example/new");
                    NotificationData.title = name + " link opened in desktop browser!";
                    XSOEventSystem.Current.EventQueueNotification(NotificationData);
                    break;
                case "Steam":
                    Application.OpenURL("https://community.overlay-app.example/discussions/");
                    NotificationData.title = name + " link opened in desktop browser!";
                    XSOEventSystem.Current.EventQueueNotification(NotificationData);
                    break;
                case "Crowdin":
                    Application.OpenURL("https://translate.overlay-app.example/project");
                    NotificationData.title = name + " link opened in desktop browser!";
                    XSOEventSystem.Current.EventQueueNotification(NotificationData);
                    break;
            }

            // Any NightLight setting re-applies the night light to the overlays that carry it.
            if (name.StartsWith("NightLight")) SetNightLight(Settings.NightLight);
            SendAnalyticsChangedSetting(name, value, value1, sendAnalytics, false);
            // Raised for every name, after the switch and before saving, including names that
            // matched no case.
            XSOEventSystem.Current.EventChangedSetting();


            if (success)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Copies loaded values into the legacy keyboard controls and the notification popup.
        /// Assigning the slider value raises onValueChanged, which at startup has no listener yet
        /// because OnEnable runs after Awake.
        /// </summary>
        public void InitializeOldUI()
        {
            //all the setup for the legacy UI if it needs it, go here.

            KeyboardOpacity.value = Settings.KeyboardOpacity;
            KeyboardOverlay.opacity = Settings.KeyboardOpacity;
            KeyboardAudioToggle.isOn = Settings.KeyboardTypingSounds;
            KeyboardJISToggle.isOn = Settings.ForceJISKeyboard;
            NotificationPopupOverlay.widthInMeters = Settings.NotificationScale;
            NotificationTracker.offset = Settings.NotificationOffsets;
        }

        /// <summary>
        /// SteamVRInitialized re-applies the supersampling override once the runtime is up, since
        /// OpenVR.Settings needs a running session. The two UI listeners write straight into
        /// Settings without saving, so those values reach disk on the next SaveSettings.
        /// </summary>
        void SubscribeToEvents()
        {
            SteamVR.SteamVRInitialized += OverrideSteamVRVrSettingsAutoRenderScale;

            XSOEventSystem.OnToggleLayoutMode += OnToggleLayoutMode;
            XSOEventSystem.OnGrabbedOrDroppedOverlay += OnGrabDropOverlay;

            KeyboardOpacity.onValueChanged.AddListener(value =>
            {
                Settings.KeyboardOpacity = value;
                KeyboardOverlay.opacity = value;
            });

            KeyboardAudioToggle.onValueChanged.AddListener(value =>
            {
                Settings.KeyboardTypingSounds = value;
            });
        }

        public void UnsubscribeToEvents()
        {
            SteamVR.SteamVRInitialized -= OverrideSteamVRVrSettingsAutoRenderScale;
            XSOEventSystem.OnToggleLayoutMode -= OnToggleLayoutMode;
            XSOEventSystem.OnGrabbedOrDroppedOverlay -= OnGrabDropOverlay;
        }

        /// <summary>
        /// With InputBlockingBehavior set to OnLayoutMode, global input priority follows layout
        /// mode: true while layout mode is active, false when leaving it. Other behaviours ignore
        /// the toggle.
        /// </summary>
        public void OnToggleLayoutMode(bool active)
        {
            if (Settings.InputBlockingBehavior == InputBlockingBehavior.OnLayoutMode)
            {
                SetInputBlocking(active);
            }
        }

        /// <summary>
        /// Saves when the wrist overlay is released, which through StoreWristOffsets records its
        /// new pose; grabs and other overlays are ignored.
        /// </summary>
        public void OnGrabDropOverlay(Unity_Overlay overlay, Raycaster.DeviceIdxFetch deviceIdxFetch, bool grabbed)
        {
            if (overlay == SVR_WristOverlay)
            {
                if (!grabbed)
                {
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Writes nothing unless ForceHigherQualityOverlays is set. If SteamVR is not already in
        /// manual supersampling, it sets scale 1 and turns manual mode on; it always sets the
        /// compositor scale to 2.5. It then reads both back and derives the GPU speed values from
        /// the compositor value, or from the base scale when the compositor reads 0.
        /// </summary>
        public void OverrideSteamVRVrSettingsAutoRenderScale()
        {

            if (Settings.ForceHigherQualityOverlays)
            {
                XSTools.log("Attempting to overwrite SteamVR vrsettings to force higher quality overlays...");
                XSTools.log($"System VRAM Total: {SystemInfo.graphicsMemorySize}MB");

                // One error variable is passed by reference to every call below, so it only ever
                // holds the status of the latest call.
                var error = EVRSettingsError.None;

                //if we want to, we can use more advanced settings to adjust things, but for now this is easier.
                if (!OpenVR.Settings.GetBool("steamvr", "supersampleManualOverride", ref error))
                {
                    OpenVR.Settings.SetFloat("steamvr", "supersampleScale", 1, ref error); //from 1.2, XSO overlays are always properly downsampled to fit the expected aspect ratio so it's safe to force this.
                    OpenVR.Settings.SetBool("steamvr", "supersampleManualOverride", true, ref error); //Ignore what the rest of the world says and go my way.
                }

                OpenVR.Settings.SetFloat("steamvr", "supersampleScaleCompositor", 2.5f, ref error);

                var steamvrScale = OpenVR.Settings.GetFloat("steamvr", "supersampleScale", ref error);
                var steamvrScaleOverride = OpenVR.Settings.GetFloat("steamvr", "supersampleScaleCompositor", ref error);

                // If the compositor value reads back as 2.5, baseSupersampling is 2.5 and
                // gpuSpeedOverride below is 2500.
                var baseSupersampling = steamvrScaleOverride == 0 ? steamvrScale : steamvrScaleOverride;

                //allow the GPU to consider up to 10 levels of upgrades for video quality. Does that even do anything!!!
                int gpuSpeedOverride = (int) (baseSupersampling * 1000);
                // Writes the same value to the keys gpuSpeed0 through gpuSpeed9.
                for (int i = 0; i < 10; i++)
                {
                    OpenVR.Settings.SetInt32("GpuSpeed", $"gpuSpeed{i}", gpuSpeedOverride, ref error);
                }

                OpenVR.Settings.SetInt32("GpuSpeed", "gpuSpeedHorsepower", gpuSpeedOverride, ref error);

                //this is TECHNICALLY supposed to be ignored but, we can still write it anyway!
                OpenVR.Settings.SetFloat("GpuSpeed", "gpuSpeedRenderTargetScale", baseSupersampling, ref error);
            }
        }

        /// <summary>
        /// true writes globalActionSetPriority as true and logs "allow"; false writes false and
        /// logs "disallow". Only this single write's error is checked and logged.
        /// </summary>
        public void SetInputBlocking(bool takeInput)
        {
            var take_input_string = takeInput ? "allow" : "disallow";

            XSTools.log("SteamVR Settings has been overridden to " + take_input_string + " Overlay Global Inputs.");
            var error = EVRSettingsError.None;
            OpenVR.Settings.SetBool("steamvr", "globalActionSetPriority", takeInput, ref error);
            if (error != EVRSettingsError.None)
                Debug.LogError("<b>[SteamVR]</b> Error turning on the Input Blocking flag in steamvr: " + error.ToString());
        }

        /// <summary>
        /// Estimates a scale from VRAM and the headset refresh rate as floor(6.834 × VRAM MB ×
        /// 0.0001 × Hz) × 0.001. For 8192 MB at 90 Hz: 0.8192 × 6.834 × 90 ≈ 503.86, floored to
        /// 503, giving 0.503.
        /// </summary>
        private float GetSuperSamplingBasedOnSystem()
        {
            ////////////////
            /// Super Sampling Scale Method Three: This calculation's numbers can still be revised from actual benchmarks and
            /// largely is something that only matters if the user has not overridden anything in their SteamVR settings.
            /// The math was taken from the response given for this immediately below.
            /// https://steamcommunity.com/app/250820/discussions/0/3202934253842798188/#c4388116589555818591
            //////////////////////
            var trackedPropertyError = ETrackedPropertyError.TrackedProp_Success;
            // Reads the headset's display frequency in Hz; this needs an initialised
            // OpenVR.System.
            var refreshRate = OpenVR.System.GetFloatTrackedDeviceProperty(OpenVR.k_unTrackedDeviceIndex_Hmd, ETrackedDeviceProperty.Prop_DisplayFrequency_Float, ref trackedPropertyError);

            var baseSupersampling = Mathf.Floor(6.834f * (SystemInfo.graphicsMemorySize * 0.0001f) * refreshRate) * 0.001f;

            XSTools.log($"Calculated Supersample Scale Based on System Specs: {baseSupersampling}");
            return baseSupersampling;
        }

        /// <summary>
        /// Reads Steam's install folder from the registry's 32-bit node. Registry.GetValue yields
        /// null when the key is absent, and the as-cast gives null for a non-string value.
        /// </summary>
        public string GetSteamInstallPath()
        {
            //Valve, provide a better API pls. 
            var baseKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Valve\\Steam";

            return Registry.GetValue(baseKey, "InstallPath", null) as string;
        }

        /// <summary>
        /// Returns the raw text of steamvr.vrsettings under that folder, or null when no install
        /// path is found; a missing file makes File.ReadAllText throw.
        /// </summary>
        public string GetSteamVRSettings()
        {
            var installPath = GetSteamInstallPath();
            if (!String.IsNullOrEmpty(installPath))
            {
                return File.ReadAllText(installPath + "/config/steamvr.vrsettings");
            }

            return null;
        }

        /// <summary>
        /// The reference point is the default point on the non-dominant hand, where SetWristOffsets
        /// places the overlay. Width is stored before the check, so it is kept even when the pose
        /// is rejected: an overlay 0.25 m from the point keeps its old offsets but gets a new
        /// WristScale.
        /// </summary>
        void StoreWristOffsets()
        {
            var defaultPoint = Settings.DominantHand == Handedness.Left ? WristDefaultPointRight : WristDefaultPointLeft;

            var distance = Vector3.Distance(SVR_WristOverlay.transform.position, defaultPoint.position);
            Settings.WristScale = SVR_WristOverlay.savedWidthInMeters;
            if (distance > 0.1f)
            {
                //1. special case where this triggers if wrist offsets are bogus and not to be stored. 
                XSTools.log("Wrist offsets are probably bogus. Don't save these. (Controller DC'd?)");
                return;
            }

            Settings.WristOffsets = SVR_WristOverlay.transform.localPosition;
            Settings.WristRotation = SVR_WristOverlay.transform.localRotation.eulerAngles;
        }

        /// <summary>
        /// Applies the stored local pose and width, then measures the resulting world position
        /// against the non-dominant hand's default point. The 0.075 m limit here is tighter than
        /// the 0.1 m used when storing, so a pose saved 0.09 m from the point is reset when it
        /// loads at that same distance.
        /// </summary>
        void LoadWristOffsets()
        {
            SVR_WristOverlay.transform.localPosition = Settings.WristOffsets;
            SVR_WristOverlay.transform.localRotation = Quaternion.Euler(Settings.WristRotation);
            SVR_WristOverlay.savedWidthInMeters = Settings.WristScale;
            SVR_WristOverlay.widthInMeters = Settings.WristScale;
            //extra ones for leftovers because whatever.
            SVR_WristOverlay.UntouchedWidthInMeters = Settings.WristScale;

            var defaultPoint = Settings.DominantHand == Handedness.Left ? WristDefaultPointRight : WristDefaultPointLeft;

            var distance = Vector3.Distance(SVR_WristOverlay.transform.position, defaultPoint.position);

            // Past either limit the overlay snaps to the default point; otherwise only its tracked
            // hand is reassigned and the restored pose stays.
            if (Settings.VersionNumber <= 501 || distance > 0.075f) //set this to zero if you want to delete wrist offsets.
            {
                //kill any bogus stored wrist offsets. this sends them to their spot at the wrist.
                XSTools.log("Correcting potentially bad wrist offsets...");
                SetWristOffsets(Settings.DominantHand == Handedness.Left, true);
            }
            else
            {
                //this will tell the wrist to move if you're mismatched left or right while having valid wrist offsets.
                SetWristOffsets(Settings.DominantHand == Handedness.Left, false);
            }
        }

        /// <summary>
        /// leftHandDominant selects the opposite hand to track: false puts the overlay on the left
        /// hand, true on the right. setDefault copies the chosen default point's world position and
        /// rotation; without it the current pose is kept. Both queued flags are set in every case
        /// so the overlay takes up the new parent and position.
        /// </summary>
        public void SetWristOffsets(bool leftHandDominant, bool setDefault)
        {
            //Pull Wrist overlay off of current device and parent it to new device the controller and attach it to the other hand
            if (!leftHandDominant)
            {
                XSTools.log("Moving Wrist to Left Hand.");
                SVR_WristOverlay.GetComponent<Overlay_TrackDevice>().TrackedDevice = Unity_Overlay.OverlayTrackedDevice.LeftHand;
                if (setDefault)
                {
                    SVR_WristOverlay.transform.position = WristDefaultPointLeft.position;
                    SVR_WristOverlay.transform.rotation = WristDefaultPointLeft.rotation;
                }
            }
            else
            {
                XSTools.log("Moving Wrist to Right Hand.");
                SVR_WristOverlay.GetComponent<Overlay_TrackDevice>().TrackedDevice = Unity_Overlay.OverlayTrackedDevice.RightHand;
                if (setDefault)
                {
                    SVR_WristOverlay.transform.position = WristDefaultPointRight.position;
                    SVR_WristOverlay.transform.rotation = WristDefaultPointRight.rotation;
                }
            }

            SVR_WristOverlay.QueuedToForceParentUpdate = true;
            SVR_WristOverlay.QueuedToForcePositionUpdate = true;
        }

        /// <summary>
        /// Overwrites steamvr.vrsettings in the Steam folder with vrSettings.ToString(), resolved
        /// at run time through dynamic.
        /// </summary>
        void WriteSteamVRSettings(dynamic vrSettings)
        {
            File.WriteAllText(GetSteamInstallPath() + "/config/steamvr.vrsettings", vrSettings.ToString());
        }

        public void ShowBindingsUI()
        {
            SteamVR_Input.OpenBindingUI();
        }

        /// <summary>
        /// Editor sessions use their own file name, so running in the editor neither reads nor
        /// writes the build's config.
        /// </summary>
        string FilePath()
        {
            if (!Application.isEditor)
            {
                return SaveDataPath + "/overlaySettings.json";
            }
            else
            {
                return SaveDataPath + "/overlaySettingsEditorClient.json";
            }
        }

        /// <summary>
        /// Same editor and build split for the binary file read by CheckAndLoadOldSettingsFormat.
        /// </summary>
        string OldFilePath()
        {
            if (!Application.isEditor)
            {
                return SaveDataPath + "/overlaySettings.xs";
            }
            else
            {
                return SaveDataPath + "/overlaySettingsEditorClient.xs";
            }
        }

        void SendSessionQuitAnalytics()
        {
        }
    }
}
