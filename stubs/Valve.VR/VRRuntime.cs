// Stand-in for the Valve OpenVR runtime: the state of the runtime and its devices, set by the player or a test.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Valve.VR
{
    /// <summary>
    /// A static state serves as the runtime OpenVR would query: a device table, hand indices,
    /// overlays, settings, haptic pulses, frame times and an event queue, set by direct assignment
    /// or by calls such as SetPose, Connect, Disconnect and QueueEvent, and put back by Reset to
    /// one headset, two controllers and a tracker, all connected.
    /// </summary>
    public class VRDevice
    {
        public uint Index;
        public ETrackedDeviceClass Class;
        public bool Connected = true;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        public float BatteryPercent = 100f;
        public bool Charging;
        public string Serial = "";
        public string Model = "";
        public string RenderModel = "";
        public EDeviceActivityLevel ActivityLevel = EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction;
        public float DisplayFrequency;
    }

    public class VROverlayState
    {
        public ulong Handle;
        public string Key;
        public string Name;
        public Texture_t Texture;
        public int TextureWidth;
        public int TextureHeight;
        public float Width = 1f;
        public float Alpha = 1f;
        public float R = 1f, G = 1f, B = 1f;
        public float Curvature;
        public VRTextureBounds_t Bounds = new VRTextureBounds_t { uMin = 0f, vMin = 0f, uMax = 1f, vMax = 1f };
        public bool Visible;
        public uint SortOrder;
        public ETrackingUniverseOrigin Origin = ETrackingUniverseOrigin.TrackingUniverseStanding;
        public HmdMatrix34_t Transform = new HmdMatrix34_t { m0 = 1f, m5 = 1f, m10 = 1f };
        public uint DeviceIndex = OpenVR.k_unTrackedDeviceIndexInvalid;
        public bool IsDeviceRelative => DeviceIndex != OpenVR.k_unTrackedDeviceIndexInvalid;
    }

    public struct HapticPulse
    {
        public uint DeviceIndex;
        public ushort DurationMicroSec;
    }

    public static class VRRuntime
    {
        internal static readonly object Sync = new object();

        // When false, OpenVR.Init fails as if SteamVR were not running.
        public static bool Available = true;
        public static readonly VRDevice[] Devices = new VRDevice[OpenVR.k_unMaxTrackedDeviceCount];
        public static uint LeftHand;
        public static uint RightHand;
        public static uint SceneProcessId;
        public static readonly Dictionary<ulong, VROverlayState> Overlays = new Dictionary<ulong, VROverlayState>();
        // Keys are "section/key".
        public static readonly Dictionary<string, object> Settings = new Dictionary<string, object>();
        public static readonly List<HapticPulse> HapticPulses = new List<HapticPulse>();
        // What the compositor reports for each frame it times.
        public static float FrameCpuMs;
        public static float FrameGpuMs;

        static readonly Queue<VREvent_t> events = new Queue<VREvent_t>();
        static readonly Stopwatch clock = new Stopwatch();
        static ulong nextOverlayHandle = 1;

        static VRRuntime()
        {
            Reset();
        }

        // One headset (0), a left (1) and a right (2) controller and a tracker (3), all connected.
        public static void Reset()
        {
            lock (Sync)
            {
                Array.Clear(Devices, 0, Devices.Length);
                Devices[0] = new VRDevice { Index = 0, Class = ETrackedDeviceClass.HMD, Position = new Vector3(0f, 1.7f, 0f), Serial = "HMD-0001", Model = "Valve Index", RenderModel = "generic_hmd", DisplayFrequency = 90f };
                Devices[1] = new VRDevice { Index = 1, Class = ETrackedDeviceClass.Controller, Position = new Vector3(-0.2f, 1.2f, 0.3f), Serial = "CTRL-0001", Model = "Knuckles Left", RenderModel = "{indexcontroller}valve_controller_knu_1_0_left" };
                Devices[2] = new VRDevice { Index = 2, Class = ETrackedDeviceClass.Controller, Position = new Vector3(0.2f, 1.2f, 0.3f), Serial = "CTRL-0002", Model = "Knuckles Right", RenderModel = "{indexcontroller}valve_controller_knu_1_0_right" };
                Devices[3] = new VRDevice { Index = 3, Class = ETrackedDeviceClass.GenericTracker, Position = new Vector3(0f, 1f, 0f), Serial = "TRK-0001", Model = "Tracker", RenderModel = "{htc}vr_tracker_vive_1_0" };
                LeftHand = 1;
                RightHand = 2;
                SceneProcessId = 0;
                Available = true;
                FrameCpuMs = 0f;
                FrameGpuMs = 0f;
                Overlays.Clear();
                Settings.Clear();
                HapticPulses.Clear();
                events.Clear();
            }
        }

        public static VRDevice Device(uint index)
        {
            return index < Devices.Length ? Devices[index] : null;
        }

        public static void SetPose(uint index, Vector3 position, Quaternion rotation)
        {
            lock (Sync)
            {
                Devices[index].Position = position;
                Devices[index].Rotation = rotation;
            }
        }

        public static void SetBattery(uint index, float percent, bool charging)
        {
            lock (Sync)
            {
                Devices[index].BatteryPercent = percent;
                Devices[index].Charging = charging;
            }
        }

        // Connects the device at index (creating it with that class if the slot is empty).
        public static VRDevice Connect(uint index, ETrackedDeviceClass deviceClass)
        {
            lock (Sync)
            {
                if (Devices[index] == null)
                    Devices[index] = new VRDevice { Index = index, Serial = "DEV-" + index };
                Devices[index].Class = deviceClass;
                Devices[index].Connected = true;
            }
            QueueEvent(EVREventType.VREvent_TrackedDeviceActivated, index);
            return Devices[index];
        }

        public static void Disconnect(uint index)
        {
            lock (Sync)
            {
                Devices[index].Connected = false;
            }
            QueueEvent(EVREventType.VREvent_TrackedDeviceDeactivated, index);
        }

        public static void OpenDashboard()
        {
            QueueEvent(EVREventType.VREvent_DashboardActivated, OpenVR.k_unTrackedDeviceIndexInvalid);
        }

        public static void CloseDashboard()
        {
            QueueEvent(EVREventType.VREvent_DashboardDeactivated, OpenVR.k_unTrackedDeviceIndexInvalid);
        }

        public static void QueueEvent(EVREventType type, uint deviceIndex)
        {
            lock (Sync)
            {
                events.Enqueue(new VREvent_t { eventType = (uint)type, trackedDeviceIndex = deviceIndex });
            }
        }

        public static VROverlayState FindOverlay(string key)
        {
            lock (Sync)
            {
                foreach (VROverlayState overlay in Overlays.Values)
                {
                    if (overlay.Key == key)
                        return overlay;
                }
            }
            return null;
        }

        internal static bool NextEvent(out VREvent_t ev)
        {
            lock (Sync)
            {
                if (events.Count > 0)
                {
                    ev = events.Dequeue();
                    return true;
                }
            }
            ev = new VREvent_t();
            return false;
        }

        internal static ulong NewOverlayHandle()
        {
            return nextOverlayHandle++;
        }

        internal static VRDevice ConnectedDevice(uint index)
        {
            VRDevice device = Device(index);
            return device != null && device.Connected ? device : null;
        }

        internal static void StartClock()
        {
            clock.Restart();
        }

        internal static double ClockSeconds => clock.Elapsed.TotalSeconds;

        internal static float DisplayFrequency
        {
            get
            {
                VRDevice hmd = Device(OpenVR.k_unTrackedDeviceIndex_Hmd);
                return hmd != null && hmd.DisplayFrequency > 0f ? hmd.DisplayFrequency : 90f;
            }
        }
    }
}
