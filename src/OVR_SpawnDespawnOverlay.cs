/*
 * Animates an overlay in and out. SetOnEnable fades opacity up and grows width to remembered
 * values, while both disable methods fade opacity to zero and shrink width to half, after which
 * SetOutInactive deactivates the overlay. The shared IsAnimatingIn and IsAnimatingOut flags block
 * repeated animations and decide when live values may be cached. Unity runs OnEnable before Start,
 * so Start performs the first spawn and only later enables animate directly.
 */
using DG.Tweening;
using UnityEngine;
using XSOverlay;

public class OVR_SpawnDespawnOverlay : MonoBehaviour
{
    [SerializeField]
    private Unity_Overlay Overlay;

    [SerializeField]
    private bool DisableOnOverlayInteraction;

    [SerializeField]
    private bool ObeyEditModeEvents = true;

    /// <summary>
    /// Stays true until Start finishes the first spawn. While it is true, caching reads the
    /// untouched values, and capture overlays animate toward layout or default settings instead of
    /// the cache.
    /// </summary>
    public bool FirstSpawn = true;
    [SerializeField]
    private float CachedWidth = 1;
    [SerializeField]
    private float CachedOpacity = 1;

    private bool IsAnimatingOut = false;
    private bool IsAnimatingIn = false;

    DG.Tweening.Tween InScale;
    DG.Tweening.Tween InOpacity;
    DG.Tweening.Tween OutScale;
    DG.Tweening.Tween OutOpacity;

    float TransitionTime = 0.2f;

    [SerializeField]
    private bool Scale = true;
    [SerializeField]
    private bool Opacity = true;

    void Awake()
    {
        Overlay = GetComponentInChildren<Unity_Overlay>();
    }

    private void Start()
    {
        if (FirstSpawn)
        {
            CacheWidthAndOpacity();
            // An overlay restored from a layout starts at its saved opacity and width. Otherwise,
            // with scaling on, it starts at the default scale and, with fading on, fully
            // transparent, so the first SetOnEnable fades it in.
            if (Overlay.LoadedFromLayout)
            {
                Overlay.opacity = Overlay.LayoutOpacity;
                Overlay.widthInMeters = Overlay.LayoutWidthInMeters;
            }
            else
            {
                if (Scale)
                    Overlay.widthInMeters = XSettingsManager.Instance.Settings.OverlayDefaultScale;
                if (Opacity)
                    Overlay.opacity = 0;
            }

            SetOnEnable();
            FirstSpawn = false;
        }
    }


    void OnEnable()
    {
        if (DisableOnOverlayInteraction)
        {
            XSOEventSystem.OnGrabbedInteractedOverlay += SetOnDisable;
        }

        XSOEventSystem.OnToggleLayoutMode += EditEvent;

        if (!FirstSpawn)
        {
            SetOnEnable();
        }
    }

    void OnDisable()
    {
        IsAnimatingIn = false;
        IsAnimatingOut = false;
        XSOEventSystem.OnToggleLayoutMode -= EditEvent;

        if (DisableOnOverlayInteraction)
        {
            XSOEventSystem.OnGrabbedInteractedOverlay -= SetOnDisable;
        }
    }

    void EditEvent(bool enabled)
    {
        if (enabled)
        {
            SetOnEnable();
        }
        else
        {
            SetOnDisable();
        }
    }

    private void SetOnEnable()
    {
        // Pinned overlays are left alone, and a fade-in already running is not restarted.
        if (Overlay.isPinned || IsAnimatingIn)
        {
            return;
        }

        // Clears both flags and stops a running fade-out without its completion callback, so the
        // overlay is not deactivated halfway through coming back.
        KillAllTweens();
        Overlay.IsPaused = false;
        Overlay.gameObject.SetActive(true);

        IsAnimatingIn = true;

        // Opacity is not animated while the overlay is vision clipping.
        if (Opacity && !Overlay.IsVisionClipping)
        {
            if (FirstSpawn && Overlay.IsDesktopOrWindowCapture)
            {
                var opacity = Overlay.LoadedFromLayout ? Overlay.LayoutOpacity : XSettingsManager.Instance.Settings.OverlayDefaultOpacity;
                InOpacity = DOTween.To(() => Overlay.opacity, x => Overlay.opacity = x, opacity, TransitionTime);
            }
            else
            {
                InOpacity = DOTween.To(() => Overlay.opacity, x => Overlay.opacity = x, CachedOpacity, TransitionTime);
            }
        }

        if (Scale)
        {
            if (FirstSpawn && Overlay.IsDesktopOrWindowCapture)
            {
                var scale = Overlay.LoadedFromLayout ? Overlay.LayoutWidthInMeters : XSettingsManager.Instance.Settings.OverlayDefaultScale;
                InScale = DOTween.To(() => Overlay.widthInMeters, x => Overlay.widthInMeters = x, scale, TransitionTime)
                      .SetEase(Ease.OutBack);
            }
            else
            {
                InScale = DOTween.To(() => Overlay.widthInMeters, x => Overlay.widthInMeters = x, CachedWidth, TransitionTime)
                      .SetEase(Ease.OutBack);
            }
        }

        // Either tween finishing clears IsAnimatingIn; the second call finds the flag already
        // false.
        InOpacity?.OnComplete(() =>
        {
            SetInInactive();
        });

        InScale?.OnComplete(() =>
        {
            SetInInactive();
        });
    }

    /// <summary>
    /// Ignored for pinned overlays and when ObeyEditModeEvents is false. SetOnDisable_Global skips
    /// both checks but otherwise does the same work.
    /// </summary>
    public void SetOnDisable()
    {
        if (Overlay.isPinned || !ObeyEditModeEvents)
        {
            return;
        }

        // Width and opacity are cached only when the overlay is at rest, so a half-scaled or
        // partly faded value from an interrupted tween is not restored later.
        if (!IsAnimatingIn && !IsAnimatingOut)
        {
            CacheWidthAndOpacity();
        }

        KillAllTweens();

        if (!IsAnimatingOut)
        {
            IsAnimatingOut = true;
            if (Opacity && !Overlay.IsVisionClipping)
            {
                OutOpacity = DOTween.To(() => Overlay.opacity, x => Overlay.opacity = x, 0, TransitionTime);
            }

            if (Scale)
            {
                // Shrinks to half the current width with a backward overshoot, e.g. 1.0 m goes to
                // 0.5 m over 0.2 s.
                OutScale = DOTween.To(() => Overlay.widthInMeters, x => Overlay.widthInMeters = x, Overlay.widthInMeters * 0.5f, TransitionTime)
                          .SetEase(Ease.InBack);
            }

            OutOpacity?.OnComplete(() =>
            {
                SetOutInactive();
            });

            OutScale?.OnComplete(() =>
            {
                SetOutInactive();
            });

            // When neither tween was created, no OnComplete will fire, so the overlay is
            // deactivated immediately.
            if (!Scale && (!Opacity || Overlay.IsVisionClipping))
            {
                SetOutInactive();
            }
        }
    }

    public void SetOnDisable_Global()
    {
        if (!IsAnimatingIn && !IsAnimatingOut)
        {
            CacheWidthAndOpacity();
        }

        KillAllTweens();

        if (!IsAnimatingOut)
        {
            IsAnimatingOut = true;
            if (Opacity && !Overlay.IsVisionClipping)
            {
                OutOpacity = DOTween.To(() => Overlay.opacity, x => Overlay.opacity = x, 0, TransitionTime);
            }

            if (Scale)
            {
                OutScale = DOTween.To(() => Overlay.widthInMeters, x => Overlay.widthInMeters = x, Overlay.widthInMeters * 0.5f, TransitionTime)
                          .SetEase(Ease.InBack);
            }

            OutOpacity?.OnComplete(() =>
            {
                SetOutInactive();
            });

            OutScale?.OnComplete(() =>
            {
                SetOutInactive();
            });

            if (!Scale && (!Opacity || Overlay.IsVisionClipping))
            {
                SetOutInactive();
            }
        }
    }


    /// <summary>
    /// Only the outgoing tweens are stopped. Kill(false) skips their OnComplete, so SetOutInactive
    /// does not run for them.
    /// </summary>
    private void KillAllTweens()
    {
        IsAnimatingIn = false;
        IsAnimatingOut = false;

        if (OutOpacity != null)
            if (OutOpacity.IsPlaying())
                OutOpacity.Kill(false);

        if (OutScale != null)
            if (OutScale.IsPlaying())
                OutScale.Kill(false);
    }

    /// <summary>
    /// Capture overlays keep this object active and only hide the overlay child. Other overlays
    /// also deactivate this object, which runs OnDisable and drops its event subscriptions. The
    /// activeSelf checks turn the second OnComplete call into a no-op.
    /// </summary>
    void SetOutInactive()
    {
        if (Overlay.IsDesktopOrWindowCapture)
        {
            if (Overlay.gameObject.activeSelf)
            {
                Overlay.IsPaused = true;
                Overlay.gameObject.SetActive(false);
            }
        }
        else
        {
            if (gameObject.activeSelf)
            {
                Overlay.IsPaused = true;
                Overlay.gameObject.SetActive(false);
                gameObject.SetActive(false);
            }
        }

        if (IsAnimatingOut)
        {
            IsAnimatingOut = false;
        }
    }

    void SetInInactive()
    {
        if (IsAnimatingIn)
        {
            IsAnimatingIn = false;
        }
    }

    /// <summary>
    /// Layout values take priority, and the first spawn uses the untouched values. Later calls copy
    /// the live width and opacity only when nothing is animating. A zero opacity is never cached,
    /// so an overlay that was faded out is not restored as invisible.
    /// </summary>
    void CacheWidthAndOpacity()
    {
        if (!Overlay.LoadedFromLayout)
        {
            if (!FirstSpawn)
            {
                if (!IsAnimatingIn && !IsAnimatingOut)
                {
                    CachedWidth = Overlay.widthInMeters;
                    if (Overlay.opacity != 0)
                        CachedOpacity = Overlay.opacity;
                }
            }
            else
            {
                CachedWidth = Overlay.UntouchedWidthInMeters;
                if (Overlay.UntouchedOpacity != 0)
                    CachedOpacity = Overlay.UntouchedOpacity;
            }
        }
        else
        {
            CachedWidth = Overlay.LayoutWidthInMeters;
            CachedOpacity = Overlay.LayoutOpacity;
        }
    }
}
