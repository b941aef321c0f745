/*
 * Animates a slider's value bubble and handle with DOTween and mirrors the slider value as text.
 * ShowSliderValue fades the bubble in, grows the handle to 1.3 times its start scale, fades its
 * shadow to half alpha and tints it with the accent color. HideSliderValue reverses each step and
 * shrinks the bubble to zero at anchor origin. Start records the bubble position and the scales
 * these tweens return to, so it must run before either method is called.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using XSOverlay;

public class UI_AnimatedSlider : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup SliderValueDisplayer;
    private RectTransform SliderValueBubble;

    [SerializeField]
    private Image HandleShadow;

    [SerializeField]
    private TMP_Text SliderValueText;

    [SerializeField]
    private Slider _Slider;

    [SerializeField]
    private UI_ThemedObject HandleTheme;

    [SerializeField]
    private int DecimalCount = 2;

    private GameObject SliderHandle;

    /// <summary>
    /// It starts with an empty delegate so it can be invoked with no subscribers and no null check.
    /// </summary>
    public static event Action EndDragSlider = delegate { };

    private Vector2 StartPos;
    private Vector3 HandleStartScale;
    private Vector3 SliderValueBubbleStartScale;

    private UI_SteppedSlider SteppedSlider;
    private bool IsSteppedSlider;
    private Color CachedHandleColor;

    // Start is called before the first frame update
    void Start()
    {
        SliderValueBubble = SliderValueDisplayer.gameObject.GetComponent<RectTransform>();
        StartPos = SliderValueBubble.anchoredPosition;

        SliderHandle = _Slider.handleRect.gameObject;
        // This replaces any inspector value with the handle's own themed object, whose secondary
        // color is the handle's resting tint.
        HandleTheme = SliderHandle.GetComponent<UI_ThemedObject>();
        HandleStartScale = SliderHandle.transform.localScale;

        SliderValueBubbleStartScale = SliderValueDisplayer.gameObject.transform.localScale;

        SteppedSlider = _Slider.GetComponent<UI_SteppedSlider>();
        if(SteppedSlider != null)
        {
            IsSteppedSlider = true;
        }

        HideSliderValue();
        ChangeTextValue();
    }

    public void ShowSliderValue()
    {
        DOTween.To(() => SliderValueDisplayer.alpha, x => SliderValueDisplayer.alpha = x, 1f, 0.2f);
        HandleShadow.DOFade(0.5f, 0.3f).SetEase(Ease.InOutBack);
        SliderHandle.transform.DOScale(HandleStartScale * 1.3f, 0.3f).SetEase(Ease.InOutBack);
        SliderHandle.GetComponent<Image>().DOColor(XSOverlay.XSettingsManager.Instance.Settings.AccentColor, 0.2f);

        SliderValueBubble.DOScale(SliderValueBubbleStartScale, 0.2f).SetEase(Ease.OutBack);
        SliderValueBubble.DOAnchorPos(StartPos, 0.25f).SetEase(Ease.OutBack);

    }

    public void HideSliderValue()
    {
        DOTween.To(() => SliderValueDisplayer.alpha, x => SliderValueDisplayer.alpha = x, 0f, 0.2f);
        SliderHandle.transform.DOScale(HandleStartScale, 0.3f).SetEase(Ease.InOutBack);
        HandleShadow.DOFade(0f, 0.3f).SetEase(Ease.InOutBack);
        SliderHandle.GetComponent<Image>().DOColor(HandleTheme.ThemeSecondaryColor, 0.2f);

        SliderValueBubble.DOScale(0f, 0.2f);
        SliderValueBubble.DOAnchorPos(Vector2.zero, 0.3f);
    }

    //Callback From Slider
    public void ChangeTextValue()
    {
        var value = _Slider.value;

        if (SteppedSlider != null)
        {
            // With a stepped slider of maxValue 10 at value 3, the text shows 0.3 when normalized
            // display is on and 3 when it is off.
            value = SteppedSlider.ShowIncrementsInNormalizedPerecentage ? _Slider.value / _Slider.maxValue : _Slider.value;
        }

        if(SliderValueText != null)
        {
            // With DecimalCount 2, 0.4567 is shown as 0.46.
            SliderValueText.text = Math.Round(value, DecimalCount).ToString();
        }
        if (HandleShadow != null && SliderHandle != null)
        {
            // The shadow is moved to the handle's world position on every value change so it stays
            // under the handle as it slides.
            HandleShadow.transform.position = SliderHandle.transform.position;
        }
    }

    //Callback From Slider
    public void EndDragEventCallback()
    {
        EndDragSlider();
        // Settings are saved once per finished drag rather than on every value change.
        XSettingsManager.Instance.SaveSettings();
    }
}
