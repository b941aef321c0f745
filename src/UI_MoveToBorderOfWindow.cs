/*
 * Each frame it pins this overlay to the edge of Toolbar.ParentOverlay and does nothing while that
 * parent is null. It copies the parent's rotation, or, with DoRotationOffsets, the parent's euler
 * angles turned 90 degrees on z for rotated parents. It then places this overlay beyond the
 * parent's edge along its own up axis, nudges it against the parent's forward, and scales the
 * curve radius by the width ratio.
 */
using XSOverlay;
using UnityEngine;

public class UI_MoveToBorderOfWindow : MonoBehaviour
{
    public MoveWindowToolbars Toolbar;

    Unity_Overlay _Overlay;

    [SerializeField]
    float VerticalOffset;

    [SerializeField]
    float HorizontalOffset;

    [SerializeField]
    float ForwardOffset = 0.01f;

    [SerializeField]
    bool DoRotationOffsets;

    Vector3 position = Vector3.zero;
    Vector3 Rotation = Vector3.zero;

    void Start()
    {
        _Overlay = GetComponent<Unity_Overlay>();
    }

	void Update()
	{
        if (Toolbar.ParentOverlay != null)
        {
            if (DoRotationOffsets)
            {
                _Overlay.transform.eulerAngles = CalculateWindowRotationOffset(Toolbar.ParentOverlay);
            }
            else
            {
                _Overlay.transform.rotation = Toolbar.ParentOverlay.transform.rotation;
            }
            // Rotation is set before position because CalculateEdgeOfWindow moves along this
            // transform's up and right axes, which must already match this frame's orientation.
            _Overlay.transform.position = CalculateEdgeOfWindow(Toolbar.ParentOverlay);
            _Overlay.overlayCurveRadius = CalculateRelativeCurvature(Toolbar.ParentOverlay);
        }
    }

	//CalculateDistanceFromToolbarToEdge
	Vector3 CalculateEdgeOfWindow(Unity_Overlay overlay)
	{
		if (!overlay.IsRotated90 && !overlay.IsRotated270)
		{
            //Calculate Normalized ratios for the aspect ratios
            float parentHeightRatio = (float)overlay.renderTexHeightOverride / overlay.renderTexWidthOverride;
            float heightRatio = (float)_Overlay.overlayTexture.height / (float)_Overlay.overlayTexture.width;

			position = overlay.transform.position;

            // For a 1 m parent at 1920x1080 (ratio 0.5625) and a 0.5 m toolbar at 512x64 (ratio
            // 0.125), the toolbar moves 0.28125 + 0.03125 = 0.3125 m down.
            position -= ((_Overlay.widthInMeters * heightRatio * 0.5f) + (overlay.widthInMeters * parentHeightRatio * 0.5f)) * transform.up;
            position -= VerticalOffset * _Overlay.widthInMeters * transform.up;
            position += HorizontalOffset * _Overlay.widthInMeters * transform.right;
        }
		else
		{
            //Calculate Normalized ratios for the aspect ratios
            float heightRatio = (float)_Overlay.overlayTexture.height / (float)_Overlay.overlayTexture.width;

            position = overlay.transform.position;

            if (overlay.IsRotated270)
            {
                position -= ((_Overlay.widthInMeters * heightRatio * 0.5f) + (overlay.widthInMeters * 0.5f)) * transform.up;
                position -= VerticalOffset * _Overlay.widthInMeters * transform.up;
                position += HorizontalOffset * _Overlay.widthInMeters * transform.right;
            }
            // Moving along -up equals subtracting up, so vertical placement matches the 270 case.
            // The horizontal offset is reversed, and half the parent width stands in for its half
            // height.
            if (overlay.IsRotated90)
            {
                position += ((_Overlay.widthInMeters * heightRatio * 0.5f) + (overlay.widthInMeters * 0.5f)) * -transform.up;
                position += VerticalOffset * _Overlay.widthInMeters * -transform.up;
                position += HorizontalOffset * _Overlay.widthInMeters * -transform.right;
            }
        }

        // The default 0.01 shifts the overlay 1 cm against the parent's forward axis, so the two
        // do not share a plane.
        position -= ForwardOffset * overlay.transform.forward;

        return position;
    }

	Vector3 CalculateWindowRotationOffset(Unity_Overlay overlay)
	{
        Rotation = overlay.transform.rotation.eulerAngles;
		if (overlay.IsRotated90)
		{
			Rotation.z += 90f;
        }
        if (overlay.IsRotated270)
        {
            Rotation.z -= 90f;
        }

        return Rotation;
    }

    float CalculateRelativeCurvature(Unity_Overlay overlay)
    {
        // A 0.5 m toolbar on a 1 m parent with curve radius 2 gets radius 1.
        var widthRatio = _Overlay.widthInMeters / overlay.widthInMeters;
        return overlay.overlayCurveRadius * widthRatio;
    }
}
