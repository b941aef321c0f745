/*
 * Each frame, draws a laser image whose shader clip distance follows the raycaster's hit distance
 * and whose colour follows the accent setting. When no overlay is hovered, the laser turns black
 * with zero length. Once the overlay's world-space impostor exists, the object's rotation and
 * position are then fixed.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class LaserHandler : MonoBehaviour
{
    [SerializeField] Image LaserImg;
    [SerializeField] Raycaster Caster;
    [SerializeField] Transform HMD;
    [SerializeField] Unity_Overlay Overlay;
    [SerializeField] float LaserOffset;
    [SerializeField] bool IsLeftHand;
    void Start()
    {
        Overlay = GetComponent<Unity_Overlay>();
    }
    void Update()
    {
            // Nothing runs until the settings manager exists, not even the impostor setup.
            if (XSettingsManager.Instance == null)
                return;

        if (Caster.HoveringOverlay != null)
        {
            LaserImg.materialForRendering.SetFloat("_ClipDistance", Caster.FinalSteamVRRaycastResults.fDistance);
            LaserImg.color = XSettingsManager.Instance.Settings.AccentColor;
        }
        else
        {
            LaserImg.materialForRendering.SetFloat("_ClipDistance", 0f);
            LaserImg.color = Color.black;
        }

        if (Overlay.WorldSpaceSceneImpostor == null)
        {
            Overlay.SetUpWorldSpaceAttachedDummy();
            return;
        }

        Vector3 currentRotation = Vector3.zero;
        currentRotation.x = 90f;
        transform.localRotation = Quaternion.Euler(currentRotation);
        transform.position = Vector3.zero - transform.right * LaserOffset;
    }
}
