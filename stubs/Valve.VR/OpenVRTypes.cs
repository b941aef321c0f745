// Stand-in for the Valve OpenVR runtime: the enums and structs of its C# API that the program uses.
using System;
using System.Runtime.InteropServices;

namespace Valve.VR
{
    /// <summary>
    /// Declares only the enums and structs the program names, and enums without explicit values
    /// count up from zero, so the event, property, overlay-error and settings-error codes do not
    /// carry the numbers of the OpenVR API; VREvent_t holds only the type and device index, with no
    /// event age or data union, and TrackedDevicePose_t has no velocities or tracking result, so
    /// neither matches the native layout.
    /// </summary>
    public enum EVRApplicationType
    {
        VRApplication_Other,
        VRApplication_Scene,
        VRApplication_Overlay,
        VRApplication_Background
    }

    public enum EVRInitError
    {
        None,
        Init_NoServerForBackgroundApp
    }

    public enum EVREventType
    {
        VREvent_None,
        VREvent_TrackedDeviceActivated,
        VREvent_TrackedDeviceDeactivated,
        VREvent_TrackedDeviceUpdated,
        VREvent_TrackedDeviceRoleChanged,
        VREvent_DashboardActivated,
        VREvent_DashboardDeactivated,
        VREvent_Quit
    }

    public enum ETrackingUniverseOrigin
    {
        TrackingUniverseSeated,
        TrackingUniverseStanding,
        TrackingUniverseRawAndUncalibrated
    }

    public enum ETrackedDeviceClass
    {
        Invalid,
        HMD,
        Controller,
        GenericTracker,
        TrackingReference
    }

    public enum ETrackedControllerRole
    {
        Invalid,
        LeftHand,
        RightHand
    }

    public enum EDeviceActivityLevel
    {
        k_EDeviceActivityLevel_Unknown = -1,
        k_EDeviceActivityLevel_Idle = 0,
        k_EDeviceActivityLevel_UserInteraction = 1,
        k_EDeviceActivityLevel_UserInteraction_Timeout = 2,
        k_EDeviceActivityLevel_Standby = 3
    }

    public enum ETrackedDeviceProperty
    {
        Prop_SerialNumber_String,
        Prop_ModelNumber_String,
        Prop_RenderModelName_String,
        Prop_DeviceIsCharging_Bool,
        Prop_DeviceBatteryPercentage_Float,
        Prop_DisplayFrequency_Float
    }

    public enum ETrackedPropertyError
    {
        TrackedProp_Success,
        TrackedProp_WrongDataType,
        TrackedProp_InvalidDevice,
        TrackedProp_BufferTooSmall,
        TrackedProp_UnknownProperty
    }

    public enum EVROverlayError
    {
        None,
        UnknownOverlay,
        InvalidHandle,
        KeyInUse
    }

    public enum EVRSettingsError
    {
        None,
        UnsetSettingHasNoDefault
    }

    public enum ETextureType
    {
        Invalid = -1,
        DirectX = 0,
        OpenGL = 1,
        Vulkan = 2
    }

    public enum EColorSpace
    {
        Auto,
        Gamma,
        Linear
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3;
        public float m4, m5, m6, m7;
        public float m8, m9, m10, m11;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HmdVector3_t
    {
        public float v0, v1, v2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HmdVector2_t
    {
        public float v0, v1;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
        [MarshalAs(UnmanagedType.I1)]
        public bool bPoseIsValid;
        [MarshalAs(UnmanagedType.I1)]
        public bool bDeviceIsConnected;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VREvent_t
    {
        public uint eventType;
        public uint trackedDeviceIndex;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Texture_t
    {
        public IntPtr handle;
        public ETextureType eType;
        public EColorSpace eColorSpace;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VRTextureBounds_t
    {
        public float uMin, vMin, uMax, vMax;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VROverlayIntersectionParams_t
    {
        public HmdVector3_t vSource;
        public HmdVector3_t vDirection;
        public ETrackingUniverseOrigin eOrigin;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VROverlayIntersectionResults_t
    {
        public HmdVector3_t vPoint;
        public HmdVector3_t vNormal;
        public HmdVector2_t vUVs;
        public float fDistance;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VRNativeDevice_t
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VROverlayView_t
    {
        public ulong overlayHandle;
        public Texture_t texture;
        public VRTextureBounds_t textureBounds;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Compositor_FrameTiming
    {
        public uint m_nSize;
        public uint m_nFrameIndex;
        public double m_flSystemTimeInSeconds;
        public float m_flTotalRenderGpuMs;
        public float m_flNewPosesReadyMs;
        public float m_flNewFrameReadyMs;
        public float m_flCompositorRenderCpuMs;
    }
}
