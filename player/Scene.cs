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
using Valve.VR;
using XSOverlay;
using XSOverlay.WebApp;

namespace Player
{
    public static partial class Scene
    {
        static readonly List<GameObject> Roots = new List<GameObject>();

        public static Unity_SteamVR_Handler SteamVRHandler;
        public static GameObject Head, LeftHand, RightHand;

        // The engine's data paths: dataPath is the player's folder (StreamingAssets is copied
        // there by the build); persistentDataPath may be given, else the engine's default.
        public static void SetPaths(string persistentDataPath)
        {
            Application.dataPath = AppContext.BaseDirectory.TrimEnd('/');
            if (!string.IsNullOrEmpty(persistentDataPath))
            {
                Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.version = "1000";
        }

        public static void Build()
        {
            GameObject events = Root("XSOEventSystem");
            events.AddComponent<XSOEventSystem>();
            events.AddComponent<XSTools>();

            GameObject settingsObject = Root("XSettingsManager");
            XSettingsManager settings = settingsObject.AddComponent<XSettingsManager>();

            GameObject external = Root("ExternalMessageHandler");
            external.AddComponent<uOscClient>();
            external.AddComponent<ExternalMessageHandler>();

            GameObject process = Root("ProcessHandler");
            process.AddComponent<XSOverlayProcessHandler>();

            GameObject bridge = Root("ServerClientBridge");
            bridge.AddComponent<ServerClientBridge>();

            GameObject managers = Root("Managers");
            managers.AddComponent<XSOverlay.Logger>();
            managers.AddComponent<LocalizationLoader>();
            managers.AddComponent<PluginManager>();
            managers.AddComponent<AudioManager>();
            managers.AddComponent<HapticsManager>();
            managers.AddComponent<SystemMonitor>();
            managers.AddComponent<UpdateDateTime>();
            managers.AddComponent<NightLight>();
            managers.AddComponent<SteamManager>();
            managers.AddComponent<AchievementHandler>();
            managers.AddComponent<AnalyticsManager>();
            managers.AddComponent<DiscordManager>();
            managers.AddComponent<GetSceneApplication>();
            managers.AddComponent<UIThemeHandler>();
            managers.AddComponent<LayoutHandler>();
            managers.AddComponent<UwcWindowList>();
            managers.AddComponent<OverlaySwitcher>();
            managers.AddComponent<Startup>();

            GameObject vr = Root("SteamVR");
            SteamVRHandler = vr.AddComponent<Unity_SteamVR_Handler>();
            vr.AddComponent<OVR_Pose_Handler>();
            Head = Child(vr, "Head");
            LeftHand = Child(vr, "LeftHand");
            RightHand = Child(vr, "RightHand");
            SteamVRHandler.hmdObject = Head;
            SteamVRHandler.leftTrackerObj = LeftHand;
            SteamVRHandler.rightTrackerObj = RightHand;

            GameObject devices = Root("DeviceManager");
            devices.AddComponent<DeviceManager>();

            GameObject input = Root("XInputManager");
            XInputManager inputManager = input.AddComponent<XInputManager>();
            Set(inputManager, "ActionSet", SteamVR_Input.GetActionSet("xsoverlay"));
            input.AddComponent<InputPriorityManager>();

            GameObject managerObject = Root("Overlay_Manager");
            Overlay_Manager manager = managerObject.AddComponent<Overlay_Manager>();
            manager.windowHolder = Child(managerObject, "WindowHolder");

            foreach (GameObject root in Roots)
            {
                root.SetActive(true);
            }
        }

        static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Roots.Add(go);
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
    }
}
