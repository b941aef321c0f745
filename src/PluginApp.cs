/*
 * Builds one launcher tile for a plugin application from its folder, and opens that application in
 * a new overlay window when the tile is clicked. ConstructApp is the entry point: it reads
 * app.json into AppInfo, resolves the URL, and fills in the tile's name, color and icon before
 * wiring the button. The click listener captures that same AppInfo object, so
 * CreateApplicationWindow later reads the resolved URL and the scale and curve settings from it. A
 * folder without app.json destroys the tile instead.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;
using XSOverlay.WebApp;

/// <summary>
/// Filled from app.json by property name. ResWidth and ResHeight become both the web view size and
/// the render texture size of the opened window.
/// </summary>
public class AppInfo
{
    public string Author { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string Description { get; set; }
    public string URL { get; set; }
    public int ResHeight { get; set; }
    public int ResWidth { get; set; }
    /// <summary>
    /// Only the first three entries are read, as red, green and blue, and alpha is always 1. A list
    /// with fewer than three entries throws during ConstructApp; without the entry the tile keeps
    /// its background color.
    /// </summary>
    public List<float> IconColor { get; set; }
    public bool CanOpenMultiple { get; set; }
    /// <summary>
    /// Becomes the opened window's width in meters, written to all three width fields of the
    /// overlay.
    /// </summary>
    public float DefaultScale { get; set; }
    public bool CanCurve { get; set; }
}

public class PluginApp : MonoBehaviour
{
    Button _Button = null;
    /// <summary>
    /// Holds the last window this tile opened. When multiple instances are not allowed, it blocks a
    /// second open until Unity reports that window destroyed, because a destroyed object compares
    /// equal to null.
    /// </summary>
    GameObject AppWindow = null;

    [SerializeField] string AppName;
    [SerializeField] string AppDescription;
    [SerializeField] string AppURL;
    [SerializeField] Vector2 AppResolution;
    [SerializeField] Texture2D AppIcon;
    [SerializeField] Texture2D AppSplash;
    [SerializeField] bool CanOpenMultiple;

    [SerializeField] Texture2D BrokenIconImage;
    [SerializeField] Texture2D DefaultSplashScreen;
    [SerializeField] RawImage DisplayIcon;
    /// <summary>
    /// Base size of the icon image. Its height is scaled by the icon's aspect ratio in
    /// CorrectAspectRatioOfImages.
    /// </summary>
    [SerializeField] Vector2 IconDeminsions = new Vector2(100f, 100f);
    [SerializeField] TMP_Text DisplayName;
    [SerializeField] Image Background;

    /// <summary>
    /// Expects the folder path without a trailing slash, since file names are appended after a '/'.
    /// It also fetches the Button that gets the click listener, so it must run before the tile is
    /// used.
    /// </summary>
    public void ConstructApp(string PathToApplication)
    {
        string appJSON = PathToApplication + "/app.json";
        if(System.IO.File.Exists(appJSON))
        {
            XSTools.log("Constructing Application " + appJSON);
            var appInfo = JsonConvert.DeserializeObject<AppInfo>(System.IO.File.ReadAllText(appJSON));
            _Button = this.GetComponent<Button>();
            AppName = appInfo.Name;
            AppDescription = appInfo.Description;
            // Runs before AppURL is copied, because it rewrites appInfo.URL in place.
            DetermineActualURL(appInfo, PathToApplication);
            AppURL = appInfo.URL;
            AppResolution.x = appInfo.ResWidth;
            AppResolution.y = appInfo.ResHeight;
            CanOpenMultiple = appInfo.CanOpenMultiple;
            if (appInfo.IconColor != null) Background.color = new Color(appInfo.IconColor[0], appInfo.IconColor[1], appInfo.IconColor[2], 1);
            DisplayName.text = AppName;
            FetchIcons(PathToApplication);

            // The lambda keeps appInfo, so each click reuses the values read here instead of
            // reading app.json again.
            _Button.onClick.AddListener(() => { CreateApplicationWindow(appInfo); });
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// A null, empty or exactly "localhost" URL is replaced by the path of the folder's index.html.
    /// Any other value is kept as written.
    /// </summary>
    private void DetermineActualURL(AppInfo appInfo, string PathToApplication)
    {
        if(appInfo.URL == "localhost" || string.IsNullOrEmpty(appInfo.URL))
        {
            appInfo.URL = PathToApplication + "/index.html";
        }
    }

    /// <summary>
    /// Starts from the fallback textures, so a missing icon.png or splashscreen.png leaves the
    /// broken-icon image or the default splash in place. The 2x2 textures are placeholders;
    /// LoadImage replaces their size with that of the decoded image.
    /// </summary>
    private void FetchIcons(string PathToApplication)
    {
        AppIcon = BrokenIconImage;
        AppSplash = DefaultSplashScreen;

        string icon = PathToApplication + "/icon.png";
        string splash = PathToApplication + "/splashscreen.png";
        if (System.IO.File.Exists(icon))
        {
            AppIcon = new Texture2D(2, 2);
            FetchImageFromPath(icon, ref AppIcon);
        }

        if (System.IO.File.Exists(splash))
        {
            AppSplash = new Texture2D(2, 2);
            FetchImageFromPath(splash, ref AppSplash);
        }
        CorrectAspectRatioOfImages();
    }

    private void FetchImageFromPath(string path, ref Texture2D tex)
    {
        byte[] imageData = System.IO.File.ReadAllBytes(path);
        tex.LoadImage(imageData);
    }

    /// <summary>
    /// Multiplies IconDeminsions.y in place, so each call scales the previous result. Example: an
    /// icon 200 wide and 100 tall gives ar 0.5, which turns the default 100 by 100 into 100 by 50.
    /// </summary>
    private void CorrectAspectRatioOfImages()
    {
        float ar = (float)AppIcon.height / (float)AppIcon.width;
        IconDeminsions.y *= ar;
        DisplayIcon.rectTransform.sizeDelta = IconDeminsions;
        DisplayIcon.texture = AppIcon;
        AppIcon.wrapMode = TextureWrapMode.Clamp;
    }

    /// <summary>
    /// Components are looked up with includeInactive true so the inactive instance can be
    /// configured. SetActive(true) comes only after every setting is written.
    /// </summary>
    private void CreateApplicationWindow(AppInfo appInfo)
    {
        if (Overlay_Manager.Instance == null) return;
        if (!CanOpenMultiple && AppWindow != null) return;

        AppWindow = Instantiate(Overlay_Manager.Instance.OverlayWindowList.PluginApplication);
        OverlayWebView webView = AppWindow.GetComponentInChildren<OverlayWebView>(true);
        webView.URL = AppURL;
        webView.Width = AppResolution.x;
        webView.Height = AppResolution.y;

        Unity_Overlay overlay = AppWindow.GetComponentInChildren<Unity_Overlay>(true);
        // Joined to the manager's windows with an id of its own, as the delete paths expect.
        Overlay_Manager.Instance.AddOverlayWindow(AppWindow, overlay);
        overlay.overlayName = AppName;
        overlay.UntouchedWidthInMeters = overlay.widthInMeters = overlay.OriginalWidthInMeters = appInfo.DefaultScale;
        overlay.OverlayCanBeCurved = appInfo.CanCurve;
        overlay.IsPluginApplication = true;
        overlay.renderTexWidthOverride = (int)AppResolution.x;
        overlay.renderTexHeightOverride = (int)AppResolution.y;
        overlay.transform.SetParent(Overlay_Manager.Instance.windowHolder.transform);
        WindowMovementManager.MoveToEdgeOfWindowAndInheritRotation(overlay, Overlay_Manager.Instance.EditModeOverlay.GetComponentInChildren<Unity_Overlay>(), -0.2f, 0, 1);
        WindowMovementManager.PointTowardsTargetInstant(Overlay_Manager.Instance.head.position, overlay.transform);

        AppWindow.SetActive(true);
    }
  
}
