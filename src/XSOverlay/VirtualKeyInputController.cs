/*
 * Turns a UI object into a keyboard key for the input simulator. KeycodeHandler sends a single
 * press. An OnHoldingButton event for this object sends key down and repeats it every 0.05
 * seconds, until a release event or disabling sends key up. IsHeld is the flag the handler sets
 * and the repeat coroutine watches.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace XSOverlay
{
    public class VirtualKeyInputController : MonoBehaviour
    {
        [SerializeField] private bool IsVirtualKeyboardKey;
        [SerializeField] private bool AlwaysShiftInput;
        public WindowsInput.Native.VirtualKeyCode Keycode;
        public int KeyID;
        [SerializeField] private bool IsHeld = false;

        private void OnEnable()
        {
            SubscribeEvents();
        }

        private void OnDisable()
        {
            if (IsVirtualKeyboardKey)
            {
                // With IsVirtualKeyboardKey set, click listeners added at runtime are removed from
                // the Button.
                GetComponent<Button>().onClick.RemoveAllListeners();
            }
            // Disabling stops the repeat and the release handler, so a held key is let go here.
            if (IsHeld)
            {
                XInputManager.sim.Keyboard.KeyUp(Keycode);
                IsHeld = false;
            }
            UnsubscribeEvents();
        }

        private void SubscribeEvents()
        {
            XSOEventSystem.OnHoldingButton += KeyHoldHandler;
        }

        private void UnsubscribeEvents()
        {
            XSOEventSystem.OnHoldingButton -= KeyHoldHandler;
        }

        public void KeycodeHandler()
        {
            XInputManager.sim.Keyboard.KeyPress(Keycode);
        }

        private void KeyHoldHandler(GameObject go, bool ShouldHold)
        {
            if (gameObject == go && !IsHeld && ShouldHold)
            {
                XInputManager.sim.Keyboard.KeyDown(Keycode);
                IsHeld = true;
                StartCoroutine(RepeatKeystroke());
            }

            // The release check does not compare go, so any release event lets go of a held key.
            if (!ShouldHold && IsHeld)
            {
                XInputManager.sim.Keyboard.KeyUp(Keycode);
                IsHeld = false;
            }
        }

        IEnumerator RepeatKeystroke()
        {
            while (IsHeld)
            {
                // 0.05 seconds gives about 20 repeats per second.
                yield return new WaitForSeconds(0.05f);
                XInputManager.sim.Keyboard.KeyDown(Keycode);

            }
            XInputManager.sim.Keyboard.KeyUp(Keycode);
            yield return null;
        }
    }
}
