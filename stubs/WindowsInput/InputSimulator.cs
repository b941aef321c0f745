// Stand-in for the Windows input simulation library: input goes to the user32 stand-in's desktop state and is recorded in order and logged.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        // Every key and mouse event the program sent, in order, e.g. "KeyDown SHIFT", "LeftButtonUp 960,540".
        public static readonly List<string> Record = new List<string>();

        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
        public MouseSimulator Mouse { get; } = new MouseSimulator();
        public InputDeviceStateAdaptor InputDeviceState { get; } = new InputDeviceStateAdaptor();

        // The user's own desktop keyboard: a key pressed or released outside the program (not recorded).
        public static void SetDesktopKey(VirtualKeyCode key, bool down)
        {
            Debug.Log("[InputSimulator] Desktop key " + (down ? "down " : "up ") + key);
            keybd_event((byte)key, 0, down ? 0u : KeyEventKeyUp, UIntPtr.Zero);
        }

        public static (int x, int y) CursorPosition
        {
            get
            {
                int[] point = new int[2];
                GetCursorPos(point);
                return (point[0], point[1]);
            }
        }

        internal static void Add(string entry)
        {
            lock (Record)
            {
                Record.Add(entry);
            }
            Debug.Log("[InputSimulator] " + entry);
        }

        internal const uint KeyEventKeyUp = 0x0002;

        [DllImport("user32.dll")]
        internal static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extraInfo);

        [DllImport("user32.dll")]
        internal static extern void mouse_event(uint flags, int dx, int dy, int data, UIntPtr extraInfo);

        [DllImport("user32.dll")]
        internal static extern short GetKeyState(int vk);

        [DllImport("user32.dll")]
        internal static extern bool GetCursorPos([Out] int[] point);
    }

    public class KeyboardSimulator
    {
        public KeyboardSimulator KeyDown(VirtualKeyCode key)
        {
            InputSimulator.Add("KeyDown " + key);
            InputSimulator.keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            return this;
        }

        public KeyboardSimulator KeyUp(VirtualKeyCode key)
        {
            InputSimulator.Add("KeyUp " + key);
            InputSimulator.keybd_event((byte)key, 0, InputSimulator.KeyEventKeyUp, UIntPtr.Zero);
            return this;
        }

        /// <summary>
        /// This sends down and up as two separate keybd_event calls, where the library sends both
        /// in one batch of input.
        /// </summary>
        public KeyboardSimulator KeyPress(VirtualKeyCode key)
        {
            KeyDown(key);
            return KeyUp(key);
        }
    }

    public class MouseSimulator
    {
        const uint LeftDown = 0x0002, LeftUp = 0x0004, RightDown = 0x0008, RightUp = 0x0010, MiddleDown = 0x0020, MiddleUp = 0x0040;

        public MouseSimulator LeftButtonDown() { return Button("LeftButtonDown", LeftDown); }
        public MouseSimulator LeftButtonUp() { return Button("LeftButtonUp", LeftUp); }
        public MouseSimulator LeftButtonClick() { LeftButtonDown(); return LeftButtonUp(); }
        public MouseSimulator RightButtonDown() { return Button("RightButtonDown", RightDown); }
        public MouseSimulator RightButtonUp() { return Button("RightButtonUp", RightUp); }
        public MouseSimulator RightButtonClick() { RightButtonDown(); return RightButtonUp(); }
        public MouseSimulator MiddleButtonDown() { return Button("MiddleButtonDown", MiddleDown); }
        public MouseSimulator MiddleButtonUp() { return Button("MiddleButtonUp", MiddleUp); }
        public MouseSimulator MiddleButtonClick() { MiddleButtonDown(); return MiddleButtonUp(); }

        // Positive clicks scroll up, negative down, as the wheel does.
        public MouseSimulator VerticalScroll(int scrollAmountInClicks)
        {
            // Only records and logs the scroll. No mouse_event is sent, so nothing scrolls,
            // whereas the library's VerticalScroll sends a wheel event of the given clicks.
            InputSimulator.Add("VerticalScroll " + scrollAmountInClicks + " " + At());
            return this;
        }

        private MouseSimulator Button(string name, uint flag)
        {
            InputSimulator.Add(name + " " + At());
            InputSimulator.mouse_event(flag, 0, 0, 0, UIntPtr.Zero);
            return this;
        }

        private static string At()
        {
            var (x, y) = InputSimulator.CursorPosition;
            return x + "," + y;
        }
    }

    // Reads the desktop's key state: keys stay down until released; toggle keys such as CAPITAL flip on each press.
    public class InputDeviceStateAdaptor
    {
        public bool IsKeyDown(VirtualKeyCode key)
        {
            return (InputSimulator.GetKeyState((int)key) & 0x8000) != 0;
        }

        public bool IsTogglingKeyInEffect(VirtualKeyCode key)
        {
            return (InputSimulator.GetKeyState((int)key) & 0x0001) != 0;
        }
    }
}
