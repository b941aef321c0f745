/*
 * Applies the HideTooltips setting to a child tooltip, once in Start and again on each
 * UpdateTooltipVisibility event. It starts the tooltip fade-out, then keeps the tooltip overlay
 * active only when tooltips are not hidden.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using XSOverlay;

public class TooltipParent : MonoBehaviour
{
    public Unity_Overlay TooltipOverlay;
    public Tooltip Tooltip;

    void Awake()
    {
        TooltipOverlay = GetComponentInChildren<Unity_Overlay>();
        Tooltip = GetComponentInChildren<Tooltip>();
    }

    void Start()
    {
        XSOEventSystem.UpdateTooltipVisibility += UpdateTooltipVisibility;
        UpdateTooltipVisibility();
    }

    void OnDestroy()
    {
        XSOEventSystem.UpdateTooltipVisibility -= UpdateTooltipVisibility;
    }

    void UpdateTooltipVisibility()
    {
        var hideTooltips = XSettingsManager.Instance.Settings.HideTooltips;
        Tooltip.HideTooltip();
        TooltipOverlay.gameObject.SetActive(!hideTooltips);
    }
}
