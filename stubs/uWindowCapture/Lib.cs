// Stand-in for the uWindowCapture desktop capture library: the native calls, answered from the stand-in's desktop.
using System;

namespace uWindowCapture
{
    public enum CaptureMode
    {
        BitBlt,
        WindowsGraphicsCapture
    }

    public enum WindowTextureType
    {
        Window,
        Desktop
    }

    public enum CapturePriority
    {
        High
    }

    public struct MonitorEdidInfo
    {
        public string devicePath;
    }

    public static class Lib
    {
        // With no texture pointer the window drops its texture, and its next capture makes a new one.
        public static void SetWindowTexturePtr(int id, IntPtr ptr)
        {
            UwcWindow window = UwcManager.Find(id);
            if (window != null && ptr == IntPtr.Zero)
            {
                window.DropTexture();
            }
        }

        public static MonitorEdidInfo GetMonitorEdid(int id)
        {
            UwcWindow window = UwcManager.Find(id);
            return new MonitorEdidInfo { devicePath = window != null && window.isDesktop ? window.devicePath : "" };
        }
    }
}
