/*
 * Tracks which Raycaster controls the desktop cursor, so that only one holds it at a time.
 * XSOEventSystem events hand over control. Taking control first releases the current holder and
 * clears its CanClickDesktopCursor flag, then sets the flag on the new one. The class also stores
 * a touch pointer index for other code to read.
 */
using UnityEngine;

public class DesktopCursorManager : MonoBehaviour
{
    public static DesktopCursorManager Instance;

    [SerializeField] private Raycaster CurrentInputDevice;
    private int CurrentTouchPointerIndex;

    private void Awake()
    {
        Instance = this;
        XSOverlay.XSOEventSystem.OnTakeControlOfDesktopCursor += TakeControl;
        XSOverlay.XSOEventSystem.OnReleaseControlOfDesktopCursor += ReleaseControl;
    }

    private void OnDestroy()
    {
        XSOverlay.XSOEventSystem.OnTakeControlOfDesktopCursor -= TakeControl;
        XSOverlay.XSOEventSystem.OnReleaseControlOfDesktopCursor -= ReleaseControl;
    }

    private void TakeControl(Raycaster raycaster)
    {
        // The previous holder is released first so its click flag is cleared; when there is no
        // holder, the release returns at once.
        ReleaseControl(CurrentInputDevice);
        XSOverlay.XSTools.log($"Taking Control of Cursor : {raycaster.gameObject.name}.");
        CurrentInputDevice = raycaster;
        CurrentInputDevice.CanClickDesktopCursor = true;
    }
    private void ReleaseControl(Raycaster raycaster)
    {
        if (raycaster == null) return;
        // The holder is cleared only if it matches, but the given raycaster loses its click flag
        // either way.
        if (CurrentInputDevice == raycaster) CurrentInputDevice = null;
        XSOverlay.XSTools.log($"Releasing Control of Cursor : {raycaster.gameObject.name}.");
        raycaster.CanClickDesktopCursor = false;
    }
    public Raycaster GetCurrentInputDevice()
    {
        return CurrentInputDevice;
    }

    public void SetCurrentTouchPointerIndex(int index)
    {
        CurrentTouchPointerIndex = index;
    }
    public int GetCurrentTouchPointerIndex()
    {
        return CurrentTouchPointerIndex;
    }

    public bool IsDesktopCursorControlled()
    {
        return CurrentInputDevice != null;
    }
}
