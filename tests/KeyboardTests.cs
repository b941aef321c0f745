using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowsInput;
using WindowsInput.Native;
using XSOverlay;
using Xunit;

namespace Tests
{
    [Collection("Scene")]
    public class KeyboardTests
    {
        readonly SceneFixture Scene;
        readonly GameObject Keyboard = Overlay_Manager.Instance.Keyboard;

        public KeyboardTests(SceneFixture scene)
        {
            Scene = scene;
        }

        // Job 12: API Keyboard shows the keyboard with keys labelled from the OS layout, a click
        // on a key presses its key, and a second Keyboard hides it.
        [Fact]
        public void KeyboardShowsLabelledKeysThatTypeAndHides()
        {
            using var osc = Scene.Osc();
            using var client = new ApiClient(Scene, "keys-job");
            client.ShowKeyboard(false);

            client.Send("Keyboard");
            Assert.Equal(true, Scene.ReceiveOsc(osc, Scene.OscPath + "isKeyboardOpen"));
            client.ShowKeyboard(true);
            Assert.Equal(new[] { ";", ":" }, Labels(VirtualKeyCode.OEM_1));
            Assert.Equal(new[] { "1", "!" }, Labels(VirtualKeyCode.VK_1));
            Assert.Equal(new[] { "a", "" }, Labels(VirtualKeyCode.VK_A));
            Assert.Equal(new[] { "Shift", "" }, Labels(VirtualKeyCode.SHIFT));
            Assert.Equal(new[] { "KeyDown VK_A", "KeyUp VK_A" }, Click(VirtualKeyCode.VK_A));

            client.Send("Keyboard");
            Assert.Equal(false, Scene.ReceiveOsc(osc, Scene.OscPath + "isKeyboardOpen"));
            Assert.True(Scene.FramesUntil(() => !Keyboard.activeSelf));
        }

        // The keyboard's pin button pins it, so it stays out when layout mode is left; a second
        // press unpins it, and leaving layout mode hides it again.
        [Fact]
        public void PinButtonKeepsKeyboardOutOfLayoutMode()
        {
            using var client = new ApiClient(Scene, "keys-pin");
            bool wasInLayoutMode = Overlay_Manager.Instance.editMode;
            Button pin = Keyboard.GetComponentInChildren<PinWindowButton>(true).GetComponent<Button>();
            foreach (bool pinned in new[] { true, false })
            {
                Scene.SetLayoutMode(true);
                client.ShowKeyboard(true);
                pin.onClick.Invoke();
                Scene.SetLayoutMode(false);
                Scene.Frames(30);
                Assert.Equal(pinned, Keyboard.activeSelf);
            }
            Scene.SetLayoutMode(wasInLayoutMode);
        }

        // A sticky key goes down and comes up after the next key; a double tap locks it down past
        // the next key until it is tapped again.
        [Fact]
        public void StickyKeyReleasesAfterNextKeyAndLocksOnDoubleTap()
        {
            using var client = new ApiClient(Scene, "keys-sticky");
            client.ShowKeyboard(true);

            Assert.Equal(new[] { "KeyDown SHIFT", "KeyDown VK_A", "KeyUp VK_A", "KeyUp SHIFT" }, Click(VirtualKeyCode.SHIFT, VirtualKeyCode.VK_A));
            Scene.Frames(20);
            Assert.Equal(new[] { "KeyDown SHIFT", "KeyDown SHIFT", "KeyDown VK_A", "KeyUp VK_A" }, Click(VirtualKeyCode.SHIFT, VirtualKeyCode.SHIFT, VirtualKeyCode.VK_A));
            Assert.True(XInputManager.sim.InputDeviceState.IsKeyDown(VirtualKeyCode.SHIFT));
            Scene.Frames(20);
            Assert.Equal(new[] { "KeyDown VK_A", "KeyUp VK_A" }, Click(VirtualKeyCode.VK_A));
            Assert.Equal(new[] { "KeyUp SHIFT" }, Click(VirtualKeyCode.SHIFT));
            Assert.False(XInputManager.sim.InputDeviceState.IsKeyDown(VirtualKeyCode.SHIFT));

            Scene.Frames(20);
            client.ShowKeyboard(false);
        }

        // A key the pointer holds repeats every 0.05 s until it is let go.
        [Fact]
        public void HeldKeyRepeatsUntilLetGo()
        {
            using var client = new ApiClient(Scene, "keys-hold");
            client.ShowKeyboard(true);
            GameObject key = Key(VirtualKeyCode.VK_A).gameObject;
            int start = InputSimulator.Record.Count;

            XSOEventSystem.Current.EventHoldingButton(key, true);
            Scene.Frames(30);
            XSOEventSystem.Current.EventHoldingButton(key, false);
            Scene.Frames(5);
            List<string> sent = InputSimulator.Record.Skip(start).ToList();
            Assert.InRange(sent.Count / 2, 9, 11);
            Assert.All(sent, e => Assert.EndsWith(" VK_A", e));
            Scene.Frames(10);
            Assert.Equal(start + sent.Count, InputSimulator.Record.Count);

            client.ShowKeyboard(false);
        }

        // A key that is not sticky but double-tappable is locked down by a double tap, and its
        // next tap lets it go.
        [Fact]
        public void DoubleTapLocksAKeyThatIsNotSticky()
        {
            using var client = new ApiClient(Scene, "keys-lock");
            client.ShowKeyboard(true);
            Key(VirtualKeyCode.VK_A).IsDoubleTappable = true;
            try
            {
                Assert.Equal(new[] { "KeyDown VK_A", "KeyUp VK_A", "KeyDown VK_A" }, Click(VirtualKeyCode.VK_A, VirtualKeyCode.VK_A));
                Assert.True(XInputManager.sim.InputDeviceState.IsKeyDown(VirtualKeyCode.VK_A));
                Scene.Frames(20);
                Assert.Equal(new[] { "KeyDown VK_A", "KeyUp VK_A" }, Click(VirtualKeyCode.VK_A));
                Assert.False(XInputManager.sim.InputDeviceState.IsKeyDown(VirtualKeyCode.VK_A));
            }
            finally
            {
                Key(VirtualKeyCode.VK_A).IsDoubleTappable = false;
                Scene.Frames(20);
                client.ShowKeyboard(false);
            }
        }

        // A layout group gives its rows, or a single row without the outer brackets, or null.
        [Fact]
        public void LayoutGroupReadsRowsOrASingleRow()
        {
            KeyboardGroups groups = JsonConvert.DeserializeObject<KeyboardDefinitions>(@"{ ""keyboardGroups"": {
                ""mainGroup"": { ""rows"": [[{ ""keycode"": ""VK_A"" }, { ""keycode"": ""VK_B"" }], [{ ""keycode"": ""VK_C"" }]] },
                ""numpadGroup"": { ""rows"": [{ ""keycode"": ""NUMPAD1"" }, { ""keycode"": ""NUMPAD2"" }], ""ansiRows"": null } } }").keyboardGroups;

            Assert.Equal(new[] { 2, 1 }, groups.mainGroup.rows.Select(row => row.Count));
            Assert.Equal(new[] { "NUMPAD1", "NUMPAD2" }, Assert.Single(groups.numpadGroup.rows).Select(key => key.keycode));
            Assert.Null(groups.numpadGroup.ansiRows);
        }

        KeyboardKey Key(VirtualKeyCode code)
        {
            return Keyboard.GetComponentsInChildren<KeyboardKey>().First(k => k.Key.SequenceEqual(new[] { code }));
        }

        // The centre and Shift labels.
        string[] Labels(VirtualKeyCode code)
        {
            return Key(code).GetComponentsInChildren<TMP_Text>().Take(2).Select(t => t.text).ToArray();
        }

        // Clicks the keys' buttons in turn and returns the key events they send.
        List<string> Click(params VirtualKeyCode[] codes)
        {
            int start = InputSimulator.Record.Count;
            foreach (VirtualKeyCode code in codes)
            {
                Key(code).GetComponent<Button>().onClick.Invoke();
                Scene.Frames(1);
            }
            return InputSimulator.Record.Skip(start).ToList();
        }
    }
}
