/*
 * Drives one on-screen keyboard key. It maps the key's scan codes to virtual key codes for the
 * current Windows keyboard layout, fills its center and corner labels from what that layout
 * produces, and animates those labels and the button color each frame from the simulated input
 * device state. A click builds a VirtualKeyEventData and passes it to
 * XSOEventSystem.Current.EventKeyboard. Sticky keys alternate between latched and released, a
 * double-tappable key tapped twice within 0.25 seconds turns on a hold lock, and a held button
 * repeats the event every 0.05 seconds. All keys share one static layout handle: the
 * layout-changed handler writes it, and each key's Update spots the change against its own LastHKL
 * and rebuilds.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using WindowsInput.Native;
using XSOverlay;

/// <summary>
/// Part of the XSOverlay Keyboard Lib/Kit.
/// 
/// This script sets up the key UI visually, as well as how it interacts with the hidden input tracking (See KeyboardLoader.cs).
/// 
/// The KeyboardKey class handles UI interaction and visual feedback, while sourcing hold key state changes from the class XInputManager,
/// events are then bound to rest of the clear and depressing input process invoked on XSOverlay.XSOEventSystem.EventKeyboard.
/// </summary>
public class KeyboardKey : MonoBehaviour
{
    /// <summary>
    /// If left unassigned, SetupButtonEvents and SetupKeyState fall back to the Button on this
    /// GameObject.
    /// </summary>
    [SerializeField]
    Button KeyButton;

    [SerializeField]
    Image Icon;

    [SerializeField]
    TMPro.TMP_Text MainText;

    [SerializeField]
    TMPro.TMP_Text SecondaryText;

    [SerializeField]
    TMPro.TMP_Text ShiftText;

    [SerializeField]
    TMPro.TMP_Text AltText;

    /// <summary>
    /// Duration in seconds of every label move, font-size and color tween.
    /// </summary>
    [SerializeField]
    private float TransitionTime = 0.25f;

    /// <summary>
    /// Cached in Start so the label tweens can move them.
    /// </summary>
    RectTransform MainTextRect;
    RectTransform ShiftTextRect;
    RectTransform AltTextRect;
    RectTransform SecondaryTextRect;

    /// <summary>
    /// Virtual key codes sent with each event. Unless UsingRawVirtualKeyCode is set, this list is
    /// rebuilt from ScanCode, one entry per scan code in the same order. Labels and the Korean
    /// lookup only use Key[0].
    /// </summary>
    public List<VirtualKeyCode> Key;
    public List<uint> ScanCode;

    /// <summary>
    /// Reused across events, so any field a call does not assign keeps its value from the previous
    /// event.
    /// </summary>
    private VirtualKeyEventData KeyEventData;

    public Sprite KeyIcon;
    public float IconSize;

    public string Label;
    public string SecondaryLabel;

    public bool AutoRemapKey = true;

    public float FontSize;
    public bool IsKeySticky;
    public bool IsKeyToggle;
    /// <summary>
    /// Captured in OnEnable before LoadSpecialKeyOverrides can overwrite the live values, and
    /// written back in OnDisable.
    /// </summary>
    [SerializeField] private bool OriginalIsKeySticky;
    [SerializeField] private bool OriginalIsKeyToggle;
    [SerializeField] string OriginalLabel;
    public bool IsDoubleTappable;
    public bool RespectCapsLock;
    /// <summary>
    /// When true, Key is kept as configured and Key[0] is also passed as the scan code to
    /// ToUnicodeEx.
    /// </summary>
    public bool UsingRawVirtualKeyCode;

    /// <summary>
    /// Latched state of a sticky key. It is flipped on each click, cleared by
    /// ReleaseStickyKeyEvent, and can be set from outside through HoldKeyDown.
    /// </summary>
    public bool IsKeyHeld;
    public bool IsKeyLocked;
    /// <summary>
    /// True while XSOEventSystem reports this key as held; RepeatKeystroke keeps sending events for
    /// as long as it stays true.
    /// </summary>
    public bool HoldingKeyButtonDown;
    public bool UseAccentAsPressedColor = true;
    public Color PressedColor = Color.black;
    public bool KeyIsCurrentlyHoldLocked { get { return IsKeyHoldLocked; } }

    /// <summary>
    /// Kept so KillTweens can stop the running animations before new ones start toward different
    /// targets.
    /// </summary>
    Tween MoveMainText;
    Tween MoveShiftText;
    Tween MoveAltText;
    Tween MoveSecondaryText;
    Tween ScaleMainText;
    Tween ScaleShiftText;
    Tween ScaleAltText;
    Tween ScaleSecondaryText;
    Tween ChangeButtonColor;
    Tween ChangeMainTextColor;
    Tween ChangeShiftTextColor;
    Tween ChangeAltTextColor;
    Tween ChangeSecondaryTextColor;

    /// <summary>
    /// Modifier states last rendered. UpdateKeyTextPreview compares against them so it can skip
    /// restarting the animations every frame.
    /// </summary>
    private bool IsShifted = false;
    private bool IsAlted = false;
    private bool IsHangul = false;

    /// <summary>
    /// IsKeyDown is the pressed-color state last applied to the button. Initialized becomes true
    /// after the first full preview.
    /// </summary>
    private bool IsKeyDown = false;
    private bool Initialized = false;

    /// <summary>
    /// Rest positions of the four labels. The preview swaps the labels among these slots instead of
    /// using fixed coordinates.
    /// </summary>
    private Vector2 MainTextPosition;
    private Vector2 ShiftTextPosition;
    private Vector2 AltTextPosition;
    private Vector2 SecondaryTextPosition;
    /// <summary>
    /// Size for the label shown in the center of the key; corner labels use CornerTextFontScale.
    /// </summary>
    private float DisplayTextFontScale = 42f;
    private float CornerTextFontScale = 16f;

    /// <summary>
    /// The button's normal color, saved when the pressed color goes on and put back on release.
    /// </summary>
    private Color OldButtonColor;

    /// <summary>
    /// True during the 0.25-second window after a first tap, while a second tap would turn on the
    /// hold lock.
    /// </summary>
    private bool WaitingForDoubleTap;
    private Coroutine DoubleTapWait;
    private bool IsKeyHoldLocked;
    private bool IsKeyHoldLockedVisualState;

    /// <summary>
    /// These match the results of ToUnicodeEx: negative for a dead key, zero for no character, one
    /// for a single character.
    /// </summary>
    public static int k_DEADCHAR = -1;
    public static int k_NOTRANSLATION = 0;
    public static int k_SUCCESS = 1;
    /// <summary>
    /// Static and shared by every key. It stays IntPtr.Zero until the first KeyboardLayoutChanged
    /// event.
    /// </summary>
    static IntPtr CurrentHKL = IntPtr.Zero;
    /// <summary>
    /// Per-instance copy of the layout handle this key last built its codes and labels for.
    /// </summary>
    [SerializeField]
    IntPtr LastHKL = IntPtr.Zero;

    string CurrentKeyboardIdentifier = "";

    /// <summary>
    /// Records each label's anchored position once as its rest slot, before any tween has moved the
    /// labels.
    /// </summary>
    private void Start()
    {
        KeyEventData = default;

        MainTextRect = MainText.GetComponent<RectTransform>();
        ShiftTextRect = ShiftText.GetComponent<RectTransform>();
        AltTextRect = AltText.GetComponent<RectTransform>();
        SecondaryTextRect = SecondaryText.GetComponent<RectTransform>();

        MainTextPosition = MainTextRect.anchoredPosition;
        ShiftTextPosition = ShiftTextRect.anchoredPosition;
        AltTextPosition = AltTextRect.anchoredPosition;
        SecondaryTextPosition = SecondaryTextRect.anchoredPosition;
    }

    /// <summary>
    /// Originals are captured before UpdateKeyHKL, because that call reaches
    /// LoadSpecialKeyOverrides, which replaces IsKeySticky, IsKeyToggle and Label.
    /// </summary>
    private void OnEnable()
    {
        OriginalIsKeySticky = IsKeySticky;
        OriginalIsKeyToggle = IsKeyToggle;
        OriginalLabel = Label;

        SetupButtonEvents();
        SetupKeyState();

        UpdateKeyHKL();

        KeyboardLoader.KeyboardLayoutChanged += UpdateKeyInputLayoutStates;

        XSOEventSystem.OnHoldingButton += KeyHoldHandler;
    }

    private void OnDisable()
    {
        // A latched sticky key sends its release first, so it is not left down once this key stops
        // listening.
        ReleaseStickyKeyEvent();
        RemoveButtonEvents();

        // The configured values are put back, so the next OnEnable does not take a layout
        // override for them.
        IsKeySticky = OriginalIsKeySticky;
        IsKeyToggle = OriginalIsKeyToggle;
        Label = OriginalLabel;

        KeyboardLoader.KeyboardLayoutChanged -= UpdateKeyInputLayoutStates;

        XSOEventSystem.OnHoldingButton -= KeyHoldHandler;
    }

    private void OnApplicationQuit()
    {
        ReleaseStickyKeyEvent();
    }

    private void Update()
    {
        // Because CurrentHKL is static, every enabled key sees one layout change and rebuilds
        // exactly once against its own LastHKL.
        if (LastHKL != CurrentHKL)
        {
            UpdateKeyHKL();
            LastHKL = CurrentHKL;
        }

        UpdateKeyUIState(false);
    }

    private void UpdateKeyHKL()
    {
        if (!UsingRawVirtualKeyCode)
        {
            Key.Clear();

            for (int i = 0; i < ScanCode.Count; i++)
            {
                // Asks the layout which virtual key sits at this physical position. For example,
                // on AZERTY the scan code of QWERTY's Q position yields the A key.
                Key.Add((VirtualKeyCode)MapVirtualKeyExW(ScanCode[i], 3 /* MAPVK_VSC_TO_VK_EX*/, CurrentHKL));
            }
        }

        LoadKeyVisualText();
    }

    /// <summary>
    /// Only stores the new layout; the rebuild happens on each key's next Update.
    /// </summary>
    private void UpdateKeyInputLayoutStates(IntPtr keyboardLayout, string keyboardIdentifier)
    {
        CurrentHKL = keyboardLayout;
        CurrentKeyboardIdentifier = keyboardIdentifier;
    }

    /// <summary>
    /// Ignores reports for other GameObjects. HoldingKeyButtonDown flips only when shouldHold
    /// differs from it, so repeated "held" reports start no extra repeat coroutines.
    /// </summary>
    private void KeyHoldHandler(GameObject go, bool shouldHold)
    {
        if (gameObject != go)
        {
            return;
        }
        else
        {
            if (!HoldingKeyButtonDown && shouldHold || !shouldHold && HoldingKeyButtonDown)
            {
                HoldingKeyButtonDown = !HoldingKeyButtonDown;

                if (HoldingKeyButtonDown && shouldHold)
                {
                    StartCoroutine(RepeatKeystroke());
                }
            }
        }
    }

    /// <summary>
    /// Called every frame from Update with forceUpdate false. It returns early until XInputManager
    /// exists.
    /// </summary>
    public void UpdateKeyUIState(bool forceUpdate = false)
    {
        if (XInputManager.Instance == null)
        {
            return;
        }

        // Runs once per entry in Key. Each pass overwrites the pressed-color state, so after the
        // loop the button reflects the last entry.
        for (int i = 0; i < Key.Count; i++)
        {
            var inputState = XInputManager.sim.InputDeviceState;

            bool isShiftHeld = inputState.IsKeyDown(VirtualKeyCode.SHIFT);
            // AltGr is read as the right Alt key. Caps Lock counts only on keys with
            // RespectCapsLock.
            bool isAltHeld = inputState.IsKeyDown(VirtualKeyCode.RMENU);
            bool isCapsLockToggled = RespectCapsLock ? inputState.IsTogglingKeyInEffect(VirtualKeyCode.CAPITAL) : false;
            bool isCurrentKeyDown = IsKeyToggle ? inputState.IsTogglingKeyInEffect(Key[i]) : inputState.IsKeyDown(Key[i]);

            DoButtonIsPressed(isCurrentKeyDown);

            // Caps Lock inverts Shift. With Caps Lock on and Shift up the preview is shifted; with
            // both on it is not.
            if (isCapsLockToggled)
            {
                UpdateKeyTextPreview(!isShiftHeld, isCapsLockToggled, isAltHeld, forceUpdate);
            }
            else
            {
                UpdateKeyTextPreview(isShiftHeld, isCapsLockToggled, isAltHeld, forceUpdate);
            }
        }
    }

    /// <summary>
    /// Acts only on transitions against IsKeyDown, so OldButtonColor is saved once per press and
    /// never overwritten by the pressed color. Toggle keys show the error tone while their toggle
    /// is in effect.
    /// </summary>
    private void DoButtonIsPressed(bool isCurrentKeyDown)
    {
        if (!IsKeyToggle)
        {
            if (!IsKeyDown && isCurrentKeyDown)
            {
                Color c = UseAccentAsPressedColor ? XSettingsManager.Instance.Settings.AccentColor : PressedColor;

                var colorBlock = KeyButton.colors;
                OldButtonColor = colorBlock.normalColor;
                colorBlock.normalColor = c;
                KeyButton.colors = colorBlock;

                IsKeyDown = true;
            }

            if (IsKeyDown && !isCurrentKeyDown)
            {
                var colorBlock = KeyButton.colors;
                colorBlock.normalColor = OldButtonColor;
                KeyButton.colors = colorBlock;

                IsKeyDown = false;
            }
        }
        else
        {
            if (!IsKeyDown && isCurrentKeyDown)
            {
                var colorBlock = KeyButton.colors;
                OldButtonColor = colorBlock.normalColor;
                colorBlock.normalColor = UIThemeHandler.Instance.T_ErrTone;
                KeyButton.colors = colorBlock;

                IsKeyDown = true;
            }

            if (IsKeyDown && !isCurrentKeyDown)
            {
                var colorBlock = KeyButton.colors;
                colorBlock.normalColor = OldButtonColor;
                KeyButton.colors = colorBlock;

                IsKeyDown = false;
            }
        }
    }

    private void UpdateKeyTextPreview(bool isShiftHeld, bool isCapsLock, bool isAltGrHeld, bool forceUpdate)
    {
        var isShiftUnchanged = (IsShifted == isShiftHeld);
        var isAltUnchanged = (IsAlted == isAltGrHeld);

        // && binds tighter than ||. A key with a non-empty Label always returns here; any other
        // key returns when neither modifier changed, nothing is forced and it has already been
        // initialized.
        if (isShiftUnchanged && isAltUnchanged && !forceUpdate && Initialized || !string.IsNullOrEmpty(Label))
        {
            return;
        }

        if (KeyboardLoader.Instance != null)
        {
            if (KeyboardLoader.Instance.CurrentKeyboardLayoutName.ToLower() == "korean")
            {
                // The shifted table is used when Shift is held without Caps Lock, and the plain
                // one otherwise. Only Key[0] is looked up.
                if (KeyboardLookupTables.GetLookupTable(isShiftHeld && !isCapsLock ? KeyboardLookupTables.Tables.KoreanS : KeyboardLookupTables.Tables.Korean).ContainsKey(Key[0]))
                {
                    SecondaryText.text = KeyboardLookupTables.GetLookupTable(isShiftHeld && !isCapsLock ? KeyboardLookupTables.Tables.KoreanS : KeyboardLookupTables.Tables.Korean)[Key[0]];
                }

                IsHangul = true;
            }
            else
            {
                // Outside the Korean layout, the configured SecondaryLabel is shown again.
                SecondaryText.text = SecondaryLabel;
                IsHangul = false;
            }
        }

        // Running tweens are stopped so they don't fight the new targets.
        KillTweens();

        bool HasShiftText = !string.IsNullOrEmpty(ShiftText.text);
        bool HasAltText = !string.IsNullOrEmpty(AltText.text);
        bool HasSecondaryText = !string.IsNullOrEmpty(SecondaryText.text);

        // Example: a '1' key whose ShiftText is '!' with Shift held. Main moves to the shift
        // corner at size 16 and ShiftText moves to the center at 42. For a letter with no
        // ShiftText, main stays centered and only its case changes.
        Vector2 mainResultingPos = isShiftHeld && HasShiftText ? ShiftTextPosition : MainTextPosition;
        // AltGr on a key with alt text, or Korean with a secondary character, sends main to the
        // alt or secondary corner at a fixed size 24 and dims it.
        mainResultingPos = (HasAltText && isAltGrHeld) || (IsHangul && HasSecondaryText) ? IsHangul ? SecondaryTextPosition : AltTextPosition : mainResultingPos;

        float mainResultingFontScale = isShiftHeld && HasShiftText ? CornerTextFontScale : DisplayTextFontScale;
        mainResultingFontScale = (HasAltText && isAltGrHeld) || (IsHangul && HasSecondaryText) ? 24 : mainResultingFontScale;

        Vector2 secondaryResultingPos = isShiftHeld && HasShiftText ? MainTextPosition : ShiftTextPosition;
        secondaryResultingPos = (HasAltText && isAltGrHeld) ? ShiftTextPosition : secondaryResultingPos;

        float secondaryResultingFontScale = isShiftHeld && HasShiftText ? DisplayTextFontScale : CornerTextFontScale;
        secondaryResultingFontScale = (HasAltText && isAltGrHeld) ? CornerTextFontScale : secondaryResultingFontScale;

        // Oh my god Korean why
        Vector2 ternaryResultingPos = IsHangul ? MainTextPosition : SecondaryTextPosition;
        float ternaryResultingFontScale = IsHangul ? 40 : CornerTextFontScale;

        // AltText moves to the center whenever AltGr is held, even when it is empty.
        Vector2 quaternaryResultingPos = isAltGrHeld ? MainTextPosition : AltTextPosition;
        float quaternaryResultingFontScale = isAltGrHeld ? DisplayTextFontScale : CornerTextFontScale;

        Color brightestColor = UIThemeHandler.Instance.T_DarkTone;
        Color midColor = UIThemeHandler.Instance.T_ConstrastingTone;
        // The contrasting tone at 65% alpha, used for a main label pushed aside by AltGr or
        // Hangul.
        Color dimmerColor = midColor; dimmerColor.a = 0.65f;
        // Multiplying a Unity Color by 1.5 scales all four channels, alpha included, which
        // brightens the accent.
        Color accentColor = XSettingsManager.Instance.Settings.AccentColor * 1.5f;

        Color mainResultingColor = isShiftHeld && HasShiftText ? brightestColor : midColor;
        mainResultingColor = (isAltGrHeld && HasAltText) || (IsHangul && HasSecondaryText) ? dimmerColor : mainResultingColor;

        Color secondaryResultingColor = isShiftHeld && HasShiftText ? accentColor : brightestColor;
        secondaryResultingColor = isAltGrHeld && HasAltText ? brightestColor : secondaryResultingColor;

        Color quaternaryResultingColor = isAltGrHeld ? accentColor : brightestColor;
        Color ternaryResultingColor = IsHangul && HasSecondaryText ? midColor : brightestColor;

        // Each label gets a move, a font-size and a color tween of equal length. The OutBack ease
        // overshoots slightly before settling.
        MoveMainText = MainTextRect.DOAnchorPos(mainResultingPos, TransitionTime).SetEase(Ease.OutBack);
        ScaleMainText = DOTween.To(() => MainText.fontSize, (x) => MainText.fontSize = x, mainResultingFontScale, TransitionTime);
        ChangeMainTextColor = DOTween.To(() => MainText.color, (x) => MainText.color = x, mainResultingColor, TransitionTime);

        MoveShiftText = ShiftTextRect.DOAnchorPos(secondaryResultingPos, TransitionTime).SetEase(Ease.OutBack);
        ScaleShiftText = DOTween.To(() => ShiftText.fontSize, (x) => ShiftText.fontSize = x, secondaryResultingFontScale, TransitionTime);
        ChangeShiftTextColor = DOTween.To(() => ShiftText.color, (x) => ShiftText.color = x, secondaryResultingColor, TransitionTime);

        MoveAltText = AltTextRect.DOAnchorPos(quaternaryResultingPos, TransitionTime).SetEase(Ease.OutBack);
        ScaleAltText = DOTween.To(() => AltText.fontSize, (x) => AltText.fontSize = x, quaternaryResultingFontScale, TransitionTime);
        ChangeAltTextColor = DOTween.To(() => AltText.color, (x) => AltText.color = x, quaternaryResultingColor, TransitionTime);

        MoveSecondaryText = SecondaryTextRect.DOAnchorPos(ternaryResultingPos, TransitionTime).SetEase(Ease.OutBack);
        ScaleSecondaryText = DOTween.To(() => SecondaryText.fontSize, (x) => SecondaryText.fontSize = x, ternaryResultingFontScale, TransitionTime);
        ChangeSecondaryTextColor = DOTween.To(() => SecondaryText.color, (x) => SecondaryText.color = x, ternaryResultingColor, TransitionTime);

        // For letters this case change is the whole visible Shift effect, since LoadKeyVisualText
        // leaves their ShiftText empty.
        MainText.text = isShiftHeld ? MainText.text.ToUpper() : MainText.text.ToLower();
        AltText.text = isShiftHeld ? AltText.text.ToUpper() : AltText.text.ToLower();

        // Recorded after the tweens start so the next frame's comparison skips unchanged states.
        IsShifted = isShiftHeld;
        IsAlted = isAltGrHeld;
        Initialized = true;
    }

    /// <summary>
    /// Only tweens still playing are killed; finished ones are left alone.
    /// </summary>
    private void KillTweens()
    {
        if (MoveMainText != null && MoveMainText.IsPlaying()) MoveMainText.Kill();
        if (MoveShiftText != null && MoveShiftText.IsPlaying()) MoveShiftText.Kill();
        if (MoveAltText != null && MoveAltText.IsPlaying()) MoveAltText.Kill();
        if (MoveSecondaryText != null && MoveSecondaryText.IsPlaying()) MoveSecondaryText.Kill();
        if (ScaleMainText != null && ScaleMainText.IsPlaying()) ScaleMainText.Kill();
        if (ScaleShiftText != null && ScaleShiftText.IsPlaying()) ScaleShiftText.Kill();
        if (ScaleAltText != null && ScaleAltText.IsPlaying()) ScaleAltText.Kill();
        if (ScaleSecondaryText != null && ScaleSecondaryText.IsPlaying()) ScaleSecondaryText.Kill();
        if (ChangeMainTextColor != null && ChangeMainTextColor.IsPlaying()) ChangeMainTextColor.Kill();
        if (ChangeShiftTextColor != null && ChangeShiftTextColor.IsPlaying()) ChangeShiftTextColor.Kill();
        if (ChangeAltTextColor != null && ChangeAltTextColor.IsPlaying()) ChangeAltTextColor.Kill();
        if (ChangeSecondaryTextColor != null && ChangeSecondaryTextColor.IsPlaying()) ChangeSecondaryTextColor.Kill();
    }

    /// <summary>
    /// Paired with RemoveButtonEvents in OnDisable, which removes every onClick listener, so
    /// re-enabling does not stack duplicates.
    /// </summary>
    private void SetupButtonEvents()
    {
        if (KeyButton == null)
        {
            KeyButton = GetComponent<Button>();
        }

        KeyButton.onClick.AddListener(() =>
        {
            VirtualKeyboardEvent();
        });
    }

    private void VirtualKeyboardEvent()
    {
        KeyEventData.Sender = this;
        KeyEventData.KeyCode = Key;
        KeyEventData.IsKeySticky = IsKeySticky;
        KeyEventData.DoNotModifyStickyKeys = false;
        KeyEventData.IsKeyHoldLocked = false;

        // The event carries the state before the flip: the first click sends IsKeyDown false and
        // latches, and the next sends true and unlatches.
        if (IsKeySticky)
        {
            KeyEventData.IsKeyDown = IsKeyHeld;
            IsKeyHeld = !IsKeyHeld;
        }

        // Example: a tap at 0 s opens the 0.25 s window. A second tap at 0.2 s sets the hold lock
        // and cancels the wait; a tap at 0.3 s would open a new window instead.
        if (IsDoubleTappable)
        {
            if (!WaitingForDoubleTap)
            {
                DoubleTapWait = StartCoroutine(WaitDoubleTap());
                WaitingForDoubleTap = true;
            }
            else
            {
                // Stays set until LockKeyDown(false) is called.
                IsKeyHoldLocked = true;
                KeyEventData.IsKeyHoldLocked = true;
                StopCoroutine(DoubleTapWait);
                WaitingForDoubleTap = false;
            }
        }

        XSOEventSystem.Current.EventKeyboard(KeyEventData);
    }

    /// <summary>
    /// Sends only for a latched sticky key, so IsKeyDown is always true here. DoNotModifyStickyKeys
    /// is set on this event.
    /// </summary>
    public void ReleaseStickyKeyEvent()
    {
        if (!IsKeySticky) return;
        if (!IsKeyHeld) return;

        KeyEventData.Sender = this;
        KeyEventData.KeyCode = Key;
        KeyEventData.IsKeySticky = IsKeySticky;
        KeyEventData.IsKeyDown = IsKeyHeld;
        KeyEventData.DoNotModifyStickyKeys = true;
        KeyEventData.IsKeyToggle = false;
        IsKeyHeld = false;

        XSOEventSystem.Current.EventKeyboard(KeyEventData);
    }

    /// <summary>
    /// Checks the flag, waits 0.05 s and sends, giving about twenty events per second while held.
    /// </summary>
    IEnumerator RepeatKeystroke()
    {
        while (HoldingKeyButtonDown)
        {
            yield return new WaitForSeconds(0.05f);
            VirtualKeyboardEvent();
        }
        yield return null;
    }

    IEnumerator WaitDoubleTap()
    {
        yield return new WaitForSeconds(0.25f);
        WaitingForDoubleTap = false;
    }

    private void RemoveButtonEvents()
    {
        if (KeyButton == null)
        {
            return;
        }

        KeyButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// An icon takes priority over Label, and each branch returns. A key with neither keeps the
    /// text LoadKeyVisualText wrote.
    /// </summary>
    private void SetupKeyState()
    {
        if (KeyButton == null)
        {
            KeyButton = GetComponent<Button>();
        }

        // FontSize applies only until the first preview; after that the font-size tweens control
        // it.
        if (!Initialized)
        {
            MainText.fontSize = FontSize;
        }

        // Existing secondary text, such as a Hangul character from the preview, is kept; only
        // empty text falls back to SecondaryLabel.
        SecondaryText.text = string.IsNullOrEmpty(SecondaryText.text) ? SecondaryLabel : SecondaryText.text;
        SecondaryText.color = UIThemeHandler.Instance.T_ConstrastingTone;

        if (KeyIcon != null)
        {
            Icon.gameObject.SetActive(true);
            Icon.sprite = KeyIcon;
            Icon.GetComponent<RectTransform>().sizeDelta = new Vector2(IconSize, IconSize);
            MainText.text = "";
            ShiftText.text = "";
            AltText.text = "";
            // Icon keys are named after their virtual key codes, joined with spaces.
            name = string.Join(" ", Key);
            return;
        }

        if (!string.IsNullOrEmpty(Label))
        {
            Icon.gameObject.SetActive(false);
            Icon.sprite = null;
            MainText.text = Label;
            ShiftText.text = "";
            AltText.text = "";
            name = Label;
            MainText.color = UIThemeHandler.Instance.T_ConstrastingTone;
            return;
        }
    }

    public void LockKeyDown(bool doLock)
    {
        IsKeyHoldLocked = doLock;
    }

    public void HoldKeyDown(bool doHoldKeyDown)
    {
        IsKeyHeld = doHoldKeyDown;
    }

    /// <summary>
    /// Overrides run first because they may set Label, which makes the key skip layout-derived
    /// text.
    /// </summary>
    public void LoadKeyVisualText()
    {
        LoadSpecialKeyOverrides();

        if (!string.IsNullOrEmpty(Label))
        {
            return;
        }

        MainText.text = "";
        ShiftText.text = "";
        AltText.text = "";

        // Layout lookups use the first key only.
        uint scanCode = UsingRawVirtualKeyCode ? (uint)Key[0] : ScanCode[0];

        MainText.text = GetCharsFromKeys(Key[0], scanCode, false, false);
        name = MainText.text;

        string withShift = GetCharsFromKeys(Key[0], scanCode, true, false);
        // The shifted character goes in the corner only when it is not just the uppercase main
        // character. For example, 'a' gives 'A', so the corner stays empty, while '1' gives '!',
        // which is shown.
        if (withShift != MainText.text.ToUpper())
        {
            ShiftText.text = withShift;
        }

        // Assigned even when empty, so a key without an AltGr character clears that corner.
        string withAltGr = GetCharsFromKeys(Key[0], scanCode, false, true);
        AltText.text = withAltGr;
    }

    /// <summary>
    /// Under the Korean layout, the KANA key loses sticky and toggle behavior and gets a fixed
    /// label; every other case restores the configured values. SetupKeyState then reapplies the
    /// visuals.
    /// </summary>
    public void LoadSpecialKeyOverrides()
    {
        bool IsKorean = KeyboardLoader.Instance.CurrentKeyboardLayoutName.ToLower() == "korean";

        if (IsKorean)
        {
            bool isHangeulEnglishKey = Key[0] == VirtualKeyCode.KANA;

            IsKeySticky = !isHangeulEnglishKey ? OriginalIsKeySticky : false;
            IsKeyToggle = !isHangeulEnglishKey ? OriginalIsKeyToggle : false;
            Label = isHangeulEnglishKey ? "한/영" : OriginalLabel;
            SetupKeyState();
        } else
        {
            IsKeySticky = OriginalIsKeySticky;
            IsKeyToggle = OriginalIsKeyToggle;
            Label = OriginalLabel;
            SetupKeyState();
        }
    }


    static string GetCharsFromKeys(VirtualKeyCode key, uint scanCode, bool shift, bool altGr)
    {
        var buf = new StringBuilder(256);
        // A local state array indexed by virtual key code; a set high bit marks that key as down.
        // The real keyboard state is never read.
        var keyboardState = new byte[256];

        if (shift)
        {
            keyboardState[(int)VirtualKeyCode.SHIFT] = 0xff;
        }

        if (altGr)
        {
            // Ctrl plus Alt held together is what Windows treats as AltGr.
            keyboardState[(int)VirtualKeyCode.CONTROL] = 0xff;
            keyboardState[(int)VirtualKeyCode.MENU] = 0xff;
        }

        // The buffer holds 256 characters, and flag 4 keeps the system's keyboard state (a dead
        // key's pending accent) as it is, so each lookup reads only this local key state.
        int result = ToUnicodeEx((uint)key, scanCode, keyboardState, buf, buf.Capacity, 4, CurrentHKL);
        // One character returns the buffer and no translation returns an empty string. Any other
        // result, a dead key or several characters, returns the buffer's last character.
        if (result == k_SUCCESS)
        {
            return buf.ToString();
        }
        else if (result == k_NOTRANSLATION)
        {
            return "";
        }
        else
        {
            return buf[buf.Length - 1].ToString();
        }
    }

    [DllImport("user32.dll")]
    static extern uint MapVirtualKeyExW(uint uCode, uint uMapType, IntPtr dwhkl);

    [DllImport("user32.dll")]
    public static extern int GetAsyncKeyState(int vKey);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, System.Text.StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

    /// <summary>
    /// Payload passed to XSOEventSystem.Current.EventKeyboard. Sender lets the receiver reach back
    /// to this key.
    /// </summary>
    public struct VirtualKeyEventData
    {
        public KeyboardKey Sender;
        public List<VirtualKeyCode> KeyCode;
        public VirtualKeyCode SecondaryKeyCode;
        public bool IsKeySticky;
        public bool IsKeyDown;
        public bool IsKeyToggle;
        public bool IsKeyHoldLocked;
        public bool DoNotModifyStickyKeys;
    }
}
