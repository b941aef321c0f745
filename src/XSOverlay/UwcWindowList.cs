using System;
using System.Collections.Generic;
using uWindowCapture;
using UnityEngine;

namespace XSOverlay
{
    /// <summary>
    /// The displays and windows that can be captured, as the API sends them in UpdateWindowList.
    /// Raises XSOEventSystem's EventWindowListUpdated when the capture library reports a window or
    /// display added or removed.
    /// </summary>
    public class UwcWindowList : MonoBehaviour
    {
        public static UwcWindowList Instance;

        [Serializable]
        public class WindowListEntry
        {
            public int id;
            public string title;
        }

        // Displays first, then the windows that have a title.
        public List<WindowListEntry> CurrentWindowList = new List<WindowListEntry>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            UwcManager.onWindowAdded.AddListener(OnWindowsChanged);
            UwcManager.onWindowRemoved.AddListener(OnWindowsChanged);
            UwcManager.onDesktopAdded.AddListener(OnWindowsChanged);
            UwcManager.onDesktopRemoved.AddListener(OnWindowsChanged);
        }

        private void OnDisable()
        {
            UwcManager.onWindowAdded.RemoveListener(OnWindowsChanged);
            UwcManager.onWindowRemoved.RemoveListener(OnWindowsChanged);
            UwcManager.onDesktopAdded.RemoveListener(OnWindowsChanged);
            UwcManager.onDesktopRemoved.RemoveListener(OnWindowsChanged);
        }

        private void OnWindowsChanged(UwcWindow window)
        {
            if (XSOEventSystem.Current != null)
            {
                XSOEventSystem.Current.EventWindowListUpdated();
            }
        }

        // Rebuilds CurrentWindowList from the library's current windows and asks it to refresh
        // their titles. A display without a title is named by its place in the list.
        public void UpdateWindowTitles()
        {
            CurrentWindowList.Clear();

            int displayNumber = 0;
            foreach (UwcWindow window in UwcManager.windows.Values)
            {
                if (!window.isDesktop) continue;

                displayNumber++;
                string title = string.IsNullOrEmpty(window.title) ? "Display " + displayNumber : window.title;
                CurrentWindowList.Add(new WindowListEntry { id = window.id, title = title });
            }

            foreach (UwcWindow window in UwcManager.windows.Values)
            {
                if (window.isDesktop) continue;

                window.RequestUpdateTitle();
                if (string.IsNullOrEmpty(window.title)) continue;

                CurrentWindowList.Add(new WindowListEntry { id = window.id, title = window.title });
            }
        }
    }
}
