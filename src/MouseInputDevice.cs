/*
 * Turns controller or simulation input into XSOEventSystem events by edge detection. Each frame,
 * Update counts down the two timers and drops all input when the pointer's kind does not match
 * simulation mode. It then reads either XInputManager's grab flag or the hand's actions, and
 * finally advances the hold timers. SetButton and SetGrab compare each reading with the stored
 * Pressed and Grabbing state, so events fire only on changes and a repeated reading does nothing.
 * The simulation click arrives through XInputManager's static events instead of the frame read,
 * but lands in the same SetButton path. ReleaseAll sends releases for whatever is still down, so
 * no desktop button or grab stays stuck.
 */
using UnityEngine;
using Valve.VR;
using XSOverlay;

/// <summary>
/// Per-pointer input on each Raycaster's object. A hand pointer reads its hand's SteamVR actions;
/// the head pointer (InputSource Head) takes simulation mode's keys from XInputManager instead.
/// A press of the interact button raises EventUIClickDown/Up at once and, for the desktop, a
/// click on release, or, when held past HoldSeconds, a held button that is let go on release.
/// </summary>
public class MouseInputDevice : MonoBehaviour
{
    public enum ActivationAxis
    {
        None,
        LeftTrigger,
        RightTrigger,
        SimulationModeButton
    }

    // The actions read, all in the program's action set, which XInputManager activates; a binding
    // maps them to the controller's buttons.
    private const string ActionSetName = "xsoverlay";
    /// <summary>
    /// Resolved once, when the class is first used, and shared by every pointer; each read passes
    /// InputSource, so one action gives either hand's state.
    /// </summary>
    private static readonly SteamVR_Action_Boolean InteractAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>(ActionSetName, "InteractUI");
    private static readonly SteamVR_Action_Boolean RightClickAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>(ActionSetName, "RightClick");
    private static readonly SteamVR_Action_Boolean MiddleClickAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>(ActionSetName, "MiddleClick");
    private static readonly SteamVR_Action_Boolean GrabAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>(ActionSetName, "GrabGrip");
    private static readonly SteamVR_Action_Boolean ConfigureWindowAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>(ActionSetName, "ConfigureWindow");
    private static readonly SteamVR_Action_Vector2 ScrollAction = SteamVR_Input.GetAction<SteamVR_Action_Vector2>(ActionSetName, "Scroll");
    private static readonly SteamVR_Action_Vector2 PushPullAction = SteamVR_Input.GetAction<SteamVR_Action_Vector2>(ActionSetName, "PushPull");
    private static readonly SteamVR_Action_Single TriggerDepthAction = SteamVR_Input.GetAction<SteamVR_Action_Single>(ActionSetName, "TriggerDepth");

    /// <summary>
    /// Indexes into Pressed, Holding and PressedSeconds, and is sent on as
    /// ClickActions.ActionIndex, so each desktop click names its button by this number.
    /// </summary>
    private const int LeftButton = 0;
    private const int RightButton = 1;
    private const int MiddleButton = 2;

    /// <summary>
    /// Reached by adding frame times, so at 90 frames per second a press becomes a hold on its 32nd
    /// frame (31 × 0.0111 = 0.344, 32 × 0.0111 = 0.356).
    /// </summary>
    private const float HoldSeconds = 0.35f;
    private const float ScaleGraceSeconds = 0.3f;
    /// <summary>
    /// Only the vertical axis is tested: y = 0.15 raises nothing, while y = -0.3 raises
    /// EventDesktopScroll on every frame it stays there, not once.
    /// </summary>
    private const float ScrollDeadZone = 0.2f;

    public SteamVR_Input_Sources InputSource = SteamVR_Input_Sources.RightHand;

    /// <summary>
    /// The Scroll action's last reading for the hand; a head pointer never reads it, so for that
    /// pointer it is only ever zeroed by ReleaseAll.
    /// </summary>
    public Vector2 NormalizedScrollAxis;

    public SteamVR_Action_Vector2_Source PushPull { get { return PushPullAction[InputSource]; } }
    public SteamVR_Action_Single_Source TriggerDepth { get { return TriggerDepthAction[InputSource]; } }

    // Clicks are ignored while a held window is (or was just) being scaled.
    public bool ScaleGracePeriodActive { get { return ScaleGraceRemaining > 0f; } }
    // The desktop cursor stays where it is after a click, so that a second click lands there too.
    public bool ClickFreezeActive { get { return ClickFreezeRemaining > 0f; } }

    private Raycaster Raycaster;
    /// <summary>
    /// Both timers are only counted down, never clamped, so they go negative; the Active properties
    /// test above zero, and starting one again replaces what is left instead of adding to it.
    /// </summary>
    private float ScaleGraceRemaining;
    private float ClickFreezeRemaining;
    private readonly bool[] Pressed = new bool[3];
    private readonly bool[] Holding = new bool[3];
    private readonly float[] PressedSeconds = new float[3];
    /// <summary>
    /// The grab state last sent, so EventInputGrabDrop fires only on a change.
    /// </summary>
    private bool Grabbing;
    /// <summary>
    /// Last frame's configure state; the event fires only on the frame it goes from false to true.
    /// </summary>
    private bool ConfigurePressed;

    private bool IsSimulationDevice { get { return InputSource == SteamVR_Input_Sources.Head; } }

    private void OnEnable()
    {
        XInputManager.UIClickSimulationMode += OnSimulationClickDown;
        XInputManager.UIClickSimulationModeUp += OnSimulationClickUp;
    }

    private void OnDisable()
    {
        XInputManager.UIClickSimulationMode -= OnSimulationClickDown;
        XInputManager.UIClickSimulationModeUp -= OnSimulationClickUp;
        // With the handlers gone, this sends releases for anything still down.
        ReleaseAll();
    }

    private void Update()
    {
        // Counted before the mode check, so the timers also run out on frames that return early.
        ScaleGraceRemaining -= Time.deltaTime;
        ClickFreezeRemaining -= Time.deltaTime;

        // A missing XInputManager counts as simulation mode off, so hand pointers still work
        // without it.
        bool simulationMode = XInputManager.Instance != null && XInputManager.Instance.IsSimulationMode;

        // Only the head pointer works in simulation mode, and only there.
        if (simulationMode != IsSimulationDevice)
        {
            // Called on every mismatched frame; after the first it does nothing, since SetButton
            // and SetGrab skip unchanged states.
            ReleaseAll();
            return;
        }

        if (IsSimulationDevice)
        {
            // Instance is non-null here: this branch needs simulationMode to be true, which needs
            // Instance.
            SetGrab(XInputManager.Instance.Sim_GrabbingWindow);
        }
        else
        {
            ReadHandActions();
        }

        UpdateHolds();
    }

    public void StartScalingGracePeriod()
    {
        ScaleGraceRemaining = ScaleGraceSeconds;
    }

    public void StartClickFreezePeriod(float seconds)
    {
        ClickFreezeRemaining = seconds;
    }

    private void ReadHandActions()
    {
        SetButton(LeftButton, InteractAction.GetState(InputSource));
        SetButton(RightButton, RightClickAction.GetState(InputSource));
        SetButton(MiddleButton, MiddleClickAction.GetState(InputSource));
        SetGrab(GrabAction.GetState(InputSource));

        bool configure = ConfigureWindowAction.GetState(InputSource);
        // Raised on a press's first frame, with the hovered overlay, or null when the object has
        // no Raycaster; GetRaycaster fills the field that the second operand reads.
        if (configure && !ConfigurePressed && XSOEventSystem.Current != null)
        {
            XSOEventSystem.Current.EventConfigureWindow(InputSource, GetRaycaster() != null ? Raycaster.HoveringOverlay : null);
        }
        // Updated even when no event system exists, so a press held while one appears does not
        // fire late.
        ConfigurePressed = configure;

        NormalizedScrollAxis = ScrollAction.GetAxis(InputSource);
        if (Mathf.Abs(NormalizedScrollAxis.y) > ScrollDeadZone && XSOEventSystem.Current != null)
        {
            XSOEventSystem.Current.EventDesktopScroll();
        }
    }

    private void OnSimulationClickDown()
    {
        // Only the down handler checks isActiveAndEnabled; a release is accepted either way, so a
        // recorded press can still be let go.
        if (IsSimulationDevice && isActiveAndEnabled)
        {
            SetButton(LeftButton, true);
        }
    }

    private void OnSimulationClickUp()
    {
        if (IsSimulationDevice)
        {
            SetButton(LeftButton, false);
        }
    }

    private void SetButton(int button, bool down)
    {
        // Without an event system the state is left unchanged, so the same change is tried again
        // on the next call instead of being lost.
        if (down == Pressed[button] || XSOEventSystem.Current == null)
        {
            return;
        }

        Pressed[button] = down;
        if (down)
        {
            Holding[button] = false;
            PressedSeconds[button] = 0f;
            // Only the left button raises the UI click events; right and middle act on the desktop
            // alone.
            if (button == LeftButton)
            {
                XSOEventSystem.Current.EventUIClickDown(InputSource);
            }
            return;
        }

        if (button == LeftButton)
        {
            XSOEventSystem.Current.EventUIClickUp(InputSource);
        }
        // A short press is one click; a held button is let go.
        RaiseDesktopClick(button, Holding[button], Holding[button]);
        Holding[button] = false;
    }

    private void UpdateHolds()
    {
        for (int button = 0; button < Pressed.Length; button++)
        {
            // Skipping held buttons makes the hold start fire once per press.
            if (!Pressed[button] || Holding[button])
            {
                continue;
            }

            PressedSeconds[button] += Time.deltaTime;
            if (PressedSeconds[button] >= HoldSeconds)
            {
                Holding[button] = true;
                // Holding with no release: the desktop button goes down and stays down until
                // SetButton's release.
                RaiseDesktopClick(button, true, false);
            }
        }
    }

    private void RaiseDesktopClick(int button, bool isHolding, bool release)
    {
        bool touch = XSettingsManager.Instance != null && XSettingsManager.Instance.Settings.InputMethod == InputMethods.FakeTouch;

        XSOEventSystem.Current.EventDesktopClick(new ClickActions
        {
            InputSource = InputSource,
            IsTouch = touch,
            IsHoldingMouseClick = isHolding,
            ShouldRelease = release,
            ActionIndex = button
        });
    }

    private void SetGrab(bool grab)
    {
        if (grab == Grabbing || XSOEventSystem.Current == null)
        {
            return;
        }

        Grabbing = grab;
        XSOEventSystem.Current.EventInputGrabDrop(InputSource, grab);
    }

    private void ReleaseAll()
    {
        for (int button = 0; button < Pressed.Length; button++)
        {
            // Buttons that are up are skipped inside SetButton; those down get their release, a
            // held one its held-button release.
            SetButton(button, false);
        }
        SetGrab(false);
        ConfigurePressed = false;
        NormalizedScrollAxis = Vector2.zero;
    }

    private Raycaster GetRaycaster()
    {
        // Unity's null test also treats a destroyed Raycaster as missing, so it is looked up
        // again; when the object has none, GetComponent gives null and the lookup repeats on every
        // call.
        if (Raycaster == null)
        {
            Raycaster = GetComponent<Raycaster>();
        }
        return Raycaster;
    }
}
