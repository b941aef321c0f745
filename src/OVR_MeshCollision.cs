/*
 * Static geometry for bending a flat overlay around a circle, mapping a local x position to an arc
 * angle.
 */
using UnityEngine;

public class OVR_MeshCollision : MonoBehaviour
{
    /// <summary>
    /// The angle is p.x * overlayCurveRad * 2π / widthInMeters. Subtracting radius from z puts p.x
    /// = 0 at the origin, e.g. (0, 0.3, 0) returns (0, 0.3, 0).
    /// </summary>
    public static Vector3 PointOnCurve(Vector3 p, float overlayCurveRad, float widthInMeters, float radius)
    {
        float arcCircleCircumference = 2 * Mathf.PI;
        float x = radius * Mathf.Sin(p.x * overlayCurveRad * (arcCircleCircumference / widthInMeters));
        float y = p.y;
        float z = (radius * Mathf.Cos(p.x * overlayCurveRad * (arcCircleCircumference / widthInMeters))) - radius;

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Same angle as PointOnCurve but without the z offset, giving the position relative to the
    /// circle's centre; y passes through.
    /// </summary>
    public static Vector3 PointCurveNormal(Vector3 p, float overlayCurveRad, float widthInMeters, float radius)
    {
        float arcCircleCircumference = 2 * Mathf.PI;
        float x = radius * Mathf.Sin(p.x * overlayCurveRad * (arcCircleCircumference / widthInMeters));
        float y = p.y;
        float z = (radius * Mathf.Cos(p.x * overlayCurveRad * (arcCircleCircumference / widthInMeters)));

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Scales the parent radius by the width ratio, e.g. widths 2 and 0.5 with radius 1 give 0.25.
    /// </summary>
    public static float CurveBasedOnPercentageScale(float ParentWidth, float ChildWidth, float ParentCurveRadius)
    {
        var percentageScale = ChildWidth / ParentWidth;
        return ParentCurveRadius * percentageScale;
    }
}
