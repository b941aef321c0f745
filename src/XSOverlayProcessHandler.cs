/*
 * Manages the application's own main window and a helper media process. Awake registers the
 * singleton, minimizes the main window outside the editor and batch mode, and then raises the
 * sub-modules-launched event. CreateXSOMediaProcess starts the helper only when no tracked or
 * running copy exists, and passes it the configured WebSocket port. On quit, the tracked processes
 * are asked to close through CloseMainWindow.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;
using XSOverlay;
using Debug = UnityEngine.Debug;

public class XSOverlayProcessHandler : MonoBehaviour
{
    /// <summary>
    /// Static; it holds the last visible window found for this process and stays IntPtr.Zero until
    /// FindXSOverlayHwnd finds one.
    /// </summary>
    private static IntPtr correcthWnd = IntPtr.Zero;

    /// <summary>
    /// Callback shape for EnumWindows; returning false stops the enumeration.
    /// </summary>
    private delegate bool WndEnumProc(IntPtr hWnd, int lParam);

    public static XSOverlayProcessHandler Instance;

    Process XSOMediaHandlerProcess;

    Process XSOUnityProcess;
    Process XSOServerBridge;

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool EnumWindows(WndEnumProc lpEnumFunc,
        int lParam);

    [DllImport("user32.dll", SetLastError = true)]
    static extern int GetWindowThreadProcessId(IntPtr handle, out UInt32 pid);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool IsWindowVisible(IntPtr hWnd);

    public enum CmdShow
    {
        Hide = 0,
        ShowNormal = 1,
        ShowMinimized = 2,
        ShowMaximized = 3,
        ShowNormalDontActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinimizedDontActivate = 7,
        ShowDontActivate = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimize = 11
    }

    private void Awake()
    {
        Instance = this;
        HideMainProcessWindow();
        XSOEventSystem.Current.EventSubModulesLaunched();
    }

    public void HideMainProcessWindow()
    {
        if (Application.isEditor) return;
        XSOUnityProcess = Process.GetCurrentProcess();
        FindXSOverlayHwnd(); // Set HWND
        // In batch mode the handle is only looked up, and the window is left as it is.
        if (!Application.isBatchMode)
            ShowWindow(correcthWnd, (int)CmdShow.Minimize);
    }
    public void CreateXSOMediaProcess()
    {
        // A tracked process that has exited is dropped, so a new one can be found or started.
        if (XSOMediaHandlerProcess != null)
        {
            if (XSOMediaHandlerProcess.HasExited)
            {
                XSOMediaHandlerProcess = null;
            }
        }

        if (XSOMediaHandlerProcess == null)
        {
            // A copy that is already running, whether or not this session started it, is adopted
            // by name and nothing new is started. The first match wins.
            Process[] p = Process.GetProcessesByName("XSOverlay Media Manager");
            if (p.Length > 0)
            {
                XSOMediaHandlerProcess = p[0];
                return;
            }
            // Example: with WebSocket port 8080 outside the editor, the arguments are "8080 " with
            // a trailing space. In the editor, the second argument is -editor.
            string editor = Application.isEditor ? "-editor" : "";
            XSOMediaHandlerProcess = new Process();
            XSOMediaHandlerProcess.StartInfo.CreateNoWindow = true;
            // UseShellExecute must be false for the standard streams to be redirected.
            XSOMediaHandlerProcess.StartInfo.UseShellExecute = false;
            XSOMediaHandlerProcess.StartInfo.RedirectStandardOutput = true;
            XSOMediaHandlerProcess.StartInfo.RedirectStandardError = true;
            XSOMediaHandlerProcess.StartInfo.RedirectStandardInput = true;
            XSOMediaHandlerProcess.StartInfo.FileName = Application.streamingAssetsPath + "/Modules/Media Manager/XSOverlay Media Manager.exe";
            XSOMediaHandlerProcess.StartInfo.WorkingDirectory = Application.streamingAssetsPath + "/Modules/Media Manager/";
            XSOMediaHandlerProcess.StartInfo.Arguments = string.Format("{0} {1}", ExternalMessageHandler.Instance.Config.WebSocketPort,editor);
            if (!XSOMediaHandlerProcess.Start())
            {
                XSTools.logErr("Failed to start XSOverlay Media Handler Process.");
                return;
            }
            // The redirected output is drained so the helper never blocks on a full pipe.
            XSOMediaHandlerProcess.BeginOutputReadLine();
            XSOMediaHandlerProcess.BeginErrorReadLine();
            XSTools.log("XSOverlay Media Handler Process Started.");
        }
    }

    private void OnDestroy()
    {
    }

    private void OnApplicationQuit()
    {
        if (XSOMediaHandlerProcess != null)
        {
            XSTools.log("Killing Media handler process.");
            // CloseMainWindow only sends a close request to the process's main window; it neither
            // waits for the exit nor forces it.
            XSOMediaHandlerProcess.CloseMainWindow();
        }

        if (XSOServerBridge != null)
        {
            XSTools.log("Killing Node Server Bridge.");
            XSOServerBridge.CloseMainWindow();
        }
    }


    /// <summary>
    /// Walks all top-level windows and keeps the last visible one whose owning process id equals
    /// the id passed as lParam. The callback always returns true, so every window is visited.
    /// </summary>
    void FindXSOverlayHwnd()
    {
        int procId = XSOUnityProcess.Id;
        EnumWindows(delegate (IntPtr hWnd, int lParam)
        {
            if (IsWindowVisible(hWnd))
            {
                uint windowProcessId;
                GetWindowThreadProcessId(hWnd, out windowProcessId);
                if (windowProcessId == lParam)
                {
                    correcthWnd = hWnd;
                }
            }
            return true;
        }, procId);
    }
}
