using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the canvas camera pointed at the overlay's render camera, checked every frame in case the
/// overlay replaces it.
/// </summary>
public class CanvasCameraBackupAssigner : MonoBehaviour
{
    private Canvas canvas;
    [SerializeField] private Unity_Overlay OverlayForCanvas = null;
    // Start is called before the first frame update
    void Start()
    {
        canvas = this.GetComponent<Canvas>();
    }

    // Update is called once per frame
    void Update()
    {
        if (canvas.worldCamera != OverlayForCanvas.cameraForTexture)
        {
            canvas.worldCamera = OverlayForCanvas.cameraForTexture;
        }
    }
}
