/*
 * Fades an overlay in when this component is enabled and out when it is disabled. Enabling starts
 * from opacity 0 and tweens over half a second to the default opacity setting, or to targetOpacity
 * when overridden. Any running fade is killed first, so two tweens never run at once.
 */
using DG.Tweening;
using UnityEngine;

public class WindowSpawnAnimator : MonoBehaviour {
	[SerializeField] private Unity_Overlay overlay;
	[SerializeField] private bool overrideTargetOpacity;
	[SerializeField] float targetOpacity;
	float targetScale;
	Tween fade;

	private void OnEnable()
    {
		overlay.enabled = true;
		if(overrideTargetOpacity == false)
        {
			targetOpacity = XSOverlay.XSettingsManager.Instance.Settings.OverlayDefaultOpacity;
        }
		
		targetScale = overlay.UntouchedWidthInMeters;
		overlay.opacity = 0f;
		fade?.Kill();
		fade = DOTween.To(() => overlay.opacity, x => overlay.opacity = x, targetOpacity, .5f).SetEase(Ease.InOutSine);
	}

	private void OnDisable()
	{
		// A near-instant tween to 0 replaces the fade-in, just before the overlay is disabled.
		fade?.Kill();
		fade = DOTween.To(() => overlay.opacity, x => overlay.opacity = x, 0, 0.01f);
		overlay.enabled = false;
	}
}
