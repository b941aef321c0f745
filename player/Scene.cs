// The host's part of the engine: builds in code the scene that the engine's scene file would
// hold. It creates the GameObjects with the program's real components, wires the references a
// scene holds, gives missing art as blank placeholders, and activates the objects in the order
// the program relies on. It holds no logic of the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lachee.Discord;
using uOSC;
using UnityEngine;
using UnityEngine.UI;
using uWindowCapture;
using Valve.VR;
using XSOverlay;
using XSOverlay.WebApp;
using Page = XSOverlay.WebApp.OverlayWebView.UserInterfacePaths;

namespace Player
{
    public static partial class Scene
    {
        static readonly List<GameObject> Roots = new List<GameObject>();

        public static Unity_SteamVR_Handler SteamVRHandler;
        public static GameObject Head, LeftHand, RightHand;
        public static Raycaster LeftPointer, RightPointer, HeadPointer;
        public static OverlayWindows Prefabs;

        // The engine's data paths: dataPath is the player's folder (StreamingAssets is copied
        // there by the build) unless given; persistentDataPath may be given, else the engine's
        // default.
        public static void SetPaths(string persistentDataPath, string dataPath = null)
        {
            Application.dataPath = Path.GetFullPath(dataPath ?? AppContext.BaseDirectory).TrimEnd('/');
            if (!string.IsNullOrEmpty(persistentDataPath))
            {
                Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.version = "1000";
        }

        public static void Build()
        {
            // Activated in this order: the event system and the log, settings, the message handler
            // and the process handler come before the server bridge; the theme before themed UI;
            // the overlay manager before any pointer; the device list before device events.
            GameObject events = Root("XSOEventSystem");
            events.AddComponent<XSOEventSystem>();
            events.AddComponent<XSTools>();
            events.AddComponent<XSOverlay.Logger>();

            XSettingsManager settings = Root("XSettingsManager").AddComponent<XSettingsManager>();

            GameObject external = Root("ExternalMessageHandler");
            external.AddComponent<uOscClient>().address = "127.0.0.1";
            external.AddComponent<ExternalMessageHandler>();

            Root("ProcessHandler").AddComponent<XSOverlayProcessHandler>();
            Root("ServerClientBridge").AddComponent<ServerClientBridge>();

            GameObject managers = Root("Managers");
            managers.AddComponent<UIThemeHandler>();
            managers.AddComponent<LocalizationLoader>();
            managers.AddComponent<PluginManager>();
            managers.AddComponent<AudioManager>();
            SoundPackLoader soundPacks = managers.AddComponent<SoundPackLoader>();
            managers.AddComponent<HapticsManager>();
            managers.AddComponent<UpdateDateTime>();
            managers.AddComponent<SteamManager>();
            Set(managers.AddComponent<AchievementHandler>(), "BeeTexture", Blank());
            managers.AddComponent<AnalyticsManager>();
            managers.AddComponent<DiscordManager>();
            managers.AddComponent<GetSceneApplication>();
            managers.AddComponent<LayoutHandler>();
            managers.AddComponent<UwcWindowList>();
            managers.AddComponent<OverlaySwitcher>();
            managers.AddComponent<WindowMovementManager>();
            managers.AddComponent<Startup>();
            managers.AddComponent<DesktopCursorManager>();
            soundPacks.GlobalButtonAudioSource = Child(managers, "ButtonGlobalAudio").AddComponent<AudioSource>();

            GameObject vr = Root("SteamVR");
            DeviceManager deviceManager = Root("DeviceManager").AddComponent<DeviceManager>();
            SteamVRHandler = vr.AddComponent<Unity_SteamVR_Handler>();
            deviceManager.PoseHandler = vr.AddComponent<OVR_Pose_Handler>();
            SteamVRHandler.poseHandler = deviceManager.PoseHandler;
            Head = Child(vr, "Head");
            LeftHand = Child(vr, "LeftHand");
            RightHand = Child(vr, "RightHand");
            SteamVRHandler.hmdObject = Head;
            SteamVRHandler.leftTrackerObj = LeftHand;
            SteamVRHandler.rightTrackerObj = RightHand;
            // The performance monitor finds the SteamVR handler when it wakes.
            Root("SystemMonitor").AddComponent<SystemMonitor>();
            BuildBee();

            GameObject input = Root("XInputManager");
            XInputManager inputManager = input.AddComponent<XInputManager>();
            Set(inputManager, "ActionSet", SteamVR_Input.GetActionSet("xsoverlay"));
            input.AddComponent<InputPriorityManager>();

            GameObject managerObject = Root("Overlay_Manager");
            Overlay_Manager manager = managerObject.AddComponent<Overlay_Manager>();
            manager.windowHolder = Child(managerObject, "WindowHolder");
            manager.leftLaserColor = Color.cyan;
            manager.rightLaserColor = Color.cyan;
            manager.MonitorCaptureAPI = Child(managerObject, "MonitorCaptureAPI");
            manager.toolbarSprites = ScriptableObject.CreateInstance<SpriteArray>();
            manager.toolbarSprites.Sprites = new[] { BlankSprite(), BlankSprite() };
            GameObject deleteAll = Child(managerObject, "DeleteAllButton");
            Set(manager, "DeleteAllButton", deleteAll.AddComponent<Button>());
            Set(manager, "DeleteAllButtonImage", deleteAll.AddComponent<Image>());

            // The wrist panel lives in the space of the hand it follows.
            GameObject wristSpace = Root("WristSpace");
            settings.WristDefaultPointLeft = Child(wristSpace, "WristDefaultPointLeft").transform;
            settings.WristDefaultPointLeft.localPosition = new Vector3(0.03f, 0.02f, -0.12f);
            settings.WristDefaultPointLeft.localRotation = Quaternion.Euler(60f, -90f, 0f);
            settings.WristDefaultPointRight = Child(wristSpace, "WristDefaultPointRight").transform;
            settings.WristDefaultPointRight.localPosition = new Vector3(-0.03f, 0.02f, -0.12f);
            settings.WristDefaultPointRight.localRotation = Quaternion.Euler(60f, 90f, 0f);
            GameObject wrist = Child(wristSpace, "Wrist");
            Unity_Overlay wristOverlay = WebPanel(wrist, "wrist", 0.17f, Page.Wrist, 1024, 512);
            wristOverlay.IsWristOverlay = true;
            wristOverlay.IsAttachedToDevice = true;
            wrist.AddComponent<Overlay_TrackDevice>();
            wrist.AddComponent<WristOverlay>().overlay = wristOverlay;
            manager.WristOverlay = wrist;
            manager.WristOverlaySteamVROverlay = wristOverlay;
            Set(settings, "SVR_WristOverlay", wristOverlay);

            GameObject bubble = Root("StartupBubble");
            Panel(bubble, "startupbubble", 0.3f, Blank(256, 256));
            Set(bubble.AddComponent<Startup_Helper>(), "AnimInOutHandler", SpawnDespawn(bubble, true));

            // Layout mode: the global toolbar, and the toolbar of the window that is hovered. The
            // global toolbar sits in the window space, low in front of the head; new windows, the
            // keyboard and the settings panel are placed against it.
            GameObject editMode = Root("EditModeOverlay");
            editMode.transform.SetParent(manager.windowHolder.transform, false);
            editMode.transform.localPosition = new Vector3(0f, -0.4f, 0.8f);
            // The toolbar page loads at start, then hides itself until layout mode shows it.
            Unity_Overlay globalToolbar = WebPanel(editMode, "globaltoolbar", 0.5f, Page.WindowToolbar, 1024, 160);
            globalToolbar.overlayRootObject = editMode;
            editMode.GetComponent<OverlayWebView>().DisableOnStart = true;
            SpawnDespawn(editMode, true);
            manager.EditModeOverlay = editMode;

            GameObject toolbar = Root("WindowToolbar");
            MoveWindowToolbars mover = toolbar.AddComponent<MoveWindowToolbars>();
            manager.WindowToolbarMover = mover;
            manager.WindowToolbar = toolbar;

            GameObject dashboard = Root("DashboardSettings", false);
            manager.GlobalSettingsMenuOverlay = WebPanel(dashboard, "settings", 0.6f, Page.Settings, 1280, 960);
            SpawnDespawn(dashboard, false);
            manager.DashboardSettingsOverlay = dashboard;
            // The app drawer: its list makes one tile per plugin app folder each time it opens.
            GameObject appDrawer = Root("AppDrawer", false);
            Panel(appDrawer, "appdrawer", 0.5f, Blank(1024, 768));
            GameObject appCanvas = Child(appDrawer, "AppCanvas");
            appCanvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1024, 768);
            appCanvas.AddComponent<Canvas>();
            appCanvas.AddComponent<GraphicRaycaster>();
            PopulateAppList appList = appDrawer.AddComponent<PopulateAppList>();
            Set(appList, "ApplicationPrefab", AppTilePrefab());
            Set(appList, "ApplicationContainer", Child(appCanvas, "ApplicationContainer").AddComponent<RectTransform>());
            manager.AppDrawerOverlay = appDrawer;

            GameObject windowSettings = Root("WindowSettings", false);
            WebPanel(windowSettings, "windowsettings", 0.4f, Page.WindowSettings, 1024, 768);
            manager.WindowSettingsConfigurerRootObject = windowSettings;

            GameObject performance = Root("SystemPerformance", false);
            Panel(performance, "performance", 0.3f, Blank(512, 256));
            SpawnDespawn(performance, false);
            manager.SystemPerformanceOverlay = performance;

            // The tooltip overlay sits under its parent, which turns it off while HideTooltips is set.
            GameObject tooltip = Child(Root("TooltipParent"), "Tooltip");
            Unity_Overlay tooltipOverlay = WebPanel(tooltip, "tooltip", 0.3f, Page.Tooltip, 512, 128);
            tooltipOverlay.IsValidRaycastTarget = false;
            tooltip.AddComponent<Tooltip>();
            tooltip.transform.parent.gameObject.AddComponent<TooltipParent>();

            GameObject notification = Root("Notification");
            Unity_Overlay notificationOverlay = WebPanel(notification, "notification", 0.4f, Page.Notification, 800, 350);
            notificationOverlay.IsValidRaycastTarget = false;
            Set(settings, "NotificationPopupOverlay", notificationOverlay);
            TrackToObject tracker = notification.AddComponent<TrackToObject>();
            tracker.TrackTarget = TrackToObject.trackTar.HMD;
            Set(settings, "NotificationTracker", tracker);
            NotificationHandler notifications = notification.AddComponent<NotificationHandler>();
            Set(notifications, "NotificationOverlay", notificationOverlay);
            Set(notifications, "NotificationImageDEFAULT", Blank(64, 64));
            Set(notifications, "NotificationImageWARNING", Blank(64, 64));
            Set(notifications, "NotificationImageERROR", Blank(64, 64));

            BuildKeyboard(manager, settings, soundPacks);

            Prefabs = ScriptableObject.CreateInstance<OverlayWindows>();
            Prefabs.Window = WindowPrefab();
            Prefabs.PluginApplication = PluginApplicationPrefab();
            manager.OverlayWindowList = Prefabs;

            // Each pointer makes its own canvas cursor element under this canvas.
            Root("DefaultCursorCanvas").AddComponent<RectTransform>().sizeDelta = new Vector2(64, 64);
            GameObject cursorPrefab = CursorPrefab();
            LeftPointer = Pointer(LeftHand, "LeftPointer", SteamVR_Input_Sources.LeftHand, MouseInputDevice.ActivationAxis.LeftTrigger, Raycaster.HapticDevice.Left, cursorPrefab);
            RightPointer = Pointer(RightHand, "RightPointer", SteamVR_Input_Sources.RightHand, MouseInputDevice.ActivationAxis.RightTrigger, Raycaster.HapticDevice.Right, cursorPrefab);
            HeadPointer = Pointer(Head, "HeadPointer", SteamVR_Input_Sources.Head, MouseInputDevice.ActivationAxis.SimulationModeButton, Raycaster.HapticDevice.None, cursorPrefab);
            LeftPointer.DeviceIdx = Raycaster.DeviceIdxFetch.LeftHand;
            RightPointer.DeviceIdx = Raycaster.DeviceIdxFetch.RightHand;
            HeadPointer.DeviceIdx = Raycaster.DeviceIdxFetch.Head;
            HeadPointer.IsActiveInSimulationMode = true;
            inputManager.XEventSystems = new[] { LeftPointer.GetComponent<XEventSystem>(), RightPointer.GetComponent<XEventSystem>(), HeadPointer.GetComponent<XEventSystem>() };
            Laser("LeftLaser", Unity_Overlay.OverlayTrackedDevice.LeftHand, LeftPointer);
            Laser("RightLaser", Unity_Overlay.OverlayTrackedDevice.RightHand, RightPointer);

            // The joystick shown at the hand while a held window is scaled.
            GameObject joystick = Root("VirtualJoystick");
            VirtualJoystickHandler joystickHandler = joystick.AddComponent<VirtualJoystickHandler>();
            Unity_Overlay joystickBase = Panel(Child(joystick, "JoystickBase"), "joystickbase", 0.1f, Blank(64, 64));
            Unity_Overlay joystickCursor = Panel(Child(joystick, "JoystickCursor"), "joystickcursor", 0.05f, Blank(64, 64));
            joystickBase.IsValidRaycastTarget = joystickCursor.IsValidRaycastTarget = false;
            Set(joystickHandler, "JoystickOverlay", joystickBase.gameObject);
            Set(joystickHandler, "JoystickOverlayCursor", joystickCursor.gameObject);
            Set(joystickHandler, "LeftHandTarget", LeftPointer.transform);
            Set(joystickHandler, "RightHandTarget", RightPointer.transform);
            Set(joystickHandler, "Plus", Blank(64, 64));
            Set(joystickHandler, "Minus", Blank(64, 64));

            foreach (GameObject root in Roots)
            {
                root.SetActive(true);
            }
        }

        // The easter egg: the bee overlay, hidden until the EasterEggBee setting lets it out, and the
        // black hole toy it flies to while the toy shows; both wait inactive under the handler.
        static void BuildBee()
        {
            GameObject eggs = Root("EasterEggs");
            EasterEggHandler handler = eggs.AddComponent<EasterEggHandler>();
            GameObject bee = Child(eggs, "Bee");
            bee.SetActive(false);
            Panel(bee, "bee", 0.05f, Blank(64, 64)).IsValidRaycastTarget = false;
            BeeHandler beeHandler = bee.AddComponent<BeeHandler>();
            GameObject toy = Child(eggs, "BlackHoleToy");
            toy.SetActive(false);
            Unity_Overlay toyOverlay = Panel(toy, "blackholetoy", 0.3f, Blank(64, 64));
            toyOverlay.IsValidRaycastTarget = false;
            toyOverlay.opacity = 0f;
            foreach (string field in new[] { "BeeIdle", "BeeWingsOut", "BeeWingsOutApex" })
            {
                Set(beeHandler, field, Blank(64, 64));
            }
            Set(beeHandler, "IsMoving", true);
            Set(beeHandler, "Head", Head.transform);
            Set(beeHandler, "LeftHand", LeftHand.transform);
            Set(beeHandler, "RightHand", RightHand.transform);
            Set(beeHandler, "BlackHoleToy", toyOverlay);
            Set(handler, "Bee", bee);
            Set(handler, "BeeToggle", Child(eggs, "BeeToggle").AddComponent<Toggle>());
            Set(handler, "NothingFoundYetText", Child(eggs, "NothingFoundYetText"));
            Set(handler, "EasterEggPageContents", Child(eggs, "EasterEggPageContents"));
        }

        // The keyboard panel: hidden until API Keyboard shows it. Its canvas holds the keys that
        // KeyboardLoader builds from the key prefab when the panel first opens. The input handler
        // lives outside the panel, so it exists from the start.
        static void BuildKeyboard(Overlay_Manager manager, XSettingsManager settings, SoundPackLoader soundPacks)
        {
            Root("KeyboardInput").AddComponent<KeyboardInputHandler>();
            GameObject keyboard = Root("Keyboard", false);
            Unity_Overlay overlay = Panel(keyboard, "keyboard", 0.6f, Blank(1312, 520));
            overlay.overlayRootObject = keyboard;
            // Its texture is the canvas rendered by a camera, bottom row first.
            overlay.isTextureSpaceFlipped = true;
            KeyboardLoader loader = keyboard.AddComponent<KeyboardLoader>();
            keyboard.AddComponent<KeyboardGlobalManager>();
            SpawnDespawn(keyboard, true);
            GameObject canvas = Child(keyboard, "KeyboardCanvas");
            canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1312, 520);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            loader.KeyParent = canvas.transform;
            loader.KeyPrefab = KeyPrefab();
            Image background = KeyPart<Image>(canvas, "Background", Vector2.zero);
            Themed(background.gameObject, UI_ThemedObject._ColorPriority.DarkTone);
            GameObject pin = Child(keyboard, "PinButton");
            pin.AddComponent<PinWindowButton>();
            pin.AddComponent<Button>().onClick.AddListener(manager.PinKeyboard);
            pin.AddComponent<UIAccentColor>();
            Label(pin, "Pin");
            GameObject lockButton = Child(keyboard, "LockButton");
            lockButton.AddComponent<LockKeyboardButton>();
            lockButton.AddComponent<Button>().onClick.AddListener(manager.LockKeyboard);
            lockButton.AddComponent<UIAccentColor>();
            Label(lockButton, "Lock");
            manager.Keyboard = keyboard;
            manager.Keyboard_Overlay = overlay;
            Set(settings, "KeyboardOverlay", overlay);

            // The settings page, shown in place of the keys by the settings button: the sound-pack
            // list (filled while the page is open), opacity, typing sounds and the JIS layout.
            GameObject page = Child(keyboard, "KeyboardSettings");
            page.SetActive(false);
            page.AddComponent<RectTransform>().sizeDelta = new Vector2(1312, 520);
            page.AddComponent<Canvas>();
            page.AddComponent<GraphicRaycaster>();
            page.AddComponent<KeyboardSettingsRefresh>();
            Label(page, "Settings");
            KeyboardSettingsManager pages = keyboard.AddComponent<KeyboardSettingsManager>();
            Set(pages, "KeyboardLayoutHolder", canvas);
            Set(pages, "KeyboardSettings", page);
            GameObject settingsButton = Child(keyboard, "SettingsButton");
            settingsButton.AddComponent<Button>().onClick.AddListener(pages.ToggleShowSettings);
            settingsButton.AddComponent<UIAccentColor>();
            GameObject packList = Child(page, "SoundPack");
            Set(soundPacks, "PackDropdownList", packList.AddComponent<TMPro.TMP_Dropdown>());
            packList.AddComponent<UIAccentColor>();
            Themed(packList, UI_ThemedObject._ColorPriority.MidTone).ColorDropdown = true;
            GameObject opacity = Child(page, "KeyboardOpacity");
            Set(settings, "KeyboardOpacity", opacity.AddComponent<Slider>());
            Label(opacity, "Opacity");
            // Saved on, as typing sounds are by default.
            Toggle typingSounds = Child(page, "KeyboardAudio").AddComponent<Toggle>();
            typingSounds.isOn = true;
            AnimatedToggle(typingSounds);
            Set(settings, "KeyboardAudioToggle", typingSounds);
            soundPacks.SoundToggle = typingSounds;
            Set(settings, "KeyboardJISToggle", Child(page, "KeyboardJIS").AddComponent<Toggle>());
        }

        // A UI element coloured from the theme's tones.
        static UI_ThemedObject Themed(GameObject go, UI_ThemedObject._ColorPriority tone)
        {
            UI_ThemedObject themed = go.AddComponent<UI_ThemedObject>();
            themed.ColorPriority = tone;
            return themed;
        }

        // A text label that takes its string from the language pack, in the theme's contrasting tone.
        static void Label(GameObject parent, string key)
        {
            GameObject label = KeyPart<TMPro.TextMeshProUGUI>(parent, "Label", Vector2.zero).gameObject;
            Set(label.AddComponent<LocalizedText>(), "stringID", key);
            Themed(label, UI_ThemedObject._ColorPriority.ContrastingTone).ColorText = true;
        }

        // A switch: its handle slides across the bounds, whose theme gives the handle's off colour.
        static void AnimatedToggle(Toggle toggle)
        {
            RectTransform bounds = KeyPart<Image>(toggle.gameObject, "HandleBounds", Vector2.zero).rectTransform;
            bounds.sizeDelta = new Vector2(60, 30);
            UI_ThemedObject boundsTheme = Themed(bounds.gameObject, UI_ThemedObject._ColorPriority.DarkTone);
            Image handle = KeyPart<Image>(bounds.gameObject, "Handle", Vector2.zero);
            UI_AnimatedToggle animated = toggle.gameObject.AddComponent<UI_AnimatedToggle>();
            Set(animated, "_Toggle", toggle);
            Set(animated, "HandleImage", handle);
            Set(animated, "Handle", handle.rectTransform);
            Set(animated, "HandleBounds", bounds);
            Set(animated, "PrimaryColor", boundsTheme);
            toggle.onValueChanged.AddListener(on => animated.SetToggleFromCallback());
        }

        // The key prefab: a button whose background is the pointer's target, with hover and click
        // haptics, its icon and the four label texts (centre, Shift top left, secondary top
        // right, AltGr bottom right).
        static GameObject KeyPrefab()
        {
            GameObject key = Template("Key");
            key.AddComponent<RectTransform>();
            key.AddComponent<Image>();
            KeyboardKey keyboardKey = key.AddComponent<KeyboardKey>();
            Set(keyboardKey, "KeyButton", key.AddComponent<Button>());
            key.AddComponent<HoverHaptic>();
            key.AddComponent<HapticButton>();
            Image icon = KeyPart<Image>(key, "Icon", Vector2.zero);
            icon.gameObject.SetActive(false);
            Set(keyboardKey, "Icon", icon);
            Set(keyboardKey, "MainText", KeyPart<TMPro.TextMeshProUGUI>(key, "MainText", Vector2.zero));
            Set(keyboardKey, "ShiftText", KeyPart<TMPro.TextMeshProUGUI>(key, "ShiftText", new Vector2(-22, 22)));
            Set(keyboardKey, "SecondaryText", KeyPart<TMPro.TextMeshProUGUI>(key, "SecondaryText", new Vector2(22, 22)));
            Set(keyboardKey, "AltText", KeyPart<TMPro.TextMeshProUGUI>(key, "AltText", new Vector2(22, -22)));
            return key;
        }

        static T KeyPart<T>(GameObject key, string name, Vector2 position) where T : Graphic
        {
            GameObject part = Child(key, name);
            part.AddComponent<RectTransform>().anchoredPosition = position;
            T graphic = part.AddComponent<T>();
            graphic.raycastTarget = false;
            return graphic;
        }

        // The window prefab: the window root keeps the capture manager; its overlay (moved under
        // the window holder when created) carries the capture texture object. The prefab is
        // active, so its components wake when it is instantiated, before its overlay is moved
        // out; it waits under an inactive holder.
        static GameObject WindowPrefab()
        {
            GameObject window = Child(Template("WindowPrefab"), "Window");
            window.AddComponent<RectTransform>();
            window.AddComponent<OverlayTopLevelObject>();
            window.AddComponent<WindowAttachementManager>();
            GameObject overlayObject = Child(window, "Overlay");
            Unity_Overlay overlay = Panel(overlayObject, "", 1f, null);
            overlay.overlayRootObject = window;
            overlayObject.AddComponent<OverlayIdentifier>().OverlayTopLevelObject = window;
            overlayObject.AddComponent<Overlay_TrackDevice>();
            overlay.IsDesktopCapture = true;
            overlay.renderTexWidthOverride = 1920;
            overlay.renderTexHeightOverride = 1080;
            overlayObject.AddComponent<OVR_SpawnDespawnOverlay>();
            overlayObject.AddComponent<NightLight>();
            // The capture stays with the window (LayoutHandler looks for it there) and fills its
            // canvas, on which each pointer's cursor element is placed.
            GameObject capture = Child(window, "Capture");
            RectTransform captureRect = capture.AddComponent<RectTransform>();
            captureRect.anchorMin = Vector2.zero;
            captureRect.anchorMax = Vector2.one;
            captureRect.sizeDelta = Vector2.zero;
            capture.AddComponent<MeshRenderer>();
            overlay.WindowCaptureAPI = capture.AddComponent<UwcWindowTexture>();
            capture.AddComponent<RequestSyncedCapture>();
            Set(window.AddComponent<WindowComponentManager>(), "ErrorTexture", Blank());
            return window;
        }

        // The plugin-application prefab: a window overlay showing the app's page.
        static GameObject PluginApplicationPrefab()
        {
            GameObject app = Template("PluginApplication");
            Unity_Overlay overlay = Panel(app, "", 1f, null);
            overlay.overlayRootObject = app;
            overlay.IsPluginApplication = true;
            app.AddComponent<OverlayWebView>().UserInterfaceSelection = Page.URL;
            app.AddComponent<OVR_SpawnDespawnOverlay>();
            app.AddComponent<NightLight>();
            return app;
        }

        // An app drawer tile: its button, with hover and click haptics, and the app's colour, icon
        // and name. The tile is active
        // and waits under an inactive holder, so each copy is active.
        static GameObject AppTilePrefab()
        {
            GameObject tile = Child(Template("AppTilePrefab"), "AppTile");
            tile.AddComponent<RectTransform>().sizeDelta = new Vector2(160, 160);
            PluginApp app = tile.AddComponent<PluginApp>();
            Set(app, "Background", tile.AddComponent<Image>());
            tile.AddComponent<Button>();
            tile.AddComponent<HoverHaptic>();
            tile.AddComponent<HapticButton>();
            Set(app, "DisplayIcon", KeyPart<RawImage>(tile, "Icon", new Vector2(0, 15)));
            Set(app, "DisplayName", KeyPart<TMPro.TextMeshProUGUI>(tile, "Name", new Vector2(0, -60)));
            Set(app, "BrokenIconImage", Blank(100, 100));
            Set(app, "DefaultSplashScreen", Blank(256, 256));
            return tile;
        }

        // The cursor overlay each pointer instantiates twice (cursor and click sprite).
        static GameObject CursorPrefab()
        {
            GameObject cursor = Template("Cursor");
            Unity_Overlay overlay = Panel(cursor, "", 0.02f, Blank(64, 64));
            overlay.IsValidRaycastTarget = false;
            cursor.AddComponent<UI_RelativeTransformManipulator>();
            return cursor;
        }

        static Raycaster Pointer(GameObject hand, string name, SteamVR_Input_Sources source, MouseInputDevice.ActivationAxis axis,
            Raycaster.HapticDevice haptic, GameObject cursorPrefab)
        {
            GameObject pointer = Child(hand, name);
            pointer.AddComponent<XEventSystem>();
            pointer.AddComponent<MouseInputDevice>().InputSource = source;
            pointer.AddComponent<TooltipContentHolder>();
            Raycaster raycaster = pointer.AddComponent<Raycaster>();
            raycaster.ScaleAxis = axis;
            raycaster.HapticDeviceName = haptic;
            raycaster.VisualCursorElementPrefab = cursorPrefab;
            Set(raycaster, "CursorIcon", Blank(64, 64));
            Set(raycaster, "GrabIcon", Blank(64, 64));
            Set(raycaster, "DropIcon", Blank(64, 64));
            Set(raycaster, "ClickSprite", Blank(64, 64));
            Set(raycaster, "RaycastLayerMask", (LayerMask)(~0));
            Set(raycaster, "DesktopCursorCastMask", (LayerMask)(~0));
            return raycaster;
        }

        // A hand's laser: an overlay on the hand whose image the pointer clips at its hit distance.
        static void Laser(string name, Unity_Overlay.OverlayTrackedDevice hand, Raycaster caster)
        {
            GameObject laser = Root(name);
            Unity_Overlay overlay = Panel(laser, name.ToLower(), 0.005f, Blank(4, 256));
            overlay.IsValidRaycastTarget = false;
            overlay.IsAttachedToDevice = true;
            laser.AddComponent<Overlay_TrackDevice>().TrackedDevice = hand;
            Image image = Child(laser, "LaserImage").AddComponent<Image>();
            image.material = new Material(Shader.Find("UI/Laser"));
            LaserHandler handler = laser.AddComponent<LaserHandler>();
            Set(handler, "LaserImg", image);
            Set(handler, "Caster", caster);
        }

        // A panel overlay with a canvas root holding its UI.
        static Unity_Overlay Panel(GameObject go, string key, float width, Texture texture)
        {
            Unity_Overlay overlay = go.AddComponent<Unity_Overlay>();
            overlay.overlayKey = key;
            overlay.overlayName = key;
            overlay.widthInMeters = width;
            overlay.UntouchedWidthInMeters = width;
            overlay.overlayTexture = texture;
            return overlay;
        }

        // A panel showing one of the built-in web UIs.
        static Unity_Overlay WebPanel(GameObject go, string key, float width, Page page, float pixelsWide, float pixelsHigh)
        {
            Unity_Overlay overlay = Panel(go, key, width, null);
            overlay.IsInternalUI = true;
            // The page's canvas: pointers measure their hit point on the page against it.
            overlay.overlayRootObject = go;
            Child(go, "Canvas").AddComponent<RectTransform>().sizeDelta = new Vector2(pixelsWide, pixelsHigh);
            OverlayWebView web = go.AddComponent<OverlayWebView>();
            web.UserInterfaceSelection = page;
            web.Width = pixelsWide;
            web.Height = pixelsHigh;
            return overlay;
        }

        static OVR_SpawnDespawnOverlay SpawnDespawn(GameObject go, bool obeyLayoutMode)
        {
            OVR_SpawnDespawnOverlay spawn = go.AddComponent<OVR_SpawnDespawnOverlay>();
            Set(spawn, "ObeyEditModeEvents", obeyLayoutMode);
            return spawn;
        }

        static GameObject Root(string name, bool activeAtStart = true)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (activeAtStart)
            {
                Roots.Add(go);
            }
            return go;
        }

        // A prefab: an inactive object outside the scene's roots, only ever instantiated.
        static GameObject Template(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A scene sets private serialized fields too.
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        // Missing art: a blank placeholder.
        static Texture2D Blank(int width = 4, int height = 4)
        {
            return new Texture2D(width, height);
        }

        static Sprite BlankSprite()
        {
            Texture2D texture = Blank();
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
