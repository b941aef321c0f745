using UnityEngine;
using Valve.VR;

// Names the tracked device that the Unity_Overlay on this object follows: one of the roles, or,
// with TrackedDevice None, a raw device index (CustomTrackedDeviceIndex, 0 for none). While a
// device is tracked the overlay is placed relative to it.
public class Overlay_TrackDevice : MonoBehaviour
{
    [SerializeField] private Unity_Overlay.OverlayTrackedDevice trackedDevice;
    [SerializeField] private uint customTrackedDeviceIndex;

    public Unity_Overlay.OverlayTrackedDevice TrackedDevice
    {
        get { return trackedDevice; }
        set
        {
            trackedDevice = value;
            QueueParentUpdate();
        }
    }

    public uint CustomTrackedDeviceIndex
    {
        get { return customTrackedDeviceIndex; }
        set
        {
            customTrackedDeviceIndex = value;
            QueueParentUpdate();
        }
    }

    public bool IsTrackingDevice
    {
        get { return trackedDevice != Unity_Overlay.OverlayTrackedDevice.None || customTrackedDeviceIndex != 0; }
    }

    // The OpenVR index of the followed device; invalid while it is unknown or not connected.
    public uint DeviceIndex
    {
        get
        {
            OVR_Pose_Handler poses = OVR_Pose_Handler.instance;
            switch (trackedDevice)
            {
                case Unity_Overlay.OverlayTrackedDevice.HMD:
                    return poses != null ? poses.hmdIndex : OpenVR.k_unTrackedDeviceIndex_Hmd;
                case Unity_Overlay.OverlayTrackedDevice.LeftHand:
                    return poses != null ? poses.leftIndex : OpenVR.k_unTrackedDeviceIndexInvalid;
                case Unity_Overlay.OverlayTrackedDevice.RightHand:
                    return poses != null ? poses.rightIndex : OpenVR.k_unTrackedDeviceIndexInvalid;
            }
            return customTrackedDeviceIndex != 0 ? customTrackedDeviceIndex : OpenVR.k_unTrackedDeviceIndexInvalid;
        }
    }

    // The overlay takes the new device on its next update.
    private void QueueParentUpdate()
    {
        Unity_Overlay overlay = GetComponent<Unity_Overlay>();
        if (overlay != null)
        {
            overlay.QueuedToForceParentUpdate = true;
        }
    }
}
