/*
 * Turns keyboard events from the overlay event system into simulated Windows key input and feeds
 * normal key presses to a WPM tracker. OnEnable initialises the tracker and subscribes SendKey,
 * and OnDisable closes the session and unsubscribes. Sticky keys pressed down are remembered and
 * released after the next normal key, while toggle and hold-locked keys stay down across events
 * until pressed again.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyboardInputHandler : MonoBehaviour
{
    public WPMTracker WPMTracker = new WPMTracker();
    WindowsInput.InputSimulator Simulator;
    public static KeyboardInputHandler Instance;

    /// <summary>
    /// Sticky keys currently held down that the next normal key press will release.
    /// </summary>
    private List<KeyboardKey> CurrentlyDownStickyKeys = new List<KeyboardKey>();

    void Start()
    {
        Instance = this;
        // The simulator is taken from XInputManager in Start, and SendKey uses it for every key.
        Simulator = XSOverlay.XInputManager.sim;
    }

    private void OnEnable()
    {
        WPMTracker.Initialize();
        SubscribeToEvents();
    }

    private void OnDisable()
    {
        // Ends the current session, then clears the session list down to that one.
        WPMTracker.EndSession();
        WPMTracker.FlushSessions();
        UnsubscribeToEvents();
    }

    private void SendKey(KeyboardKey.VirtualKeyEventData keyEventData)
    {
        // A normal key presses every code in order, e.g. a modifier then a letter, and then
        // releases all held sticky keys. A key that a double tap hold-locks goes to the lock
        // handling below; its next press lets it go.
        if (!keyEventData.IsKeySticky && !keyEventData.IsKeyHoldLocked)
        {
            for (int i = 0; i < keyEventData.KeyCode.Count; i++)
            {
                WindowsInput.Native.VirtualKeyCode KeyToSend = keyEventData.KeyCode[i];
                Simulator.Keyboard.KeyPress(KeyToSend);

                WPMTracker.RegisterTypingSessionInteraction(KeyToSend);
            }

            ReleaseStickyKeys();
        }
        else if (keyEventData.IsKeySticky || keyEventData.IsKeyToggle || keyEventData.IsKeyHoldLocked)
        {
            // Hold lock pushes every code down and marks the sender locked. A sticky key is taken
            // off the list so the next normal key does not release it.
            if (keyEventData.IsKeyHoldLocked)
            {
                for (int i = 0; i < keyEventData.KeyCode.Count; i++)
                {
                    Simulator.Keyboard.KeyDown(keyEventData.KeyCode[i]);
                }

                keyEventData.Sender.LockKeyDown(true);
                keyEventData.Sender.UpdateKeyUIState();

                if (keyEventData.IsKeySticky)
                {
                    RemoveFromStickyKeyList(keyEventData.Sender);
                }
            }
            else
            {
                if (keyEventData.Sender.KeyIsCurrentlyHoldLocked)
                {
                    // A key that is already hold-locked is lifted on this press, and its lock and
                    // hold state are cleared.
                    for (int i = 0; i < keyEventData.KeyCode.Count; i++)
                    {
                        Simulator.Keyboard.KeyUp(keyEventData.KeyCode[i]);
                    }

                    keyEventData.Sender.LockKeyDown(false);
                    keyEventData.Sender.HoldKeyDown(false);
                    keyEventData.Sender.UpdateKeyUIState();
                }
                else if (keyEventData.IsKeyDown)
                {
                    // A second press of a key that is already down lifts it. A sticky key also
                    // leaves the list unless DoNotModifyStickyKeys is set.
                    for (int i = 0; i < keyEventData.KeyCode.Count; i++)
                    {
                        Simulator.Keyboard.KeyUp(keyEventData.KeyCode[i]);
                    }

                    if (keyEventData.IsKeySticky && !keyEventData.IsKeyHoldLocked && !keyEventData.DoNotModifyStickyKeys)
                    {
                        CurrentlyDownStickyKeys.Remove(keyEventData.Sender);
                    }
                }
                else
                {
                    // On a first press the key goes down. For example, tapping Shift and then A
                    // gives Shift down, A pressed, and then Shift released through the sticky
                    // list.
                    for (int i = 0; i < keyEventData.KeyCode.Count; i++)
                    {
                        Simulator.Keyboard.KeyDown(keyEventData.KeyCode[i]);
                    }
                    
                    if (keyEventData.IsKeySticky && !keyEventData.IsKeyHoldLocked && !keyEventData.DoNotModifyStickyKeys)
                    {
                        CurrentlyDownStickyKeys.Add(keyEventData.Sender);
                    }
                }
            }
        }
    }

    private void RemoveFromStickyKeyList(KeyboardKey key)
    {
        // Does nothing when the key is not listed.
        if (CurrentlyDownStickyKeys.Contains(key))
        {
            CurrentlyDownStickyKeys.Remove(key);
        }
    }

    private void ReleaseStickyKeys()
    {
        if (CurrentlyDownStickyKeys.Count == 0)
        {
            return;
        }

        // Each key gets its own release event. The list is cleared after the loop, because
        // removing items inside the foreach would throw.
        foreach (var key in CurrentlyDownStickyKeys)
        {
            key.ReleaseStickyKeyEvent();
        }
        CurrentlyDownStickyKeys.Clear();
    }

    private void SubscribeToEvents()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled handler gets no events and
        // re-enabling does not subscribe twice.
        XSOverlay.XSOEventSystem.OnKeyboardEvent += SendKey;
    }

    private void UnsubscribeToEvents()
    {
        XSOverlay.XSOEventSystem.OnKeyboardEvent -= SendKey;
    }
}
