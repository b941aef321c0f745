/*
 * Moves this object every frame to follow a target, usually rotating it too, with an offset
 * measured along the target's own right, up and forward axes. The target is a hand object, the
 * headset from the SteamVR handler found in OnEnable, or a custom object. Sticky snaps to the
 * target each frame. Leashed waits until the target has moved more than 0.2 units or turned more
 * than 35 degrees, then glides to the pose captured at that moment. Smoothed glides toward the
 * live pose every frame. Speeds come from the settings' dampening values unless OverrideTrackSpeed
 * is set. Afterwards the pose is copied onto a device-attached overlay's world-space impostor.
 */
using System;
using UnityEngine;

namespace XSOverlay {
    public class TrackToObject : MonoBehaviour {
        public enum trackTar {
            LeftHand,
            RightHand,
            HMD,
            CustomGameobject
        }
        public enum trackingType {
            Leashed,
            Smoothed,
            Sticky
        }
        /// <summary>
        /// Found in OnEnable; if the scene has none, the HMD target throws in Update.
        /// </summary>
        Unity_SteamVR_Handler svr;
        public float trackSpeed;
        public trackTar TrackTarget;
        public trackingType TrackingType;

        public GameObject leftHandTarget;
        public GameObject rightHandTarget;

        public GameObject CustomGameobject;
        /// <summary>
        /// Measured in the target's axes, so (0, 0, 0.5) places the object half a unit in front of
        /// wherever the target faces.
        /// </summary>
        public Vector3 offset = new Vector3(0f, 0f, 0f);

        private Transform targetTransform;

        private Vector3 lastPosition;

        /// <summary>
        /// This snapshot of the target's pose is used by Leashed; it is refreshed only when a
        /// movement threshold is crossed.
        /// </summary>
        private Vector3 LastCheckedTargetPosition;
        private Vector3 LastCheckedForward;
        private Vector3 LastCheckedRight;
        private Vector3 LastCheckedUp;
        private Quaternion LastCheckedTargetRotation;
        /// <summary>
        /// True while Leashed is gliding toward the snapshot, and false while it waits for the
        /// target to move far enough.
        /// </summary>
        private bool IsMoving = false;
        public Transform Overlay;

        //Used for editing the WorldSpaceImpostor
        public Unity_Overlay overlayToEdit;

        public GameObject originalParent;
        /// <summary>
        /// Euler offsets, in degrees, applied after the target's rotation; IgnoreZRotation uses
        /// them differently.
        /// </summary>
        [Range(0, 360)] public float xAngle;
        [Range(0, 360)] public float yAngle;
        [Range(0, 360)] public float zAngle;
        public bool OverrideTrackSpeed;

        //Used for look at
        public bool lookAtTrackedObject;
        public bool UseTargetObjectUp;
        public GameObject ObjectToLookAt;

        public bool DoNotOverrideParent;
        public bool DoNotOverrideRotations;
        public bool IgnoreZRotation;

        private bool TransformHasBeenSetForOVRTracking = false;

        //Used for sticky rotations
        private GameObject ObjectToCollideAgainst;
        private bool Reparented;

        void OnEnable()
        {
            svr = (Unity_SteamVR_Handler)FindObjectOfType(typeof(Unity_SteamVR_Handler));
        }
        void Update()
        {
            //Determine what tracking target we're using. Could do right now, but splitting it up make sense
            switch (TrackTarget)
            {
                case trackTar.LeftHand:
                    targetTransform = leftHandTarget.transform;
                    break;
                case trackTar.RightHand:
                    targetTransform = rightHandTarget.transform;
                    break;
                case trackTar.HMD:
                    targetTransform = svr.hmdObject.transform;
                    break;
                case trackTar.CustomGameobject:
                    // A null custom object makes the target this object itself, so its new pose is
                    // computed from its own pose.
                    if (CustomGameobject != null)
                    {
                        targetTransform = CustomGameobject.transform;
                    }
                    else
                    {
                        targetTransform = transform;
                    }
                    break;
            }

            switch (TrackingType)
            {
                //Simple constraint style atttachment
                case trackingType.Sticky:
                    // The mode rewrites this flag every frame, so any value set in the inspector
                    // is overwritten by the tracking type.
                    DoNotOverrideRotations = true;

                    Vector3 endingPosition = targetTransform.position;
                    // Example: a target at (0, 1, 0) facing +z with offset (0, 0, 0.5) gives (0,
                    // 1, 0.5).
                    endingPosition += offset.x * targetTransform.right;
                    endingPosition += offset.y * targetTransform.up;
                    endingPosition += offset.z * targetTransform.forward;
                    transform.position = endingPosition;

                    if (!IgnoreZRotation)
                    {
                        transform.rotation = targetTransform.rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
                    }
                    else
                    {
                        // Here the target's pitch and yaw are multiplied by xAngle and yAngle
                        // rather than offset by them, and roll is forced to zero. With 1 and 1,
                        // the pitch and yaw are copied unchanged.
                        transform.rotation = Quaternion.Euler(targetTransform.eulerAngles.x * xAngle, targetTransform.eulerAngles.y * yAngle, 0);
                    }
                    Reparented = false;
                    break;

                //Used for placing Tracking outside of Simple Constraints, Allows for physics like following with dragging
                case trackingType.Leashed:
                    DoNotOverrideRotations = false;
                    LeashedFollow();
                    Reparented = false;
                    break;

                //Smooth Motion
                case trackingType.Smoothed:
                    DoNotOverrideRotations = false;
                    SmoothMotion(transform, targetTransform);
                    Reparented = false;
                    break;
            }

            // This object's world pose becomes the impostor's local pose.
            if (overlayToEdit != null && overlayToEdit.IsAttachedToDevice && overlayToEdit.WorldSpaceSceneImpostor != null) {
                overlayToEdit.WorldSpaceSceneImpostor.transform.localPosition = transform.position;
                overlayToEdit.WorldSpaceSceneImpostor.transform.localRotation = transform.rotation;
            }

        }

        void LeashedFollow()
        {
            if (IsMoving)
            {
                // The snapshot axes are used instead of the live target, so the destination stays
                // fixed while the glide is under way.
                Vector3 endingPosition = LastCheckedTargetPosition;
                endingPosition += offset.x * LastCheckedRight;
                endingPosition += offset.y * LastCheckedUp;
                endingPosition += offset.z * LastCheckedForward;

                float speed = XSettingsManager.Instance.Settings.PositionDampening;
                if (OverrideTrackSpeed)
                {
                    speed = trackSpeed;
                }
                // Each frame closes a fraction speed * deltaTime of the remaining gap, e.g. speed
                // 5 at 90 fps moves about 5.6% of it, which gives an easing approach. Lerp clamps
                // the fraction, so a value of 1 or more snaps to the destination.
                transform.position = Vector3.Lerp(transform.position, endingPosition, speed * Time.deltaTime);

                float distance = Vector3.Distance(transform.position, endingPosition);

                if (lookAtTrackedObject && ObjectToLookAt != null)
                {
                    // The forward vector points from the looked-at object toward this one, so the
                    // object faces away from it.
                    transform.rotation = Quaternion.LookRotation(transform.position - ObjectToLookAt.transform.position);
                }

                //Once we're at the location we're loking at, Unflag the movement
                if (distance <= 0.0001f )
                {
                    // Stopping here arms the threshold check again for the next frame.
                    IsMoving = false;
                }

                Debug.DrawLine(transform.position, endingPosition, Color.cyan);
            }
            else
            {
                float distanceChange = Vector3.Distance(LastCheckedTargetPosition, targetTransform.position);
                float angleDifference = Quaternion.Angle(LastCheckedTargetRotation, targetTransform.rotation);

                //Did our headset move enough to check if we should shift? 
                if (distanceChange >  0.2f || angleDifference > 35f)
                {
                    LastCheckedTargetPosition = targetTransform.position;
                    LastCheckedTargetRotation = targetTransform.rotation;
                    LastCheckedForward = targetTransform.forward;
                    LastCheckedRight = targetTransform.right;
                    LastCheckedUp = targetTransform.up;
                    IsMoving = true;
                }
            }
        }

        void SmoothMotion(Transform t, Transform tar)
        {
            float speed = XSettingsManager.Instance.Settings.PositionDampening;
            float RSpeed = XSettingsManager.Instance.Settings.RotationDampening;

            if (OverrideTrackSpeed)
            {
                speed = trackSpeed;
                // With the override, rotation eases twice as fast as position, e.g. trackSpeed 4
                // gives a rotation speed of 8.
                RSpeed = trackSpeed * 2;
            }

            if (lookAtTrackedObject && ObjectToLookAt != null)
            {
                Quaternion newRotation;
                if (UseTargetObjectUp)
                {
                    newRotation = Quaternion.LookRotation(t.position - ObjectToLookAt.transform.position, ObjectToLookAt.transform.up);
                }
                else
                {
                    // Re-applies the target's roll on top of the look rotation, so the object
                    // tilts with the target.
                    newRotation = Quaternion.LookRotation(t.position - ObjectToLookAt.transform.position) * Quaternion.Euler(0, 0, tar.eulerAngles.z);
                }
                t.rotation = Quaternion.Slerp(t.rotation, newRotation, Time.deltaTime * RSpeed);
            }
            if (!lookAtTrackedObject)
            {
                // Without look-at, the rotation snaps to the target each frame instead of easing;
                // only the position is smoothed.
                t.rotation = tar.rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
            }

            float moveDelta = Time.deltaTime * speed;
            lastPosition = t.position;

            Vector3 endingPosition = tar.position;
            endingPosition += offset.x * tar.right;
            endingPosition += offset.y * tar.up;
            endingPosition += offset.z * tar.forward;

            // The same fractional Lerp as in Leashed, but aimed at the live target, so it keeps
            // chasing while the target moves.
            t.position = Vector3.Lerp(lastPosition, endingPosition, moveDelta);
        }

        /// <summary>
        /// Starts a Leashed glide toward the current snapshot on the next frame without waiting for
        /// the thresholds.
        /// </summary>
        public void ForceInitiateMovement()
        {
            IsMoving = true;
        }
    }
}
