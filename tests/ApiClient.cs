using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSOverlay;
using Xunit;

namespace Tests
{
    // A WebSocket client of the program's API, as another program or a web UI would be.
    public sealed class ApiClient : IDisposable
    {
        readonly ClientWebSocket Socket = new ClientWebSocket();
        readonly ConcurrentQueue<JObject> Received = new ConcurrentQueue<JObject>();
        readonly List<JObject> Seen = new List<JObject>();
        readonly SceneFixture Scene;
        public readonly string Name;

        public ApiClient(SceneFixture scene, string name, string origin = null)
        {
            Scene = scene;
            Name = name;
            if (origin != null)
            {
                Socket.Options.SetRequestHeader("Origin", origin);
            }
            // A null name connects without ?client= and signs its messages with an empty sender.
            string query = name == null ? "" : $"?client={name}";
            Socket.ConnectAsync(new Uri($"ws://127.0.0.1:{scene.WebSocketPort}/{query}"), CancellationToken.None).Wait(5000);
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
            scene.Frames(5);
        }

        void ReceiveLoop()
        {
            var buffer = new byte[1 << 20];
            try
            {
                while (Socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    Received.Enqueue(JObject.Parse(text.ToString()));
                }
            }
            catch (Exception)
            {
            }
        }

        public void Send(string command, string jsonData = "", string rawData = "", string target = "xsoverlay")
        {
            string json = JsonConvert.SerializeObject(new { sender = Name ?? "", target, command, jsonData, rawData });
            Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);
        }

        public void SetSetting(string name, string value)
        {
            Send($"Set{nameof(XSOverlay)}SystemSetting", JsonConvert.SerializeObject(new { internalName = name, value }));
        }

        // A setting of the window whose toolbar is shown (see SceneFixture.Hover).
        public void SetActiveOverlaySetting(string name, object value)
        {
            Send("SetActiveOverlaySetting", JsonConvert.SerializeObject(new { internalName = name, value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) }));
            Scene.Frames(2);
        }

        // DeleteAll deletes the windows on its second call only. The answer to a request sent after
        // both shows they were handled, also when there was no window to see go.
        public void DeleteAll()
        {
            Send("DeleteAll");
            Send("DeleteAll");
            Send("RequestLayoutModeState");
            Assert.NotNull(WaitFor("UpdateLayoutModeState"));
            Assert.True(Scene.FramesUntil(() => Overlay_Manager.Instance.ActiveOverlayWindows.Count == 0));
        }

        // Shows or hides the keyboard through API Keyboard and waits until its keys are ready or
        // it is gone.
        public void ShowKeyboard(bool shown)
        {
            UnityEngine.GameObject keyboard = Overlay_Manager.Instance.Keyboard;
            if (keyboard.activeSelf != shown)
            {
                Send("Keyboard");
            }
            Assert.True(Scene.FramesUntil(() => keyboard.activeSelf == shown && (!shown || keyboard.GetComponentInChildren<KeyboardKey>() != null)));
            Scene.Frames(2);
        }

        public static JObject Json(JObject message)
        {
            return JObject.Parse((string)message["jsonData"]);
        }

        // Runs engine frames until a message with this command arrives (one not taken before).
        public JObject WaitFor(string command, float seconds = 5f, Func<JObject, bool> match = null)
        {
            JObject found = null;
            Scene.FramesUntil(() =>
            {
                while (Received.TryDequeue(out JObject message))
                {
                    Seen.Add(message);
                }
                found = Seen.FirstOrDefault(m => (string)m["command"] == command && (match == null || match(m)));
                return found != null;
            }, seconds);
            if (found != null)
            {
                Seen.Remove(found);
            }
            return found;
        }

        // Forgets the messages received so far.
        public void Clear()
        {
            Scene.Frames(2);
            while (Received.TryDequeue(out _))
            {
            }
            Seen.Clear();
        }

        public void Dispose()
        {
            try
            {
                Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
            }
            catch (Exception)
            {
            }
            Scene.Frames(3);
        }
    }
}
