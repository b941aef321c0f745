// Stand-in for the uWindowCapture desktop capture library: the desktop's displays and windows, starting with one primary display; tests add and remove more.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace uWindowCapture
{
    public static class UwcManager
    {
        public static readonly UnityEvent<UwcWindow> onWindowAdded = new UnityEvent<UwcWindow>();
        public static readonly UnityEvent<UwcWindow> onWindowRemoved = new UnityEvent<UwcWindow>();
        public static readonly UnityEvent<UwcWindow> onDesktopAdded = new UnityEvent<UwcWindow>();
        public static readonly UnityEvent<UwcWindow> onDesktopRemoved = new UnityEvent<UwcWindow>();

        public static Dictionary<int, UwcWindow> windows { get; } = new Dictionary<int, UwcWindow>();
        public static bool isWindowsGraphicsCaptureSupported { get; set; } = true;

        private static readonly List<UwcWindow> desktops = new List<UwcWindow>();
        private static int lastId;

        static UwcManager()
        {
            Reset();
        }

        public static int desktopCount
        {
            get { return desktops.Count; }
        }

        public static UwcWindow Find(int id)
        {
            windows.TryGetValue(id, out UwcWindow window);
            return window;
        }

        // Every window here is an alt-tab window. A window whose title is the given one wins over one that contains it.
        public static UwcWindow Find(string partialTitle, bool isAltTabWindow = true)
        {
            if (string.IsNullOrEmpty(partialTitle))
            {
                return null;
            }
            List<UwcWindow> candidates = windows.Values.Where(w => !w.isDesktop).OrderBy(w => w.id).ToList();
            return candidates.FirstOrDefault(w => w.title == partialTitle)
                ?? candidates.FirstOrDefault(w => w.title.Contains(partialTitle));
        }

        public static UwcWindow FindDesktop(int index)
        {
            return index >= 0 && index < desktops.Count ? desktops[index] : null;
        }

        public static UwcWindow FindDesktop(string devicePath)
        {
            return desktops.FirstOrDefault(d => string.Equals(d.devicePath, devicePath, System.StringComparison.OrdinalIgnoreCase));
        }

        // Stand-in API: a display at (x, y) of the desktop, titled \\.\DISPLAYn with the first free n, and
        // ordered by that number for FindDesktop(index). The first display added is the primary one.
        public static UwcWindow AddDesktop(int x, int y, int width, int height, string devicePath = null)
        {
            int number = 1;
            while (desktops.Any(d => d.title == DisplayTitle(number)))
            {
                number++;
            }
            int id = ++lastId;
            devicePath = devicePath ?? $@"\\?\DISPLAY#STD{number:D4}#5&{id:x}&0&UID{number}#{{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}}";
            UwcWindow desktop = new UwcWindow(id, true, desktops.Count == 0, DisplayTitle(number), "", 0, x, y, width, height, devicePath);
            windows.Add(id, desktop);
            desktops.Add(desktop);
            desktops.Sort((a, b) => a.title.Length != b.title.Length ? a.title.Length.CompareTo(b.title.Length) : string.CompareOrdinal(a.title, b.title));
            Debug.Log($"[uWindowCapture] Display added: {desktop.title} ({width}x{height} at {x},{y}), id {id}");
            onDesktopAdded.Invoke(desktop);
            return desktop;
        }

        // Stand-in API: a top-level window at (x, y) of the desktop.
        public static UwcWindow AddWindow(string title, int x, int y, int width, int height, int processId = 0, string className = "")
        {
            int id = ++lastId;
            UwcWindow window = new UwcWindow(id, false, false, title, className, processId, x, y, width, height, null);
            windows.Add(id, window);
            Debug.Log($"[uWindowCapture] Window added: \"{title}\" ({width}x{height} at {x},{y}), id {id}");
            onWindowAdded.Invoke(window);
            return window;
        }

        // Stand-in API: the display is unplugged or the window closed.
        public static void Remove(UwcWindow window)
        {
            if (!windows.Remove(window.id))
            {
                return;
            }
            Debug.Log($"[uWindowCapture] {(window.isDesktop ? "Display" : "Window")} removed: \"{window.title}\", id {window.id}");
            window.Gone();
            if (window.isDesktop)
            {
                desktops.Remove(window);
                onDesktopRemoved.Invoke(window);
            }
            else
            {
                onWindowRemoved.Invoke(window);
            }
        }

        // Stand-in API: back to the start, one 1920x1080 primary display and no windows.
        public static void Reset()
        {
            foreach (UwcWindow window in windows.Values.ToList())
            {
                Remove(window);
            }
            AddDesktop(0, 0, 1920, 1080);
        }

        private static string DisplayTitle(int number)
        {
            return @"\\.\DISPLAY" + number;
        }
    }
}
