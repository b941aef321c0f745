// Stand-in for the uWindowCapture desktop capture library: one display or window of the desktop, with a blank texture of its size.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace uWindowCapture
{
    public class UwcWindow
    {
        public int id { get; }
        public IntPtr handle { get; }
        public bool isDesktop { get; }
        public bool isPrimaryDesktop { get; }
        public string title { get; private set; }
        public string className { get; }
        public int processId { get; }
        public int x { get; }
        public int y { get; }
        public int width { get; private set; }
        public int height { get; private set; }
        public bool isMinimized { get; set; }
        public int textureOffsetX { get { return 0; } }
        public Texture2D texture { get; private set; }
        public Texture2D iconTexture { get; set; }
        public bool hasIconTexture { get { return iconTexture != null; } }
        public UnityEvent onSizeChanged = new UnityEvent();

        internal string devicePath { get; }

        internal UwcWindow(int id, bool isDesktop, bool isPrimaryDesktop, string title, string className, int processId,
            int x, int y, int width, int height, string devicePath)
        {
            this.id = id;
            handle = new IntPtr(0x10000 + id);
            this.isDesktop = isDesktop;
            this.isPrimaryDesktop = isPrimaryDesktop;
            this.title = title;
            this.className = className;
            this.processId = processId;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
            this.devicePath = devicePath;
            texture = NewTexture();
        }

        // Titles are kept current by whoever registers the window, so there is nothing to fetch.
        public void RequestUpdateTitle()
        {
        }

        public void RequestCapture(CapturePriority priority = CapturePriority.High)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            if (texture == null)
            {
                texture = NewTexture();
            }
        }

        internal void DropTexture()
        {
            texture = null;
        }

        // A window that has gone reports no size and no title, as the library's windows do.
        internal void Gone()
        {
            width = 0;
            height = 0;
            title = "";
            texture = null;
        }

        private Texture2D NewTexture()
        {
            return width > 0 && height > 0 ? new Texture2D(width, height, TextureFormat.BGRA32, false) : null;
        }
    }
}
