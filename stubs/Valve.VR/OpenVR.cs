// Stand-in for the Valve OpenVR runtime: OpenVR.Init/Shutdown and the interfaces the program calls, answered from VRRuntime.
using System;
using System.Text;
using UnityEngine;

namespace Valve.VR
{
    public static class OpenVR
    {
        public const uint k_unMaxTrackedDeviceCount = 64;
        public const uint k_unTrackedDeviceIndex_Hmd = 0;
        public const uint k_unTrackedDeviceIndexInvalid = 0xFFFFFFFF;

        public static CVRSystem System { get; private set; }
        public static CVROverlay Overlay { get; private set; }
        public static CVRCompositor Compositor { get; private set; }
        public static CVRSettings Settings { get; private set; }
        public static CVRApplications Applications { get; private set; }
        public static CVRHeadsetView HeadsetView { get; private set; }
        public static CVROverlayView OverlayView { get; private set; }

        public static CVRSystem Init(ref EVRInitError error, EVRApplicationType applicationType)
        {
            if (!VRRuntime.Available)
            {
                // Every application type gets this code when the runtime is unavailable, while
                // OpenVR gives it only to background applications and other types try to start the
                // server.
                error = EVRInitError.Init_NoServerForBackgroundApp;
                return null;
            }

            error = EVRInitError.None;
            if (System == null)
            {
                System = new CVRSystem();
                Overlay = new CVROverlay();
                Compositor = new CVRCompositor();
                Settings = new CVRSettings();
                Applications = new CVRApplications();
                HeadsetView = new CVRHeadsetView();
                OverlayView = new CVROverlayView();
                VRRuntime.StartClock();
                Debug.Log("[OpenVR] Initialised as " + applicationType);
                SteamVR.RaiseInitialized();
            }
            return System;
        }

        // The application's overlays go with it, as they do when a process leaves the runtime.
        public static void Shutdown()
        {
            if (System == null)
                return;

            lock (VRRuntime.Sync)
            {
                VRRuntime.Overlays.Clear();
            }
            System = null;
            Overlay = null;
            Compositor = null;
            Settings = null;
            Applications = null;
            HeadsetView = null;
            OverlayView = null;
            Debug.Log("[OpenVR] Shut down");
        }
    }

    public class CVRSystem
    {
        public void GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin origin, float predictedSecondsToPhotonsFromNow, TrackedDevicePose_t[] poses)
        {
            // The origin and prediction time are ignored: each pose is the device's present
            // position and rotation with zero velocities, whereas OpenVR predicts ahead and
            // reports in the requested tracking universe.
            for (uint i = 0; i < poses.Length; i++)
            {
                VRDevice device = VRRuntime.ConnectedDevice(i);
                poses[i] = new TrackedDevicePose_t();
                if (device != null)
                {
                    poses[i].bDeviceIsConnected = true;
                    poses[i].bPoseIsValid = true;
                    poses[i].mDeviceToAbsoluteTracking = new SteamVR_Utils.RigidTransform(device.Position, device.Rotation).ToHmdMatrix34();
                }
            }
        }

        public uint GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole role)
        {
            uint index = role == ETrackedControllerRole.LeftHand ? VRRuntime.LeftHand : role == ETrackedControllerRole.RightHand ? VRRuntime.RightHand : OpenVR.k_unTrackedDeviceIndexInvalid;
            return VRRuntime.ConnectedDevice(index) != null ? index : OpenVR.k_unTrackedDeviceIndexInvalid;
        }

        public bool PollNextEvent(ref VREvent_t pEvent, uint uncbVREvent)
        {
            // uncbVREvent is ignored here, while OpenVR checks it against the size of VREvent_t.
            return VRRuntime.NextEvent(out pEvent);
        }

        public void TriggerHapticPulse(uint unControllerDeviceIndex, uint unAxisId, ushort usDurationMicroSec)
        {
            lock (VRRuntime.Sync)
            {
                // The axis id is ignored here, while OpenVR uses it to pick which axis pulses.
                VRRuntime.HapticPulses.Add(new HapticPulse { DeviceIndex = unControllerDeviceIndex, DurationMicroSec = usDurationMicroSec });
            }
        }

        public bool IsTrackedDeviceConnected(uint unDeviceIndex)
        {
            return VRRuntime.ConnectedDevice(unDeviceIndex) != null;
        }

        public EDeviceActivityLevel GetTrackedDeviceActivityLevel(uint unDeviceId)
        {
            VRDevice device = VRRuntime.ConnectedDevice(unDeviceId);
            return device != null ? device.ActivityLevel : EDeviceActivityLevel.k_EDeviceActivityLevel_Unknown;
        }

        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex)
        {
            VRDevice device = VRRuntime.ConnectedDevice(unDeviceIndex);
            return device != null ? device.Class : ETrackedDeviceClass.Invalid;
        }

        public bool GetBoolTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError pError)
        {
            VRDevice device = Lookup(unDeviceIndex, ref pError);
            if (device == null)
                return false;
            if (prop == ETrackedDeviceProperty.Prop_DeviceIsCharging_Bool)
                return device.Charging;
            // Any other property gives WrongDataType here, including bool properties, where OpenVR
            // would return the value or UnknownProperty.
            pError = ETrackedPropertyError.TrackedProp_WrongDataType;
            return false;
        }

        public float GetFloatTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError pError)
        {
            VRDevice device = Lookup(unDeviceIndex, ref pError);
            if (device == null)
                return 0f;
            switch (prop)
            {
                case ETrackedDeviceProperty.Prop_DeviceBatteryPercentage_Float:
                    return device.BatteryPercent / 100f;
                case ETrackedDeviceProperty.Prop_DisplayFrequency_Float:
                    if (device.DisplayFrequency > 0f)
                        return device.DisplayFrequency;
                    pError = ETrackedPropertyError.TrackedProp_UnknownProperty;
                    return 0f;
            }
            pError = ETrackedPropertyError.TrackedProp_WrongDataType;
            return 0f;
        }

        // Returns the length the value needs, with its terminating zero, as OpenVR does.
        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            VRDevice device = Lookup(unDeviceIndex, ref pError);
            if (device == null)
                return 0;

            string value;
            switch (prop)
            {
                case ETrackedDeviceProperty.Prop_SerialNumber_String: value = device.Serial; break;
                case ETrackedDeviceProperty.Prop_ModelNumber_String: value = device.Model; break;
                case ETrackedDeviceProperty.Prop_RenderModelName_String: value = device.RenderModel; break;
                default:
                    pError = ETrackedPropertyError.TrackedProp_WrongDataType;
                    return 0;
            }

            value = value ?? "";
            if (value.Length + 1 > unBufferSize)
            {
                pError = ETrackedPropertyError.TrackedProp_BufferTooSmall;
                return (uint)value.Length + 1;
            }
            pchValue?.Clear().Append(value);
            return (uint)value.Length + 1;
        }

        static VRDevice Lookup(uint index, ref ETrackedPropertyError error)
        {
            VRDevice device = VRRuntime.ConnectedDevice(index);
            error = device != null ? ETrackedPropertyError.TrackedProp_Success : ETrackedPropertyError.TrackedProp_InvalidDevice;
            return device;
        }
    }

    public class CVRCompositor
    {
        // Frames run at the headset's display frequency from the moment the runtime was initialised;
        // the runtime keeps the timing of the last 128.
        public bool GetFrameTiming(ref Compositor_FrameTiming pTiming, uint unFramesAgo)
        {
            float frequency = VRRuntime.DisplayFrequency;
            long current = (long)(VRRuntime.ClockSeconds * frequency);
            // pTiming.m_nSize is not checked, though OpenVR fails the call unless the caller sets
            // it. Fields not assigned below keep whatever the caller passed in.
            if (unFramesAgo >= 128 || unFramesAgo > current)
                return false;

            long index = current - unFramesAgo;
            pTiming.m_nFrameIndex = (uint)index;
            pTiming.m_flSystemTimeInSeconds = index / (double)frequency;
            pTiming.m_flTotalRenderGpuMs = VRRuntime.FrameGpuMs;
            pTiming.m_flNewPosesReadyMs = 0f;
            pTiming.m_flNewFrameReadyMs = VRRuntime.FrameCpuMs;
            pTiming.m_flCompositorRenderCpuMs = 0f;
            return true;
        }
    }

    public class CVRSettings
    {
        public bool GetBool(string pchSection, string pchSettingsKey, ref EVRSettingsError peError)
        {
            return Get(pchSection, pchSettingsKey, false, ref peError);
        }

        public float GetFloat(string pchSection, string pchSettingsKey, ref EVRSettingsError peError)
        {
            return Get(pchSection, pchSettingsKey, 0f, ref peError);
        }

        public void SetBool(string pchSection, string pchSettingsKey, bool bValue, ref EVRSettingsError peError)
        {
            Set(pchSection, pchSettingsKey, bValue, ref peError);
        }

        public void SetFloat(string pchSection, string pchSettingsKey, float flValue, ref EVRSettingsError peError)
        {
            Set(pchSection, pchSettingsKey, flValue, ref peError);
        }

        public void SetInt32(string pchSection, string pchSettingsKey, int nValue, ref EVRSettingsError peError)
        {
            Set(pchSection, pchSettingsKey, nValue, ref peError);
        }

        static T Get<T>(string section, string key, T fallback, ref EVRSettingsError error)
        {
            lock (VRRuntime.Sync)
            {
                if (VRRuntime.Settings.TryGetValue(section + "/" + key, out object value))
                {
                    error = EVRSettingsError.None;
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            // There are no built-in defaults here, so a key never set through this class returns
            // the fallback with this error, while SteamVR answers known keys from its default
            // settings.
            error = EVRSettingsError.UnsetSettingHasNoDefault;
            return fallback;
        }

        static void Set(string section, string key, object value, ref EVRSettingsError error)
        {
            lock (VRRuntime.Sync)
            {
                VRRuntime.Settings[section + "/" + key] = value;
            }
            error = EVRSettingsError.None;
        }
    }

    public class CVRApplications
    {
        public uint GetCurrentSceneProcessId()
        {
            return VRRuntime.SceneProcessId;
        }
    }

    public class CVRHeadsetView
    {
        /// <summary>
        /// The headset view calls store and change nothing here, while in SteamVR they set the
        /// size, mode, cropping and blend of the desktop mirror window.
        /// </summary>
        public void SetHeadsetViewSize(uint nWidth, uint nHeight)
        {
        }

        public void SetHeadsetViewCropped(bool bCropped)
        {
        }

        public void SetHeadsetViewMode(uint eHeadsetViewMode)
        {
        }

        public void SetHeadsetViewBlendRange(float flStartPct, float flEndPct)
        {
        }
    }

    public class CVROverlayView
    {
        public EVROverlayError AcquireOverlayView(ulong ulOverlayHandle, ref VRNativeDevice_t pNativeDevice, ref VROverlayView_t pOverlayView, uint unOverlayViewSize)
        {
            // pNativeDevice and unOverlayViewSize are ignored; the view only copies the overlay's
            // stored texture and bounds, with no native resources acquired.
            VROverlayState overlay;
            lock (VRRuntime.Sync)
            {
                if (!VRRuntime.Overlays.TryGetValue(ulOverlayHandle, out overlay))
                    return EVROverlayError.UnknownOverlay;
            }
            pOverlayView.overlayHandle = overlay.Handle;
            pOverlayView.texture = overlay.Texture;
            pOverlayView.textureBounds = overlay.Bounds;
            return EVROverlayError.None;
        }

        public EVROverlayError ReleaseOverlayView(ref VROverlayView_t pOverlayView)
        {
            pOverlayView = new VROverlayView_t();
            return EVROverlayError.None;
        }
    }
}
