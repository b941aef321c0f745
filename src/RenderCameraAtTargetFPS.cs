using UnityEngine;

/// <summary>
/// Limits how often the attached camera renders by enabling it only when the timer has run out, and
/// keeping it disabled on all other frames.
/// </summary>
public class RenderCameraAtTargetFPS : MonoBehaviour
{
    [SerializeField] private int TargetFPS = 30;
    private Camera _Camera;
    private WaitForTime Timer;
    private bool WaitingToUpdateFrame;

    // Start is called before the first frame update
    void Start()
    {
        _Camera = GetComponent<Camera>();
        Timer = new WaitForTime(0);
    }

    // Update is called once per frame
    void Update()
    {
        if (!WaitingToUpdateFrame)
        {
            // Recomputed every frame so TargetFPS changes in the Inspector take effect at once; 30
            // gives about 0.033 seconds between rendered frames. A TargetFPS of zero divides by
            // zero.
            Timer.WaitTime = 1f / TargetFPS;
            _Camera.enabled = false;
            if (Timer.IsReady)
            {
                _Camera.enabled = true;
                WaitingToUpdateFrame = false;
                Timer.Reset();
            }
        }
    }
}
