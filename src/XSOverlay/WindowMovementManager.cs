using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace XSOverlay
{
    /// <summary>
    /// Static helpers for placing, aiming, curving, scaling and recentering overlay windows, plus
    /// coroutine-driven attach animations that need a live instance.
    /// </summary>
    public class WindowMovementManager : MonoBehaviour
    {
        public static WindowMovementManager WMM_Inst;

        void Awake()
        {
            // A second instance destroys only this component and leaves the static reference on
            // the first.
            if (WMM_Inst != null)
            {
                Destroy(this);
                return;
            }
            WMM_Inst = this;
        }

        // Returns true if the angle between the forward of the origin and the target is 90 degrees or more
        /// <summary>
        /// Determines if the origin transform is facing away from the target (wrist/other window)
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="target"></param>
        /// <param name="overlay"></param>
        /// <returns></returns>
        public static bool IsFacingAway(Transform origin, Transform target, Unity_Overlay overlay)
        {
            if (target == null)
            {
                return false;
            }

            // Curved windows always report not facing away, so the angle test only applies to flat
            // windows.
            if (overlay.overlayCurveRadius != 0)
            {
                return false;
            }

            // The result is true at exactly 90 degrees, when the forwards are perpendicular.
            if (Vector3.Angle(origin.forward, target.transform.forward) >= 90)
            {
                return true;
            }
            return false;
        }

        // Pushes the window towards / away from the player, and keeping it in position
        /// <summary>
        /// Used for manipulating windows in relation to the player's space
        /// </summary>
        /// <param name="overlay"></param>
        /// <param name="direction"></param>
        public static void PushWindow(Unity_Overlay overlay, int direction)
        {
            // Direction is expected as +1 or -1; PushSpeed is a per-call step, not scaled by frame
            // time, so the movement speed depends on how often this is called.
            overlay.transform.position += overlay.transform.forward * XSettingsManager.Instance.Settings.PushSpeed * direction;
        }

        // Pointing the window towards the target (specified by the player, or smart aim )
        /// <summary>
        /// Handler for point handing and window smart rolling
        /// </summary>
        /// <param name="hand"></param>
        /// <param name="positionToAim"></param>
        /// <param name="rotation"></param>
        /// <param name="overlayTransform"></param>
        /// <param name="overlayToPoint"></param>
        /// <param name="isWindowAim"></param>
        public static void HandleWindowRollAndRotation(Transform hand, Vector3 positionToAim, Quaternion rotation, Quaternion originalRotation, Quaternion originalHandRotation, Transform overlayTransform, Unity_Overlay overlayToPoint, bool isWindowAim)
        {
            if (overlayToPoint != null)
            {
                if (overlayToPoint.IsHeld == true)
                {
                    Vector3 up = Vector3.up;
                    // World up is kept until the head tilts by at least SmartRollAngle; past that,
                    // the window rolls to match the head.
                    if (Vector3.Angle(Vector3.up, Overlay_Manager.Instance.head.up) >= XSettingsManager.Instance.Settings.SmartRollAngle)
                    {
                        up = Overlay_Manager.Instance.head.up;
                    }
                    if (isWindowAim)
                    {
                        // The three AimTarget checks are separate ifs, not else-ifs; only the
                        // Smart branch returns early.
                        if (XSettingsManager.Instance.Settings.AimTarget == 2) // AimType.Body
                        {
                            PointWindowTowardsTarget(positionToAim, overlayTransform, overlayToPoint, up);
                        }

                        if (XSettingsManager.Instance.Settings.AimTarget == 1) // AimType.Head
                        {
                            PointWindowTowardsTarget(Overlay_Manager.Instance.head.position, overlayTransform, overlayToPoint, up);
                        }
                        if (XSettingsManager.Instance.Settings.AimTarget == 0) // AimType.Smart
                        {
                            // SmoothStep eases distance in metres to a 0..1 weight over 0 to 4 m,
                            // e.g. 2 m gives 0.5, and 4 m or more gives 1, so the aim point lerps
                            // fully to the head.
                            float dist = Vector3.Distance(overlayTransform.position, positionToAim);
                            dist = Mathf.SmoothStep(0f, 1f, dist / 4f);
                            PointWindowTowardsTarget(Vector3.Lerp(positionToAim, Overlay_Manager.Instance.head.position, dist), overlayTransform, overlayToPoint, up);
                            return;
                        }
                    }
                    else
                    {
                        // Applies the hand's rotation change since the grab to the window's
                        // rotation at the grab, so the window turns with the hand while keeping
                        // its starting offset.
                        var rot = hand.rotation * Quaternion.Inverse(originalHandRotation) * originalRotation;
                        // Slerp by deltaTime times RotationDampening smooths toward the target; a
                        // factor of 1 or more in one frame snaps straight to it.
                        overlayTransform.rotation = Quaternion.Slerp(overlayTransform.rotation, rot, Time.deltaTime * XSettingsManager.Instance.Settings.RotationDampening);
                    }
                }
            }
        }

        /// <summary>
        /// For setting the position of the window to attach towards a device
        /// If it was already attached to something, it plays an animation of shrinking and growing the window
        /// </summary>
        /// <param name="deviceIndex"></param>
        public void AttachWindowToCorrectParent(int deviceIndex)
        {
            Unity_Overlay window = Overlay_Manager.Instance.WindowSettingsMenuParentOverlay;
            if (window != null)
            {
                AttachWindowToDeviceIndex(deviceIndex, window);
            }
        }

        /// <summary>
        /// For setting the position of the window to attach towards a device
        /// If it was already attached to something, it plays an animation of shrinking and growing the window
        /// </summary>
        /// <param name="deviceIndex"></param>
        /// <param name="overlay"></param>
        public void AttachWindowToDeviceIndex(int deviceIndex, Unity_Overlay overlay)
        {
            Transform overlayTransform = overlay.transform;

            Overlay_TrackDevice deviceTracker = overlay.gameObject.GetComponent<Overlay_TrackDevice>();

            switch (deviceIndex)
            {
                case 0:
                    // The head case places the window 1 m in front of the head in world space,
                    // under windowHolder, and allows curving again.
                    overlay.GetTransformLocationForSteamVRDevice(Unity_Overlay.OverlayTrackedDevice.None);
                    var head = Overlay_Manager.Instance.head;
                    var location = head.position + (head.forward * 1F);
                    var rotation = Quaternion.LookRotation(head.forward, head.up);

                    StartCoroutine(DelayedTransformSetToTarget(overlay, Overlay_Manager.Instance.windowHolder.transform, deviceTracker, Unity_Overlay.OverlayTrackedDevice.None, location, rotation, overlay.widthInMeters, overlay.opacity));

                    overlay.OverlayCanBeCurved = true;

                    // This flag is set before the coroutine reaches its check, so the coroutine
                    // sees the new attachment state, not the old one.
                    overlay.IsAttachedToDevice = false;

                    break;
                case 1:

                    // Device cases pass a null parent and a local offset, 1.5 m forward for the
                    // HMD and zero for hands; curving is disabled and any curve is tweened flat.
                    StartCoroutine(DelayedTransformSetToTarget(overlay, null, deviceTracker, Unity_Overlay.OverlayTrackedDevice.HMD, Vector3.zero + Vector3.forward * 1.5F, Quaternion.identity, overlay.widthInMeters, overlay.opacity));
                    overlay.IsAttachedToDevice = true;
                    overlay.OverlayCanBeCurved = false;
                    DOTween.To(() => overlay.overlayCurveRadius, x => overlay.overlayCurveRadius = x, 0f, 0.2f);
                    break;

                case 2:

                    StartCoroutine(DelayedTransformSetToTarget(overlay, null, deviceTracker, Unity_Overlay.OverlayTrackedDevice.LeftHand, Vector3.zero, Quaternion.identity, overlay.widthInMeters, overlay.opacity));
                    overlay.IsAttachedToDevice = true;
                    overlay.OverlayCanBeCurved = false;
                    DOTween.To(() => overlay.overlayCurveRadius, x => overlay.overlayCurveRadius = x, 0f, 0.2f);

                    break;
                case 3:

                    StartCoroutine(DelayedTransformSetToTarget(overlay, null, deviceTracker, Unity_Overlay.OverlayTrackedDevice.RightHand, Vector3.zero, Quaternion.identity, overlay.widthInMeters, overlay.opacity));
                    overlay.IsAttachedToDevice = true;
                    overlay.OverlayCanBeCurved = false;
                    DOTween.To(() => overlay.overlayCurveRadius, x => overlay.overlayCurveRadius = x, 0f, 0.2f);

                    break;
            }
        }

        /// <summary>
        /// Has the animation play for shrinking/growing a window
        /// </summary>
        /// <param name="overlay"></param>
        /// <param name="target"></param>
        /// <param name="deviceTracker"></param>
        /// <param name="device"></param>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        /// <param name="originalScale"></param>
        /// <param name="originalOpacity"></param>
        /// <returns></returns>
        private IEnumerator DelayedTransformSetToTarget(Unity_Overlay overlay, Transform target, Overlay_TrackDevice deviceTracker, Unity_Overlay.OverlayTrackedDevice device, Vector3 pos, Quaternion rot, float originalScale, float originalOpacity)
        {
            // Shrinks width and opacity to zero over 0.25 s, waits 0.3 s so the tweens finish,
            // then swaps the tracked device and parent while the window is invisible.
            overlay.SetUpWorldSpaceAttachedDummy();
            DOTween.To(() => overlay.widthInMeters, x => overlay.widthInMeters = x, 0f, 0.25f).SetEase(Ease.InBack);
            DOTween.To(() => overlay.opacity, x => overlay.opacity = x, 0f, 0.25f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.3F);
            deviceTracker.TrackedDevice = device;
            overlay.transform.SetParent(target);


            // A further 0.1 s wait passes before the pose is written after reparenting.
            yield return new WaitForSeconds(0.1F);
            overlay.transform.position = pos;
            overlay.transform.rotation = rot;

            // When attached, the impostor gets the same values as a local pose so edge-snapped
            // windows can follow it.
            if (overlay.IsAttachedToDevice == true)
            {
                overlay.WorldSpaceSceneImpostor.transform.localPosition = pos;
                overlay.WorldSpaceSceneImpostor.transform.localRotation = rot;
            }

            overlay.QueuedToForcePositionUpdate = true;

            // Grows back to the width and opacity captured when the coroutine started, not values
            // changed during the animation.
            DOTween.To(() => overlay.widthInMeters, x => overlay.widthInMeters = x, originalScale, 0.25f).SetEase(Ease.OutBack);
            DOTween.To(() => overlay.opacity, x => overlay.opacity = x, originalOpacity, 0.25f).SetEase(Ease.Linear);

            yield return null;
        }

        /// <summary>
        /// Determines if the overlay should be curved using the settings to work off of
        /// </summary>
        /// <param name="HapticDevice"></param>
        /// <param name="overlay"></param>
        public static void DetermineIfOverlayShouldBeCurved(string HapticDevice, Unity_Overlay overlay, bool isWindowAimMovement)
        {
            if (XSettingsManager.Instance.Settings.CurvedOverlays && isWindowAimMovement)
            {
                if (overlay.OverlayCanBeCurved)
                {

                    if (!overlay.IsRotated270 && !overlay.IsRotated90)
                    {
                        float heightDist = Mathf.Abs(overlay.transform.position.y - Overlay_Manager.Instance.head.position.y);
                        float originalDistToHead = Vector3.Distance(overlay.transform.position, Overlay_Manager.Instance.head.position);

                        // The curve is width over distance times 8 times OverlayCurveBias, e.g. 1
                        // m wide at 2 m with bias 1 gives 1/16 = 0.0625. A bias of 0 divides by
                        // zero.
                        var curveToSet = overlay.widthInMeters / (originalDistToHead * 8 * XSettingsManager.Instance.Settings.OverlayCurveBias);
                        // The comfort band is 40% of the head distance, kept within 0.1 to 0.3 m,
                        // e.g. 0.3 m at 1 m away and capped at 0.3 m from 0.75 m onward.
                        var comfortHeightDistance = Mathf.Clamp(originalDistToHead * 0.4F, 0.1F, 0.3F);
                        if (heightDist > comfortHeightDistance)
                        {
                            // This fires only on the transition out of range: the radius is
                            // cached, tweened flat, and a haptic pulse is sent once.
                            if (overlay.OverlayIsWithinCurveRange == true)
                            {
                                overlay.IsDoneAdjustingCurve = false;
                                overlay.OverlayIsWithinCurveRange = false;
                                overlay.overlayCachedCurveRadius = overlay.overlayCurveRadius;
                                DOTween.To(() => overlay.overlayCurveRadius, x => overlay.overlayCurveRadius = x, 0f, 0.1f).OnComplete(() => overlay.IsDoneAdjustingCurve = true);

                                // HapticDevice is matched only against "left" and "right"; any
                                // other string curves without a pulse.
                                if (HapticDevice == "left")
                                {
                                    HapticsManager.Haptics(OVR_Pose_Handler.instance.leftIndex, 0, 1000);
                                }
                                if (HapticDevice == "right")
                                {
                                    HapticsManager.Haptics(OVR_Pose_Handler.instance.rightIndex, 0, 1000);
                                }
                            }
                        }
                        // Entering the band tweens to the new curve with a pulse; after the tween
                        // completes, the check below tracks the curve every call without tweening.
                        if (heightDist < comfortHeightDistance && overlay.OverlayIsWithinCurveRange == false)
                        {
                            overlay.IsDoneAdjustingCurve = false;
                            overlay.OverlayIsWithinCurveRange = true;
                            DOTween.To(() => overlay.overlayCurveRadius, x => overlay.overlayCurveRadius = x, curveToSet, 0.1F).OnComplete(() => overlay.IsDoneAdjustingCurve = true);

                            if (HapticDevice == "left")
                            {
                                HapticsManager.Haptics(OVR_Pose_Handler.instance.leftIndex, 0, 1000);
                            }
                            if (HapticDevice == "right")
                            {
                                HapticsManager.Haptics(OVR_Pose_Handler.instance.rightIndex, 0, 1000);
                            }
                        }
                        // Waiting for IsDoneAdjustingCurve keeps direct writes from fighting the
                        // running tween.
                        if (heightDist < comfortHeightDistance && overlay.OverlayIsWithinCurveRange == true && overlay.IsDoneAdjustingCurve == true)
                        {
                            overlay.overlayCurveRadius = curveToSet;
                        }
                    }
                    else
                    {
                        if(overlay.overlayCurveRadius != 0)
                        {
                            overlay.overlayCurveRadius = 0F;
                        }
                    }
                }
                else
                {
                    if (overlay.overlayCurveRadius != 0)
                    {
                        overlay.overlayCurveRadius = 0F;
                    }
                }
            }
            else
            {
                if (overlay.overlayCurveRadius != 0)
                {
                    overlay.overlayCurveRadius = 0F;
                }
            }
        }

        /// <summary>
        /// Instant, no interpolation point towards function specified target
        /// </summary>
        /// <param name="targetPos"></param>
        /// <param name="t"></param>
        public static void PointTowardsTargetInstant(Vector3 targetPos, Transform t)
        {
            // The look direction is negated so the overlay faces the target with its forward
            // pointing away from it.
            var targetRotation = Quaternion.LookRotation(-(targetPos - t.position));

            t.rotation = targetRotation;
        }

        /// <summary>
        /// Points a window overlay towards the target with all the rotational handling like inheritance
        /// </summary>
        /// <param name="targetPos"></param>
        /// <param name="window"></param>
        /// <param name="overlay"></param>
        /// <param name="up"></param>
        public static void PointWindowTowardsTarget(Vector3 targetPos, Transform window, Unity_Overlay overlay, Vector3 up)
        {
            var lookDirection = targetPos - window.position;
            
            // Curved windows stay upright, because pitch is dropped from the aim vector.
            if (overlay.overlayCurveRadius > 0)
            {
                lookDirection.y = 0;
            }

            var targetRotation = Quaternion.LookRotation(-lookDirection, up);

            // The 90 and 270 flags add a ±90 degree roll each frame; the Was flags record that a
            // roll was applied so the opposite roll is added once on the first frame after
            // rotation is turned off.
            if (overlay.IsRotated270)
            {
                targetRotation *= Quaternion.Euler(0, 0, 90);
                overlay.WasRotated270 = true;
            }

            if (overlay.IsRotated90)
            {
                targetRotation *= Quaternion.Euler(0, 0, -90);
                overlay.WasRotated90 = true;
            }

            if (!overlay.IsRotated270 && !overlay.IsRotated90)
            {
                if (overlay.WasRotated270 == true)
                {
                    targetRotation *= Quaternion.Euler(0, 0, -90);
                    overlay.WasRotated270 = false;
                }

                if (overlay.WasRotated90 == true)
                {
                    targetRotation *= Quaternion.Euler(0, 0, 90);
                    overlay.WasRotated90 = false;
                }
            }

            window.transform.rotation = Quaternion.Slerp(window.rotation, targetRotation, Time.deltaTime * XSettingsManager.Instance.Settings.RotationDampening);
        }

        /// <summary>
        /// Handles window rolling on it's own when there's no input directives being applied
        /// </summary>
        /// <param name="target"></param>
        /// <param name="window"></param>
        public static void WindowRollHandling(Transform target, Transform window)
        {
            var targetRotation = window.transform.rotation;
            // The z euler angle is measured against no roll, so 350 degrees counts as 10. Roll is
            // added only past SmartRollAngle.
            if (Quaternion.Angle(Quaternion.Euler(0, 0, target.eulerAngles.z), Quaternion.Euler(0, 0, 0)) > XSettingsManager.Instance.Settings.SmartRollAngle)
            {
                targetRotation *= Quaternion.AngleAxis(target.eulerAngles.z, Vector3.forward);
            }
            window.transform.rotation = Quaternion.Slerp(window.rotation, targetRotation, Time.deltaTime * XSettingsManager.Instance.Settings.RotationDampening);
        }

        /// <summary>
        /// Handles recentering of windows
        /// </summary>
        public static void RecenterWindows(Transform WindowHolder, Transform RecenterTarget)
        {
            Overlay_Manager.Instance.recentering = true;
            // The lerp factor is 6 × deltaTime, so the holder eases toward the cached pose at a
            // frame-rate independent rate until done.
            float time = Time.deltaTime * 6;
            Vector3 posFrom = WindowHolder.transform.position;
            Quaternion rotFrom = WindowHolder.transform.rotation;
            WindowHolder.transform.position = Vector3.Slerp(posFrom, Overlay_Manager.Instance.cachedPosition, time);
            WindowHolder.transform.rotation = Quaternion.Slerp(rotFrom, Overlay_Manager.Instance.cachedNewRotation, time);

            float distanceDiff = Vector3.Distance(new Vector3(WindowHolder.transform.position.x, 0, WindowHolder.transform.position.z), new Vector3(RecenterTarget.position.x, 0, RecenterTarget.position.z));
            // yDiff is the size of the yaw difference wrapped to -180..180, so 359.9 and 0.1
            // degrees are 0.2 apart.
            float yDiff = Mathf.Abs((WindowHolder.transform.eulerAngles.y - RecenterTarget.eulerAngles.y + 540f) % 360f - 180f);

            // recentering is cleared once the holder is within 0.5 mm horizontally of the target
            // and the yaw check passes.
            if (distanceDiff <= 0.0005F && yDiff <= 0.0005F)
            {
                Overlay_Manager.Instance.recentering = false;
            }
        }

        /// <summary>
        /// Stores the position to move back to if reset/recenter is used, roll is kept depending on the SmartRollAngle setting
        /// </summary>
        /// <param name="target"></param>
        public static void CacheRotationAndPosition(Transform target)
        {
            // Only yaw is kept by default. Only one of the two roll branches runs per call, each
            // toggling IsSmartRollActive, so while the roll stays past the threshold, successive
            // calls alternate between the two.
            Overlay_Manager.Instance.cachedPosition = target.position;


            var newRotation = Quaternion.Euler(0, target.eulerAngles.y, 0);
            if (Quaternion.Angle(Quaternion.Euler(0, 0, target.eulerAngles.z), Quaternion.Euler(0, 0, 0)) > XSettingsManager.Instance.Settings.SmartRollAngle && Overlay_Manager.Instance.IsSmartRollActive)
            {
                newRotation = Quaternion.Euler(0, target.eulerAngles.y, target.eulerAngles.z);
                if (XSettingsManager.Instance.Settings.CurvedOverlays)
                {
                    Overlay_Manager.Instance.RecoverCurveStatus();
                }
                Overlay_Manager.Instance.IsSmartRollActive = false;
            }
            else if (Quaternion.Angle(Quaternion.Euler(0, 0, target.eulerAngles.z), Quaternion.Euler(0, 0, 0)) > XSettingsManager.Instance.Settings.SmartRollAngle && !Overlay_Manager.Instance.IsSmartRollActive)
            {
                newRotation = Quaternion.Euler(target.eulerAngles.x, target.eulerAngles.y, target.eulerAngles.z);
                if (XSettingsManager.Instance.Settings.CurvedOverlays)
                {
                    Overlay_Manager.Instance.ResetCurvedAndCacheStatus();
                }
                Overlay_Manager.Instance.IsSmartRollActive = true;
            }
            Overlay_Manager.Instance.cachedNewRotation = newRotation;
        }

        // Gets rotation direction in relationship to the player looking at the target that's scaling itself towards the player
        public static bool GetRotationDirection(Vector3 from, Vector3 to)
        {
            // A positive dot means the vectors point within 90 degrees of each other; exactly
            // perpendicular returns false.
            return (Vector3.Dot(from, to) > 0);
        }

        // Scales the window based on distance from the player rather than hand distance (which leads to far bigger windows)
        /// <summary>
        /// Scales the window based on distance from the player rather than hand distance (which leads to far bigger windows)
        /// </summary>
        /// <param name="dist"></param>
        /// <param name="activeOverlay"></param>
        public static void DoScaleWindow(float dist, Unity_Overlay activeOverlay)
        {
            if (activeOverlay != null)
            {
                var MinWidthInMeters = .2f;
                var MaxWidthInMeters = 8f;
                // Width changes by 1 cm per unit of dist and is clamped to 0.2 to 8 m.
                activeOverlay.widthInMeters += dist * .01f;

                if (activeOverlay.widthInMeters >= MaxWidthInMeters)
                {
                    activeOverlay.widthInMeters = MaxWidthInMeters;
                }
                if (activeOverlay.widthInMeters <= MinWidthInMeters)
                {
                    activeOverlay.widthInMeters = MinWidthInMeters;
                }
            }
        }

        /// <summary>
        /// Scales the window on the X column by working starting and new distance results from update methods that acquire/determine position for a set amount of time on a hand/object
        /// </summary>
        /// <param name="dist"></param> 
        /// <param name="activeOverlay"></param>
        /// <param name="StartingWidth"></param>
        public void DoScaleWindowFixed(float dist, Unity_Overlay activeOverlay, float StartingWidth)
        {
            var MinWidthInMeters = .05f;
            var MaxWidthInMeters = 8f;
            // This is an absolute width from the start width, clamped to 0.05 to 8 m, and saved as
            // savedWidthInMeters.
            activeOverlay.widthInMeters = StartingWidth + dist;

            if (activeOverlay.widthInMeters >= MaxWidthInMeters)
            {
                activeOverlay.widthInMeters = MaxWidthInMeters;
            }
            if (activeOverlay.widthInMeters <= MinWidthInMeters)
            {
                activeOverlay.widthInMeters = MinWidthInMeters;

            }
            activeOverlay.savedWidthInMeters = activeOverlay.widthInMeters;
        }

        /// <summary>
        /// For supporting custom interpolation and after set, supports lateral and vertical scaling not just X position scaling
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="MinScale"></param>
        /// <param name="activeOverlay"></param>
        /// <param name="collider"></param>
        public static void ScaleWindowToSpecificScale(float scale, float MinScale, Unity_Overlay activeOverlay, BoxCollider collider)
        {
            var MinWidthInMeters = MinScale;
            activeOverlay.transform.localScale = new Vector3(scale, scale, 1);

            if (activeOverlay.transform.localScale.x <= MinWidthInMeters)
            {
                // At or below the minimum, z is set to 0, while above it z stays 1.
                activeOverlay.transform.localScale = new Vector3(MinWidthInMeters, MinWidthInMeters, 0);
            }

            activeOverlay.widthInMeters = activeOverlay.transform.localScale.x;
            Vector3 colliderScale = Vector3.zero;
            // The collider keeps unit width, and its height follows the render texture's aspect
            // ratio, e.g. 1080/1920 gives y = 0.5625. A width override of 0 divides by zero.
            var ratio = (float)activeOverlay.renderTexHeightOverride / (float)activeOverlay.renderTexWidthOverride;
            colliderScale.x = 1f;
            colliderScale.y = colliderScale.x * ratio;
            colliderScale.z = 0;
            collider.size = colliderScale;
        }

        /// <summary>
        /// Scales regardless of aspect ratio, used for scaling entire collections of windows or anything else
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="MinScale"></param>
        /// <param name="activeOverlay"></param>
        public static void ScaleOverlayToScale(float scale, float MinScale, Unity_Overlay activeOverlay)
        {
            var MinWidthInMeters = MinScale;


            if (scale <= MinWidthInMeters)
            {
                scale = MinWidthInMeters;
            }

            activeOverlay.widthInMeters = scale;
        }

        /// <summary>
        /// Calculation for moving the overlay at the edge of another overlay that's specified and inheriting all that window's rotation settings
        /// </summary>
        /// <param name="Overlay"></param>
        /// <param name="TargetOverlay"></param>
        /// <param name="VerticalOffset"></param>
        /// <param name="ForwardOffset"></param>
        public static void MoveToEdgeOfWindowAndInheritRotation(Unity_Overlay Overlay, Unity_Overlay TargetOverlay, float VerticalOffset, float ForwardOffset, int Side)
        {
            if (TargetOverlay == null)
            {
                XSTools.log("MoveToEdgeOfWindowAndInheritRotation() -> Null TargetOverlay");
                return;
            }
            Vector3 SetVector = Vector3.zero;
            // A device-attached target without an impostor has no world pose to read, so nothing
            // moves.
            if (TargetOverlay.IsAttachedToDevice && TargetOverlay.WorldSpaceSceneImpostor == null)
            {
                return;
            }
            Overlay.transform.rotation = TargetOverlay.IsAttachedToDevice ? TargetOverlay.WorldSpaceSceneImpostor.transform.rotation : TargetOverlay.transform.rotation;
            Vector3 sideOfCheckedWindow = Vector3.zero;

            // Side 0 places the overlay below the target, 1 above, 2 to the left and 3 to the
            // right, because the offsets below are subtracted along this axis.
            switch (Side)
            {
                case 0:
                    sideOfCheckedWindow = TargetOverlay.IsAttachedToDevice ? TargetOverlay.WorldSpaceSceneImpostor.transform.up : TargetOverlay.transform.up;
                    break;
                case 1:
                    sideOfCheckedWindow = TargetOverlay.IsAttachedToDevice ? -TargetOverlay.WorldSpaceSceneImpostor.transform.up : -TargetOverlay.transform.up;
                    break;
                case 2:
                    sideOfCheckedWindow = TargetOverlay.IsAttachedToDevice ? TargetOverlay.WorldSpaceSceneImpostor.transform.right : TargetOverlay.transform.right;
                    break;
                case 3:
                    sideOfCheckedWindow = TargetOverlay.IsAttachedToDevice ? -TargetOverlay.WorldSpaceSceneImpostor.transform.right : -TargetOverlay.transform.right;
                    break;
            }

            var ratio = (float)Overlay.renderTexHeightOverride / (float)Overlay.renderTexWidthOverride;
            var checkedRatio = (float)TargetOverlay.overlayTexture.height / (float)TargetOverlay.overlayTexture.width;
            SetVector = TargetOverlay.IsAttachedToDevice ? TargetOverlay.WorldSpaceSceneImpostor.transform.position : TargetOverlay.transform.position;
            // The offset is the sum of half heights, so the edges touch, e.g. a 1 m wide 16:9
            // target and a 0.5 m wide square overlay gives 0.28 + 0.25 = 0.53 m.
            SetVector -= ((TargetOverlay.widthInMeters * checkedRatio * 0.5F) + (Overlay.widthInMeters * ratio * 0.5F)) * sideOfCheckedWindow;
            SetVector -= VerticalOffset * sideOfCheckedWindow * TargetOverlay.widthInMeters;
            // The forward offset uses the target's own transform even when attached, not the
            // impostor's.
            SetVector -= ForwardOffset * TargetOverlay.transform.forward;
            Overlay.transform.position = SetVector;
        }

        /// <summary>
        /// Calculates a rotation over a point using euler angles
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pivot"></param>
        /// <param name="angles"></param>
        /// <returns></returns>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            return RotatePointAroundPivot(point, pivot, Quaternion.Euler(angles));
        }

        /// <summary>
        /// Calculates a rotation around a point using a quaternion input instead of euler angles
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pivot"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
        {
            // The point is offset from the pivot, rotated, then shifted back.
            return rotation * (point - pivot) + pivot;
        }
    }
}
