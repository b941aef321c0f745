/*
 * Turns commands from websocket clients into overlay actions and replies, and pushes fresh state
 * to clients that subscribed to event tags. InitializeAPI fills Commands and LimitedCommands,
 * which map a command name to a handler taking (sender, jsonData, rawData), then hooks
 * event-system events through SetupSubscriberUpdateEvents. Every outgoing message goes through
 * SendMessage, which wraps the command and payload in an ApiObject from "xsoverlay" and sends it
 * as JSON through the bridge client. The target is either a mapped MessageTarget name or the
 * requesting client's name. Subscription pushes reuse the same payload builders as explicit
 * requests, called once per client that holds the matching tag in Subscribers.
 */
using System;
using System.Collections.Generic;
using WebSocketSharp;
using UnityEngine;
using WebSocketSharp.Net;
using Newtonsoft.Json;
using XSOverlay.WebApp;
using static XSOverlay.Websockets.API.Enums;
using static XSOverlay.Websockets.API.Objects;
using uWindowCapture;
using Steamworks.Data;
using Steamworks;
using System.Linq;
using Valve.VR;
using WindowsInput.Native;

namespace XSOverlay.Websockets.API
{
    /// <summary>
    /// Holds the client, command and subscriber tables for the websocket API. InitializeAPI must
    /// run before the command tables hold anything.
    /// </summary>
    public class ApiHandler
    {
        #region Client Handler Collections

        //The clients that have successfully authenticated as a "system" level client (messages display in system UI)
        public Dictionary<string, List<WebSocket>> SystemClients = new Dictionary<string, List<WebSocket>>();

        //The clients that have successfully authenticated as a "app" level client (messages display in notification system)
        public Dictionary<string, List<WebSocket>> AppClients = new Dictionary<string, List<WebSocket>>();

        //Arbitrary set of valid clients (for future use)
        public Dictionary<string, List<WebSocket>> ValidClients = new Dictionary<string, List<WebSocket>>();

        #endregion

        #region Subscriber Enums

        /// <summary>
        /// Matches the plain request handlers, which take a client name and optional data.
        /// UpdateSubscribers always passes null data, so each handler builds a fresh payload.
        /// </summary>
        public delegate void SubscriberDelegate(string target, string data);

        /// <summary>
        /// Used for tags whose update carries a payload, such as a performance snapshot or an
        /// overlay. UpdateSubscribersAdv rewrites the object's target before each call.
        /// </summary>
        public delegate void SubscriberDelegateAdv(SubscriberObject subscriberObject);

        #endregion

        #region Commands Collections

        //The list of app commands accessable when authenticated via system meaning it has more access priveledges (overlay enumeration )
        public Dictionary<string, System.Action<string, string, string>> Commands = new Dictionary<string, System.Action<string, string, string>>();

        //A list of limited access commands accessable by all clients regardless if they're authenticated by system or app type
        //Primarily used for applications checking information on the device or basic info
        public Dictionary<string, System.Action<string, string, string>> LimitedCommands = new Dictionary<string, System.Action<string, string, string>>();

        #endregion

        #region Subscriber Event Handler Collections

        //A dictionary of Subscribers and their targeted tags for updates, when a command is issued, they'll also be given the update
        public Dictionary<string, List<SubscriptionTag>> Subscribers = new Dictionary<string, List<SubscriptionTag>>();

        /// <summary>
        /// Client names subscribed to Performance, kept alongside Subscribers. Its count alone
        /// decides whether the performance monitor is started or stopped.
        /// </summary>
        public List<string> PerformanceSubscribers = new List<string>();

        #endregion

        #region Media Stuff

        /// <summary>
        /// The last media state received through UpdateMediaPlayerInformation, replaced as a whole
        /// on each update. It starts as an empty MediaObject, so a request made before any update
        /// returns default fields.
        /// </summary>
        public MediaObject MediaInformation = new MediaObject();

        #endregion

        #region Message Target Map

        /// <summary>
        /// Keyed by the enum member's name, giving the target string used in messages. The enum
        /// overload of SendMessage looks targets up with the indexer, so every MessageTarget passed
        /// to it needs an entry here.
        /// </summary>
        public Dictionary<string, string> MessageTargetMap = new Dictionary<string, string>
        {
            { MessageTarget.All.ToString(), "all" },
            { MessageTarget.SystemUI.ToString(), "systemui" },
            { MessageTarget.GlobalToolbar.ToString(), "systemui_globalToolbar" },
            { MessageTarget.WindowToolbar.ToString(), "systemui_windowToolbar" },
            { MessageTarget.WindowSettings.ToString(), "systemui_windowSettings" },
            { MessageTarget.Tooltip.ToString(), "systemui_tooltip" },
        };

        #endregion

        #region API Core Functionality

        /// <summary>
        /// Registers every command and hooks subscriber events, so call it once: Dictionary.Add
        /// rejects duplicate names, and a second call would throw before reaching
        /// SetupSubscriberUpdateEvents. Handlers receive (sender, jsonData, data) from the incoming
        /// message, and many ignore all three.
        /// </summary>
        public void InitializeAPI()
        {
            // The empty handler keeps the name registered so the command resolves without doing
            // anything here.
            Commands.Add("ToggleMediaPlayer", (sender, jsonData, data) => { }); //This is handled internally, Do not use this
            Commands.Add("ToggleLayoutMode", (sender, jsonData, data) => { Overlay_Manager.Instance.ToggleEditMode(); });
            // Only forwards a toggle message to the system UI; see OnTogglePerformanceStats.
            Commands.Add("TogglePerformanceStats", (sender, jsonData, data) => { OnTogglePerformanceStats(); }); //This is handled by the Performance UI, do not use this!
            Commands.Add("Create", (sender, jsonData, data) => { Overlay_Manager.Instance.CreateNewOverlayWindow(false); });
            Commands.Add("Recenter", (sender, jsonData, data) => { Overlay_Manager.Instance.RecieveRecenterWindows(); });
            Commands.Add("Keyboard", (sender, jsonData, data) => { Overlay_Manager.Instance.EnableKeyboard(); });
            Commands.Add("Layouts", (sender, jsonData, data) => { XSTools.log("TODO:: Implement the ability for other apps to toggle layout folder."); });
            Commands.Add("Settings", (sender, jsonData, data) => { Overlay_Manager.Instance.ToggleApplicationSettings(); });
            Commands.Add("DeleteAll", (sender, jsonData, data) => { Overlay_Manager.Instance.DeleteAllOverlayWindows(); });
            Commands.Add("WindowSwitcher", (sender, jsonData, data) => { OverlaySwitcher.Instance.OverlaySwitchInput(); });
            Commands.Add("MediaPlayPause", (sender, jsonData, data) => { XInputManager.sim.Keyboard.KeyPress(VirtualKeyCode.MEDIA_PLAY_PAUSE); });
            Commands.Add("MediaPrevious", (sender, jsonData, data) => { XInputManager.sim.Keyboard.KeyPress(VirtualKeyCode.MEDIA_PREV_TRACK); });
            Commands.Add("MediaNext", (sender, jsonData, data) => { XInputManager.sim.Keyboard.KeyPress(VirtualKeyCode.MEDIA_NEXT_TRACK); });
            // Index 0 opens the window settings tab and 1 the overlay selector; both also notify
            // the window settings UI.
            Commands.Add("WindowSettings", (sender, jsonData, data) => { OnShowWindowSettings(0); });
            Commands.Add("WindowSelect", (sender, jsonData, data) => { OnShowWindowSettings(1); });
            // Acts on the overlay the window toolbars are currently attached to, not on anything
            // named in the message.
            Commands.Add("WindowDelete", (sender, jsonData, data) => { XSOEventSystem.Current.EventDeleteWindowClick(MoveWindowToolbars.Instance.ParentOverlay); });
            Commands.Add("LoadLayout", (sender, jsonData, data) => { OnLoadLayout(sender, jsonData, data); });
            Commands.Add("SaveLayout", (sender, jsonData, data) => { OnSaveLayout(sender, jsonData, data); });
            Commands.Add("DeleteLayout", (sender, jsonData, data) => { OnDeleteLayout(sender, jsonData, data); });
            Commands.Add("FavoriteLayout", (sender, jsonData, data) => { OnFavoriteLayout(sender, jsonData, data); });
            Commands.Add("RequestLayoutInfo", (sender, jsonData, data) => { OnRequestLayoutInfo(sender, jsonData, data); });
            Commands.Add("RequestDateTime", (sender, jsonData, data) => { OnRequestDateTimeUpdate(sender, data); });
            Commands.Add("RequestSetTheme", (sender, jsonData, data) => { OnRequestSetTheme(sender, jsonData, data); });
            Commands.Add("RequestThemeUpdate", (sender, jsonData, data) => { OnRequestUpdateTheme(sender, data); });
            // The avatar is always that of the Steam user signed in locally, and data picks the
            // image size.
            Commands.Add("RequestSteamAvatar", (sender, jsonData, data) => { OnRequestSteamProfilePicture(sender, Steamworks.SteamClient.SteamId, data); });
            Commands.Add("RequestDeviceInformation", (sender, jsonData, data) => { OnRequestDeviceInformation(sender, data); });
            // LimitedCommands holds only this entry and SendNotification, so clients limited to
            // that table can read devices and post notifications but nothing else.
            LimitedCommands.Add("RequestDeviceInformation", (sender, jsonData, data) => { OnRequestDeviceInformation(sender, data); });
            Commands.Add("RequestLayoutModeState", (sender, jsonData, data) => { OnRequestLayoutModeState(sender, data); });
            Commands.Add("RequestMediaPlayerUpdate", (sender, jsonData, data) => { OnRequestMediaPlayerUpdate(sender, data); });
            Commands.Add("RequestUpdateCursorCollisionTexture", (sender, jsonData, data) => { OnRequestCollisionUpdate(sender, jsonData, data); });
            Commands.Add("RequestUpdateOverlayCanvasSize", (sender, jsonData, data) => { OnRequestUpdateOverlayCanvasSize(sender, jsonData, data); });
            Commands.Add("RequestGetSettings", (sender, jsonData, data) => { OnRequestCurrentSettings(sender, data); });
            Commands.Add("RequestUpdatedLanguageList", (sender, jsonData, data) => { OnRequestUpdatedLanguageList(sender, data); });
            Commands.Add("RequestUpdatedLanguageMap", (sender, jsonData, data) => { OnRequestUpdatedLanguageMap(sender, data); });
            Commands.Add("UpdateMediaPlayerInformation", (sender, jsonData, data) => { OnUpdateMediaPlayer(sender, jsonData, data); });
            Commands.Add("RequestAchievementInformation", (sender, jsonData, data) => { OnRequestAchievementInformation(sender, jsonData); });
            Commands.Add("RequestWindowList", (sender, jsonData, data) => { OnRequestWindowList(sender, data); });
            Commands.Add("SetXSOverlaySystemSetting", (sender, jsonData, data) => { OnRequestSetSetting(sender, jsonData, data); });
            // A null overlay makes the handler report on the overlay open in the window settings
            // menu.
            Commands.Add("RequestActiveOverlayInformation", (sender, jsonData, data) => { OnRequestActiveOverlayInformation(sender, data, null); });
            Commands.Add("SetActiveOverlaySetting", (sender, jsonData, data) => { OnSetActiveOverlaySetting(sender, jsonData); });
            Commands.Add("RequestShowTooltip", (sender, jsonData, data) => { OnRequestShowTooltip(sender, jsonData, data); });
            Commands.Add("Log", (sender, jsonData, data) => { OnLog(sender, jsonData, data); });
            Commands.Add("OpenSteamVRBindings", (sender, jsonData, data) => { OnOpenSteamVRBindings(); });
            Commands.Add("SendNotification", (sender, jsonData, data) => { OnSendNotification(sender, jsonData, data); });
            LimitedCommands.Add("SendNotification", (sender, jsonData, data) => { OnSendNotification(sender, jsonData, data); });
            Commands.Add("PlayAudio", (sender, jsonData, data) => { OnPlayAudioClip(sender, jsonData, data); });

            //Subscription Events
            Commands.Add("SubscribeToEvents", (sender, jsonData, data) => { OnSubscribeToEvents(sender, jsonData, data); });
            Commands.Add("UnsubscribeToEvents", (sender, jsonData, data) => { OnUnsubscribeFromEvents(sender, jsonData, data); });

            //Runtime Performance
            Commands.Add("RequestRuntimePerformance", (sender, jsonData, data) => { OnRequestRuntimePerformance(sender, null); });

            Commands.Add("RequestOverlayIDs", (sender, jsonData, data) => { OnRequestOverlayIDs(sender, jsonData, data); });

            //Device Haptics
            Commands.Add("PlayDeviceHaptics", (sender, jsonData, data) => { OnPlayDeviceHaptics(sender, jsonData, data); });


            // Subscriber pushes only start once this hooks the event-system events.
            SetupSubscriberUpdateEvents();
        }

        private void OnLoadLayout(string sender, string jsonData, string data)
        {
            // The slot number arrives as plain text in data, such as "2". Text that is not an
            // integer is dropped without a reply or log.
            if (!int.TryParse(data, out int index)) return;
            XSTools.log($"Loading Layout from slot: {index}");
            LayoutHandler.Instance.LoadLayout(index);
        }

        private void OnSaveLayout(string sender, string jsonData, string data)
        {
            // Same parsing rule as loading: the slot comes from data as an integer string, and
            // anything else is ignored.
            if (!int.TryParse(data, out int index)) return;
            XSTools.log($"Saving Layout to slot: {index}");
            LayoutHandler.Instance.SaveLayout(index);
        }

        private void OnDeleteLayout(string sender, string jsonData, string data)
        {
            // Deleting resets the slot through LayoutHandler rather than removing it, so slot
            // numbers of other layouts do not shift.
            if (!int.TryParse(data, out int index)) return;
            XSTools.log($"Deleting Layout at slot: {index}");
            LayoutHandler.Instance.ResetLayout(index);
        }

        private void OnFavoriteLayout(string sender, string jsonData, string data)
        {
            // The parse only validates. The stored setting is the raw data string, so "02" passes
            // the check and is saved as "02", not "2".
            if (!int.TryParse(data, out int index)) return;
            XSTools.log($"Favoriting Layout: {index}");
            XSettingsManager.Instance.SetSetting("FavoriteLayout", data, null, true);
        }

        private void OnRequestSetTheme(string sender, string jsonData, string data)
        {
            // Theme data must be present; an empty or null payload leaves the current theme
            // untouched.
            if (string.IsNullOrEmpty(jsonData)) return;
            var themeObject = JsonConvert.DeserializeObject<UIThemeHandler.ThemeDataMessage>(jsonData);
            UIThemeHandler.Instance.SetTheme(themeObject);
        }

        private void OnRequestCollisionUpdate(string sender, string jsonData, string data)
        {
            if (Overlay_Manager.Instance == null) return;
            // data carries the overlay handle as an unsigned integer string. Handle 0 and handles
            // with no entry in WebViewsOverlays are ignored.
            if(!ulong.TryParse(data, out ulong handle)) return;
            if(handle == 0) return;
            if (!Overlay_Manager.Instance.WebViewsOverlays.ContainsKey(handle)) return;
            OverlayWebView webview = Overlay_Manager.Instance.WebViewsOverlays[handle];
            XSOEventSystem.Current.EventUpdateWebviewCollision(webview);
        }

        /// <summary>
        /// Uses the same handle checks as the collision update, then reads the new resolution from
        /// jsonData.
        /// </summary>
        private void OnRequestUpdateOverlayCanvasSize(string sender, string jsonData, string data)
        {
            if (Overlay_Manager.Instance == null) return;
            if (!ulong.TryParse(data, out ulong handle)) return;
            if (handle == 0) return;
            if (!Overlay_Manager.Instance.WebViewsOverlays.ContainsKey(handle)) return;
            // jsonData is only deserialized after the handle has been confirmed, so a bad handle
            // never touches the payload.
            Resolution resolution = JsonConvert.DeserializeObject<Resolution>(jsonData);
            OverlayWebView overlay = Overlay_Manager.Instance.WebViewsOverlays[handle];
            overlay.UpdateResolution(resolution);
        }

        private void OnPlayDeviceHaptics(string sender, string jsonData, string data)
        {
            HapticsObject hapticsObject = JsonConvert.DeserializeObject<HapticsObject>(jsonData);
            // The duration is narrowed to a ushort pulse length before being passed to every
            // branch below.
            ushort pulseDuration = (ushort)hapticsObject.duration;
            // Matching is case-insensitive, so "LeftController" selects the left hand's tracked
            // index from OVR_Pose_Handler.
            switch (hapticsObject.deviceId.ToLower())
            {
                case "leftcontroller":
                    HapticsManager.Haptics(OVR_Pose_Handler.instance.leftIndex, 0, pulseDuration);
                    break;
                case "rightcontroller":
                    HapticsManager.Haptics(OVR_Pose_Handler.instance.rightIndex, 0, pulseDuration);
                    break;
                default:
                    // Any other value is read as a raw device index. A failed parse leaves 0, and
                    // 0 is also skipped, so "3" pulses device 3 while "abc" or "0" does nothing.
                    uint.TryParse(hapticsObject.deviceId, out uint deviceId);
                    if (deviceId == 0) break;
                    HapticsManager.Haptics(deviceId, 0, pulseDuration);
                    break;
            }
        }

        private void OnPlayAudioClip(string sender, string jsonData, string data)
        {
            // Logs before the AudioManager check, so a request is logged even when no clip can
            // play.
            XSTools.log("OnPlayAudioClip called : " + jsonData);
            if (AudioManager.Instance == null) return;
            XSTools.log("Playing Audio Clip from API request: " + jsonData);
            AudioClipObject audioClipObject = JsonConvert.DeserializeObject<AudioClipObject>(jsonData);
            // A position is used only when spatialPosition has at least three elements; [1, 2] or
            // a missing array gives Vector3.zero, and elements past the third are ignored.
            AudioManager.Instance.PlaySoundFromFile(audioClipObject.audioPath, audioClipObject.volume, 
                audioClipObject.spatial, audioClipObject.spatialPosition != null && audioClipObject.spatialPosition.Length >= 3 ? 
                new Vector3(audioClipObject.spatialPosition[0], audioClipObject.spatialPosition[1], audioClipObject.spatialPosition[2]) : Vector3.zero,
                audioClipObject.minDistance, audioClipObject.maxDistance);
        }

        private void OnRequestOverlayIDs(string sender, string jsonData, string data)
        {
            // Replies only to the requester with the overlay ID map serialized as JSON.
            string json = JsonConvert.SerializeObject(Overlay_Manager.Instance.WebViewsOverlayIDMap);
            SendMessage("UpdateOverlayIDs", json, null, sender);
        }

        #endregion

        #region Subscription Events

        /// <summary>
        /// Maps each event-system event to a subscription tag. Most handlers drop the event's
        /// arguments and rebuild state on demand. Performance passes the event's info as data and
        /// ActiveOverlay passes the overlay. Notifications skip the tag switch and carry their own
        /// payload. No event here maps to Languages, so its subscribers only get the list when they
        /// subscribe.
        /// </summary>
        public void SetupSubscriberUpdateEvents()
        {
            //Device Information
            XSOEventSystem.OnDevicesPolled += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.DeviceInformation); };

            //Date and Time
            XSOEventSystem.OnUpdateTime += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.DateAndTime); };

            //Themes
            XSOEventSystem.OnUpdateWebAppThemes += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.Theme); };

            //Layout Mode Toggle
            XSOEventSystem.OnToggleLayoutMode += (val) => { HandleUpdateSubscriberEventForTag(SubscriptionTag.LayoutMode); };

            //Window Capture List
            XSOEventSystem.OnWindowListUpdated += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.WindowList); };

            //Media Player Update
            XSOEventSystem.OnUpdateMediaPlayer += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.MediaPlayer); };

            //Settings
            XSOEventSystem.OnChangedSetting += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.Settings); };

            //LanguageMap
            XSOEventSystem.OnLanguageMapUpdated += () => { HandleUpdateSubscriberEventForTag(SubscriptionTag.LanguageMap); };

            //Performance
            XSOEventSystem.OnUpdateSystemRuntimeInformation += (info) => { HandleUpdateSubscriberEventForTag(SubscriptionTag.Performance, new SubscriberObject { data = info }); };

            //ActiveOverlay
            XSOEventSystem.OnTransferOwnershipOfWindowSettings += (overlay) => { HandleUpdateSubscriberEventForTag(SubscriptionTag.ActiveOverlay, new SubscriberObject { overlay = overlay }); };

            //Notifications
            XSOEventSystem.OnQueueNotification += (notification) => { SendNotificationToSubscribers(notification); };
        }

        /// <summary>
        /// Chooses the request handler matching the tag and runs it for every client holding that
        /// tag. For Performance and ActiveOverlay, obj must be a SubscriberObject and must not be
        /// null whenever a client holds the tag, because the target is written into it.
        /// </summary>
        public void HandleUpdateSubscriberEventForTag(SubscriptionTag tag, object obj = null)
        {
            switch (tag)
            {
                case SubscriptionTag.DeviceInformation:
                    UpdateSubscribers(SubscriptionTag.DeviceInformation, OnRequestDeviceInformation);
                    break;
                case SubscriptionTag.DateAndTime:
                    UpdateSubscribers(SubscriptionTag.DateAndTime, OnRequestDateTimeUpdate);
                    break;
                case SubscriptionTag.Theme:
                    UpdateSubscribers(SubscriptionTag.Theme, OnRequestUpdateTheme);
                    break;
                case SubscriptionTag.LayoutMode:
                    UpdateSubscribers(SubscriptionTag.LayoutMode, OnRequestLayoutModeState);
                    break;
                case SubscriptionTag.WindowList:
                    UpdateSubscribers(SubscriptionTag.WindowList, OnRequestWindowList);
                    break;
                case SubscriptionTag.MediaPlayer:
                    UpdateSubscribers(SubscriptionTag.MediaPlayer, OnRequestMediaPlayerUpdate);
                    break;
                case SubscriptionTag.Settings:
                    UpdateSubscribers(SubscriptionTag.Settings, OnRequestCurrentSettings);
                    break;
                case SubscriptionTag.Languages:
                    UpdateSubscribers(SubscriptionTag.Languages, OnRequestUpdatedLanguageList);
                    break;
                case SubscriptionTag.LanguageMap:
                    UpdateSubscribers(SubscriptionTag.LanguageMap, OnRequestUpdatedLanguageMap);
                    break;
                case SubscriptionTag.Performance:
                    // The cast fails for any non-null obj that is not a SubscriberObject.
                    UpdateSubscribersAdv(SubscriptionTag.Performance, OnRequestRuntimePerformance, (SubscriberObject)obj);
                    break;
                case SubscriptionTag.ActiveOverlay:
                    UpdateSubscribersAdv(SubscriptionTag.ActiveOverlay, OnRequestActiveOverlayInformation, (SubscriberObject)obj);
                    break;
                // Nothing is sent here; notifications reach subscribers through
                // SendNotificationToSubscribers with their content.
                case SubscriptionTag.Notifications:
                    break;
            }
        }

        public void SendNotificationToSubscribers(NotificationObject notification)
        {
            // Rewrites the icon on the caller's object in place before it is serialized, so the
            // sent JSON carries the packed base64 icon.
            notification.icon = NotificationHandler.Instance.PackB64Icon(notification);
            XSTools.log($"Notification: {notification}");
            foreach (KeyValuePair<string, List<SubscriptionTag>> subscriber in Subscribers)
            {
                // Each client holding Notifications gets its own message addressed by its name, so
                // a client without that tag never sees the notification.
                if (subscriber.Value.Contains(SubscriptionTag.Notifications))
                    SendMessage("Notification", JsonConvert.SerializeObject(notification), null, subscriber.Key);
            }
        }

        #endregion

        #region Message Sending and Receiving

        /// <summary>
        /// Resolves the enum to its target string through MessageTargetMap; with no target, the
        /// message goes to "all".
        /// </summary>
        public void SendMessage(string command, string data, string rawData, MessageTarget target = MessageTarget.All)
        {
            var appMsg = new ApiObject()
            {
                sender = "xsoverlay",
                target = MessageTargetMap[target.ToString()],
                command = command,
                jsonData = data,
                rawData = rawData
            };

            // The payload is serialized a second time inside the envelope, so jsonData reaches
            // clients as a JSON string rather than a nested object.
            string message = JsonConvert.SerializeObject(appMsg, Formatting.Indented);
            // Every message leaves through the one bridge client, and routing to clients depends
            // on the target field.
            ServerClientBridge.Instance.Client.Send(message);
        }

        /// <summary>
        /// Uses the target string verbatim. Replies pass the requesting client's name here so only
        /// that client is addressed.
        /// </summary>
        public void SendMessage(string command, string data, string rawData, string target)
        {
            var appMsg = new ApiObject()
            {
                sender = "xsoverlay",
                target = target,
                command = command,
                jsonData = data,
                rawData = rawData
            };

            string message = JsonConvert.SerializeObject(appMsg, Formatting.Indented);
            ServerClientBridge.Instance.Client.Send(message);
        }

        #endregion

        #region Subscriber Methods

        private void OnSubscribeToEvents(string sender, string jsonData, string rawData)
        {
            // jsonData must be a JSON array of tag names, such as ["Theme", "performance"].
            List<string> subscriptions = JsonConvert.DeserializeObject<List<string>>(jsonData);
            foreach (string subscription in subscriptions)
            {
                // Parsing ignores case. IsDefined is needed because Enum.TryParse also accepts
                // numeric text, so "99" would parse to a value that names no tag.
                if (Enum.TryParse(subscription, true, out SubscriptionTag subscriptionTag) && Enum.IsDefined(typeof(SubscriptionTag), subscriptionTag))
                {
                    Log($"{sender} subscribed to event: {subscriptionTag}");
                    AddSubscriber(sender, subscriptionTag);
                    // After subscribing, the current state is pushed at once. That push goes to
                    // every client holding the tag, not just the new one. Performance instead
                    // starts the monitor, so data arrives with the next monitor update.
                    // ActiveOverlay supplies the overlay open in window settings.
                    switch (subscriptionTag)
                    {
                        case SubscriptionTag.Performance:
                            // The Contains check keeps each client listed once, so a single
                            // unsubscribe removes it.
                            if (!PerformanceSubscribers.Contains(sender)) PerformanceSubscribers.Add(sender);
                            CheckStartStopPerformanceMonitorLoop();
                            break;
                        case SubscriptionTag.ActiveOverlay:
                            HandleUpdateSubscriberEventForTag(subscriptionTag, new SubscriberObject { overlay = Overlay_Manager.Instance.WindowSettingsMenuParentOverlay });
                            break;
                        default:
                            HandleUpdateSubscriberEventForTag(subscriptionTag);
                            break;
                    }
                }
                else Log($"{sender} failed to subscribe to tag '{subscription}' as it's is not defined! Perhaps you spelled it wrong?", true);
            }
        }

        private void OnUnsubscribeFromEvents(string sender, string jsonData, string rawData)
        {
            // Names are parsed with the same rules as subscribing.
            List<string> subscriptions = JsonConvert.DeserializeObject<List<string>>(jsonData);
            foreach (string subscription in subscriptions)
            {
                if (Enum.TryParse(subscription, true, out SubscriptionTag subscriptionTag) && Enum.IsDefined(typeof(SubscriptionTag), subscriptionTag))
                {
                    Log($"{sender} unsubscribed from event: {subscriptionTag}");
                    // This leaves the client's entry in Subscribers, possibly as an empty list.
                    RemoveSubscriber(sender, subscriptionTag);
                    if (subscriptionTag == SubscriptionTag.Performance)
                    {
                        // The monitor is rechecked after removal, so the last Performance
                        // subscriber leaving stops it.
                        PerformanceSubscribers.Remove(sender);
                        CheckStartStopPerformanceMonitorLoop();
                    }
                }
                else Log($"{sender} failed to unsubscribe from tag '{subscription}' as it's is not defined! Perhaps you spelled it wrong?", true);
            }
        }

        /// <summary>
        /// The two checks are mutually exclusive, so every call sends exactly one event: start when
        /// anyone is subscribed, stop when no one is.
        /// </summary>
        private void CheckStartStopPerformanceMonitorLoop()
        {
            if (PerformanceSubscribers.Count > 0) XSOEventSystem.Current.EventStartStopPerformanceMonitor(true);
            if (PerformanceSubscribers.Count <= 0) XSOEventSystem.Current.EventStartStopPerformanceMonitor(false);
        }

        /// <summary>
        /// Unwraps the subscriber object. Its data holds the info from the runtime event, so no new
        /// snapshot is taken.
        /// </summary>
        private void OnRequestRuntimePerformance(SubscriberObject subscriberObject)
        {
            OnRequestRuntimePerformance(subscriberObject.target, subscriberObject.data);
        }

        private void OnRequestRuntimePerformance(string sender, string data)
        {
            // Null data means an explicit request, which takes a new snapshot. Otherwise the
            // pushed JSON is forwarded unchanged.
            string json = data is null ? JsonConvert.SerializeObject(SystemMonitor.Instance.GetSnapshot()) : data;
            SendMessage("UpdateRuntimePerformance", json, null, sender);
        }

        private void OnSendNotification(string sender, string jsonData, string rawData)
        {
            NotificationObject notificationObject = JsonConvert.DeserializeObject<NotificationObject>(jsonData);
            // The numeric type is cast to NotificationType. Only the standard notification type is
            // queued; Media and Persistent are logged, and any other value is dropped silently.
            switch ((NotificationType)notificationObject.type)
            {
                case NotificationType.Notifcation:
                    XSOEventSystem.Current.EventQueueNotification(notificationObject);
                    break;
                case NotificationType.Media:
                    Log("Media notifications are no longer supported!");
                    break;
                case NotificationType.Persistent:
                    Log("Persistent Notifications are not supported yet. Coming soon!");
                    break;
            }
        }

        #endregion

        #region Commands

        private void OnOpenSteamVRBindings()
        {
            SteamVR_Input.OpenBindingUI();
        }

        private void OnLog(string sender, string jsonData, string data)
        {
            // The plugin's text comes from the raw data field and is tagged with the sender's
            // name.
            Log($"[PLUGIN][LOG][{sender}] {data}");
        }

        /// <summary>
        /// This is technically a command but should not be used by Overlay Apps.
        /// This is for the performance ui toggling this prop
        /// </summary>
        private void OnTogglePerformanceStats()
        {
            // Addressed only to the system UI, which does the toggling itself.
            SendMessage("TogglePerformanceStats", null, null, MessageTarget.SystemUI);
        }

        private void OnRequestShowTooltip(string sender, string jsonData, string rawData)
        {
            // jsonData is a localization key. A key missing from the dictionary sends the text
            // "INVALID" rather than failing.
            if (!string.IsNullOrEmpty(jsonData))
            {
                string localization = "INVALID";
                if (LocalizationLoader.Instance.LocalizedDictionary.ContainsKey(jsonData))
                    localization = LocalizationLoader.Instance.LocalizedDictionary[jsonData];
                // rawData is passed along with the tooltip text to the tooltip target.
                SendMessage("UpdateTooltip",
                    JsonConvert.SerializeObject(localization), rawData, MessageTargetMap[MessageTarget.Tooltip.ToString()]);
            }

            // rawData must be "true" or "false". It is read even when jsonData is empty, so a
            // request with no key can hide or show the tooltip without changing its text.
            XSOEventSystem.Current.EventShowTooltip(bool.Parse(rawData));
        }

        /// <summary>
        /// Used for sending data relating to the currently active overlay thats being managed in the window settings UI
        /// This UI is used by the Overlay Manager to enable and disable settings on an active overlay rather than just changing what 'future' overlays have
        /// Can be used by XSO Dash apps and outside proceses using the API Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        /// <param name="targetOverlay">the overlay to report on, or the window settings overlay when null</param>
        private void OnRequestActiveOverlayInformation(string sender, string data, Unity_Overlay targetOverlay = null)
        {
            // Unity objects are tested with their bool conversion, so a destroyed overlay or
            // capture component counts as missing and nothing is sent.
            Unity_Overlay overlay = targetOverlay == null ? Overlay_Manager.Instance.WindowSettingsMenuParentOverlay : targetOverlay;
            if (!overlay) return;
            if (!overlay.WindowCaptureAPI) return;
            if (overlay.WindowCaptureAPI.window == null) return;
            // Field names differ from the overlay's members: isAutoHide comes from
            // IsVisionClipping, isLocked from IsWindowInteractionLocked and isInputBlocked from
            // IsLocked. OnSetActiveOverlaySetting pairs the names the same way.
            string json = JsonConvert.SerializeObject(new XSOEventSystem.OverlayInformation
            {
                windowId = overlay.WindowCaptureAPI.window.id,
                handle = (int)overlay.handle,
                key = overlay.overlayKey,
                trackingSpace = (int)overlay.deviceToTrack,
                isPinned = overlay.isPinned,
                isAutoHide = overlay.IsVisionClipping,
                isLocked = overlay.IsWindowInteractionLocked,
                isInputBlocked = overlay.IsLocked,
                brightness = overlay.Brightness,
                opacity = overlay.opacity,
                activeFps = overlay.ActiveUpdateRateFPS,
                inactiveFps = overlay.InactiveUpdateFPS
            });
            // The result is broadcast to all clients, not only to sender, so other clients stay in
            // step with the change.
            SendMessage("UpdateActiveOverlayInformation", json, null, MessageTarget.All);
        }

        /// <summary>
        /// Overlay comes from the subscriber object. When it is null, the window settings overlay
        /// is reported.
        /// </summary>
        private void OnRequestActiveOverlayInformation(SubscriberObject subscriberObject)
        {
            OnRequestActiveOverlayInformation(subscriberObject.target, subscriberObject.data, subscriberObject.overlay);
        }

        /// <summary>
        /// Used to set setting on a currently selected overlay in markd for active settings management (For XSO Dash Applications)
        /// Uses the RequestSetSettingObject to set values on the active overlay that's stored in the OverlayManager WindowSettingsParentObject;
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="jsonData">the data sent via root command</param>
        private void OnSetActiveOverlaySetting(string sender, string jsonData)
        {
            Unity_Overlay overlay = Overlay_Manager.Instance.WindowSettingsMenuParentOverlay;
            if (!overlay) return;
            // Every value arrives as a string and is parsed per setting. bool.Parse accepts "true"
            // or "False". Floats use the invariant culture, so "0.5" works but "0,5" does not.
            RequestSetSettingObject data = JsonConvert.DeserializeObject<RequestSetSettingObject>(jsonData);
            string internalName = data.internalName;
            string val = data.value;
            // Unknown setting names fall through the switch and change nothing.
            switch (internalName)
            {
                case "Pin":
                    overlay.isPinned = bool.Parse(val);
                    break;
                case "AutoHide":
                    overlay.IsVisionClipping = bool.Parse(val);
                    break;
                case "Lock":
                    overlay.IsWindowInteractionLocked = bool.Parse(val);
                    break;
                case "BlockInput":
                    overlay.IsLocked = bool.Parse(val);
                    break;
                case "Opacity":
                    overlay.opacity = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "Brightness":
                    overlay.Brightness = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    // The tint follows brightness only while night light is off. Color.white * 0.8
                    // scales alpha too, giving (0.8, 0.8, 0.8, 0.8).
                    if (!XSettingsManager.Instance.Settings.NightLight)
                        overlay.colorTint = UnityEngine.Color.white * overlay.Brightness;
                    break;
                case "MaxFPS":
                    // The inactive rate is kept no higher than the active rate. With inactive at
                    // 60, setting MaxFPS 30 lowers inactive to 30 and rebroadcasts. Setting MaxFPS
                    // 90 leaves inactive alone.
                    overlay.ActiveUpdateRateFPS = int.Parse(val);
                    if (overlay.ActiveUpdateRateFPS > overlay.InactiveUpdateFPS) break;
                    overlay.InactiveUpdateFPS = overlay.ActiveUpdateRateFPS;
                    // The rebroadcast only happens when the partner value was adjusted, so the UI
                    // sees the clamped figure.
                    OnRequestActiveOverlayInformation(sender, null);
                    break;
                case "MinFPS":
                    // The mirror rule: with active at 30, setting MinFPS 45 raises active to 45
                    // and rebroadcasts. Setting MinFPS 20 leaves active alone.
                    overlay.InactiveUpdateFPS = int.Parse(val);
                    if (overlay.InactiveUpdateFPS < overlay.ActiveUpdateRateFPS) break;
                    overlay.ActiveUpdateRateFPS = overlay.InactiveUpdateFPS;
                    OnRequestActiveOverlayInformation(sender, null);
                    break;
                case "TrackingSpace":
                    // The tracking space index goes to the attachment manager, searched among
                    // inactive children as well. Overlays without a root object are skipped.
                    if (overlay.overlayRootObject == null) break;
                    overlay.overlayRootObject.GetComponentInChildren<WindowAttachementManager>(true).SetParent(int.Parse(val));
                    break;
                case "CaptureSelect":
                    // The capture target is passed on as an integer index through the event
                    // system.
                    XSOEventSystem.Current.EventSetOverlayCaptureTarget(overlay, int.Parse(val));
                    break;
            }
        }

        /// <summary>
        /// Used to force the UI to open a specific tab
        /// </summary>
        /// <param name="index">the index to move to (0 = settings menu, 1 = overlay selector</param>
        private void OnShowWindowSettings(int index)
        {
            // Raises the local event, then tells the window settings UI which tab to show, with
            // the index as text in rawData.
            XSOEventSystem.Current.EventShowWindowSettings(index);
            SendMessage("ShowWindowSettings", null, $"{index}", MessageTargetMap[MessageTarget.WindowSettings.ToString()]);
        }

        private void OnRequestAchievementInformation(string sender, string jsonData)
        {
            // The achievement handler returns JSON ready to send, so it is not serialized again
            // here.
            string json = AchievementHandler.Instance.GetAchievementObject();
            SendMessage("UpdateAchievementStatus", json, null, sender);
        }

        private void OnRequestUpdatedLanguageMap(string sender, string data)
        {
            // The combined dictionary is only sent when the loader exists; otherwise the request
            // gets no reply.
            if (LocalizationLoader.Instance != null)
            {
                string json = LocalizationLoader.Instance.GetCombinedLocalizationDictionary();
                SendMessage("UpdateLanguageMap", json, null, sender);
            }
        }

        private void OnRequestUpdatedLanguageList(string sender, string data)
        {
            // Sends the localization list's JSON as returned by the loader, to the requester only.
            string json = LocalizationLoader.Instance.FetchUpdatedLocalizationList();
            SendMessage("UpdateLanguageList", json, null, sender);
        }

        private void OnRequestWindowList(string sender, string data)
        {
            // The bool check skips the reply when the window list component is missing or
            // destroyed.
            UwcWindowList windowList = UwcWindowList.Instance;
            if (!windowList) return;
            // Titles are refreshed first so the serialized list carries current window names.
            windowList.UpdateWindowTitles();
            string json = JsonConvert.SerializeObject(windowList.CurrentWindowList);
            SendMessage("UpdateWindowList", json, null, sender);

        }

        private void OnRequestCurrentSettings(string sender, string data)
        {
            // Uses Unity's JsonUtility with pretty printing rather than Newtonsoft, so only fields
            // that Unity serializes appear in the reply.
            string json = JsonUtility.ToJson(XSettingsManager.Instance.Settings,true);
            SendMessage("UpdateSettings", json, null, sender);
        }

        private void OnRequestSetSetting(string sender, string jsonData, string rawData)
        {
            RequestSetSettingObject data = JsonConvert.DeserializeObject<RequestSetSettingObject>(jsonData);
            // rawData and the fullUpdate flag pass through unchanged to the settings manager.
            XSettingsManager.Instance.SetSetting(data.internalName, data.value, rawData, data.fullUpdate);
        }

        /// <summary>
        /// async void: the reply is sent later, once Steam returns the image, and the command
        /// dispatcher does not wait for it.
        /// </summary>
        private async void OnRequestSteamProfilePicture(string sender, SteamId id, string size)
        {
            Image? image = null;
            // Size matching ignores case. Null data gives a null string, and unknown sizes also
            // fall to default, so both fetch the medium avatar.
            switch (size?.ToLower())
            {
                default:
                    image = await SteamFriends.GetMediumAvatarAsync(id);
                    break;
                case "large":
                    image = await SteamFriends.GetLargeAvatarAsync(id);
                    break;
                case "medium":
                    image = await SteamFriends.GetMediumAvatarAsync(id);
                    break;
                case "small":
                    image = await SteamFriends.GetSmallAvatarAsync(id);
                    break;
            }

            // When Steam returns no image, no reply is sent.
            if (image.HasValue)
            {
                var value = image.Value;

                // Builds a texture from the avatar's RGBA32 pixels, with no mipmaps and no linear
                // color space, sized from the image's own width and height.
                var tex = new Texture2D((int)value.Width, (int)value.Height, TextureFormat.RGBA32, false, false);
                tex.LoadRawTextureData(value.Data);
                // Apply uploads the loaded bytes before encoding.
                tex.Apply();

                byte[] imageBytes = tex.EncodeToPNG();
                // The PNG is sent base64-encoded in rawData, with jsonData left null.
                SendMessage("UpdateSteamAvatar", null, Convert.ToBase64String(imageBytes), sender);
            }
        }

        private void OnRequestLayoutModeState(string sender, string data)
        {
            // The edit mode value is sent as text in rawData, with no JSON payload.
            SendMessage("UpdateLayoutModeState", null, Overlay_Manager.Instance.editMode.ToString(), sender);
        }

        private void OnRequestLayoutInfo(string sender, string jsonData, string data)
        {
            // Any error while building the info is logged, and the requester gets no reply.
            try
            {
                XSTools.log("OnRequestLayoutInfo called");
                // current is the layout index as text. favorite is the stored setting string,
                // which OnFavoriteLayout keeps unnormalized.
                LayoutInfo layoutInfo = new LayoutInfo
                {
                    current = LayoutHandler.Instance.GetCurrentLayout().ToString(),
                    favorite = XSettingsManager.Instance.Settings.FavoriteLayout,
                    layouts = new List<LayoutContainer>()
                };

                for (int i = 0; i < LayoutHandler.Instance.LayoutsList.Count; i++)
                {
                    LayoutHandler.LayoutContainer container = LayoutHandler.Instance.LayoutsList[i];
                    // Display names are 1-based, so index 0 is named "Layout 1". A container with
                    // null windows reports a count of 0.
                    LayoutContainer layout = new LayoutContainer
                    {
                        name = $"Layout {i + 1}",
                        version = container.version,
                        index = i,
                        windowCount = container.windows?.Count ?? 0
                    };
                    layoutInfo.layouts.Add(layout);
                }

                XSTools.log("UpdateLayoutInfo: current = " + layoutInfo.current + ", favorite = " + layoutInfo.favorite);
                string json = JsonConvert.SerializeObject(layoutInfo);
                SendMessage("UpdateLayoutInfo", json, null, sender);
            }
            catch (Exception ex)
            {
                Log("OnRequestLayoutInfo Exception: " + ex.Message, true);
            }
        }

        private void OnRequestDeviceInformation(string sender, string data)
        {
            string json;
            // Device events and the poll thread change Devices, so it is read under its lock.
            lock (DeviceManager.Instance.Devices)
            {
                // Sorted by classification first, then the left controller ahead of the rest of
                // its class (true sorts first when descending), then by id. With left index 4,
                // device 4 is listed before device 3 within the controller class.
                json = JsonConvert.SerializeObject(DeviceManager.Instance.Devices.Values.ToList()
                    .OrderBy(x => x.classification)
                    .ThenByDescending(x => x.id == OVR_Pose_Handler.instance.leftIndex)
                    .ThenBy(x => x.id));
            }

            SendMessage("UpdateDeviceInformation", json, null, sender);
        }

        private void OnRequestDateTimeUpdate(string sender, string data)
        {
            // Sends the current date and time held by UpdateDateTime, serialized as JSON.
            string json = JsonConvert.SerializeObject(UpdateDateTime.Instance.Current);
            SendMessage("UpdateDateTime", json, null, sender);
        }

        private void OnRequestUpdateTheme(string sender, string data)
        {
            // Sends the active theme data, serialized as JSON.
            string json = JsonConvert.SerializeObject(UIThemeHandler.Instance.GetThemeData());
            SendMessage("UpdateTheme", json, null, sender);
        }

        private void OnRequestMediaPlayerUpdate(string sender, string data)
        {
            // Serves the stored media state; it changes only when a client sends
            // UpdateMediaPlayerInformation.
            string json = JsonConvert.SerializeObject(MediaInformation);
            SendMessage("UpdateMediaPlayer", json, null, sender);
        }

        private void OnUpdateMediaPlayer(string sender, string jsonData, string data)
        {
            // The whole object is replaced, so fields missing from the new JSON fall back to their
            // defaults rather than keeping old values.
            MediaInformation = JsonConvert.DeserializeObject<MediaObject>(jsonData);
            Log($"New Media Information | Artist: {MediaInformation.artist} | Title: {MediaInformation.title} | Album: {MediaInformation.album} | {MediaInformation.applicationName}");
            // Raises the media player event after the state has been replaced.
            XSOEventSystem.Current.EventUpdateMediaPlayer();
        }

        #endregion

        #region Subscriber Methods

        /// <summary>
        /// Calls the handler once per client holding the tag, passing that client's name as the
        /// target and null data, so each client gets its own copy.
        /// </summary>
        private void UpdateSubscribers(SubscriptionTag tag, SubscriberDelegate updateMethod)
        {
            foreach (KeyValuePair<string, List<SubscriptionTag>> subscriber in Subscribers)
            {
                if (subscriber.Value.Contains(tag)) updateMethod.Invoke(subscriber.Key, null);
            }
        }

        /// <summary>
        /// One SubscriberObject is shared across the loop. Its target is overwritten before each
        /// call, so the handler must use it before returning.
        /// </summary>
        private void UpdateSubscribersAdv(SubscriptionTag tag, SubscriberDelegateAdv updateMethod, SubscriberObject subscriberObject)
        {
            foreach (KeyValuePair<string, List<SubscriptionTag>> subscriber in Subscribers)
            {
                if (subscriber.Value.Contains(tag))
                {
                    subscriberObject.target = subscriber.Key;
                    updateMethod.Invoke(subscriberObject);
                }
            }
        }

        private void AddSubscriber(string sender, SubscriptionTag type)
        {

            // Creates the client's list on first use and adds each tag only once, so repeated
            // subscriptions have no further effect.
            lock (Subscribers)
            {
                if (!Subscribers.ContainsKey(sender)) Subscribers[sender] = new List<SubscriptionTag>();
                if (!Subscribers[sender].Contains(type)) Subscribers[sender].Add(type);
            }
        }

        private void RemoveSubscriber(string sender, SubscriptionTag type)
        {
            lock (Subscribers)
            {
                // An unknown client is a no-op. A known client keeps its entry even when its list
                // becomes empty.
                if (Subscribers.ContainsKey(sender)) Subscribers[sender].Remove(type);
            }
        }

        // Drops every subscription of a client that has gone, stopping the performance monitor if it was the last.
        public void RemoveSubscriber(string sender)
        {
            // Removes the client's whole entry, not just one tag.
            lock (Subscribers)
            {
                Subscribers.Remove(sender);
            }
            // RemoveAll returns how many entries were removed. The monitor is only rechecked when
            // the client was a Performance subscriber.
            if (PerformanceSubscribers.RemoveAll(s => s == sender) > 0) CheckStartStopPerformanceMonitorLoop();
        }

        #endregion

        #region Debug Commands

        /// <summary>
        /// Prefixes every line with the API tag. Errors go through the error log with an added
        /// [ERR] marker.
        /// </summary>
        public static void Log(string s, bool error = false)
        {
            if (!error) XSTools.log("<b>[WEBSOCKET API]</b> " + s);
            else XSTools.logErr("<b>[WEBSOCKET API][ERR]</b> " + s);
        }

        #endregion
    }
}
