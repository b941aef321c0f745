using UnityEngine;
using Valve.VR;

/// <summary>
/// Names the tracked device that the Unity_Overlay on this object follows: one of the roles, or,
/// with TrackedDevice None, a raw device index (CustomTrackedDeviceIndex, 0 for none). While a
/// device is tracked the overlay is placed relative to it.
/// </summary>
public class Overlay_TrackDevice : MonoBehaviour
{
    [SerializeField] private Unity_Overlay.OverlayTrackedDevice _TrackedDevice;
    [SerializeField] private uint _CustomTrackedDeviceIndex;

    public Unity_Overlay.OverlayTrackedDevice TrackedDevice
    {
        get { return _TrackedDevice; }
        set
        {
            _TrackedDevice = value;
            QueueParentUpdate();
        }
    }

    public uint CustomTrackedDeviceIndex
    {
        get { return _CustomTrackedDeviceIndex; }
        set
        {
            _CustomTrackedDeviceIndex = value;
            QueueParentUpdate();
        }
    }

    public bool IsTrackingDevice
    {
        get { return _TrackedDevice != Unity_Overlay.OverlayTrackedDevice.None || _CustomTrackedDeviceIndex != 0; }
    }

    // The OpenVR index of the followed device; invalid while it is unknown or not connected.
    public uint DeviceIndex
    {
        get
        {
            OVR_Pose_Handler poses = OVR_Pose_Handler.instance;
            switch (_TrackedDevice)
            {
                case Unity_Overlay.OverlayTrackedDevice.HMD:
                    return poses != null ? poses.hmdIndex : OpenVR.k_unTrackedDeviceIndex_Hmd;
                case Unity_Overlay.OverlayTrackedDevice.LeftHand:
                    return poses != null ? poses.leftIndex : OpenVR.k_unTrackedDeviceIndexInvalid;
                case Unity_Overlay.OverlayTrackedDevice.RightHand:
                    return poses != null ? poses.rightIndex : OpenVR.k_unTrackedDeviceIndexInvalid;
            }
            return _CustomTrackedDeviceIndex != 0 ? _CustomTrackedDeviceIndex : OpenVR.k_unTrackedDeviceIndexInvalid;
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
