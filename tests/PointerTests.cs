using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Vuplex.WebView;
using WindowsInput;
using WindowsInput.Native;
using XSOverlay;
using Xunit;

namespace Tests
{
    // The hand pointers (jobs 10 and 11), driven by controller poses and button states in the VR
    // stand-in. The left hand points at the floor; the right hand aims from Hand.
    [Collection("Scene")]
    public class PointerTests : IDisposable
    {
        static readonly Vector3 Hand = new Vector3(0.2f, 1.2f, 0.3f);
        static SteamVR_Action_Boolean Interact => SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "InteractUI");
        static SteamVR_Action_Boolean Grip => SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "GrabGrip");
        static SteamVR_Action_Vector2 PushPull => SteamVR_Input.GetAction<SteamVR_Action_Vector2>("xsoverlay", "PushPull");
        static SteamVR_Action_Boolean SimulationMode => SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "ToggleSimulationMode");

        readonly SceneFixture Scene;
        readonly Overlay_Manager Manager = Overlay_Manager.Instance;
        readonly Raycaster Pointer = Player.Scene.RightPointer;
        readonly bool WasInLayoutMode = Overlay_Manager.Instance.editMode;
        readonly VRDevice[] Poses = SceneFixture.SavePoses();

        public PointerTests(SceneFixture scene)
        {
            Scene = scene;
            VRRuntime.SetPose(0, new Vector3(0f, 1.7f, 0f), Quaternion.identity);
            VRRuntime.SetPose(1, Poses[1].Position, Quaternion.Euler(90, 0, 0));
            Manager.ClearOverlays();
            Scene.SetLayoutMode(false);
        }

        public void Dispose()
        {
            Interact.SetState(SteamVR_Input_Sources.RightHand, false);
            Grip.SetState(SteamVR_Input_Sources.RightHand, false);
            PushPull.SetAxis(SteamVR_Input_Sources.RightHand, Vector2.zero);
            if (XInputManager.Instance.IsSimulationMode)
            {
                Press(SimulationMode, SteamVR_Input_Sources.Any);
            }
            Scene.Frames(2);
            Manager.ClearOverlays();
            Scene.SetLayoutMode(WasInLayoutMode);
            SceneFixture.RestorePoses(Poses);
            Scene.Frames(15);
        }

        // A new capture window facing the head, its centre at the point.
        Unity_Overlay Window(Vector3 centre)
        {
            Manager.CreateNewOverlayWindow(false);
            Unity_Overlay window = Manager.ActiveOverlayComponents.Last();
            window.transform.position = centre;
            window.transform.rotation = Quaternion.identity;
            Assert.True(Scene.FramesUntil(() => window.isVisible && window.opacity > 0.9f, 2));
            return window;
        }

        void Aim(Vector3 target, Vector3? from = null)
        {
            Vector3 hand = from ?? Hand;
            VRRuntime.SetPose(2, hand, Quaternion.LookRotation(target - hand));
            Scene.Frames(5);
        }

        // Aims the right hand at the keyboard's key, at its place on the panel.
        RectTransform AimAtKey(GameObject keyboard, VirtualKeyCode code)
        {
            RectTransform key = (RectTransform)keyboard.GetComponentsInChildren<KeyboardKey>().First(k => k.Key.SequenceEqual(new[] { code })).transform;
            Vector3 onCanvas = key.parent.InverseTransformPoint(key.TransformPoint(key.rect.center));
            Aim(keyboard.transform.TransformPoint(onCanvas * (Manager.Keyboard_Overlay.widthInMeters / 1312f)));
            return key;
        }

        void Press(SteamVR_Action_Boolean button, SteamVR_Input_Sources source = SteamVR_Input_Sources.RightHand)
        {
            button.SetState(source, true);
            Scene.Frames(2);
            button.SetState(source, false);
            Scene.Frames(2);
        }

        // Job 10: aiming hovers a window (events, cursor at the hit point, clipped laser); a trigger
        // press on a keyboard key runs its button, with hover and click pulses; in layout mode the grip grabs the window, which
        // follows the hand, the push/pull axis and the trigger's scale gesture, until it is dropped.
        [Fact]
        public void ControllerHoversPressesAndGrabs()
        {
            var events = new List<string>();
            Action<Raycaster, Unity_Overlay> switched = (r, o) => events.Add("hover " + r.name + " " + o?.overlayKey);
            Action<Unity_Overlay> owned = o => events.Add("settings " + o.overlayKey);
            Action<Unity_Overlay, Raycaster.DeviceIdxFetch, bool> grabbed = (o, d, g) => events.Add($"grab {o.overlayKey} {d} {g}");
            XSOEventSystem.OnSwitchHoveringOverlay += switched;
            XSOEventSystem.OnTransferOwnershipOfWindowSettings += owned;
            XSOEventSystem.OnGrabbedOrDroppedOverlay += grabbed;
            GameObject keyboard = Manager.Keyboard;
            (Vector3 keyboardPosition, Quaternion keyboardRotation) = (keyboard.transform.position, keyboard.transform.rotation);
            try
            {
                // The keyboard's A key, at its place on the panel (flipped texture space: y up).
                Manager.EnableKeyboard();
                Assert.True(Scene.FramesUntil(() => keyboard.GetComponentsInChildren<KeyboardKey>().Length > 0));
                Scene.Frames(20);
                keyboard.transform.position = new Vector3(0f, 1.2f, 0.8f);
                keyboard.transform.rotation = Quaternion.identity;
                lock (VRRuntime.HapticPulses)
                {
                    VRRuntime.HapticPulses.Clear();
                }
                RectTransform key = AimAtKey(keyboard, VirtualKeyCode.VK_A);
                Assert.Equal(Manager.Keyboard_Overlay, Pointer.HoveringOverlay);
                Assert.Equal(key.gameObject, Pointer.GetComponent<XEventSystem>().currentSelectedGameObject);
                int recorded = InputSimulator.Record.Count;
                Press(Interact);
                Assert.Equal(new[] { "KeyDown VK_A", "KeyUp VK_A" }, InputSimulator.Record.Skip(recorded));
                // A hover pulse on the key, a click pulse of the definition's keyHaptic, and a
                // hover pulse again on the next key, all on the right hand.
                AimAtKey(keyboard, VirtualKeyCode.VK_S);
                float strength = Mathf.Clamp01(XSettingsManager.Instance.Settings.HapticsStrength);
                lock (VRRuntime.HapticPulses)
                {
                    Assert.Equal(new[] { (ushort)(strength * 500), (ushort)(strength * 1000), (ushort)(strength * 500) }, VRRuntime.HapticPulses.Select(p => p.DurationMicroSec));
                    Assert.All(VRRuntime.HapticPulses, p => Assert.Equal(VRRuntime.RightHand, p.DeviceIndex));
                }
                Manager.EnableKeyboard();
                Scene.Frames(15);

                Scene.SetLayoutMode(true);
                Unity_Overlay window = Window(new Vector3(0f, 1.5f, 1.2f));
                events.Clear();
                Vector3 aim = new Vector3(0.1f, 1.55f, 1.2f);
                Aim(aim);
                Assert.Equal(window, Pointer.HoveringOverlay);
                Assert.Equal(new[] { "settings " + window.overlayKey, "hover RightPointer " + window.overlayKey }, events);
                Assert.Equal(Vector3.Distance(Hand, aim), Pointer.FinalSteamVRRaycastResults.fDistance, 4);
                HmdMatrix34_t cursor = VRRuntime.FindOverlay("raycaster.rightpointer.visualcursor").Transform;
                Assert.True(Vector3.Distance(aim, new Vector3(cursor.m3, cursor.m7, -cursor.m11)) < 0.001f);
                Image laser = GameObject.Find("RightLaser").GetComponentInChildren<Image>();
                Assert.Equal(Pointer.FinalSteamVRRaycastResults.fDistance, laser.materialForRendering.GetProperty("_ClipDistance"));

                Grip.SetState(SteamVR_Input_Sources.RightHand, true);
                Scene.Frames(2);
                Assert.Equal(window, Pointer.HeldOverlay);
                Assert.Equal("grab " + window.overlayKey + " RightHand True", events.Last());
                Aim(aim + Vector3.right * 0.2f, Hand + Vector3.right * 0.2f);
                Assert.True(Scene.FramesUntil(() => Vector3.Distance(window.transform.position, new Vector3(0.2f, 1.5f, 1.2f)) < 0.01f, 1));
                // Smart aim (the default) turns the window, about 1 m from the hand, mostly toward
                // the hand rather than the head (compared flat, as a curved window aims).
                Vector3 flat = new Vector3(1f, 0f, 1f);
                Func<Vector3, float> yawTo = p => Vector3.Angle(Vector3.Scale(-window.transform.forward, flat), Vector3.Scale(p - window.transform.position, flat));
                Assert.True(Scene.FramesUntil(() => yawTo(Hand + Vector3.right * 0.2f) < yawTo(Manager.head.position), 1));

                // Four frames of push move it along the ray by four push steps.
                Vector3 pushed = window.transform.position + (aim - Hand).normalized * 4 * XSettingsManager.Instance.Settings.PushSpeed;
                PushPull.SetAxis(SteamVR_Input_Sources.RightHand, new Vector2(0f, 1f));
                Scene.Frames(4);
                PushPull.SetAxis(SteamVR_Input_Sources.RightHand, Vector2.zero);
                Assert.True(Scene.FramesUntil(() => Vector3.Distance(window.transform.position, pushed) < 0.02f, 1));

                float width = window.widthInMeters;
                var trigger = SteamVR_Input.GetAction<SteamVR_Action_Single>("xsoverlay", "TriggerDepth");
                trigger.SetAxis(SteamVR_Input_Sources.RightHand, 1f);
                Scene.Frames(2);
                VRRuntime.SetPose(2, Hand + new Vector3(0.2f, 0f, -0.2f), VRRuntime.Devices[2].Rotation);
                Scene.Frames(15);
                Assert.NotEqual(width, window.widthInMeters, 2);
                Assert.True(VRRuntime.FindOverlay("joystickbase").Visible && VRRuntime.FindOverlay("joystickcursor").Visible);
                trigger.SetAxis(SteamVR_Input_Sources.RightHand, 0f);
                Grip.SetState(SteamVR_Input_Sources.RightHand, false);
                Scene.Frames(2);
                Assert.Null(Pointer.HeldOverlay);
                Assert.False(window.IsHeld);
                Assert.Equal("grab " + window.overlayKey + " RightHand False", events.Last());
            }
            finally
            {
                XSOEventSystem.OnSwitchHoveringOverlay -= switched;
                XSOEventSystem.OnTransferOwnershipOfWindowSettings -= owned;
                XSOEventSystem.OnGrabbedOrDroppedOverlay -= grabbed;
                if (keyboard.activeSelf)
                {
                    Manager.EnableKeyboard();
                }
                keyboard.transform.position = keyboardPosition;
                keyboard.transform.rotation = keyboardRotation;
            }
        }

        // Job 11: on a captured display the OS cursor goes to the hit pixel, where a click and the
        // scroll axis act; with FakeTouch a touch pointer taps there instead; on a web panel a click
        // clicks the page at the hit point.
        [Fact]
        public void DesktopAndWebInputFollowTheHitPoint()
        {
            using var api = new ApiClient(Scene, "pointertests");
            try
            {
                // The 1 m window shows the 1920x1080 display; the aim is at u 0.75, v 0.6778.
                Window(new Vector3(0f, 1.5f, 1.2f));
                Aim(new Vector3(0.25f, 1.6f, 1.2f));
                Assert.Equal((1440, 348), InputSimulator.CursorPosition);
                int recorded = InputSimulator.Record.Count;
                Press(Interact);
                var scroll = SteamVR_Input.GetAction<SteamVR_Action_Vector2>("xsoverlay", "Scroll");
                scroll.SetAxis(SteamVR_Input_Sources.RightHand, new Vector2(0f, 1f));
                Scene.Frames(30);
                scroll.SetAxis(SteamVR_Input_Sources.RightHand, Vector2.zero);
                // 10 clicks a second at full deflection: 5 in half a second.
                Assert.Equal(new[] { "LeftButtonDown 1440,348", "LeftButtonUp 1440,348" }.Concat(Enumerable.Repeat("VerticalScroll 1 1440,348", 5)), InputSimulator.Record.Skip(recorded));

                api.SetSetting("InputMethod", ((int)InputMethods.FakeTouch).ToString());
                Assert.True(Scene.FramesUntil(() => XSettingsManager.Instance.Settings.InputMethod == InputMethods.FakeTouch, 2));
                Scene.Frames(2);
                var touch = uTouchInjection.Manager.GetPointer(DesktopCursorManager.Instance.GetCurrentTouchPointerIndex());
                recorded = InputSimulator.Record.Count;
                Press(Interact);
                Assert.True(touch.isTouching);
                Assert.Equal(new Vector2(1440, 348), touch.position);
                Assert.True(Scene.FramesUntil(() => !touch.isTouching, 1));
                Assert.Empty(InputSimulator.Record.Skip(recorded));

                // The layout toolbar's page, 0.1 m right of and 0.02 m above its centre.
                Scene.SetLayoutMode(true);
                Unity_Overlay toolbar = Manager.EditModeOverlay.GetComponentInChildren<Unity_Overlay>();
                Assert.True(Scene.FramesUntil(() => toolbar.WebViewHandler != null && toolbar.isVisible));
                Aim(toolbar.transform.TransformPoint(new Vector3(0.1f, 0.02f, 0f)));
                var page = (StandaloneWebView)toolbar.WebViewHandler.WebView;
                int inputs = page.Inputs.Count;
                Press(Interact);
                Assert.Equal(new[] { "Focus True", "Click 0.7,0.244" }, page.Inputs.Skip(inputs));
            }
            finally
            {
                api.SetSetting("InputMethod", ((int)InputMethods.EmulateMouse).ToString());
                Scene.FramesUntil(() => XSettingsManager.Instance.Settings.InputMethod == InputMethods.EmulateMouse, 2);
            }
        }

        // The nearest hit wins, whichever order the overlays were made in; an overlay that is not
        // a raycast target is looked through.
        [Fact]
        public void NearestOverlayOnTheRayIsHovered()
        {
            Unity_Overlay far = Window(new Vector3(0.2f, 1.2f, 2f));
            Unity_Overlay near = Window(new Vector3(0.2f, 1.2f, 1.2f));
            Aim(new Vector3(0.2f, 1.2f, 3f));
            Assert.Equal(near, Pointer.HoveringOverlay);
            Assert.Equal(0.9f, Pointer.FinalSteamVRRaycastResults.fDistance, 4);

            near.transform.position = new Vector3(0.2f, 1.2f, 2.5f);
            Scene.Frames(3);
            Assert.Equal(far, Pointer.HoveringOverlay);

            near.transform.position = new Vector3(0.2f, 1.2f, 1.2f);
            near.IsValidRaycastTarget = false;
            Scene.Frames(3);
            Assert.Equal(far, Pointer.HoveringOverlay);
        }

        // A grab needs layout mode and an unlocked window. A grab begun beyond 6 m unlocks the
        // broken-bounds achievement; the held distance stays within 0.01 and 5 m.
        [Fact]
        public void GrabRulesAndDistanceLimits()
        {
            using var log = new LogRecorder();
            float pushSpeed = XSettingsManager.Instance.Settings.PushSpeed;
            try
            {
                // Off to the right, clear of the panels that layout mode shows, 7.3 m away.
                Unity_Overlay window = Window(new Vector3(3.5f, 1.2f, 6.8f));
                foreach (bool layoutMode in new[] { false, true })
                {
                    Scene.SetLayoutMode(layoutMode);
                    Aim(window.transform.position);
                    window.IsWindowInteractionLocked = layoutMode;
                    Grip.SetState(SteamVR_Input_Sources.RightHand, true);
                    Scene.Frames(3);
                    Assert.Null(Pointer.HeldOverlay);
                    Assert.False(window.IsHeld);
                    Grip.SetState(SteamVR_Input_Sources.RightHand, false);
                    Scene.Frames(2);
                }
                window.IsWindowInteractionLocked = false;

                Grip.SetState(SteamVR_Input_Sources.RightHand, true);
                Scene.Frames(2);
                Assert.Equal(window, Pointer.HeldOverlay);
                Assert.True(log.Has("Unlocked broken bounds achievement."));
                Assert.True(Scene.FramesUntil(() => Mathf.Abs(Vector3.Distance(Hand, window.transform.position) - 5f) < 0.01f, 2));

                XSettingsManager.Instance.Settings.PushSpeed = 1f;
                PushPull.SetAxis(SteamVR_Input_Sources.RightHand, new Vector2(0f, -1f));
                Scene.Frames(8);
                PushPull.SetAxis(SteamVR_Input_Sources.RightHand, Vector2.zero);
                Assert.True(Scene.FramesUntil(() => Vector3.Distance(Hand, window.transform.position) < 0.011f, 2));
            }
            finally
            {
                XSettingsManager.Instance.Settings.PushSpeed = pushSpeed;
            }
        }

        // A pointer component disabled takes no grab; enabled again, it grabs as before.
        [Fact]
        public void DisabledPointerTakesNoGrab()
        {
            Scene.SetLayoutMode(true);
            Unity_Overlay window = Window(new Vector3(0f, 1.5f, 1.2f));
            Aim(new Vector3(0.1f, 1.55f, 1.2f));
            Assert.Equal(window, Pointer.HoveringOverlay);
            try
            {
                Pointer.enabled = false;
                Grip.SetState(SteamVR_Input_Sources.RightHand, true);
                Scene.Frames(2);
                Pointer.enabled = true;
                Scene.Frames(2);
                Assert.Null(Pointer.HeldOverlay);

                Grip.SetState(SteamVR_Input_Sources.RightHand, false);
                Scene.Frames(2);
                Grip.SetState(SteamVR_Input_Sources.RightHand, true);
                Scene.Frames(2);
                Assert.Equal(window, Pointer.HeldOverlay);
            }
            finally
            {
                Pointer.enabled = true;
            }
        }

        // A pointer switched off (here by simulation mode) leaves the overlay it hovered and gives
        // up the desktop cursor, so that the pointers left on can take it. A pointer whose window
        // is deleted under it leaves it too, and no longer keeps the input priority.
        [Fact]
        public void SwitchedOffPointerLeavesItsOverlayAndTheCursor()
        {
            Unity_Overlay window = Window(new Vector3(0.2f, 1.2f, 1.2f));
            Aim(window.transform.position);
            Assert.Equal(Pointer, DesktopCursorManager.Instance.GetCurrentInputDevice());
            foreach (bool on in new[] { true, false })
            {
                Press(SimulationMode, SteamVR_Input_Sources.Any);
                Assert.Equal(on, XInputManager.Instance.IsSimulationMode);
                Assert.Equal(on ? null : window, Pointer.HoveringOverlay);
                Assert.Equal(on ? null : Pointer, DesktopCursorManager.Instance.GetCurrentInputDevice());
                Assert.Equal(!on, window.IsActive);
            }
            Assert.True(InputPriorityManager.Instance.IsBlockingInputs());
            Manager.ClearOverlays();
            Scene.Frames(2);
            Assert.False(InputPriorityManager.Instance.IsBlockingInputs());
        }
    }
}
