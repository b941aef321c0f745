/*
 * Every frame, scales the settings overlay to 0.4 times its distance from the head, so a distance
 * of 2 gives 0.8.
 */
using UnityEngine;
using XSOverlay;

public class SetSettingsToHalfWindowScale : MonoBehaviour
{
    [SerializeField] private Unity_Overlay SettingsOverlay;

    void Update()
    {
        WindowMovementManager.ScaleOverlayToScale(Vector3.Distance(Overlay_Manager.Instance.head.position, transform.position) * 0.4f, 0.2f, SettingsOverlay);
    }
}
