// Stand-in for LibreHardwareMonitor's hardware sensors: this machine's CPU load and memory in use, read from /proc; no GPU.
using System;
using System.Collections.Generic;
using System.IO;

namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Cpu,
        Memory,
        GpuNvidia,
        GpuAmd,
        GpuIntel
    }

    public enum SensorType
    {
        Load,
        Temperature,
        Data,
        SmallData
    }

    public class Identifier
    {
        private readonly string path;

        public Identifier(string path)
        {
            this.path = path;
        }

        public override string ToString()
        {
            return path;
        }
    }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        int Index { get; }
        float? Value { get; }
        Identifier Identifier { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        string Name { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool IsCpuEnabled { get; set; }
        public bool IsMemoryEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public bool IsMotherboardEnabled { get; set; }
        public bool IsStorageEnabled { get; set; }

        public IList<IHardware> Hardware { get; } = new List<IHardware>();

        // Opening a computer that is already open keeps its hardware and sensors.
        public void Open()
        {
            if (Hardware.Count > 0)
            {
                return;
            }
            if (IsCpuEnabled)
            {
                Hardware.Add(new CpuHardware());
            }
            if (IsMemoryEnabled)
            {
                Hardware.Add(new MemoryHardware());
            }
            // GPUs, motherboard and storage are not read on this machine.
        }
    }

    internal sealed class Sensor : ISensor
    {
        public Sensor(string name, int index, SensorType type, string hardwarePath)
        {
            Name = name;
            Index = index;
            SensorType = type;
            // Ids here look like /cpu/0/load/0 or /ram/data/1; the library names CPUs by vendor,
            // as in /intelcpu/0/load/0, so ids matched as text differ.
            Identifier = new Identifier(hardwarePath + "/" + type.ToString().ToLowerInvariant() + "/" + index);
        }

        public SensorType SensorType { get; }
        public string Name { get; }
        public int Index { get; }
        public float? Value { get; set; }
        public Identifier Identifier { get; }
    }

    internal sealed class CpuHardware : IHardware
    {
        private readonly Sensor total = new Sensor("CPU Total", 0, SensorType.Load, "/cpu/0");
        private ulong lastBusy;
        private ulong lastAll;

        public CpuHardware()
        {
            Name = "CPU";
            try
            {
                foreach (string line in File.ReadLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("model name"))
                    {
                        Name = line.Substring(line.IndexOf(':') + 1).Trim();
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            // Only the total load is offered; the library's CPU also reports per-core loads,
            // clocks, powers and, where it can read them, temperatures.
            Sensors = new ISensor[] { total };
        }

        public HardwareType HardwareType
        {
            get { return HardwareType.Cpu; }
        }

        public string Name { get; }
        public ISensor[] Sensors { get; }

        // The load is the busy share of the CPU time counted since the previous Update (since boot the first time).
        public void Update()
        {
            string[] fields;
            try
            {
                using (var reader = new StreamReader("/proc/stat"))
                {
                    fields = (reader.ReadLine() ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            if (fields.Length < 5 || fields[0] != "cpu")
            {
                return;
            }
            ulong all = 0;
            ulong idle = 0;
            // user nice system idle iowait irq softirq steal; guest times are already inside user and nice.
            for (int i = 1; i < fields.Length && i <= 8; i++)
            {
                ulong v = ulong.Parse(fields[i]);
                all += v;
                if (i == 4 || i == 5)
                {
                    idle += v;
                }
            }
            lock (this)
            {
                ulong busy = all - idle;
                ulong dAll = all - lastAll;
                ulong dBusy = busy - lastBusy;
                if (dAll > 0)
                {
                    total.Value = 100f * dBusy / dAll;
                }
                lastAll = all;
                lastBusy = busy;
            }
        }
    }

    internal sealed class MemoryHardware : IHardware
    {
        private const float BytesPerGB = 1024f * 1024f * 1024f;

        private readonly Sensor load = new Sensor("Memory", 0, SensorType.Load, "/ram");
        private readonly Sensor used = new Sensor("Memory Used", 0, SensorType.Data, "/ram");
        private readonly Sensor available = new Sensor("Memory Available", 1, SensorType.Data, "/ram");

        public MemoryHardware()
        {
            Sensors = new ISensor[] { load, used, available };
        }

        public HardwareType HardwareType
        {
            get { return HardwareType.Memory; }
        }

        public string Name
        {
            get { return "Memory"; }
        }

        public ISensor[] Sensors { get; }

        // Used is the total less what the kernel reports as available; GB values are in units of 2^30 bytes.
        public void Update()
        {
            long totalKb = -1;
            long availableKb = -1;
            try
            {
                foreach (string line in File.ReadLines("/proc/meminfo"))
                {
                    if (line.StartsWith("MemTotal:"))
                    {
                        totalKb = ParseKb(line);
                    }
                    else if (line.StartsWith("MemAvailable:"))
                    {
                        availableKb = ParseKb(line);
                    }
                }
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            if (totalKb <= 0 || availableKb < 0)
            {
                return;
            }
            long usedKb = totalKb - availableKb;
            used.Value = usedKb * 1024f / BytesPerGB;
            available.Value = availableKb * 1024f / BytesPerGB;
            load.Value = 100f * usedKb / totalKb;
        }

        private static long ParseKb(string line)
        {
            string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return long.Parse(parts[1]);
        }
    }
}
