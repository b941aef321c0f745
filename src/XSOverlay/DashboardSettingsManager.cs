/*
 * Drives the settings dashboard by page. Each To* method sets the header text and shows one
 * settings panel while hiding all the others. ResetMenu returns to a landing state in which no
 * panel shows and only the bindings reminder is visible. Separately, Update keeps DashboardRig
 * active exactly while ol.isVisible is true, checking once per frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XSOverlay
{
    public class DashboardSettingsManager : MonoBehaviour
    {
        public float transitionTime;

        public GameObject GeneralPanel;
        public GameObject WristOverlayPanel;
        public GameObject WindowBehaviorPanel;
        public GameObject ToolbarSettingsPanel;
        public GameObject ColorsPanel;
        public GameObject DashboardRig;
        public GameObject DebugPanel;

        public Unity_Overlay ol;

        public Text SettingsText;
        public GameObject ReminderToCheckBindingsText;

        // Start is called before the first frame update
        void Start()
        {
            // The dashboard opens on the landing state rather than on whichever panels were left
            // active in the scene.
            ResetMenu();
        }

        // Update is called once per frame
        void Update()
        {
            // SetActive is called only when the state differs, so a steady state causes no call
            // per frame.
            if (ol.isVisible)
            {
                if (DashboardRig.activeSelf != true)
                {
                    DashboardRig.SetActive(true);
                }
            }
            else
            {
                if (DashboardRig.activeSelf != false)
                {
                    DashboardRig.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Every To* method and ResetMenu sets all seven objects explicitly. A new panel needs a
        /// SetActive(false) line in each of them, or it stays visible after switching away.
        /// </summary>
        public void ToWrist()
        {
            SettingsText.text = "Wrist Behavior";
            GeneralPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(false);
            WristOverlayPanel.SetActive(true);
            ToolbarSettingsPanel.SetActive(false);
            ColorsPanel.SetActive(false);
            // The bindings reminder is hidden on every page and shown only by ResetMenu.
            ReminderToCheckBindingsText.SetActive(false);
            DebugPanel.SetActive(false);
        }

        public void ToWindowBehavior()
        {
            SettingsText.text = "Window Behavior";
            GeneralPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(true);
            WristOverlayPanel.SetActive(false);
            ToolbarSettingsPanel.SetActive(false);
            ColorsPanel.SetActive(false);
            ReminderToCheckBindingsText.SetActive(false);
            DebugPanel.SetActive(false);
        }

        public void ToColorsPanel()
        {
            SettingsText.text = "Color Customization";
            GeneralPanel.SetActive(false);
            WristOverlayPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(false);
            ToolbarSettingsPanel.SetActive(false);
            ColorsPanel.SetActive(true);
            ReminderToCheckBindingsText.SetActive(false);
            DebugPanel.SetActive(false);
        }

        public void ToToolbarSettings()
        {
            SettingsText.text = "Toolbar Behavior";
            GeneralPanel.SetActive(false);
            WristOverlayPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(false);
            ToolbarSettingsPanel.SetActive(true);
            ColorsPanel.SetActive(false);
            ReminderToCheckBindingsText.SetActive(false);
            DebugPanel.SetActive(false);
        }
        public void ToGeneralSettings()
        {
            SettingsText.text = "General Settings";
            GeneralPanel.SetActive(true);
            WristOverlayPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(false);
            ToolbarSettingsPanel.SetActive(false);
            ColorsPanel.SetActive(false);
            ReminderToCheckBindingsText.SetActive(false);
            DebugPanel.SetActive(false);
        }

        public void ToDebugMenu()
        {
            SettingsText.text = "Debug Menu";
            GeneralPanel.SetActive(false);
            WristOverlayPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(false);
            ToolbarSettingsPanel.SetActive(false);
            ColorsPanel.SetActive(false);
            ReminderToCheckBindingsText.SetActive(false);
            DebugPanel.SetActive(true);
        }

        public void ResetMenu()
        {
            // Landing state: no settings panel is active, only the header and the reminder to
            // check bindings.
            SettingsText.text = "XSOverlay Settings";
            GeneralPanel.SetActive(false);
            WristOverlayPanel.SetActive(false);
            WindowBehaviorPanel.SetActive(false);
            ToolbarSettingsPanel.SetActive(false);
            ColorsPanel.SetActive(false);
            ReminderToCheckBindingsText.SetActive(true);
            DebugPanel.SetActive(false);
        }

        public static void DashboardOpen()
        {
        }

        public void ShowBindingsUI()
        {
            // Opens the SteamVR bindings interface for any input source.
            Valve.VR.SteamVR_Input.OpenBindingUI(null, Valve.VR.SteamVR_Input_Sources.Any);
        }
    }
}
