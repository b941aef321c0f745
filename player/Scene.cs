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
            // Activated in this order: the event system, settings, the message handler and the
            // process handler come before the server bridge; the theme before themed UI; the
            // overlay manager before any pointer; the device list before device events.
            GameObject events = Root("XSOEventSystem");
            events.AddComponent<XSOEventSystem>();
            events.AddComponent<XSTools>();

            XSettingsManager settings = Root("XSettingsManager").AddComponent<XSettingsManager>();

            GameObject external = Root("ExternalMessageHandler");
            external.AddComponent<uOscClient>();
            external.AddComponent<ExternalMessageHandler>();

            Root("ProcessHandler").AddComponent<XSOverlayProcessHandler>();
            Root("ServerClientBridge").AddComponent<ServerClientBridge>();

            GameObject managers = Root("Managers");
            managers.AddComponent<XSOverlay.Logger>();
            managers.AddComponent<UIThemeHandler>();
            managers.AddComponent<LocalizationLoader>();
            managers.AddComponent<PluginManager>();
            managers.AddComponent<AudioManager>();
            managers.AddComponent<HapticsManager>();
            managers.AddComponent<SystemMonitor>();
            managers.AddComponent<UpdateDateTime>();
            managers.AddComponent<SteamManager>();
            Set(managers.AddComponent<AchievementHandler>(), "BeeTexture", Blank());
            managers.AddComponent<AnalyticsManager>();
            managers.AddComponent<DiscordManager>();
            managers.AddComponent<GetSceneApplication>();
            managers.AddComponent<LayoutHandler>();
            managers.AddComponent<UwcWindowList>();
            managers.AddComponent<OverlaySwitcher>();
            managers.AddComponent<Startup>();
            managers.AddComponent<DesktopCursorManager>();
            Child(managers, "ButtonGlobalAudio").AddComponent<AudioSource>();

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

            GameObject input = Root("XInputManager");
            XInputManager inputManager = input.AddComponent<XInputManager>();
            Set(inputManager, "ActionSet", SteamVR_Input.GetActionSet("xsoverlay"));
            InputPriorityManager priority = input.AddComponent<InputPriorityManager>();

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
            wrist.AddComponent<Overlay_TrackDevice>();
            wrist.AddComponent<WristOverlay>().overlay = wristOverlay;
            manager.WristOverlay = wrist;
            manager.WristOverlaySteamVROverlay = wristOverlay;
            Set(settings, "SVR_WristOverlay", wristOverlay);

            GameObject bubble = Root("StartupBubble");
            Panel(bubble, "startupbubble", 0.3f, Blank(256, 256));
            Set(bubble.AddComponent<Startup_Helper>(), "AnimInOutHandler", SpawnDespawn(bubble, false));

            // Layout mode: the global toolbar, and the toolbar of the window that is hovered.
            GameObject editMode = Root("EditModeOverlay");
            WebPanel(Child(editMode, "GlobalToolbar"), "globaltoolbar", 0.5f, Page.WindowToolbar, 1024, 160);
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
            manager.AppDrawerOverlay = Root("AppDrawer", false);

            GameObject windowSettings = Root("WindowSettings", false);
            WebPanel(windowSettings, "windowsettings", 0.4f, Page.WindowSettings, 1024, 768);
            manager.WindowSettingsConfigurerRootObject = windowSettings;

            GameObject performance = Root("SystemPerformance", false);
            Panel(performance, "performance", 0.3f, Blank(512, 256));
            SpawnDespawn(performance, false);
            manager.SystemPerformanceOverlay = performance;

            GameObject tooltip = Root("Tooltip");
            Unity_Overlay tooltipOverlay = WebPanel(tooltip, "tooltip", 0.3f, Page.Tooltip, 512, 128);
            tooltipOverlay.IsValidRaycastTarget = false;
            tooltip.AddComponent<Tooltip>();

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

            BuildKeyboard(manager, settings);

            Prefabs = ScriptableObject.CreateInstance<OverlayWindows>();
            Prefabs.Window = WindowPrefab();
            Prefabs.PluginApplication = PluginApplicationPrefab();
            manager.OverlayWindowList = Prefabs;

            GameObject cursorCanvas = Root("DefaultCursorCanvas");
            cursorCanvas.AddComponent<RectTransform>().sizeDelta = new Vector2(64, 64);
            GameObject cursorPrefab = CursorPrefab();
            LeftPointer = Pointer(LeftHand, "LeftPointer", SteamVR_Input_Sources.LeftHand, MouseInputDevice.ActivationAxis.LeftTrigger, Raycaster.HapticDevice.Left, cursorPrefab, cursorCanvas);
            RightPointer = Pointer(RightHand, "RightPointer", SteamVR_Input_Sources.RightHand, MouseInputDevice.ActivationAxis.RightTrigger, Raycaster.HapticDevice.Right, cursorPrefab, cursorCanvas);
            HeadPointer = Pointer(Head, "HeadPointer", SteamVR_Input_Sources.Head, MouseInputDevice.ActivationAxis.SimulationModeButton, Raycaster.HapticDevice.None, cursorPrefab, cursorCanvas);
            HeadPointer.IsActiveInSimulationMode = true;
            priority.Raycasters.AddRange(new[] { LeftPointer, RightPointer, HeadPointer });
            inputManager.XEventSystems = new[] { LeftPointer.GetComponent<XEventSystem>(), RightPointer.GetComponent<XEventSystem>(), HeadPointer.GetComponent<XEventSystem>() };

            foreach (GameObject root in Roots)
            {
                if (root.name != "DashboardSettings" && root.name != "WindowSettings" && root.name != "SystemPerformance" && root.name != "AppDrawer" && root.name != "Keyboard")
                {
                    root.SetActive(true);
                }
            }
        }

        // The keyboard panel: hidden until API Keyboard shows it.
        static void BuildKeyboard(Overlay_Manager manager, XSettingsManager settings)
        {
            GameObject keyboard = Root("Keyboard", false);
            Unity_Overlay overlay = Panel(keyboard, "keyboard", 0.6f, Blank(1024, 384));
            keyboard.AddComponent<KeyboardGlobalManager>();
            SpawnDespawn(keyboard, true);
            GameObject pin = Child(keyboard, "PinButton");
            pin.AddComponent<PinWindowButton>();
            pin.AddComponent<Button>();
            manager.Keyboard = keyboard;
            manager.Keyboard_Overlay = overlay;
            Set(settings, "KeyboardOverlay", overlay);
            Set(settings, "KeyboardOpacity", Child(keyboard, "KeyboardOpacity").AddComponent<Slider>());
            Set(settings, "KeyboardAudioToggle", Child(keyboard, "KeyboardAudio").AddComponent<Toggle>());
            Set(settings, "KeyboardJISToggle", Child(keyboard, "KeyboardJIS").AddComponent<Toggle>());
        }

        // The window prefab: the window root keeps the capture manager; its overlay (moved under
        // the window holder when created) carries the capture texture object.
        static GameObject WindowPrefab()
        {
            GameObject window = Template("Window");
            GameObject overlayObject = Child(window, "Overlay");
            Unity_Overlay overlay = Panel(overlayObject, "", 1f, null);
            overlay.overlayRootObject = window;
            overlay.IsDesktopCapture = true;
            overlayObject.AddComponent<OVR_SpawnDespawnOverlay>();
            GameObject capture = Child(overlayObject, "Capture");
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
            return app;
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
            Raycaster.HapticDevice haptic, GameObject cursorPrefab, GameObject cursorCanvas)
        {
            GameObject pointer = Child(hand, name);
            pointer.AddComponent<XEventSystem>();
            pointer.AddComponent<MouseInputDevice>().InputSource = source;
            pointer.AddComponent<TooltipContentHolder>();
            Raycaster raycaster = pointer.AddComponent<Raycaster>();
            raycaster.ScaleAxis = axis;
            raycaster.HapticDeviceName = haptic;
            raycaster.VisualCursorElementPrefab = cursorPrefab;
            GameObject cursorElement = Child(cursorCanvas, name + "Cursor");
            cursorElement.AddComponent<RectTransform>();
            raycaster.CursorCanvasElement = cursorElement;
            Set(raycaster, "CursorIcon", Blank(64, 64));
            Set(raycaster, "GrabIcon", Blank(64, 64));
            Set(raycaster, "DropIcon", Blank(64, 64));
            Set(raycaster, "ClickSprite", Blank(64, 64));
            Set(raycaster, "RaycastLayerMask", (LayerMask)(~0));
            Set(raycaster, "DesktopCursorCastMask", (LayerMask)(~0));
            return raycaster;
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
            Roots.Add(go);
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
