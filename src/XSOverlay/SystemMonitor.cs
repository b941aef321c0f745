using UnityEngine;
using System.Collections.Generic;
using System;
using LibreHardwareMonitor.Hardware;
using Valve.VR;
using Valve.Newtonsoft.Json;
using System.Threading;
using System.Runtime.InteropServices;

namespace XSOverlay
{
    /// <summary>
    /// Unity component that owns the hardware polling thread and the snapshot it publishes. The
    /// polling thread writes Information while GetSnapshot may also write it from the caller's
    /// thread, so both poll under snapshotLocker.
    /// </summary>
    public class SystemMonitor : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it holds whichever instance woke last.
        /// </summary>
        public static SystemMonitor Instance;

        private Unity_SteamVR_Handler SteamVR_Handler;


        /// <summary>
        /// The thread that is used to Poll system hardware information
        /// </summary>
        public System.Threading.Thread PerformanceThread;

        //Object that can contain system hardware information for applications to read
        public SysInfo Information;

        /// <summary>
        /// Stays false only until the first ProfilerOpenHardwareMonitor pass ends; after that the
        /// sensor dictionaries are never refilled, so hardware that appears later is never picked
        /// up.
        /// </summary>
        bool gatheredHardwareItems = false;

        /// <summary>
        /// The computer / hardware manager that is used to gather system hardware information
        /// </summary>
        Computer _Computer = new Computer();

        /// <summary>
        /// Seconds between published snapshots; the thread sleeps this value times 1000 as
        /// milliseconds, so 0.5 gives 500 ms. Values under 0.001 truncate to a zero sleep.
        /// </summary>
        public float SnapshotLoopTime = 0.5f;

        /// <summary>
        /// Keyed by library hardware objects.
        /// </summary>
        public Dictionary<IHardware, XSOHardwareItem> SystemGPUs = new Dictionary<IHardware, XSOHardwareItem>();

        //Determines if the thread is polling hardware or not
        protected bool _performanceThreadPollingActive = false;

        /// <summary>
        /// Frame bookkeeping uses LastFrameSampleIndex below.
        /// </summary>
        private int LastSampledFrameIndex;

        //The compositor frame index that was sampled last
        private uint LastFrameSampleIndex;

        //Enum List for the type of hardware manufacturers XSO supports
        public enum XSOHardwareManufacturer
        {
            Nvidia, Amd, Intel, Generic
        }

        //Enum List for the type of hardware XSO supports
        public enum XSOHardwareType
        {
            Generic, Gpu, Cpu, Memory
        }

        //Enum List for the type of data types XSO supports
        public enum XSOSensorType
        {
            Load, Temperature, MemoryLoad, Memory, MemoryTotal, MemoryAvailable
        }

        /// <summary>
        /// A Container for hardware specific information for a hardware item
        /// </summary>
        public struct XSOHardwareItem
        {
            //What type of hardware this item is
            public XSOHardwareType Type;

            //The manufacturer that makes the item
            public XSOHardwareManufacturer Manufacturer;

            //The name of the hardware
            public string Name;

            //The current temperature of the hardware
            public float Temperature;

            //The current load of the hardware ( 0 - 100 )
            public float Load;

            //The amount of memory being used by hardware
            public float MemLoad;

            //The max amount of memory the hardware has
            public int MemSize;
        }

        //Gets or sets the lock supporting arg for getting or setting the PerformanceThreadPollingActive variable
        private object performanceThreadPollingLocker = new object();

        //Held for each poll of the hardware, the sensor dictionaries and Information
        private object snapshotLocker = new object();

        /// <summary>
        /// Gets or sets the lock supporting arg for getting or setting the PerformanceThreadPollingActive variable
        /// <para/> This is used to determine if the Hardware Polling thread is active or not
        /// </summary>
        public bool PerformanceThreadPollingActive
        {
            get
            {
                lock (performanceThreadPollingLocker)
                {
                    return _performanceThreadPollingActive;
                }
            }
            set
            {
                lock (performanceThreadPollingLocker)
                {
                    _performanceThreadPollingActive = value;
                }
            }
        }
        /// <summary>
        /// A Dictionary of CPU System Sensors
        /// <para/>The hardware library keeps track of a lot of system sensors, however XSO only uses select sensors where it can, 
        ///  and this list keeps track of only those sensors.
        ///  <para/>since there are many types of data that we gather about a piece of hardware,
        ///  the data is also ordered by the sensor type
        /// </summary>
        public Dictionary<XSOSensorType, ISensor> CPUSensorDictionary = new Dictionary<XSOSensorType, ISensor>();



        /// <summary>
        /// A Dictionary of GPU System Sensors
        /// <para/>The hardware library keeps track of a lot of system sensors, however XSO only uses select sensors where it can, 
        ///  and this list keeps track of only those sensors.
        ///  <para/>since there are many types of data that we gather about a piece of hardware,
        ///  the data is also ordered by the sensor type
        /// </summary>
        public Dictionary<XSOSensorType, ISensor> GPUSensorDictionary = new Dictionary<XSOSensorType, ISensor>();

        /// <summary>
        /// A Dictionary of Memory System Sensors
        /// <para/>The hardware library keeps track of a lot of system sensors, however XSO only uses select sensors where it can, 
        ///  and this list keeps track of only those sensors.
        ///  <para/>since there are many types of data that we gather about a piece of hardware,
        ///  the data is also ordered by the sensor type
        /// </summary>
        public Dictionary<XSOSensorType, ISensor> MemorySensorDictionary = new Dictionary<XSOSensorType, ISensor>();

        /// <summary>
        /// Creates the thread but does not start it; it starts only when the start event or
        /// StartSnapshotThread runs.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            SteamVR_Handler = (Unity_SteamVR_Handler)FindObjectOfType(typeof(Unity_SteamVR_Handler));
            PerformanceThread = new System.Threading.Thread(PollHardwareOnThread);
            PerformanceThread.Name = "XSOverlay Performance Monitor Thread";
            XSOEventSystem.OnStartStopPerformanceMonitor += OnStartStopPerformanceMonitor;
        }
        private void OnDisable()
        {
            // The thread ends after its current pass, whether or not it was started.
            PerformanceThreadPollingActive = false;
        }

        private void OnApplicationQuit()
        {
            PerformanceThreadPollingActive = false;
        }

        /// <summary>
        /// Listens for events to start and stop th performance monitor
        /// </summary>
        /// <param name="start"></param>
        void OnStartStopPerformanceMonitor(bool start)
        {
            // A false value ends the polling loop after its current pass.
            if(start)
            {
                StartSnapshotThread();
            }
            else PerformanceThreadPollingActive = false;
        }

        public void StartSnapshotThread()
        {
            XSTools.log("Starting System Performance Snapshot Thread");
            PerformanceThreadPollingActive = true;
            // A Thread object can only be started once, so a thread that has finished is replaced
            // by a new one; a running one simply keeps polling.
            if(!PerformanceThread.IsAlive)
            {
                PerformanceThread = new System.Threading.Thread(PollHardwareOnThread) { Name = PerformanceThread.Name };
                PerformanceThread.Start();
            }
        }

        /// <summary>
        /// A Function to poll the system hardware for information on its own thread
        /// </summary>
        void PollHardwareOnThread()
        {
            // Opening the computer must come before the first poll, or Hardware is empty and
            // nothing is gathered.
            lock (snapshotLocker)
            {
                InitHardwareMonitor();
            }
            // Runs until polling is switched off.
            while (PerformanceThreadPollingActive)
            {
                string payload;
                lock (snapshotLocker)
                {
                    ProfilerOpenHardwareMonitor();
                    SnapshotFrametime();

                    // Information is a struct, so serialising it here captures the values as they
                    // stand at this moment.
                    payload = JsonConvert.SerializeObject(Information);
                }
                XSOEventSystem.Current.EventUpdateSystemRuntimeInformation(payload);
                // The interval is a fixed sleep added after the work, so the real period is the
                // poll time plus this delay.
                Thread.Sleep((int)(SnapshotLoopTime * 1000));
            }
        }

        /// <summary>
        /// Initializes the hardware monitor by enabling hardware type tracking and opening the computer
        /// </summary>
        void InitHardwareMonitor()
        {
            // Only GPU, CPU and memory are opened. Motherboard and storage are left off, so their
            // sensors are never read.
            _Computer.IsGpuEnabled = true;
            _Computer.IsCpuEnabled = true;
            _Computer.IsMemoryEnabled = true;
            _Computer.IsMotherboardEnabled = false;
            _Computer.IsStorageEnabled = false;
            _Computer.Open();
        }

        /// <summary>
        /// Polls the most recent data from the System Hardware Monitor
        /// </summary>
        /// <returns></returns>
        public SysInfo GetSnapshot()
        {
            // Runs a full poll on the caller's thread, taking turns with the background loop if
            // that is running. The computer is opened first, as the loop does, in case the loop
            // has never run.
            lock (snapshotLocker)
            {
                InitHardwareMonitor();
                ProfilerOpenHardwareMonitor();
                SnapshotFrametime();
                return Information;
            }
        }

        /// <summary>
        /// bit heavy function because it checks for hardwares that we can grab important hardware information from,
        /// <para/> this will also create the data containers for those informations
        /// </summary>
        void ProfilerOpenHardwareMonitor()
        {
            // Every hardware item is refreshed on every pass. Sensor discovery runs only on the
            // first pass, guarded by gatheredHardwareItems.
            for (var i = 0; i < _Computer.Hardware.Count; i++)
            {
                var hardware = _Computer.Hardware[i];
                var type = hardware.HardwareType;

                hardware.Update();
                //we wanna grab data on only the highest performing hardware in the systems, 
                //so the integrated gpu will only be collected in systems without a dedecated gpu
                if (!gatheredHardwareItems)
                {
                    bool IsDedicated = false;
                    foreach (ISensor s in hardware.Sensors)
                    {
                        // A GPU counts as dedicated only when its total memory sensor reads above
                        // 2048. With several such GPUs, the first to register each sensor type
                        // keeps it, and the name and maker are overwritten by later ones.
                        if(s.SensorType == SensorType.SmallData && s.Name == "GPU Memory Total" && s.Value != null && s.Value > 2048)
                        {
                            IsDedicated = true;
                        }
                    }

                    // A GPU with no total memory sensor, or one at 2048 or below, is skipped
                    // entirely. Its fields then stay at default, and MemSize falls to 0 unless the
                    // maker is AMD.
                    if ((type == HardwareType.GpuNvidia || type == HardwareType.GpuAmd || type == HardwareType.GpuIntel) && IsDedicated)
                    {

                        foreach (ISensor sensor in hardware.Sensors)
                        {
                            Information.GPU.Name = hardware.Name;

                            if (hardware.HardwareType == HardwareType.GpuNvidia)
                            {
                                Information.GPU.Manufacturer = XSOHardwareManufacturer.Nvidia;
                            }
                            else if (hardware.HardwareType == HardwareType.GpuAmd)
                            {
                                Information.GPU.Manufacturer = XSOHardwareManufacturer.Amd;
                            }
                            else if (hardware.HardwareType == HardwareType.GpuIntel)
                            {
                                Information.GPU.Manufacturer = XSOHardwareManufacturer.Intel;
                            }

                            switch (sensor.SensorType)
                            {
                                case SensorType.Temperature:
                                    {
                                        if (sensor.Name == "GPU Core")
                                            TryAddSensorToDictionary(ref GPUSensorDictionary, sensor, XSOSensorType.Temperature);
                                    }
                                    break;

                                case SensorType.SmallData:
                                    {
                                        if (sensor.Name == "GPU Memory Total")
                                            TryAddSensorToDictionary(ref GPUSensorDictionary, sensor, XSOSensorType.MemoryTotal);
                                        // Both this and the D3D sensor map to Memory; the one met
                                        // first wins, because TryAddSensorToDictionary keeps the
                                        // first entry.
                                        if (sensor.Name == "GPU Memory Used")
                                            TryAddSensorToDictionary(ref GPUSensorDictionary, sensor, XSOSensorType.Memory);
                                        if (sensor.Name == "D3D Dedicated Memory Used")
                                            TryAddSensorToDictionary(ref GPUSensorDictionary, sensor, XSOSensorType.Memory);
                                    }
                                    break;

                                case SensorType.Load:
                                    {

                                        if (sensor.Name == "GPU Core")
                                            TryAddSensorToDictionary(ref GPUSensorDictionary, sensor, XSOSensorType.Load);
                                        if (sensor.Name == "GPU Memory")
                                            TryAddSensorToDictionary(ref GPUSensorDictionary, sensor, XSOSensorType.MemoryLoad);
                                    }
                                    break;
                            }
                        }
                    }
                    if (type == HardwareType.Cpu)
                    {
                        foreach (ISensor sensor in hardware.Sensors)
                        {

                            string cpuName = hardware.Name.ToLower();
                            if (cpuName.Contains("amd"))
                            {
                                Information.CPU.Manufacturer = XSOHardwareManufacturer.Amd;
                            }
                            else if (cpuName.Contains("intel"))
                            {
                                Information.CPU.Manufacturer = XSOHardwareManufacturer.Intel;
                            }
                            else
                            {
                                Information.CPU.Manufacturer = XSOHardwareManufacturer.Generic;
                            }

                            switch (sensor.SensorType)
                            {
                                case SensorType.Temperature:
                                    {
                                        string k8 = "CPU Package";
                                        string zen = "Core (Tctl/Tdie)";
                                        // Package temperature and Tctl/Tdie are alternatives.
                                        // Whichever sensor is enumerated first is kept.
                                        if (sensor.Name == zen || sensor.Name == k8)
                                            TryAddSensorToDictionary(ref CPUSensorDictionary, sensor, XSOSensorType.Temperature);
                                    }
                                    break;
                                case SensorType.Load:
                                    {
                                        if (sensor.Name == "CPU Total")
                                            TryAddSensorToDictionary(ref CPUSensorDictionary, sensor, XSOSensorType.Load);
                                    }
                                    break;
                            }

                            Information.CPU.Name = hardware.Name;
                        }
                    }
                    if (type == HardwareType.Memory)
                    {
                        foreach (ISensor sensor in hardware.Sensors)
                        {
                            if (sensor.SensorType == SensorType.Data)
                            {

                                // Identifier strings are compared in lower case. Data index 0 is
                                // used memory and index 1 is available memory, in the library's
                                // units, which are scaled by 1000 later.
                                if (sensor.Identifier.ToString().ToLower() == "/ram/data/0")
                                    TryAddSensorToDictionary(ref MemorySensorDictionary, sensor, XSOSensorType.Memory);
                                if (sensor.Identifier.ToString().ToLower() == "/ram/data/1")
                                    TryAddSensorToDictionary(ref MemorySensorDictionary, sensor, XSOSensorType.MemoryAvailable);
                            }
                        }

                        Information.Memory.Name = hardware.Name;
                    }
                }
            }

            // The profile steps run on every pass, reading live values from the sensors registered
            // above.
            ProfileGPU();
            ProfileCPU();
            ProfileMemory();
            // Set after the first pass even if nothing matched, so an empty dictionary stays empty
            // and its readings stay 0.
            gatheredHardwareItems = true;
        }

        /// <summary>
        /// Profiles the GPU, setting all its usefull information
        /// </summary>
        void ProfileGPU()
        {
            Information.GPU.Type = XSOHardwareType.Gpu;
            Information.GPU.Load = GetSensorValueFromDictionary(GPUSensorDictionary, XSOSensorType.Load);
            Information.GPU.Temperature = GetSensorValueFromDictionary(GPUSensorDictionary, XSOSensorType.Temperature);
            // MemLoad for the GPU is the raw memory-used reading, not a percentage.
            Information.GPU.MemLoad = GetSensorValueFromDictionary(GPUSensorDictionary, XSOSensorType.Memory);

            //fix for some amd cards getting memory values of 0
            if (Information.GPU.Manufacturer == XSOHardwareManufacturer.Amd)
            {
                // AMD always reports a fixed 16384 here, whatever the card really has.
                Information.GPU.MemSize = 16384;
            }
            else
            {
                Information.GPU.MemSize = (int)GetSensorValueFromDictionary(GPUSensorDictionary, XSOSensorType.MemoryTotal);
            }
        }

        /// <summary>
        /// Profiles the CPU, setting all its usefull information
        /// </summary>
        void ProfileCPU()
        {
            Information.CPU.Type = XSOHardwareType.Cpu;
            Information.CPU.Load = GetSensorValueFromDictionary(CPUSensorDictionary, XSOSensorType.Load);
            Information.CPU.Temperature = GetSensorValueFromDictionary(CPUSensorDictionary, XSOSensorType.Temperature);
        }

        /// <summary>
        /// Profiles the Memory, setting all its usefull information
        /// </summary>
        void ProfileMemory()
        {
            Information.Memory.Type = XSOHardwareType.Memory;
            // Scaled by 1000 and truncated, for example 7.25 becomes 7250.
            Information.Memory.MemLoad = (int)(GetSensorValueFromDictionary(MemorySensorDictionary, XSOSensorType.Memory) * 1000);

            int availableRam = (int)(GetSensorValueFromDictionary(MemorySensorDictionary, XSOSensorType.MemoryAvailable) * 1000);
            // Total is used plus available, both in the same scaled units, for example 7250 + 8750
            // = 16000.
            Information.Memory.MemSize = (int)(availableRam + Information.Memory.MemLoad);
        }

        /// <summary>
        /// Adds the sensor to the supplied dictionary for easier data access for the provident sensorType
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="sensor"></param>
        /// <param name="sensorType"></param>
        void TryAddSensorToDictionary(ref Dictionary<XSOSensorType, ISensor> dict, ISensor sensor, XSOSensorType sensorType)
        {
            if (dict.ContainsKey(sensorType))
            {
                return;
            }
            dict.Add(sensorType, sensor);
        }

        /// <summary>
        /// Gets the current value for the supplied sensoryType from the supplied dictionary
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="sensorType"></param>
        /// <returns></returns>
        float GetSensorValueFromDictionary(Dictionary<XSOSensorType, ISensor> dict, XSOSensorType sensorType)
        {
            if (dict.TryGetValue(sensorType, out ISensor result))
            {
                // A missing sensor or a null reading both give 0, so 0 cannot tell "idle" from
                // "unknown".
                return result.Value ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// Gets the frametimes from openVR directly,
        /// <para/> we gather a bunch of openVR frametime information for both the CPU and GPU, so we can compare them,
        /// alls gathered in one frame pull
        /// </summary>
        private void SnapshotFrametime()
        {
            // Frame timings are taken only while SteamVR is connected; otherwise the old frame
            // values stay in the snapshot.
            if (SteamVR_Handler.isSteamVRConnected)
            {
                int RefreshRate = DeviceManager.Instance.HMDRefreshRate;
                // Budget per frame in ms, so 90 Hz gives about 11.1. A refresh rate of 0 makes
                // this infinity.
                float MaxFrametime = ((1.0f / RefreshRate) * 1000.0f);

                // Snapshot and gather some useful VR specific information for viewers.
                Compositor_FrameTiming newerFrameTiming = new Compositor_FrameTiming();
                Compositor_FrameTiming olderFrameTiming = new Compositor_FrameTiming();
                // Setup structs and fill out the correct sizes.
                newerFrameTiming.m_nSize = (uint)Marshal.SizeOf(typeof(Compositor_FrameTiming));
                olderFrameTiming.m_nSize = (uint)Marshal.SizeOf(typeof(Compositor_FrameTiming));

                // Get latest frame timing.
                OpenVR.Compositor.GetFrameTiming(ref newerFrameTiming, 0);
                OpenVR.Compositor.GetFrameTiming(ref olderFrameTiming, 1);

                // Now update our frame index value.
                uint currentFrameIndex = newerFrameTiming.m_nFrameIndex;

                // Calculate how many frames passed since the last sample; the first sample takes
                // only the latest frame.
                uint frameStackSize = LastFrameSampleIndex == 0 ? 1 : currentFrameIndex - LastFrameSampleIndex;
                // With no new frame since the last sample, the last frame values stay.
                if (frameStackSize == 0) return;

                // Accumulate the frametimes from all frames that passed since 
                // the last update, and also the time since the last GetFrameTiming().

                double totalGPU = 0.0;
                double totalCPU = 0.0;
                double totalFrame = 0.0;

                // Index i is the newer frame and i+1 the frame before it, so each duration is the
                // time between two consecutive frames.
                for (uint i = 0; i < frameStackSize; i++)
                {
                    // Get this small stack's frame timings.
                    OpenVR.Compositor.GetFrameTiming(ref newerFrameTiming, i);
                    OpenVR.Compositor.GetFrameTiming(ref olderFrameTiming, i + 1);

                    totalGPU += newerFrameTiming.m_flTotalRenderGpuMs;
                    // CPU time is the span from poses ready to new frame ready, plus the
                    // compositor's own CPU time.
                    totalCPU += newerFrameTiming.m_flNewFrameReadyMs - newerFrameTiming.m_flNewPosesReadyMs + newerFrameTiming.m_flCompositorRenderCpuMs;

                    // Compute and convert frame duration into ms
                    double duration = (newerFrameTiming.m_flSystemTimeInSeconds - olderFrameTiming.m_flSystemTimeInSeconds) * 1000.0;
                    totalFrame += duration;
                }
                // Do last divide to get the average.
                totalGPU /= frameStackSize;
                totalCPU /= frameStackSize;
                totalFrame /= frameStackSize;

                // Transition over the new frameindex value as this index has been properly 
                // accounted for in our loop's previous frame snapshots.
                LastFrameSampleIndex = currentFrameIndex;

                Information.GpuFrametime = (float)totalGPU;
                Information.CpuFrametime = (float)totalCPU;
                Information.TotalFrametime = (float)totalFrame;
                Information.MaxFrametime = MaxFrametime;
                Information.MaxFramerate = RefreshRate;
                // Framerate is 1000 over the average frame ms, clamped to 0..RefreshRate; for
                // example 12.5 ms gives 80.
                Information.Framerate = Mathf.Max(0, Mathf.Min(RefreshRate, (int)(1 / totalFrame * 1000)));
            }
        }

        /// <summary>
        /// A System Information Container, it stores the gpu, cpu and memory items that contains the hardware information for them
        /// </summary>
        public struct SysInfo
        {
            //Stores the Current Information for the GPU
            public XSOHardwareItem GPU;

            //Stores the Current Information for the CPU
            public XSOHardwareItem CPU;

            //Stores the Current Information for the System Memory (RAM)
            public XSOHardwareItem Memory;
            public float GpuFrametime;
            public float CpuFrametime;
            public float TotalFrametime;
            public float Framerate;
            public float MaxFrametime;
            public float MaxFramerate;
        }
    }
}
