/*
 * Shows a virtual joystick as two overlays that follow a hand. On the first UpdateVirtualStick
 * call after a reset, the base overlay is anchored at the hand and fades and scales in, and the
 * cursor overlay then tracks the hand. The base-to-cursor distance sets the cursor's width and the
 * strength of a haptic pulse fired every centimetre of hand travel. ResetJoystick slides the
 * cursor back to the base, then fades both overlays out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class VirtualJoystickHandler : MonoBehaviour
{
    #region members
    /// <summary>
    /// Each Awake overwrites Instance, so the last instance to wake is used.
    /// </summary>
    public static VirtualJoystickHandler Instance;
    [SerializeField]
    private GameObject JoystickOverlay;

    [SerializeField]
    private GameObject JoystickOverlayCursor;

    [SerializeField]
    private Transform LeftHandTarget;
    [SerializeField]
    private Transform RightHandTarget;

    private bool WasOnRight;

    /// <summary>
    /// False until the base has been placed. ResetJoystick clears it so the next update re-anchors
    /// the base.
    /// </summary>
    private bool InitialPosIsSet;

    private Unity_Overlay JoystickCursor_OverlayComponent;

    private Unity_Overlay Joystick_OverlayComponent;


    private float distance;
    private bool JoystickIsReturning = false;
    /// <summary>
    /// The base overlay's width as set in the scene, used as the target of the grow-in tween.
    /// </summary>
    private float resetScale;

    /// <summary>
    /// The cursor's return tween, kept so a new grab can kill it.
    /// </summary>
    private Tween tween;
    private Vector3 StepPos;
    /// <summary>
    /// Hand travel, in metres, between haptic pulses.
    /// </summary>
    private float DistStep = 0.01f;

    [SerializeField]
    private Toggle JoystickToy;
    [SerializeField]
    private Texture2D Plus;
    [SerializeField]
    private Texture2D Minus;

    #endregion

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        JoystickCursor_OverlayComponent = JoystickOverlayCursor.GetComponent<Unity_Overlay>();
        Joystick_OverlayComponent = JoystickOverlay.GetComponent<Unity_Overlay>();


        resetScale = Joystick_OverlayComponent.widthInMeters;
        // Starts hidden. Device index 0 is passed but unused because haptics are off.
        FadeOutJoystick(false, 0);
    }

    private void Update()
    {

    }

    public void UpdateVirtualStick(Transform target, uint deviceIndex)
    {
        // The distance is measured before the cursor moves to the hand, so it uses the hand
        // position from the previous call.
        GetDistance();
        MoveJoystickToHand(target, deviceIndex);
        PointAtHead();
        SetDistanceOfCursor();
    }

    private void MoveJoystickToHand(Transform hand, uint deviceIndex)
    {
        if (!InitialPosIsSet)
        {
            if (JoystickIsReturning)
            {
                // Kill(false) stops the return tween without completing it, so its fade-out
                // callback does not run.
                tween.Kill(false);
                JoystickIsReturning = false;
            }
            FadeInJoystick(hand);
            InitialPosIsSet = true;
            
            Joystick_OverlayComponent.widthInMeters = 0f;
            // The base grows from width 0 to resetScale over 0.5 s with an elastic ease.
            DOTween.To(() => Joystick_OverlayComponent.widthInMeters, x => Joystick_OverlayComponent.widthInMeters = x, resetScale, 0.5f).SetEase(Ease.OutElastic);
            

            JoystickOverlay.transform.position = hand.position;
            JoystickOverlay.transform.rotation = hand.rotation;
            JoystickOverlayCursor.transform.rotation = JoystickOverlay.transform.rotation;
            JoystickOverlayCursor.transform.position = hand.position;
            StepPos = JoystickOverlay.transform.position;
        }
        JoystickOverlayCursor.transform.position = hand.position;

        // StepPos moves only when the hand has travelled DistStep from it, so a pulse fires each
        // centimetre rather than every frame.
        if (Vector3.Distance(hand.position, StepPos) >= (DistStep))
        {
            StepPos = hand.position;
            HandleHaptics(deviceIndex);

        }
    }

    private void HandleHaptics(uint deviceIndex)
    {
        // Example: a distance of 0.2 m gives 4000. Any distance of 0.5 m or more clamps to 10000.
        float multiplier = Mathf.Clamp((distance * 20000), 0, 10000);
        XSOverlay.HapticsManager.Haptics(deviceIndex, 0, (ushort)multiplier);
    }

    private void PointAtHead()
    {
        WindowMovementManager.PointTowardsTargetInstant(Overlay_Manager.Instance.head.position, JoystickOverlayCursor.transform);
        WindowMovementManager.PointTowardsTargetInstant(Overlay_Manager.Instance.head.position, JoystickOverlay.transform);
    }

    private void SetDistanceOfCursor()
    {
        // Width is 0.2 times the distance, capped at 0.05 m once the distance reaches 0.25 m.
        JoystickCursor_OverlayComponent.widthInMeters = Mathf.Clamp((distance * 0.2f), 0f, 0.05f);
    }

    private void GetDistance()
    {
        distance = Vector3.Distance(JoystickOverlay.transform.position, JoystickOverlayCursor.transform.position);
    }

    public void ResetJoystick(uint deviceIndex)
    {
        // Ignored while a return is already running.
        if (!JoystickIsReturning)
        {
            InitialPosIsSet = false;
            JoystickIsReturning = true;

            DOTween.To(() => JoystickCursor_OverlayComponent.widthInMeters, x => JoystickCursor_OverlayComponent.widthInMeters = x, 0f, 0.2f);
            // The cursor slides back to the base over 0.2 s; the fade-out and a final pulse run
            // only when it arrives.
            tween = JoystickOverlayCursor.transform.DOMove(JoystickOverlay.transform.position, 0.2f).SetEase(Ease.Linear).OnComplete(() =>
            {

                FadeOutJoystick(true, deviceIndex);


            });
        }
    }

    private void FadeOutJoystick(bool DoHaptics, uint deviceIndex)
    {
        DOTween.To(() => JoystickCursor_OverlayComponent.opacity, x => JoystickCursor_OverlayComponent.opacity = x, 0f, 0.2f);
        DOTween.To(() => Joystick_OverlayComponent.opacity, x => Joystick_OverlayComponent.opacity = x, 0f, 0.2f);
        

        DOTween.To(() => Joystick_OverlayComponent.widthInMeters, x => Joystick_OverlayComponent.widthInMeters = x, 0f, 0.2f).SetEase(Ease.OutSine);
        if (DoHaptics)
        {
            HandleHaptics(deviceIndex);
        }
    }

    private void FadeInJoystick(Transform hand)
    {
        DOTween.To(() => JoystickCursor_OverlayComponent.opacity, x => JoystickCursor_OverlayComponent.opacity = x, 1f, 0.2f);
        DOTween.To(() => Joystick_OverlayComponent.opacity, x => Joystick_OverlayComponent.opacity = x, 1f, 0.2f);
        // Matched by reference against the two hand targets, so any other transform gets no pulse.
        if (hand == LeftHandTarget)
        {
            XSOverlay.HapticsManager.Haptics(OVR_Pose_Handler.instance.leftIndex, 0, 1000);
        }
        if (hand == RightHandTarget)
        {
            XSOverlay.HapticsManager.Haptics(OVR_Pose_Handler.instance.rightIndex, 0, 1000);
        }
    }

    /// <summary>
    /// A positive value selects the Plus texture; zero or below selects Minus.
    /// </summary>
    public void SetCursorSprite(float distance)
    {

        if (distance > 0)
        {
            JoystickCursor_OverlayComponent.overlayTexture = Plus;
        }
        else
        {
            JoystickCursor_OverlayComponent.overlayTexture = Minus;
        }

    }
}
