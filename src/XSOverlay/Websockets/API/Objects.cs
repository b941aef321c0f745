/*
 * Data shapes exchanged over the websocket API and converted with Newtonsoft.Json. ApiObject is
 * the envelope every message travels in and is routed by its target. The other types describe
 * payloads such as media state, notifications, audio clips, haptics, layouts, settings requests,
 * resolutions and subscribers.
 */
using Mixpanel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using static XSOverlay.Websockets.API.Enums;

namespace XSOverlay.Websockets.API {
    public class Objects
    {
        public class MediaObject
        {
            public string title { get; set; }
            public string album { get; set; }
            public string artist { get; set; }
            public string albumArt { get; set; }
            public string applicationName { get; set; }
            public string playbackStatus { get; set; }
        }

        /// <summary>
        /// Property initializers supply the defaults. A notification whose JSON omits timeout or
        /// width still gets 0.5 and 400, because Newtonsoft sets only the properties present in the
        /// input.
        /// </summary>
        public class NotificationObject
        {
            public int messageType { get; set; }
            public int index { get; set; }
            public bool useBase64Icon { get; set; }
            public int type { get; set; } = 1;
            public float volume { get; set; } = 0.7f;
            public string audioPath { get; set; } = "";
            public float timeout { get; set; } = 0.5f;
            public float opacity { get; set; } = 1f;
            public float width { get; set; } = 400;
            public float height { get; set; } = 175;
            public string title { get; set; } = "";
            public string content { get; set; } = "";
            public string icon { get; set; } = "default";
            public string sourceApp { get; set; } = "";

            public override string ToString() {
                // The icon is logged by length only; for example, the default icon value shows as
                // 7.
                return $"[Type: {type}] [Title: {title}] [Content: {content}] [Icon: {icon.Length}] [SourceApp: {sourceApp}] [AudioPath: {audioPath}] [Volume: {volume}] [Timeout: {timeout}] [Opacity: {opacity}] [Height: {height}]";
            }
        }

        /// <summary>
        /// WebSocketServer reads target to route the message, and ParseServerMessage reads sender,
        /// command, jsonData and rawData. The server overwrites commandLevel on every message, so a
        /// sender's own value never reaches a recipient.
        /// </summary>
        public struct ApiObject
        {
            public string sender;
            public string target;
            public string command;
            public string jsonData;
            public string rawData;
            public CommandLevel commandLevel;
        }

        public struct AudioClipObject
        {
            public string audioPath;
            public float volume;
            public bool spatial;
            public float minDistance;
            public float maxDistance;
            public float[] spatialPosition;
        }

        public struct HapticsObject
        {
            public string deviceId;
            public float duration;
        }

        public struct LayoutContainer
        {
            public string name;
            public int version;
            public int index;
            public int windowCount;
        }

        public struct LayoutInfo
        {
            public string current;
            public string favorite;
            public List<Objects.LayoutContainer> layouts;
        }

        public struct RequestSetSettingObject
        {
            public string internalName;
            public string value;
            public bool fullUpdate;
        }

        public struct ResolutionObject
        {
            public int width;
            public int height;
        }

        public struct SubscriberObject {
            public string target;
            public string data;
            public Unity_Overlay overlay;
        }
    }
}
