/*
 * Tests simulation mode, in which held desktop keys stand in for controller input through the head
 * pointer, and tests the SteamVR settings the program writes for input blocking and overlay
 * quality. Bindings are written to SimControlBindings.json and loaded as on a fresh start. The
 * settings manager re-reads the file, and then SteamVR's initialized event is raised through
 * reflection on the engine's main thread. The constructor keeps the file's text, and Dispose
 * writes it back and reloads it. Keys are pressed through InputSimulator.SetDesktopKey and held
 * for counted frames, and clicks are read back from InputSimulator.Record. Settings go through the
 * API, and each change waits for a save line in the log before anything is asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Valve.VR;
using WindowsInput;
using WindowsInput.Native;
using XSOverlay;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the scene with the other Scene tests and runs one after another with them.
    /// </summary>
    [Collection("Scene")]
    public class SimulationTests : IDisposable
    {
        readonly SceneFixture Scene;
        /// <summary>
        /// A recorder for each test instance; Dispose stops it.
        /// </summary>
        readonly LogRecorder Log = new LogRecorder();
        readonly string BindingsPath = Path.Combine(Application.dataPath, "StreamingAssets", "Etc", "SimControlBindings.json");
        readonly string OriginalBindings;

        public SimulationTests(SceneFixture scene)
        {
            Scene = scene;
            // Read before any test writes the file, so it holds the bindings as they were.
            OriginalBindings = File.ReadAllText(BindingsPath);
        }

        /// <summary>
        /// xUnit calls this after every test, passed or failed. It writes the saved bindings back
        /// and has the settings manager read them again, so later tests and starts see the file
        /// unchanged.
        /// </summary>
        public void Dispose()
        {
            Log.Dispose();
            File.WriteAllText(BindingsPath, OriginalBindings);
            XSettingsManager.Instance.SetupSimulatorControlFiles();
        }

        // Job 24: the bindings file is read on the runtime's start; the action toggles simulation
        // mode, which leaves only the head pointer; held keys drive it; switching off brings the
        // hand pointers back.
        [Fact]
        public void HeldKeysDriveTheHeadPointerInSimulationMode()
        {
            var manager = Overlay_Manager.Instance;
            // Cleared so that the window made below is the only active overlay.
            manager.ClearOverlays();
            bool layoutMode = manager.editMode;
            VRDevice[] poses = SceneFixture.SavePoses();
            // New windows are placed against the global toolbar, whose page loads on the first
            // layout mode.
            Unity_Overlay toolbar = manager.EditModeOverlay.GetComponentInChildren<Unity_Overlay>(true);
            // The texture stays null until the toolbar's page has loaded, which happens on the
            // first time layout mode is on.
            if (toolbar.overlayTexture == null)
            {
                Scene.SetLayoutMode(true);
                Assert.True(Scene.FramesUntil(() => toolbar.overlayTexture != null));
            }
            // Layout mode is turned off so that the create key switching it on can be seen.
            Scene.SetLayoutMode(false);
            // The head at 1.7 m, facing +z with no turn, fixes where the new window is placed and
            // where the head pointer aims.
            VRRuntime.SetPose(0, new Vector3(0f, 1.7f, 0f), Quaternion.identity);

            try
            {
                // F10 to F16 are bound so that each held key below maps to one action.
                StartWithBindings(new { Sim_GrabWindow = "F10", Sim_PushWindow = "F11", Sim_PullWindow = "F12", Sim_ScaleWindowUp = "F13", Sim_ScaleWindowDown = "F14", Sim_Interact = "F15", Sim_CreateWindow = "F16" });
                Assert.True(Log.Has("Loaded a Simulation Mode Binding for Grab Window"));
                Assert.True(Log.Has("Loaded a Simulation Mode Binding for Create Window"));

                ToggleSimulationMode();
                Assert.True(Log.Has("Simulation Mode Inputs Enabled: True"));
                Assert.True(Player.Scene.HeadPointer.IsActiveRaycaster);
                Assert.False(Player.Scene.LeftPointer.IsActiveRaycaster || Player.Scene.RightPointer.IsActiveRaycaster);

                // Three frames of the create key make one window and switch layout mode on.
                HoldKey(VirtualKeyCode.F16, 3);
                Assert.True(manager.editMode);
                Unity_Overlay window = Assert.Single(manager.ActiveOverlayComponents);
                Assert.True(Scene.FramesUntil(() => Player.Scene.HeadPointer.HoveringOverlay == window, 3f));

                Vector3 head = Player.Scene.Head.transform.position;
                float distance = Vector3.Distance(window.transform.position, head);
                // Six frames of push move the window more than 0.2 m farther away. Six frames of
                // pull must bring it back to the old distance within two decimals, so push and
                // pull move by equal amounts per frame.
                HoldKey(VirtualKeyCode.F11, 6);
                Assert.True(Vector3.Distance(window.transform.position, head) > distance + 0.2f);
                HoldKey(VirtualKeyCode.F12, 6);
                Assert.Equal(distance, Vector3.Distance(window.transform.position, head), 2);

                float width = window.widthInMeters;
                // Five frames of scale-up widen the window by more than 4 cm.
                HoldKey(VirtualKeyCode.F13, 5);
                Assert.True(window.widthInMeters > width + 0.04f);

                // Only entries recorded after this count are examined.
                int recorded = InputSimulator.Record.Count;
                HoldKey(VirtualKeyCode.F15, 3);
                Assert.True(Scene.FramesUntil(() => InputSimulator.Record.Skip(recorded).Any(entry => entry.StartsWith("LeftButtonUp")), 2f));
                // The head looks at the window's middle column, above its centre.
                string click = InputSimulator.Record.Skip(recorded).First(entry => entry.StartsWith("LeftButtonDown "));
                // "LeftButtonDown " is 15 characters long, so Substring(15) leaves "x,y":
                // "LeftButtonDown 960,300" gives [960, 300].
                int[] pixel = click.Substring(15).Split(',').Select(int.Parse).ToArray();
                Assert.InRange(pixel[0], 950, 970);
                Assert.InRange(pixel[1], 1, 539);

                Vector3 before = window.transform.position;
                // The grab key stays down while the head turns, so the held window follows the
                // head.
                InputSimulator.SetDesktopKey(VirtualKeyCode.F10, true);
                Scene.Frames(3);
                Assert.Equal(window, Player.Scene.HeadPointer.HeldOverlay);
                // A yaw of 30° turns the head towards +x, so the held window must move more than
                // 0.2 m along x.
                VRRuntime.SetPose(0, new Vector3(0f, 1.7f, 0f), Quaternion.Euler(0f, 30f, 0f));
                Scene.Frames(30);
                InputSimulator.SetDesktopKey(VirtualKeyCode.F10, false);
                Scene.Frames(3);
                Assert.True(window.transform.position.x > before.x + 0.2f);
                // Releasing the key lets go of the window.
                Assert.Null(Player.Scene.HeadPointer.HeldOverlay);

                ToggleSimulationMode();
                Assert.True(Log.Has("Simulation Mode Inputs Enabled: False"));
                Assert.True(Player.Scene.LeftPointer.IsActiveRaycaster && Player.Scene.RightPointer.IsActiveRaycaster);
                Assert.False(Player.Scene.HeadPointer.IsActiveRaycaster);
            }
            finally
            {
                // Switches simulation mode off if an assertion stopped the test while it was on,
                // so later tests get the hand pointers back.
                if (XInputManager.Instance.IsSimulationMode)
                {
                    ToggleSimulationMode();
                }
                SceneFixture.RestorePoses(poses);
                manager.ClearOverlays();
                Scene.SetLayoutMode(layoutMode);
            }
        }

        // A name that is not a key is skipped: the bindings before and after it are loaded, and
        // nothing throws.
        [Fact]
        public void BindingThatIsNoKeyIsSkipped()
        {
            // The bad name sits between two good ones, which shows that loading goes on past it.
            StartWithBindings(new { Sim_GrabWindow = "F10", Sim_PushWindow = "NOT_A_KEY", Sim_PullWindow = "F12" });

            Assert.True(Log.Has("Loaded a Simulation Mode Binding for Grab Window"));
            Assert.False(Log.Has("Loaded a Simulation Mode Binding for Push Window"));
            Assert.True(Log.Has("Loaded a Simulation Mode Binding for Pull Window"));
            // No line containing "Exception" may be logged while the bindings load.
            Assert.False(Log.Has("Exception"));
        }

        // The input manager switched off and on again stays the one manager.
        [Fact]
        public void ManagerEnabledAgainStaysTheInstance()
        {
            XInputManager manager = XInputManager.Instance;
            // Switching the component off and on runs its disable and enable handlers, and the
            // singleton must come through them unchanged.
            manager.enabled = false;
            manager.enabled = true;
            Scene.Frames(1);
            Assert.True(manager != null && manager.enabled);
            Assert.Same(manager, XInputManager.Instance);
        }

        // Job 24: with blocking on, layout mode (or a hovering pointer) takes the action set's
        // priority; the SteamVR dashboard drops it while open; the setting writes
        // steamvr/globalActionSetPriority.
        [Fact]
        public void InputBlockingFollowsLayoutModeHoverAndDashboard()
        {
            using var client = new ApiClient(Scene, "simblocking");
            var manager = Overlay_Manager.Instance;
            SteamVR_ActionSet actionSet = SteamVR_Input.GetActionSet("xsoverlay");
            bool layoutMode = manager.editMode;
            VRDevice[] poses = SceneFixture.SavePoses();
            Scene.SetLayoutMode(false);

            // Behaviour 0 with blocking on writes the runtime's global action-set priority
            // setting. While the key is missing, GetValueOrDefault returns null and "is true"
            // stays false.
            SetSetting(client, "InputBlockingBehavior", "0");
            SetSetting(client, "BlockInputToBackgroundApplication", "True");
            Assert.True(Scene.FramesUntil(() => VRRuntime.Settings.GetValueOrDefault("steamvr/globalActionSetPriority") is true));

            client.Send("ToggleLayoutMode");
            // Under behaviour 0, layout mode alone raises the action set's priority. The dashboard
            // drops it to 0 while open, and closing the dashboard restores it.
            Assert.True(Scene.FramesUntil(() => actionSet.ActivePriority == 0x1FFFFFF));
            VRRuntime.OpenDashboard();
            Assert.True(Scene.FramesUntil(() => actionSet.ActivePriority == 0));
            VRRuntime.CloseDashboard();
            Assert.True(Scene.FramesUntil(() => actionSet.ActivePriority == 0x1FFFFFF));
            client.Send("ToggleLayoutMode");
            Assert.True(Scene.FramesUntil(() => actionSet.ActivePriority == 0));

            // On hover: the right hand aimed at the global toolbar (shown in layout mode), then at
            // the floor.
            SetSetting(client, "InputBlockingBehavior", "1");
            // The hands point at the floor so no pointer hovers anything. Under behaviour 1,
            // layout mode on with no hover must leave the priority at 0.
            PointHandsAtFloor();
            Scene.SetLayoutMode(true);
            Assert.Equal(0, actionSet.ActivePriority);
            Transform toolbar = manager.EditModeOverlay.GetComponentInChildren<Unity_Overlay>().transform;
            // The right hand, 0.5 m in front of the toolbar and turned the same way as the
            // toolbar, points straight into it.
            VRRuntime.SetPose(VRRuntime.RightHand, toolbar.position - toolbar.forward * 0.5f, toolbar.rotation);
            Assert.True(Scene.FramesUntil(() => actionSet.ActivePriority == 0x1FFFFFF));
            PointHandsAtFloor();
            Assert.True(Scene.FramesUntil(() => actionSet.ActivePriority == 0));
            Scene.SetLayoutMode(false);

            // Back to behaviour 0 with blocking off: the same runtime setting becomes false and a
            // log line reports the override.
            SetSetting(client, "InputBlockingBehavior", "0");
            SetSetting(client, "BlockInputToBackgroundApplication", "False");
            Assert.True(Scene.FramesUntil(() => VRRuntime.Settings.GetValueOrDefault("steamvr/globalActionSetPriority") is false));
            Assert.True(Log.Has("SteamVR Settings has been overridden to disallow Overlay Global Inputs."));
            SceneFixture.RestorePoses(poses);
            Scene.SetLayoutMode(layoutMode);
        }

        // Job 24: with ForceHigherQualityOverlays on, the setting change and the runtime's start
        // write the supersampling settings; a manual override the user already set keeps its scale.
        [Fact]
        public void HigherQualityOverlaysWriteTheSupersamplingSettings()
        {
            using var client = new ApiClient(Scene, "simsettings");
            // Cleared so that ContainsKey below shows a fresh write.
            ClearSupersampling();

            SetSetting(client, "ForceHigherQualityOverlays", "True");
            // The wait ends once the render-target scale appears; the remaining values are then
            // compared exactly.
            Assert.True(Scene.FramesUntil(() => VRRuntime.Settings.ContainsKey("GpuSpeed/gpuSpeedRenderTargetScale")));
            Assert.True(Log.Has("Attempting to overwrite SteamVR vrsettings to force higher quality overlays..."));
            Assert.True(Log.Has("System VRAM Total:"));
            Assert.Equal(1f, VRRuntime.Settings["steamvr/supersampleScale"]);
            Assert.Equal(true, VRRuntime.Settings["steamvr/supersampleManualOverride"]);
            Assert.Equal(2.5f, VRRuntime.Settings["steamvr/supersampleScaleCompositor"]);
            Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(2500, VRRuntime.Settings["GpuSpeed/gpuSpeed" + i]));
            Assert.Equal(2500, VRRuntime.Settings["GpuSpeed/gpuSpeedHorsepower"]);
            Assert.Equal(2.5f, VRRuntime.Settings["GpuSpeed/gpuSpeedRenderTargetScale"]);

            // A user's manual override with a scale of 1.5 is set before the start. The start
            // keeps 1.5 but still writes the compositor and GPU values.
            ClearSupersampling();
            VRRuntime.Settings["steamvr/supersampleManualOverride"] = true;
            VRRuntime.Settings["steamvr/supersampleScale"] = 1.5f;
            RuntimeStarts();
            Assert.Equal(1.5f, VRRuntime.Settings["steamvr/supersampleScale"]);
            Assert.Equal(2.5f, VRRuntime.Settings["steamvr/supersampleScaleCompositor"]);
            Assert.Equal(2500, VRRuntime.Settings["GpuSpeed/gpuSpeedHorsepower"]);

            // With the option turned off, a start on cleared settings must not write the
            // compositor scale.
            SetSetting(client, "ForceHigherQualityOverlays", "False");
            Scene.Frames(3);
            ClearSupersampling();
            RuntimeStarts();
            Assert.False(VRRuntime.Settings.ContainsKey("steamvr/supersampleScaleCompositor"));
        }

        // Through the API, as the settings page does; each change is saved once applied.
        void SetSetting(ApiClient client, string name, string value)
        {
            // Counts log lines containing "Saved config to:". The wait ends once the count grows
            // past its value before the call, for example from 4 to 5.
            Func<int> saves = () => Log.Count(line => line.Contains("Saved config to:"));
            int saved = saves();
            client.SetSetting(name, value);
            Assert.True(Scene.FramesUntil(() => saves() > saved));
        }

        static void ClearSupersampling()
        {
            // ToList copies the matching keys first, because removing entries while enumerating
            // the dictionary's Keys throws.
            foreach (string key in VRRuntime.Settings.Keys.Where(k => k.StartsWith("GpuSpeed/") || k.StartsWith("steamvr/supersample")).ToList())
            {
                VRRuntime.Settings.Remove(key);
            }
        }

        // The program starting again with this bindings file: XSettingsManager reads the file,
        // and the runtime's start hands it to XInputManager (once per run, hence the reset).
        void StartWithBindings(object bindings)
        {
            // The anonymous object's property names become the JSON keys, such as Sim_GrabWindow.
            File.WriteAllText(BindingsPath, JsonConvert.SerializeObject(bindings));
            XSettingsManager.Instance.SetupSimulatorControlFiles();
            // The private field is set by name through reflection. If it is renamed, GetField
            // returns null and SetValue throws a NullReferenceException.
            typeof(XInputManager).GetField("HasLoadedSimControls", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(XInputManager.Instance, false);
            RuntimeStarts();
        }

        // SteamVR.SteamVRInitialized as the runtime raises it, in a frame of the engine.
        void RuntimeStarts()
        {
            // The private static RaiseInitialized is bound as an Action, which CreateDelegate
            // allows only for a method with no parameters returning void. It runs on the engine's
            // main thread, and two frames then let its handlers run.
            MethodInfo raise = typeof(SteamVR).GetMethod("RaiseInitialized", BindingFlags.Static | BindingFlags.NonPublic);
            EngineLoop.RunOnMainThread((Action)Delegate.CreateDelegate(typeof(Action), raise));
            Scene.Frames(2);
        }

        void ToggleSimulationMode()
        {
            var toggle = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "ToggleSimulationMode");
            // Pressed on any source for one frame and then released; two more frames let the
            // toggle's handlers finish.
            toggle.SetState(SteamVR_Input_Sources.Any, true);
            Scene.Frames(1);
            toggle.SetState(SteamVR_Input_Sources.Any, false);
            Scene.Frames(2);
        }

        /// <summary>
        /// The number of frames held decides how far a push, pull or scale goes; one frame after
        /// release lets the key-up be seen.
        /// </summary>
        void HoldKey(VirtualKeyCode key, int frames)
        {
            InputSimulator.SetDesktopKey(key, true);
            Scene.Frames(frames);
            InputSimulator.SetDesktopKey(key, false);
            Scene.Frames(1);
        }

        static void PointHandsAtFloor()
        {
            // Both hands are placed 1.2 m up and 0.3 m ahead, pitched 90° so they point straight
            // down.
            VRRuntime.SetPose(VRRuntime.LeftHand, new Vector3(-0.2f, 1.2f, 0.3f), Quaternion.Euler(90f, 0f, 0f));
            VRRuntime.SetPose(VRRuntime.RightHand, new Vector3(0.2f, 1.2f, 0.3f), Quaternion.Euler(90f, 0f, 0f));
        }
    }
}
