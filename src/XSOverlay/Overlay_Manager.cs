/*
 * Keeps one scene-wide register of open overlay windows. It creates windows from a prefab, deletes
 * them one at a time, from the menu or all at once, and switches edit (layout) mode and the
 * keyboard, settings and performance panels. Start takes the head and hand transforms from the
 * SteamVR handler and subscribes the handlers to input and event-system events, so placement and
 * recentering depend on Start having run. ActiveOverlayWindows and ActiveOverlayComponents are
 * filled and emptied together, and ClearOverlays pairs them by index. OverlayIds holds each
 * window's random numeric key, and every change in the count is sent out over OSC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using System;
using System.Linq;
using uWindowCapture;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using UnityEngine.UI;
using XSOverlay;
using uTouchInjection;
using XSOverlay.WebApp;

using Debug = UnityEngine.Debug;

namespace XSOverlay
{
    public class Overlay_Manager : MonoBehaviour
    {

        public static Overlay_Manager Instance;

        /// <summary>
        /// Found in Start and then read for the head and hand transforms.
        /// </summary>
        public static Unity_SteamVR_Handler svr;
        public bool IsSmartRollActive;

        /// <summary>
        /// Maps a web view's loaded URL to its overlay handle, while the next map goes from that
        /// handle back to the web view; both are filled only by OnRegisterWebviewOverlay.
        /// </summary>
        public Dictionary<string, ulong> WebViewsOverlayIDMap = new Dictionary<string, ulong>();
        public Dictionary<ulong, OverlayWebView> WebViewsOverlays = new Dictionary<ulong, OverlayWebView>();

        private System.Random rand = new System.Random();

        private float DeleteAllResetTimer = 3;


        //All the "Managers" they tie together every managable object or piece of the scene
        public List<int> OverlayIds;

        /// <summary>
        /// Window roots, kept in the same order as ActiveOverlayComponents. Each create, add and
        /// delete path changes both lists together, because ClearOverlays reads them pairwise by
        /// index.
        /// </summary>
        public List<GameObject> ActiveOverlayWindows;
        public List<Unity_Overlay> ActiveOverlayComponents;
        public List<Unity_Overlay> AllSceneOverlays;


        //Overlay List Containers
        public List<GameObject> AttachedOverlays;
        public List<Unity_Overlay> UIOverlays;

        //Global Object references for Placement and Creation
        [Space(36)]
        public GameObject WristOverlay;
        public GameObject SystemPerformanceOverlay;

        //The wrist overlay has special treatment, due to it being also an instance of the XSOverlay, but the master
        //overlay, so I created references for these objects here.
        public Unity_Overlay WristOverlaySteamVROverlay;

        public GameObject Keyboard;
        public Unity_Overlay Keyboard_Overlay;

        //Settings Menus
        public Unity_Overlay GlobalSettingsMenuOverlay;
        public GameObject AppDrawerOverlay;
        public GameObject DashboardSettingsOverlay;

        //special settings
        public GameObject WindowSettingsConfigurerRootObject;
        public Unity_Overlay WindowSettingsMenuParentOverlay;
        public MoveWindowToolbars WindowToolbarMover;


        public GameObject MonitorCaptureAPI;

        public OverlayWindows OverlayWindowList;

        public SpriteArray toolbarSprites;


        /// <summary>
        /// The id that GetIDForWindow has just drawn, which AssignIDToWindow then reads; it is not
        /// the id of any particular window after that.
        /// </summary>
        private int currentWindowId;

        public bool ShouldDoRaycasts = true;

        //Global Unity Component References
        private Unity_Overlay currOverlay;

        public Transform leftHand;
        public Transform rightHand;
        public Transform head;
        public GameObject windowHolder;
        public GameObject EditModeOverlay;
        public GameObject WindowToolbar;
        private GameObject window;

        //Colors for laser pointers
        public Color leftLaserColor;
        public Color rightLaserColor;

        [SerializeField] private Image DeleteAllButtonImage;
        [SerializeField] private Button DeleteAllButton;

        /// <summary>
        /// CreateNewOverlayWindow and EnableKeyboard copy this and cachedPosition onto windowHolder
        /// straight after calling WindowMovementManager.CacheRotationAndPosition.
        /// </summary>
        public Quaternion cachedNewRotation;
        public Vector3 cachedPosition;

        /// <summary>
        /// While this is true, FixedUpdate recenters windowHolder on every physics step, not just
        /// once.
        /// </summary>
        public bool recentering;

        /// <summary>
        /// Filled by ResetCurvedAndCacheStatus in the order of ActiveOverlayComponents, so entry i
        /// belongs to component i only while that list is unchanged.
        /// </summary>
        private List<float> CachedCurveRadii = new List<float>();
        /// <summary>
        /// Starts at -1, so the first OnToggleWindowSettings call with any other index opens the
        /// panel rather than toggling it.
        /// </summary>
        private int lastWindowSettingsIndex = -1;

        /// <summary>
        /// Keyed by the captured window's id, so a later entry for the same id overwrites the
        /// earlier one.
        /// </summary>
        private Dictionary<int, Texture> TexturesToBeDeleted = new Dictionary<int, Texture>();

        public bool editMode;

        /// <summary>
        /// Lowered by 0.1 for each created window and reset to 0 by ClearOverlays.
        /// </summary>
        private float NewWindowRigOffset;

        private bool HasOpenedEditModeOnce;

        public void OnEnable()
        {

            // A second enabled copy removes only this component, not its GameObject, and leaves
            // Instance on the first; the first copy enabled again keeps it.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }
            Instance = this;

        }

        private void Awake()
        {
            Vuplex.WebView.StandaloneWebView.SetCommandLineArguments("--disable-features=ForcedColors");

            Vuplex.WebView.StandaloneWebView.ClearAllData();
            Vuplex.WebView.StandaloneWebView.EnableRemoteDebugging(9000);

        }

        // Use this for initialization
        void Start()
        {
            //Finds the VR Handler object, the initializer of SteamVR, do not delete
            svr = (Unity_SteamVR_Handler)FindObjectOfType(typeof(Unity_SteamVR_Handler));
            // The head and hand transforms must be set before SubscribeToEvents, because the
            // recenter and placement handlers read head.
            head = svr.hmdObject.transform;
            leftHand = svr.leftTrackerObj.transform;
            rightHand = svr.rightTrackerObj.transform;

            SubscribeToEvents();

            // Read once at start; later changes to the setting do not reach the wrist overlay
            // through this line.
            WristOverlaySteamVROverlay.isMoveable = XSettingsManager.Instance.Settings.AllowWristMovement;
        }

        void Update()
        {
            // Follows the toolbar mover's parent every frame, so the window-settings menu always
            // refers to the overlay that the toolbar is on.
            if (WindowSettingsMenuParentOverlay != WindowToolbarMover.ParentOverlay)
            {
                WindowSettingsMenuParentOverlay = WindowToolbarMover.ParentOverlay;
            }
        }

        void FixedUpdate()
        {
            if (recentering)
            {
                WindowMovementManager.RecenterWindows(windowHolder.transform, head);
            }
        }

        private void SubscribeToEvents()
        {
            XInputManager.EditModeToggle += ToggleEditMode;
            XInputManager.Recenter += RecieveRecenterWindows;

            XSOEventSystem.OnConfigureWindow += RecieveOpenWindowSettings;

            XSOEventSystem.OnDeleteWindowClick += DeleteWindowGlobalOverlayMenu;
            // The overlay's own root object is passed as the window, so this path deletes the same
            // pair of objects as the menu delete.
            XSOEventSystem.OnDeleteOverlay += (overlay) => DeleteSpecificOverlayWindow(overlay, overlay.overlayRootObject);

            XSOEventSystem.OnShowWindowSettings += OnToggleWindowSettings;
            XSOEventSystem.OnGrabbedInteractedOverlay += OnHideWindowSettings;

            XSOEventSystem.OnRegisterWebviewOverlay += OnRegisterWebviewOverlay;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key. A URL that is already mapped stops the method
        /// before either map changes, and a known handle with a new URL leaves the URL entry added.
        /// </summary>
        private void OnRegisterWebviewOverlay(OverlayWebView wv)
        {
            WebViewsOverlayIDMap.Add(wv.LoadedURL, wv._overlay.handle);
            WebViewsOverlays.Add(wv._overlay.handle, wv);
            XSTools.log($"Registered Webview Overlay to Handle: {wv._overlay.handle} : {wv.LoadedURL}");
        }




        /// <summary>
        /// Records every active overlay's curve radius in list order and then sets each radius to
        /// 0, flattening them all. RecoverCurveStatus reads the radii back by the same index.
        /// </summary>
        public void ResetCurvedAndCacheStatus()
        {
            CachedCurveRadii.Clear();
            foreach (var overlay in ActiveOverlayComponents)
            {
                CachedCurveRadii.Add(overlay.overlayCurveRadius);
                overlay.overlayCurveRadius = 0;
            }
        }

        /// <summary>
        /// Restores a cached radius only to overlays close to head height. The cache is cleared
        /// either way, so overlays that fail the test stay flat until they are cached again.
        /// </summary>
        public void RecoverCurveStatus()
        {
            if (CachedCurveRadii != null)
            {
                if (CachedCurveRadii.Count > 0)
                {
                    for (int i = 0; i < ActiveOverlayComponents.Count; i++)
                    {
                        Unity_Overlay overlay = ActiveOverlayComponents[i];
                        if (overlay == null) continue;
                        var yDif = Mathf.Abs(overlay.transform.position.y - head.position.y);
                        // The limit is 40% of the distance to the head, clamped to between 0.1 and
                        // 0.3. An overlay 2 m away gets min(0.8, 0.3) = 0.3, so a height
                        // difference of 0.2 restores its curve and 0.5 does not. An overlay 0.5 m
                        // away gets 0.2.
                        var maxDis = Mathf.Clamp(Vector3.Distance(overlay.transform.position, head.position) * 0.4f, 0.1f, 0.3f);

                        if (yDif < maxDis)
                        {
                            overlay.overlayCurveRadius = CachedCurveRadii[i];
                            overlay.OverlayIsWithinCurveRange = false;
                        }
                        
                    }

                }
                CachedCurveRadii.Clear();
            }
        }

        /// <summary>
        /// The flag is flipped first, so HandleKeyboardSummoning and both branches below see the
        /// new state. Leaving edit mode does not hide EditModeOverlay or WindowToolbar here; it
        /// only raises the layout event and saves settings if the dashboard settings panel is open.
        /// </summary>
        public void ToggleEditMode()
        {
            editMode = !editMode;

            HandleKeyboardSummoning();

            if (editMode == true)
            {
                XSOEventSystem.Current.EventToggleLayoutMode(true);
                if (XSettingsManager.Instance.Settings.AutoRecenter)
                {
                    // The head pose is cached before recentering, so windowHolder is moved to
                    // where the user is looking now.
                    WindowMovementManager.CacheRotationAndPosition(head);
                    WindowMovementManager.RecenterWindows(windowHolder.transform, head);

                }

                EditModeOverlay.SetActive(true);
                WindowToolbar.SetActive(true);

                HasOpenedEditModeOnce = true;

            }
            if (editMode == false)
            {
                XSOEventSystem.Current.EventToggleLayoutMode(false);

                if (DashboardSettingsOverlay.activeSelf)
                {
                    XSettingsManager.Instance.SaveSettings();
                }
            }

            // Sends the new edit-mode state, true on entering and false on leaving.
            ExternalMessageHandler.Instance.SendOSC("isOverlayOpen", editMode);
        }

        private KeyboardGlobalManager keyboardManager;

        /// <summary>
        /// Only ever shows the keyboard and never hides it. It does so when edit mode is on, the
        /// keyboard is not pinned and it had been opened before, which EnableKeyboard records.
        /// </summary>
        private void HandleKeyboardSummoning()
        {
            // Here the manager is looked up on the keyboard overlay's own GameObject, whereas
            // EnableKeyboard also searches inactive children.
            keyboardManager = Keyboard_Overlay.gameObject.GetComponent<KeyboardGlobalManager>();

            if (!Keyboard_Overlay.isPinned && editMode && keyboardManager.HasKeyboardBeenOpened)
            {
                Keyboard.SetActive(true);
                ExternalMessageHandler.Instance.SendOSC("isKeyboardOpen", true);

            }
        }

        public void ToggleWrist(bool value)
        {
            if (WristOverlaySteamVROverlay != null)
            {
                WristOverlaySteamVROverlay.gameObject.SetActive(value);
            }
            else
            {
                XSTools.log("Shit's null yo.");
            }
        }


        public void CreateNewOverlayWindow(bool fromLayout)
        {
            // Stops before anything is created or counted when 15 window roots already exist.
            if (CheckFor15Windows()) return;

            // With no windows open, the whole rig is first moved to the current head pose, so the
            // first window appears in front of the user.
            if (ActiveOverlayWindows.Count <= 0)
            {
                WindowMovementManager.CacheRotationAndPosition(head);
                windowHolder.transform.position = cachedPosition;
                windowHolder.transform.rotation = cachedNewRotation;
            }

            // Spreads successive window roots along world z: the first gets -0.1, the third -0.3.
            // After this, the root is raised 2000 units, because subtracting Vector3.down adds
            // upward, and then shifted by this offset.
            NewWindowRigOffset -= 0.1f;

            window = Instantiate(OverlayWindowList.Window);

            ActiveOverlayWindows.Add(window);
            currOverlay = window.GetComponentInChildren<Unity_Overlay>(true);
            ActiveOverlayComponents.Add(currOverlay);
            // The overlay is moved out from under its root into windowHolder, which is why the
            // delete methods destroy the overlay's GameObject as well as the root.
            currOverlay.transform.SetParent(windowHolder.transform);

            var ToolbarOverlay = EditModeOverlay.GetComponentInChildren<Unity_Overlay>();

            WindowMovementManager.MoveToEdgeOfWindowAndInheritRotation(currOverlay, ToolbarOverlay, -0.2f, 0, 1);
            WindowMovementManager.PointTowardsTargetInstant(head.position, currOverlay.transform);

            // All three widths start at the configured default scale, so a window has no separate
            // unscaled size when it is created.
            currOverlay.UntouchedWidthInMeters = XSettingsManager.Instance.Settings.OverlayDefaultScale;
            currOverlay.widthInMeters = XSettingsManager.Instance.Settings.OverlayDefaultScale;
            currOverlay.OriginalWidthInMeters = XSettingsManager.Instance.Settings.OverlayDefaultScale;
            
            currOverlay.ActiveUpdateRateFPS = XSettingsManager.Instance.Settings.OverlayDefaultMaxFPS;
            currOverlay.InactiveUpdateFPS = XSettingsManager.Instance.Settings.OverlayDefaultMinFPS;

            //put the window to be creted off screen before it appears
            window.transform.position -= Vector3.down * 2000;

            //set the offset
            window.transform.position += Vector3.forward * NewWindowRigOffset;

            //determines if it should load before updating its OSC ID
            if (fromLayout)
            {
                // Windows restored from a layout are left inactive. The id below is assigned in
                // both cases, so the key and name exist before anything activates them.
                currOverlay.gameObject.SetActive(false);
                window.SetActive(false);
            }
            else
            {
                currOverlay.gameObject.SetActive(true);
                window.SetActive(true);
            }


            // Reads the window and currOverlay fields set above, so it has to run last.
            GetIDForWindow();
        }

        // Joins a window made elsewhere (a plugin app's) to the lists and ids, as
        // CreateNewOverlayWindow does.
        public void AddOverlayWindow(GameObject newWindow, Unity_Overlay overlay)
        {
            window = newWindow;
            currOverlay = overlay;
            ActiveOverlayWindows.Add(window);
            ActiveOverlayComponents.Add(currOverlay);
            // Unlike CreateNewOverlayWindow, this skips the 15-window limit, placement and default
            // settings, and only registers the window and gives it an id.
            GetIDForWindow();
        }

        /// <summary>
        /// Counts window roots: with 15 open, the new window is refused and the achievement is
        /// unlocked; with 14 open, it is allowed, making 15.
        /// </summary>
        private bool CheckFor15Windows()
        {
            if (ActiveOverlayWindows.Count >= 15)
            {
                AchievementHandler.Instance.UnlockAchievement("ACH_15WINDOWS");
                XSTools.log("You cannot have more that 15 active windows.");
                return true;
            }

            return false;
        }


        private void AddOrAdjustBoxColliderToWindow(Unity_Overlay overlayToCheck)
        {
            if (overlayToCheck != null)
            {

                if (overlayToCheck.overlayTexture != null)
                {
                    // Width divided by height. A 1920x1080 texture gives 1.778, so the collider is
                    // 1 wide and 0.5625 high in local units.
                    float aspectRatio = overlayToCheck.overlayTexture.width / (float)overlayToCheck.overlayTexture.height;

                    BoxCollider bx;

                    if (overlayToCheck.gameObject.GetComponent<BoxCollider>() == null)
                    {
                        bx = overlayToCheck.gameObject.AddComponent<BoxCollider>();
                    }
                    else
                    {
                        bx = overlayToCheck.gameObject.GetComponent<BoxCollider>();
                    }


                    // Depth follows the curve: a flat overlay (radius 0) gets 0, and radius 2 at
                    // x-scale 1 gives -2.6. An overlay without a texture gets no collider, and an
                    // existing collider keeps its old size.
                    bx.size = new Vector3(1f, 1 / aspectRatio, -overlayToCheck.overlayCurveRadius * overlayToCheck.transform.localScale.x * 1.3f);
                }
            }
        }

        /// <summary>
        /// Toggles the keyboard. Closing clears HasKeyboardBeenOpened, so entering edit mode will
        /// not bring it back, and it hides through the spawn/despawn component rather than
        /// SetActive(false).
        /// </summary>
        public void EnableKeyboard()
        {
            keyboardManager = Keyboard_Overlay.gameObject.GetComponentInChildren<KeyboardGlobalManager>(true);

            if (keyboardManager != null)
            {

                if (Keyboard.activeSelf == false)
                {
                    XSTools.log("Enabling Keyboard");

                    // The same first-window rig placement as in CreateNewOverlayWindow, so a
                    // keyboard opened with no windows still appears in front of the user.
                    if (ActiveOverlayWindows.Count <= 0)
                    {
                        WindowMovementManager.CacheRotationAndPosition(head);
                        windowHolder.transform.position = cachedPosition;
                        windowHolder.transform.rotation = cachedNewRotation;
                    }

                    Keyboard.SetActive(true);
                    keyboardManager.HasKeyboardBeenOpened = true;

                    var ToolbarOverlay = EditModeOverlay.GetComponentInChildren<Unity_Overlay>();

                    WindowMovementManager.MoveToEdgeOfWindowAndInheritRotation(Keyboard_Overlay, ToolbarOverlay, 0.5f, 0, 1);
                    ExternalMessageHandler.Instance.SendOSC("isKeyboardOpen", true);
                }
                else
                {
                    XSTools.log("Disabling Keyboard");
                    keyboardManager.HasKeyboardBeenOpened = false;

                    Keyboard.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable();
                    ExternalMessageHandler.Instance.SendOSC("isKeyboardOpen", false);

                }
            }
        }

        public void ToggleApplicationSettings()
        {
            if (DashboardSettingsOverlay.activeSelf)
            {
                // Settings are saved before the panel despawns, so closing it keeps the changes.
                XSettingsManager.Instance.SaveSettings();
                DashboardSettingsOverlay.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable();
            }
            else
            {
                DashboardSettingsOverlay.SetActive(true);
                var ToolbarOverlay = EditModeOverlay.GetComponentInChildren<Unity_Overlay>();

                WindowMovementManager.MoveToEdgeOfWindowAndInheritRotation(GlobalSettingsMenuOverlay, ToolbarOverlay, 0.5f, 0, 1);
            }

        }

        public void ToggleSystemPerformanceMonitor()
        {
            if (SystemPerformanceOverlay.activeSelf)
            {
                SystemPerformanceOverlay.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable_Global();
            }
            else
            {
                SystemPerformanceOverlay.SetActive(true);
            }

        }



        /* These are not redundant, For shutting down windows there's a few things that need to happen.
         * 
         */
        public void DeleteSpecificOverlayWindow(Unity_Overlay overlay, GameObject window)
        {
            // Clears pending entries before recording this window. Entries put in the dictionary
            // are never passed to UnloadWindowTexture.
            TexturesToBeDeleted?.Clear();

            // Both lists and the id are removed before anything is destroyed. The key is parsed
            // back as the number AssignIDToWindow stored, and a key that is not an integer throws
            // FormatException after the lists have already changed.
            ActiveOverlayWindows.Remove(window);
            ActiveOverlayComponents.Remove(overlay);
            OverlayIds.Remove(int.Parse(overlay.overlayKey));

            XSTools.log("Destroying overlay: " + window.name);

            // A window without a capture component (a plugin app's) has no capture texture.
            var WindowManager = overlay.overlayRootObject.GetComponentInChildren<WindowComponentManager>();
            // The capture id and texture are read before Destroy; Unity destroys objects at the
            // end of the frame, so these references are still valid here.
            if (WindowManager != null && WindowManager.WindowAPI.window != null)
            {
                var id = WindowManager.WindowAPI.window.id;
                TexturesToBeDeleted[id] = overlay.overlayTexture;
            }
            
            // Both are destroyed because a created window's overlay sits under windowHolder, not
            // under its root.
            Destroy(window);
            Destroy(overlay.gameObject);

            // Sent after the id has been removed, so the count already excludes this window.
            ExternalMessageHandler.Instance.SendOSC("openOverlayCount", OverlayIds.Count);
        }

        /// <summary>
        /// A null overlay is ignored. Unlike DeleteSpecificOverlayWindow, this takes the root from
        /// the overlay itself, searches only active children for the capture manager and also hides
        /// the window-settings panel.
        /// </summary>
        public void DeleteWindowGlobalOverlayMenu(Unity_Overlay overlay)
        {
            if (overlay == null) return;

            TexturesToBeDeleted?.Clear();

            XSTools.log("Destroying overlay: " + overlay.overlayRootObject);

            ActiveOverlayWindows.Remove(overlay.overlayRootObject);
            ActiveOverlayComponents.Remove(overlay);

            OverlayIds.Remove(int.Parse(overlay.overlayKey));
            var WindowManager = overlay.overlayRootObject.GetComponentInChildren<WindowComponentManager>();
            if (WindowManager != null && WindowManager.WindowAPI.window != null)
            {
                var id = WindowManager.WindowAPI.window.id;
                TexturesToBeDeleted[id] = overlay.overlayTexture;
            }
            Destroy(overlay.overlayRootObject);
            Destroy(overlay.gameObject);

            WindowSettingsConfigurerRootObject.SetActive(false);

            ExternalMessageHandler.Instance.SendOSC("openOverlayCount", OverlayIds.Count);
        }

        private float DeleteAllClickCount = 0;

        /// <summary>
        /// A two-click confirmation: the first click only raises the count from 0 to 1, and the
        /// second clears every window and sets the count back to 0.
        /// </summary>
        public void DeleteAllOverlayWindows()
        {
            if (DeleteAllClickCount > 0)
            {
                ClearOverlays();
                ResetDeleteButton();
                WindowSettingsConfigurerRootObject.SetActive(false);
            }
            else
            {
                DeleteAllClickCount++;
            }

        }

        /// <summary>
        /// Clears the capture library's pointer to the texture before destroying it, so the library
        /// is not left holding a freed texture; a null texture is skipped.
        /// </summary>
        private void UnloadWindowTexture(int id, Texture tex)
        {
            if (tex != null)
            {
                Lib.SetWindowTexturePtr(id, IntPtr.Zero);
                Destroy(tex);
            }
        }

        public void ClearOverlays()
        {

            TexturesToBeDeleted?.Clear();

            if (ActiveOverlayWindows.Count == 0)
            {
                return;
            }
            // Walks both lists from the end by a shared index, which holds only while they have
            // the same length and order.
            for (int i = ActiveOverlayWindows.Count - 1; i >= 0; i--)
            {
                // Looked up including inactive children, as a layout loaded outside layout mode
                // leaves the window roots inactive; a plugin app's window has none.
                var WindowManager = ActiveOverlayComponents[i].overlayRootObject.GetComponentInChildren<WindowComponentManager>(true);
                if (WindowManager != null && WindowManager.WindowAPI.window != null)
                {
                    var id = WindowManager.WindowAPI.window.id;
                    TexturesToBeDeleted[id] = ActiveOverlayComponents[i].overlayTexture;
                }
                
                Destroy(ActiveOverlayWindows[i].gameObject);
                Destroy(ActiveOverlayComponents[i].gameObject);

            }

            // Destroy does not touch the lists, so this logs the number of windows just destroyed,
            // before the Clear calls below.
            XSTools.log("Destroyed " + ActiveOverlayWindows.Count.ToString() + " windows.");

            OverlayIds.Clear();
            ActiveOverlayWindows.Clear();
            ActiveOverlayComponents.Clear();
            // Resetting the offset makes the next window start again at -0.1.
            NewWindowRigOffset = 0;

            ExternalMessageHandler.Instance.SendOSC("openOverlayCount", OverlayIds.Count);
        }

        private float CurrentDeleteTimer = 0f;

        private void ResetDeleteButton()
        {
            DeleteAllClickCount = 0;
        }


        /// <summary>
        /// The -1 start forces at least one draw. Random.Next excludes its upper bound, so ids run
        /// from 2 to 99999, and a draw that is already in OverlayIds is drawn again.
        /// </summary>
        private void GetIDForWindow()
        {
            currentWindowId = -1;
            while (currentWindowId == -1 || OverlayIds.Contains(currentWindowId))
            {
                currentWindowId = rand.Next(2, 100000);
            }

            AssignIDToWindow();
        }

        /// <summary>
        /// The same number becomes the overlay name suffix, the overlay key and the root's
        /// GameObject name, and the delete methods parse the key back to remove it from OverlayIds.
        /// </summary>
        private void AssignIDToWindow()
        {
            currOverlay.overlayName = "XSOverlay Window " + currentWindowId;
            currOverlay.overlayKey = currentWindowId.ToString();
            window.gameObject.name = currentWindowId.ToString();

            OverlayIds.Add(currentWindowId);

            XSTools.log("Window Count: " + OverlayIds.Count);
            ExternalMessageHandler.Instance.SendOSC("openOverlayCount", OverlayIds.Count);

        }

        public void PinWindowSpecificWindow(Unity_Overlay overlay)
        {
            overlay.isPinned = !overlay.isPinned;
        }

        public void PinKeyboard()
        {
            bool isPinned = !Keyboard_Overlay.isPinned;


            Keyboard_Overlay.isPinned = isPinned;
            
            // Searching inactive children finds the pin button even when the keyboard UI is
            // hidden; the mid tone marks the button as pinned and the dark tone as unpinned.
            var button = Keyboard.GetComponentInChildren<PinWindowButton>(true).gameObject.GetComponent<Button>();

            var buttonColors = button.colors;
            buttonColors.normalColor = isPinned ? UIThemeHandler.Instance.T_MidTone : UIThemeHandler.Instance.T_DarkTone;
            button.colors = buttonColors;

        }

        public void LockKeyboard()
        {
            // Stops interaction with the keyboard while locked. The button colour follows the new
            // lock state, using the same two tones as the pin button.
            Keyboard_Overlay.IsWindowInteractionLocked = !Keyboard_Overlay.IsWindowInteractionLocked;

            var button = Keyboard.GetComponentInChildren<LockKeyboardButton>(true).gameObject.GetComponent<Button>();

            var buttonColors = button.colors;
            buttonColors.normalColor = Keyboard_Overlay.IsWindowInteractionLocked ? UIThemeHandler.Instance.T_MidTone : UIThemeHandler.Instance.T_DarkTone;

            button.colors = buttonColors;
        }

        public void MassUnpinWindows()
        {
            foreach (var actWind in ActiveOverlayWindows)
            {
                actWind.GetComponentInChildren<Unity_Overlay>().isPinned = false;
            }

            // The keyboard is unpinned as well, and its pin button is set back to the unpinned
            // dark tone.
            Keyboard_Overlay.isPinned = false;

            var button = Keyboard.GetComponentInChildren<PinWindowButton>(true).gameObject.GetComponent<Button>();

            var buttonColors = button.colors;
            buttonColors.normalColor = UIThemeHandler.Instance.T_DarkTone;

            button.colors = buttonColors;
        }


        /// <summary>
        /// The overload for input events; the hand source is not used.
        /// </summary>
        public void RecieveRecenterWindows(HandSource source)
        {
            XSTools.log("Recentering Window Space.");
            WindowMovementManager.CacheRotationAndPosition(head);
            WindowMovementManager.RecenterWindows(windowHolder.transform, head);
        }

        public void RecieveRecenterWindows()
        {
            XSTools.log("Recentering Window Space.");
            WindowMovementManager.CacheRotationAndPosition(head);
            WindowMovementManager.RecenterWindows(windowHolder.transform, head);
        }

        /// <summary>
        /// Only desktop or window capture overlays open the panel; the input source is not used,
        /// and the two branches together toggle the panel.
        /// </summary>
        public void RecieveOpenWindowSettings(Valve.VR.SteamVR_Input_Sources source, Unity_Overlay overlay)
        {
            if (overlay != null)
            {
                if (overlay.IsDesktopOrWindowCapture)
                {

                    if (WindowSettingsConfigurerRootObject.activeSelf)
                    {
                        WindowSettingsConfigurerRootObject.SetActive(!WindowSettingsConfigurerRootObject.activeSelf);
                    }
                    else
                    {
                        WindowSettingsConfigurerRootObject.SetActive(true);

                    }
                }
            }

        }

        /// <summary>
        /// Calling again with the same index toggles the panel; a different index always opens it.
        /// For example, indexes 3 and then 3 close it, and a following 5 opens it.
        /// </summary>
        public void OnToggleWindowSettings(int index)
        {
            if (index == lastWindowSettingsIndex)
            {
                WindowSettingsConfigurerRootObject.SetActive(!WindowSettingsConfigurerRootObject.activeSelf);
            }
            else
            {
                WindowSettingsConfigurerRootObject.SetActive(true);
            }

            lastWindowSettingsIndex = index;
        }

        public void OnHideWindowSettings()
        {
            WindowSettingsConfigurerRootObject.SetActive(false);
        }

        public void DoBoxCol(Unity_Overlay overlayToCheck)
        {
            AddOrAdjustBoxColliderToWindow(overlayToCheck);
        }

        /// <summary>
        /// Moves the head and both hand transforms to the world origin.
        /// </summary>
        public void ZeroOutDevices()
        {
            leftHand.position = Vector3.zero;
            rightHand.position = Vector3.zero;
            head.position = Vector3.zero;
        }

        bool isCoroutineExecuting = false;

        /// <summary>
        /// Allows one pending task at a time: a call made while another is waiting ends at once and
        /// its task is not run.
        /// </summary>
        private IEnumerator ExecuteAfterTime(float time, Action task)
        {
            if (isCoroutineExecuting)
                yield break;

            isCoroutineExecuting = true;

            yield return new WaitForSeconds(time);

            task();

            isCoroutineExecuting = false;
        }

    }
}
