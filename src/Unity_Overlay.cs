using System.Collections.Generic;
using UnityEngine;
using uWindowCapture;
using Valve.VR;
using Vuplex.WebView;
using XSOverlay;

/// <summary>
/// The overlay component: one OpenVR overlay (overlayKey, overlayName -> handle) that shows
/// overlayTexture at this object's pose, or relative to a tracked device when its
/// Overlay_TrackDevice names one. Properties and the pose are sent every frame; the texture is
/// submitted at ActiveUpdateRateFPS while a pointer hovers or holds the overlay and at
/// InactiveUpdateFPS otherwise.
/// </summary>
public class Unity_Overlay : MonoBehaviour
{
    public enum OverlayTrackedDevice
    {
        None,
        HMD,
        LeftHand,
        RightHand
    }

    #region Identity
    public string overlayKey = "";
    public string overlayName = "";
    public ulong handle;
    public GameObject overlayRootObject;
    public Camera cameraForTexture;
    public UwcWindowTexture WindowCaptureAPI;
    public WebViewPrefab WebViewHandler;
    public XSOverlay.WebApp.OverlayWebView OverlayWebView;
    #endregion

    #region Texture
    public Texture overlayTexture;
    public int renderTexWidthOverride;
    public int renderTexHeightOverride;
    public bool isTextureSpaceFlipped;
    #endregion

    #region Size, opacity and colour
    public float widthInMeters = 1f;
    public float savedWidthInMeters;
    public float UntouchedWidthInMeters;
    public float OriginalWidthInMeters;
    public float LayoutWidthInMeters;

    public float opacity = 1f;
    public float UntouchedOpacity;
    public float LayoutOpacity;
    // The opacity to come back to after auto-hide faded the overlay out.
    public float CachedTransitionAlpha = 1f;

    // Callers fold Brightness into colorTint (NightLight, the API's Brightness setting), so the
    // tint is sent as it is.
    public Color colorTint = Color.white;
    public float Brightness = 1f;

    // Signed so that callers can place an overlay below another (Raycaster's click sprite);
    // OpenVR's order is unsigned, so SortOrderBase is added when it is sent.
    public int SortOrder;
    #endregion

    #region Curve
    // OpenVR's curvature: 0 is flat, 1 a closed cylinder.
    public float overlayCurveRadius;
    public float overlayCachedCurveRadius;
    public bool OverlayCanBeCurved = true;
    public bool OverlayIsWithinCurveRange;
    public bool IsDoneAdjustingCurve;
    #endregion

    #region Rotation
    public bool IsRotated90;
    public bool IsRotated180;
    public bool IsRotated270;
    public bool WasRotated90;
    public bool WasRotated270;
    #endregion

    #region State
    public bool IsHeld;
    public bool IsBeingScaled;
    public bool isMoveable = true;
    public bool isPinned;
    public bool IsWindowInteractionLocked;
    public bool IsLocked;
    public bool IsFacingAwayFromHand;
    public bool IsAnimating;

    // Auto-hide: the overlay fades out while it is outside the head's view (OverlayClipAngle; for
    // the wrist, HideWristOverlay and WristClipAngle). IsHidden is true while it is faded out.
    public bool IsVisionClipping;
    public bool IsHidden;
    // Set while the overlay is despawned (OVR_SpawnDespawnOverlay): nothing is shown.
    public bool IsPaused;
    // Whether OpenVR shows the overlay, as last read back from the runtime.
    public bool isVisible;

    public bool IsDesktopCapture;
    public bool IsWindowCapture;
    public bool IsDesktopOrWindowCapture { get { return IsDesktopCapture || IsWindowCapture; } }
    public bool IsPluginApplication;
    public bool IsChildWindow;
    public bool IsInternalUI;
    public bool IsWristOverlay;

    public bool IsValidRaycastTarget = true;
    public bool UseCursorSmoothing;
    public float CursorScalarMultiplier = 1f;

    public bool IsSwitcherGrab;
    public bool IsSwitcherGrabFlag;
    public bool IsSwitcherScaleable;

    public bool LoadedFromLayout;
    public bool LayoutFlaggedForDeletion;
    public bool QueuedToForceLayoutOpacityLoad;
    public bool QueuedToForcePositionUpdate;
    public bool QueuedToForceParentUpdate;

    public bool IsAttachedToDevice;
    // A world-space stand-in of a device-attached overlay: it is parented to the device's scene
    // object and carries the overlay's device-relative pose as its local pose.
    public GameObject WorldSpaceSceneImpostor;
    #endregion

    #region Update rate
    public int ActiveUpdateRateFPS = 60;
    public int InactiveUpdateFPS = 15;
    // The rate in use this frame.
    public int UpdateRateFPS;
    // Submit every frame, at the rate the frame loop follows the headset.
    public bool SyncUpdateRateToHMDRefreshRate;
    #endregion

    private const int SortOrderBase = 100;
    private const float VisionFadeSeconds = 0.25f;

    private static Unity_SteamVR_Handler SteamVRHandler;

    private bool UseInvertedBounds;
    private bool Registered;
    private bool FadingIn;
    private string FailedKey;
    private float TimeSinceSubmit = float.MaxValue;
    private readonly List<Raycaster> HoveringRaycasters = new List<Raycaster>();

    // True while a pointer hovers the overlay.
    public bool IsActive { get { return HoveringRaycasters.Count > 0; } }

    // The canvas cursor of the last pointer that hovered the overlay.
    public GameObject CurrentPrimaryCursor
    {
        get
        {
            if (HoveringRaycasters.Count == 0)
            {
                return null;
            }
            return HoveringRaycasters[HoveringRaycasters.Count - 1].CursorCanvasElement;
        }
    }

    public OverlayTrackedDevice deviceToTrack
    {
        get
        {
            Overlay_TrackDevice tracker = GetComponent<Overlay_TrackDevice>();
            return tracker != null ? tracker.TrackedDevice : OverlayTrackedDevice.None;
        }
    }

    private void Awake()
    {
        // A clone made by Instantiate starts without the original's runtime overlay and impostor.
        handle = 0;
        WorldSpaceSceneImpostor = null;
    }

    private void OnEnable()
    {
        XSOEventSystem.OnSwitchHoveringOverlay += OnSwitchHoveringOverlay;
        Register();
        TimeSinceSubmit = float.MaxValue;

        if (QueuedToForceLayoutOpacityLoad)
        {
            QueuedToForceLayoutOpacityLoad = false;
            opacity = LayoutOpacity;
        }
    }

    private void OnDisable()
    {
        XSOEventSystem.OnSwitchHoveringOverlay -= OnSwitchHoveringOverlay;
        HoveringRaycasters.Clear();

        if (Registered && Overlay_Manager.Instance != null && Overlay_Manager.Instance.AllSceneOverlays != null)
        {
            Overlay_Manager.Instance.AllSceneOverlays.Remove(this);
        }
        Registered = false;

        if (handle != 0 && OpenVR.Overlay != null)
        {
            OpenVR.Overlay.HideOverlay(handle);
        }
        isVisible = false;
    }

    private void OnDestroy()
    {
        if (handle != 0 && OpenVR.Overlay != null)
        {
            OpenVR.Overlay.DestroyOverlay(handle);
        }
        handle = 0;

        if (WorldSpaceSceneImpostor != null)
        {
            Destroy(WorldSpaceSceneImpostor);
        }
    }

    // LateUpdate, so that the poses and values set in Update this frame are the ones sent.
    private void LateUpdate()
    {
        Register();

        if (!CreateOverlay())
        {
            return;
        }

        // A device-attached overlay is grabbed, aimed at and measured through its impostor.
        if (IsAttachedToDevice && WorldSpaceSceneImpostor == null)
        {
            SetUpWorldSpaceAttachedDummy();
        }
        UpdateVisionClipping();
        UpdateImpostor();

        bool interacted = IsActive || IsHeld || IsBeingScaled;
        UpdateRateFPS = interacted ? ActiveUpdateRateFPS : InactiveUpdateFPS;

        SendProperties();
        SendTransform();

        TimeSinceSubmit += Time.deltaTime;
        bool due = SyncUpdateRateToHMDRefreshRate || UpdateRateFPS <= 0 || TimeSinceSubmit >= 1f / UpdateRateFPS;

        if (due || QueuedToForcePositionUpdate || QueuedToForceParentUpdate)
        {
            QueuedToForcePositionUpdate = false;
            QueuedToForceParentUpdate = false;

            if (SubmitTexture())
            {
                TimeSinceSubmit = 0f;
                // Pointers move the desktop cursor and scroll on each frame this announces, for
                // whichever overlay they hover, so only a hovered overlay announces its frames.
                if (IsActive && XSOEventSystem.Current != null)
                {
                    XSOEventSystem.Current.EventUpdatedOverlay(this);
                }
            }
        }
    }

    public void ForceUpdateLatestTextureResult()
    {
        if (CreateOverlay())
        {
            SubmitTexture();
        }
    }

    public void SetTextureBoundsToInvertedBounds()
    {
        UseInvertedBounds = true;
    }

    public void SetUpWorldSpaceAttachedDummy()
    {
        if (WorldSpaceSceneImpostor == null)
        {
            WorldSpaceSceneImpostor = new GameObject(gameObject.name + ".WorldSpaceImpostor");
        }
        UpdateImpostor();
    }

    // The scene object that follows the device, or null when there is none.
    public Transform GetTransformLocationForSteamVRDevice(OverlayTrackedDevice device)
    {
        if (SteamVRHandler == null)
        {
            SteamVRHandler = Overlay_Manager.svr != null ? Overlay_Manager.svr : FindObjectOfType<Unity_SteamVR_Handler>();
        }
        if (SteamVRHandler == null)
        {
            return null;
        }

        GameObject deviceObject = null;
        switch (device)
        {
            case OverlayTrackedDevice.HMD:
                deviceObject = SteamVRHandler.hmdObject;
                break;
            case OverlayTrackedDevice.LeftHand:
                deviceObject = SteamVRHandler.leftTrackerObj;
                break;
            case OverlayTrackedDevice.RightHand:
                deviceObject = SteamVRHandler.rightTrackerObj;
                break;
        }
        return deviceObject != null ? deviceObject.transform : null;
    }

    private void Register()
    {
        if (Registered || Overlay_Manager.Instance == null)
        {
            return;
        }

        if (Overlay_Manager.Instance.AllSceneOverlays == null)
        {
            Overlay_Manager.Instance.AllSceneOverlays = new List<Unity_Overlay>();
        }
        if (!Overlay_Manager.Instance.AllSceneOverlays.Contains(this))
        {
            Overlay_Manager.Instance.AllSceneOverlays.Add(this);
        }
        Registered = true;
    }

    // Creates the OpenVR overlay once the runtime is up; a key that is refused is not tried again.
    private bool CreateOverlay()
    {
        if (OpenVR.Overlay == null)
        {
            return false;
        }
        if (handle != 0)
        {
            return true;
        }

        string key = string.IsNullOrEmpty(overlayKey) ? gameObject.name : overlayKey;
        if (key == FailedKey)
        {
            return false;
        }

        string displayName = string.IsNullOrEmpty(overlayName) ? key : overlayName;
        EVROverlayError error = OpenVR.Overlay.CreateOverlay(key, displayName, ref handle);
        if (error != EVROverlayError.None)
        {
            handle = 0;
            FailedKey = key;
            XSTools.logErr($"Could not create overlay {key}: {error}");
            return false;
        }
        return true;
    }

    private void SendProperties()
    {
        CVROverlay overlay = OpenVR.Overlay;

        overlay.SetOverlayAlpha(handle, Mathf.Clamp01(opacity));
        overlay.SetOverlayColor(handle, colorTint.r, colorTint.g, colorTint.b);
        overlay.SetOverlayCurvature(handle, Mathf.Clamp01(overlayCurveRadius));
        overlay.SetOverlaySortOrder(handle, (uint)Mathf.Max(0, SortOrder + SortOrderBase));

        if (widthInMeters > 0f)
        {
            overlay.SetOverlayWidthInMeters(handle, widthInMeters);
        }

        VRTextureBounds_t bounds = new VRTextureBounds_t { uMin = 0f, uMax = 1f, vMin = 0f, vMax = 1f };
        if (UseInvertedBounds || isTextureSpaceFlipped)
        {
            bounds.vMin = 1f;
            bounds.vMax = 0f;
        }
        overlay.SetOverlayTextureBounds(handle, ref bounds);

        bool show = !IsPaused && overlayTexture != null && opacity > 0f && widthInMeters > 0f;
        if (show)
        {
            overlay.ShowOverlay(handle);
        }
        else
        {
            overlay.HideOverlay(handle);
        }
        isVisible = overlay.IsOverlayVisible(handle);
    }

    // Absolute from the world pose, or, while a device is tracked, relative to that device from
    // the local pose (attached overlays hold their device-relative pose in their transform).
    private void SendTransform()
    {
        Overlay_TrackDevice tracker = GetComponent<Overlay_TrackDevice>();

        if (tracker != null && tracker.IsTrackingDevice)
        {
            uint deviceIndex = tracker.DeviceIndex;
            if (deviceIndex == OpenVR.k_unTrackedDeviceIndexInvalid)
            {
                return;
            }

            HmdMatrix34_t relative = new SteamVR_Utils.RigidTransform(transform.localPosition, transform.localRotation).ToHmdMatrix34();
            OpenVR.Overlay.SetOverlayTransformTrackedDeviceRelative(handle, deviceIndex, ref relative);
            return;
        }

        ETrackingUniverseOrigin origin = OVR_Pose_Handler.instance != null ? OVR_Pose_Handler.instance.trackingSpace : ETrackingUniverseOrigin.TrackingUniverseStanding;
        HmdMatrix34_t absolute = new SteamVR_Utils.RigidTransform(transform.position, transform.rotation).ToHmdMatrix34();
        OpenVR.Overlay.SetOverlayTransformAbsolute(handle, origin, ref absolute);
    }

    private bool SubmitTexture()
    {
        if (overlayTexture == null)
        {
            return false;
        }

        Texture_t texture = new Texture_t
        {
            handle = overlayTexture.GetNativeTexturePtr(),
            eType = ETextureType.DirectX,
            eColorSpace = EColorSpace.Auto
        };
        OpenVR.Overlay.SetOverlayTexture(handle, ref texture);
        return true;
    }

    private void UpdateImpostor()
    {
        if (WorldSpaceSceneImpostor == null)
        {
            return;
        }

        Transform impostor = WorldSpaceSceneImpostor.transform;
        Overlay_TrackDevice tracker = GetComponent<Overlay_TrackDevice>();

        if (tracker != null && tracker.IsTrackingDevice)
        {
            Transform device = GetTransformLocationForSteamVRDevice(tracker.TrackedDevice);
            if (impostor.parent != device)
            {
                impostor.SetParent(device, false);
            }
            impostor.localPosition = transform.localPosition;
            impostor.localRotation = transform.localRotation;
        }
        else
        {
            if (impostor.parent != null)
            {
                impostor.SetParent(null, false);
            }
            impostor.position = transform.position;
            impostor.rotation = transform.rotation;
        }
    }

    private void UpdateVisionClipping()
    {
        bool clip = IsVisionClipping;
        float clipAngle = 0f;
        if (XSettingsManager.Instance != null && XSettingsManager.Instance.Settings != null)
        {
            clipAngle = XSettingsManager.Instance.Settings.OverlayClipAngle;
            if (IsWristOverlay)
            {
                clip = XSettingsManager.Instance.Settings.HideWristOverlay;
                clipAngle = XSettingsManager.Instance.Settings.WristClipAngle;
            }
        }

        bool outOfView = false;
        Transform head = Overlay_Manager.Instance != null ? Overlay_Manager.Instance.head : null;
        if (clip && head != null)
        {
            Vector3 position = WorldSpaceSceneImpostor != null ? WorldSpaceSceneImpostor.transform.position : transform.position;
            outOfView = Vector3.Angle(head.forward, position - head.position) > clipAngle;
        }

        if (outOfView)
        {
            if (!IsHidden)
            {
                if (!FadingIn)
                {
                    CachedTransitionAlpha = opacity;
                }
                IsHidden = true;
                FadingIn = false;
            }
            // The wrist comes back at the opacity last asked for (WristOverlay.SetOpacity).
            if (IsWristOverlay && UntouchedOpacity > 0f)
            {
                CachedTransitionAlpha = UntouchedOpacity;
            }
            opacity = Mathf.MoveTowards(opacity, 0f, Time.deltaTime / VisionFadeSeconds);
        }
        else if (IsHidden || FadingIn)
        {
            IsHidden = false;
            opacity = Mathf.MoveTowards(opacity, CachedTransitionAlpha, Time.deltaTime / VisionFadeSeconds);
            FadingIn = opacity != CachedTransitionAlpha;
        }
        else
        {
            CachedTransitionAlpha = opacity;
        }
    }

    private void OnSwitchHoveringOverlay(Raycaster raycaster, Unity_Overlay overlay)
    {
        HoveringRaycasters.Remove(raycaster);
        if (overlay == this && raycaster != null)
        {
            HoveringRaycasters.Add(raycaster);
        }
    }
}
