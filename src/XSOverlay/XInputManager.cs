/*
 * Turns SteamVR boolean actions and keyboard keys into static events for the rest of the overlay,
 * and raises or lowers the priority of the overlay's action set. Start registers listeners on
 * three actions, on dashboard open and close, on layout-mode and hover notifications, and on
 * SteamVR initialization. Key bindings load from settings once SteamVR reports it is initialized.
 * While simulation mode is on, Update polls key state every frame and turns it into push, scale,
 * click and window-creation events. HasActionSetPriority keeps the last priority asked for, so
 * closing the dashboard can restore it.
 */
using System;
using Valve.VR;
using UnityEngine;
using WindowsInput;
using UnityEngine.Events;
using System.Collections.Generic;
using WindowsInput.Native;

namespace XSOverlay
{
    public class XInputManager : MonoBehaviour
    {
        /// <summary>
        /// Set in OnEnable; the first manager enabled keeps the slot and any later one destroys
        /// itself.
        /// </summary>
        public static XInputManager Instance;
        /// <summary>
        /// Created in Start and read each frame by HandleSimulationModeInputs through its
        /// InputDeviceState.
        /// </summary>
        public static InputSimulator sim;
        /// <summary>
        /// Start requires one of these in the scene, since it adds dashboard listeners to the found
        /// object straight away.
        /// </summary>
        public static Unity_SteamVR_Handler SteamVR_Handler;

        /// <summary>
        /// Looked up in the "xsoverlay" action set when the class is first initialized; each gets
        /// one state-down listener in Start.
        /// </summary>
        public static SteamVR_Action_Boolean ToggleSimulationMode = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "ToggleSimulationMode");
        public static SteamVR_Action_Boolean ToggleEditMode = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "ToggleEditMode");
        public static SteamVR_Action_Boolean RecenterWindowSpace = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("xsoverlay", "RecenterWindowSpace");

        /// <summary>
        /// Assigned in the inspector; this is the set whose priority ChangeActionSetPriority and
        /// ChangeActionSetPrioritySilent change.
        /// </summary>
        [SerializeField]
        SteamVR_ActionSet ActionSet;

        /// <summary>
        /// Every event starts with an empty delegate, so it can be raised with no null check even
        /// when nothing has subscribed. The int is a direction: -1 for pull or scale down, 1 for
        /// push or scale up.
        /// </summary>
        public static event Action<int> SimMode_PushWindow = delegate (int a) { };
        public static event Action<int> SimMode_ScaleWindow = delegate (int a) { };
        public static event Action UIClickSimulationMode = delegate () { };
        public static event Action UIClickSimulationModeUp = delegate () { };
        public static event Action EditModeToggle = delegate () { };
        public static event Action<HandSource> Recenter = delegate (HandSource a) { };

        /// <summary>
        /// Binding names read from the settings dictionary; each stays null if its key is missing.
        /// </summary>
        string SimEnterSimModeName;            
        string SimGrabWindowName;
        string SimPushWindowName;
        string SimPullWindowName;
        string SimScaleWindowUpName;
        string SimScaleWindowDownName;
        string SimInteractName;
        string SimCreateWindowName;

        /// <summary>
        /// Makes the bindings load only once, even if the SteamVR initialization event is raised
        /// again.
        /// </summary>
        bool HasLoadedSimControls = false;

        public bool IsSimulationMode = false; 
        /// <summary>
        /// Edge flags: they remember whether the key was down on the last polled frame, so the
        /// click and create actions fire once per press.
        /// </summary>
        public bool Sim_ClickedInteract = false;            
        public bool Sim_CreateWindowPressed = false;
        public bool Sim_EnterSimModePressed = false;
        /// <summary>
        /// Follows the grab key each polled frame: true while it is held, false once it is
        /// released.
        /// </summary>
        public bool Sim_GrabbingWindow = false;

        VirtualKeyCode Sim_EnterSimulationMode { get; set; }    
        VirtualKeyCode Sim_GrabWindow { get; set; }
        VirtualKeyCode Sim_PushWindow { get; set; }
        VirtualKeyCode Sim_PullWindow { get; set; }
        VirtualKeyCode Sim_ScaleWindowUp { get; set; }
        VirtualKeyCode Sim_ScaleWindowDown { get; set; }
        VirtualKeyCode Sim_Interact { get; set; }
        VirtualKeyCode Sim_CreateWindow { get; set; }
            
        public XEventSystem[] XEventSystems;

        // Methods ------------------- ||

        private void OnEnable()
        {
            // A second manager destroys itself and stops here; the manager enabled again keeps
            // its place.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        void Start()
        {
            // Init Input Sim
            sim = new InputSimulator();

            // Init Action Callbacks
            ToggleSimulationMode.AddOnStateDownListener(ConstructSimToggle, SteamVR_Input_Sources.Any);
            ToggleEditMode.AddOnStateDownListener(ConstructEditToggle, SteamVR_Input_Sources.Any);
            RecenterWindowSpace.AddOnStateDownListener(ConstructRecenterSpace, SteamVR_Input_Sources.Any);

            // The cast on FindObjectOfType's result gives the handler instance whose dashboard
            // events are wired below.
            SteamVR_Handler = (Unity_SteamVR_Handler) FindObjectOfType(typeof(Unity_SteamVR_Handler));
               
            // Enable Interaction When Overlay heads to Dashboard...
            SteamVR_Handler.onDashboardOpen.AddListener( () =>
            {
                // The silent variant lowers priority without touching HasActionSetPriority, so the
                // value held before the dashboard opened survives for the close handler.
                ChangeActionSetPrioritySilent(false);
            });

            // Restores whatever priority the layout or hover path last asked for.
            SteamVR_Handler.onDashboardClose.AddListener(() =>
            {
                // Ignore Dispatch
                ChangeActionSetPrioritySilent(HasActionSetPriority);
            });

            // Both handlers lead to ChangeActionSetPriority, but each acts only when
            // InputBlockingBehavior selects its own trigger.
            XSOEventSystem.OnToggleLayoutMode += OnLayoutModeToggled;
            InputPriorityManager.TakeInputPriorityControl += OnTakeInputPriorityControlOnHover;

            // Bindings load here, not in Start, because they depend on SteamVR's initialization
            // event.
            SteamVR.SteamVRInitialized += SetupKeyCodesForSimulatorMode;
        }

        private void OnLayoutModeToggled(bool layoutMode)
        {
            // With OnHover selected, layout-mode changes are ignored and only hover requests
            // change priority.
            if (XSettingsManager.Instance.Settings.InputBlockingBehavior != InputBlockingBehavior.OnLayoutMode)
                return;

            ChangeActionSetPriority(layoutMode);
        }

        private void OnTakeInputPriorityControlOnHover(bool takeInputPriority)
        {
            if (XSettingsManager.Instance.Settings.InputBlockingBehavior != InputBlockingBehavior.OnHover)
                return;

            ChangeActionSetPriority(takeInputPriority);
        }

        void Update()
        {
            if (IsSimulationMode)
            {
                HandleSimulationModeInputs();
            }                           
        }

        void ConstructSimToggle(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource)
        {
            // Each state-down press flips the mode, so one action both turns simulation on and
            // turns it off.
            IsSimulationMode = !IsSimulationMode;

            XSTools.log($"Simulation Mode Inputs Enabled: {IsSimulationMode}");
        }

        public void ConstructEditToggle(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource)
        {
            EditModeToggle();
        }

        void ConstructRecenterSpace(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource)
        {
            // Passes the input source that pressed the action, so subscribers know which hand
            // asked for the recenter.
            Recenter(new HandSource()
            {
                InputSource = fromSource
            });
        }

        void HandleSimulationModeInputs()
        {          
            if (IsSimulationMode)
            {
                // Key state is polled, not event driven, so every check below runs once per frame.
                var inputState = sim.InputDeviceState;

                // Grab Input
                if (inputState.IsKeyDown(Sim_GrabWindow))
                    Sim_GrabbingWindow = true;
                else
                    Sim_GrabbingWindow = false;

                // Push/ Pull
                if (inputState.IsKeyDown(Sim_PullWindow))
                    SimMode_PushWindow(-1);

                // Push and scale fire on every frame the key is held. If both keys of a pair are
                // held, both fire in the same frame, -1 first and then 1.
                if (inputState.IsKeyDown(Sim_PushWindow))
                    SimMode_PushWindow(1);

                // Scale
                if (inputState.IsKeyDown(Sim_ScaleWindowDown))
                    SimMode_ScaleWindow(-1);

                if (inputState.IsKeyDown(Sim_ScaleWindowUp))
                    SimMode_ScaleWindow(1);


                // We don't have a source for interactions
                if (inputState.IsKeyDown(Sim_Interact))
                {
                    // A held key raises UIClickSimulationMode only on its first frame. Release
                    // raises UIClickSimulationModeUp once and clears the flag for the next press.
                    if (!Sim_ClickedInteract)
                    {
                        Sim_ClickedInteract = true;
                        UIClickSimulationMode();
                    }
                }
                else if (Sim_ClickedInteract)
                {
                    UIClickSimulationModeUp();
                    Sim_ClickedInteract = false;
                }


                // Window Creation
                if (inputState.IsKeyDown(Sim_CreateWindow))
                {
                    // One window per press. Edit mode is turned on first through the same event
                    // the edit-mode action raises, then the window is created.
                    if (!Sim_CreateWindowPressed)
                    {
                        Sim_CreateWindowPressed = true;
                        XSTools.log("Simulator Mode: Create Window.");

                        if (!Overlay_Manager.Instance.editMode)
                            ConstructEditToggle(null, SteamVR_Input_Sources.Any);

                        Overlay_Manager.Instance.CreateNewOverlayWindow(false);
                    }
                } else Sim_CreateWindowPressed = false;
            }
        }

        void SetupKeyCodesForSimulatorMode()
        {
            // Does nothing until settings exist with a Sim_Controls dictionary; once a load has
            // started, HasLoadedSimControls blocks any further loads.
            if (XSettingsManager.Instance != null && !HasLoadedSimControls && XSettingsManager.Instance.Sim_Controls != null)
            {
                XSTools.log("Loaded simulation mode bindings...");
                HasLoadedSimControls = true;

                Dictionary<string, string> keys = XSettingsManager.Instance.Sim_Controls;

                // A missing key leaves the name null and a name that is not a VirtualKeyCode
                // member fails to parse; either way that binding is skipped and keeps its previous
                // value, and the others still load.
                keys.TryGetValue("Sim_EnterSimulationMode", out SimEnterSimModeName);
                keys.TryGetValue("Sim_GrabWindow", out SimGrabWindowName);
                keys.TryGetValue("Sim_PushWindow", out SimPushWindowName);
                keys.TryGetValue("Sim_PullWindow", out SimPullWindowName);
                keys.TryGetValue("Sim_ScaleWindowUp", out SimScaleWindowUpName);
                keys.TryGetValue("Sim_ScaleWindowDown", out SimScaleWindowDownName);
                keys.TryGetValue("Sim_Interact", out SimInteractName);
                keys.TryGetValue("Sim_CreateWindow", out SimCreateWindowName);

                // Enum.TryParse matches member names and also numeric strings, so "F1" gives
                // VirtualKeyCode.F1 and "65" gives the value 65.
                if (Enum.TryParse(SimEnterSimModeName, out VirtualKeyCode enterSimulationMode))
                {
                    Sim_EnterSimulationMode = enterSimulationMode;
                    XSTools.log("Loaded a Simulation Mode Binding for Enter Simulation Mode");
                }

                if (Enum.TryParse(SimGrabWindowName, out VirtualKeyCode grabWindow))
                {
                    Sim_GrabWindow = grabWindow;
                    XSTools.log("Loaded a Simulation Mode Binding for Grab Window");
                }

                if (Enum.TryParse(SimPushWindowName, out VirtualKeyCode pushWindow))
                {
                    Sim_PushWindow = pushWindow;
                    XSTools.log("Loaded a Simulation Mode Binding for Push Window");
                }

                if (Enum.TryParse(SimPullWindowName, out VirtualKeyCode pullWindow))
                {
                    Sim_PullWindow = pullWindow;
                    XSTools.log("Loaded a Simulation Mode Binding for Pull Window");
                }

                if (Enum.TryParse(SimScaleWindowUpName, out VirtualKeyCode scaleWindowUp))
                {
                    Sim_ScaleWindowUp = scaleWindowUp;
                    XSTools.log("Loaded a Simulation Mode Binding for Scale Window Up");
                }

                if (Enum.TryParse(SimScaleWindowDownName, out VirtualKeyCode scaleWindowDown))
                {
                    Sim_ScaleWindowDown = scaleWindowDown;
                    XSTools.log("Loaded a Simulation Mode Binding for Scale Window Down");
                }

                if (Enum.TryParse(SimInteractName, out VirtualKeyCode interact))
                {
                    Sim_Interact = interact;
                    XSTools.log("Loaded a Simulation Mode Binding for Interact");
                }

                if (Enum.TryParse(SimCreateWindowName, out VirtualKeyCode createWindow))
                {
                    Sim_CreateWindow = createWindow;
                    XSTools.log("Loaded a Simulation Mode Binding for Create Window");
                }
            }
        }

        /// <summary>
        /// Written only by ChangeActionSetPriority; the silent variant reads it through the
        /// dashboard-close handler and never changes it.
        /// </summary>
        bool HasActionSetPriority = false;
        private void ChangeActionSetPriority(bool takeInputPriority)
        {
            // Blocking on: the request is stored and the set is activated at a high priority or at
            // 0.
            if(XSettingsManager.Instance.Settings.BlockInputToBackgroundApplication)
            {
                HasActionSetPriority = takeInputPriority;

                // Taking priority uses 0x1FFFFFF, which is 33554431 after the int cast, and
                // releasing uses 0. The final true tells SteamVR to deactivate other action sets
                // while this one is activated.
                uint Layer = takeInputPriority ? 0x1FFFFFFu : 0x00000000u;
                ActionSet.Activate(SteamVR_Input_Sources.Any, (int)Layer, true);
            } else
            {
                // Blocking off: priority drops to 0 only if it was held, once, with the flag
                // cleared, so repeated calls do nothing more.
                if (HasActionSetPriority)
                {
                    HasActionSetPriority = false;
                    ActionSet.Activate(SteamVR_Input_Sources.Any, 0, true);
                }
            }
           
        }

        /// <summary>
        /// Changes activation only while blocking is enabled and never records the request, which
        /// makes it suitable for temporary dashboard changes.
        /// </summary>
        private void ChangeActionSetPrioritySilent(bool takeInputPriority)
        {
            if (XSettingsManager.Instance.Settings.BlockInputToBackgroundApplication)
            {
                uint Layer = takeInputPriority ? 0x1FFFFFFu : 0x00000000u;
                ActionSet.Activate(SteamVR_Input_Sources.Any, (int)Layer, true);
            }
        }
    }
}
