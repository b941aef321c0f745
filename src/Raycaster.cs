/*
 * Drives one VR pointer. Each frame it casts a ray from the tracked device's OpenVR pose against
 * every eligible overlay, keeps the nearest hit, places a 3D cursor overlay at that point and
 * turns the hit UVs into canvas coordinates. Those coordinates feed three paths: a graphic raycast
 * for Unity canvases, a short physics ray that finds desktop coordinates for captured windows
 * (mouse or injected touch), and normalized UVs for web views. Click, grab and overlay-update
 * handlers are attached to static events and act on the hover, cursor and pointer state that the
 * latest Update left behind. In edit mode the same ray also grabs, pushes, drops and scales the
 * held overlay.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using uTouchInjection;
using uWindowCapture;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using Vuplex.WebView;
using XSOverlay;

public class Raycaster : MonoBehaviour
{
    #region vars
    /// <summary>
    /// Chooses which axis GetTriggerAxis reads. None and SimulationModeButton return 0, so trigger
    /// scaling in Scale can never begin for those choices.
    /// </summary>
    public MouseInputDevice.ActivationAxis ScaleAxis;
    
    /// <summary>
    /// Picks both the OpenVR device index used for the pose ray and haptics (see
    /// GetIdxFromSteamVRForDevice) and which events SubscribeToEvents attaches. Head gets the
    /// simulation-mode push and scale handlers, and every other value gets the UI press and release
    /// handlers.
    /// </summary>
    public DeviceIdxFetch DeviceIdx;

    /// <summary>
    /// DetermineIfActiveRaycaster makes this raycaster active only when this flag matches the
    /// current simulation-mode state.
    /// </summary>
    public bool IsActiveInSimulationMode;
    /// <summary>
    /// Start turns this into HapticDeviceNameString: Left gives "left", Right gives "right" and
    /// None gives an empty string. The string is passed to the curving check while an overlay is
    /// held.
    /// </summary>
    public HapticDevice HapticDeviceName;

    /// <summary>
    /// Pitch in degrees added around the device's right axis. It is applied to both the transform
    /// ray and the SteamVR pose ray, so cursor placement and intersection tests use the same tilt.
    /// </summary>
    public float RayRotationOffset;

    // THIS IS THE OVERLAY BEING HELD.
    public Unity_Overlay HeldOverlay;
    // THIS IS THE OVERLAY THAT IS BEING HOVERED OVER.
    public Unity_Overlay HoveringOverlay;
    /// <summary>
    /// The hovered overlay as of the last hover change. UpdateHoveringOverlay compares it with
    /// HoveringOverlay so that switch events, web view pointer clearing and touch release happen
    /// once per change instead of every frame.
    /// </summary>
    private Unity_Overlay CachedHoveringOverlay;

    // GENERAL CONVENIENCE METHOD TO HAVE A REFERENCE TO THE ROOT WINDOW OF THE OVERLAY UNITY IS RENDERING AN UI PIECE WITH.
    public GameObject HoveringWindow;
    /// <summary>
    /// Assigned from Overlay_Manager in Start, which overwrites any value set in the inspector.
    /// </summary>
    public MoveWindowToolbars WindowToolbarMover;

    public Vector3 RayPositionOffset = Vector3.zero;
    /// <summary>
    /// World-space point where the ray met the overlay, set in SetVisualCursorTransform. The global
    /// button audio object is moved here on UI presses and clicks.
    /// </summary>
    private Vector3 RayHitPoint = Vector3.zero;
    private string HapticDeviceNameString = "";

    /// <summary>
    /// Used only by HandleScrolling for captured windows: stick deflection × this × the ScrollSpeed
    /// setting gives wheel clicks per second.
    /// </summary>
    private int ScrollClicksPerSecond = 10; // 10 clicks per second, that seems to be a reasonable speed.
    private int PixelsPerScrollClick = 100; // The magnitude of the scroll

    /// <summary>
    /// Recomputed every frame by DetermineIfActiveRaycaster. While false, UpdateRaycaster hides the
    /// cursor and drops any hover.
    /// </summary>
    public bool IsActiveRaycaster = true;
    /// <summary>
    /// Seconds a keyboard key must stay pressed before Update raises the holding-button event.
    /// After that the event is raised every frame until release.
    /// </summary>
    private float HoldWaitTime = 0.35f;

    /// <summary>
    /// The prefab is instantiated twice in Start: once as the pointing cursor and once as the click
    /// ripple, which is drawn one sort order below the cursor.
    /// </summary>
    public GameObject VisualCursorElementPrefab;
    private GameObject VisualCursorElement;
    private Unity_Overlay VisualCursorElementOverlay;
    private GameObject VisualCursorElementClickAnimation;
    private Unity_Overlay VisualCursorElementClickAnimationOverlay;

    /// <summary>
    /// RectTransform made by CheckAndCreateCursorIfNeeded. It is reparented onto the hovered
    /// overlay's canvas and anchored at CursorUVFinal, and its transform is the origin of the
    /// desktop capture ray in GetDesktopCoordinate.
    /// </summary>
    public GameObject CursorCanvasElement;
    private RectTransform CursorRect;
    /// <summary>
    /// First RectTransform found under the hovered overlay root. Its sizeDelta is the coordinate
    /// space for cursor UVs, and its GraphicRaycasters fill PointerResult.
    /// </summary>
    private RectTransform CanvasRectForHoveringOverlay;

    /// <summary>
    /// Controller position and overlay width recorded when trigger scaling starts. Scale measures
    /// hand travel from ScaleStartPos and always scales relative to StartingWidth rather than
    /// accumulating.
    /// </summary>
    private Vector3 ScaleStartPos;
    private float StartingWidth;

    [SerializeField] private LayerMask RaycastLayerMask;
    /// <summary>
    /// Layer mask handed to UwcWindowTexture.RayCast, so only colliders on these layers yield
    /// desktop coordinates.
    /// </summary>
    [SerializeField] private LayerMask DesktopCursorCastMask;
    #endregion

    #region Pose Handling
    /// <summary>
    /// Previous and current ray direction built from the OpenVR device pose.
    /// CheckOverlayIntersection uses them for smoothing, separately from the transform-based ray
    /// further down.
    /// </summary>
    private Vector3 OldSteamVRRayVector = Vector3.zero;
    private Vector3 CurrentSteamVRRayVector = Vector3.zero;

    /// <summary>
    /// Previous and current ray origin from the OpenVR device pose, paired with the vectors above.
    /// </summary>
    private Vector3 OldSteamVRRayPosition = Vector3.zero;
    private Vector3 CurrentSteamVRRayPosition = Vector3.zero;

    // These two values are for desktop capture workarounds and for the smooth lerping vars.
    private Vector3 OldRayDirection = Vector3.zero;
    private Vector3 CurrentRayPosition = Vector3.zero;
    private Vector3 OldRayPosition = Vector3.zero;

    // This is the raw ray information before interpolation, this is actualy used for detecting where the controller really is pointing to.
    private Vector3 RawRayDirection = Vector3.zero;
    private Vector3 RawRayPosition = Vector3.zero;

    // The rotation offset here is used to correct the ray points being wrong for when it's picked up at interaction start.
    private Vector3 GrabbedOffset = Vector3.zero;
    private Quaternion GrabbedRotationOffset = Quaternion.identity;
    /// <summary>
    /// Overlay and hand rotations at the moment of grabbing. Grab passes both to
    /// WindowMovementManager every frame, so the window's rotation follows the hand's change since
    /// the grab.
    /// </summary>
    private Quaternion GrabbedRotation = Quaternion.identity;
    private Quaternion GrabbedHandRotation = Quaternion.identity;

    private float WindowSwitcherBaseGrabDistance = 1.33f;

    #endregion
    #region Interpolation

    /// <summary>
    /// Multiplies Time.deltaTime to form the lerp step toward the new ray. At 90 fps, 10 × 0.0111 ≈
    /// 0.11 of the remaining gap is covered per frame.
    /// </summary>
    [SerializeField] private float InterpolationSpeed = 10f;
    /// <summary>
    /// Per-frame ray change (direction distance plus position distance, averaged) at which
    /// smoothing fully yields to the raw ray. See DetermineInterpolationFactor.
    /// </summary>
    [SerializeField] private float InterpolationDistance = 0.01f;
    
    #endregion

    #region Booleans
    private bool Ray;
    /// <summary>
    /// Makes the hover haptic fire once per hovered button. It is re-armed when a different button
    /// is hovered or when the UI raycast hits nothing.
    /// </summary>
    private bool HoverHapticsTriggered;
    #endregion

    #region Sprites
    /// <summary>
    /// Default cursor texture, put back when a drop's shrink tween finishes with nothing held.
    /// </summary>
    [Header("Cursor")]
    [SerializeField] private Texture2D CursorIcon;

    /// <summary>
    /// Shown on the cursor while grabbing, and on the click ripple when a touch hold turns into a
    /// long press.
    /// </summary>
    [SerializeField] private Texture2D GrabIcon;
    [SerializeField] private Texture2D DropIcon;
    [SerializeField] private Texture2D ClickSprite;
    #endregion

    #region Handlers
    private WindowSettingsManager ActiveWindowSettingsHandler;
    /// <summary>
    /// Found in Start. Update does nothing until it reports SteamVR as connected, and its pose
    /// handler supplies the head and hand device indices.
    /// </summary>
    private Unity_SteamVR_Handler SteamVRHandler;
    #endregion

    #region Vectors & Rectangular Data
    /// <summary>
    /// Cursor position in canvas units before orientation correction, with y taken as height −
    /// v·height from the intersection UV.
    /// </summary>
    private Vector2 CursorUV;
    
    /// <summary>
    /// Cursor position divided by the canvas size, 0 to 1 per axis. Web view clicks, touches,
    /// pointer moves and scrolling use it, as does the collision texture lookup.
    /// </summary>
    [SerializeField] private Vector2 CursorUVNormalized;
    /// <summary>
    /// Cursor position in canvas units after flip and rotation correction. It becomes the canvas
    /// cursor's anchored position and, scaled, the UI pointer event position.
    /// </summary>
    [SerializeField] private Vector2 CursorUVFinal;

    private float CasterDistance;
    private Vector3 VisCursorPosition = Vector3.zero;
    #endregion

    #region SteamVR OpenVR Poses
    /// <summary>
    /// One pose slot per possible OpenVR tracked device. It is refilled every frame and indexed by
    /// the index from GetIdxFromSteamVRForDevice.
    /// </summary>
    TrackedDevicePose_t[] DevicePose = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
    #endregion

    #region Raycasting
    /// <summary>
    /// Intersection with the nearest overlay from the most recent hit. It is only written on a hit,
    /// so after a miss it still holds the last hit's distance and UVs. Grab reads its distance and
    /// UpdateCursor its UVs.
    /// </summary>
    public VROverlayIntersectionResults_t FinalSteamVRRaycastResults;
    /// <summary>
    /// Scratch result that each overlay's intersection is written into before it is compared with
    /// the nearest one so far.
    /// </summary>
    private VROverlayIntersectionResults_t TemporarySteamVRRaycastResults;
    #endregion

    #region PointerHandling

    /// <summary>
    /// Fractional wheel clicks carried between frames, so a small stick deflection still produces
    /// clicks at a steady rate.
    /// </summary>
    private float _tickAccumulator;

    /// <summary>
    /// Desktop touch state. It goes from ReleaseOrInactive to Hover while hovering in FakeTouch
    /// mode, and to Touch on a press; ReleasePointer always sets it back to ReleaseOrInactive.
    /// </summary>
    [SerializeField] private TouchInputState TouchState = TouchInputState.ReleaseOrInactive;

    /// <summary>
    /// Desktop point recorded when a touch hold starts. While the hold lasts, the OS cursor and the
    /// touch pointer stay pinned here unless the pointer moves 50 px away.
    /// </summary>
    private Vector2 CachedTouchPosition = Vector2.zero;
    /// <summary>
    /// Desktop coordinates from the last capture ray that hit. A miss leaves the previous value in
    /// place.
    /// </summary>
    private Vector2 DesktopCoordinates;

    #region Cursor Canvas States
    /// <summary>
    /// The XEventSystem on this object. It backs PointerEventData and holds the currently selected
    /// UI object.
    /// </summary>
    private EventSystem PointerEventSystem;
    /// <summary>
    /// Created lazily in GetCursorInformation, then reused for every press, drag and click.
    /// Handlers that run before the first hover find it null.
    /// </summary>
    private PointerEventData PointerData;
    /// <summary>
    /// Replaced by a new list in every GetCursorInformation and cleared when hover ends. It stays
    /// null until the first hovered canvas, which is why its users check for null.
    /// </summary>
    private List<RaycastResult> PointerResult;
    [SerializeField] private GameObject HoverObject;
    private GameObject OldHoverObject;
    /// <summary>
    /// Looked up by name in Start and moved to the ray hit point before UI presses and clicks.
    /// </summary>
    private GameObject ButtonAudioGameobject;
    #endregion

    #region Cursor Management

    #region Cursor Animations
    #region Tween Containers
    /// <summary>
    /// Kept so the grab and drop scale tweens can kill the running one first; otherwise two tweens
    /// would write the cursor scale at the same time.
    /// </summary>
    private Tween CursorGrabTween;
    #endregion
    #endregion
    #endregion

    #region Window and Overlay Management
    /// <summary>
    /// Set by GrabDropOverlay. In edit mode it picks whether Grab or Drop runs each frame.
    /// </summary>
    private bool GrabbingOverlay;


    #region UI Handling

    /// <summary>
    /// Per-press lists of interactive components found under the pointer by OnGuiPressDown. All of
    /// them are cleared at the start of each press.
    /// </summary>
    private List<Slider> ResultSliders = new List<Slider>();
    private List<Scrollbar> ResultScrollbars = new List<Scrollbar>();
    private List<ScrollRect> ResultScrollRects = new List<ScrollRect>();
    private List<TMP_Dropdown> ResultDropdowns = new List<TMP_Dropdown>();
    private List<GameObject> ResultDropDownSelection = new List<GameObject>();
    /// <summary>
    /// ScrollRect pressed while no slider was hit. DoUIDragHandling turns it into a drag once the
    /// cursor has moved 1.5 cm.
    /// </summary>
    private ScrollRect DraggingScrollRect;
    /// <summary>
    /// Set when a press starts a slider drag. It keeps the ScrollRect drag from also starting.
    /// </summary>
    private bool IsDraggingSlider;
    /// <summary>
    /// World position of the cursor at press time, used as the reference for the 1.5 cm drag
    /// threshold.
    /// </summary>
    private Vector3 StartInteractWithScrollRectPos;
    /// <summary>
    /// Once a press has become a drag scroll, OnGuiPressUp skips the click events, so scrolling a
    /// list does not also click the item under it.
    /// </summary>
    private bool IsDragScrolling;
    /// <summary>
    /// Dropdown option hit by the press. On release the click goes to this option instead of to
    /// each hit object.
    /// </summary>
    private GameObject DropdownSelectedOption;

    #endregion

    #region Touch Input Handling

    /// <summary>
    /// True between a web view touch Start and its End. While it is true,
    /// DoWebViewTouchDragHandling sends a Move every frame.
    /// </summary>
    private bool IsWebViewTouchEventDown;
    /// <summary>
    /// Gates mouse clicks in HandleClicksForDesktopWindows. In this class it is only cleared, in
    /// OnDesktopCursor, when this raycaster is not the primary cursor device.
    /// </summary>
    public bool CanClickDesktopCursor;
    /// <summary>
    /// True from a desktop touch hold press until release, or until the pointer drifts 50 px and
    /// the hold becomes a drag.
    /// </summary>
    private bool HoldingTouch;
    /// <summary>
    /// Set when a held touch drifts 50 px from where it began. It suppresses the release haptic and
    /// is cleared on release or when hovering resumes.
    /// </summary>
    private bool DraggingTouch;
    /// <summary>
    /// Asks PointerHoverAndStateManagement to record the next desktop coordinate as
    /// CachedTouchPosition.
    /// </summary>
    private bool ShouldCacheCurrentTouchPosition;

    #endregion

    #endregion

    #region Pointer Flags

    /// <summary>
    /// True while a MouseRelease coroutine is waiting, so the every-frame ResetCursorStates does
    /// not start more of them.
    /// </summary>
    private bool TimerForMouseReleaseActive;

    /// <summary>
    /// Which mouse buttons this raycaster pressed and has not yet released. Starting a scale and
    /// MouseRelease use these flags to send the matching button-up events.
    /// </summary>
    private bool HadMouseInputDown;
    private bool HadMouseRightInputDown;
    private bool HadMouseMiddleInputDown;

    /// <summary>
    /// Injected touch pointer from uTouchInjection's Manager, obtained by GetPointer and given back
    /// by ReleasePointer.
    /// </summary>
    private Pointer pointer;

    #endregion
    #endregion

    #region HUD
    /// <summary>
    /// Looked up by name. The canvas cursor is parented here whenever no overlay is hovered.
    /// </summary>
    private GameObject DefaultCanvas;
    #endregion

    #region UI Input Handler
    /// <summary>
    /// Replaced in Start by the MouseInputDevice on this object. It supplies the input source,
    /// trigger, push/pull and scroll axes, and the grace and freeze periods.
    /// </summary>
    [SerializeField] private MouseInputDevice InputDevice;
    #endregion

    #region Tooltip Drawer

    private TooltipContentHolder TooltipContent;

    [SerializeField] private Tooltip _Tooltip;

    #endregion

    #region Controller Button Configuration Lists
    [SerializeField] private ControllerButtonsList Index_ButtonHelpList;
    [SerializeField] private ControllerButtonsList Ocu_ButtonHelpList;
    [SerializeField] private ControllerButtonsList Vive_ButtonHelpList;
    #endregion

    ControllerButtonsList ButtonHelpList;

    #region Controller Buttons

    /// <summary>
    /// Keyboard key hold tracking: OnGuiPressDown starts it, Update adds elapsed time, and
    /// OnGuiPressUp ends it and raises the not-holding event.
    /// </summary>
    private bool IsHoldingButton = false;
    private float CurrentHoldTime = 0f;
    private GameObject HeldButton;
    /// <summary>
    /// Transform ray direction pitched by RayRotationOffset. The previous frame's value moves to
    /// OldRayDirection.
    /// </summary>
    private Vector3 CurrentRayDirection = Vector3.zero;
    private bool HoveringAboveWebElement;

    /// <summary>
    /// Distance along the ray at which the held overlay is kept. The push/pull axis changes it, and
    /// it is clamped to 0.01–5 m.
    /// </summary>
    private float GrabbedDistance;

    private Unity_Overlay.OverlayTrackedDevice CachedTrackedDevice;


    // Interpolation State
    [SerializeField] private float InterpolationFactor = 0f;

    #endregion

    #region Enumeration
    public enum HapticDevice
    {
        None,
        Left,
        Right
    }

    /// <summary>
    /// GetIdxFromSteamVRForDevice maps only None, LeftHand, RightHand and Head; trackers and
    /// lighthouses fall through to index 0.
    /// </summary>
    public enum DeviceIdxFetch
    {
        None,
        LeftHand,
        RightHand,
        Head,
        Tracker0,
        Tracker1,
        Tracker2,
        Lighthouse0,
        Lighthouse1
    }
    #endregion


    /// <summary>
    /// Whether the locked-overlay red tint is applied, so UpdateHoveringOverlay sets and clears it
    /// once per change instead of every frame.
    /// </summary>
    private bool CursorLocked;
    /// <summary>
    /// True while the ripple shows a hold. AnimateCursorClick then leaves the ripple where the hold
    /// began, and the long-press coroutine escalates only if this is still set.
    /// </summary>
    private bool isAnimateHoldingCursor;

    #region Unity Functions

    // Use this for initialization
    void Start()
    {
        #region Vital Components
        {
            // Update reads this handler's connection flag without a null check, so a
            // Unity_SteamVR_Handler must be in the scene.
            SteamVRHandler = (Unity_SteamVR_Handler)FindObjectOfType(typeof(Unity_SteamVR_Handler));
            InputDevice = GetComponent<MouseInputDevice>();
            WindowToolbarMover = Overlay_Manager.Instance.WindowToolbarMover;
            TooltipContent = GetComponent<TooltipContentHolder>();
            // Both scene objects are found by name, so they must exist under exactly these names.
            DefaultCanvas = GameObject.Find("DefaultCursorCanvas");
            ButtonAudioGameobject = GameObject.Find("ButtonGlobalAudio");
        }
        #endregion

        #region Visual Cursor Creation
        // The cursor is its own overlay whose name and key come from this object's name, giving
        // each raycaster a distinct key. For example, an object named "RightHand" gets the key
        // "raycaster.righthand.visualcursor".
        VisualCursorElement = Instantiate(VisualCursorElementPrefab);
        VisualCursorElement.name = $"Raycaster.{gameObject.name}." + "VisualCursor";
        VisualCursorElementOverlay = VisualCursorElement.GetComponent<Unity_Overlay>();

        VisualCursorElementOverlay.overlayName = VisualCursorElement.name;
        VisualCursorElementOverlay.overlayKey = VisualCursorElement.name.ToLower();

        // When the prefab has a relative manipulator, it is pointed at the HMD object.
        UI_RelativeTransformManipulator RelativeManip = VisualCursorElementOverlay.GetComponent<UI_RelativeTransformManipulator>();
        if(RelativeManip != null)
        {
            RelativeManip._RelativeTarget = Overlay_Manager.svr.hmdObject;
        }
        #endregion

        #region Visual Cursor Click Sprite Creation
        // The ripple is a second instance of the same prefab, set up with its own name and key in
        // the same way.
        VisualCursorElementClickAnimation = Instantiate(VisualCursorElementPrefab);
        VisualCursorElementClickAnimation.name = $"Raycaster.{gameObject.name}." + "VisualCursor_ClickSprite";
        VisualCursorElementClickAnimationOverlay = VisualCursorElementClickAnimation.GetComponent<Unity_Overlay>();

        VisualCursorElementClickAnimationOverlay.overlayTexture = ClickSprite;
        // The ripple starts invisible. The click and hold animations tween its opacity up and back
        // down.
        VisualCursorElementClickAnimationOverlay.opacity = 0;
        // Drawn one sort order below the cursor, so the cursor stays on top of its own ripple.
        VisualCursorElementClickAnimationOverlay.SortOrder--;

        VisualCursorElementClickAnimationOverlay.overlayName = VisualCursorElementClickAnimation.name;
        VisualCursorElementClickAnimationOverlay.overlayKey = VisualCursorElementClickAnimation.name.ToLower();

        VisualCursorElementClickAnimationOverlay.gameObject.SetActive(true);
        // The ripple's relative manipulator is disabled; its position is instead copied from the
        // cursor by the click and hold animations.
        VisualCursorElementClickAnimationOverlay.GetComponent<UI_RelativeTransformManipulator>().enabled = false;
        #endregion

        // Haptics initialization
        HapticDeviceNameString = HapticDeviceName == HapticDevice.Left ? "left" : "right";
        // Two steps: the first gives "left" for Left and "right" for anything else, then None
        // overrides the result to an empty string.
        HapticDeviceNameString = HapticDeviceName == HapticDevice.None ? "" : HapticDeviceNameString;

        // Initialize the Cursor Canvas's event system that's responsible for event handling.
        PointerEventSystem = GetComponent<XEventSystem>();

        SubscribeToEvents();
        // Runs the ripple once without haptics. Opacity and width both tween to 0, which leaves
        // the ripple in its idle, invisible state.
        AnimateCursorClick(false);
    }

    // Start subscribes the first time; a pointer enabled again after OnDisable subscribes anew.
    private void OnEnable()
    {
        if (VisualCursorElement != null)
        {
            SubscribeToEvents();
        }
    }

    private void OnDisable()
    {
        // Static events would otherwise keep calling a disabled raycaster. OnEnable attaches them
        // again.
        UnsubscribeFromEvents();
    }

    private void Update()
    {
        // Nothing runs until the input device is present and SteamVR is connected. The order is:
        // activity decision, ray and hover update, canvas cursor check, UI drag, web touch move,
        // then the key hold timer.
        if (InputDevice != null && SteamVRHandler.isSteamVRConnected)
        {
            DetermineIfActiveRaycaster();
            UpdateRaycaster();

            // Runs after UpdateRaycaster, so on the very first frame the cursor update may find no
            // canvas element. SetCursorParentAndPosition simply skips in that case.
            CheckAndCreateCursorIfNeeded();
            DoUIDragHandling();

            DoWebViewTouchDragHandling();

            // Once HoldWaitTime has passed, the holding event is raised every frame until
            // OnGuiPressUp clears IsHoldingButton.
            if(IsHoldingButton)
            {
                CurrentHoldTime += Time.deltaTime;
                if (CurrentHoldTime > HoldWaitTime)
                {
                    XSOEventSystem.Current.EventHoldingButton(HeldButton, true);
                }
            }
        }
    }

    #region Vuplex Direct Input Passing
    private void DoWebViewTouchDragHandling()
    {
        // Losing the hovered web view clears the touch-down flag, so coming back to the view does
        // not resume Move events for a touch that never ended there.
        if(HoveringOverlay == null)
        {
            IsWebViewTouchEventDown = false;
            return;
        }

        if(HoveringOverlay.WebViewHandler == null)
        {
            IsWebViewTouchEventDown = false;
            return;
        }

        var _WebView = HoveringOverlay.WebViewHandler.WebView as IWithTouch;

        // While a touch is down, each frame sends a Move to the current normalized UV with the
        // same touch id (1) as the Start.
        if (IsWebViewTouchEventDown && (HoveringOverlay != null))
        {
            _WebView.SendTouchEvent(new TouchEvent { TouchID = 1, Point = CursorUVNormalized, Type = TouchEventType.Move });
        }
    }
    #endregion
    #endregion

    #region Cursor Management
    private void CheckAndCreateCursorIfNeeded()    // Makes sure that a canvas is present so that we can effectively test the GUI Raycast prediction.
    {
        // Created at most once. The zero anchors make anchoredPosition measured from the parent
        // rect's lower-left corner, which is how CursorUVFinal is applied later.
        if (CursorCanvasElement == null)
        {
            CursorCanvasElement = new GameObject($"Raycaster_{gameObject.name}_CanvasCursor", typeof(RectTransform));
            CursorCanvasElement.AddComponent<CursorObject>();
            CursorRect = CursorCanvasElement.GetComponent<RectTransform>();
            CursorCanvasElement.transform.SetParent(DefaultCanvas.transform);
            CursorRect.anchoredPosition = Vector3.zero;
            CursorRect.anchorMax = Vector2.zero;
            CursorRect.anchorMin = Vector2.zero;
        }
    }

    private void DetermineIfActiveRaycaster()
    {
        // Together the four checks amount to IsActiveRaycaster = (IsActiveInSimulationMode ==
        // IsSimulationMode). A simulation-only pointer is live only in simulation mode, and a
        // controller pointer only outside it.
        bool IsSimulationMode = XInputManager.Instance.IsSimulationMode;

        if (IsActiveInSimulationMode & IsSimulationMode)
        {
            IsActiveRaycaster = true;
        }

        if(IsActiveInSimulationMode && !IsSimulationMode)
        {
            IsActiveRaycaster = false;
        }

        if(!IsActiveInSimulationMode && IsSimulationMode) {
            IsActiveRaycaster = false;
        }

        if(!IsActiveInSimulationMode && !IsSimulationMode) {
            IsActiveRaycaster = true;
        }
    }

    #region Raycast Logic
    uint CachedIndex;
    /// <summary>
    /// Per frame: build the transform ray, compute the smoothing factor, smooth if needed, search
    /// OpenVR overlays, update the UI cursor, run edit-mode grab, drop and scale, then do hover
    /// bookkeeping. All of it is skipped when the overlay manager turns raycasts off.
    /// </summary>
    private void UpdateRaycaster()
    {
        if(IsActiveRaycaster)
        {
            if(Overlay_Manager.Instance.ShouldDoRaycasts)
            {
                // Last frame's ray is saved before the new one is read, so
                // DetermineInterpolationFactor and the lerps compare consecutive frames.
                OldRayDirection = CurrentRayDirection;
                OldRayPosition = CurrentRayPosition;

                // Forward vector pitched by RayRotationOffset degrees around this object's right
                // axis.
                CurrentRayDirection = Quaternion.AngleAxis(RayRotationOffset, transform.right) * transform.forward;
                CurrentRayPosition = transform.position;
                DetermineInterpolationFactor();

                // Raw copies are taken before smoothing. Grab uses the raw ray so a held window
                // tracks the real controller without the damping lag.
                RawRayDirection = CurrentRayDirection;
                RawRayPosition = CurrentRayPosition;

                // We're gonna apply the interpolation here, for whatever desktop capture jitters we have.

                if(HoveringOverlay != null)
                {
                    // HoveringOverlay still refers to last frame's hover here, so smoothing
                    // depends on the overlay hovered in the previous frame.
                    if(HoveringOverlay.UseCursorSmoothing)
                    {
                        // The first lerps move part of the way from last frame toward the new ray.
                        // The second lerps blend back toward the raw ray by InterpolationFactor,
                        // so fast motion (factor 1) uses the raw ray and small jitter (factor near
                        // 0) stays damped.
                        Vector3 NewDirection = Vector3.Lerp(OldRayDirection, CurrentRayDirection, Time.deltaTime * InterpolationSpeed);
                        Vector3 NewPosition = Vector3.Lerp(OldRayPosition, CurrentRayPosition, Time.deltaTime * InterpolationSpeed);

                        CurrentRayDirection = Vector3.Lerp(NewDirection, CurrentRayDirection, InterpolationFactor);
                        CurrentRayPosition = Vector3.Lerp(NewPosition, CurrentRayPosition, InterpolationFactor);
                    }
                }

                bool ovrRayHit = false;
                // Sets HoveringOverlay and, on a hit, FinalSteamVRRaycastResults. Everything after
                // this line in the frame reads those values.
                SearchForOverlays(ref FinalSteamVRRaycastResults, ref ovrRayHit);

                UpdateCursor();
                
                // In edit mode Grab or Drop runs every frame. Grab keeps moving the held overlay,
                // and Drop does nothing unless something is held.
                if(Overlay_Manager.Instance.editMode)
                {
                    if(GrabbingOverlay)
                    {
                        Grab();
                    }
                    else
                    {
                        Drop();
                    }

                    // Runs after Grab, so trigger scaling applies to the overlay picked up in this
                    // same frame.
                    Scale();
                }

                if(HoveringOverlay != null)
                {
                    UpdateHoveringOverlay();
                }
            }
        }
        else
        {
            // Inactive branch: the cursor is hidden every frame, and the lock tint flag is reset
            // so it is reapplied on return.
            VisualCursorElement.SetActive(false);
            CursorLocked = false;

            // A pointer switched off leaves what it hovered, as one whose ray hits nothing does.
            if (HoveringOverlay != null)
            {
                XSOEventSystem.Current.EventSwitchHoveringOverlay(this, null);
                HoveringOverlay = null;
                CachedHoveringOverlay = null;
                ResetCursorStates();
            }
        }
    }

    private void SearchForOverlays(ref VROverlayIntersectionResults_t ovrIntersectionResults, ref bool ovrRayHit)
    {
        if (OVR_Pose_Handler.instance != null)
        {
            // A raw, uncalibrated tracking space is replaced by standing space for the pose query.
            // The intersection parameters still use the handler's space as is.
            var _thisTrackingSpace = OVR_Pose_Handler.instance.trackingSpace == ETrackingUniverseOrigin.TrackingUniverseRawAndUncalibrated ?
                ETrackingUniverseOrigin.TrackingUniverseStanding :
                OVR_Pose_Handler.instance.trackingSpace;

            // Zero seconds of prediction are requested, giving the current pose of every device.
            OpenVR.System.GetDeviceToAbsoluteTrackingPose(_thisTrackingSpace, 0, DevicePose);

            
            // The hit test uses the OpenVR pose of this raycaster's device, not this transform.
            // The transform ray only positions the cursor and drives grabbing.
            ovrRayHit = CheckOverlayIntersection(GetIdxFromSteamVRForDevice(), DevicePose, ref ovrIntersectionResults);

            if (ovrRayHit)
            {
                if(HoveringOverlay != null)
                {
                    // HoveringWindow follows the hovered overlay's root object on every hit.
                    HoveringWindow = HoveringOverlay.overlayRootObject;
                }

                // The cursor is placed on the smoothed transform ray at the OpenVR hit distance,
                // then made visible.
                SetVisualCursorTransform(ovrIntersectionResults);
                VisualCursorElement.SetActive(true);
            }
            else
            {
                // The switch-to-null event fires only once, on the frame the pointer leaves an
                // overlay, also one destroyed under it (which compares equal to null).
                if(!ReferenceEquals(CachedHoveringOverlay, null))
                {
                    XSOEventSystem.Current.EventSwitchHoveringOverlay(this, null);
                }

                // Disable already created events because the pointer has traveled off of the window.
                ClearMouseCursorPositionOnWebViews();

                // Set all these three GameObjects to NULL in order to signify to the handlers that nothing is actively being hovered.
                HoveringOverlay = null;
                HoveringWindow = null;
                CachedHoveringOverlay = null;

                // Clearing the selection removes any highlight left on a UI element after the
                // pointer leaves.
                PointerEventSystem.SetSelectedGameObject(null);

                // While an overlay is held, the cursor stays visible and follows the ray even off
                // every overlay, using the distance from the last hit.
                if (HeldOverlay == null)
                {
                    VisualCursorElement.SetActive(false);
                }
                else
                {
                    SetVisualCursorTransform(ovrIntersectionResults);
                }

                // The cleared list leaves the next press and release handlers with no UI targets.
                if (PointerResult != null)
                {
                    PointerResult.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Decides the cursor's opacity for the hovered overlay. Non-web overlays get full opacity
    /// unless locked, where the lock fade in UpdateHoveringOverlay controls it. Web views hide the
    /// cursor wherever their collision texture is transparent.
    /// </summary>
    private void DetermineCursorVisibility()
    {
        if (HoveringOverlay == null)
        {
            return;
        }


        if (HoveringOverlay.WebViewHandler == null)
        {
            if(!HoveringOverlay.IsLocked)
            {
                VisualCursorElementOverlay.opacity = 1;
            }
        }
        else
        {
            if (HoveringOverlay.OverlayWebView != null)
            {
                // The collision texture is built on first use.
                if (HoveringOverlay.OverlayWebView.collisionTexture == null)
                {
                    HoveringOverlay.OverlayWebView.UpdateCollisionTexture(HoveringOverlay.OverlayWebView);
                }

                // Normalized UV is scaled to texture pixels, with y mirrored as 1 − y. For
                // example, UV (0.5, 0.25) on a 200×100 texture samples pixel (100, 75).
                var col_x = Mathf.RoundToInt(CursorUVNormalized.x * HoveringOverlay.OverlayWebView.collisionTexture.width);
                var col_y = Mathf.RoundToInt((1 - CursorUVNormalized.y) * HoveringOverlay.OverlayWebView.collisionTexture.height);

                // Alpha at or below 0.01 counts as empty, so the cursor hides over transparent
                // parts of the page.
                if (HoveringOverlay.OverlayWebView.collisionTexture.GetPixel(col_x, col_y).a <= 0.01f)
                {
                    VisualCursorElementOverlay.opacity = 0;
                }
                else
                {
                    VisualCursorElementOverlay.opacity = 1;
                }
            }
        }
    }

    /// <summary>
    /// Puts the cursor on the smoothed ray at the hit distance and turns it to face along the line
    /// from the head. The ripple only gets the rotation, because its position is set by the click
    /// and hold animations.
    /// </summary>
    private void SetVisualCursorTransform(VROverlayIntersectionResults_t rayHitResults)
    {
        Vector3 rotatedRayPos = CurrentRayPosition + CurrentRayDirection * rayHitResults.fDistance;
        RayHitPoint = rotatedRayPos;
        VisualCursorElement.transform.position = rotatedRayPos;
        VisualCursorElement.transform.rotation = Quaternion.LookRotation(VisualCursorElement.transform.position - Overlay_Manager.Instance.head.position);

        // LookRotation of the head-to-ripple vector, so the ripple stays facing the viewer
        // wherever it was left.
        VisualCursorElementClickAnimation.transform.rotation = Quaternion.LookRotation(VisualCursorElementClickAnimation.transform.position - Overlay_Manager.Instance.head.position);
        DetermineCursorVisibility();
    }

    #region Input Execution
    /// <summary>
    /// Works in two phases. The first eligible frame records the grab (distance, offset, rotations)
    /// and marks the overlay held. Every frame after that moves the held overlay along the ray,
    /// adjusted by the push/pull axis.
    /// </summary>
    private void Grab()
    {
        // Grabs the window in such a way that no matter how close it is, it will snap to the correct elevated offset which is the intersection distance.
        if (HoveringOverlay != null && HeldOverlay == null && !HoveringOverlay.IsHeld && HoveringOverlay.isMoveable && !HoveringOverlay.IsFacingAwayFromHand && !HoveringOverlay.IsWindowInteractionLocked)
        {
            HeldOverlay = HoveringOverlay;

            if (!HeldOverlay.IsHeld)
            {
                if(HeldOverlay.IsAttachedToDevice)
                {
                    // Device-attached overlays are moved through their world-space impostor.
                    // Without an impostor, the method returns here.
                    if(HeldOverlay.WorldSpaceSceneImpostor == null)
                    {
                        return;
                    }
                }

                // The overlay keeps its offset from the point the ray hit rather than snapping its
                // centre onto the ray. For example, a hit at (0, 1, 2) on an overlay centred at
                // (0.3, 1.2, 2) stores the offset (0.3, 0.2, 0).
                GrabbedDistance = FinalSteamVRRaycastResults.fDistance;

                Vector3 GrabPoint = RawRayPosition + (RawRayDirection * GrabbedDistance);
                Transform GrabbedTransform = HeldOverlay.IsAttachedToDevice ? HeldOverlay.WorldSpaceSceneImpostor.transform : HeldOverlay.transform;

                GrabbedRotationOffset = Quaternion.Inverse(GrabbedTransform.localRotation);
                // Offset is overlay position minus grab point, so adding it back to the ray point
                // later restores the original placement.
                GrabbedOffset = new Vector3(GrabbedTransform.position.x - GrabPoint.x, GrabbedTransform.position.y - GrabPoint.y, GrabbedTransform.position.z - GrabPoint.z);

                GrabbedRotation = GrabbedTransform.rotation;
                GrabbedHandRotation = transform.rotation; // This is used in the WindowMovementManager.cs class for the rolling rotation behavior.

                // Grabbing at a hit distance over 6 m unlocks an achievement and logs it.
                if(FinalSteamVRRaycastResults.fDistance > 6f)
                {
                    AchievementHandler.Instance.UnlockBrokenBoundsAchievement();
                    XSTools.log("Unlocked broken bounds achievement.");
                }

                // Marking the overlay held makes the eligibility check reject it for any other
                // raycaster.
                HeldOverlay.IsHeld = true;
            }
            
            SetCursorGrabIcon();

            XSOEventSystem.Current.EventGrabbedInteractedOverlay();
            XSOEventSystem.Current.EventGrabbedOrDroppedOverlay(HeldOverlay, DeviceIdx, true);
        }


        // Push/pull deflection times PushSpeed is added to the grab distance each frame. The
        // change is per frame and not scaled by deltaTime.
        float dir = InputDevice.PushPull.axis.y * XSettingsManager.Instance.Settings.PushSpeed;
        if (HeldOverlay != null)
        {
            // A switcher grab moves the overlay to 0.1 m from the controller with no offset.
            // Scaleable ones also tween their width to 0.4 m over 0.5 s.
            if (HeldOverlay.IsSwitcherGrab && HeldOverlay.IsSwitcherGrabFlag)
            {
                HeldOverlay.IsSwitcherGrab = false;
                GrabbedDistance = 0.1f;
                GrabbedOffset = Vector3.zero;

                if(HeldOverlay.IsSwitcherScaleable)
                {
                    DOTween.To(() => HeldOverlay.widthInMeters, x => HeldOverlay.widthInMeters = x, 0.4f, 0.5f).SetEase(Ease.OutQuint).OnComplete(() =>
                    {
                        HeldOverlay.IsSwitcherGrab = false;
                    });
                }
            }

            // Movement pauses while the overlay is being scaled or a switcher grab is still
            // flagged.
            if (!HeldOverlay.IsBeingScaled && !HeldOverlay.IsSwitcherGrab)
            {
                // For example, a distance of 4.98 plus a push of 0.05 clamps to 5.0, and pulling
                // below 0.01 stops at 0.01.
                GrabbedDistance = Mathf.Clamp(GrabbedDistance + dir, 0.01f, 5f);

                Vector3 grabbedPos = RawRayPosition + (RawRayDirection * GrabbedDistance) + GrabbedOffset;

                float dist = Vector3.Distance(transform.position, HeldOverlay.transform.position);

                // Aim-at-target applies only to free overlays, only with the setting on, and only
                // when the overlay centre is more than 15 cm from the controller.
                bool aimAtTarget = !HeldOverlay.IsAttachedToDevice && XSettingsManager.Instance.Settings.AimAtTarget && dist > 0.15f;
                
                if(!HeldOverlay.IsAttachedToDevice)
                {
                    // Slerp with deltaTime × PositionDampening moves that fraction of the
                    // remaining gap each frame, so a higher dampening value follows the ray more
                    // tightly.
                    HeldOverlay.transform.position = Vector3.Slerp(HeldOverlay.transform.position, grabbedPos, Time.deltaTime * XSettingsManager.Instance.Settings.PositionDampening);

                    WindowMovementManager.HandleWindowRollAndRotation(transform, RawRayPosition, transform.rotation, GrabbedRotation, GrabbedHandRotation, HeldOverlay.transform, HeldOverlay, aimAtTarget);
                }
                else
                {
                    if(HeldOverlay.WorldSpaceSceneImpostor == null)
                    {
                        return;
                    }

                    // The impostor moves in world space. The overlay then takes the impostor's
                    // local position and rotation, which are its pose relative to the impostor's
                    // parent.
                    HeldOverlay.WorldSpaceSceneImpostor.transform.position = Vector3.Slerp(HeldOverlay.WorldSpaceSceneImpostor.transform.position, grabbedPos, Time.deltaTime * XSettingsManager.Instance.Settings.PositionDampening);
                    HeldOverlay.transform.position = HeldOverlay.WorldSpaceSceneImpostor.transform.localPosition;

                    WindowMovementManager.HandleWindowRollAndRotation(transform, RawRayPosition, transform.rotation, GrabbedRotation, GrabbedHandRotation, HeldOverlay.WorldSpaceSceneImpostor.transform, HeldOverlay, aimAtTarget);
                    HeldOverlay.transform.rotation = HeldOverlay.WorldSpaceSceneImpostor.transform.localRotation;
                }

                // The curving decision is made again after every movement step.
                WindowMovementManager.DetermineIfOverlayShouldBeCurved(HapticDeviceNameString, HeldOverlay, aimAtTarget);
            }
        }
    }

    /// <summary>
    /// Undoes a grab: clears the grab state, ends any scaling and resets its joystick, keeps wrist
    /// overlays near their anchor, starts the drop icon animation and raises the dropped event. It
    /// runs every edit-mode frame without a grab but does nothing when nothing is held.
    /// </summary>
    private void Drop()
    {
        if(HeldOverlay != null)
        {
            if(HeldOverlay.IsHeld)
            {
                GrabbedDistance = 0;
                GrabbedOffset = Vector3.zero;
                
                GrabbedRotation = Quaternion.identity;

                HeldOverlay.IsHeld = false;
            }

            if(HeldOverlay.IsBeingScaled)
            {
                HeldOverlay.IsBeingScaled = false;
                VirtualJoystickHandler.Instance.ResetJoystick(GetIdxFromSteamVRForDevice());
            }

            if(HeldOverlay.IsWristOverlay)
            {
                // The wrist anchor defaults to the left point and switches to the right point for
                // a left-dominant user, so the anchor is on the other hand from the dominant one.
                Transform RelativeTrans = XSettingsManager.Instance.WristDefaultPointLeft;

                if(XSettingsManager.Instance.Settings.DominantHand == Handedness.Left)
                {
                    RelativeTrans = XSettingsManager.Instance.WristDefaultPointRight;
                }

                Vector3 PositionOffset = HeldOverlay.transform.position - RelativeTrans.position;

                // Wrist overlays stay within 7.5 cm of their anchor. For example, one dropped 0.2
                // m away is pulled to 0.075 m from the anchor along the same direction.
                if (Vector3.Distance(HeldOverlay.transform.position, RelativeTrans.position) > 0.075f)
                {
                    HeldOverlay.transform.position = RelativeTrans.transform.position + (PositionOffset.normalized * 0.075f);
                    HeldOverlay.WorldSpaceSceneImpostor.transform.localPosition = HeldOverlay.transform.position;
                }
            }

            SetCursorDropIcon();

            XSOEventSystem.Current.EventGrabbedOrDroppedOverlay(HeldOverlay, DeviceIdx, false);
            HeldOverlay = null;
        }
    }

    /// <summary>
    /// Swaps in the grab texture, forces the overlay to pick it up, then tweens the cursor's
    /// relative scale to 0.03 over 0.3 s with an overshoot ease.
    /// </summary>
    private void SetCursorGrabIcon()
    {
        VisualCursorElementOverlay.overlayTexture = GrabIcon;
        VisualCursorElementOverlay.ForceUpdateLatestTextureResult();
        UI_RelativeTransformManipulator uiManip = VisualCursorElementOverlay.GetComponent<UI_RelativeTransformManipulator>();

        if(CursorGrabTween != null)
        {
            // Killed without completing, so the new tween starts from whatever scale the cursor
            // has right now.
            TweenExtensions.Kill(CursorGrabTween, false);
        }
        CursorGrabTween = DOTween.To(() => uiManip._RelativeScale, x => uiManip._RelativeScale = x, 0.03f, 0.3f).SetEase(Ease.OutBack);
    }

    private void SetCursorDropIcon()
    {
        VisualCursorElementOverlay.overlayTexture = DropIcon;
        VisualCursorElementOverlay.ForceUpdateLatestTextureResult();
        UI_RelativeTransformManipulator uiManip = VisualCursorElementOverlay.GetComponent<UI_RelativeTransformManipulator>();

        if (CursorGrabTween != null)
        {
            TweenExtensions.Kill(CursorGrabTween, false);
        }
        // Shrinks the cursor to 0.0075 over 0.15 s. The default icon comes back only if nothing is
        // held when the tween ends, so a quick regrab keeps the grab icon.
        CursorGrabTween = DOTween.To(() => uiManip._RelativeScale, x => uiManip._RelativeScale = x, 0.0075f, 0.15f).SetEase(Ease.InQuad).OnComplete(() =>
        {
            if(HeldOverlay == null)
            {
                VisualCursorElementOverlay.overlayTexture = CursorIcon;
                VisualCursorElementOverlay.ForceUpdateLatestTextureResult();
            }
        });
    }

    /// <summary>
    /// While an overlay is held and not interaction-locked, trigger depth of 0.2 or more starts or
    /// continues scaling. Dropping below that ends scaling and starts the input device's scale
    /// grace period.
    /// </summary>
    private void Scale()
    {
        if (HeldOverlay != null)
        {
            if (!HeldOverlay.IsWindowInteractionLocked)
            {
                if (GetTriggerAxis() >= 0.2f)
                {
                    if (!HeldOverlay.IsBeingScaled)
                    {
                        ScaleStartPos = transform.position;
                        StartingWidth = HeldOverlay.widthInMeters;
                        HeldOverlay.IsBeingScaled = true;

                        // Any mouse button this raycaster still has pressed gets a button-up when
                        // scaling begins.
                        if (HadMouseInputDown)
                        {
                            MouseOperations.LMouseUp(XInputManager.sim);
                        }

                        if (HadMouseRightInputDown)
                        {
                            MouseOperations.RMouseUp(XInputManager.sim);
                        }
                        if (HadMouseMiddleInputDown)
                        {
                            MouseOperations.MMouseUp(XInputManager.sim);
                        }

                        XSOEventSystem.Current.EventGrabbedInteractedOverlay();
                    }

                    // Hand travel since the scale started is projected onto the controller's back
                    // axis (or forward axis when inverted), pitched 40° around its right axis.
                    // Moving 0.1 m exactly along that axis gives dot 0.1, which is multiplied by
                    // ScaleSpeed and applied relative to StartingWidth.
                    Quaternion ScaleAngleDirection = Quaternion.AngleAxis(40, transform.right);
                    Vector3 dir = ScaleStartPos - transform.position;
                    Vector3 LocalAxis = XSettingsManager.Instance.Settings.InvertScaleGesture ? transform.forward : -transform.forward;

                    // Dot is signed, so moving the opposite way gives a negative value. The same
                    // value also drives the joystick cursor sprite.
                    float dot = Vector3.Dot(dir, ScaleAngleDirection * LocalAxis);

                    VirtualJoystickHandler.Instance.UpdateVirtualStick(transform, GetIdxFromSteamVRForDevice());
                    VirtualJoystickHandler.Instance.SetCursorSprite(dot);

                    WindowMovementManager.WMM_Inst.DoScaleWindowFixed(dot * XSettingsManager.Instance.Settings.ScaleSpeed, HeldOverlay, StartingWidth);
                }
                else if (HeldOverlay.IsBeingScaled)
                {
                    // During the grace period, press and click handlers check
                    // ScaleGracePeriodActive and do nothing, so letting go of the trigger does not
                    // also click.
                    InputDevice.StartScalingGracePeriod();
                    VirtualJoystickHandler.Instance.ResetJoystick(GetIdxFromSteamVRForDevice());
                    HeldOverlay.IsBeingScaled = false;
                }
            }
        }
    }
    #endregion
    #region UI Interaction
    /// <summary>
    /// For the hovered overlay, finds its canvas, converts the hit UVs to canvas units, moves the
    /// canvas cursor there, raycasts the canvas UI and applies hover effects. With no hover it
    /// resets the cursor state every frame instead.
    /// </summary>
    private void UpdateCursor()
    {
        if(HoveringOverlay != null)
        {
            GameObject RootWindow = HoveringOverlay.overlayRootObject;
            if (RootWindow != null)
            {
                ActiveWindowSettingsHandler = HoveringOverlay.GetComponentInChildren<WindowSettingsManager>();
                
                // GetComponentInChildren also checks the root object itself, so a root with its
                // own RectTransform is used directly.
                CanvasRectForHoveringOverlay = RootWindow.GetComponentInChildren<RectTransform>();

                // Plugin applications use their render-texture override size rather than the
                // canvas size as the UV space.
                Vector2 DesiredRectSize = HoveringOverlay.IsPluginApplication ?
                    new Vector2(HoveringOverlay.renderTexWidthOverride, HoveringOverlay.renderTexHeightOverride) :
                    new Vector2(CanvasRectForHoveringOverlay.sizeDelta.x, CanvasRectForHoveringOverlay.sizeDelta.y);

                GetCursorUVs(ref CursorUVFinal, ref CursorUV, ref CasterDistance, FinalSteamVRRaycastResults, DesiredRectSize, HoveringOverlay);

                SetCursorParentAndPosition(CanvasRectForHoveringOverlay);

                GetCursorInformation();

                OnGuiHover();
            }
        }
        else
        {
            ResetCursorStates();
        }
    }

    /// <summary>
    /// In EmulateMouse mode, if this raycaster is primary, it releases cursor control and schedules
    /// MouseRelease. In other modes it releases an active touch pointer. Either way the canvas
    /// cursor goes back to the default canvas and the UI selection and results are cleared.
    /// </summary>
    private void ResetCursorStates()
    {
        if (XSettingsManager.Instance.Settings.InputMethod == InputMethods.EmulateMouse)
        {
            if (IsPrimaryInputDevice())
            {
                XSOEventSystem.Current.EventReleaseControlOfDesktopCursor(this);
                if (!TimerForMouseReleaseActive)
                {
                    // This runs every frame without a hover, and the timer flag keeps it to one
                    // pending release coroutine.
                    StartCoroutine(MouseRelease());
                }
            }
        }
        else
        {
            if (TouchState != TouchInputState.ReleaseOrInactive)
            {
                XSOEventSystem.Current.EventReleaseControlOfDesktopCursor(this);
                ReleasePointer();
            }
        }

        if (CursorCanvasElement != null)
        {
            if(DefaultCanvas != null)
            {
                // Reparenting happens only once, and the cursor's world position is then reset to
                // the origin.
                if(CursorCanvasElement.transform.parent != DefaultCanvas.transform)
                {
                    CursorCanvasElement.transform.SetParent(DefaultCanvas.transform);
                    CursorCanvasElement.transform.position = Vector3.zero;
                }

                PointerEventSystem.SetSelectedGameObject(null);
                if (PointerResult != null)
                {
                    PointerResult.Clear();
                }
            }
        }

        CursorLocked = false;
    }

    /// <summary>
    /// Needs a valid device index (uint.MaxValue means none) and a pose that is both connected and
    /// valid; otherwise it reports no hit and leaves HoveringOverlay as it was.
    /// </summary>
    private bool CheckOverlayIntersection(uint idx, TrackedDevicePose_t[] allDevicePose, ref VROverlayIntersectionResults_t ovrIntersectionResults)
    {
        if (idx != uint.MaxValue && allDevicePose[idx].bDeviceIsConnected && allDevicePose[idx].bPoseIsValid)
        {
            var pose = allDevicePose[idx];

            // RigidTransform converts the OpenVR 3×4 pose matrix into a Unity position and
            // rotation.
            var deviceTransform = new SteamVR_Utils.RigidTransform(pose.mDeviceToAbsoluteTracking);

            // Update the old ray
            OldSteamVRRayVector = CurrentSteamVRRayVector;
            OldSteamVRRayPosition = CurrentSteamVRRayPosition;

            CurrentSteamVRRayPosition = deviceTransform.pos;
            // The same RayRotationOffset pitch as the transform ray, here around the device's
            // local x axis.
            CurrentSteamVRRayVector = (deviceTransform.rot * Quaternion.AngleAxis(RayRotationOffset, Vector3.right) * Vector3.forward);
            

            // We're gonna apply the interpolation here, for whatever desktop capture jitters we have.
            if (HoveringOverlay != null)
            {
                // Same two-stage smoothing as UpdateRaycaster, reusing the InterpolationFactor
                // worked out from the transform ray in this frame.
                if (HoveringOverlay.UseCursorSmoothing)
                {
                    Vector3 NewDirection = Vector3.Lerp(OldSteamVRRayVector, CurrentSteamVRRayVector, Time.deltaTime * InterpolationSpeed);
                    Vector3 NewPosition = Vector3.Lerp(OldSteamVRRayPosition, CurrentSteamVRRayPosition, Time.deltaTime * InterpolationSpeed);

                    CurrentSteamVRRayVector = Vector3.Lerp(NewDirection, CurrentSteamVRRayVector, InterpolationFactor);
                    CurrentSteamVRRayPosition = Vector3.Lerp(NewPosition, CurrentSteamVRRayPosition, InterpolationFactor);
                }
            }

            return ComputeOverlayIntersections(CurrentSteamVRRayPosition, CurrentSteamVRRayVector, ref ovrIntersectionResults);
        }
        return false;
    }

    /// <summary>
    /// Runs OpenVR's overlay intersection for every eligible scene overlay and keeps the nearest
    /// hit. It sets HoveringOverlay to that overlay, or to null when nothing is hit.
    /// </summary>
    private bool ComputeOverlayIntersections(Vector3 pos, Vector3 direction, ref VROverlayIntersectionResults_t results)
    {
        if(OVR_Pose_Handler.instance != null)
        {
            // z is negated for both origin and direction because Unity is left-handed and OpenVR
            // is right-handed.
            VROverlayIntersectionParams_t rayparam = new VROverlayIntersectionParams_t
            {
                vSource = new HmdVector3_t { v0 = pos.x, v1 = pos.y, v2 = -pos.z },
                vDirection = new HmdVector3_t { v0 = direction.x, v1 = direction.y, v2 = -direction.z },
                eOrigin = OVR_Pose_Handler.instance.trackingSpace
            };

            Unity_Overlay NearestOverlay = null;
            float NearestDistance = Mathf.Infinity;

            if(Overlay_Manager.Instance != null)
            {
                foreach (Unity_Overlay current in Overlay_Manager.Instance.AllSceneOverlays)
                {
                    // Facing-away is judged from the impostor for device-attached overlays.
                    // Attached overlays without an impostor count as facing the viewer.
                    bool FacingAway = false;

                    if(current.IsAttachedToDevice)
                    {
                        if (current.WorldSpaceSceneImpostor != null)
                        {
                            FacingAway = WindowMovementManager.IsFacingAway(Overlay_Manager.Instance.head, current.WorldSpaceSceneImpostor.transform, current);
                        }
                    }
                    else
                    {
                        FacingAway = WindowMovementManager.IsFacingAway(Overlay_Manager.Instance.head, current.transform, current);
                    }

                    


                    if (current.IsValidRaycastTarget && !current.IsHidden && current.isVisible && !FacingAway)
                    {
                        bool ov_isIntersected = OpenVR.Overlay.ComputeOverlayIntersection(current.handle, ref rayparam, ref TemporarySteamVRRaycastResults);

                        // Because the test is <=, an exact distance tie goes to the later overlay
                        // in AllSceneOverlays.
                        if (TemporarySteamVRRaycastResults.fDistance <= NearestDistance && ov_isIntersected)
                        {
                            results = TemporarySteamVRRaycastResults;
                            NearestOverlay = current;
                            NearestDistance = TemporarySteamVRRaycastResults.fDistance;
                        }
                    }
                }
            }
            
            // Assigned even when nothing was hit, so a miss clears the hover.
            HoveringOverlay = NearestOverlay;

            if (HoveringOverlay != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example with InterpolationDistance 0.01: a direction change of 0.004 and a movement of 0.002
    /// give factors 0.4 and 0.2. Their average is 0.3, clamped to 0..1, so InterpolationFactor
    /// becomes 0.3.
    /// </summary>
    private void DetermineInterpolationFactor()
    {
        float directionFactor = Vector3.Distance(OldRayDirection, CurrentRayDirection) / InterpolationDistance;
        float positionFactor = Vector3.Distance(OldRayPosition, CurrentRayPosition) / InterpolationDistance;

        float weightedAverage = (directionFactor + positionFactor) / 2f;
        weightedAverage = Mathf.Clamp01(weightedAverage);

        // Lerp from 0 to 1 by a value already clamped to 0..1 returns that value unchanged.
        InterpolationFactor = Mathf.Lerp(0, 1f, weightedAverage);
    }

    /// <summary>
    /// Scales the OpenVR hit UV into the canvas size, corrects it for flipped and rotated textures,
    /// records the hit distance and derives CursorUVNormalized from the corrected position.
    /// </summary>
    private void GetCursorUVs(ref Vector2 FinalUV, ref Vector2 NewUV, ref float Distance, VROverlayIntersectionResults_t results, Vector2 cursorRectSize, Unity_Overlay overlay)
    {
        // u scales directly and v is inverted: on a 1920×1080 canvas, UV (0.25, 0.75) becomes
        // (480, 270).
        NewUV.x = results.vUVs.v0 * cursorRectSize.x;
        NewUV.y = cursorRectSize.y - results.vUVs.v1 * cursorRectSize.y;

        if (overlay.isTextureSpaceFlipped)
        {
            if (overlay.IsRotated180)
            {
                // 180° mirrors x only: (480, 270) on 1920×1080 becomes (1440, 270).
                FinalUV.y = NewUV.y;
                FinalUV.x = -NewUV.x + cursorRectSize.x;
            }
            else if (overlay.IsRotated90)
            {
                // 90° swaps the axes, mirrors both and rescales by aspect. (480, 270) on 1920×1080
                // gives x = 1920 − 270 × 1.778 = 1440 and y = 1080 − 480 × 0.5625 = 810.
                float heightToWidth = cursorRectSize.y / cursorRectSize.x;
                float widthToHeight = cursorRectSize.x / cursorRectSize.y;

                FinalUV.x = (-NewUV.y * widthToHeight) + cursorRectSize.x;
                FinalUV.y = (-NewUV.x * heightToWidth) + cursorRectSize.y;
            }
            else if (overlay.IsRotated270)
            {
                float heightToWidth = cursorRectSize.y / cursorRectSize.x;
                float widthToHeight = cursorRectSize.x / cursorRectSize.y;
                
                // 270° swaps the axes with aspect scaling but no mirroring: (960, 270) on
                // 1920×1080 becomes (480, 540).
                FinalUV.x = NewUV.y * widthToHeight;
                FinalUV.y = NewUV.x * heightToWidth;
            }
            else
            {
                // Flipped without rotation mirrors y only: (480, 270) on 1920×1080 becomes (480,
                // 810).
                FinalUV.y = -NewUV.y + cursorRectSize.y;
                FinalUV.x = NewUV.x;
            }
        }
        else
        {
            FinalUV = NewUV;
        }

        Distance = results.fDistance;
        // Normalized from the corrected position, so web views and the collision lookup see the
        // same orientation as the canvas cursor.
        CursorUVNormalized.x = FinalUV.x / cursorRectSize.x;
        CursorUVNormalized.y = FinalUV.y / cursorRectSize.y;
    }

    /// <summary>
    /// Moves the canvas cursor onto the hovered canvas. Its local transform is reset (scale 0.1)
    /// only when the parent changes. The anchored position is then set to CursorUVFinal every
    /// frame, measured from the canvas's lower-left corner.
    /// </summary>
    private void SetCursorParentAndPosition(RectTransform canvasRect)
    {
        if (canvasRect != null)
        {
            if(CursorCanvasElement != null)
            {
                if (CursorCanvasElement.transform.parent != canvasRect.transform)
                {
                    CursorCanvasElement.transform.SetParent(canvasRect.transform);
                    CursorCanvasElement.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    CursorCanvasElement.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    CursorCanvasElement.transform.localPosition = Vector3.zero;
                    CursorRect.anchoredPosition = Vector3.zero;
                }

                // Written every frame, including right after a reparent, so the cursor never keeps
                // the zero position set just before.
                CursorRect.anchoredPosition = CursorUVFinal;
            }
        }
    }

    /// <summary>
    /// Plugin applications get no canvas selection. Otherwise the last interactable button among
    /// the hits becomes the selected object, its hover haptic fires once per new button, and any
    /// hit ScrollRect is scrolled by the stick.
    /// </summary>
    private void OnGuiHover()
    {
        if(HoveringOverlay.IsPluginApplication)
        {
            PointerEventSystem.SetSelectedGameObject(null);
            return;
        }

        GameObject Result = null;

        // PointerResult has been filled by GetCursorInformation just before this in UpdateCursor,
        // so it is not null here.
        foreach (RaycastResult FinalResult in PointerResult)
        {
            Button HitButton = FinalResult.gameObject.GetComponent<Button>();

            if (HitButton != null)
            {
                if (HitButton.interactable == true)
                {
                    Result = HitButton.gameObject;

                    HoverHaptic Hover = HitButton.gameObject.GetComponent<HoverHaptic>();
                    if (Hover != null)
                    {
                        HoverObject = HitButton.gameObject;
                        if (OldHoverObject != HoverObject)
                        {
                            HoverHapticsTriggered = false;
                        }

                        if (!HoverHapticsTriggered)
                        {
                            HapticsManager.Haptics(GetIdxFromSteamVRForDevice(), 0, Hover.duration);
                            HoverHapticsTriggered = true;
                        }
                        OldHoverObject = HoverObject;
                    }
                }
            }
            ScrollRect scrollRect = FinalResult.gameObject.GetComponent<ScrollRect>();
            if (scrollRect != null)
            {
                if (scrollRect.verticalScrollbar != null)
                {
                    // Scroll step is axis × sensitivity × handle size × deltaTime, so long content
                    // with a small handle moves less per second. The horizontal bar moves in the
                    // opposite sign.
                    scrollRect.verticalScrollbar.value += (InputDevice.NormalizedScrollAxis.y * scrollRect.scrollSensitivity * scrollRect.verticalScrollbar.size) * Time.deltaTime;
                }

                if (scrollRect.horizontalScrollbar != null)
                {
                    scrollRect.horizontalScrollbar.value -= (InputDevice.NormalizedScrollAxis.y * scrollRect.scrollSensitivity * scrollRect.horizontalScrollbar.size) * Time.deltaTime;
                }
            }
        }
        // An empty hit list clears the selection and re-arms the hover haptic.
        if (PointerResult.Count == 0)
        {
            HoverHapticsTriggered = false;
            Result = null;
        }

        PointerEventSystem.SetSelectedGameObject(Result);
    }

    /// <summary>
    /// Ignores other input sources, no hover, plugin applications and the scale grace period.
    /// Keyboard keys are clicked at once; for everything else it records what was pressed so that
    /// drags and the release click can follow.
    /// </summary>
    private void OnGuiPressDown(SteamVR_Input_Sources inputSource)
    {
        if(inputSource != InputDevice.InputSource)
        {
            return;
        }

        if(HoveringOverlay == null)
        {
            return;
        }

        if (HoveringOverlay.IsPluginApplication)
        {
            return;
        }

        // The button audio object is moved to the hit point so the press sound comes from where
        // the user pointed.
        if (!InputDevice.ScaleGracePeriodActive)
        {
            ButtonAudioGameobject.transform.position = RayHitPoint;

            if (PointerResult != null)
            {
                ResultSliders.Clear();
                ResultScrollbars.Clear();
                ResultScrollRects.Clear();
                ResultDropdowns.Clear();
                ResultDropDownSelection.Clear();

                // Each hit object is checked on its own: keys click on press
                // (ExecutePointerClickEvents skips them on release), and sliders, scrollbars,
                // scroll rects and dropdown options are collected up the hierarchy.
                for (int i = 0; i < PointerResult.Count; i++)
                {
                    PointerData.dragging = false;

                    KeyboardKey KeyInformation = PointerResult[i].gameObject.GetComponent<KeyboardKey>();

                    if (KeyInformation != null)
                    {
                        ExecuteEvents.Execute(PointerResult[i].gameObject, PointerData, ExecuteEvents.pointerClickHandler);
                        // Only the first key of a press starts hold tracking; later keys in the
                        // same press do not replace HeldButton.
                        if (!IsHoldingButton)
                        {
                            CurrentHoldTime = 0;
                            IsHoldingButton = true;
                            HeldButton = KeyInformation.gameObject;
                        }
                    }

                    Slider XSlider = PointerResult[i].gameObject.GetComponentInParent<Slider>();
                    Scrollbar XScrollBar = PointerResult[i].gameObject.GetComponentInParent<Scrollbar>();
                    ScrollRect XScrollRect = PointerResult[i].gameObject.GetComponentInParent<ScrollRect>();

                    Toggle XDropDownOption = PointerResult[i].gameObject.GetComponent<Toggle>();
                    TMP_Dropdown XDropdown = PointerResult[i].gameObject.GetComponentInParent<TMP_Dropdown>();

                    if (XSlider)
                    {
                        ResultSliders.Add(XSlider);
                    }

                    if (XScrollBar)
                    {
                        ResultScrollbars.Add(XScrollBar);
                    }

                    if (XScrollRect)
                    {
                        ResultScrollRects.Add(XScrollRect);
                    }

                    // A dropdown option is recognized as an object carrying a Toggle that sits
                    // inside a TMP_Dropdown.
                    if(XDropdown && XDropDownOption)
                    {
                        ResultDropdowns.Add(XDropdown);
                        ResultDropDownSelection.Add(PointerResult[i].gameObject);
                    }

                    if (PointerResult[i].gameObject.GetComponent<HapticButton>() != null)
                        HapticsManager.Haptics(GetIdxFromSteamVRForDevice(), 1, PointerResult[i].gameObject.GetComponent<HapticButton>().HapticClickDuration);
                }

                // A ScrollRect drag is only armed when no slider was hit, and it waits for cursor
                // movement in DoUIDragHandling.
                if(ResultScrollRects.Count > 0 && ResultSliders.Count == 0)
                {
                    StartInteractWithScrollRectPos = VisualCursorElementOverlay.transform.position;
                    DraggingScrollRect = ResultScrollRects[0];
                }

                // Slider and scrollbar drags start at once unless a dropdown option was hit, and a
                // slider drag also blocks the ScrollRect drag.
                if (ResultSliders.Count > 0 || ResultScrollbars.Count > 0)
                {
                    if(ResultDropdowns.Count == 0)
                    {
                        if(ResultSliders.Count > 0)
                        {
                            IsDraggingSlider = true;
                            ExecutePointerDragEventsOnObject(ResultSliders[0].gameObject);
                        }


                        if (ResultScrollbars.Count > 0)
                        {
                            ExecutePointerDragEventsOnObject(ResultScrollbars[0].gameObject);
                        }
                    }
                }

                if(ResultDropdowns.Count > 0 && ResultDropDownSelection.Count > 0)
                {
                    DropdownSelectedOption = ResultDropDownSelection[0];
                }
            }
        }
    }

    /// <summary>
    /// Finds the nearest IDragHandler up from the object and sends it initializePotentialDrag.
    /// DoUIDragHandling then sends beginDrag and drag while PointerData.pointerDrag is set.
    /// </summary>
    private void ExecutePointerDragEventsOnObject(GameObject go)
    {
        PointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);

        if (PointerData.pointerDrag != null)
        {
            ExecuteEvents.Execute(PointerData.pointerDrag, PointerData, ExecuteEvents.initializePotentialDrag);
        }
    }

    /// <summary>
    /// Clicks every non-key hit object on release, or the recorded dropdown option when one was
    /// pressed. Keys are left out because OnGuiPressDown already clicked them.
    /// </summary>
    private void ExecutePointerClickEvents()
    {
        if (PointerResult != null)
        {
            for (int i = 0; i < PointerResult.Count; i++)
            {
                if(PointerResult[i].gameObject.GetComponent<KeyboardKey>() == null)
                {
                    ButtonAudioGameobject.transform.position = RayHitPoint;

                    if(DropdownSelectedOption == null)
                    {
                        ExecuteEvents.Execute(PointerResult[i].gameObject, PointerData, ExecuteEvents.pointerClickHandler);
                    }
                    else
                    {
                        ExecuteEvents.Execute(DropdownSelectedOption, PointerData, ExecuteEvents.pointerClickHandler);
                    }

                }
            }
        }

    }

    /// <summary>
    /// Ends any key hold, clicks unless the press became a drag scroll, clears the drag state and
    /// ends an active drag. It does not check hover, so clicks go to the UI hit list from the
    /// latest frame.
    /// </summary>
    private void OnGuiPressUp(SteamVR_Input_Sources inputSource)
    {
        if (inputSource != InputDevice.InputSource)
        {
            return;
        }

        if (IsHoldingButton)
        {
            XSOEventSystem.Current.EventHoldingButton(HeldButton, false);
            IsHoldingButton = false;
        }

        // Clicks are sent before DraggingScrollRect and the drag flags are reset, so the
        // IsDragScrolling check still reflects this press.
        if(!IsDragScrolling)
        {
            ExecutePointerClickEvents();
        }


        DraggingScrollRect = null;
        IsDragScrolling = false;
        IsDraggingSlider = false;
        DropdownSelectedOption = null;

        // The end-drag event and PointerData reset are skipped while the scale grace period is
        // active.
        if (!InputDevice.ScaleGracePeriodActive)
        {
            if(PointerData != null)
            {
                if (PointerData.pointerDrag != null && PointerData.dragging)
                {
                    ExecuteEvents.Execute(PointerData.pointerDrag, PointerData, ExecuteEvents.endDragHandler);
                }

                PointerData.dragging = false;
                PointerData.pointerDrag = null;

                PointerData.Reset();
            }
        }
    }

    /// <summary>
    /// Arms a ScrollRect drag once the cursor has moved 1.5 cm from where the press began. After
    /// that, while a drag target is set, it sends beginDrag once and then drag events each frame.
    /// </summary>
    private void DoUIDragHandling()
    {
        if (DraggingScrollRect != null && !IsDragScrolling && !IsDraggingSlider)
        {
            // For example, a cursor that has moved 0.02 m since the press passes the 0.015 m
            // threshold and starts the drag scroll.
            if (Vector3.Distance(VisualCursorElementOverlay.transform.position, StartInteractWithScrollRectPos) >= 0.015f)
            {
                if(DraggingScrollRect)
                {
                    ExecutePointerDragEventsOnObject(DraggingScrollRect.gameObject);
                }
                IsDragScrolling = true;
            }
        }

        if(PointerData != null)
        {
            if (PointerData.pointerDrag != null)
            {
                if (PointerResult != null)
                {
                    // The first result begins the drag and becomes the press raycast. Drag events
                    // are then sent once per hit result each frame, so no events go out while
                    // nothing is under the pointer.
                    for (int i = 0; i < PointerResult.Count; i++)
                    {
                        if (!PointerData.dragging)
                        {
                            PointerData.pointerPressRaycast = PointerResult[i];
                            ExecuteEvents.Execute(PointerData.pointerDrag, PointerData, ExecuteEvents.beginDragHandler);
                            PointerData.dragging = true;
                        }

                        if (PointerData.dragging)
                        {
                            ExecuteEvents.Execute(PointerData.pointerDrag, PointerData, ExecuteEvents.dragHandler);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the pointer position from the cursor's canvas coordinates and raycasts it through every
    /// GraphicRaycaster under the hovered canvas into a new PointerResult list.
    /// </summary>
    private void GetCursorInformation()
    {
        if (CanvasRectForHoveringOverlay)
        {
            GraphicRaycaster[] canvasGR = CanvasRectForHoveringOverlay.GetComponentsInChildren<GraphicRaycaster>();

            if (PointerData == null)
            {
                PointerData = new PointerEventData(PointerEventSystem)
                {
                };
            }

            // Plugin applications get y mirrored: CursorUVFinal.y is negated and the normalized y
            // becomes 1 − y, so 0.3 becomes 0.7. This runs after the canvas cursor has already
            // been placed with the unmirrored value.
            if(HoveringOverlay.IsPluginApplication)
            {
                CursorUVFinal.y = -CursorUVFinal.y;
                CursorUVNormalized.y = 1 - CursorUVNormalized.y;
            }

            // CursorScalarMultiplier converts canvas units into the overlay's pointer event space.
            PointerData.position = CursorUVFinal * HoveringOverlay.CursorScalarMultiplier;

            PointerResult = new List<RaycastResult>();
            for (int i = 0; i < canvasGR.Length; i++)
            {
                canvasGR[i].Raycast(PointerData, PointerResult);
            }
        }
    }

    #region UI Interactions
    /// <summary>
    /// Handler for the overlay-updated event. It ignores which overlay was passed in and acts on
    /// the current hover, provided that hover has a root object.
    /// </summary>
    private void SyncedOverlayUpdate(Unity_Overlay overlay)
    {
        if(HoveringOverlay != null)
        {
            if(HoveringOverlay.overlayRootObject != null)
            {
                OnDesktopCursor();
            }
        }
    }

    /// <summary>
    /// In EmulateMouse mode with automatic mouse control on, and while DesktopCursorManager reports
    /// no controlled cursor, this raycaster requests cursor control unless it is already primary.
    /// </summary>
    private void OnDesktopCursorEmulateMouse()
    {
        if (XSettingsManager.Instance.Settings.InputMethod != InputMethods.EmulateMouse)
        {
            return;
        }

        if (DesktopCursorManager.Instance.IsDesktopCursorControlled())
        {
            return;
        }

        if (!XSettingsManager.Instance.Settings.AutomaticMouseControl)
        {
            return;
        }

        if (!IsPrimaryInputDevice())
        {
            XSOEventSystem.Current.EventTakeControlOfDesktopCursor(this);
        }
    }

    /// <summary>
    /// The FakeTouch counterpart: the same request, except that it does not depend on the automatic
    /// mouse control setting.
    /// </summary>
    private void OnDesktopCursorTouchInput()
    {
        if (XSettingsManager.Instance.Settings.InputMethod != InputMethods.FakeTouch)
        {
            return;
        }

        if (DesktopCursorManager.Instance.IsDesktopCursorControlled())
        {
            return;
        }

        if (!IsPrimaryInputDevice())
        {
            XSOEventSystem.Current.EventTakeControlOfDesktopCursor(this);
        }

    }

    /// <summary>
    /// For plugin applications with a web view, and only when interaction is allowed, the web
    /// pointer follows the normalized cursor and the stick scrolls the page.
    /// </summary>
    private void OnCursorPluginApplication(bool canCursorInteract)
    {
        if(HoveringOverlay.IsPluginApplication && HoveringOverlay.WebViewHandler != null & canCursorInteract)
        {
            (HoveringOverlay.WebViewHandler.WebView as IWithMovablePointer).MovePointer(CursorUVNormalized, false);
            HandleScrolling();
        }
    }

    /// <summary>
    /// Per-update path for desktop-capture cursors. Interaction is blocked while scaling, holding,
    /// within the scale grace period or on a locked overlay. For non-plugin overlays a desktop ray
    /// through the canvas cursor finds desktop coordinates that drive the OS cursor or touch
    /// pointer and scrolling.
    /// </summary>
    private void OnDesktopCursor()
    {
        // All four conditions must hold for the cursor to move, click, touch or scroll on the
        // hovered overlay.
        var canCursorInteract = !InputDevice.ScaleGracePeriodActive && !HoveringOverlay.IsBeingScaled && !HoveringOverlay.IsHeld && !HoveringOverlay.IsLocked;

        OnDesktopCursorEmulateMouse();
        OnDesktopCursorTouchInput();
        OnCursorPluginApplication(canCursorInteract);

        // Only the primary input device drives the desktop cursor, so two controllers never move
        // it in the same frame.
        if (!HoveringOverlay.IsPluginApplication && IsPrimaryInputDevice() & canCursorInteract)
        {
            if (CursorCanvasElement != null)
            {

                // Emulate a potential desktop coordinate.
                RayCastResult? MaybeRayCast = GetDesktopCoordinate();
                if (MaybeRayCast == null) return;

                RayCastResult RayCastResult = (RayCastResult)MaybeRayCast;

                // If it's not null, then:
                if (RayCastResult.hit)
                {
                    // Coordinates and pointer state change only on a hit; a miss leaves the last
                    // desktop position in place.
                    DesktopCoordinates = RayCastResult.desktopCoord;
                    PointerHoverAndStateManagement();
                }

                if (XSettingsManager.Instance.Settings.InputMethod == InputMethods.FakeTouch)
                {
                    if (IsPrimaryInputDevice())
                    {
                        HandleScrolling();
                    }
                }
                else
                {
                    HandleScrolling();
                }

            }
        }
        
        // A non-primary raycaster loses click permission each update, so
        // HandleClicksForDesktopWindows sends it no mouse clicks.
        if(!IsPrimaryInputDevice())
        {
            CanClickDesktopCursor = false;
        }
    }

    /// <summary>
    /// Casts a 5 cm ray along the canvas cursor's forward axis, starting 2 cm behind it, against
    /// the desktop capture mask. The result is null only when there is no canvas cursor.
    /// </summary>
    private RayCastResult? GetDesktopCoordinate()
    {
        if (CursorCanvasElement == null)
        {
            return null;
        }

        Transform Trans = CursorCanvasElement.transform;

        // Starting behind the cursor lets the ray reach the capture surface even if the cursor
        // sits slightly in front of or behind it.
        Vector3 RayEnd = Trans.position + Trans.forward * 0.03f;
        Vector3 RayStart = Trans.position - (Trans.forward * 0.02f);
        Vector3 RayDiff = RayEnd - RayStart;

        Vector3 DirectionNormalized = RayDiff.normalized;
        float RayLength = RayDiff.magnitude;

        return UwcWindowTexture.RayCast(RayStart, DirectionNormalized, RayLength, DesktopCursorCastMask);
    }
    #region Click Logic
    /// <summary>
    /// Ignores other input sources, no hover, held or locked overlays and the scale grace period.
    /// Desktop and window captures are brought to the front and get mouse or touch input; every
    /// other overlay, plugin applications included, goes to the web view path.
    /// </summary>
    private void OnClick(ClickActions clickActions)
    {
        if (clickActions.InputSource != InputDevice.InputSource)
        {
            return;
        }

        if(HoveringOverlay == null)
        {
            return;
        }

        if (HoveringOverlay.IsHeld || HoveringOverlay.IsLocked || InputDevice.ScaleGracePeriodActive)
        {
            return;
        }

        // Plugin applications are excluded here even if flagged as captures, so they always use
        // the web view path.
        if (!HoveringOverlay.IsPluginApplication && HoveringOverlay.IsDesktopOrWindowCapture)
        {
            XSOEventSystem.Current.EventPullWindowToFront(HoveringOverlay);

            if (!clickActions.IsTouch)
            {
                HandleClicksForDesktopWindows(clickActions);
            }
            else
            {
                HandleTouchInputForDesktopWindows(clickActions);
            }
        }
        else
        {
            HandleTouchInputForWebApplications(clickActions);
        }

    }

    /// <summary>
    /// Plays a 3000-strength haptic pulse (unless told not to), then flashes the ripple: opacity
    /// 0.2 and width three times the cursor's, both tweening to 0 over 0.25 s. It also ends any
    /// hold state.
    /// </summary>
    private void AnimateCursorClick(bool haptics = true)
    {
        if(haptics)
        {
            HapticsManager.Haptics(GetIdxFromSteamVRForDevice(), 0, 3000);
        }

        VisualCursorElementClickAnimationOverlay.overlayTexture = ClickSprite;

        // After a hold, the ripple stays where the hold began, so the release animation plays at
        // the press point.
        if (!isAnimateHoldingCursor)
        {
            VisualCursorElementClickAnimation.transform.position = VisualCursorElement.transform.position;
        }
        
        VisualCursorElementClickAnimationOverlay.opacity = 0.2f;
        DOTween.To(() => VisualCursorElementClickAnimationOverlay.opacity, x => VisualCursorElementClickAnimationOverlay.opacity = x, 0, 0.25f).SetEase(Ease.Linear);

        VisualCursorElementClickAnimationOverlay.widthInMeters = VisualCursorElementOverlay.widthInMeters * 3;
        DOTween.To(() => VisualCursorElementClickAnimationOverlay.widthInMeters, x => VisualCursorElementClickAnimationOverlay.widthInMeters = x, 0f, 0.25f).SetEase(Ease.InQuad);

        isAnimateHoldingCursor = false;
    }

    /// <summary>
    /// Sends the haptic pulse and sets the click sprite, but the growing hold ripple and the
    /// long-press check only run for FakeTouch input on overlays that are not plugin applications.
    /// </summary>
    private void AnimateCursorHold(bool haptics = true)
    {
        if(HoveringOverlay == null)
        {
            return;
        }

        if (haptics)
        {
            HapticsManager.Haptics(GetIdxFromSteamVRForDevice(), 0, 3000);
        }

        VisualCursorElementClickAnimationOverlay.overlayTexture = ClickSprite;
        // Mouse emulation and web views return here, so isAnimateHoldingCursor stays false for
        // them.
        if(XSettingsManager.Instance.Settings.InputMethod != InputMethods.FakeTouch || HoveringOverlay.IsPluginApplication)
        {
            return;
        }
        
        isAnimateHoldingCursor = true;


        VisualCursorElementClickAnimation.transform.position = VisualCursorElement.transform.position;

        DOTween.To(() => VisualCursorElementClickAnimationOverlay.opacity, x => VisualCursorElementClickAnimationOverlay.opacity = x, 0.2f, 0.25f).SetEase(Ease.Linear);

        DOTween.To(() => VisualCursorElementClickAnimationOverlay.widthInMeters, x => VisualCursorElementClickAnimationOverlay.widthInMeters = x, VisualCursorElementOverlay.widthInMeters * 3f, 0.25f).SetEase(Ease.OutBack);

        StartCoroutine(AnimateCursorHoldRightClick(true));
    }
    
    /// <summary>
    /// After 0.5 s, if the touch is still held and the hold animation has not been ended, fires a
    /// stronger 6000 pulse and grows the ripple 1.5× with the grab icon, marking a long press.
    /// </summary>
    private IEnumerator AnimateCursorHoldRightClick(bool haptics = true)
    {
        yield return new WaitForSeconds(0.5f);

        if (isAnimateHoldingCursor && HoldingTouch)
        {
            if (haptics)
            {
                HapticsManager.Haptics(GetIdxFromSteamVRForDevice(), 0, 6000);
            }

            

            VisualCursorElementClickAnimationOverlay.overlayTexture = GrabIcon;

            DOTween.To(() => VisualCursorElementClickAnimationOverlay.opacity, x => VisualCursorElementClickAnimationOverlay.opacity = x, 0.3f, 0.15f).SetEase(Ease.Linear);

            DOTween.To(() => VisualCursorElementClickAnimationOverlay.widthInMeters, x => VisualCursorElementClickAnimationOverlay.widthInMeters = x, VisualCursorElementClickAnimationOverlay.widthInMeters * 1.5f, 0.15f).SetEase(Ease.OutBack);
        }

        yield return null;
    }

    /// <summary>
    /// Pointer indices come from a counter shared through DesktopCursorManager: each acquisition
    /// takes the current index and raises it by one, and ReleasePointer lowers it again. Two
    /// raycasters touching at once therefore get pointers 0 and 1.
    /// </summary>
    void GetPointer()
    {
        if (pointer != null)
        {
            return;
        }

        int index = DesktopCursorManager.Instance.GetCurrentTouchPointerIndex();

        pointer = Manager.GetPointer(index);

        DesktopCursorManager.Instance.SetCurrentTouchPointerIndex(index + 1);
    }

    /// <summary>
    /// The touch state is reset even when no pointer is held, so the switch-input-method event can
    /// call this safely.
    /// </summary>
    void ReleasePointer()
    {
        TouchState = TouchInputState.ReleaseOrInactive;

        if (pointer == null)
        {
            return;
        }

        int index = DesktopCursorManager.Instance.GetCurrentTouchPointerIndex();

        pointer.Release();
        pointer = null;

        DesktopCursorManager.Instance.SetCurrentTouchPointerIndex(index - 1);
    }

    /// <summary>
    /// Moves the OS cursor, and in FakeTouch mode the touch pointer, to the latest desktop
    /// coordinates. During a touch hold both stay pinned to the cached point. Nothing moves during
    /// the input device's click freeze.
    /// </summary>
    void PointerHoverAndStateManagement()
    {
        if (InputDevice.ClickFreezeActive)
        {
            return;
        }

        if (HoveringOverlay == null)
        {
            return;
        }

        if (ShouldCacheCurrentTouchPosition)
        {
            CachedTouchPosition = DesktopCoordinates;
            ShouldCacheCurrentTouchPosition = false;
        }

        // For example, a hold cached at (100, 100) with the pointer now at (140, 130) is 50 px
        // away, so the hold turns into a drag and the pinning stops.
        if(Vector2.Distance(DesktopCoordinates, CachedTouchPosition) >= 50f)
        {
            if(HoldingTouch)
            {
                AnimateCursorClick(false);
                HoldingTouch = false;
                DraggingTouch = true;
            }
        }

        if (XSettingsManager.Instance.Settings.InputMethod == InputMethods.FakeTouch)
        {
            if (IsPrimaryInputDevice())
            {
                // A held touch keeps the OS cursor on the cached point; otherwise the cursor
                // follows the pointer.
                if(!HoldingTouch)
                    MouseOperations.SetCursorPosition((int)DesktopCoordinates.x, (int)DesktopCoordinates.y);
                else
                    MouseOperations.SetCursorPosition((int)(CachedTouchPosition.x), (int)(CachedTouchPosition.y));
            }

            if (pointer != null)
            {
                if (!HoldingTouch)
                {
                    pointer.position = DesktopCoordinates;
                }
                else
                {
                    pointer.position = CachedTouchPosition;
                }

            }

            // Reset the state from click states to hover states again, since we are only going to be hovering with the pointer.
            if (TouchState == TouchInputState.ReleaseOrInactive)
            {
                TouchState = TouchInputState.Hover;
                DraggingTouch = false;
            }
        }
        else
        {
            MouseOperations.SetCursorPosition((int)DesktopCoordinates.x, (int)DesktopCoordinates.y);
        }
    }

    /// <summary>
    /// Quick clicks focus the web view and click at the normalized UV. Held clicks send a touch
    /// Start on press and End on release, and Update sends the Moves in between while
    /// IsWebViewTouchEventDown is set.
    /// </summary>
    private void HandleTouchInputForWebApplications(ClickActions clickActions)
    {
        VisualCursorElementClickAnimationOverlay.gameObject.SetActive(true);

        if (HoveringOverlay.WebViewHandler == null)
        {
            return;
        }

        // The ripple is activated before the web view check, so it is shown even when the overlay
        // has no web view.
        if (!clickActions.IsHoldingMouseClick)
        {
            HoveringOverlay.WebViewHandler.WebView.SetFocused(true);
            HoveringOverlay.WebViewHandler.WebView.Click(CursorUVNormalized, false);
            AnimateCursorClick();
        }
        else
        {
            var _WebView = HoveringOverlay.WebViewHandler.WebView as IWithTouch;

            if (!clickActions.ShouldRelease)
            {
                _WebView.SendTouchEvent(new TouchEvent { TouchID = 1, Point = CursorUVNormalized, Type = TouchEventType.Start });
                IsWebViewTouchEventDown = true;
                AnimateCursorHold();
            }
            else
            {
                _WebView.SendTouchEvent(new TouchEvent { TouchID = 1, Point = CursorUVNormalized, Type = TouchEventType.End });
                IsWebViewTouchEventDown = false;

                AnimateCursorClick();
                DraggingTouch = false;
            }
        }
    }

    /// <summary>
    /// Takes desktop cursor control for this raycaster, then injects touch. A quick tap presses and
    /// releases after 0.05 s. A hold presses, records its position for pinning and releases on the
    /// release action. Presses are ignored while the state is already Touch.
    /// </summary>
    private void HandleTouchInputForDesktopWindows(ClickActions clickActions)
    {
        VisualCursorElementClickAnimationOverlay.gameObject.SetActive(true);


        if (clickActions.InputSource == InputDevice.InputSource)
        {
            XSOEventSystem.Current.EventTakeControlOfDesktopCursor(this);
        }

        if (!clickActions.IsHoldingMouseClick)
        {
            // Only a released or hovering pointer can start a new touch, so a second press during
            // a touch returns without raising the interacted event.
            switch (TouchState)
            {
                case TouchInputState.ReleaseOrInactive:
                case TouchInputState.Hover:
                    {
                        TouchState = TouchInputState.Touch;

                        GetPointer();
                        pointer.position = DesktopCoordinates;
                        pointer.Touch(); // press down

                        // The short delay gives the touch-down and touch-up distinct moments, so
                        // the target sees a tap rather than nothing.
                        StartCoroutine(WaitToReleasePointerTouch());
                        AnimateCursorClick();
                        break;
                    }
                default:
                    return;
            }
        }
        else
        {
            if (!clickActions.ShouldRelease)
            {
                switch (TouchState)
                {
                    case TouchInputState.ReleaseOrInactive:
                    case TouchInputState.Hover:
                        {
                            TouchState = TouchInputState.Touch;

                            GetPointer();
                            pointer.position = DesktopCoordinates;
                            pointer.Touch(); // press down

                            HoldingTouch = true;

                            AnimateCursorHold();
                            ShouldCacheCurrentTouchPosition = true;
                        }
                        break;
                    default:
                        return;
                }

            }
            else
            {
                ReleasePointer();
                HoldingTouch = false;
                // The release haptic is skipped when the hold had turned into a drag.
                AnimateCursorClick(!DraggingTouch);
                DraggingTouch = false;
            }
        }

        XSOEventSystem.Current.EventGrabbedInteractedOverlay();
    }

    private IEnumerator WaitToReleasePointerTouch()
    {
        yield return new WaitForSeconds(0.05f);
        ReleasePointer();
        yield return null;
    }

    /// <summary>
    /// Hides the ripple object, then, if clicks are allowed, maps ActionIndex 0, 1 and 2 to left,
    /// right and middle buttons. A quick action clicks; a hold sends button down on press and
    /// button up on release, and tracks the button so it can be released later. Any other index
    /// only plays the animation.
    /// </summary>
    public void HandleClicksForDesktopWindows(ClickActions clickActions)
    {
        VisualCursorElementClickAnimationOverlay.gameObject.SetActive(false);

        if (InputDevice.InputSource != clickActions.InputSource)
        {
            return;
        }

        // Without click permission nothing is sent, but cursor control is still requested below,
        // so a following click can go through.
        if (CanClickDesktopCursor)
        {
            if (!clickActions.IsHoldingMouseClick)
            {
                AnimateCursorClick();
                switch (clickActions.ActionIndex)
                {
                    case 0:
                        MouseOperations.LMouseClick(XInputManager.sim);
                        break;

                    case 1:
                        MouseOperations.RMouseClick(XInputManager.sim);
                        break;

                    case 2:
                        MouseOperations.MMouseClick(XInputManager.sim);
                        break;
                }
            }
            else
            {
                if (!clickActions.ShouldRelease)
                {
                    AnimateCursorHold();
                    switch (clickActions.ActionIndex)
                    {
                        case 0:
                            HadMouseInputDown = true;
                            MouseOperations.LMouseDown(XInputManager.sim);
                            break;

                        case 1:
                            HadMouseRightInputDown = true;
                            MouseOperations.RMouseDown(XInputManager.sim);
                            break;

                        case 2:
                            HadMouseMiddleInputDown = true;
                            MouseOperations.MMouseDown(XInputManager.sim);
                            break;
                    }
                }

                if (clickActions.ShouldRelease)
                {
                    AnimateCursorClick();
                    switch (clickActions.ActionIndex)
                    {
                        case 0:
                            HadMouseInputDown = false;
                            MouseOperations.LMouseUp(XInputManager.sim);
                            break;

                        case 1:
                            HadMouseRightInputDown = false;
                            MouseOperations.RMouseUp(XInputManager.sim);
                            break;

                        case 2:
                            HadMouseMiddleInputDown = false;
                            MouseOperations.MMouseUp(XInputManager.sim);
                            break;
                    }
                }
            }
            // Starts a freeze of DoubleClickDelay, during which PointerHoverAndStateManagement
            // stops moving the cursor, so a click lands where it was aimed.
            InputDevice.StartClickFreezePeriod(XSettingsManager.Instance.Settings.DoubleClickDelay);
        }

        TakeControlOverCursorIfNotInControl();
        XSOEventSystem.Current.EventGrabbedInteractedOverlay();
    }

    private void TakeControlOverCursorIfNotInControl()
    {
        if (!IsPrimaryInputDevice())
        {
            XSOEventSystem.Current.EventTakeControlOfDesktopCursor(this);
        }
    }
    #endregion
    /// <summary>
    /// When the hover changes, clears the previous web view's pointer, hands window settings to
    /// top-level desktop, window or plugin overlays that are not internal UI, raises the switch and
    /// tooltip events and releases any touch pointer. It then applies or removes the locked tint
    /// once per change.
    /// </summary>
    private void UpdateHoveringOverlay()
    {
        if(CachedHoveringOverlay != HoveringOverlay)
        {
            ClearMouseCursorPositionOnWebViews();
            if((HoveringOverlay.IsDesktopOrWindowCapture || HoveringOverlay.IsPluginApplication) && !HoveringOverlay.IsChildWindow && !HoveringOverlay.IsInternalUI)
            {
                XSOEventSystem.Current.EventTransferOwnershipOfWindowSettings(HoveringOverlay);
            }

            XSOEventSystem.Current.EventSwitchHoveringOverlay(this, HoveringOverlay);
            XSOEventSystem.Current.EventSetTooltipParent(VisualCursorElementOverlay);
            
            CachedHoveringOverlay = HoveringOverlay;

            ReleasePointer();
        }

        // A locked overlay turns the cursor red and fades it from 1 to 0 over 0.5 s.
        // DetermineCursorVisibility leaves opacity alone for locked overlays without a web view,
        // so the fade is not undone there.
        if(HoveringOverlay.IsLocked)
        {
            if (!CursorLocked)
            {
                CursorLocked = true;
                VisualCursorElementOverlay.colorTint = Color.red;
                VisualCursorElementOverlay.opacity = 1f;
                DOTween.To(() => VisualCursorElementOverlay.opacity, x => VisualCursorElementOverlay.opacity = x, 0, 0.5f).SetEase(Ease.Linear);
            }
        }
        else
        {
            if(CursorLocked)
            {
                CursorLocked = false;
                VisualCursorElementOverlay.colorTint = XSettingsManager.Instance.Settings.AccentColor;
            }
        }
    }

    /// <summary>
    /// Moves the previous overlay's web view pointer to (0, 0) and then to (1, 1).
    /// </summary>
    private void ClearMouseCursorPositionOnWebViews()
    {
        if(CachedHoveringOverlay != null)
        {
            if(CachedHoveringOverlay.WebViewHandler != null)
            {
                var _WebView = CachedHoveringOverlay.WebViewHandler.WebView as IWithMovablePointer;
                _WebView.MovePointer(Vector2.zero, false);
                _WebView.MovePointer(Vector2.one, false);
            }
        }
    }

    /// <summary>
    /// Ignores stick deflection of 0.2 or less. Captured windows get whole wheel clicks at a steady
    /// rate, while plugin web views get a continuous scroll at the normalized cursor.
    /// </summary>
    private void HandleScrolling()
    {
        float DeadZone = 0.2f;

        float SignedAxis = InputDevice.NormalizedScrollAxis.y;
        float Axis = Mathf.Abs(SignedAxis);

        if (Axis <= DeadZone || ScrollClicksPerSecond <= 0f)
        {
            return;
        }

        if (HoveringOverlay.IsDesktopOrWindowCapture)
        {
            // Example: deflection 0.6 at 10 clicks/s, ScrollSpeed 1 and 90 fps adds about 0.067
            // per frame, so one wheel click is sent roughly every 15 frames, with its sign taken
            // from the stick.
            _tickAccumulator += Axis * ScrollClicksPerSecond * XSettingsManager.Instance.Settings.ScrollSpeed * Time.deltaTime;

            int Clicks = (int)_tickAccumulator;
            if (Clicks <= 0)
            {
                return;
            }

            _tickAccumulator -= Clicks;

            if (HoveringOverlay.IsDesktopOrWindowCapture)
            {
                MouseOperations.Scroll((SignedAxis > 0 ? 1 : -1) * Clicks, XInputManager.sim);
            }
        }
        else if(HoveringOverlay.IsPluginApplication)
        {
            // The web view scroll delta is negated in y, so pushing the stick up scrolls the page
            // the opposite way to the raw axis.
            float Delta = SignedAxis * XSettingsManager.Instance.Settings.ScrollSpeed * Time.deltaTime;

            HoveringOverlay.WebViewHandler.WebView.Scroll(new Vector2(0, -Delta), CursorUVNormalized);
        }

    }
    #endregion
    #region Window Management
    /// <summary>
    /// Handler for the grab and drop input of this device. A grab can only start while hovering an
    /// overlay; a release always drops whatever is held, even off every overlay.
    /// </summary>
    private void GrabDropOverlay(SteamVR_Input_Sources source, bool grabbed)
    {
        if (source != InputDevice.InputSource)
        {
            return;
        }

        if (HoveringOverlay != null)
        {
            GrabbingOverlay = grabbed;
        }

        // Drop is called directly here rather than waiting for the next edit-mode frame, so
        // releasing also drops an overlay held when edit mode is off.
        if (HeldOverlay != null && !grabbed)
        {
            Drop();
            GrabbingOverlay = grabbed;
        }
    }
    #endregion
    /// <summary>
    /// A head-bound raycaster gets the simulation-mode push and scale handlers plus desktop clicks,
    /// while all others get UI press and release plus desktop clicks. Every raycaster also gets
    /// grab/drop, overlay updates and input-method switches.
    /// </summary>
    private void SubscribeToEvents()
    {
        if (DeviceIdx == DeviceIdxFetch.Head)
        {
            XInputManager.SimMode_PushWindow += SimModePushWindow;
            XInputManager.SimMode_ScaleWindow += SimModeScaleWindow;

            XSOEventSystem.OnDesktopClick += OnClick;
        }
        else
        {
            XSOEventSystem.OnUIClickDown += OnGuiPressDown;
            XSOEventSystem.OnUIClickUp += OnGuiPressUp;
            XSOEventSystem.OnDesktopClick += OnClick;
        }

        XSOEventSystem.OnInputGrabDrop += GrabDropOverlay;
        XSOEventSystem.OnUpdatedOverlay += SyncedOverlayUpdate;
        XSOEventSystem.OnSwitchInputMethod += ReleasePointer;
    }

    /// <summary>
    /// Detaches exactly the set that SubscribeToEvents attached for the same DeviceIdx, then logs
    /// the device and its index name.
    /// </summary>
    private void UnsubscribeFromEvents()
    {
        string idxName = System.Enum.GetName(typeof(DeviceIdxFetch), DeviceIdx);

        if (DeviceIdx == DeviceIdxFetch.Head)
        {
            XInputManager.SimMode_PushWindow -= SimModePushWindow;
            XInputManager.SimMode_ScaleWindow -= SimModeScaleWindow;

            XSOEventSystem.OnDesktopClick -= OnClick;
        }
        else
        {
            XSOEventSystem.OnUIClickDown -= OnGuiPressDown;
            XSOEventSystem.OnUIClickUp -= OnGuiPressUp;
            XSOEventSystem.OnDesktopClick -= OnClick;
        }

        XSOEventSystem.OnInputGrabDrop -= GrabDropOverlay;
        XSOEventSystem.OnUpdatedOverlay -= SyncedOverlayUpdate;
        XSOEventSystem.OnSwitchInputMethod -= ReleasePointer;
        XSOverlay.XSTools.log($"Device {gameObject.name} unsubscribed to events for {idxName}! This is likely due to the device turning off!");
    }
    #region Simulation Mode

    /// <summary>
    /// Simulation-mode keys scale or push whatever overlay the head pointer hovers, and do nothing
    /// without a hover.
    /// </summary>
    private void SimModeScaleWindow(int direction)
    {
        if(HoveringOverlay != null)
        {
            WindowMovementManager.DoScaleWindow(direction, HoveringOverlay);
        }
    }

    private void SimModePushWindow(int direction)
    {
        if(HoveringOverlay != null)
        {
            WindowMovementManager.PushWindow(HoveringOverlay, direction);
        }
    }
    #endregion
    #endregion

    #region Util
    /// <summary>
    /// Primary means DesktopCursorManager currently names this raycaster as the desktop cursor's
    /// input device.
    /// </summary>
    private bool IsPrimaryInputDevice()
    {
        return DesktopCursorManager.Instance.GetCurrentInputDevice() == this;
    }
    /// <summary>
    /// Both trigger choices read the same TriggerDepth action on this raycaster's input device, so
    /// left and right give the same result here.
    /// </summary>
    private float GetTriggerAxis()
    {
        float final = 0;

        switch (ScaleAxis)
        {
            case MouseInputDevice.ActivationAxis.None:
                final = 0f;
                break;

            case MouseInputDevice.ActivationAxis.LeftTrigger:
                final = InputDevice.TriggerDepth.axis;
                break;

            case MouseInputDevice.ActivationAxis.RightTrigger:
                final = InputDevice.TriggerDepth.axis;
                break;

            case MouseInputDevice.ActivationAxis.SimulationModeButton:
                final = 0f;
                break;
        }

        return final;
    }
    /// <summary>
    /// Head and hand indices come from the pose handler. All other values give 0, which in OpenVR
    /// is the HMD's index, so pose rays and haptics for them target the headset.
    /// </summary>
    private uint GetIdxFromSteamVRForDevice()
    {
        uint final = 0;

        switch (DeviceIdx)
        {
            case DeviceIdxFetch.None:
                final = 0;
                break;
            case DeviceIdxFetch.Head:
                final = SteamVRHandler.poseHandler.hmdIndex;
                break;
            case DeviceIdxFetch.LeftHand:
                final = SteamVRHandler.poseHandler.leftIndex;
                break;
            case DeviceIdxFetch.RightHand:
                final = SteamVRHandler.poseHandler.rightIndex;
                break;
        }

        return final;
    }
    #endregion
    #region Reset Behaviors
    /// <summary>
    /// Waits 0.3 s and, if the pointer is still off every overlay, sends button-up for each mouse
    /// button this raycaster had pressed, so a drag that leaves the window does not stay pressed.
    /// </summary>
    private IEnumerator MouseRelease()
    {
        TimerForMouseReleaseActive = true;
        yield return new WaitForSeconds(0.3f);

        if (HoveringOverlay == null)
        {
            if (HadMouseInputDown)
            {
                MouseOperations.LMouseUp(XInputManager.sim);
            }

            if (HadMouseRightInputDown)
            {
                MouseOperations.RMouseUp(XInputManager.sim);
            }
            if (HadMouseMiddleInputDown)
            {
                MouseOperations.MMouseUp(XInputManager.sim);
            }
        }

        TimerForMouseReleaseActive = false;
        yield return null;
    }
    #endregion
}
#endregion
#endregion
