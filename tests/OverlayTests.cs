/*
 * Checks the overlay behaviour of the shared scene from outside it. Each test makes a change
 * through the local API client, a SteamVR action, the simulated runtime VRRuntime or a direct
 * call, and steps engine frames with the fixture. It then compares the manager's fields, the
 * overlay state VRRuntime reports, and the messages arriving on the API and the OSC socket. Most
 * waits use the fixture's FramesUntil and the client's WaitFor, because tweens and messages can
 * take a varying number of frames. All tests drive one scene, so each puts back the settings,
 * poses and layout mode it changed before it returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Valve.VR;
using XSOverlay;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the test classes of one collection one after another, so no two of these tests
    /// step the shared scene at the same time.
    /// </summary>
    [Collection("Scene")]
    public class OverlayTests
    {
        readonly SceneFixture Scene;

        /// <summary>
        /// xUnit builds a new instance for every test and hands each one the same fixture, so only
        /// the scene carries state from one test to the next.
        /// </summary>
        public OverlayTests(SceneFixture scene)
        {
            Scene = scene;
        }

        // Job 7: layout mode toggled by the API and by the SteamVR action flips the flag, spawns
        // the global toolbar (a tween in) and despawns it (a tween out, then deactivated), and
        // tells subscribers and OSC.
        [Fact]
        public void LayoutModeToggleSpawnsAndDespawnsPanels()
        {
            Overlay_Manager manager = Overlay_Manager.Instance;
            // Remembered so that each pass can derive its expected state from it, and so the mode
            // can be restored at the end.
            bool initial = manager.editMode;
            var action = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "ToggleEditMode");
            using UdpClient osc = Scene.Osc();
            using var api = new ApiClient(Scene, "overlaytests_layout");
            // The subscription is expected to be answered at once with the current state, before
            // any toggle happens.
            api.Send("SubscribeToEvents", "[\"LayoutMode\"]");
            Assert.NotNull(api.WaitFor("UpdateLayoutModeState"));

            // The API pass runs first and the action pass second; the two toggles bring the mode
            // back to where it started.
            foreach (bool byAction in new[] { false, true })
            {
                if (byAction)
                {
                    // The press is held for one frame before the release, so the action sees one
                    // press and toggles once.
                    action.SetState(SteamVR_Input_Sources.LeftHand, true);
                    Scene.Frames(1);
                    action.SetState(SteamVR_Input_Sources.LeftHand, false);
                }
                else
                {
                    api.Send("ToggleLayoutMode");
                }
                // After the first toggle the mode is the opposite of the start, and after the
                // second it is the start again. Starting off, the API pass expects on and the
                // action pass expects off.
                bool on = byAction ? initial : !initial;
                // rawData carries bool.ToString, so the text compared is "True" or "False" with a
                // capital letter.
                Assert.NotNull(api.WaitFor("UpdateLayoutModeState", 3, m => (string)m["rawData"] == on.ToString()));
                Assert.Equal(on, manager.editMode);
                // Layout mode is reported over OSC as the isOverlayOpen value.
                Assert.Equal(on, Scene.ReceiveOsc(osc, Scene.OscPath + "isOverlayOpen"));

                // Inactive children are included because the toolbar's object is turned off once
                // it has despawned.
                Unity_Overlay toolbar = manager.EditModeOverlay.GetComponentInChildren<Unity_Overlay>(true);
                if (on)
                {
                    Assert.True(manager.EditModeOverlay.activeSelf && manager.WindowToolbar.activeSelf);
                    // When spawned, the tween must reach the full width of 0.5 m and an opacity of
                    // 1 within the wait.
                    Assert.True(Scene.FramesUntil(() => toolbar.widthInMeters == 0.5f && toolbar.opacity == 1f, 2));
                }
                else
                {
                    // The despawn waits for the object to be turned off. The tween leaves it at
                    // width 0.25 and opacity 0, and the width is compared to three decimals.
                    Assert.True(Scene.FramesUntil(() => !manager.EditModeOverlay.activeSelf, 2));
                    Assert.Equal(0.25f, toolbar.widthInMeters, 3);
                    Assert.Equal(0f, toolbar.opacity);
                }
                // One more frame lets VRRuntime take the last submitted state before it is read
                // back under the key globaltoolbar.
                Scene.Frames(1);
                VROverlayState state = VRRuntime.FindOverlay("globaltoolbar");
                Assert.Equal(on, state.Visible);
                // The width is checked only while the toolbar is on; when it is off, only the
                // hidden state is required.
                Assert.True(!on || state.Width == 0.5f);
            }

            // Turned back on while the toolbar still fades out, it comes in and stays.
            Scene.SetLayoutMode(true);
            // The second toggle comes three frames after the first, while the fade-out is running.
            // Thirty frames later the panel must still be active and fully opaque, so the
            // fade-out's end must not turn it off or leave it transparent.
            manager.ToggleEditMode();
            Scene.Frames(3);
            manager.ToggleEditMode();
            Scene.Frames(30);
            Assert.True(manager.EditModeOverlay.activeSelf);
            Assert.Equal(1f, manager.EditModeOverlay.GetComponentInChildren<Unity_Overlay>().opacity);
            Scene.SetLayoutMode(initial);
        }

        // Job 14: the wrist panel is sent relative to the hand opposite the dominant one, takes the
        // wrist opacity, saves its pose when dropped after a grab and reports hiding over OSC.
        [Fact]
        public void WristPanelFollowsHandAndSavesDroppedPose()
        {
            // The wrist panel's overlay component; its transform is changed below and put back at
            // the end.
            Unity_Overlay wrist = Overlay_Manager.Instance.WristOverlaySteamVROverlay;
            XSSettings settings = XSettingsManager.Instance.Settings;
            // A snapshot of all device poses, restored at the end. Entry 0 is the head, and its
            // position is reused when the head is turned below.
            VRDevice[] poses = SceneFixture.SavePoses();
            Vector3 headPosition = poses[0].Position;
            using UdpClient osc = Scene.Osc();
            using var api = new ApiClient(Scene, "overlaytests_wrist");

            // The pose and width are saved here because the simulated grab overwrites them.
            Vector3 position = wrist.transform.localPosition;
            Quaternion rotation = wrist.transform.localRotation;
            float width = wrist.widthInMeters;
            Handedness initial = settings.DominantHand;
            // The other hand is set first and the starting hand second, so the setting really
            // changes twice and ends as it was. Starting with Right, the passes are Left then
            // Right.
            foreach (Handedness dominant in new[] { initial == Handedness.Left ? Handedness.Right : Handedness.Left, initial })
            {
                api.SetSetting("DominantHand", ((int)dominant).ToString());
                // The panel rides on the hand opposite the dominant one: a Left dominant hand puts
                // it on the right hand's device index.
                uint hand = dominant == Handedness.Left ? VRRuntime.RightHand : VRRuntime.LeftHand;
                Assert.True(Scene.FramesUntil(() => VRRuntime.FindOverlay("wrist").DeviceIndex == hand, 2));
            }
            VROverlayState state = VRRuntime.FindOverlay("wrist");
            Assert.Equal(wrist.widthInMeters, state.Width);
            // m11 is the z part of the 3×4 matrix's translation. It equals the negated local z
            // because the runtime's frame and Unity's differ in the sign of z.
            Assert.Equal(-wrist.transform.localPosition.z, state.Transform.m11, 4);

            float opacity = settings.WristOpacity;
            api.SetSetting("WristOpacity", "0.5");
            // The wrist opacity setting must reach the alpha of the runtime overlay.
            Assert.True(Scene.FramesUntil(() => state.Alpha == 0.5f, 2));
            api.SetSetting("WristOpacity", opacity.ToString());

            // What a grab leaves before the drop: a new pose near the wrist point and a new scale.
            wrist.transform.localPosition += new Vector3(0.01f, 0.02f, 0f);
            // A roll of 10° about z, so the saved rotation can be told apart from the old one.
            wrist.transform.localRotation *= Quaternion.Euler(0f, 0f, 10f);
            // Both the live width and the saved width are set to 0.2 m, as a grab would leave
            // them.
            wrist.savedWidthInMeters = wrist.widthInMeters = 0.2f;
            // The file is read right after this event without stepping a frame, so the save must
            // happen inside this call.
            XSOEventSystem.Current.EventGrabbedOrDroppedOverlay(wrist, Raycaster.DeviceIdxFetch.RightHand, false);
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "config", "overlaySettings.json")));
            // Offsets are compared to four decimals, the roll in degrees to two, and the scale
            // exactly.
            Assert.Equal(wrist.transform.localPosition.x, (float)saved["WristOffsets"]["x"], 4);
            Assert.Equal(wrist.transform.localRotation.eulerAngles.z, (float)saved["WristRotation"]["z"], 2);
            Assert.Equal(0.2f, (float)saved["WristScale"]);

            // Hidden while the head looks away from it, shown again when the head looks at it.
            bool hide = settings.HideWristOverlay;
            // With hiding on, the panel's visibility follows where the head looks.
            api.SetSetting("HideWristOverlay", "True");
            // The direction from the head to the wrist panel's world-space impostor object.
            Vector3 toWrist = wrist.WorldSpaceSceneImpostor.transform.position - Player.Scene.Head.transform.position;
            // LookRotation of the reversed direction turns the head directly away from the wrist.
            VRRuntime.SetPose(0, headPosition, Quaternion.LookRotation(-toWrist));
            Assert.Equal(false, Scene.ReceiveOsc(osc, Scene.OscPath + "isWristVisible"));
            VRRuntime.SetPose(0, headPosition, Quaternion.LookRotation(toWrist));
            Assert.Equal(true, Scene.ReceiveOsc(osc, Scene.OscPath + "isWristVisible"));
            // The setting, the poses, the panel's pose and its width are put back; two frames let
            // the runtime take them.
            api.SetSetting("HideWristOverlay", hide.ToString());
            SceneFixture.RestorePoses(poses);
            wrist.transform.localPosition = position;
            wrist.transform.localRotation = rotation;
            wrist.savedWidthInMeters = wrist.widthInMeters = width;
            Scene.Frames(2);
        }

        // Job 14: a start-up bubble, made as the scene makes it, floats 1 m in front of the head,
        // flies to the wrist after 5 s and despawns there; by then the scene's own has too.
        [Fact]
        public void StartupBubbleFliesToWristAndDespawns()
        {
            // Built inactive so every component is attached before Unity runs any of their Awake
            // or OnEnable methods.
            GameObject bubble = new GameObject("TestStartupBubble");
            bubble.SetActive(false);
            Unity_Overlay overlay = bubble.AddComponent<Unity_Overlay>();
            overlay.overlayKey = "overlaytests_bubble";
            overlay.widthInMeters = overlay.UntouchedWidthInMeters = 0.3f;
            // A 4×4 texture gives the overlay something to submit, so VRRuntime lists it under its
            // key.
            overlay.overlayTexture = new Texture2D(4, 4);
            // The helper is handed the spawn/despawn component on the same object to animate the
            // bubble in and out.
            bubble.AddComponent<Startup_Helper>().AnimInOutHandler = bubble.AddComponent<OVR_SpawnDespawnOverlay>();
            bubble.SetActive(true);
            try
            {
                Transform head = Player.Scene.Head.transform;
                Scene.Frames(60);
                // head.forward is a unit vector, so the target point is 1 m ahead. Sixty frames
                // give the bubble time to end up within 5 cm of it.
                Assert.True(Vector3.Distance(bubble.transform.position, head.position + head.forward) < 0.05f);
                Assert.True(VRRuntime.FindOverlay("overlaytests_bubble").Visible);

                // The wait of 8 covers the 5 s delay before the flight as well as the flight
                // itself.
                Assert.True(Scene.FramesUntil(() => !bubble.activeSelf, 8));
                Transform wrist = Overlay_Manager.Instance.WristOverlaySteamVROverlay.WorldSpaceSceneImpostor.transform;
                Assert.True(Vector3.Distance(bubble.transform.position, wrist.position) <= 0.05f);
                Assert.False(VRRuntime.FindOverlay("overlaytests_bubble").Visible);
                // startupbubble is the key of the bubble the scene made at start, and that bubble
                // must be hidden by now too.
                Assert.False(VRRuntime.FindOverlay("startupbubble").Visible);
            }
            finally
            {
                // Unity destroys the object at the end of the frame, so one frame is stepped
                // before the test returns.
                Object.Destroy(bubble);
                Scene.Frames(1);
            }
        }

        // Job 19: devices the runtime connects are registered and listed to the API, and haptics
        // asked for through the API reach the controller.
        [Fact]
        public void DevicesAreRegisteredListedAndPulsed()
        {
            // Records log lines only while this test runs.
            using var log = new LogRecorder();
            using var api = new ApiClient(Scene, "overlaytests_devices");
            // Keyed by device index.
            Dictionary<uint, DeviceManager.Device> devices = DeviceManager.Instance.Devices;
            // Index 0 is the headset; the hands are looked up through the runtime's hand indices.
            Assert.Equal(DeviceManager.DeviceClass.HMD, devices[0].classification);
            Assert.Equal(DeviceManager.DeviceClass.Controller, devices[VRRuntime.LeftHand].classification);
            Assert.Equal(DeviceManager.DeviceClass.Controller, devices[VRRuntime.RightHand].classification);

            // A tracker on index 7 is given a serial so that its fingerprint can be checked below.
            VRRuntime.Connect(7, ETrackedDeviceClass.GenericTracker).Serial = "TRK-0007";
            Assert.True(Scene.FramesUntil(() => log.Has("[Device Manager] Registered Device: Tracker"), 2));
            api.Send("RequestDeviceInformation");
            // jsonData is itself JSON text holding an array of devices.
            JArray listed = JArray.Parse((string)api.WaitFor("UpdateDeviceInformation")["jsonData"]);
            // The fingerprint joins the lower-case class name and the lower-cased serial:
            // "TRK-0007" becomes "tracker_trk-0007".
            Assert.Contains(listed, d => (uint)d["id"] == 7 && (string)d["fingerprint"] == "tracker_trk-0007");
            Assert.Contains(listed, d => (uint)d["id"] == 0 && (string)d["label"] == "hmd");
            VRRuntime.Disconnect(7);
            Assert.True(Scene.FramesUntil(() => !DeviceManager.Instance.Devices.ContainsKey(7), 2));

            // The pulse list is locked on every access here. It is cleared so that only the pulse
            // requested below can match.
            lock (VRRuntime.HapticPulses)
            {
                VRRuntime.HapticPulses.Clear();
            }
            api.Send("PlayDeviceHaptics", JsonConvert.SerializeObject(new { deviceId = "leftcontroller", duration = 800 }));
            // The duration is scaled by the strength clamped to 0..1 and truncated to ushort. A
            // strength of 0.5 gives 400, and any strength above 1 gives the full 800.
            ushort expected = (ushort)(Mathf.Clamp01(XSettingsManager.Instance.Settings.HapticsStrength) * 800);
            Assert.True(Scene.FramesUntil(() => { lock (VRRuntime.HapticPulses) return VRRuntime.HapticPulses.Any(p => p.DeviceIndex == VRRuntime.LeftHand && p.DurationMicroSec == expected); }, 2));
        }

        // The battery rule: every controller at or under LowBatteryWarningPercent in one poll gets
        // its own notification naming it.
        [Fact]
        public void EachLowControllerInOnePollIsNamed()
        {
            int limit = XSettingsManager.Instance.Settings.LowBatteryWarningPercent;
            using var api = new ApiClient(Scene, "overlaytests_battery");
            // Five frames let the subscription take hold before the batteries change.
            api.Send("SubscribeToEvents", "[\"Notifications\"]");
            Scene.Frames(5);
            // Left sits exactly at the limit and right five points under it, so both the boundary
            // and a value below it must warn.
            VRRuntime.SetBattery(VRRuntime.LeftHand, limit, false);
            VRRuntime.SetBattery(VRRuntime.RightHand, limit - 5, false);
            try
            {
                foreach (string side in new[] { "Left", "Right" })
                {
                    // Each side is waited for separately, up to 7, so one poll must produce both
                    // notifications.
                    JObject notification = api.WaitFor("Notification", 7, m => ((string)m["jsonData"]).Contains(side + " Controller battery is low!"));
                    Assert.NotNull(notification);
                    Assert.Equal("XSO Battery Warning", (string)JObject.Parse((string)notification["jsonData"])["sourceApp"]);
                }
            }
            finally
            {
                // The batteries go back to full so that later polls raise nothing.
                VRRuntime.SetBattery(VRRuntime.LeftHand, 100f, false);
                VRRuntime.SetBattery(VRRuntime.RightHand, 100f, false);
            }
        }
    }
}
