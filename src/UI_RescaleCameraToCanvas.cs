/*
 * Each time the component is enabled, it sets the camera's orthographic size to half the canvas's
 * world-space height so the canvas spans the view vertically.
 */
using UnityEngine;

public class UI_RescaleCameraToCanvas : MonoBehaviour
{
    [SerializeField]
    private RectTransform _Canvas;

    [SerializeField]
    private Camera _Camera;

    private void OnEnable()
    {
        RescaleCamera();
    }

    private void RescaleCamera()
    {
        Vector3[] bounds = new Vector3[4];
        _Canvas.GetWorldCorners(bounds);

        // Corners 0 and 1 are bottom-left and top-left, so their distance is the height.
        var height = Vector3.Distance(bounds[0], bounds[1]);

        _Camera.orthographicSize = height / 2;
    }
}
