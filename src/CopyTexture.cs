using UnityEngine;

/// <summary>
/// Mirrors another overlay's texture onto this overlay and reassigns it whenever the source texture
/// reference changes.
/// </summary>
public class CopyTexture : MonoBehaviour
{
    [SerializeField] private Unity_Overlay Overlay;
    [SerializeField] private Unity_Overlay OverlayToCopy;

    // Start is called before the first frame update
    void Start()
    {
        // This replaces any inspector value with the Unity_Overlay on this same object.
        Overlay = this.transform.GetComponent<Unity_Overlay>();
    }

    // Update is called once per frame
    void Update()
    {
        if (OverlayToCopy != null && OverlayToCopy.overlayTexture != Overlay.overlayTexture)
        {
            Overlay.overlayTexture = OverlayToCopy.overlayTexture;
        }
    }
}
