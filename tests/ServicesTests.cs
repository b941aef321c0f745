using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Lachee.Discord;
using Mixpanel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StbImageSharp;
using Steamworks.Data;
using UnityEngine;
using Valve.VR;
using WindowsInput;
using WindowsInput.Native;
using XSOverlay;
using Xunit;
using static Tests.ApiClient;

namespace Tests
{
    // Job 21 (Steam, analytics, Discord), job 23 (media), job 25 (bee) and job 26 (launcher start).
    [Collection("Scene")]
    public class ServicesTests : IDisposable
    {
        readonly SceneFixture Scene;
        readonly ApiClient Api;
        readonly LogRecorder Log = new LogRecorder();

        public ServicesTests(SceneFixture scene)
        {
            Scene = scene;
            Api = new ApiClient(scene, "services");
        }

        public void Dispose()
        {
            Log.Dispose();
            Api.Dispose();
        }

        // Job 21, Steam: the start unlocks ACH_START_OVERLAY through its Invoke by name; a grab from
        // beyond 6 m and fast typing unlock theirs; the status and the avatar in each size come
        // through the API.
        [Fact]
        public void AchievementsUnlockAndAvatarsComeInEachSize()
        {
            Assert.True(Scene.FramesUntil(() => new Achievement("ACH_START_OVERLAY").State, 3));
            Achievement.ResetAll();
            GrabWindowFrom(7f);
            Type(170, 0.1f);

            Api.Send("RequestAchievementInformation");
            var status = Json(Api.WaitFor("UpdateAchievementStatus")).Properties().Where(p => (bool)p.Value).Select(p => p.Name);
            Assert.Equal(new[] { "BROKENBOUNDS", "BRONZE_TYPIST", "SILVER_TYPIST", "GOLD_TYPIST", "PLATINUM_TYPIST", "DIAMOND_TYPIST", "MASTER_TYPIST" }, status);
            foreach ((string size, int pixels) in new[] { ("small", 32), ("medium", 64), ("large", 184) })
            {
                Api.Send("RequestSteamAvatar", "", size);
                ImageResult png = ImageResult.FromMemory(Convert.FromBase64String((string)Api.WaitFor("UpdateSteamAvatar")["rawData"]));
                Assert.Equal((pixels, pixels), (png.Width, png.Height));
            }
        }

        // Job 21, analytics: the first heartbeat went out at the start, before any key; then one
        // goes every 60 s with the defaults and the typing averages, after which only the current
        // typing session is kept; with SendAnalytics off none goes.
        [Fact]
        public void HeartbeatEverySixtySecondsWithTypingAverages()
        {
            JObject first = JObject.Parse(MixpanelClient.Tracked.First(e => e.Key == "Heartbeat").Value);
            Assert.Equal(XSettingsManager.Instance.Settings.UUID, (string)first["DistinctId"]);
            Assert.Equal(0, (int)first["AverageWordsTypedPerMinute"]);

            Assert.NotNull(NextHeartbeat());
            float time = Time.time;
            Type(10, 0.1f);
            for (int i = 0; i < 33; i++)
            {
                EngineLoop.Frame(0.3333f);
            }
            Type(10, 0.1f);
            JObject beat = NextHeartbeat();
            Assert.InRange(Time.time - time, 60f, 60.7f);
            Assert.Equal("valve index", (string)beat["HMD"]);
            Assert.True((int)beat["AverageWordsTypedPerMinute"] > 0 && (int)beat["AverageCharactersTypedPerMinute"] > 0);
            Assert.Single(KeyboardInputHandler.Instance.WPMTracker.GetTypingAnalytics().typingSessions);

            Api.SetSetting("SendAnalytics", "false");
            Assert.True(Scene.FramesUntil(() => !XSettingsManager.Instance.Settings.SendAnalytics));
            Assert.Null(NextHeartbeat());
            Api.SetSetting("SendAnalytics", "true");
            Assert.True(Scene.FramesUntil(() => XSettingsManager.Instance.Settings.SendAnalytics));
        }

        // Job 21, Discord: the running application follows the runtime's scene process; with
        // DiscordRichPresence off Discord is deinitialised and nothing is sent, with it on the next
        // change of process sets the presence.
        [Fact]
        public void PresenceFollowsSceneProcessWhileOn()
        {
            DiscordManager discord = DiscordManager.current;
            GetSceneApplication app = UnityEngine.Object.FindObjectOfType<GetSceneApplication>();
            Api.SetSetting("DiscordRichPresence", "false");
            Assert.True(Scene.FramesUntil(() => !discord.isInitialized));
            VRRuntime.SceneProcessId = (uint)Environment.ProcessId;
            Assert.True(Scene.FramesUntil(() => app.pid == Environment.ProcessId));
            Assert.Null(discord.CurrentPresence);

            Api.SetSetting("DiscordRichPresence", "true");
            Assert.True(Scene.FramesUntil(() => discord.isInitialized));
            VRRuntime.SceneProcessId = 0;
            Assert.True(Scene.FramesUntil(() => discord.CurrentPresence != null));
            Assert.Equal(("SteamVR", "SteamVR", "svr_logo"), (app.RunningApplicationName, discord.CurrentPresence.details, discord.CurrentPresence.largeAsset.image));
        }

        // Job 23: the media commands press the media keys; the media information a helper sends is
        // kept and sent back on request.
        [Fact]
        public void MediaCommandsPressKeysAndInformationIsKept()
        {
            int start = InputSimulator.Record.Count;
            Api.Send("MediaPlayPause");
            Api.Send("MediaPrevious");
            Api.Send("MediaNext");
            Assert.True(Scene.FramesUntil(() => InputSimulator.Record.Count >= start + 6));
            Assert.Equal(new[] { "MEDIA_PLAY_PAUSE", "MEDIA_PREV_TRACK", "MEDIA_NEXT_TRACK" }.SelectMany(key => new[] { "KeyDown " + key, "KeyUp " + key }),
                InputSimulator.Record.Skip(start));

            var media = new { title = "Song", album = "Album", artist = "Band", albumArt = "", applicationName = "Player", playbackStatus = "Playing" };
            Api.Send("UpdateMediaPlayerInformation", JsonConvert.SerializeObject(media));
            Api.Send("RequestMediaPlayerUpdate");
            Assert.True(JToken.DeepEquals(JObject.FromObject(media), Json(Api.WaitFor("UpdateMediaPlayer"))));
        }

        // Job 25: EasterEggBee lets the bee out where the settings manager is, with its
        // achievement; it flaps its three frames and flies to the black hole toy while the toy shows.
        [Fact]
        public void BeeComesOutFlapsAndFliesToTheToy()
        {
            Unity_Overlay[] overlays = EasterEggHandler.Instance.GetComponentsInChildren<Unity_Overlay>(true);
            Transform bee = overlays.Single(o => o.overlayKey == "bee").transform;
            Unity_Overlay toy = overlays.Single(o => o.overlayKey == "blackholetoy");
            bee.position = new Vector3(5f, 5f, 5f);
            Api.SetSetting("EasterEggBee", "true");
            Assert.True(Scene.FramesUntil(() => Log.Any(l => l.EndsWith("Bees are angry!")) && bee.gameObject.activeSelf));
            Assert.True(Vector3.Distance(bee.position, XSettingsManager.Instance.transform.position) < 0.1f);
            Assert.True(new Achievement("ACH_SUMMONBEE").State);

            toy.transform.position = new Vector3(1f, 1.5f, 2f);
            toy.opacity = 1f;
            var textures = new HashSet<IntPtr>();
            for (int i = 0; i < 100; i++)
            {
                EngineLoop.Frame(0.1f);
                textures.Add(VRRuntime.FindOverlay("bee").Texture.handle);
            }
            Assert.Equal(3, textures.Count);
            Assert.True(Vector3.Distance(bee.position, toy.transform.position) < 0.1f);
            toy.opacity = 0f;
            bee.gameObject.SetActive(false);
        }

        // Job 26: the player started with -launcher asks the engine for scene 1, which the engine
        // does not hold. Without the argument (this process) Startup asks for nothing.
        [Fact]
        public void LauncherArgumentAsksForSceneOne()
        {
            // A copy of the player whose config names other free ports, so that it meets neither this
            // scene nor a running player.
            string folder = Path.Combine(Scene.DataPath, "launcher");
            SceneFixture.CopyFolder(AppContext.BaseDirectory.TrimEnd('/'), folder);
            JObject config = (JObject)Scene.Config.DeepClone();
            config["WebSocketPort"] = SceneFixture.FreeTcpPortPair();
            foreach (string port in new[] { "UdpPort", "OscSendPort", "OscListenPort" })
            {
                config[port] = SceneFixture.FreeUdpPort();
            }
            File.WriteAllText(Path.Combine(folder, "StreamingAssets", "Plugins", "Config", "ExternalMessageAPIConfig.json"), config.ToString());

            var lines = new ConcurrentQueue<string>();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(folder, "Player.dll"), "-launcher", "-persistentDataPath", Path.Combine(folder, "persistent") })
            {
                start.ArgumentList.Add(arg);
            }
            using (Process player = Process.Start(start))
            {
                player.OutputDataReceived += (s, e) => lines.Enqueue(e.Data);
                player.ErrorDataReceived += (s, e) => lines.Enqueue(e.Data);
                player.BeginOutputReadLine();
                player.BeginErrorReadLine();
                SpinWait.SpinUntil(() => lines.Any(l => l != null && l.Contains("build index: 1")), 20000);
                player.Kill(true);
                player.WaitForExit();
            }
            Directory.Delete(folder, true);
            Assert.Contains("[Error] Scene with build index: 1 couldn't be loaded because it has not been added to the build settings.", lines);

            var startup = new GameObject("Startup").AddComponent<Startup>();
            UnityEngine.Object.Destroy(startup.gameObject);
            Scene.Frames(1);
            Assert.DoesNotContain(Log, l => l.Contains("build index"));
        }

        // Points the right hand at a new window placed this far ahead of it and grabs it in layout
        // mode, then deletes it.
        void GrabWindowFrom(float distance)
        {
            Overlay_Manager manager = Overlay_Manager.Instance;
            bool wasInLayoutMode = manager.editMode;
            // New windows are placed against the layout toolbar.
            Scene.SetLayoutMode(true);
            Api.Send("Create");
            Assert.True(Scene.FramesUntil(() => manager.ActiveOverlayComponents.Count == 1));
            Unity_Overlay window = manager.ActiveOverlayComponents[0];
            Scene.Frames(10);
            VRDevice[] poses = SceneFixture.SavePoses();
            Vector3 position = poses[2].Position;
            VRRuntime.SetPose(2, position, Quaternion.identity);
            window.transform.position = position + new Vector3(0f, 0f, distance);
            window.transform.rotation = Quaternion.identity;
            Scene.Frames(5);
            var grip = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "GrabGrip");
            grip.SetState(SteamVR_Input_Sources.RightHand, true);
            Assert.True(Scene.FramesUntil(() => window.IsHeld));
            grip.SetState(SteamVR_Input_Sources.RightHand, false);
            Scene.Frames(3);
            SceneFixture.RestorePoses(poses);
            Api.DeleteAll();
            Scene.SetLayoutMode(wasInLayoutMode);
        }

        // Sends key events for five different letters in turn, as the keyboard's keys raise them,
        // this many seconds apart.
        static void Type(int count, float seconds)
        {
            for (int i = 0; i < count; i++)
            {
                XSOEventSystem.Current.EventKeyboard(new KeyboardKey.VirtualKeyEventData { KeyCode = new List<VirtualKeyCode> { (VirtualKeyCode)((int)VirtualKeyCode.VK_A + i % 5) } });
                EngineLoop.Frame(seconds);
            }
        }

        // Runs frames of a third of a second for up to 66 s until the next heartbeat is tracked.
        static JObject NextHeartbeat()
        {
            int count = MixpanelClient.Tracked.Count;
            for (int i = 0; i < 200 && MixpanelClient.Tracked.Count == count; i++)
            {
                EngineLoop.Frame(0.3333f);
            }
            return MixpanelClient.Tracked.Count > count ? JObject.Parse(MixpanelClient.Tracked.Last().Value) : null;
        }
    }
}
