/*
 * Every frame, feeds a user-supplied shader with live overlay data through the material an Image
 * renders with. The data covers cursor position and velocity over the image, headset and overlay
 * pose, the angle between them, the settings accent color and the system time and date. Update
 * first refreshes which material is targeted, then writes each value only if that material
 * declares the property, so a shader may use any subset. Nothing is written unless the target
 * overlay is shown and visible, and cursor data is zeroed whenever the overlay is not active or no
 * cursor is known.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class UI_UserThemeable : MonoBehaviour
{
    [SerializeField]
    private Image ThemeableImg;
    [SerializeField]
    private Material UserMaterial;
    /// <summary>
    /// x and y hold the cursor position as a 0..1 fraction of the image size; z and w hold its
    /// velocity in image sizes per second.
    /// </summary>
    [SerializeField]
    private Vector4 CursorPosVel = Vector4.zero;
    [SerializeField]
    private Unity_Overlay TargetOverlay;
    [SerializeField]
    private Transform HMD;
    [SerializeField]
    private RectTransform ImageRect;
    [SerializeField]
    private RectTransform ParentCanvas;
    [SerializeField]
    private RenderTexture TargetTexture;
    [SerializeField]
    private Vector3 OverlayVelocity = Vector4.zero;

    private Vector4 PreviousOverlayPosition;
    [SerializeField]
    private float HMDToOverlayAngle;
    private Vector2 PreviousCursorPosition;
    private RectTransform CursorRect;
    private GameObject CursorGO;

    /// <summary>
    /// Reused buffer for GetWorldCorners, which needs exactly four elements.
    /// </summary>
    private Vector3[] ImageCorners = new Vector3[4];
    private Vector4 CurrentSystemTime;
    private Vector4 CurrentSystemDate;

    private void Start()
    {
        // Replaces any inspector assignments for the image and its rect at startup.
        ThemeableImg = GetComponentInChildren<Image>();
        ImageRect = GetComponent<RectTransform>();
    }

    private void Update()
    {
        UpdateMaterialReference();
        UpdateMaterialProps();
    }

    private void UpdateMaterialReference()
    {
        // materialForRendering can be an instance modified by masking or other material modifiers.
        // The reference is re-read every frame so properties go to the material actually drawn.
        if (UserMaterial != ThemeableImg.materialForRendering && ThemeableImg.materialForRendering != null)
        {
            UserMaterial = ThemeableImg.materialForRendering;
        }
    }

    private void UpdateMaterialProps()
    {
        if (!TargetOverlay.IsHidden && TargetOverlay.isVisible && UserMaterial != null)
        {
            Transform overlayTransform = GetOverlayTransform();
            // Quaternion.Angle gives degrees from 0 to 180, with 0 when headset and overlay share
            // the same orientation.
            HMDToOverlayAngle = Quaternion.Angle(HMD.transform.rotation, overlayTransform.rotation);
            // World units per second, measured from the position saved at the end of the last
            // frame this branch ran.
            OverlayVelocity = (overlayTransform.position - (Vector3)PreviousOverlayPosition) / Time.deltaTime;

            if (TargetOverlay.IsActive)
            {
                // The cursor's RectTransform is fetched only when the primary cursor object
                // changes, not every frame.
                if (CursorGO != TargetOverlay.CurrentPrimaryCursor && TargetOverlay.CurrentPrimaryCursor != null)
                {
                    CursorGO = TargetOverlay.CurrentPrimaryCursor;
                    CursorRect = TargetOverlay.CurrentPrimaryCursor.GetComponent<RectTransform>();
                }

                if (CursorRect != null)
                {
                    var anchorOffsets = GetAnchorOffsets();
                    // For example, an anchoredPosition.x of 200 plus an offset of 300 over a width
                    // of 1000 gives 0.5. Positions outside the image clamp to 0 or 1.
                    CursorPosVel.x = Mathf.Clamp01((CursorRect.anchoredPosition.x + anchorOffsets.x) / ImageRect.rect.width);
                    CursorPosVel.y = Mathf.Clamp01((CursorRect.anchoredPosition.y + anchorOffsets.y) / ImageRect.rect.height);

                    // Velocity is not clamped and can be negative. PreviousCursorPosition is
                    // updated only after this, so each frame is measured against the one before.
                    var cursorVelocities = (CursorRect.anchoredPosition - PreviousCursorPosition) / Time.deltaTime;
                    CursorPosVel.z = cursorVelocities.x / ImageRect.rect.width;
                    CursorPosVel.w = cursorVelocities.y / ImageRect.rect.height;

                    PreviousCursorPosition = CursorRect.anchoredPosition;
                }
                else
                {
                    CursorPosVel = Vector4.zero;
                }

                CheckForAndUpdateGlobalProperty(UserMaterial, "_CursorPositionVelocity", CursorPosVel);
            }
            else
            {
                CursorPosVel = Vector4.zero;
                CheckForAndUpdateGlobalProperty(UserMaterial, "_CursorPositionVelocity", CursorPosVel);
            }

            // Vector3 values go through the Vector3 overload, whose conversion to Vector4 sets w
            // to 0. Rotations are sent as Euler angles in degrees.
            CheckForAndUpdateGlobalProperty(UserMaterial, "_HMDPosition", HMD.transform.position);
            CheckForAndUpdateGlobalProperty(UserMaterial, "_HMDRotation", HMD.transform.rotation.eulerAngles);
            CheckForAndUpdateGlobalProperty(UserMaterial, "_OverlayPosition", overlayTransform.position);
            CheckForAndUpdateGlobalProperty(UserMaterial, "_OverlayRotation", overlayTransform.rotation.eulerAngles);
            CheckForAndUpdateGlobalProperty(UserMaterial, "_OverlayAngleToHMD", HMDToOverlayAngle);
            CheckForAndUpdateGlobalProperty(UserMaterial, "_XSOAccentColor", XSettingsManager.Instance.Settings.AccentColor);

            // Time and date are written only while the UpdateDateTime singleton exists; otherwise
            // the material keeps the last values it was given.
            if (UpdateDateTime.Instance != null)
            {
                var updateDateTime = UpdateDateTime.Instance;
                CurrentSystemTime.x = updateDateTime.SystemTime24Hour;
                CurrentSystemTime.y = updateDateTime.SystemTime24Minute;
                CurrentSystemTime.z = updateDateTime.SystemTime24Second;
                CurrentSystemTime.w = updateDateTime.SystemTime24Milliseconds;
                CheckForAndUpdateGlobalProperty(UserMaterial, "_CurrentSystemTime", CurrentSystemTime);

                CurrentSystemDate.x = updateDateTime.SystemDateDay;
                CurrentSystemDate.y = updateDateTime.SystemDateMonth;
                CurrentSystemDate.z = updateDateTime.SystemDateYear;
                CurrentSystemDate.w = updateDateTime.SystemDateTimeZoneOffset;
                CheckForAndUpdateGlobalProperty(UserMaterial, "_CurrentSystemDate", CurrentSystemDate);
            }
            // Saved last, so this frame's velocity above was measured against the previous
            // position.
            PreviousOverlayPosition = overlayTransform.position;
        }
    }

    private Transform GetOverlayTransform()
    {
        // Pose, angle and velocity follow the world-space impostor whenever one exists.
        if (TargetOverlay.WorldSpaceSceneImpostor != null)
        {
            return TargetOverlay.WorldSpaceSceneImpostor.transform;
        }
        else
        {
            return TargetOverlay.transform;
        }
    }

    private Vector2 GetAnchorOffsets()
    {
        Vector2 offsetPos = Vector2.zero;

        ImageRect.GetWorldCorners(ImageCorners);
        for (int i = 0; i < 4; i++)
        {
            ImageCorners[i] = ParentCanvas.transform.InverseTransformPoint(ImageCorners[i]);
        }

        // The offset is the canvas pivot, in normalized 0..1 terms, minus the image pivot's
        // position in canvas-local space. For example, a pivot of (0.5, 0.5) and an image pivot at
        // (-400, -300) give (400.5, 300.5).
        Vector3 parentPivot = ParentCanvas.pivot;
        Vector3 childPivot = ImageRect.TransformPoint(ImageRect.pivot);
        childPivot = ParentCanvas.transform.InverseTransformPoint(childPivot);

        offsetPos.x = parentPivot.x - childPivot.x;
        offsetPos.y = parentPivot.y - childPivot.y;

        return offsetPos;
    }

    private void CheckForAndUpdateGlobalProperty(Material targetMaterial, string propertyName, Vector4 value)
    {
        // HasProperty guards every write, so properties a shader does not declare are skipped
        // without error.
        if (targetMaterial.HasProperty(propertyName))
        {
            targetMaterial.SetVector(propertyName, value);
        }
    }

    private void CheckForAndUpdateGlobalProperty(Material targetMaterial, string propertyName, Vector3 value)
    {
        if (targetMaterial.HasProperty(propertyName))
        {
            targetMaterial.SetVector(propertyName, value);
        }
    }

    private void CheckForAndUpdateGlobalProperty(Material targetMaterial, string propertyName, float value)
    {
        if (targetMaterial.HasProperty(propertyName))
        {
            targetMaterial.SetFloat(propertyName, value);
        }
    }

    private void CheckForAndUpdateGlobalProperty(Material targetMaterial, string propertyName, Color value)
    {
        if (targetMaterial.HasProperty(propertyName))
        {
            targetMaterial.SetColor(propertyName, value);
        }
    }
}
