/*
 * Drives one entry in the window list. Each frame it copies the captured window's icon, or a fixed
 * icon for desktops, and fetches a desktop thumbnail while previews are enabled. It also resolves
 * a display title once per enable. A click raises the static SetUWCTexture event with a WCOpts
 * naming the settings menu's parent overlay and this window or desktop. When previews are off, the
 * click also schedules that overlay's previous texture to be destroyed a few frames later, but
 * only if no active overlay still shows it.
 */
using System;
using System.Collections;
using TMPro;
using uWindowCapture;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class UI_WindowListButton : MonoBehaviour
{
    public UwcWindow window { get; set; }
    public UwcWindowList list { get; set; }
    public UwcWindowTexture windowTexture { get; set; }
    public bool IsDesktop;
    public int DesktopIndex;

    [SerializeField]
    private RawImage icon;
    [SerializeField]
    private RawImage iconSmall;
    [SerializeField]
    private TMP_Text title;
    [SerializeField]
    private TMP_Text appName;
    [SerializeField]
    private RawImage windowThumbnailImage;
    [SerializeField]
    private Button _Button;
    [SerializeField]
    private AspectRatioFitter AspectFitter;
    [SerializeField]
    private Image BackgroundImage;
    [SerializeField]
    private Color AverageIconColor;
    [SerializeField]
    private Texture2D WindowTexture;
    [SerializeField]
    private Sprite DesktopIcon;
    [SerializeField]
    private Vector2 ThumbnailRes;
    [SerializeField]
    private Texture2D WindowThumbnail;

    private Color32[] ThumbnailColors;
    private string windowTitle;
    private string windowApplicationName;

    [SerializeField]
    private bool IsSystemApplication;
    /// <summary>
    /// Cleared in OnEnable, so the title is resolved again each time the entry is enabled.
    /// </summary>
    private bool TriedToGetTitle;

    /// <summary>
    /// Set on enable and cleared only once a desktop capture returns a texture. For ordinary
    /// windows CaptureThumbnail does nothing, so this stays true.
    /// </summary>
    private bool NeedsThumbnailUpdate;
    /// <summary>
    /// Holds the texture from the most recent qualifying click; a later click overwrites it before
    /// the earlier wait ends.
    /// </summary>
    private Texture TextureToDelete;

    public static event Action<WCOpts> SetUWCTexture;
    public static event Action<UI_WindowListButton> AddWindowToTextureQueue;

    private void OnEnable()
    {
        _Button.onClick.AddListener(() => OnClick());
        TriedToGetTitle = false;
        NeedsThumbnailUpdate = true;
    }

    private void OnDisable()
    {
        _Button.onClick.RemoveAllListeners();
    }

    //Called every frame to assign various data for the appropiate UI components.
    private void Update()
    {
        if (window == null)
            return;

        //Updates icon.
        if (!window.isDesktop)
        {
            // The texture is reassigned only when the library reports one and it differs from the
            // one shown.
            if (icon.texture != window.iconTexture && window.hasIconTexture)
            {
                icon.texture = window.iconTexture;
                iconSmall.texture = icon.texture;
            }
        }
        else
        {
            icon.texture = DesktopIcon.texture;
            iconSmall.texture = DesktopIcon.texture;
        }

        if (NeedsThumbnailUpdate && XSettingsManager.Instance.Settings.ShowWindowPreviews)
            CaptureThumbnail();

        //Ensures title is not blank.
        if (!TriedToGetTitle)
        {
            window.RequestUpdateTitle();
            StartCoroutine(GetWindowTitle());
        }


        // Shows "-No Name-" until GetWindowTitle stores a non-empty title.
        title.text = string.IsNullOrEmpty(windowTitle) ? "-No Name-" : windowTitle;


    }

    public void CaptureThumbnail()
    {
        if (window.isDesktop)
        {
            // A capture is requested on every frame until the library exposes a texture.
            window.RequestCapture(CapturePriority.High);

            if (window.texture == null)
                return;

            WindowThumbnail = window.texture;
            windowThumbnailImage.texture = window.texture;
            // Example: a 1920x1080 desktop texture gives an aspect ratio of about 1.778.
            float ratio = (float)window.texture.width / window.texture.height;
            AspectFitter.aspectRatio = ratio;
            windowThumbnailImage.gameObject.SetActive(true);
            NeedsThumbnailUpdate = false;
        }

    }

    //Gets the process name from the window's process ID to pick the title.
    private IEnumerator GetWindowTitle()
    {

        // Set first so Update starts this only once. The coroutine yields only at its end, so it
        // all runs inside the StartCoroutine call.
        TriedToGetTitle = true;
        if (!IsDesktop)
        {
            try
            {
                // Split('.') keeps the text before the first dot. For example, a process name of
                // "a.b" gives "a" as processNameParts[0].
                string[] processNameParts = System.IO.Path.GetFileName(System.Diagnostics.Process.GetProcessById(window.processId).ProcessName).Split('.');

                // For these host processes the window title is used both as the title and as the
                // app name, and the entry is marked as a system application.
                if (processNameParts[0] == "ApplicationFrameHost" || processNameParts[0] == "WindowsInternal")
                {
                    windowTitle = window.title;
                    windowApplicationName = window.title;
                    IsSystemApplication = true;
                }
                else
                {
                    // The comparisons are case-insensitive through ToLower. A match hides the
                    // whole entry, which also removes its click listeners in OnDisable.
                    if (processNameParts[0].ToLower() == "xsoverlay" || processNameParts[0].ToLower() == "textinputhost" || window.title.ToLower() == "pentablet")
                        gameObject.SetActive(false);

                    windowApplicationName = window.title;
                    windowTitle = window.title;
                }

                // Removes every U+200F right-to-left mark from the title.
                windowTitle = windowTitle.Replace("\u200F", "");
            }
            catch
            {
                // Any exception from the process lookup or the steps after it leads here, and the
                // raw window title is used.
                XSTools.log("You can't get processName for elevated applications, falling back to window title from UWC Library." + "Application: " + window.title);
                windowTitle = window.title;
            }
        }
        else
        {
            // Example: DesktopIndex 0 shows as "Desktop 1".
            windowTitle = string.Format("Desktop {0}", DesktopIndex + 1);
        }
        yield break;
    }

    /// <summary>
    /// Stays -1 until a click records the id of the window the overlay was capturing.
    /// </summary>
    private int WinIdToClear = -1;
    public void OnClick()
    {

        if (Overlay_Manager.Instance != null)
        {
            Unity_Overlay MenuWindowParentOverlay = Overlay_Manager.Instance.WindowSettingsMenuParentOverlay;
            if (MenuWindowParentOverlay != null)
            {
                // Old textures are queued for deletion only while window previews are turned off.
                if (MenuWindowParentOverlay.overlayTexture != null && !XSettingsManager.Instance.Settings.ShowWindowPreviews)
                {
                    TextureToDelete = MenuWindowParentOverlay.overlayTexture;
                    // The window id comes from the capture component on the overlay's root object
                    // before the overlay is retargeted.
                    WinIdToClear = MenuWindowParentOverlay.overlayRootObject.GetComponent<WindowComponentManager>().WindowAPI.window.id;
                    StartCoroutine(WaitToDeleteTextures());
                }

                MenuWindowParentOverlay.IsWindowCapture = true;
                MenuWindowParentOverlay.IsDesktopCapture = false;
                // DesktopIndex is -1 for ordinary windows, and WindowTitle is the library's raw
                // title rather than the cleaned windowTitle.
                WCOpts UWCOpts = new WCOpts
                {
                    Overlay = MenuWindowParentOverlay,
                    DesktopIndex = IsDesktop ? DesktopIndex : -1,
                    WindowTitle = window.title,
                    ForceDesktop = IsDesktop
                };

                // Every WindowComponentManager listens; the one showing this overlay binds the
                // target.
                SetUWCTexture(UWCOpts);
            }
        }
    }
    public struct WCOpts
    {
        public string WindowTitle;
        public int DesktopIndex;
        public Unity_Overlay Overlay;
        public bool ForceDesktop;
    }

    //Lazy way of fixing toolbaring issues.
    private IEnumerator WaitToDeleteTextures()
    {
        // After five frames, every active overlay is checked before anything is released.
        yield return WaitForTime.Frames(5);
        if (TextureToDelete != null)
        {
            bool TextureWasUsed = false;
            for (int i = 0; i < Overlay_Manager.Instance.ActiveOverlayComponents.Count; i++)
            {
                if (Overlay_Manager.Instance.ActiveOverlayComponents[i].overlayTexture == TextureToDelete)
                {
                    TextureWasUsed = true;
                }
            }



            if (!TextureWasUsed)
            {
                // Clears the library's native texture pointer for the recorded window id before
                // the Unity texture is destroyed.
                Lib.SetWindowTexturePtr(WinIdToClear, IntPtr.Zero);
                Destroy(TextureToDelete);
            }
        }
    }
}
