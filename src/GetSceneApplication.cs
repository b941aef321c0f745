using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Lachee.Discord;
using UnityEngine;
using Valve.VR;
using XSOverlay;
using Debug = UnityEngine.Debug;
using Random = System.Random;

/// <summary>
/// Polls the SteamVR scene process each frame, mirrors its window title into
/// RunningApplicationName, logs and records changes, and pushes it as Discord rich presence.
/// </summary>
public class GetSceneApplication : MonoBehaviour
{
    public string RunningApplicationName = "null";
    public int pid, oldPid;
    public bool StartUpPidGrabbed = false;
    /// <summary>
    /// Handle of the last visible window owned by the scene process; stays IntPtr.Zero until a
    /// match is found.
    /// </summary>
    static IntPtr correcthWnd = IntPtr.Zero;

    public bool PresenceEnabled = true;
    public Presence presence = null;

    //Find Window
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern bool EnumWindows(WndEnumProc lpEnumFunc, int lParam);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern bool EnumChildWindows(IntPtr hWndParent, WndEnumProc lpEnumFunc, int lParam);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowTextA(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowTextLengthA(IntPtr hWnd);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowTextLengthW(IntPtr hWnd);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowThreadProcessId(IntPtr handle, out uint pid);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    static extern bool IsWindowVisible(IntPtr hWnd);

    // Delegate to filter which windows to include 
    private delegate bool WndEnumProc(IntPtr hWnd, [System.Runtime.InteropServices.In] int lParam);

    /// <summary>
    /// Throws if no process has this id, so callers must pass a live pid.
    /// </summary>
    public string GetWindowTitle(int processId)
    {
        // get the process by its id
        Process p = Process.GetProcessById(processId);

        //this is your MainWindowTitle
        return p.MainWindowTitle;
    }

    private void Update()
    {
        if (Overlay_Manager.svr.isSteamVRConnected)
        {
            pid = (int)OpenVR.Applications.GetCurrentSceneProcessId(); // this is the pid of the current application we are connected to

            // A zero pid means no scene application, so SteamVR itself is reported; the window
            // search below then looks for windows owned by pid 0.
            if (pid == 0) { 
                RunningApplicationName = "SteamVR";
            }

            // check if pid is different from our previous run or our oldpid has never had a change to check in the first place. And only run the logic once
            if (pid != oldPid || !StartUpPidGrabbed)
            {
                CheckWindowTitlesUpdateDiscordPresence();
                StartUpPidGrabbed = true;
            }
            oldPid = pid;

            //logic that checks settings
            if (XSettingsManager.Instance.Settings.DiscordRichPresence)
            {
                // PresenceEnabled starts true, so Discord is only reinitialized after it was
                // turned off; each branch flips the flag so Initialize and Deinitialize run once
                // per change.
                if (!PresenceEnabled)
                {
                    PresenceEnabled = true;
                    DiscordManager.current.Initialize();
                }
            }
            else
            {
                if (PresenceEnabled)
                {
                    PresenceEnabled = false;
                    DiscordManager.current.Deinitialize();
                }
            }
        }
    }

    /// <summary>
    /// Runs once per pid change. Every visible window of the process is visited, so the last
    /// visible window in enumeration order sets the name and handle.
    /// </summary>
    void CheckWindowTitlesUpdateDiscordPresence()
    {
        // Check all Windows
        EnumWindows(delegate (IntPtr hWnd, int lParam)
        {
            if (IsWindowVisible(hWnd))
            {
                uint processId = 0;
                GetWindowThreadProcessId(hWnd, out processId);
                if (processId == lParam) // check if the process id of this window is the same as the pid of our SteamVR application.
                {
                    // The ANSI length excludes the terminator, so the buffer passed below is one
                    // longer; a 9-character title reads with nMaxCount 10.
                    int length = GetWindowTextLengthA(hWnd);  // get length of the char array to store the characters from the windowtitle into a StringBuilder
                    StringBuilder windowTitle = new StringBuilder(length);  // new StringBuilder based on its length
                    GetWindowTextA(hWnd, windowTitle, length + 1); // get windowtitle from title bar

                    correcthWnd = hWnd; // get window handle for this window

                    string title = windowTitle.ToString(); // get our title as a string from stringbuilder
                    // Logging and analytics fire only when the title really changes, not on every
                    // pid switch.
                    if (RunningApplicationName != title) // check if it differs from our current runningapplication cached
                    {
                        RunningApplicationName = title; // set new running application name as our id is different to our previous one.
                        
                        XSTools.log("Currently Running Application in SteamVR: " + RunningApplicationName);
                        XSOEventSystem.Current.EventAnalytics(new Dictionary<string, object>() { ["Application"] = RunningApplicationName }, false);
                    }
                    
                }
            }
            // Returning true keeps enumeration going through all top-level windows.
            return true;
        }, pid); // search for this our running app process id

        // Presence is resent even when no window matched, keeping the previous name.
        SendPresence();
    }


    public void SendPresence()
    {
        if (!XSettingsManager.Instance.Settings.DiscordRichPresence)
        {
            return;
        }

        UpdatePresence();
        DiscordManager.current.SetPresence(presence);
    }

    /// <summary>
    /// Requires presence to be assigned before use; the start time resets on every call, so the
    /// elapsed timer restarts at each pid change.
    /// </summary>
    public void UpdatePresence()
    {
        string appName = RunningApplicationName.ToLower();

        presence.details = RunningApplicationName;
        presence.state = "";
        presence.startTime = new Timestamp(Time.realtimeSinceStartup);
        presence.smallAsset = new Asset()
        {
            image = "xsologo_cir",
            tooltip = "XSOverlay"
        };

        // Matching is on the lowercased window title, so only exact titles get a game logo;
        // anything else falls back to the SteamVR logo.
        if (appName == "vrchat") // MATCH VRCHAT
        {
            SetPresenceAsset("vrc_logo");
        }
        else if (appName == "beat saber") // MATCH BEAT SABER
        {
            SetPresenceAsset("bs_logo");
        }
        else if (appName == "elite - dangerous (client)") // ELITE - DANGEROUS (CLIENT)
        {
            SetPresenceAsset("elite_logo");
        }
        else
        {
            SetPresenceAsset("svr_logo");
        }
    }

    void SetPresenceAsset(string imagename)
    {
        presence.largeAsset = new Asset()
        {
            image = imagename,
            tooltip = RunningApplicationName
        };
    }
}
