using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using uWindowCapture;
using Valve.VR;
using XSOverlay;
using Xunit;

namespace Tests
{
    // Capture windows (job 8) and their placement (job 9), driven through the API. The controllers
    // point at the floor meanwhile, so that only the test decides which window the toolbar owns.
    [Collection("Scene")]
    public class WindowTests : IDisposable
    {
        readonly SceneFixture Scene;
        readonly ApiClient Api;
        readonly Overlay_Manager Manager = Overlay_Manager.Instance;
        readonly bool WasInLayoutMode = Overlay_Manager.Instance.editMode;
        readonly VRDevice[] Poses = SceneFixture.SavePoses();

        public WindowTests(SceneFixture scene)
        {
            Scene = scene;
            VRRuntime.SetPose(1, Poses[1].Position, Quaternion.Euler(90, 0, 0));
            VRRuntime.SetPose(2, Poses[2].Position, Quaternion.Euler(90, 0, 0));
            Api = new ApiClient(scene, "windowtests");
            // New windows are placed against the layout toolbar, which shows in layout mode.
            Scene.SetLayoutMode(true);
            Api.DeleteAll();
        }

        public void Dispose()
        {
            Api.DeleteAll();
            Scene.SetLayoutMode(WasInLayoutMode);
            Api.Dispose();
            SceneFixture.RestorePoses(Poses);
        }

        // Job 8: three windows on the primary display with their ids and OSC count; the window
        // list, pushed when a second display comes and sent on request; CaptureSelect rebinds the
        // toolbar's window to that display; WindowDelete deletes it; DeleteAll deletes the rest
        // on its second call only.
        [Fact]
        public void CreateListRebindAndDeleteWindows()
        {
            UwcWindow primary = UwcManager.FindDesktop(0);
            UwcWindow second = null;
            try
            {
                using (var osc = Scene.Osc())
                {
                    for (int i = 1; i <= 3; i++)
                    {
                        Api.Send("Create");
                        Assert.Equal(i, Scene.ReceiveOsc(osc, Scene.OscPath + "openOverlayCount"));
                    }
                }
                Scene.Frames(20);
                Assert.Equal(3, Manager.OverlayIds.Distinct().Count());
                foreach (Unity_Overlay window in Manager.ActiveOverlayComponents)
                {
                    Assert.Contains(int.Parse(window.overlayKey), Manager.OverlayIds);
                    Assert.Equal("XSOverlay Window " + window.overlayKey, window.overlayName);
                    Assert.Same(primary.texture, window.overlayTexture);
                    Assert.Equal(primary.width, VRRuntime.FindOverlay(window.overlayKey).TextureWidth);
                    AssertSent(window);
                }

                Api.Send("SubscribeToEvents", "[\"WindowList\"]");
                Assert.NotNull(Api.WaitFor("UpdateWindowList"));
                second = UwcManager.AddDesktop(1920, 0, 1280, 1024);
                foreach (string request in new[] { null, "RequestWindowList" })
                {
                    if (request != null)
                    {
                        Api.Send(request);
                    }
                    JArray list = JArray.Parse((string)Api.WaitFor("UpdateWindowList")["jsonData"]);
                    Assert.Equal(new[] { primary.id, second.id }, list.Select(entry => (int)entry["id"]));
                    Assert.Equal(second.title, (string)list[1]["title"]);
                }

                Unity_Overlay target = Manager.ActiveOverlayComponents[1];
                Scene.Hover(target);
                Api.SetActiveOverlaySetting("CaptureSelect", second.id);
                Assert.True(Scene.FramesUntil(() => VRRuntime.FindOverlay(target.overlayKey).TextureWidth == second.width));
                Assert.Same(second, target.WindowCaptureAPI.window);
                Assert.Equal((1280, 1024), (target.renderTexWidthOverride, target.renderTexHeightOverride));

                Api.Send("WindowDelete");
                Assert.True(Scene.FramesUntil(() => target == null && VRRuntime.FindOverlay(target.overlayKey) == null));
                Assert.Equal(2, Manager.ActiveOverlayWindows.Count);

                Api.Send("DeleteAll");
                Scene.Frames(5);
                Assert.Equal(2, Manager.ActiveOverlayWindows.Count);
                Api.Send("DeleteAll");
                Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayWindows.Count == 0 && Manager.OverlayIds.Count == 0));
            }
            finally
            {
                if (second != null)
                {
                    UwcManager.Remove(second);
                }
            }
        }

        // Job 9: Recenter brings the window holder to the head over the fixed updates; the active
        // window's settings change it and are reported; TrackingSpace attaches it to the head, a
        // hand and back to the world; WindowSwitcher brings the windows up and puts them back.
        [Fact]
        public void RecenterSetAttachAndSwitchWindows()
        {
            VRRuntime.SetPose(0, new Vector3(0f, 1.7f, 0f), Quaternion.identity);
            Scene.Frames(2);
            Api.Send("Create");
            Api.Send("Create");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2));
            Unity_Overlay window = Manager.ActiveOverlayComponents[0];
            Transform head = Manager.head;
            Transform holder = Manager.windowHolder.transform;

            VRRuntime.SetPose(0, new Vector3(1f, 1.6f, 1f), Quaternion.Euler(0, 90, 0));
            Scene.Frames(2);
            Api.Send("Recenter");
            Assert.True(Scene.FramesUntil(() => Manager.recentering));
            Assert.True(Vector3.Distance(holder.position, head.position) > 0.1f);
            Assert.True(Scene.FramesUntil(() => !Manager.recentering));
            Assert.True(Vector3.Distance(holder.position, head.position) < 0.01f);
            Assert.Equal(90f, holder.eulerAngles.y, 1);
            Assert.True(Vector3.Dot(head.forward, window.transform.position - head.position) > 0.5f);
            AssertSent(window);

            Scene.Hover(window);
            Api.SetActiveOverlaySetting("Pin", true);
            Api.SetActiveOverlaySetting("Lock", true);
            Api.SetActiveOverlaySetting("BlockInput", true);
            Api.SetActiveOverlaySetting("AutoHide", true);
            Api.SetActiveOverlaySetting("Opacity", 0.5f);
            Api.SetActiveOverlaySetting("Brightness", 0.8f);
            Api.SetActiveOverlaySetting("MaxFPS", 30);
            Api.SetActiveOverlaySetting("MinFPS", 10);
            Api.Send("RequestActiveOverlayInformation");
            JObject info = JObject.Parse((string)Api.WaitFor("UpdateActiveOverlayInformation", 5, m => (string)JObject.Parse((string)m["jsonData"])["key"] == window.overlayKey)["jsonData"]);
            Assert.Equal((true, true, true, true, 0.8f, 0.5f, 30, 10), ((bool)info["isPinned"], (bool)info["isAutoHide"], (bool)info["isLocked"],
                (bool)info["isInputBlocked"], (float)info["brightness"], (float)info["opacity"], (int)info["activeFps"], (int)info["inactiveFps"]));
            Assert.Equal(0.8f, VRRuntime.FindOverlay(window.overlayKey).R, 3);
            AssertSent(window);
            // Auto-hide would fade the window out on a hand held outside the head's view.
            Api.SetActiveOverlaySetting("AutoHide", false);

            // 1 head, 2 right hand, 0 world; each move shrinks the window out and grows it back.
            foreach ((int space, uint device) in new[] { (1, 0u), (2, VRRuntime.RightHand), (0, OpenVR.k_unTrackedDeviceIndexInvalid) })
            {
                Api.SetActiveOverlaySetting("TrackingSpace", space);
                Assert.True(Scene.FramesUntil(() => VRRuntime.FindOverlay(window.overlayKey).DeviceIndex == device));
                Assert.True(Scene.FramesUntil(() => Mathf.Approximately(window.widthInMeters, 1f) && Mathf.Approximately(window.opacity, 0.5f)));
                Assert.Equal(space != 0, window.IsAttachedToDevice);
                AssertSent(window, space != 0);
            }
            Assert.True(Vector3.Distance(head.position + head.forward, window.transform.position) < 0.001f);

            Api.Send("WindowSwitcher");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.All(o => o.IsSwitcherGrab && VRRuntime.FindOverlay(o.overlayKey).Width < 0.5f)));
            Api.Send("WindowSwitcher");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.All(o => !o.IsSwitcherGrab && VRRuntime.FindOverlay(o.overlayKey).Width == 1f)));

            // A head rolled past SmartRollAngle turns smart roll on at one recenter and off at the
            // next; recenters across the 0/360 yaw seam end at the head's yaw, in both directions.
            bool smartRoll = Manager.IsSmartRollActive;
            foreach ((float yaw, float roll) in new[] { (90f, 60f), (90f, 60f), (300f, 0f), (90f, 0f) })
            {
                VRRuntime.SetPose(0, new Vector3(1f, 1.6f, 1f), Quaternion.Euler(0, yaw, roll));
                Scene.Frames(2);
                Api.Send("Recenter");
                smartRoll ^= roll != 0;
                Assert.True(Scene.FramesUntil(() => Manager.IsSmartRollActive == smartRoll && !Manager.recentering && Quaternion.Angle(Quaternion.Euler(0, holder.eulerAngles.y, 0), Quaternion.Euler(0, yaw, 0)) < 0.5f));
            }
        }

        // The sixteenth window is refused, with its log line.
        [Fact]
        public void FifteenWindowsAtMost()
        {
            using var log = new LogRecorder();
            for (int i = 0; i < 16; i++)
            {
                Api.Send("Create");
            }
            Assert.True(Scene.FramesUntil(() => log.Any(line => line.EndsWith("You cannot have more that 15 active windows."))));
            Assert.Equal(15, Manager.ActiveOverlayWindows.Count);
            Assert.Equal(15, Manager.OverlayIds.Count);
        }

        // A window whose capture target is gone deletes itself: a CaptureSelect id that names
        // nothing, or a display that is unplugged.
        [Fact]
        public void WindowWithoutTargetIsDeleted()
        {
            UwcWindow second = UwcManager.AddDesktop(1920, 0, 1280, 1024);
            Api.Send("Create");
            Api.Send("Create");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2));
            Unity_Overlay first = Manager.ActiveOverlayComponents[0];
            Unity_Overlay other = Manager.ActiveOverlayComponents[1];

            Scene.Hover(first);
            Api.SetActiveOverlaySetting("CaptureSelect", 999999);
            Assert.True(Scene.FramesUntil(() => first == null));

            Scene.Hover(other);
            Api.SetActiveOverlaySetting("CaptureSelect", second.id);
            Assert.True(Scene.FramesUntil(() => other.WindowCaptureAPI.window == second));
            UwcManager.Remove(second);
            Assert.True(Scene.FramesUntil(() => other == null && Manager.ActiveOverlayWindows.Count == 0));
        }

        // The runtime's overlay carries the width, opacity and pose the program computed: its
        // world pose, or its pose relative to the device it is attached to (OpenVR's z is the
        // engine's -z).
        static void AssertSent(Unity_Overlay window, bool deviceRelative = false)
        {
            VROverlayState state = VRRuntime.FindOverlay(window.overlayKey);
            Assert.Equal(window.widthInMeters, state.Width, 3);
            Assert.Equal(window.opacity, state.Alpha, 3);
            Vector3 position = deviceRelative ? window.transform.localPosition : window.transform.position;
            Assert.False(float.IsNaN(position.x + position.y + position.z));
            Assert.Equal(position.x, state.Transform.m3, 3);
            Assert.Equal(position.y, state.Transform.m7, 3);
            Assert.Equal(-position.z, state.Transform.m11, 3);
        }
    }
}
