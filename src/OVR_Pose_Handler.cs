using UnityEngine;
using Valve.VR;

/// <summary>
/// Reads the device Poses from OpenVR once a frame and keeps the indices of the headset and the
/// two hands. Unity_SteamVR_Handler drives it and moves its tracker objects from the Poses.
/// </summary>
public class OVR_Pose_Handler : MonoBehaviour
{
    public static OVR_Pose_Handler instance;

    public ETrackingUniverseOrigin trackingSpace = ETrackingUniverseOrigin.TrackingUniverseStanding;

    public uint hmdIndex = OpenVR.k_unTrackedDeviceIndex_Hmd;
    public uint leftIndex = OpenVR.k_unTrackedDeviceIndexInvalid;
    public uint rightIndex = OpenVR.k_unTrackedDeviceIndexInvalid;

    TrackedDevicePose_t[] Poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    // The hand indices follow the controller roles; a role with no connected device gives
    // OpenVR's invalid index.
    public void UpdatePoses()
    {
        if (OpenVR.System == null)
        {
            return;
        }

        leftIndex = OpenVR.System.GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole.LeftHand);
        rightIndex = OpenVR.System.GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole.RightHand);
        OpenVR.System.GetDeviceToAbsoluteTrackingPose(trackingSpace, 0, Poses);
    }

    // Moves the target to the pose of the device; a missing target, an invalid index or a
    // device without a valid pose leaves it where it is.
    public void ApplyPose(uint deviceIndex, GameObject target)
    {
        if (target == null || deviceIndex >= Poses.Length || !Poses[deviceIndex].bPoseIsValid)
        {
            return;
        }

        var pose = new SteamVR_Utils.RigidTransform(Poses[deviceIndex].mDeviceToAbsoluteTracking);
        target.transform.localPosition = pose.pos;
        target.transform.localRotation = pose.rot;
    }
}
