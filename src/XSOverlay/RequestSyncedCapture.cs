/*
 * Asks the window capture component in its own object tree for a new frame at most
 * CaptureFramerate times per second. The timer's wait is set from the rate every frame, so a rate
 * changed at run time applies at once. At 30 the wait is about 0.033 s.
 */
using UnityEngine;

namespace XSOverlay
{
    public class RequestSyncedCapture : MonoBehaviour
    {
        Unity_Overlay ol;
        uWindowCapture.UwcWindowTexture CaptureAPI;
        public bool DoCapture = true;
        public int CaptureFramerate = 30;
        WaitForTime Timer;


        private void OnEnable()
        {
            if (ol == null)
            {
                ol = GetComponentInChildren<Unity_Overlay>(true);
            }

            if (CaptureAPI == null)
            {
                CaptureAPI = GetComponentInChildren<uWindowCapture.UwcWindowTexture>(true);
            }

        }

        // Start is called before the first frame update
        void Start()
        {
            Timer = new WaitForTime(1f / CaptureFramerate);
        }

        // Update is called once per frame
        void Update()
        {
            if (DoCapture)
            {
                Timer.WaitTime = (1f / CaptureFramerate);

                if (Timer.IsReady)
                {
                    // When no window is attached, the capture is skipped but the timer still
                    // resets, so attempts stay evenly spaced.
                    if (CaptureAPI.window != null)
                    {
                        CaptureAPI.RequestCapture();
                    }
                    Timer.Reset();
                }
            }
        }
    }
}
