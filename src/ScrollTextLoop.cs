/*
 * Scrolls a ScrollRect horizontally back and forth. Update starts a sine-eased tween toward
 * whichever end is farther from the current position. When the tween completes, Wait snaps the
 * scroll position to that end, pauses for WaitTime and then clears IsWaiting. IsWaiting is the
 * flag shared by Update, the tween callbacks and Wait, and it keeps a second tween from starting
 * while one is running or pausing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using XSOverlay;

public class ScrollTextLoop : MonoBehaviour
{
    [SerializeField] private ScrollRect _ScrollRect;
    [SerializeField] private float ScrollTime = 1f;
    [SerializeField] private float WaitTime = 1f;
    private bool IsWaiting;
    private Tween ScrollTween;

    void Update()
    {
        if(_ScrollRect != null && _ScrollRect.gameObject.activeSelf)
        {
            // Both checks run in the same frame, but the first one sets IsWaiting, so at most one
            // tween starts per frame.
            if(_ScrollRect.horizontalNormalizedPosition < 0.5 && !IsWaiting)
        {
            IsWaiting = true;
            ScrollTween = DOTween.To(() => _ScrollRect.horizontalNormalizedPosition, x => _ScrollRect.horizontalNormalizedPosition = x, 1f, GetNormalizedScrollTime())
            .SetEase(Ease.InOutSine)
            .OnComplete(() => { if (gameObject.activeSelf) StartCoroutine(Wait(1)); });
        }
        if (_ScrollRect.horizontalNormalizedPosition > 0.5 && !IsWaiting)
        {
            IsWaiting = true;
            ScrollTween = DOTween.To(() => _ScrollRect.horizontalNormalizedPosition, x => _ScrollRect.horizontalNormalizedPosition = x, 0f, GetNormalizedScrollTime())
            .SetEase(Ease.InOutSine)
            .OnComplete(() => { if (gameObject.activeSelf) StartCoroutine(Wait(0)); });  
        }    
        }
    }

    void OnDisable()
    {
        // A tween or pause cut short by disabling would leave IsWaiting set for good; scrolling
        // starts again from where it stopped once the object is enabled.
        ScrollTween?.Kill();
        StopAllCoroutines();
        IsWaiting = false;
    }

    /// <summary>
    /// Scales the duration by how many viewport widths the content spans. For example, content 300
    /// wide in a viewport 100 wide with ScrollTime 1 gives 3 seconds.
    /// </summary>
    private float GetNormalizedScrollTime()
    {
        float widthRatio = _ScrollRect.content.rect.width / _ScrollRect.viewport.rect.width;
        return ScrollTime * widthRatio;
    }

    private IEnumerator Wait(int value)
    {
        // The int argument (0 or 1) is written straight to the normalized position, pinning the
        // scroll exactly at the end it just reached.
        _ScrollRect.horizontalNormalizedPosition = value;
        yield return new WaitForSeconds(WaitTime);
        IsWaiting = false;
        yield return null;
    }
} 
