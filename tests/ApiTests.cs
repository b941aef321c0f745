using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using XSOverlay;
using XSOverlay.WebApp;
using Xunit;
using static Tests.ApiClient;
using static XSOverlay.Websockets.API.Enums;

namespace Tests
{
    [Collection("Scene")]
    public class ApiTests : IDisposable
    {
        readonly SceneFixture Scene;
        readonly LogRecorder Log = new LogRecorder();

        public ApiTests(SceneFixture scene)
        {
            Scene = scene;
        }

        public void Dispose()
        {
            Log.Dispose();
        }

        // Job 2: a setting change through the API is applied, pushed to Settings subscribers and
        // saved; an unparsable value is logged and changes nothing; the input method switch reaches
        // the event the pointers listen to.
        [Fact]
        public void SettingChangeIsAppliedPushedAndSaved()
        {
            XSSettings settings = XSettingsManager.Instance.Settings;
            float before = settings.ScrollSpeed;
            using var client = new ApiClient(Scene, "api-settings");
            client.Send("SubscribeToEvents", "[\"Settings\"]");
            Assert.NotNull(client.WaitFor("UpdateSettings"));
            client.Send("RequestGetSettings");
            Assert.Equal(before, (float)Json(client.WaitFor("UpdateSettings"))["ScrollSpeed"]);

            client.SetSetting("ScrollSpeed", "0.5");
            Assert.NotNull(client.WaitFor("UpdateSettings", 5, m => (float)Json(m)["ScrollSpeed"] == 0.5f));
            string file = Path.Combine(Application.persistentDataPath, "config", "overlaySettings.json");
            Assert.Equal(0.5f, (float)JObject.Parse(File.ReadAllText(file))["ScrollSpeed"]);

            client.SetSetting("ScrollSpeed", "fast");
            Assert.True(Scene.FramesUntil(() => Log.Any(line => line.StartsWith("FormatException")), 3));
            client.Send("RequestGetSettings");
            Assert.Equal(0.5f, (float)Json(client.WaitFor("UpdateSettings"))["ScrollSpeed"]);
            Assert.Equal(0.5f, settings.ScrollSpeed);

            int switches = 0;
            Action count = () => switches++;
            XSOEventSystem.OnSwitchInputMethod += count;
            client.SetSetting("InputMethod", ((int)settings.InputMethod).ToString());
            Scene.FramesUntil(() => switches > 0, 3);
            XSOEventSystem.OnSwitchInputMethod -= count;
            Assert.Equal(1, switches);

            client.SetSetting("ScrollSpeed", before.ToString(CultureInfo.InvariantCulture));
            Assert.NotNull(client.WaitFor("UpdateSettings", 5, m => (float)Json(m)["ScrollSpeed"] == before));
        }

        // Job 3: the internal client answers a command; messages reach another client by its name
        // and by "all"; the HTTP server on the next port serves the web UI files and 404s the rest.
        [Fact]
        public void HubRoutesMessagesAndHttpServesPlugins()
        {
            using var first = new ApiClient(Scene, "api-first");
            using var second = new ApiClient(Scene, "api-second");
            first.Send("RequestLayoutModeState");
            Assert.Equal(Overlay_Manager.Instance.editMode.ToString(), (string)first.WaitFor("UpdateLayoutModeState")["rawData"]);

            first.Send("Hello", "{\"n\":1}", "by name", "api-second");
            JObject byName = second.WaitFor("Hello");
            Assert.Equal("api-first", (string)byName["sender"]);
            Assert.Equal("by name", (string)byName["rawData"]);
            Assert.Equal((int)CommandLevel.Full, (int)byName["commandLevel"]);
            first.Send("Hello", "", "to all", "all");
            Assert.NotNull(second.WaitFor("Hello", 5, m => (string)m["rawData"] == "to all"));

            using var http = new HttpClient();
            string page = Path.Combine(Application.streamingAssetsPath, "Plugins", "apps", "_UI", "Default", "Settings.html");
            foreach (string host in new[] { "127.0.0.1", "localhost" })
            {
                string url = $"http://{host}:{Scene.WebSocketPort + 1}/apps/_UI/Default/";
                Assert.Equal(File.ReadAllBytes(page), http.GetByteArrayAsync(url + "Settings.html").Result);
                Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(url + "Missing.html").Result.StatusCode);
            }
        }

        // Job 4: each tag pushes its current state at once; later events push again until the
        // client unsubscribes.
        [Fact]
        public void SubscriptionsPushAtOnceAndOnEachEvent()
        {
            using var client = new ApiClient(Scene, "api-subscriber");
            client.Send("SubscribeToEvents", "[\"DeviceInformation\",\"theme\",\"LayoutMode\",\"MediaPlayer\",\"Languages\",\"LanguageMap\",\"WindowList\",\"Settings\"]");
            foreach (string push in new[] { "UpdateDeviceInformation", "UpdateTheme", "UpdateLayoutModeState", "UpdateMediaPlayer", "UpdateLanguageList", "UpdateLanguageMap", "UpdateWindowList", "UpdateSettings" })
            {
                Assert.NotNull(client.WaitFor(push, 2));
            }

            client.Send("UpdateMediaPlayerInformation", "{\"title\":\"Song\",\"artist\":\"Band\"}");
            Assert.Equal("Song", (string)Json(client.WaitFor("UpdateMediaPlayer"))["title"]);
            client.Send("UnsubscribeToEvents", "[\"MediaPlayer\"]");
            client.Send("UpdateMediaPlayerInformation", "{\"title\":\"Other\"}");
            Assert.Null(client.WaitFor("UpdateMediaPlayer", 0.5f));
        }

        // Command level by Origin: none, empty or localhost is Full; any other origin, and a client
        // without a name, is Limited and refused the Full-only commands but answered the others.
        [Theory]
        [InlineData("api-no-origin", null, true)]
        [InlineData("api-empty-origin", "", true)]
        [InlineData("api-local-origin", "http://localhost:5173", true)]
        [InlineData("api-foreign-origin", "https://example.com", false)]
        [InlineData(null, null, false)]
        public void CommandLevelFollowsOriginAndName(string name, string origin, bool full)
        {
            using var client = new ApiClient(Scene, name, origin);
            client.Send("RequestDeviceInformation");
            Assert.NotNull(client.WaitFor("UpdateDeviceInformation"));
            client.Send("RequestGetSettings");
            Assert.Equal(full, client.WaitFor("UpdateSettings", full ? 5 : 0.5f) != null);
        }

        // A client of a foreign origin that gives the overlay's own name is not a system client:
        // the commands another client sends to the overlay do not reach it.
        [Fact]
        public void ForeignClientWithOverlayNameGetsNoOverlayCommands()
        {
            using var foreign = new ApiClient(Scene, "xsoverlay", "https://example.com");
            using var client = new ApiClient(Scene, "api-overlay-name");
            client.Send("RequestLayoutModeState");
            Assert.NotNull(client.WaitFor("UpdateLayoutModeState"));
            Assert.Null(foreign.WaitFor("RequestLayoutModeState", 0.5f));
        }

        // A misspelt tag reaches the error branch and subscribes to nothing.
        [Fact]
        public void MisspeltTagSubscribesToNothing()
        {
            using var client = new ApiClient(Scene, "api-misspelt");
            client.Send("SubscribeToEvents", "[\"DateAndTme\"]");
            Assert.True(Scene.FramesUntil(() => Log.Any(line => line.Contains("'DateAndTme'") && line.Contains("spelled it wrong")), 3));
            Assert.DoesNotContain("api-misspelt", ServerClientBridge.Instance.Api.Subscribers.Where(s => s.Value.Count > 0).Select(s => s.Key));
        }

        // A closed client leaves the client lists, its subscriptions go and the performance monitor
        // stops when it was the last to watch it.
        [Fact]
        public void ClosedClientIsRemoved()
        {
            var api = ServerClientBridge.Instance.Api;
            var client = new ApiClient(Scene, "api-closing");
            client.Send("SubscribeToEvents", "[\"Performance\",\"LayoutMode\"]");
            Assert.NotNull(client.WaitFor("UpdateLayoutModeState"));
            Assert.Contains("api-closing", api.PerformanceSubscribers);
            Assert.True(SystemMonitor.Instance.PerformanceThreadPollingActive);

            client.Dispose();
            Assert.True(Scene.FramesUntil(() => !api.Subscribers.ContainsKey("api-closing"), 3));
            Assert.Empty(api.AppClients["api-closing"]);
            Assert.DoesNotContain("api-closing", api.PerformanceSubscribers);
            Assert.Equal(api.PerformanceSubscribers.Count > 0, SystemMonitor.Instance.PerformanceThreadPollingActive);
        }
    }
}
