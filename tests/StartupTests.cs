using System.IO;
using System.Net.Sockets;
using UnityEngine;
using Valve.VR;
using Xunit;

namespace Tests
{
    [Collection("Scene")]
    public class StartupTests
    {
        readonly SceneFixture Scene;

        public StartupTests(SceneFixture scene)
        {
            Scene = scene;
        }

        // Jobs 1 and 23: the start leaves the settings file, the log file from the first line on
        // and without an exception, the media helper, the bindings file, the servers listening and
        // the wrist and start-up bubble overlays.
        [Fact]
        public void StartLeavesFilesServersAndOverlays()
        {
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "config", "overlaySettings.json")));
            Assert.Contains("Connected to SteamVR", SceneFixture.StartLog());
            Assert.EndsWith("Starting up...", Scene.StartupLog.Split('\n')[0]);
            Assert.Contains("Media Handler Process Started.", Scene.StartupLog);
            Assert.DoesNotContain("Exception", Scene.StartupLog);
            Assert.True(File.Exists(Path.Combine(Application.dataPath, "StreamingAssets", "Etc", "SimControlBindings.json")));

            using (var tcp = new TcpClient())
            {
                tcp.Connect("127.0.0.1", Scene.WebSocketPort);
            }
            using (var tcp = new TcpClient())
            {
                tcp.Connect("127.0.0.1", Scene.WebSocketPort + 1);
            }
            Assert.Throws<SocketException>(() => new UdpClient((int)Scene.Config["UdpPort"]));

            Assert.True(Scene.FramesUntil(() => VRRuntime.FindOverlay("wrist") != null && VRRuntime.FindOverlay("startupbubble") != null));
            Assert.True(VRRuntime.FindOverlay("wrist").IsDeviceRelative);
        }
    }
}
