/*
 * While RelativeTarget is set, each frame can scale the overlay in proportion to its distance from
 * the target and can turn it to face the target. Pointer instances apply the pointer-scale setting
 * as a multiplier on both the scale and the minimum scale, and they follow changes to that
 * setting.
 */
using UnityEngine;
using XSOverlay;

public class UI_RelativeTransformManipulator : MonoBehaviour
{
    [SerializeField]
    private GameObject RelativeTarget;

    [SerializeField]
    private bool LookAt;
    [SerializeField]
    private bool IsPointer;
    [SerializeField]
    private bool ScaleByDistance;

    [SerializeField]
    private float RelativeScale = 1f;
    [SerializeField]
    private float MinimumScale = 0.1f;

    private Unity_Overlay Overlay;

    private float scaleMultiplier = 1.0f;

    private void Start()
    {
        Overlay = GetComponent<Unity_Overlay>();
        if (IsPointer)
        {
            XSOEventSystem.OnSetPointerScale += OnSetPointerScale;
            // This applies the saved pointer scale immediately instead of waiting for the first
            // change event.
            OnSetPointerScale(XSettingsManager.Instance.Settings.PointerScale);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing runs even when IsPointer was false, and removing a handler that was never
        // added has no effect.
        XSOEventSystem.OnSetPointerScale -= OnSetPointerScale;
    }

    private void OnSetPointerScale(float scale)
    {
        // The argument is ignored, and the multiplier is read again from settings.
        scaleMultiplier = XSettingsManager.Instance.Settings.PointerScale;
    }

    void Update()
    {
        if (RelativeTarget == null)
        {
            return;
        }

        if (ScaleByDistance)
        {
            float distance = 0f;
            // Overlays attached to a device measure from their WorldSpaceSceneImpostor rather than
            // from their own transform.
            if(Overlay.IsAttachedToDevice && Overlay.WorldSpaceSceneImpostor != null)
            {
                distance = Vector3.Distance(RelativeTarget.transform.position, Overlay.WorldSpaceSceneImpostor.transform.position);
            }
            else
            {
                distance = Vector3.Distance(RelativeTarget.transform.position, gameObject.transform.position);
            }

            // At distance 2, RelativeScale 0.1 and multiplier 1.5, the requested scale is 0.3 with
            // a floor of 0.15.
            WindowMovementManager.ScaleOverlayToScale(distance * RelativeScale * scaleMultiplier,MinimumScale * scaleMultiplier, Overlay);
        }

        if (LookAt)
        {
            WindowMovementManager.PointTowardsTargetInstant(RelativeTarget.transform.position, transform);
        }
    }

    public float _RelativeScale 
    { get { return RelativeScale; } 
      set { RelativeScale = value; } 
    }

    public GameObject _RelativeTarget
    {
        get { return RelativeTarget; }
        set { RelativeTarget = value; }
    }
}
