/*
 * Ties one capture overlay to a desktop or an application window, and keeps the overlay's texture,
 * pixel size and physical width in step with it. Awake finds the overlay and capture components
 * and subscribes to the global events. Start then targets the primary desktop unless the overlay
 * was restored from a layout. Every retarget goes through SetupWindow, which sets the capture type
 * and flags and then runs the same rescaling that Update uses. While the overlay is visible and
 * unpaused, Update enables capture and each frame checks for a replaced texture, minimization,
 * dead windows, size changes, the capture method and cursor drawing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using XSOverlay;
using static XSOverlay.Overlay_Manager;
using uWindowCapture;
using System.Runtime.InteropServices;
using DG.Tweening;

public class WindowComponentManager : MonoBehaviour
{
    [DllImport("User32.dll")]
    public static extern int SetForegroundWindow(int hWnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    float NormalizationAspect = -1;

    /// <summary>
    /// Static, so every instance shares it; it holds the handle most recently passed to
    /// SetForegroundWindow by any of them.
    /// </summary>
    static int CurrenthWnd;
    string CurrentWindowTitle = "";

    private RectTransform rect = null;
    private Unity_Overlay ThisOverlay = null;
    public UwcWindowTexture WindowAPI = null;
    private MeshRenderer MRenderer;

    /// <summary>
    /// Records whether the width was last reduced for a tall texture, so SetNormalizedScale applies
    /// each portrait or landscape change only once.
    /// </summary>
    bool WindowIsTall = false;

    [SerializeField] private bool WaitingWindowSwitch = false;

    UI_WindowListButton.WCOpts CurrentOpts;
    bool WindowCanShowDesktopCursor = false;

    [SerializeField] bool InitializedWindow = false;
    [SerializeField] Texture2D ErrorTexture;

    /// <summary>
    /// These values are the Win32 ShowWindow commands; only Restore is used here.
    /// </summary>
    enum ShowWindowEnum
    {
        Hide = 0,
        ShowNormal = 1, ShowMinimized = 2, ShowMaximized = 3,
        Maximize = 3, ShowNormalNoActivate = 4, Show = 5,
        Minimize = 6, ShowMinNoActivate = 7, ShowNoActivate = 8,
        Restore = 9, ShowDefault = 10, ForceMinimized = 11
    };

    private void Awake()
    {
        rect = GetComponentInChildren<RectTransform>();
        ThisOverlay = GetComponentInChildren<Unity_Overlay>(true);
        WindowAPI = GetComponentInChildren<UwcWindowTexture>(true);
        // Runs before MRenderer is read and before events are subscribed. WindowAPI must exist on
        // a child, or this throws.
        AddOrChangeColliderOnUWCObject();
        MRenderer = WindowAPI.GetComponent<MeshRenderer>();
        SubscribeToEvents();
    }

    /// <summary>
    /// InitializedWindow limits this to one run, and an overlay restored from a layout keeps the
    /// target it was given. If no desktop reports itself as primary, no target is set.
    /// </summary>
    private void Start()
    {
        if (!InitializedWindow)
        {
            if (ThisOverlay.LoadedFromLayout == false)
            {
                for (int i = 0; i < UwcManager.desktopCount; ++i)
                {
                    UwcWindow desktop = UwcManager.FindDesktop(i);
                    if (desktop == null)
                    {
                        XSTools.log("FindDesktop returned null. Did a display get disconnected at runtime?");
                        continue;
                    }

                    if (!desktop.isPrimaryDesktop) continue;

                    SetOverlayCaptureTarget(ThisOverlay, desktop.id);
                    break;
                }
            }

            InitializedWindow = true;
        }

    }

    private void Update()
    {
        if (!ThisOverlay.IsHidden && !ThisOverlay.IsPaused)
        {
            // Capture is switched on only while the overlay is shown and not paused.
            WindowAPI.DoCapture = true;
            // Runs before CheckWindowResized. A replaced texture is therefore assigned and
            // rescaled first, and the later size check then already matches.
            CheckWindowTextureStillAlive();
            CheckWindowIsMinimized();
            CheckForDeletedWindow();
            CheckWindowResized();
            CheckCorrectAPI();
            CheckShowCursor();
        }
        else
        {
            WindowAPI.DoCapture = false;
        }
    }

    private void CheckShowCursor()
    {
        if(WindowAPI.window == null)
        {
            return;
        }

        if(WindowCanShowDesktopCursor)
        {
            ShowCursor();
        }
        else
        {
            HideCursor();
        }
    }

    private void CheckCorrectAPI()
    {
        if (WindowAPI == null)
        {
            return;
        }
        if(WindowAPI.window == null)
        {
            return;
        }

        // Desktops ignore the capture setting and always take the automatic choice. Without a
        // settings manager, a window keeps its current capture mode.
        if (WindowAPI.window.isDesktop)
        {
            AutoSelectAPI();                              // We cant render desktops if its using Bitblt :(
            return;
        }

        if (XSOverlay.XSettingsManager.Instance != null)
        {
            if(XSettingsManager.Instance.Settings.CaptureMethod == CaptureAPIs.BitBlt)
            {
                WindowAPI.captureMode = CaptureMode.BitBlt;
            }
            else
            {
                AutoSelectAPI();
            }
            
        }

    }

    /// <summary>
    /// Uses Windows Graphics Capture where the system supports it, and BitBlt otherwise.
    /// </summary>
    private void AutoSelectAPI()
    {
        if (UwcManager.isWindowsGraphicsCaptureSupported)
            WindowAPI.captureMode = CaptureMode.WindowsGraphicsCapture;
        else
            WindowAPI.captureMode = CaptureMode.BitBlt;
    }

    private void CheckWindowResized()
    {
        if (WindowAPI.window == null) return;
        if (WindowAPI.window.texture == null) return;

        int riw = WindowAPI.window.texture.width;
        int rih = WindowAPI.window.texture.height;
        // The override fields hold the size from the last rescale, so this fires once per change.
        // Example: a window going from 1280x720 to 1920x1080 is rescaled on the first frame its
        // size differs.
        if (riw != ThisOverlay.renderTexWidthOverride || rih != ThisOverlay.renderTexHeightOverride)
        {
            RecalcWindowScaling(WindowAPI.window.texture);
        }
    }

    private void CheckWindowTextureStillAlive()
    {
        if (WindowAPI.window == null) return;
        if (WindowAPI.window.texture == null) return;
        if (ThisOverlay.overlayTexture != WindowAPI.window.texture)
        {
            ThisOverlay.overlayTexture = WindowAPI.window.texture;
            RecalcWindowScaling(WindowAPI.window.texture);
        }
    }

    /// <summary>
    /// These overloads handle a global event seen by every instance. The ThisOverlay check makes
    /// only the addressed overlay act.
    /// </summary>
    public void SetOverlayCaptureTarget(Unity_Overlay overlay, int windowTargetId)
    {
        if (ThisOverlay != overlay) return;
        UwcWindow targetWindow = UwcManager.Find(windowTargetId);

        SetupWindow(targetWindow);
    }

    public void SetOverlayCaptureTarget(Unity_Overlay overlay, UwcWindow window)
    {
        if (ThisOverlay != overlay) return;

        SetupWindow(window);
    }

    public void SetOverlayCaptureTarget(UI_WindowListButton.WCOpts opts)
    {
        if (ThisOverlay != opts.Overlay) return;
        CurrentOpts = opts;

        // ForceDesktop selects a desktop by index; otherwise the window is looked up by title. A
        // lookup that finds nothing reaches SetupWindow as null, which deletes the overlay.
        SetupWindow(CurrentOpts.ForceDesktop ? UwcManager.FindDesktop(CurrentOpts.DesktopIndex) : UwcManager.Find(CurrentOpts.WindowTitle));
    }

    /// <summary>
    /// The order matters. The window is assigned before its texture is read, and
    /// RecalcWindowScaling runs after the flags are set, so the new size and width come from the
    /// new target.
    /// </summary>
    private void SetupWindow(UwcWindow targetWindow)
    {
        if (WindowAPI == null)
        {
            Debug.LogError("Tried to set overlay capture target on an overlay that isn't a desktop or window capture. " + ThisOverlay.overlayKey);
            return;
        }
        if (targetWindow == null)
        {
            Debug.LogError("Target window was NULL! Deleting overlay to be safe.");
            XSOEventSystem.Current.EventDeleteOverlay(ThisOverlay);
            return;
        }
        WindowAPI.window = targetWindow;

        if (targetWindow.isDesktop)
        {
            WindowAPI.type = WindowTextureType.Desktop;
            // The index is parsed from the desktop's title by GetDesktopIndex.
            WindowAPI.desktopIndex = GetDesktopIndex(targetWindow.title);
            ThisOverlay.IsDesktopCapture = true;
            ThisOverlay.IsWindowCapture = false;
            WindowCanShowDesktopCursor = true;
        }
        else
        {
            WindowAPI.type = WindowTextureType.Window;
            WindowAPI.partialWindowTitle = targetWindow.title;
            ThisOverlay.IsDesktopCapture = false;
            ThisOverlay.IsWindowCapture = true;
            WindowCanShowDesktopCursor = false;
        }

        // Force the overlay to flip the texture so it shows up the right way.
        ThisOverlay.overlayTexture = WindowAPI.window.texture;
        ThisOverlay.isTextureSpaceFlipped = true;
        ThisOverlay.SetTextureBoundsToInvertedBounds();
        BringWindowToForeground();
        RecalcWindowScaling(WindowAPI.window.texture);
        CheckWindowIsMinimized();
    }

    private void CheckForDeletedWindow()
    {
        if (WindowAPI.gameObject.activeSelf && WindowAPI.window != null)
        {
            // A window counts as gone only when both dimensions are zero or less and its title is
            // empty. A zero-size window that still has a title is kept.
            if(WindowAPI.window.width <= 0 && WindowAPI.window.height <= 0 && string.IsNullOrEmpty(WindowAPI.window.title))
            {
                // Nuke this window, I'm tired of these zombies
                GameObject topLevelObject = GetComponentInParent<OverlayTopLevelObject>().gameObject;
                // Deletes the whole window hierarchy, found through the nearest
                // OverlayTopLevelObject among the parents, not just this component's object.
                Overlay_Manager.Instance.DeleteSpecificOverlayWindow(ThisOverlay, topLevelObject);
            }
        }
    }

    private void CheckWindowIsMinimized()
    {
        if (WindowAPI.window != null)
        {
            if (WindowAPI.window.isDesktop) return;
            // Desktops are skipped. A minimized window is sent the Restore command, and this is
            // checked again every frame.
            if (WindowAPI.window.isMinimized)
            {
                UnminimizeWindow();
            }
        }
    }

    /// <summary>
    /// Null textures are ignored. Copies the texture's pixel size into the overlay's render size
    /// and into the RectTransform, so the rect is sized in pixels, then adjusts the physical width.
    /// </summary>
    public void RecalcWindowScaling(Texture t)
    {
        if (t != null)
        {
            int riw = t.width;
            int rih = t.height;
            BringWindowToForeground(); // HACK  This fixes weird black areas when streaming games in exclusive fullscreen.

            ThisOverlay.renderTexWidthOverride = riw;
            ThisOverlay.renderTexHeightOverride = rih;
            rect.sizeDelta = new Vector2(riw, rih);

            if (ThisOverlay.overlayTexture != t)
            {
                ThisOverlay.overlayTexture = t;
            }

            SetNormalizedScale();
        }
    }

    /// <summary>
    /// Keeps the physical height from growing when a window turns portrait. Example: at 1 meter, a
    /// texture 1000 wide and 2000 tall sets NormalizationAspect to 2 and the width to 0.5 meters.
    /// Turning back to landscape multiplies by 2, which restores 1 meter. Repeated calls in the
    /// same orientation leave the width unchanged.
    /// </summary>
    public void SetNormalizedScale()
    {
        float width = ThisOverlay.renderTexWidthOverride;
        float height = ThisOverlay.renderTexHeightOverride;
        float meters = ThisOverlay.widthInMeters;

        if (height > width)
        {
            if (!WindowIsTall)
            {
                WindowIsTall = true;
                float widthOverHeight = width / height;
                NormalizationAspect = height / width;
                meters = meters * widthOverHeight;
            }
        }
        else
        {
            if (WindowIsTall)
            {
                WindowIsTall = false;
                meters = meters * NormalizationAspect;
            }
        }

        ThisOverlay.widthInMeters = meters;
    }

    /// <summary>
    /// These events are static, so every instance receives each raise, and the handlers filter by
    /// overlay.
    /// </summary>
    private void SubscribeToEvents()
    {
        XSOEventSystem.OnPullWindowToFront += BringWindowToForegroundFromEvent;
        XSOEventSystem.OnSetOverlayCaptureTarget += SetOverlayCaptureTarget;
        XSOEventSystem.OnSwitchHoveringOverlay += OnSwitchHoveringOverlay;
        UI_WindowListButton.SetUWCTexture += SetOverlayCaptureTarget;
    }
    
    /// <summary>
    /// Desktop captures always draw the cursor. A window capture draws it only while this overlay
    /// is the hovered one.
    /// </summary>
    private void OnSwitchHoveringOverlay(Raycaster raycaster, Unity_Overlay overlay)
    {
        if (WindowAPI.window == null) return;
        if (WindowAPI.window.isDesktop)
        {
            WindowCanShowDesktopCursor = true;
            return;
        }
        if (overlay == ThisOverlay)
        {
            WindowCanShowDesktopCursor = true;
        }
        else
        {
            WindowCanShowDesktopCursor = false;
        }
    }
    

    private void AddOrChangeColliderOnUWCObject()
    {
        if(WindowAPI.gameObject.GetComponent<BoxCollider>() == null)
        {
            WindowAPI.gameObject.AddComponent<BoxCollider>();
        }
    }

    public void BringWindowToForeground()
    {
        if (WindowAPI.window != null)
        {
            // Desktop targets are never brought to the foreground; only window targets are.
            if (WindowAPI.window.isDesktop) return;
            CurrenthWnd = WindowAPI.window.handle.ToInt32();
            SetForegroundWindow(CurrenthWnd);
        }
    }

    public void BringWindowToForegroundFromEvent(Unity_Overlay overlay)
    {
        if (overlay == ThisOverlay)
        {
            BringWindowToForeground();
        }
    }

    /// <summary>
    /// Has no null check of its own. The callers here reach it only after confirming that
    /// WindowAPI.window is set.
    /// </summary>
    public void UnminimizeWindow()
    {
        ShowWindow(WindowAPI.window.handle, (int)ShowWindowEnum.Restore);
    }

    public void HideCursor()
    {
        WindowAPI.drawCursor = false;
    }
    public void ShowCursor()
    {
        WindowAPI.drawCursor = true;
    }

    /// <summary>
    /// The text after the first 'Y' in the title must parse as an integer and is treated as
    /// one-based, so a title ending in Y2 gives index 1. A title with no 'Y' throws, and so does
    /// non-numeric text after it.
    /// </summary>
    public int GetDesktopIndex(string desktopWindowTitle)
    {
        string[] parts = desktopWindowTitle.Split('Y');
        return int.Parse(parts[1]) - 1;
    }
}
