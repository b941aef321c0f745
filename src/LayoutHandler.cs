/*
 * Keeps eight layout slots, each a list of overlay window entries stored as JSON in the persistent
 * data folder. At Start it moves files from the older streaming-assets folder, upgrades format-2
 * files to the current container shape, reads every slot, and then picks a starting slot from the
 * favorite setting. Saving records the transform, flags and capture source of each active overlay
 * into the selected slot and writes that slot's file. Loading recreates that many overlay windows,
 * applies the stored values, rebinds each one to a matching process window or monitor, deletes
 * those with no match, and reveals the rest a few frames later by edit mode and pin state. The
 * selected index is shared state: the index-taking public methods set it first and the
 * parameterless ones act on it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using DG.Tweening;
using UnityEngine;
using WebSocketSharp;
using Newtonsoft.Json;
using uWindowCapture;
using XSOverlay;
using System.Text;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LayoutHandler : MonoBehaviour
{

    /// <summary>
    /// Set in Awake; a later instance destroys its own component and leaves this reference on
    /// the first.
    /// </summary>
    public static LayoutHandler Instance;
    /// <summary>
    /// Set after the first edit-mode open, so the automatic load in
    /// LoadAutoLayoutSlotOnFirstEditModeEnable runs at most once per component.
    /// </summary>
    private bool HasAttemptedAutoLayoutLoad = false;
    /// <summary>
    /// Stays -1 until InitFavoriteLayout or SetSelectedLayout picks a slot; the parameterless save,
    /// load and reset methods index Layouts with it, so it must be within 0–7 when they run.
    /// </summary>
    public int SelectedLayout = -1;

    /// <summary>
    /// Overlay objects from the latest load. Kept index-parallel with LastLoadedLayoutWindows,
    /// because EnableWindows walks both lists with the same index.
    /// </summary>
    [SerializeField] private List<GameObject> LastLoadedLayoutOverlayComponents = new List<GameObject>();
    private List<GameObject> LastLoadedLayoutWindows = new List<GameObject>();

    /// <summary>
    /// Older layout folder under streaming assets; it is checked only at Start, by the migration
    /// step.
    /// </summary>
    private string OldLayoutAssetPath;
    private string LayoutAssetPath;

    /// <summary>
    /// Stamped on every container that SaveLayout or UpgradeV2ToV3 writes.
    /// </summary>
    private int LayoutsVersion = 3;
    /// <summary>
    /// Holds exactly eight entries from Start on. A slot without a file stays a default container
    /// with count 0 and null windows, and LoadLayout ignores such a slot because of that zero
    /// count.
    /// </summary>
    private List<LayoutContainer> Layouts;

    public List<LayoutContainer> LayoutsList => Layouts;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        OldLayoutAssetPath = Application.streamingAssetsPath + "/Layouts";
        LayoutAssetPath = Application.persistentDataPath + "/layouts";
        // The directory has to exist before migration copies files into it and before any save
        // writes there.
        ValidateLayoutsDirectory();
        MigrateOldLayoutsFromStreamingAssetsToPersistentPath();

        // Filling every slot with an empty container first lets PopulateLayouts assign by index,
        // and a missing file leaves its slot empty.
        Layouts = new List<LayoutContainer>(8);
        for (int i = 0; i < 8; i++) Layouts.Add(new LayoutContainer());
        PopulateLayouts();
    }

    private void OnEnable()
    {
        XSOEventSystem.OnToggleLayoutMode += LoadAutoLayoutSlotOnFirstEditModeEnable;
    }

    private void OnDisable()
    {
        XSOEventSystem.OnToggleLayoutMode -= LoadAutoLayoutSlotOnFirstEditModeEnable;
    }

    private void InitFavoriteLayout()
    {
        // A slot that is already chosen wins over the favorite setting, so repeated calls from
        // GetCurrentLayout change nothing.
        if (SelectedLayout != -1)
            return;

        // On a failed parse TryParse leaves layout at 0, which the log shows before the fallback
        // applies. For example, a setting of "3" selects slot 3, while an empty or non-numeric
        // setting selects slot 7.
        var success = int.TryParse(XSettingsManager.Instance.Settings.FavoriteLayout, out var layout);

        Log($"Favorite layout index is {layout} (Parsed: {success})");

        if (!success)
            layout = 7;

        Log($"Setting initial layout to {layout}");

        SetSelectedLayout(layout);
    }

    private void PopulateLayouts()
    {
        for (int i = 0; i < 8; i++) 
        {
            string layoutName = $"Layout_{i}.json";

            if (Application.isEditor)
                layoutName = $"Editor_Layout_{i}.json";

            var layoutPath = LayoutAssetPath + "/" + layoutName; 
            // Each file goes through UpgradeV2ToV3 first. That call rewrites a format-2 file in
            // place, so the read below always sees the container shape.
            if (File.Exists(layoutPath)) 
            {
                UpgradeV2ToV3(layoutPath, layoutName);
                Layouts[i] = JsonConvert.DeserializeObject<LayoutContainer>(File.ReadAllText(layoutPath));
            }
        }

        // Runs after every slot is read, so the starting slot is chosen once the data is present.
        InitFavoriteLayout();
    }

    public void SaveLayout() 
    {
        // When no overlay windows are open nothing happens, and the slot's existing file stays as
        // it was.
        if (XSOverlay.Overlay_Manager.Instance.ActiveOverlayWindows.Count > 0) 
        {
            // ClearLayout gives the slot a fresh container, so the entry is rebuilt from blank
            // values.
            ClearLayout();

            // The two lists are read as parallel: overlay i belongs to window i.
            var overlays = XSOverlay.Overlay_Manager.Instance.ActiveOverlayComponents;
            var windows = XSOverlay.Overlay_Manager.Instance.ActiveOverlayWindows;

            Log("Saving layout "+SelectedLayout+" with "+overlays.Count+" windows.");
            var layout = Layouts[SelectedLayout];
            layout.version = LayoutsVersion;
            layout.name = $"Layout {SelectedLayout}";
            var localList = new List<LayoutObject>();
            for (int i = 0; i < overlays.Count; i++) 
            {
                LayoutObject window = new LayoutObject();
                Unity_Overlay ol = overlays[i];
                UwcWindowTexture tex = windows[i].GetComponentInChildren<UwcWindowTexture>(true);
                // A plugin app's window has no capture to describe, so it has no entry.
                if (tex == null) continue;
                Overlay_TrackDevice tracker = overlays[i].GetComponentInChildren<Overlay_TrackDevice>(true);

                // Position and rotation are local to the overlay's parent, with rotation stored as
                // x, y, z, w. When an entry is device-attached, LoadLayout writes these numbers
                // back as world values.
                window.position = new[]{ol.transform.localPosition.x, ol.transform.localPosition.y, ol.transform.localPosition.z};
                window.rotation = new[]{ol.transform.localRotation.x, ol.transform.localRotation.y, ol.transform.localRotation.z, ol.transform.localRotation.w};
                // Stores the render texture width and height overrides as a two-element array.
                window.resolution = new int[]{ol.renderTexWidthOverride, ol.renderTexHeightOverride};

                window.position[0] = ol.transform.localPosition.x;
                window.position[1] = ol.transform.localPosition.y;
                window.position[2] = ol.transform.localPosition.z;
                window.rotation[0] = ol.transform.localRotation.x;
                window.rotation[1] = ol.transform.localRotation.y;
                window.rotation[2] = ol.transform.localRotation.z;
                window.rotation[3] = ol.transform.localRotation.w;
                // Enum values are stored as ints and LoadLayout casts them back, so enum members
                // must keep their numbers for older files to load as before.
                window.attachedIndex = (int)tracker.TrackedDevice;
                window.attachedCustomIndex = (int)tracker.CustomTrackedDeviceIndex;

                window.scale = ol.widthInMeters;
                window.opacity = GetOpacityFromOverlay(ol);
                window.curvature = ol.overlayCurveRadius;
                window.isAutoHide = ol.IsVisionClipping;
                window.isInputBlocked = ol.IsWindowInteractionLocked;
                window.isLocked = ol.IsLocked;
                window.isPinned = ol.isPinned;
                
                window.isDesktopCapture = ol.IsDesktopCapture;
                window.isWindowCapture = ol.IsWindowCapture;
                window.isRotated90 = ol.IsRotated90;
                window.isRotated180 = ol.IsRotated180;
                window.isRotated270 = ol.IsRotated270;

                window.isAttachedToDevice = ol.IsAttachedToDevice;

                window.minFPS = ol.InactiveUpdateFPS;
                window.maxFPS = ol.ActiveUpdateRateFPS;

                // A desktop capture gets a real monitor index. A window capture gets -1 at the
                // desktopIndex line below, and LoadLayout uses that -1 to choose how to rebind the
                // entry.
                if (tex.window.isDesktop) 
                {
                    // The EDID device path lets a load find the same monitor by identity, and the
                    // stored desktop index serves as the fallback when the path finds nothing.
                    MonitorEdidInfo monitorEdidInfo = Lib.GetMonitorEdid(tex.window.id);
                    window.desktopIndex = tex.desktopIndex;
                    window.title = tex.window.title;
                    window.className = "";
                    window.imageName = "";
                    window.processName = "Display";
                    window.devicePath = monitorEdidInfo.devicePath;
                } 
                else 
                {
                    window.desktopIndex = -1;
                    window.title = tex.partialWindowTitle;
                    Process app;
                    // A window whose process has exited cannot be found again by a load, so it
                    // has no entry.
                    try
                    {
                        app = Process.GetProcessById(tex.window.processId);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    // MainModule throws for processes this one cannot inspect (elevated or of
                    // another bitness); their image name is left unset.
                    try
                    {
                        if (app.MainModule != null)
                        {
                            window.imageName = app.MainModule.FileName;
                        }
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                    window.className = tex.window.className;
                    // LoadLayout searches for candidates by this process name. The stored title,
                    // class name and image name are not read when loading.
                    window.processName = app.ProcessName;
                }

                localList.Add(window);
            }

            layout.windows = localList;
            // The count comes from the entries actually kept, so it can be lower than the number
            // of overlays. For example, three overlays with one plugin app give a count of 2.
            layout.count = localList.Count;
            // LayoutContainer is a struct, so layout is a copy; this assignment is what stores the
            // changes in the slot.
            Layouts[SelectedLayout] = layout;

            string layoutName = $"Layout_{SelectedLayout}.json";
            if (Application.isEditor)
                layoutName = $"Editor_Layout_{SelectedLayout}.json";

            // Overwrites the slot's file in full. Editor sessions write Editor_Layout_N.json, and
            // builds write Layout_N.json.
            File.WriteAllText(LayoutAssetPath + "/"+ layoutName, JsonConvert.SerializeObject(layout, Formatting.Indented));
        }
    }

    /// <summary>
    /// With vision clipping (auto-hide) on, the saved opacity comes from CachedTransitionAlpha
    /// instead of the live opacity field.
    /// </summary>
    private float GetOpacityFromOverlay(Unity_Overlay ol)
    {
        float opacity = ol.opacity;

        if (ol.IsVisionClipping)
        {
            opacity = ol.CachedTransitionAlpha;
        }

        return opacity;
    }

    /// <summary>
    /// The chosen index stays selected after the call, so later parameterless calls act on the same
    /// slot.
    /// </summary>
    public void LoadLayout(int index)
    {
        SetSelectedLayout(index);
        LoadLayout();
    }

    public void SaveLayout(int index)
    {
        SetSelectedLayout(index);
        SaveLayout();
    }

    public void ResetLayout(int index)
    {
        SetSelectedLayout(index);
        ResetLayout();
    }

    /// <summary>
    /// Calling this before any slot is chosen picks the favorite or fallback slot as a side effect.
    /// </summary>
    public int GetCurrentLayout()
    {
        InitFavoriteLayout();

        Log($"Returning current layout: {SelectedLayout}");

        return SelectedLayout;
    }

    public void LoadLayout() 
    {
        // A slot with a count of 0 loads nothing, and the current overlays are left untouched.
        if (Layouts[SelectedLayout].count != 0) 
        {
            Log("Loading layout " +SelectedLayout+" with "+Layouts[SelectedLayout].count+" windows.");

            // Existing overlays are cleared and count new ones created. The loop below pairs entry
            // i with overlay i, which relies on the active lists holding just these new overlays
            // in creation order.
            Overlay_Manager.Instance.ClearOverlays();

            for (int i=0;i<Layouts[SelectedLayout].count;i++) 
            {
                XSOverlay.Overlay_Manager.Instance.CreateNewOverlayWindow(true);
            }

            LayoutContainer toLoadLayout = Layouts[SelectedLayout];
            List<Unity_Overlay> overlays = XSOverlay.Overlay_Manager.Instance.ActiveOverlayComponents;
            List<GameObject> windows = XSOverlay.Overlay_Manager.Instance.ActiveOverlayWindows;

            // Cleared here so that EnableWindows sees only the objects from this load.
            LastLoadedLayoutOverlayComponents.Clear();
            LastLoadedLayoutWindows.Clear();

            for (int i=0;i<overlays.Count;i++) 
            {
                LayoutObject window = toLoadLayout.windows[i];
                Unity_Overlay ol = overlays[i];
                UwcWindowTexture tex = windows[i].GetComponentInChildren<UwcWindowTexture>(true);
                var componentManager = windows[i].GetComponentInChildren<WindowComponentManager>(true);
                Overlay_TrackDevice tracker = overlays[i].GetComponentInChildren<Overlay_TrackDevice>(true);

                LastLoadedLayoutOverlayComponents.Add(ol.gameObject);
                LastLoadedLayoutWindows.Add(ol.overlayRootObject);
                
                // Both objects stay hidden while they are set up; EnableWindows shows them again
                // after five frames.
                ol.gameObject.SetActive(false);
                ol.overlayRootObject.SetActive(false);

                

                // A device-attached entry is detached from its parent and placed with world
                // coordinates. Its world-space dummy is created only when the impostor is missing.
                if (window.isAttachedToDevice)
                {
                    ol.transform.SetParent(null);

                    if (ol.WorldSpaceSceneImpostor == null)
                        ol.SetUpWorldSpaceAttachedDummy();

                    ol.transform.position = new Vector3(window.position[0], window.position[1], window.position[2]);
                    ol.transform.rotation = new Quaternion(window.rotation[0], window.rotation[1], window.rotation[2], window.rotation[3]);

                }
                else
                {
                    ol.transform.localPosition = new Vector3(window.position[0], window.position[1], window.position[2]);
                    ol.transform.localRotation = new Quaternion(window.rotation[0], window.rotation[1], window.rotation[2], window.rotation[3]);
                }

                ol.IsAttachedToDevice = window.isAttachedToDevice;

                ol.IsVisionClipping = window.isAutoHide;
                ol.IsWindowInteractionLocked = window.isInputBlocked;
                ol.IsLocked = window.isLocked;
                ol.isPinned = window.isPinned;
                ol.IsAttachedToDevice = window.isAttachedToDevice;

                ol.IsDesktopCapture = window.isDesktopCapture;
                ol.IsWindowCapture = window.isWindowCapture;
                ol.IsRotated90 = window.isRotated90;
                ol.IsRotated180 = window.isRotated180;
                ol.IsRotated270 = window.isRotated270;

                ol.renderTexWidthOverride = window.resolution[0];
                ol.renderTexHeightOverride = window.resolution[1];

                // These flags, along with LayoutWidthInMeters and LayoutOpacity below, record the
                // layout's values next to the live ones.
                ol.LoadedFromLayout = true;
                ol.QueuedToForceLayoutOpacityLoad = true;

                ol.widthInMeters = window.scale;
                ol.LayoutWidthInMeters = window.scale;
                ol.LayoutOpacity = window.opacity;
                ol.opacity = ol.LayoutOpacity;

                ol.InactiveUpdateFPS = window.minFPS;
                ol.ActiveUpdateRateFPS = window.maxFPS;

                // Casts back the ints that SaveLayout stored.
                tracker.TrackedDevice = (Unity_Overlay.OverlayTrackedDevice)window.attachedIndex;
                tracker.CustomTrackedDeviceIndex = (UInt32)window.attachedCustomIndex;


                // Curvature is animated to the stored radius over 0.2 seconds, but only for
                // unattached overlays with curved overlays enabled. Otherwise the radius stays as
                // it is.
                if (!ol.IsAttachedToDevice && XSettingsManager.Instance.Settings.CurvedOverlays)
                {
                    DOTween.To(() => ol.overlayCurveRadius, x => ol.overlayCurveRadius = x, window.curvature, 0.2f).SetEase(Ease.OutCirc);
                }

                // Window capture entries. The entry is flagged for deletion first, and any
                // matching window clears the flag.
                if (window.desktopIndex == -1) 
                {
                    ol.LayoutFlaggedForDeletion = true;

                    // For each process with the stored name, EnumWindows visits every top-level
                    // window and gets the process id as lParam. Each visible window owned by that
                    // process is looked up by its title, and every hit calls
                    // SetOverlayCaptureTarget again. The callback returns true, so enumeration
                    // never stops early.
                    Process[] matchingProcesses = Process.GetProcessesByName(window.processName);

                    if (!(matchingProcesses is null) && matchingProcesses.Length > 0) 
                    {
                        for (int j = 0;j < matchingProcesses.Length;j++) 
                        {
                            var processId = matchingProcesses[j].Id;

                            EnumWindows(delegate(IntPtr hWnd, int lParam)
                            {
                                if (IsWindowVisible(hWnd))
                                {
                                    uint num;
                                    GetWindowThreadProcessId(hWnd, out num);
                                    if ((long)num == lParam)
                                    {
                                        // UwcManager looks the window up by its current title text
                                        // and returns null when no window is found.
                                        var win = UwcManager.Find(GetWindowTitle(hWnd), true);

                                        if (win != null)
                                        {
                                            componentManager.SetOverlayCaptureTarget(ol, win);
                                            ol.LayoutFlaggedForDeletion = false;
                                        }
                                    }
                                }
                                return true;
                            }, processId);
                        }
                    }
                } 
                else 
                {
                    // The monitor is looked up by EDID device path first and by the stored index
                    // second. An upgraded v2 entry has no device path, so it goes straight to the
                    // index lookup, and the fallback message is logged in that case too.
                    UwcWindow desktop = null;
                    if (!window.devicePath.IsNullOrEmpty())
                    {
                        desktop = UwcManager.FindDesktop(window.devicePath);
                    }

                    if (desktop == null)
                    {
                        desktop = UwcManager.FindDesktop(window.desktopIndex);
                        Log("Failed to load monitor from EDID path, attempting to fall back to display index.");
                    }

                    if (desktop == null)
                    {
                        // With no monitor found, the entry is deleted below like a missing window.
                        ol.LayoutFlaggedForDeletion = true;
                        continue;
                    }

                    componentManager.SetOverlayCaptureTarget(ol, desktop);
                    ol.LayoutFlaggedForDeletion = false;
                }
            }

            // Deletion happens after the setup loop so the list indices used above stay in line,
            // and walks backwards because each delete removes from these same lists.
            for (int i = overlays.Count - 1; i >= 0; i--)
            {
                if (overlays[i].LayoutFlaggedForDeletion)
                {
                    LastLoadedLayoutOverlayComponents.Remove(overlays[i].gameObject);
                    LastLoadedLayoutWindows.Remove(overlays[i].overlayRootObject);
                    Overlay_Manager.Instance.DeleteSpecificOverlayWindow(overlays[i], windows[i]);
                }
            }

            // Showing the windows is deferred to a coroutine, so it happens after the deletions
            // above.
            StartCoroutine(EnableWindows());
        }
    }

    private void ClearLayout() 
    {
        // Clears only the in-memory slot; the file on disk is untouched.
        Layouts[SelectedLayout] = new LayoutContainer();
    }

    /// <summary>
    /// Clears the slot in memory and deletes its file. A missing file is skipped without error.
    /// </summary>
    public void ResetLayout() 
    {
        ClearLayout();

        string layoutName = $"Layout_{SelectedLayout}.json";

        if (Application.isEditor)
            layoutName = $"Editor_Layout_{SelectedLayout}.json";

        if (File.Exists(LayoutAssetPath + "/" + layoutName)) 
        {
            File.Delete(LayoutAssetPath + "/" + layoutName);
        }
    }

    private void ValidateLayoutsDirectory() 
    {
        if(!System.IO.Directory.Exists(LayoutAssetPath))
        {
            Log("Invalid layout directory, new layout directory created : " + LayoutAssetPath);
            System.IO.Directory.CreateDirectory(LayoutAssetPath);
        }
    }

    /// <summary>
    /// Only records and logs the index; nothing is loaded or saved here.
    /// </summary>
    public void SetSelectedLayout(int index)
    {
        SelectedLayout = index;

        Log($"Layout Index set to {index}");
    }

    /// <summary>
    /// Handles edit mode being toggled. If the settings manager is missing it returns before
    /// setting the flag, so the next open tries again.
    /// </summary>
    private void LoadAutoLayoutSlotOnFirstEditModeEnable(bool editOpened)
    {
        if (editOpened && !HasAttemptedAutoLayoutLoad)
        {
            if(XSettingsManager.Instance == null)
                return;
            
            Log($"Attempting to load favorite layout on first edit mode enable | Layout: {SelectedLayout}");

            //  Don't load layout if it doesn't have any windows
            if (Layouts[SelectedLayout].count != 0)
            {
                LoadLayout();
            }

            HasAttemptedAutoLayoutLoad = true;
        }
    }

    /// <summary>
    /// Chooses the ANSI or wide API according to IsWindowUnicode, and takes the length from the
    /// matching length call. The buffer size passed is length + 1 to leave room for the terminating
    /// null: a title of "abc" gives 3, so 4 is passed.
    /// </summary>
    private string GetWindowTitle(IntPtr hWnd)
    {
        bool isUnicode = IsWindowUnicode(hWnd);
        int nMaxCount = isUnicode ? GetWindowTextLengthW(hWnd) : GetWindowTextLengthA(hWnd);
        StringBuilder stringBuilder = new StringBuilder(nMaxCount);

        if (isUnicode)
        {
            GetWindowTextW(hWnd, stringBuilder, nMaxCount + 1);
        } 
        else 
        { 
            GetWindowTextA(hWnd, stringBuilder, nMaxCount + 1);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// After five frames, edit mode shows every loaded overlay together with its window root.
    /// Outside edit mode only pinned overlays are shown, and the window roots are hidden.
    /// </summary>
    IEnumerator EnableWindows()
    {
        yield return StartCoroutine(WaitForTime.Frames(5));

        for (int i = 0; i < LastLoadedLayoutOverlayComponents.Count; i++)
        {
            //  Uses a just-in-case check for components being unloaded when leaving the scene
            //  While this shouldn't happen if done properly, it's to ensure no errors are thrown
            if (Overlay_Manager.Instance != null)
            {
                //  If we're in edit mode, enable all components
                if (Overlay_Manager.Instance.editMode)
                {
                    if (LastLoadedLayoutOverlayComponents[i] != null)
                    {
                        //  We need to specifically set the root objects, as these won't be childed to our layout manager
                        //  Thus making sure that the components don't interfere between scenes
                        LastLoadedLayoutOverlayComponents[i].gameObject.SetActive(true);
                        LastLoadedLayoutWindows[i].SetActive(true);
                    }
                }
                else
                {
                    //  If the overlay isn't in edit mode, and is meant to be pinned, enable it but not the window
                    //  If it isn't pinned, disable it
                    if (LastLoadedLayoutOverlayComponents[i].GetComponent<Unity_Overlay>().isPinned)
                    {
                        LastLoadedLayoutOverlayComponents[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        LastLoadedLayoutOverlayComponents[i].gameObject.SetActive(false);
                    }

                    LastLoadedLayoutWindows[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Copies each JSON file unless a file of that name already exists in the persistent folder, in
    /// which case the persistent copy wins. The whole old folder is then deleted, including any
    /// files that were not copied.
    /// </summary>
    private void MigrateOldLayoutsFromStreamingAssetsToPersistentPath()
    {
        if (Directory.Exists(OldLayoutAssetPath))
        {
            string[] oldLayouts = Directory.GetFiles(OldLayoutAssetPath, "*.json");
            foreach (string layout in oldLayouts)
            {
                string fileName = Path.GetFileName(layout);
                string destPath = Path.Combine(LayoutAssetPath, fileName);
                if (!File.Exists(destPath))
                {
                    File.Copy(layout, destPath);
                    Log("Migrated old layout to persistent path: " + fileName);
                }
            }

            Directory.Delete(OldLayoutAssetPath, true);
            Log("Old layout directory deleted after migration.");
        }
    }

    #region Upgrade Layouts

    /// <summary>
    /// JSON shape of one slot. SaveLayout and UpgradeV2ToV3 write a count equal to the number of
    /// entries in windows.
    /// </summary>
    public struct LayoutContainer 
    {
        public string name;
        public int version;
        public int count;
        public List<LayoutObject> windows;
    }

    /// <summary>
    /// One saved window. Position holds x, y, z; rotation holds x, y, z, w; resolution holds width
    /// and height. A desktopIndex of -1 marks a window capture.
    /// </summary>
    public struct LayoutObject 
    {
        public string title;
        public string className;
        public string imageName;
        public string processName;
        public string devicePath;        
        public bool isAutoHide;
        public bool isLocked;
        public bool isInputBlocked;
        public bool isPinned;
        public bool isDesktopCapture;
        public bool isWindowCapture;
        public bool isWebApp;
        public bool isRotated90;
        public bool isRotated180;
        public bool isRotated270;
        public bool isAttachedToDevice;
        public int maxFPS;            
        public int minFPS;            
        public int attachedIndex; 
        public int attachedCustomIndex;
        public int desktopIndex;
        public float scale;
        public float opacity;
        public float curvature;
        public int[] resolution; 
        public float[] position;
        public float[] rotation; 
    }

    /// <summary>
    /// Reads the file into a LayoutAttributes instance with JsonUtility and leaves any file not
    /// marked as format version 2 untouched. Its per-window arrays are read for indices 0 to
    /// SavedWindowCount - 1. The new container is named after the file, and devicePath stays unset.
    /// </summary>
    private void UpgradeV2ToV3(string pathToLayout, string name)
    {
        var v2 = ScriptableObject.CreateInstance<LayoutAttributes>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(pathToLayout), v2);

        if (v2.LayoutFormatVersion != 2) return;

        Log($"[LAYOUT SYSTEM] Upgrading layout from v2 to v3 : {name}"); 

        var layout = new LayoutContainer();
        layout.version = LayoutsVersion;
        layout.count = v2.SavedWindowCount;
        layout.name = name;
        var localList = new List<LayoutObject>();
        
        for (int i = 0; i < v2.SavedWindowCount; i++) 
        {
            LayoutObject window = new LayoutObject();

            window.position = new[]{v2.WindowPositions[i].x, v2.WindowPositions[i].y, v2.WindowPositions[i].z};
            window.rotation = new[]{v2.WindowRotations[i].x, v2.WindowRotations[i].y, v2.WindowRotations[i].z, v2.WindowRotations[i].w};
            window.resolution = new[]{(int)v2.WindowResolution[i].x, (int)v2.WindowResolution[i].y};
            window.attachedIndex = (int)v2.AttachedIndex[i];
            window.attachedCustomIndex = (int)v2.AttachedCustomIndex[i];

            window.scale = v2.WindowScales[i];
            window.opacity = v2.WindowOpacities[i];
            window.curvature = v2.WindowCurvatures[i];
            window.isAutoHide = v2.WindowModAutoHide[i];
            window.isInputBlocked = v2.WindowModBlockMouse[i];
            window.isLocked = v2.WindowModLock[i];
            window.isPinned = v2.WindowModPin[i];
            
            window.isDesktopCapture = v2.WindowIsDesktopCapture[i];
            window.isWindowCapture = v2.WindowIsWindowCapture[i];
            window.isRotated90 = v2.WindowIsRotated90[i];
            window.isRotated180 = v2.WindowIsRotated180[i];
            window.isRotated270 = v2.WindowIsRotated270[i];

            window.isAttachedToDevice = v2.WindowAttachedToDevice[i];

            window.minFPS = v2.WindowUpdateRateMin[i];
            window.maxFPS = v2.WindowUpdateRateMax[i];
            window.desktopIndex = v2.WindowMonitorIndex[i];
            window.title = v2.WindowTitle[i];
            window.className = v2.WindowClassName[i];
            window.imageName = v2.WindowImageName[i];
            window.processName = v2.WindowProcessName[i];

            localList.Add(window);
        }
        layout.windows = localList;

        File.WriteAllText(pathToLayout, JsonConvert.SerializeObject(layout, Formatting.Indented));
    }

    #endregion Upgrade Layouts

    /// <summary>
    /// Prefixes every message so that layout logs can be told apart.
    /// </summary>
    private void Log(string msg) {
        XSOverlay.XSTools.log("[LAYOUT SYSTEM] " + msg);
    }

    #region WindowsUtilityStuff

        /// <summary>
        /// Win32 imports used to find a saved process's visible windows and read their titles.
        /// EnumWindows calls the delegate once per top-level window until the delegate returns
        /// false.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool EnumWindows(WndEnumProc lpEnumFunc, int lParam);
    
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool IsWindowVisible(IntPtr hWnd);
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out uint pid);
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool IsWindowUnicode(IntPtr hWnd);
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowTextA(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetWindowTextW(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowTextLengthA(IntPtr hWnd);
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowTextLengthW(IntPtr hWnd);
        
        /// <summary>
        /// The callback gets each window handle and the lParam passed to EnumWindows; here that is
        /// a process id.
        /// </summary>
        private delegate bool WndEnumProc(IntPtr hWnd, int lParam);
        
    #endregion
}
