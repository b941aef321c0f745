/*
 * Watches the wrist overlay's visibility each frame and reports changes over OSC as
 * "isWristVisible", and applies the wrist opacity setting on start. Update compares the local
 * Hidden flag with overlay.IsHidden, so a message goes out only when the two differ, and the
 * handler then flips Hidden to match.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace XSOverlay
{
    public class WristOverlay : MonoBehaviour
    {
        public static WristOverlay Instance;

        public Unity_Overlay overlay;
        public static OVR_Pose_Handler poseHandler;
        Unity_SteamVR_Handler svr;

        public TextMeshProUGUI SpotifyTrack;
        public Image MusicPlayerLogo;
        public static float Opacity = 0f;
        public static float BatteryPollRate = 2.5f;
        public static float GenericUpdateRate = 1f;
        [SerializeField]
        private RawImage UserIcon;
        public SpriteArray MusicLogos;
        public static int currentMusicPlayer = 0;
        public static Transform LeftHand;
        public static Transform RightHand;
        public static float UpdateOffset;
        TextMeshProUGUI[] MusicText;
        [SerializeField]
        private Image MainbarBackgroundImage;
        [SerializeField]
        private UI_ThemedObject TimeTextColorHandler;
        [SerializeField]
        private UI_ThemedObject DateTextColorHandler;
        [SerializeField]
        private UI_ThemedObject TimeStartupTextColorHandler;
        [SerializeField]
        private Color CustomThemeClockColor = Color.white;
        /// <summary>
        /// Holds the visibility state last sent over OSC. It starts false, so an overlay that is
        /// already hidden sends false on its first Update.
        /// </summary>
        bool Hidden = false;

        void Awake()
        {
            // Each Awake overwrites Instance, so the last instance to wake is the one referenced.
            Instance = this;
        }
        void Start()
        {
            SetOpacity(XSettingsManager.Instance.Settings.WristOpacity);
        }

        void Update()
        {
            if (!Hidden)
            {
                if (overlay.IsHidden)
                {
                    OnOverlayHidden();
                }
            }

            if (Hidden)
            {
                if (!overlay.IsHidden)
                {
                    OnOverlayShown();
                }
            }
        }

        private void OnOverlayHidden()
        {
            ExternalMessageHandler.Instance.SendOSC("isWristVisible", false);
            Hidden = true;
        }
        private void OnOverlayShown()
        {
            ExternalMessageHandler.Instance.SendOSC("isWristVisible", true);
            Hidden = false;
        }

        float fadeTime = 0.5f;

        /// <summary>
        /// Searches again from one past the first match, so overlapping matches count: "aaa" with
        /// "aa" gives 1. Returns -1 when there are fewer than two matches.
        /// </summary>
        private int IndexOfSecond(string theString, string toFind)
        {
            int index = theString.IndexOf(toFind);
            if (index == -1)
                return -1;

            return theString.IndexOf(toFind, index + 1);
        }

        public void SetOpacity(float value)
        {
            overlay.UntouchedOpacity = value;
            // While hidden, only UntouchedOpacity takes the new value and the current opacity is
            // left as is.
            if (!overlay.IsHidden)
            {
                overlay.opacity = value;
            }
        }
    }
}
