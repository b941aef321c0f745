/*
 * Steps one overlay's opacity by 0.05 from the settings menu, clamped between 0.3 and 1. On the
 * first enable, the opacity is seeded once from the default opacity setting.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class WindowSettingsManager : MonoBehaviour
{
    [SerializeField] public Unity_Overlay ol = null;
    [SerializeField] Text AlphaValue = null;
    [SerializeField] public GameObject SettingsMenu = null;
    bool InitializedWindowWithDefaults = false;

    private void OnEnable()
    {
        if (!InitializedWindowWithDefaults)
        {
            Init();
            InitializedWindowWithDefaults = true;
        }
    }

    public void Subtract5FromAlpha()
    {
        ol.opacity -= 0.05f;
        if (ol.opacity <= 0.3f)
        {
            ol.opacity = 0.3f;
        }
        // Keeps UntouchedOpacity equal to the adjusted value, so the two fields agree after each
        // step.
        ol.UntouchedOpacity = ol.opacity;
    }
    public void Add5ToAlpha()
    {
        ol.opacity += 0.05f;
        if (ol.opacity >= 1f)
        {
            ol.opacity = 1f;
        }
        ol.UntouchedOpacity = ol.opacity;
    }

    private void Init()
    {
        ol.opacity = XSettingsManager.Instance.Settings.OverlayDefaultOpacity;
    }


}
