/*
 * Keeps a table of SteamVR tracked devices keyed by OpenVR device index. XSOEventSystem add,
 * remove and change events fill and empty the table, and a background thread refreshes it every
 * DevicePollRate seconds. Each poll rereads connection, charging and battery for the registered
 * devices, updates a remaining-time string from a five-slot window of seconds per percent, and
 * hands low-battery notifications to the main thread; it also sets Application.targetFrameRate to
 * the headset refresh rate and classifies the headset model once. Start must run before the thread
 * does, since the poll reads svr, PoseHandler, Devices and the notification template. Public
 * getters expose controller and tracker battery averages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Valve.VR;

public class DeviceManager : MonoBehaviour
{
    public static DeviceManager Instance;

    /// <summary>
    /// Makes GetHMDType report Index whatever the model string says.
    /// </summary>
    public bool Simulate = false;
    /// <summary>
    /// Replaces the OpenVR reading only when UseBatteryOverride is set and the app runs in the
    /// editor, and only during polls, not at registration.
    /// </summary>
    public float BatteryOverride = -1f;
    /// <summary>
    /// Set by GetHMDType on the first connected poll and left unchanged after that.
    /// </summary>
    public DeviceType HMDDevice = DeviceType.UNKNOWN;

    public string ControllerNameOverride;
    public bool UseBatteryOverride = false;

    /// <summary>
    /// Keyed by OpenVR device index; it is created in Start and shared by the event handlers and
    /// the poll thread.
    /// </summary>
    public Dictionary<uint, Device> Devices;

    /// <summary>
    /// Overwritten on every connected poll and copied into Application.targetFrameRate.
    /// </summary>
    public int HMDRefreshRate = 90;

    bool HMDTypeHasBeenDetermined = false;
    /// <summary>
    /// Together with OldRefreshRate this logs the rate one poll after it changes; because it starts
    /// true with 90, a headset that stays at 90 is never logged.
    /// </summary>
    bool HMDRefreshRateDetermined = true;

    int OldRefreshRate = 90;

    public float ControllerBatteryAverage { get; private set; }

    Unity_SteamVR_Handler svr;

    public OVR_Pose_Handler PoseHandler;

    /// <summary>
    /// Seconds between polls; a value of 5 becomes Thread.Sleep(5000).
    /// </summary>
    public static float DevicePollRate = 5f; 
    Thread DevicePollThread;
    /// <summary>
    /// Marked volatile so the poll thread sees the false that OnDestroy writes on the main thread.
    /// </summary>
    volatile bool DevicePollActive = true;

    // Warning Pings
    XSOverlay.Websockets.API.Objects.NotificationObject lowBatteryNotificationMessage;

    /// <summary>
    /// The thread is created here but started only at the end of Start; IsBackground keeps it from
    /// holding the process open on exit.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
        {
            Destroy(this);
        }

        Instance = this;

        XSOverlay.XSOEventSystem.OnVRDeviceAdded += RegisterDevice;
        XSOverlay.XSOEventSystem.OnVRDeviceRemoved += RemoveDevice;
        XSOverlay.XSOEventSystem.OnVRDeviceChanged += ChangeDevice;

        DevicePollThread = new Thread(PollDeviceInformation);
        DevicePollThread.Name = "XSO Device Poll Thread";
        DevicePollThread.IsBackground = true;
    }

    private void Start()
    {
        // The poll loop reads svr on the background thread, so it must be found before the thread
        // starts.
        svr = (Unity_SteamVR_Handler)FindObjectOfType(typeof(Unity_SteamVR_Handler));
        PoseHandler = svr.poseHandler;
        Devices = new Dictionary<uint, Device>();

        lowBatteryNotificationMessage = new XSOverlay.Websockets.API.Objects.NotificationObject();
        lowBatteryNotificationMessage.messageType = 1;
        lowBatteryNotificationMessage.timeout = 3;
        lowBatteryNotificationMessage.icon = "warning";
        lowBatteryNotificationMessage.sourceApp = "XSO Battery Warning";
        // The sound choice is read only here, so the template keeps it for the life of the
        // manager.
        lowBatteryNotificationMessage.audioPath = XSOverlay.XSettingsManager.Instance.Settings.LowBatterySound ? "warning" : "";
        lowBatteryNotificationMessage.volume = XSOverlay.XSettingsManager.Instance.Settings.LowBatterySound ? 0.5f : 0;

        DevicePollThread.Start();
    }

    /// <summary>
    /// Removes the event handlers and ends the poll loop after its current sleep.
    /// </summary>
    private void OnDestroy()
    {
        XSOverlay.XSOEventSystem.OnVRDeviceAdded -= RegisterDevice;
        XSOverlay.XSOEventSystem.OnVRDeviceRemoved -= RemoveDevice;
        XSOverlay.XSOEventSystem.OnVRDeviceChanged -= ChangeDevice;
        DevicePollActive = false;
    }

    /// <summary>
    /// Builds a Device from fresh OpenVR reads and adds it unless the index is already known. A
    /// controller at PoseHandler.leftIndex whose render model contains "indexcontroller" gets the
    /// label "index_left", any other controller gets "_right", and base stations and unknown
    /// classes get no label.
    /// </summary>
    private void RegisterDevice(uint deviceId)
    {
        lock (Devices)
        {
            if (!Devices.ContainsKey(deviceId))
            {
                Device device = new Device();
                ETrackedPropertyError error = new ETrackedPropertyError();

                string deviceName = FetchDeviceName(deviceId);

                DeviceType deviceType = FetchDeviceType(deviceName);

                DeviceClass deviceClass = FetchDeviceClass(deviceId);

                switch (deviceClass)
                {
                    case DeviceClass.Controller:
                        string sideLabel = deviceId == PoseHandler.leftIndex ? "_left" : "_right";
                        device.label = Enum.GetName(typeof(DeviceType), deviceType)?.ToLower() + sideLabel;
                        break;

                    case DeviceClass.Tracker:
                        device.label = Enum.GetName(typeof(DeviceType), deviceType)?.ToLower() + "_tracker";
                        break;

                    case DeviceClass.HMD:
                        device.label = "hmd";
                        break;
                }

                device.id = deviceId;
                device.type = deviceType;
                device.classification = deviceClass;
                device.lastUpdated = DateTime.UtcNow;
                device.lastBatteryUpdate = DateTime.UtcNow;
                device.connection = OpenVR.System.IsTrackedDeviceConnected(deviceId) ? OpenVR.System.GetTrackedDeviceActivityLevel(deviceId) : EDeviceActivityLevel.k_EDeviceActivityLevel_Unknown;
                device.charging = OpenVR.System.GetBoolTrackedDeviceProperty(deviceId, ETrackedDeviceProperty.Prop_DeviceIsCharging_Bool, ref error);
                // The property is a fraction, so a reading of 0.85 is stored as 85.
                device.battery = OpenVR.System.GetFloatTrackedDeviceProperty(deviceId, ETrackedDeviceProperty.Prop_DeviceBatteryPercentage_Float, ref error) * 100;
                device.name = deviceName;
                // Must follow the battery read: it seeds the estimate from device.battery and allocates
                // the buffer that CalculateTimeLeft writes into.
                device.timeEstimate = FirstTimeLeftCalculation(ref device);
                device.deviceDidPingLowBattery = false;

                var serialNumberSB = new StringBuilder(64);
                OpenVR.System.GetStringTrackedDeviceProperty(deviceId, ETrackedDeviceProperty.Prop_SerialNumber_String, serialNumberSB, 64, ref error);

                // Enum.GetName gives "Controller" for a controller, so the lowercased result is
                // "controller_" followed by the serial.
                device.fingerprint = string.Format("{0}_{1}", Enum.GetName(typeof(DeviceClass), device.classification), serialNumberSB).ToLower();

                // A zero reading marks the device as waiting, which holds back low-battery
                // warnings until a positive value arrives; a headset that reads zero is not added
                // at all, so it is never polled.
                if (device.battery == 0)
                {
                    device.waitingForFirstRealBatteryUpdate = true;

                    if (device.classification == DeviceClass.HMD)
                    {
                        return;
                    }
                }
            
                Devices.Add(deviceId, device);
                XSOverlay.XSTools.log(string.Format("[Device Manager] Registered Device: {0} | {1} | {2} | {3} | {4} | {5}",
                    device.classification,
                    device.type,
                    device.name,
                    device.battery,
                    device.charging,
                    device.connection
                ));
            }
        }
    }

    /// <summary>
    /// Indices that are not in the table are ignored.
    /// </summary>
    private void RemoveDevice(uint deviceId)
    {
        lock (Devices)
        {
            if (Devices.ContainsKey(deviceId))
            {
                Device device = Devices[deviceId];
                XSOverlay.XSTools.log(string.Format("[Device Manager] Deregistered Device: {0} | {1} | {2} | {3}",
                device.classification,
                device.type,
                device.name,
                device.battery
                ));
                Devices.Remove(deviceId);
            }
        }
    }

    /// <summary>
    /// Handled as a removal plus a fresh registration, so the moved device starts with a newly
    /// seeded estimate and a re-armed warning.
    /// </summary>
    private void ChangeDevice(uint srcId, uint targetId)
    {
        XSOverlay.XSTools.log(string.Format("[Device Manager] Moving Device: {0} -> {1}", srcId, targetId));
        RemoveDevice(srcId);
        RegisterDevice(targetId);
    }

    /// <summary>
    /// Returns a copy of the struct, or null when the index is absent; editing the copy does not
    /// change the table, although the copy shares the estimate array.
    /// </summary>
    public Device? LookupDeviceByID(uint deviceId)
    {
        lock (Devices)
        {
            if (Devices.ContainsKey(deviceId))
            {
                return Devices[deviceId];
            }
        }

        return null;
    }

    /// <summary>
    /// Skips the work while SteamVR is disconnected but still sleeps, so a reconnection is noticed
    /// within one DevicePollRate. EventDevicesPolled is raised on this background thread.
    /// </summary>
    private void PollDeviceInformation()
    {
        while (DevicePollActive)
        {
            if (svr.isSteamVRConnected && OpenVR.System != null)
            {
                UpdateDevices();
                GetHMDRefreshRate();
                
                if (!HMDTypeHasBeenDetermined)
                {
                    GetHMDType();
                }
                
                XSOverlay.XSOEventSystem.Current.EventDevicesPolled();
            }

            Thread.Sleep((int)(DevicePollRate * 1000f));
        }
    }

    private void UpdateDevices()
    {
        if (OpenVR.System == null)
            return;

        if (Devices.Count == 0)
            return;

        // Device is a struct, so each record is copied out here and written back under the same
        // key at the end of the pass.
        // Add and remove events change Devices on the main thread, so the whole pass holds its
        // lock.
        lock (Devices)
        {
            for (int i = 0; i < Devices.Count; i++)
            {
                // The write-back at the end replaces the value under a key that already exists, so
                // Count does not change during the loop.
                Device device = Devices.ElementAt(i).Value;

                // Kept so CalculateTimeLeft can tell whether, and by how much, the charge moved.
                float lastBattery = device.battery;
            
                ETrackedPropertyError error = new ETrackedPropertyError();

                device.connection = OpenVR.System.IsTrackedDeviceConnected(device.id) ? OpenVR.System.GetTrackedDeviceActivityLevel(device.id) : EDeviceActivityLevel.k_EDeviceActivityLevel_Unknown;
                device.charging = OpenVR.System.GetBoolTrackedDeviceProperty(device.id, ETrackedDeviceProperty.Prop_DeviceIsCharging_Bool, ref error);
                device.battery = (UseBatteryOverride && Application.isEditor ? BatteryOverride : OpenVR.System.GetFloatTrackedDeviceProperty(device.id, ETrackedDeviceProperty.Prop_DeviceBatteryPercentage_Float, ref error) * 100);
                // Relies on the battery and charging values just read, so it must follow them.
                device.timeEstimate = CalculateTimeLeft(ref device, lastBattery);
            
                device.lastUpdated = DateTime.UtcNow;

                // The first positive reading ends the wait that was set at registration.
                if (device.waitingForFirstRealBatteryUpdate && device.battery > 0)
                {
                    device.waitingForFirstRealBatteryUpdate = false;
                }

                // Warns once per drop to the threshold or below; with a threshold of 20 it fires at 20
                // and is re-armed only once the charge rises above 20.
                if (device.battery <= XSOverlay.XSettingsManager.Instance.Settings.LowBatteryWarningPercent && !device.deviceDidPingLowBattery && !device.waitingForFirstRealBatteryUpdate)
                {
                    // friendlyName is built only when a warning fires, from localized words; a
                    // tracker at index 5 becomes the localized "Tracker" followed by 5.
                    switch (device.classification)
                    {
                        case DeviceClass.Controller:
                            string side = device.id == PoseHandler.leftIndex ? XSOverlay.LocalizationLoader.Instance.LocalizedDictionary["Left"] : XSOverlay.LocalizationLoader.Instance.LocalizedDictionary["Right"];
                            device.friendlyName = side + " " + XSOverlay.LocalizationLoader.Instance.LocalizedDictionary["Controller"];
                            break;
                    
                        case DeviceClass.Tracker:
                            device.friendlyName = string.Format("{0} {1}", XSOverlay.LocalizationLoader.Instance.LocalizedDictionary["Tracker"], device.id);
                            break;
                    
                        case DeviceClass.HMD:
                            device.friendlyName = "HMD";
                            break;
                    }
                
                    // Round-trips the template through JSON to get a separate object, so setting
                    // the title leaves the shared template untouched and the queued lambda holds
                    // its own notification.
                    XSOverlay.Websockets.API.Objects.NotificationObject lowBatteryNotification = Newtonsoft.Json.JsonConvert.DeserializeObject<XSOverlay.Websockets.API.Objects.NotificationObject>(Newtonsoft.Json.JsonConvert.SerializeObject(lowBatteryNotificationMessage));
                    lowBatteryNotification.title = device.friendlyName + " battery is low!";
                
                    // Set before queuing, so the next poll already treats the device as warned
                    // even if the notification is still pending.
                    device.deviceDidPingLowBattery = true;
                
                    XSOverlay.XSTools.ExecuteOnMainThread(() => 
                    {
                        XSOverlay.XSOEventSystem.Current.EventQueueNotification(lowBatteryNotification);
                    });
                }

                if (device.battery > XSOverlay.XSettingsManager.Instance.Settings.LowBatteryWarningPercent && device.deviceDidPingLowBattery)
                {
                    device.deviceDidPingLowBattery = false;
                }
            
                // Stores the changed copy back; without this line every update above would be
                // lost.
                Devices[device.id] = device;
            }
        }
    }

    /// <summary>
    /// Any OpenVR class not listed here maps to UNKOWN.
    /// </summary>
    private DeviceClass FetchDeviceClass(uint deviceId)
    {
        ETrackedDeviceClass trackedDeviceClass = OpenVR.System.GetTrackedDeviceClass(deviceId);

        DeviceClass deviceClass = DeviceClass.UNKOWN;

        switch (trackedDeviceClass)
        {
            case ETrackedDeviceClass.Controller:
                deviceClass = DeviceClass.Controller;
                break;

            case ETrackedDeviceClass.GenericTracker:
                deviceClass = DeviceClass.Tracker;
                break;

            case ETrackedDeviceClass.HMD:
                deviceClass = DeviceClass.HMD;
                break;

            case ETrackedDeviceClass.TrackingReference:
                deviceClass = DeviceClass.BaseStation;
                break;
        }

        return deviceClass;
    }

    /// <summary>
    /// Checks substrings of the lowercased render model name in order, the first match winning, and
    /// falls back to Vive; a name containing both "vive" and "tundra" therefore becomes Vive.
    /// </summary>
    private DeviceType FetchDeviceType(string deviceName)
    {
        DeviceType deviceType = DeviceType.UNKNOWN;

        if (deviceName.Contains("indexcontroller"))
        {
            deviceType = DeviceType.Index;
        }
        else if (deviceName.Contains("rifts"))
        {
            deviceType = DeviceType.Oculus;
        }
        else if (deviceName.Contains("cv1") || deviceName.Contains("quest"))
        {
            deviceType = DeviceType.Oculus;
        }
        else if (deviceName.Contains("vive"))
        {
            deviceType = DeviceType.Vive;
        }
        else if (deviceName.Contains("holo")) // Try to match against WMR controllers.
        {
            deviceType = DeviceType.WMR;
        }
        else if (deviceName.Contains("tundra"))
        {
            deviceType = DeviceType.Tundra;
        }
        else
        {
            deviceType = DeviceType.Vive;
        }

        return deviceType;
    }
    
    /// <summary>
    /// Reads the render model name into a 64-character buffer and lowercases it; the error result
    /// is not inspected.
    /// </summary>
    public string FetchDeviceName(uint deviceId)
    {
        ETrackedPropertyError error = new ETrackedPropertyError();
        var renderModelNameBuilder = new StringBuilder(64);
        OpenVR.System.GetStringTrackedDeviceProperty(deviceId, ETrackedDeviceProperty.Prop_RenderModelName_String, renderModelNameBuilder, 64, ref error);
        return renderModelNameBuilder.ToString().ToLower();
    }

    /// <summary>
    /// Returns the previous string unchanged when the charge has not moved, or when the device is
    /// neither in user interaction nor charging. In both cases lastBatteryUpdate stays put, so the
    /// elapsed time keeps growing until the next change. Example: 600 s after the last change the
    /// charge falls from 85 to 83, giving 300 s per percent. With the other four slots at 252 the
    /// average is 261.6, and 83 × 261.6 = 21712.8 s, shown as "6h 1m".
    /// </summary>
    string CalculateTimeLeft(ref Device device, float lastBattery)
    {
        if (device.battery == lastBattery)
        {
            return device.timeEstimate;
        }

        if (device.connection != EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction && !device.charging)
        {
            return device.timeEstimate;
        }

        double timeSinceLastBatteryUpdate = (DateTime.UtcNow - device.lastBatteryUpdate).TotalSeconds;
        float batteryChange = Mathf.Abs(lastBattery - device.battery);

        // A change of less than one point counts as one, which also prevents a division by zero.
        float secondsPerPercent = (float)timeSinceLastBatteryUpdate / Mathf.Max(1, batteryChange);
        float average = 0;
        float secondsLeft = 0;

        if (!device.charging)
        {
            // Wraps before writing, so slots 0 to 4 are overwritten in turn.
            if (device.runningBatteryIndex >= device.runningBatterySecondsPerPercent.Length)
            {
                device.runningBatteryIndex = 0;
            }
            device.runningBatterySecondsPerPercent[device.runningBatteryIndex] = secondsPerPercent;
            device.runningBatteryIndex++;
            device.lastBatteryUpdate = DateTime.UtcNow;

            for (int i = 0; i < device.runningBatterySecondsPerPercent.Length; i++)
            {
                average += device.runningBatterySecondsPerPercent[i];
            }
            average /= device.runningBatterySecondsPerPercent.Length;

            secondsLeft = device.battery * average;
        }
        else 
        {
            device.lastBatteryUpdate = DateTime.UtcNow;
            // Charging uses only the latest rate, not the window: at 90% and 120 s per percent, 10
            // × 120 = 1200 s gives "20m".
            secondsLeft = (100 - device.battery) * secondsPerPercent;
        }

        TimeSpan ts = TimeSpan.FromSeconds(secondsLeft);

        // %h and %m are the hour and minute components, not totals, so whole days are dropped; a
        // zero component is left out, and anything under a minute gives an empty string.
        string hours = ts.ToString(@"%h");
        hours = hours == "0" ? "" : hours + "h ";
        string minutes = ts.ToString(@"%m");
        minutes = minutes == "0" ? "" : minutes + "m";

        string time = hours + minutes;

        // Charging at 99 or above reports "Full" instead of a time.
        if (device.charging && device.battery >= 99f)
        {
            time = "Full";
        }

        return time;
    }

    /// <summary>
    /// Seeds all five window slots with 252 and estimates 25200 × battery / 100 seconds, which
    /// equals battery × 252, the same result the seeded window would give. At 50% that is 12600 s,
    /// or "3h 30m"; a zero battery is raised to 1 s, which formats as an empty string.
    /// </summary>
    string FirstTimeLeftCalculation(ref Device device)
    {
        device.runningBatterySecondsPerPercent = new float[5];

        device.runningBatterySecondsPerPercent[0] = 252;
        device.runningBatterySecondsPerPercent[1] = 252;
        device.runningBatterySecondsPerPercent[2] = 252;
        device.runningBatterySecondsPerPercent[3] = 252;
        device.runningBatterySecondsPerPercent[4] = 252;

        float maxValue = 5 * 5040;

        float secondsLeft = maxValue * (device.battery / 100f);

        TimeSpan ts = TimeSpan.FromSeconds(Mathf.Max(1, secondsLeft));
        string hours = ts.ToString(@"%h");
        hours = hours == "0" ? "" : hours + "h ";
        string minutes = ts.ToString(@"%m");
        minutes = minutes == "0" ? "" : minutes + "m";

        string time = hours + minutes;

        return time;
    }

    /// <summary>
    /// Lowercases the headset model number and matches substrings in order; "oculus" together with
    /// "rift s" gives OculusRiftS, and any other "oculus" gives OculusCV1. The flag is set whatever
    /// matched, so the result, UNKNOWN included, is kept for the rest of the run.
    /// </summary>
    void GetHMDType()
    {
        if (svr.isSteamVRConnected)
        {
            ETrackedPropertyError error = new ETrackedPropertyError();
            var modelNumberBuilder = new StringBuilder(64);
            OpenVR.System.GetStringTrackedDeviceProperty(PoseHandler.hmdIndex, ETrackedDeviceProperty.Prop_ModelNumber_String, modelNumberBuilder, 64, ref error);

            if (!HMDTypeHasBeenDetermined)
            {
                string modelNumber = modelNumberBuilder.ToString().ToLower();

                XSOverlay.XSTools.log("HMD Polled String: " + modelNumber);

                if (modelNumber.Contains("index") || Simulate)
                {
                    HMDDevice = DeviceType.Index;
                }
                else if (modelNumber.Contains("vive"))
                {
                    HMDDevice = DeviceType.Vive;
                }
                else if (modelNumber.Contains("oculus") && modelNumber.Contains("rift s"))
                {
                    HMDDevice = DeviceType.OculusRiftS;
                }
                else if (modelNumber.Contains("oculus") && !modelNumber.Contains("rift s"))
                {
                    HMDDevice = DeviceType.OculusCV1;
                }
                else if (modelNumber.Contains("miramar"))
                {
                    HMDDevice = DeviceType.OculusCV1;
                }
                else if (modelNumber.Contains("mixed reality"))
                {
                    HMDDevice = DeviceType.WMR;
                }
                else if (modelNumber.Contains("pimax"))
                {
                    HMDDevice = DeviceType.Pimax;
                }
                else
                {
                    HMDDevice = DeviceType.UNKNOWN;
                }

                HMDTypeHasBeenDetermined = true;
            }
        }
    }

    /// <summary>
    /// Example: when the rate goes from 90 to 120, the poll that reads 120 clears the flag, and the
    /// following poll logs 120 and sets the flag again. The frame-rate change is handed to the main
    /// thread on every connected poll.
    /// </summary>
    void GetHMDRefreshRate()
    {
        if (svr.isSteamVRConnected)
        {
            HMDRefreshRate = FetchHMDRefreshRate();

            if (!HMDRefreshRateDetermined)
            {
                XSOverlay.XSTools.log("Detected Headset Refresh Rate: " + HMDRefreshRate);
                HMDRefreshRateDetermined = true;
            }

            if (HMDRefreshRate != OldRefreshRate)
            {
                HMDRefreshRateDetermined = false;
            }

            OldRefreshRate = HMDRefreshRate;

            XSOverlay.XSTools.ExecuteOnMainThread(() => { Application.targetFrameRate = HMDRefreshRate; });
        }
    }

    /// <summary>
    /// Reads the same model-number property that GetHMDType matches against.
    /// </summary>
    public string FetchHMDName()
    {
        var error = new ETrackedPropertyError();
        var headsetNameBuilder = new StringBuilder(64);

        OpenVR.System.GetStringTrackedDeviceProperty(PoseHandler.hmdIndex, ETrackedDeviceProperty.Prop_ModelNumber_String, headsetNameBuilder, 64, ref error);

        string headsetName = headsetNameBuilder.ToString().ToLower();
        return headsetName;
    }

    /// <summary>
    /// The float rate is truncated, so 89.9 becomes 89.
    /// </summary>
    public int FetchHMDRefreshRate()
    {
        var error = new ETrackedPropertyError();
        return (int)OpenVR.System.GetFloatTrackedDeviceProperty(PoseHandler.hmdIndex, ETrackedDeviceProperty.Prop_DisplayFrequency_Float, ref error);
    }

    /// <summary>
    /// Returns 0 when there are no trackers; trackers at 80 and 60 give 70.
    /// </summary>
    public float GetAverageTrackerBattery()
    {
        float trackerCount = 0, batteryTotal = 0;
        lock (Devices)
        {
            foreach (var entry in Devices)
            {
                if (entry.Value.classification == DeviceClass.Tracker)
                {
                    trackerCount += 1;
                    batteryTotal += entry.Value.battery;
                }
            }
        }

        if (trackerCount == 0)
        {
            return 0;
        }

        return batteryTotal / trackerCount;
    }

    /// <summary>
    /// Returns 0 when no device is registered at the left index.
    /// </summary>
    public float GetLeftControllerBattery()
    {
        Device? device = LookupDeviceByID(PoseHandler.leftIndex);
        if (device.HasValue)
        {
            return device.Value.battery;
        }

        return 0;
    }

    public float GetRightControllerBattery()
    {
        Device? device = LookupDeviceByID(PoseHandler.rightIndex);
        if (device.HasValue)
        {
            return device.Value.battery;
        }

        return 0;
    }

    /// <summary>
    /// A missing controller counts as 0, so a left controller at 80 with no right controller gives
    /// 40.
    /// </summary>
    public float GetAverageControllerBattery()
    {
        float left = GetLeftControllerBattery();
        float right = GetRightControllerBattery();
        float average = (left + right) / 2;
        return average;
    }

    /// <summary>
    /// A value type: reading it from Devices yields a copy, but runningBatterySecondsPerPercent is
    /// an array, so all copies share and write the same buffer.
    /// </summary>
    public struct Device
    {
        public uint id;
        public DeviceClass classification;
        public DeviceType type;
        public DateTime lastUpdated;
        public DateTime lastBatteryUpdate;
        public EDeviceActivityLevel connection;
        public bool charging;
        public float battery;
        public string label;
        public string name;
        public string timeEstimate;
        public bool isSupported;

        // Used for battery time prediction
        public float[] runningBatterySecondsPerPercent;
        /// <summary>
        /// The next slot to write in runningBatterySecondsPerPercent.
        /// </summary>
        public int runningBatteryIndex;

        /// <summary>
        /// The lowercased class name and serial number, joined by an underscore.
        /// </summary>
        public string fingerprint;

        /// <summary>
        /// Set when a warning is queued, and cleared once the charge rises above the threshold.
        /// </summary>
        public bool deviceDidPingLowBattery;
        public string friendlyName;
        /// <summary>
        /// True from a zero reading at registration until the first positive reading.
        /// </summary>
        public bool waitingForFirstRealBatteryUpdate;
    }

    public enum DeviceClass
    {
        UNKOWN,
        HMD,
        Controller,
        Tracker,
        BaseStation
    }

    public enum DeviceType
    {
        UNKNOWN,
        Index,
        Vive,
        Oculus,
        OculusCV1,
        OculusRiftS,
        WMR,
        Pimax,
        Tundra
    }
}
