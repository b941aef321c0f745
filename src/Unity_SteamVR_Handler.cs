using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;
using XSOverlay;

/// <summary>
/// Connects to SteamVR as an overlay application, moves the head and hand objects to the device
/// poses each frame and turns the runtime's events into the program's events. While SteamVR is not
/// running it tries again every ConnectRetrySeconds.
/// </summary>
public class Unity_SteamVR_Handler : MonoBehaviour
{
    public bool isSteamVRConnected = false;

    public OVR_Pose_Handler poseHandler;

    public GameObject hmdObject;
    public GameObject leftTrackerObj;
    public GameObject rightTrackerObj;

    public UnityEvent onDashboardOpen = new UnityEvent();
    public UnityEvent onDashboardClose = new UnityEvent();

    public float ConnectRetrySeconds = 5f;

    float NextConnectAttempt = 0f;
    bool LoggedConnectFailure = false;
    bool DevicesAnnounced = false;
    uint AnnouncedLeftIndex = OpenVR.k_unTrackedDeviceIndexInvalid;
    uint AnnouncedRightIndex = OpenVR.k_unTrackedDeviceIndexInvalid;

    void Awake()
    {
        if (poseHandler == null)
        {
            poseHandler = GetComponent<OVR_Pose_Handler>();
        }

        if (poseHandler == null)
        {
            poseHandler = gameObject.AddComponent<OVR_Pose_Handler>();
        }
    }

    // The first attempt is made in the first Update, after every Start of the scene has run, so
    // the listeners of SteamVR.SteamVRInitialized are in place.
    void Update()
    {
        if (!isSteamVRConnected)
        {
            if (Time.realtimeSinceStartup < NextConnectAttempt || !ConnectToSteamVR())
            {
                return;
            }
        }

        poseHandler.UpdatePoses();
        poseHandler.ApplyPose(poseHandler.hmdIndex, hmdObject);
        poseHandler.ApplyPose(poseHandler.leftIndex, leftTrackerObj);
        poseHandler.ApplyPose(poseHandler.rightIndex, rightTrackerObj);

        // Device events wait until DeviceManager has created its Devices list in its Start.
        if (!DevicesAnnounced)
        {
            if (XSOEventSystem.Current == null || (DeviceManager.Instance != null && DeviceManager.Instance.Devices == null))
            {
                return;
            }

            AnnounceConnectedDevices();
            XSOEventSystem.Current.EventSteamVRConnected();
        }

        PollEvents();
    }

    bool ConnectToSteamVR()
    {
        EVRInitError error = EVRInitError.None;

        // The runtime raises SteamVR.SteamVRInitialized once it is up.
        OpenVR.Init(ref error, EVRApplicationType.VRApplication_Overlay);

        if (error != EVRInitError.None)
        {
            NextConnectAttempt = Time.realtimeSinceStartup + ConnectRetrySeconds;

            if (!LoggedConnectFailure)
            {
                XSTools.log("Could not connect to SteamVR (" + error + "), retrying every " + ConnectRetrySeconds + " s.");
                LoggedConnectFailure = true;
            }

            return false;
        }

        isSteamVRConnected = true;
        XSTools.log("Connected to SteamVR as an overlay application.");
        return true;
    }

    // Devices that were connected before the program started count as added.
    void AnnounceConnectedDevices()
    {
        for (uint i = 0; i < OpenVR.k_unMaxTrackedDeviceCount; i++)
        {
            if (OpenVR.System.IsTrackedDeviceConnected(i))
            {
                XSOEventSystem.Current.EventOnVRDeviceAdded(i);
            }
        }

        AnnouncedLeftIndex = poseHandler.leftIndex;
        AnnouncedRightIndex = poseHandler.rightIndex;
        DevicesAnnounced = true;
    }

    void PollEvents()
    {
        VREvent_t vrEvent = new VREvent_t();
        uint eventSize = (uint)Marshal.SizeOf(typeof(VREvent_t));

        while (isSteamVRConnected && OpenVR.System.PollNextEvent(ref vrEvent, eventSize))
        {
            switch ((EVREventType)vrEvent.eventType)
            {
                case EVREventType.VREvent_TrackedDeviceActivated:
                    XSOEventSystem.Current.EventOnVRDeviceAdded(vrEvent.trackedDeviceIndex);
                    break;

                case EVREventType.VREvent_TrackedDeviceDeactivated:
                    XSOEventSystem.Current.EventOnVRDeviceRemoved(vrEvent.trackedDeviceIndex);
                    break;

                case EVREventType.VREvent_TrackedDeviceUpdated:
                    XSOEventSystem.Current.EventOnVRDeviceChanged(vrEvent.trackedDeviceIndex, vrEvent.trackedDeviceIndex);
                    break;

                case EVREventType.VREvent_TrackedDeviceRoleChanged:
                    OnControllerRolesChanged();
                    break;

                case EVREventType.VREvent_DashboardActivated:
                    onDashboardOpen.Invoke();
                    XSOEventSystem.Current.EventToggleSteamVRDashboard(true);
                    break;

                case EVREventType.VREvent_DashboardDeactivated:
                    onDashboardClose.Invoke();
                    XSOEventSystem.Current.EventToggleSteamVRDashboard(false);
                    break;

                case EVREventType.VREvent_Quit:
                    XSTools.log("SteamVR is quitting, closing.");
                    Disconnect();
                    Application.Quit();
                    break;
            }
        }
    }

    // Each connected controller that was or now is a hand is registered again, so its left or
    // right label follows the new roles.
    void OnControllerRolesChanged()
    {
        poseHandler.UpdatePoses();

        var affected = new HashSet<uint> { AnnouncedLeftIndex, AnnouncedRightIndex, poseHandler.leftIndex, poseHandler.rightIndex };
        foreach (uint deviceIndex in affected)
        {
            if (deviceIndex != OpenVR.k_unTrackedDeviceIndexInvalid && OpenVR.System.IsTrackedDeviceConnected(deviceIndex))
            {
                XSOEventSystem.Current.EventOnVRDeviceChanged(deviceIndex, deviceIndex);
            }
        }

        AnnouncedLeftIndex = poseHandler.leftIndex;
        AnnouncedRightIndex = poseHandler.rightIndex;
    }

    void Disconnect()
    {
        if (isSteamVRConnected)
        {
            isSteamVRConnected = false;
            OpenVR.Shutdown();
        }
    }

    void OnApplicationQuit()
    {
        Disconnect();
    }

    void OnDestroy()
    {
        Disconnect();
    }
}
