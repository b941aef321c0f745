/*
 * Runs the local messaging hub when its Unity component wakes. It starts a static file server on
 * the configured port plus one, a loopback-only WebSocketSharp server on the port itself, and an
 * in-process client that connects back to that server as 'xsoverlay'. The server relays messages
 * that other connections address to xsoverlay to this client, which parses them on the main
 * thread. It then runs the matching handler from Api's full or limited command table, chosen by
 * the sender's command level. Shutdown stops the server before closing the client, which ends the
 * client's reconnect loop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using UnityEngine;


using XSOverlay.Websockets.API;
using static XSOverlay.Websockets.API.Enums;
using static XSOverlay.Websockets.API.Objects;

using WebSocketSharp;
using WebSocketSharp.Server;

using Newtonsoft.Json;


namespace XSOverlay.WebApp
{
    public class ServerClientBridge : MonoBehaviour
    {
        /// <summary>
        /// Set first in Awake, so WebSocketServer callbacks can reach the shared Api and client
        /// lists through it.
        /// </summary>
        public static ServerClientBridge Instance;
        /// <summary>
        /// Each reconnect in StartWebsocketClient replaces this with a fresh socket, so read the
        /// field each time instead of keeping a reference.
        /// </summary>
        public WebSocket Client;

        /// <summary>
        /// Holds the command tables and the SystemClients/AppClients maps that WebSocketServer
        /// fills; ParseServerMessage looks commands up here.
        /// </summary>
        public ApiHandler Api = new ApiHandler();

        private WebSocketSharp.Server.WebSocketServer Server;

        private void Awake()
        {
            Instance = this;
            // Initialized before any server starts, so the command tables exist before the first
            // message can arrive.
            Api.InitializeAPI();

            int port = ExternalMessageHandler.Instance.Config.WebSocketPort;

            // Example: with a WebSocketPort of 8000, files are served on 8001 and websockets on
            // 8000.
            StartStaticFileServer(port + 1);
            StartWebsocketServer(port);
            // Started after the server so something is listening. No Origin is set on this client
            // and its name is xsoverlay, so DetermineConnectionLevel leaves it at Full and OnOpen
            // files it under SystemClients["xsoverlay"].
            StartWebsocketClient(port);

            XSOverlayProcessHandler.Instance.CreateXSOMediaProcess();
            XSOEventSystem.Current.EventServerBridgeReady();
        }

        private void OnDisable()
        {
            // Disabling the component tears down the same way as quitting, so the servers and
            // client never outlive it.
            OnApplicationQuit();
        }

        private void OnApplicationQuit()
        {
            if (Server != null)
            {
                // Stopped before the client closes: the client's OnClose handler reconnects only
                // while Server.IsListening, so this order keeps it from reconnecting during
                // teardown.
                Server.Stop();
            }
            if (Client != null)
            {
                Client.Close();
            }
            HttpServer.StopHttpServerOnThread();
        }

        private void StartStaticFileServer(int port)
        {
            XSTools.log(Application.streamingAssetsPath + "/Plugins");
            HttpServer.StartHttpServerOnThread(Application.streamingAssetsPath + "/Plugins", port, null);
        }

        private void StartWebsocketServer(int port)
        {
            // Bound to the loopback address only; AddWebSocketService registers the
            // WebSocketServer behavior at the root path for every connection.
            Server = new WebSocketSharp.Server.WebSocketServer(System.Net.IPAddress.Loopback, port);
            Server.AddWebSocketService<WebSocketServer>("/");
            Server.Start();

            if (Server.IsListening)
            {
                WebSocketServer.Log($"Started Websocket server on 127.0.0.1:{port}");
            }
            else
            {
                WebSocketServer.Log($"Failed to start websocket server on 127.0.0.1:{port}", true);
            }
        }

        private void StartWebsocketClient(int port)
        {
            // The client query value is what WebSocketServer reads as the connection's name.
            Client = new WebSocket($"ws://127.0.0.1:{port}/?client=xsoverlay");
            Client.OnOpen += (ws, e) =>
            {
                ClientLog($"Connected on port {port}!");

                // Runs on every successful connect, including each reconnect, in addition to the
                // call made once from Awake.
                XSOverlayProcessHandler.Instance.CreateXSOMediaProcess();
            };
            Client.OnError += (ws, e) => { ClientLog($"{e.Message}\n{e.Exception}", true); };
            Client.OnClose += (ws, e) =>
            {
                // Reconnects only while the server listens: after a stop or a failed start a new
                // client would only close again at once.
                if (Application.isPlaying && Server.IsListening)
                {
                    // The recursive call builds a new WebSocket and overwrites Client; the old
                    // socket keeps its own handlers but has already closed.
                    StartWebsocketClient(port);
                    ClientLog($"Client disconnected! Something is wrong or the application shut down!");
                }
            };
            Client.OnMessage += (ws, e) =>
            {
                XSTools.ExecuteOnMainThread(() =>
                {
                    // The message received here is the server's re-serialized copy, so
                    // commandLevel is the level the server gave the original sender, not one the
                    // sender wrote.
                    ParseServerMessage(JsonConvert.DeserializeObject<ApiObject>(e.Data));
                });
            };
            Client.Connect();
        }

        /// <summary>
        /// Acts only on messages whose target lowercases to xsoverlay, and calls the handler with
        /// sender, jsonData and rawData in that order.
        /// </summary>
        public void ParseServerMessage(ApiObject message)
        {
            string sender = message.sender;
            string command = message.command;
            string json = message.jsonData;
            string raw = message.rawData;
            CommandLevel commandLevel = message.commandLevel;

            /* Prevent WindowToolbar/GlobalToolbar from receiving commands (only they get sent to) */
            if(message.target.ToLower() == "xsoverlay")
            {
                // None has no case, so a command from a connection rated None is dropped without
                // any log.
                switch (commandLevel)
                {
                    case CommandLevel.Full:
                        if (Api.Commands.ContainsKey(command))
                        {
                            Api.Commands[command].Invoke(sender, json, raw);
                        }
                        else
                        {
                            ClientLog("Command '" + command + "' is not implemented yet.", true);
                        }
                        break;
                    case CommandLevel.Limited:
                        // Example: for a Limited sender only LimitedCommands is searched, so a
                        // command listed only in Commands gives the 'not accessible' error.
                        if (Api.LimitedCommands.ContainsKey(command))
                        {
                            Api.LimitedCommands[command].Invoke(sender, json, raw);
                        }
                        else
                        {
                            ClientLog("Command '" + command + "' is not implemented or is not accessible by limited clients.", true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Both levels go through XSTools with a bold client prefix; errors also get an ERR tag and
        /// use logErr.
        /// </summary>
        public static void ClientLog(string s, bool error = false)
        {
            if(!error)
            {
                XSTools.log($"<b>[WEBSOCKET CLIENT]</b> {s}");
            }
            else
            {
                XSTools.logErr($"<b>[WEBSOCKET CLIENT][ERR]</b> {s}");
            }
        }
    }
}
