/*
 * Drives one tooltip overlay from XSOEventSystem events. Show and hide requests fade its opacity
 * over 0.1 s, a parent event sets which overlay it sticks to, and toggling layout mode hides it.
 * While a parent is set, Update places it at the parent's edge each frame.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using XSOverlay;
using XSOverlay.WebApp;


public class Tooltip : MonoBehaviour
{
    OverlayWebView WebView;
    Unity_Overlay TooltipOverlay;
    Unity_Overlay TooltipParent;
    public float Offset = 0.1f;

    private void Awake()
    {
        TooltipOverlay = GetComponent<Unity_Overlay>();
        WebView = GetComponent<OverlayWebView>();

        // Subscribed in Awake and released only in OnDestroy, so the tooltip keeps reacting while
        // its object is inactive.
        XSOEventSystem.OnShowTooltip += OnChangeTooltipVisibility;
        XSOEventSystem.OnSetTooltipParent += OnSetTooltipParent;
        XSOEventSystem.OnToggleLayoutMode += OnToggleLayoutMode;

        HideTooltip();
    }

    private void Start()
    {
        HideTooltip();
    }

    private void OnDestroy()
    {
        XSOEventSystem.OnShowTooltip -= OnChangeTooltipVisibility;
        XSOEventSystem.OnSetTooltipParent -= OnSetTooltipParent;
        XSOEventSystem.OnToggleLayoutMode -= OnToggleLayoutMode;
    }

    private void Update()
    {
        if (!TooltipParent)
            return;

        WindowMovementManager.MoveToEdgeOfWindowAndInheritRotation(TooltipOverlay, TooltipParent, Offset, 0f, 1);
    }

    void OnToggleLayoutMode(bool isLayoutMode)
    {
        HideTooltip();
    }

    private void OnSetTooltipParent(Unity_Overlay parent)
    {
        TooltipParent = parent;
    }

    public void OnChangeTooltipVisibility(bool show)
    {
        if (show)
        {
            ShowTooltip();
        }
        else
        {
            HideTooltip();
        }
    }

    public void HideTooltip()
    {
        // Hides by fading only; the overlay object stays active.
        DOTween.To(() => TooltipOverlay.opacity, x => TooltipOverlay.opacity = x, 0, 0.1f);
    }

    public void ShowTooltip()
    {
        DOTween.To(() => TooltipOverlay.opacity, x => TooltipOverlay.opacity = x, 1, 0.1f);

        // Showing also sets all three update rates to 15 FPS, and hiding leaves them unchanged.
        TooltipOverlay.UpdateRateFPS = 15;
        TooltipOverlay.InactiveUpdateFPS = 15;
        TooltipOverlay.ActiveUpdateRateFPS = 15;
    }
}
