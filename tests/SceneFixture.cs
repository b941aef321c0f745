using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Valve.VR;
using XSOverlay;
using Xunit;

namespace Tests
{
    // One scene per test process, built by the player's own code on fresh data folders: a copy of
    // the shipped StreamingAssets whose config names free ports on this machine, so that test runs
    // and a running player do not meet.
    public sealed class SceneFixture
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "overlay-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string GameDataPath;
        public readonly JObject Config;
        public readonly string StartupLog;

        public SceneFixture()
        {
            // The tests run the engine's frames on a thread-pool thread for the whole run, which on a
            // two-core machine leaves the pool one thread short: pool work such as the websocket
            // library's pong then waits 0.5-1 s for a new thread, and the program's IsAlive ping
            // before it routes an API message gives up after 1 s and drops the message.
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), io);
            GameDataPath = Path.Combine(DataPath, "Data");
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Path.Combine(GameDataPath, "StreamingAssets"));
            string configPath = Path.Combine(GameDataPath, "StreamingAssets", "Plugins", "Config", "ExternalMessageAPIConfig.json");
            Config = JObject.Parse(File.ReadAllText(configPath));
            int websocket = FreeTcpPortPair();
            Config["WebSocketPort"] = websocket;
            Config["UdpPort"] = FreeUdpPort();
            Config["OscSendPort"] = FreeUdpPort();
            Config["OscListenPort"] = FreeUdpPort();
            File.WriteAllText(configPath, Config.ToString());

            Player.Scene.SetPaths(Path.Combine(DataPath, "persistent"), GameDataPath);
            Player.Scene.Build();
            // Analytics are opt-in; the services tests check the heartbeats from the start.
            XSettingsManager.Instance.Settings.SendAnalytics = true;
            Frames(30);
            StartupLog = StartLog();
        }

        public int WebSocketPort => (int)Config["WebSocketPort"];

        // Runs engine frames of 1/60 s, in real time so that the program's threads and servers keep up.
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame(1f / 60f);
                Thread.Sleep(5);
            }
        }

        // Runs frames until the condition holds or the seconds have passed.
        public bool FramesUntil(Func<bool> condition, float seconds = 5f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Frames(1);
            }
            return true;
        }

        // The program's log file of this run, which it keeps open.
        public static string StartLog()
        {
            string path = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "output_logs"), "output_log_*.txt").Max();
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        // A receiver of the OSC messages the program sends, on the config's send port.
        public UdpClient Osc()
        {
            return new UdpClient(new IPEndPoint(IPAddress.Loopback, (int)Config["OscSendPort"]));
        }

        public string OscPath => (string)Config["OscOutputPath"];

        // Turns layout mode on or off and waits until the global toolbar has come in full or gone.
        // A toggle while the toolbar still goes would see it go, so that is waited out first.
        public void SetLayoutMode(bool on)
        {
            Overlay_Manager manager = Overlay_Manager.Instance;
            Func<Unity_Overlay> toolbar = () => manager.EditModeOverlay.GetComponentInChildren<Unity_Overlay>();
            if (manager.editMode != on)
            {
                Assert.True(FramesUntil(() => !on || toolbar() == null));
                manager.ToggleEditMode();
            }
            Assert.True(FramesUntil(() => on ? toolbar()?.opacity == 1f : toolbar() == null));
        }

        // A pointer hovering a window gives it the window toolbar, as Raycaster raises it.
        public void Hover(Unity_Overlay window)
        {
            XSOEventSystem.Current.EventTransferOwnershipOfWindowSettings(window);
            Frames(1);
            Assert.Same(window, Overlay_Manager.Instance.WindowSettingsMenuParentOverlay);
        }

        // The poses of the head and both hands, to put back with RestorePoses.
        public static VRDevice[] SavePoses()
        {
            return Enumerable.Range(0, 3).Select(i => new VRDevice { Position = VRRuntime.Devices[i].Position, Rotation = VRRuntime.Devices[i].Rotation }).ToArray();
        }

        public static void RestorePoses(VRDevice[] poses)
        {
            for (uint i = 0; i < poses.Length; i++)
            {
                VRRuntime.SetPose(i, poses[i].Position, poses[i].Rotation);
            }
        }

        // Runs frames until an OSC message for the address arrives and returns its one argument,
        // decoded as OSC 1.0: padded address and type tags, then big-endian int32/float32 or T/F.
        public object ReceiveOsc(UdpClient osc, string address)
        {
            object value = null;
            Assert.True(FramesUntil(() =>
            {
                while (osc.Available > 0)
                {
                    IPEndPoint from = null;
                    byte[] packet = osc.Receive(ref from);
                    int offset = 0;
                    if (OscString(packet, ref offset) != address)
                    {
                        continue;
                    }
                    string tags = OscString(packet, ref offset);
                    Assert.Equal(2, tags.Length);
                    value = tags[1] switch
                    {
                        'T' => true,
                        'F' => false,
                        'i' => BinaryPrimitives.ReadInt32BigEndian(packet.AsSpan(offset)),
                        'f' => BinaryPrimitives.ReadSingleBigEndian(packet.AsSpan(offset)),
                        _ => throw new InvalidDataException(tags)
                    };
                    Assert.Equal(offset + (tags[1] == 'i' || tags[1] == 'f' ? 4 : 0), packet.Length);
                    return true;
                }
                return false;
            }, 3));
            return value;
        }

        static string OscString(byte[] packet, ref int offset)
        {
            int end = Array.IndexOf(packet, (byte)0, offset);
            string text = Encoding.ASCII.GetString(packet, offset, end - offset);
            offset = (end / 4 + 1) * 4;
            return text;
        }

        internal static void CopyFolder(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }

        // A free TCP port whose next port (the HTTP server's) is free too.
        internal static int FreeTcpPortPair()
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                try
                {
                    var next = new TcpListener(IPAddress.Loopback, port + 1);
                    next.Start();
                    next.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        internal static int FreeUdpPort()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }
    }

    // The lines the program logs, from any thread, until disposed.
    public sealed class LogRecorder : IEnumerable<string>, IDisposable
    {
        readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        public LogRecorder()
        {
            Application.logMessageReceivedThreaded += Record;
        }

        void Record(string message, string stackTrace, LogType type)
        {
            Lines.Enqueue(message);
        }

        public bool Has(string text)
        {
            return Lines.Any(line => line.Contains(text));
        }

        public IEnumerator<string> GetEnumerator()
        {
            return Lines.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            Application.logMessageReceivedThreaded -= Record;
        }
    }

    [CollectionDefinition("Scene")]
    public class SceneCollection : ICollectionFixture<SceneFixture>
    {
    }
}
