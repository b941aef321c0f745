using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Valve.VR;
using XSOverlay;
using Xunit;

namespace Tests
{
    [Collection("Scene")]
    public class ClockTests
    {
        readonly SceneFixture Scene;

        public ClockTests(SceneFixture scene)
        {
            Scene = scene;
        }

        // Job 18: a Performance subscriber gets this machine's CPU load and memory and the
        // compositor's frame timing about every 0.5 s; when it unsubscribes the thread ends, and
        // RequestRuntimePerformance still answers at once, with frame timing even when no frame has
        // passed since the last snapshot.
        [Fact]
        public void PerformanceSubscriptionStartsAndStopsTheMonitor()
        {
            using var client = new ApiClient(Scene, "clock-performance");
            client.Send("SubscribeToEvents", "[\"Performance\"]");
            Assert.NotNull(client.WaitFor("UpdateRuntimePerformance"));
            JObject info = JObject.Parse((string)client.WaitFor("UpdateRuntimePerformance", 2)["jsonData"]);
            Assert.True((float)info["CPU"]["Load"] > 0);
            Assert.True((float)info["Memory"]["MemLoad"] > 0 && (float)info["Memory"]["MemSize"] > (float)info["Memory"]["MemLoad"]);
            Assert.InRange((float)info["TotalFrametime"], 5f, 20f);
            Assert.Equal(DeviceManager.Instance.HMDRefreshRate, (float)info["MaxFramerate"]);

            client.Send("UnsubscribeToEvents", "[\"Performance\"]");
            Assert.True(Scene.FramesUntil(() => !SystemMonitor.Instance.PerformanceThread.IsAlive, 3));
            client.Clear();
            client.Send("RequestRuntimePerformance");
            Assert.NotNull(client.WaitFor("UpdateRuntimePerformance", 0.3f));

            // A snapshot right after another, mostly within the same compositor frame, keeps its
            // frame timing.
            for (int i = 0; i < 5; i++)
            {
                SystemMonitor.Instance.GetSnapshot();
                Assert.InRange(SystemMonitor.Instance.GetSnapshot().TotalFrametime, 5f, 20f);
            }
        }

        // Job 20, clock: DateAndTime subscribers get the time each second in the formats the
        // settings choose.
        [Fact]
        public void ClockFollowsTheFormatSettings()
        {
            using var client = new ApiClient(Scene, "clock-time");
            SetSetting(client, "DateFormat", "2");
            SetSetting(client, "ContinentalTimeFormat", "true");
            client.Send("SubscribeToEvents", "[\"DateAndTime\"]");
            Assert.NotNull(client.WaitFor("UpdateDateTime", 3, m => Shows(m, @"^\S+ \d{4}\W\d\d\W\d\d$", @"^\d\d:\d\d$")));

            SetSetting(client, "DateFormat", "0");
            SetSetting(client, "ContinentalTimeFormat", "false");
            Assert.NotNull(client.WaitFor("UpdateDateTime", 3, m => Shows(m, @"^\S+ \d\d\W\d\d\W\d{4}$", @"^\d\d:\d\d \S+$")));
        }

        // Job 20, night light: the setting tints a window's overlay toward the warm colour over a
        // second and brings it back to white.
        [Fact]
        public void NightLightSettingTintsWindows()
        {
            using var client = new ApiClient(Scene, "clock-nightlight");
            VROverlayState state = VRRuntime.Overlays[Window(client).handle];
            SetSetting(client, "NightLightSchedule", "false");
            SetSetting(client, "NightLightIntensity", "1");
            SetSetting(client, "NightLight", "false");
            Assert.True(Scene.FramesUntil(() => state.B > 0.99f, 3));

            SetSetting(client, "NightLight", "true");
            Scene.Frames(10);
            Assert.InRange(state.B, 0.1f, 0.95f);
            Assert.True(Scene.FramesUntil(() => state.B < 0.1f && state.R > 0.99f, 3));

            SetSetting(client, "NightLight", "false");
            Assert.True(Scene.FramesUntil(() => state.B > 0.99f && state.G > 0.99f, 3));
        }

        // The schedule as the clock's hour event hands it on: 1 AM to 5 AM is on at 3 AM and off
        // at 6 AM; 9 PM to 7 AM stays off at 12 noon; 6 PM to 11 PM is off at 3 AM; 9 PM to 2 AM
        // is on at 1 AM and off at 3 AM; a night light enabled before the clock's first tick
        // with the schedule on does not throw and follows the next hour event.
        [Theory]
        [InlineData(1, true, 5, true, "3", true, true)]
        [InlineData(1, true, 5, true, "6", true, false)]
        [InlineData(9, false, 7, true, "12", false, false)]
        [InlineData(6, false, 11, false, "3", true, false)]
        [InlineData(9, false, 2, true, "1", true, true)]
        [InlineData(9, false, 2, true, "3", true, false)]
        [InlineData(9, false, 7, true, "", true, true)]
        public void ScheduleFollowsTheHour(int start, bool startAM, int end, bool endAM, string hour, bool isAM, bool tinted)
        {
            using var client = new ApiClient(Scene, "clock-schedule");
            Unity_Overlay window = Window(client);
            VROverlayState state = VRRuntime.Overlays[window.handle];
            Assert.True(Scene.FramesUntil(() => UpdateDateTime.Instance._TimeInformation.Hour != ""));
            SetSetting(client, "NightLight", "false");
            Assert.True(Scene.FramesUntil(() => state.B > 0.99f, 3));
            XSSettings settings = XSettingsManager.Instance.Settings;
            (settings.NightLightStartHour, settings.NightLightStartAMPM, settings.NightLightEndHour, settings.NightLightEndAMPM) = (start, startAM, end, endAM);
            (settings.NightLight, settings.NightLightSchedule) = (true, true);

            if (hour == "")
            {
                // The clock as it is before its first tick, when the night light is enabled.
                TimeInformation clock = UpdateDateTime.Instance._TimeInformation;
                UpdateDateTime.Instance._TimeInformation = new TimeInformation();
                NightLight light = window.GetComponent<NightLight>();
                light.enabled = false;
                light.enabled = true;
                UpdateDateTime.Instance._TimeInformation = clock;
                hour = "3";
            }
            XSOEventSystem.Current.EventUpdateHour(new TimeInformation { Hour = hour, AM = isAM });
            Scene.Frames(70);
            Assert.Equal(tinted, state.B < 0.9f);

            settings.NightLightSchedule = false;
            SetSetting(client, "NightLight", "false");
        }

        static bool Shows(JObject message, string date, string time)
        {
            JObject clock = JObject.Parse((string)message["jsonData"]);
            return Regex.IsMatch((string)clock["Date"], date) && Regex.IsMatch((string)clock["Time"], time);
        }

        // Sets a setting through the API and waits until the program has applied it.
        static void SetSetting(ApiClient client, string name, string value)
        {
            client.SetSetting(name, value);
            client.Send("RequestGetSettings");
            Assert.NotNull(client.WaitFor("UpdateSettings"));
        }

        // A window carrying the night light: one already open, else a new one from the API.
        Unity_Overlay Window(ApiClient client)
        {
            Func<Unity_Overlay> find = () => Overlay_Manager.Instance.ActiveOverlayComponents.FirstOrDefault(o => o != null
                && o.GetComponent<NightLight>() != null && VRRuntime.Overlays.ContainsKey(o.handle));
            if (find() == null)
            {
                client.Send("Create");
                Assert.True(Scene.FramesUntil(() => find() != null));
            }
            return find();
        }
    }
}
