/*
 * Handles each websocket connection on the server side. It records the handshake Origin and rates
 * the connection None, Limited or Full from that origin and the client query name. It then files
 * the socket under its name in the shared SystemClients and/or AppClients lists held by
 * ServerClientBridge.Instance.Api. Incoming messages are stamped with the sender's level,
 * re-serialized and forwarded by target: xsoverlay, systemui, all, or one named client. Work on
 * the shared lists is queued through XSTools.ExecuteOnMainThread, and on close a name's
 * subscriptions are dropped once no socket of that name remains.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;



using WebSocketSharp;
using WebSocketSharp.Server;
using Newtonsoft.Json;
using static XSOverlay.Websockets.API.Objects;
using XSOverlay.Websockets.API;
using static XSOverlay.Websockets.API.Enums;
using System.Linq;
using System.Text;

namespace XSOverlay.WebApp
{
    /// <summary>
    /// WebSocketSharp creates one instance of this behavior per session, so the fields below hold
    /// only this connection's entries, while the shared client lists live in
    /// ServerClientBridge.Instance.Api.
    /// </summary>
    public class WebSocketServer : WebSocketBehavior
    {
        /// <summary>
        /// Compared with the host parsed from the Origin header; any other host lowers the
        /// connection to Limited.
        /// </summary>
        string[] AllowedHosts = { "localhost", "127.0.0.1" };

        /* Store the url of the websocket as "ws.Url" only contains the uri part of the url */
        Dictionary<WebSocket, string> WebsocketOriginsMap = new();

        /// <summary>
        /// Filled once by DetermineConnectionLevel; OnOpen logs it and OnMessage stamps every
        /// message from this socket with it.
        /// </summary>
        Dictionary<WebSocket, CommandLevel> WebsocketCommandLevelMap = new();

        public WebSocketServer()
        {
            // Accepts every origin; the validator only captures the Origin value during the
            // handshake, before OnOpen runs, so DetermineConnectionLevel can check it later.
            OriginValidator = origin =>
            {
                WebsocketOriginsMap.Add(Context.WebSocket, origin);
                return true;
            };
        }

        protected override void OnOpen()
        {
            WebSocket ws = Context.WebSocket;
            XSTools.ExecuteOnMainThread(() =>
            {
                // A missing client query value becomes the empty name, which
                // DetermineConnectionLevel rates as Limited.
                string clientName = Context.QueryString["client"] ?? "";
                DetermineConnectionLevel(ws, clientName);

                string url = WebsocketOriginsMap[ws];
                // When the handshake carried no origin, the log shows the socket's own URL
                // instead.
                url = url == null ? ws.Url.AbsoluteUri : url;

                Log($"New Client Connected: '{clientName}' from '{url}' with Command Level '{WebsocketCommandLevelMap[ws]}'");

                /* Only a client with full command level joins the system clients; any other is an app client */
                bool isFull = WebsocketCommandLevelMap[ws] == CommandLevel.Full;
                // Example: a Full client named SystemUI_Toolbar goes into both lists, so it
                // receives systemui and all broadcasts; a Limited client named xsoverlay lands
                // only in AppClients.
                if (isFull && clientName.ToLower().Equals("xsoverlay"))
                {
                    AddToSystemClientList(clientName, ws);
                }
                else if (isFull && clientName.ToLower().Equals("xsoverlaymediamanager"))
                {
                    AddToSystemClientList(clientName, ws);
                }
                else if (isFull && clientName.ToLower().StartsWith("systemui"))
                {
                    AddToSystemClientList(clientName, ws);
                    AddToAppClientList(clientName, ws);
                }
                else
                {
                    AddToAppClientList(clientName, ws);
                }
            });
        }

        protected override void OnClose(CloseEventArgs e)
        {
            WebSocket ws = Context.WebSocket;
            string clientName = Context.QueryString["client"] ?? "";

            Log($"Client Disconnected '{clientName}'");

            XSTools.ExecuteOnMainThread(() =>
            {
                // Removes only this socket, so other connections under the same name keep their
                // entries; a name's list can become empty but stays in the map, hence the count
                // checks below.
                RemoveFromSystemClientList(clientName, ws);
                RemoveFromAppClientList(clientName, ws);
                // Subscriptions are kept by name, so they go with the last connection of that name.
                bool stillConnected = ServerClientBridge.Instance.Api.SystemClients.TryGetValue(clientName, out List<WebSocket> system) && system.Count > 0
                    || ServerClientBridge.Instance.Api.AppClients.TryGetValue(clientName, out List<WebSocket> app) && app.Count > 0;
                if (!stillConnected)
                {
                    ServerClientBridge.Instance.Api.RemoveSubscriber(clientName);
                }
            });
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
            // Unlike OnOpen and OnClose, a missing name is not replaced by an empty string here.
            string clientName = Context.QueryString["client"];

            Log($"Error in websocket '{clientName}': {e.Message} \n{e.Exception}", true);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            WebSocket ws = Context.WebSocket;
            string clientName = Context.QueryString["client"];
            // Binary frames are decoded as UTF-8, so text and binary frames carry the same JSON.
            string data = e.IsBinary ? Encoding.UTF8.GetString(e.RawData) : e.Data;
            // Parsed on the socket's thread before anything is queued; input that fails to
            // deserialize throws here and nothing is forwarded.
            ApiObject message = JsonConvert.DeserializeObject<ApiObject>(data);

            XSTools.ExecuteOnMainThread(() =>
            {
                /* We need to set the command level svaed for the current websocket as the data is already built (only one serialization call needed this way) */
                message.commandLevel = WebsocketCommandLevelMap[ws];

                // Serialized again after the stamp, so every recipient sees the sender's
                // server-assigned level and any level the sender wrote is discarded.
                data = JsonConvert.SerializeObject(message);

                bool isAppClient = ServerClientBridge.Instance.Api.AppClients.ContainsKey(message.target);
                bool isSystemClient = ServerClientBridge.Instance.Api.SystemClients.ContainsKey(message.target);
                bool isTargetedAtXSOverlay = message.target.ToLower().Equals("xsoverlay");
                bool isTargetedAtSystemUI = message.target.ToLower().Equals("systemui");
                // The special names are compared lowercased, so ALL or All is also a broadcast.
                // The branch order means these names win over a client registered under the same
                // name.
                bool isTargetedAtAll = message.target.ToLower().Equals("all");

                /* Handle targetted messages */
                if (isTargetedAtXSOverlay)
                {
                    // Only sockets filed under the system name xsoverlay receive these, which
                    // includes the bridge's own client.
                    if (ServerClientBridge.Instance.Api.SystemClients.ContainsKey("xsoverlay"))
                    {
                        foreach (WebSocket websocket in ServerClientBridge.Instance.Api.SystemClients["xsoverlay"])
                        {
                            if (websocket.IsAlive)
                            {
                                websocket.Send(data);
                            }
                        }
                    }
                }
                else if (isTargetedAtSystemUI)
                {
                    // Every system client list receives it: xsoverlay, xsoverlaymediamanager and
                    // each systemui-prefixed client.
                    foreach (var clients in ServerClientBridge.Instance.Api.SystemClients)
                    {
                        foreach (WebSocket websocket in clients.Value)
                        {
                            if (websocket.IsAlive)
                            {
                                websocket.Send(data);
                            }
                        }
                    }
                }
                else if (isTargetedAtAll)
                {
                    // Only AppClients are walked, so xsoverlay and the media manager, which sit in
                    // SystemClients alone, never receive all broadcasts; systemui clients do,
                    // being in both lists.
                    foreach (var clients in ServerClientBridge.Instance.Api.AppClients)
                    {
                        foreach (WebSocket websocket in clients.Value)
                        {
                            if (websocket.IsAlive)
                            {
                                websocket.Send(data);
                            }
                        }
                    }
                }
                else if (isSystemClient)
                {
                    // System lists are checked before app lists, so a name in both lists gets one
                    // delivery per socket, through SystemClients.
                    foreach (WebSocket websocket in ServerClientBridge.Instance.Api.SystemClients[message.target])
                    {
                        SendDataToTargetWebsocketClient(websocket, data);
                    }
                }
                else if (isAppClient)
                {
                    foreach (WebSocket websocket in ServerClientBridge.Instance.Api.AppClients[message.target])
                    {
                        SendDataToTargetWebsocketClient(websocket, data);
                    }
                }
                else
                {
                    Log($"Websocket target {message.target} does not exist!", true);
                }
            });
        }

        /// <summary>
        /// Starts at Full and only lowers it. An Origin that fails to parse gives None and returns
        /// at once; a parsed Origin whose host is not in AllowedHosts gives Limited; an empty
        /// client name gives Limited. With no Origin the host is not checked, so a named client
        /// stays Full.
        /// </summary>
        private void DetermineConnectionLevel(WebSocket ws, string clientName)
        {
            CommandLevel commandLevel = CommandLevel.Full;
            string host = ws.Url.Host;
            string url = WebsocketOriginsMap[ws];

            if (url != null && !url.IsNullOrEmpty())
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    Log($"Connection Rejected | URL: {url} | Reason: Failed validation uri check.", true);

                    // A None connection is still filed as an app client by OnOpen, but
                    // ParseServerMessage has no None case, so its commands to xsoverlay do
                    // nothing.
                    WebsocketCommandLevelMap.Add(ws, CommandLevel.None);
                    return;
                }

                if (AllowedHosts.Contains(uri.Host))
                {
                    commandLevel = CommandLevel.Full;
                }
                else
                {
                    Log($"Connection Limited | URL: {url} | Reason: Invalid origin. Client must be on localhost", false);
                    commandLevel = CommandLevel.Limited;
                }
            }

            // Checked after the origin, so it can turn Full into Limited but never raises a level;
            // the early return means it is skipped for None.
            if (clientName.IsNullOrEmpty())
            {
                Log($"Connection Limited | URL: {url} | Reason: Client name is empty. Please specify a client name in the query string e.g. ?client=MyClientName", false);
                commandLevel = CommandLevel.Limited;
            }

            WebsocketCommandLevelMap.Add(ws, commandLevel);
        }

        /// <summary>
        /// Sockets that are no longer alive are skipped instead of sent to.
        /// </summary>
        private void SendDataToTargetWebsocketClient(WebSocket ws, string data)
        {
            if (ws.IsAlive)
            {
                ws.Send(data);
            }
        }

        /// <summary>
        /// Several connections may share one name, so each name maps to a list of sockets that the
        /// first connection of that name creates.
        /// </summary>
        private void AddToSystemClientList(string client, WebSocket ws)
        {
            if (ServerClientBridge.Instance.Api.SystemClients.ContainsKey(client))
            {
                ServerClientBridge.Instance.Api.SystemClients[client].Add(ws);
            }
            else
            {
                ServerClientBridge.Instance.Api.SystemClients.Add(client, new List<WebSocket>() { ws });
            }
        }

        private void AddToAppClientList(string client, WebSocket ws)
        {
            if (ServerClientBridge.Instance.Api.AppClients.ContainsKey(client))
            {
                ServerClientBridge.Instance.Api.AppClients[client].Add(ws);
            }
            else
            {
                ServerClientBridge.Instance.Api.AppClients.Add(client, new List<WebSocket>() { ws });
            }
        }

        /// <summary>
        /// Leaves the name's list in place even when it becomes empty; OnClose counts entries
        /// rather than testing whether the key exists.
        /// </summary>
        private void RemoveFromSystemClientList(string client, WebSocket ws)
        {
            if (ServerClientBridge.Instance.Api.SystemClients.ContainsKey(client))
            {
                if (ServerClientBridge.Instance.Api.SystemClients[client].Contains(ws))
                {
                    ServerClientBridge.Instance.Api.SystemClients[client].Remove(ws);
                }
            }
        }

        private void RemoveFromAppClientList(string client, WebSocket ws)
        {
            if (ServerClientBridge.Instance.Api.AppClients.ContainsKey(client))
            {
                if (ServerClientBridge.Instance.Api.AppClients[client].Contains(ws))
                {
                    ServerClientBridge.Instance.Api.AppClients[client].Remove(ws);
                }
            }
        }

        /// <summary>
        /// Same form as ClientLog, but with a server prefix, so the two ends can be told apart in
        /// the log.
        /// </summary>
        public static void Log(string s, bool error = false)
        {
            if (!error)
            {
                XSTools.log($"<b>[WEBSOCKET SERVER]</b> {s}");
            }
            else
            {
                XSTools.logErr($"<b>[WEBSOCKET SERVER][ERR]</b> {s}");
            }
        }
    }
}
