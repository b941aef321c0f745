/*
 * Acts as a process-wide broadcast hub: every event is static, and each has a public instance
 * method that raises it through ?.Invoke, so raising one with no subscribers does nothing.
 * Subscribers attach to the static events directly, while publishers go through the Current
 * instance, as OverlayWebView and XSTools.logErr do. Awake keeps the first component as Current
 * and destroys any later one. The class also holds a static analytics client and a CurrentOverlay
 * value of overlay fields.
 */
using System;
using System.Collections.Generic;
using static XSOverlay.Websockets.API.Objects;
using Valve.VR;
using UnityEngine;

namespace XSOverlay
{
    public class XSOEventSystem : MonoBehaviour {
        #region EVENTS

        /// <summary>
        /// Being static, these outlive any instance: a subscriber must remove its handler itself,
        /// as OverlayWebView does in OnDestroy, or the delegate keeps the subscriber reachable and
        /// callable after it is gone.
        /// </summary>
        public static event Action<uWindowCapture.UwcWindow> OnWindowIconCaptured;
        public static event Action<uWindowCapture.UwcWindow> OnWindowTitleUpdated;
        public static event Action OnDevicesPolled;
        public static event Action OnUpdateTime;
        public static event Action<TimeInformation> OnUpdateHour;
        public static event Action<bool> OnToggleLayoutMode;
        public static event Action<bool> OnToggleSteamVRDashboard;
        public static event Action OnWindowListUpdated;
        public static event Action OnUpdateMediaPlayer;
        public static event Action<int> OnShowWindowSettings;
        public static event Action<Unity_Overlay, int> OnSetOverlayCaptureTarget;
        public static event Action<float> OnSetPointerScale;
        /// <summary>
        /// OnUpdatedTheme, OnUpdateMainColorTheme and OnUpdateAccentColors share the (Color, bool)
        /// shape; their raise methods name the bool useOptionalColor and pass it alongside the
        /// colour.
        /// </summary>
        public static event Action<Color, bool> OnUpdatedTheme;
        public static event Action OnUpdateWebAppThemes;
        public static event Action<Unity_Overlay> OnUpdatedOverlay;
        public static event Action<Unity_Overlay> OnPinOverlay;
        public static event Action<Unity_Overlay> OnLockOverlay;
        public static event Action<Unity_Overlay> OnInputBlockOverlay;
        public static event Action<Unity_Overlay> OnAutoHideOverlay;
        public static event Action<Unity_Overlay> OnDeleteOverlay;
        public static event Action<Unity_Overlay> OnPullWindowToFront;
        /// <summary>
        /// OverlayWebView subscribes once per view, so every view receives each switch and compares
        /// the overlay argument against its own.
        /// </summary>
        public static event Action<Raycaster, Unity_Overlay> OnSwitchHoveringOverlay;
        public static event Action<Unity_Overlay> OnTransferOwnershipOfWindowSettings;
        public static event Action<GameObject, bool> OnHoldingButton;
        public static event Action<Unity_Overlay, Raycaster.DeviceIdxFetch, bool> OnGrabbedOrDroppedOverlay;
        public static event Action OnGrabbedInteractedOverlay;
        public static event Action<ClickActions> OnDesktopClick;
        public static event Action OnDesktopScroll;
        public static event Action<SteamVR_Input_Sources> OnUIClickDown;
        public static event Action<SteamVR_Input_Sources> OnUIClickUp;
        public static event Action<SteamVR_Input_Sources, Unity_Overlay> OnConfigureWindow;
        public static event Action<SteamVR_Input_Sources, bool> OnInputGrabDrop;
        public static event Action<bool> OnSetNightLight;
        public static event Action<Color, bool> OnUpdateMainColorTheme;
        public static event Action<Color, bool> OnUpdateAccentColors;
        public static event Action OnSwitchInputMethod;
        public static event Action UpdateTooltipVisibility;
        public static event Action<NotificationObject> OnQueueNotification;
        public static event Action<Dictionary<string, object>, bool> OnSendAnalytics;
        public static event Action<string, object> OnSendAnalyticsSimple;
        public static event Action<string, string> OnSendAnalyticsError;
        public static event Action OnSteamVRConnected;
        public static event Action<bool> OnShowTooltip;
        public static event Action<Unity_Overlay> OnSetTooltipParent;
        public static event Action OnChangedSetting;
        public static event Action<uint> OnVRDeviceAdded;
        public static event Action<uint> OnVRDeviceRemoved;
        public static event Action<uint, uint> OnVRDeviceChanged;
        public static event Action OnSubModulesLaunched;
        public static event Action OnServerBridgeReady;
        public static event Action OnLanguageMapUpdated;
        public static event Action<string, bool> OnInternalWebUIInitialized;
        public static event Action<string, int> OnWindowToolbarButtonClick;
        public static event Action<Unity_Overlay> OnDeleteWindowClick;
        /// <summary>
        /// Broadcast to every OverlayWebView; the argument selects which view rebuilds its
        /// collision texture, and every other view ignores it.
        /// </summary>
        public static event Action<XSOverlay.WebApp.OverlayWebView> UpdateWebviewCollision;
        public static event Action<XSOverlay.WebApp.OverlayWebView> UpdateWebviewResolution;
        public static event Action<string> OnUpdateSystemRuntimeInformation;
        /// <summary>
        /// Raised from the end of OverlayWebView.Awake, after the view is initialised and its page
        /// load has started.
        /// </summary>
        public static event Action<XSOverlay.WebApp.OverlayWebView> OnRegisterWebviewOverlay;
        public static event Action<bool> OnStartStopPerformanceMonitor;
        public static event Action<Raycaster> OnTakeControlOfDesktopCursor;
        public static event Action<Raycaster> OnReleaseControlOfDesktopCursor;
        public static event Action<KeyboardKey.VirtualKeyEventData> OnKeyboardEvent;
        public static event Action<KeyboardKey.VirtualKeyEventData> OnKeyboardEventHold;
        public static event Action<WPMTracker.KeyboardTypingSessionAnalytics> OnTypingSessionAnalytics;
        public static event Action OnAnalyticsHeartbeat;
        #endregion
        #region EVENT CALLS

        /// <summary>
        /// Each method below raises its matching event. ?.Invoke reads the delegate field once, so
        /// a handler removed between check and call cannot cause a null call; handlers run
        /// synchronously on the caller's thread in subscription order, and an exception from one
        /// skips the rest and reaches the caller.
        /// </summary>
        public void EventWindowTitleUpdated(uWindowCapture.UwcWindow w) { OnWindowTitleUpdated?.Invoke(w); }
        public void EventWindowIconCaptured(uWindowCapture.UwcWindow w) { OnWindowIconCaptured?.Invoke(w); }
        public void EventDevicesPolled() { OnDevicesPolled?.Invoke(); }
        public void EventUpdateTime() { OnUpdateTime?.Invoke(); }
        public void EventUpdateHour(TimeInformation timeInformation) { OnUpdateHour?.Invoke(timeInformation); }
        public void EventToggleLayoutMode(bool layoutMode) { OnToggleLayoutMode?.Invoke(layoutMode); }
        public void EventToggleSteamVRDashboard(bool dashboardOpen) { OnToggleSteamVRDashboard?.Invoke(dashboardOpen); }
        public void EventWindowListUpdated() { OnWindowListUpdated?.Invoke(); }
        public void EventUpdateMediaPlayer() { OnUpdateMediaPlayer?.Invoke(); }
        public void EventShowWindowSettings(int index) { OnShowWindowSettings?.Invoke(index); }
        public void EventUpdatedTheme(Color optionalColor, bool useOptionalColor) { OnUpdatedTheme?.Invoke(optionalColor, useOptionalColor); }
        public void EventUpdateWebAppThemes() { OnUpdateWebAppThemes?.Invoke(); }
        public void EventUpdatedOverlay(Unity_Overlay overlay) { OnUpdatedOverlay?.Invoke(overlay); }
        public void EventPinOverlay(Unity_Overlay overlay) { OnPinOverlay?.Invoke(overlay); }
        public void EventLockOverlay(Unity_Overlay overlay) { OnLockOverlay?.Invoke(overlay); }
        public void EventInputBlockOverlay(Unity_Overlay overlay) { OnInputBlockOverlay?.Invoke(overlay); }
        public void EventAutoHideOverlay(Unity_Overlay overlay) { OnAutoHideOverlay?.Invoke(overlay); }
        public void EventDeleteOverlay(Unity_Overlay overlay) { OnDeleteOverlay?.Invoke(overlay); }
        public void EventPullWindowToFront(Unity_Overlay overlay) { OnPullWindowToFront?.Invoke(overlay); }
        public void EventSwitchHoveringOverlay(Raycaster raycaster, Unity_Overlay overlay) { OnSwitchHoveringOverlay?.Invoke(raycaster, overlay); }
        public void EventTransferOwnershipOfWindowSettings(Unity_Overlay overlay) { OnTransferOwnershipOfWindowSettings?.Invoke(overlay); }
        public void EventHoldingButton(GameObject button, bool shouldHoldButton) { OnHoldingButton?.Invoke(button, shouldHoldButton); }
        public void EventDesktopClick(ClickActions clickActions) { OnDesktopClick?.Invoke(clickActions); }
        public void EventDesktopScroll() { OnDesktopScroll?.Invoke(); }
        public void EventUIClickDown(SteamVR_Input_Sources inputSource) { OnUIClickDown?.Invoke(inputSource); }
        public void EventUIClickUp(SteamVR_Input_Sources inputSource) { OnUIClickUp?.Invoke(inputSource); }
        public void EventConfigureWindow(SteamVR_Input_Sources inputSource, Unity_Overlay overlay) { OnConfigureWindow?.Invoke(inputSource, overlay); }
        public void EventInputGrabDrop(SteamVR_Input_Sources inputSource, bool grabDrop) { OnInputGrabDrop?.Invoke(inputSource, grabDrop); }
        public void EventGrabbedOrDroppedOverlay(Unity_Overlay overlay, Raycaster.DeviceIdxFetch device, bool grabbed) { OnGrabbedOrDroppedOverlay?.Invoke(overlay, device, grabbed); }
        public void EventGrabbedInteractedOverlay() { OnGrabbedInteractedOverlay?.Invoke(); }
        public void EventSetNightLight(bool toNightLight) { OnSetNightLight?.Invoke(toNightLight); }
        public void EventUpdateMainColorTheme(Color optionalColor, bool useOptionalColor) { OnUpdateMainColorTheme?.Invoke(optionalColor, useOptionalColor); }
        public void EventUpdateAccentColors(Color optionalColor, bool useOptionalColor) { OnUpdateAccentColors?.Invoke(optionalColor, useOptionalColor); }
        public void EventSwitchInputMethod() { OnSwitchInputMethod?.Invoke(); }
        /// <summary>
        /// Raises UpdateTooltipVisibility, the one event here without the On prefix.
        /// </summary>
        public void EventUpdateTooltipVisibility() { UpdateTooltipVisibility?.Invoke(); }
        public void EventQueueNotification(NotificationObject notificationContents) { OnQueueNotification?.Invoke(notificationContents); }
        public void EventSetOverlayCaptureTarget(Unity_Overlay overlay, int targetWindowId) { OnSetOverlayCaptureTarget?.Invoke(overlay, targetWindowId); }
        /// <summary>
        /// Raises OnSendAnalytics; the same dictionary reference reaches every subscriber, so a
        /// handler that changes it changes what later handlers see.
        /// </summary>
        public void EventAnalytics(Dictionary<string, object> data, bool forceNow) { OnSendAnalytics?.Invoke(data, forceNow); }
        /// <summary>
        /// Raises OnSendAnalyticsError; XSTools.logErr calls this with the formatted log line and
        /// an empty stack trace.
        /// </summary>
        public void EventAnalyticsError(string error, string stacktrace) { OnSendAnalyticsError?.Invoke(error, stacktrace); }
        public void EventAnalyticsSimple(string eventName, object eventData) { OnSendAnalyticsSimple?.Invoke(eventName, eventData); }
        public void EventSteamVRConnected() { OnSteamVRConnected?.Invoke(); }
        public void EventShowTooltip(bool show) { OnShowTooltip?.Invoke(show); }
        public void EventSetTooltipParent(Unity_Overlay parent) { OnSetTooltipParent?.Invoke(parent); }
        public void EventSetPointerScale(float scale) { OnSetPointerScale?.Invoke(scale); }
        public void EventChangedSetting() { OnChangedSetting?.Invoke(); }
        /// <summary>
        /// The three device methods carry an extra On in their names but raise OnVRDeviceAdded,
        /// OnVRDeviceRemoved and OnVRDeviceChanged as usual.
        /// </summary>
        public void EventOnVRDeviceAdded(uint deviceId) { OnVRDeviceAdded?.Invoke(deviceId); }
        public void EventOnVRDeviceRemoved(uint deviceId) { OnVRDeviceRemoved?.Invoke(deviceId); }
        public void EventOnVRDeviceChanged(uint srcId, uint targetId) { OnVRDeviceChanged?.Invoke(srcId, targetId); }
        public void EventSubModulesLaunched() { OnSubModulesLaunched?.Invoke(); }
        public void EventServerBridgeReady() { OnServerBridgeReady?.Invoke(); }
        public void EventLanguageMapUpdated() { OnLanguageMapUpdated?.Invoke(); }
        public void EventInternalWebUIInitialized(string url, bool success) { OnInternalWebUIInitialized?.Invoke(url, success); }
        public void EventWindowToolbarButtonClick(string buttonName, int windowId) { OnWindowToolbarButtonClick?.Invoke(buttonName, windowId); }
        public void EventDeleteWindowClick(Unity_Overlay overlay) { OnDeleteWindowClick?.Invoke(overlay); }
        /// <summary>
        /// Raises UpdateWebviewCollision for all views at once; passing null reaches every handler,
        /// and since no view equals null none of them rebuilds.
        /// </summary>
        public void EventUpdateWebviewCollision(XSOverlay.WebApp.OverlayWebView webView) { UpdateWebviewCollision?.Invoke(webView); }
        public void EventUpdateWebViewResolution(XSOverlay.WebApp.OverlayWebView webView) { UpdateWebviewResolution?.Invoke(webView); }
        public void EventUpdateSystemRuntimeInformation(string info) { OnUpdateSystemRuntimeInformation?.Invoke(info); }
        public void EventRegisterWebviewOverlay(XSOverlay.WebApp.OverlayWebView webView) { OnRegisterWebviewOverlay?.Invoke(webView); }
        public void EventStartStopPerformanceMonitor(bool start) { OnStartStopPerformanceMonitor?.Invoke(start); }
        public void EventTakeControlOfDesktopCursor(Raycaster raycaster) { OnTakeControlOfDesktopCursor?.Invoke(raycaster); }
        public void EventReleaseControlOfDesktopCursor(Raycaster raycaster) { OnReleaseControlOfDesktopCursor?.Invoke(raycaster); }
        /// <summary>
        /// EventKeyboard and EventKeyboardHold raise OnKeyboardEvent and OnKeyboardEventHold with
        /// the same event data type.
        /// </summary>
        public void EventKeyboard(KeyboardKey.VirtualKeyEventData eventData) { OnKeyboardEvent?.Invoke(eventData); }
        public void EventKeyboardHold(KeyboardKey.VirtualKeyEventData eventData) { OnKeyboardEventHold?.Invoke(eventData); }
        public void EventTypingSessionAnalytics(WPMTracker.KeyboardTypingSessionAnalytics analytics) { OnTypingSessionAnalytics?.Invoke(analytics); }
        public void EventAnalyticsHeartbeat() { OnAnalyticsHeartbeat?.Invoke(); }
        #endregion

        #region VARS

        /// <summary>
        /// Static, so it is shared by the whole process and not tied to the Current instance.
        /// </summary>
        public static Mixpanel.MixpanelClient Analytics;

        /// <summary>
        /// A struct held by value: copying CurrentOverlay into a local and changing it leaves this
        /// field untouched, so an update must assign the whole value back or set fields directly
        /// through Current.CurrentOverlay.
        /// </summary>
        public OverlayInformation CurrentOverlay = new OverlayInformation();

        /// <summary>
        /// Null until the first Awake runs; OverlayWebView.Awake and XSTools.logErr dereference it,
        /// so an XSOEventSystem must have woken before them.
        /// </summary>
        static public XSOEventSystem Current;

        /// <summary>
        /// Built with the default constructor, so every number starts at zero, every flag false and
        /// key null.
        /// </summary>
        public struct OverlayInformation {
            public int windowId;
            public int handle;
            public string key;
            public int trackingSpace;
            public bool isPinned;
            public bool isAutoHide;
            public bool isLocked;
            public bool isInputBlocked;
            public float brightness;
            public float opacity;
            public int activeFps;
            public int inactiveFps;
        }

        #endregion

        /// <summary>
        /// The != null test uses Unity's overloaded comparison, so a destroyed former instance
        /// counts as null and a newcomer takes over; otherwise the newcomer destroys only this
        /// component, leaving its GameObject alive.
        /// </summary>
        public void Awake() {
            if (XSOEventSystem.Current != null)
            {
                Destroy(this);
                return;
            }
            XSOEventSystem.Current = this;
        }
    }
}
