/*
 * Animates a toggle as either a sliding switch or a radio button. In switch mode the handle slides
 * to the right or left edge of HandleBounds and is tinted with the accent or secondary color. It
 * also runs a shrink-and-restore scale that blocks clicks until it finishes. In radio mode,
 * turning on clears the linked toggles and locks this one, then the dot scales in or out. While
 * enabled, theme color events recolor the handle from the current isOn.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UI_AnimatedToggle : MonoBehaviour
{
    [SerializeField]
    private bool RadioButton;

    [SerializeField] 
    private Toggle _Toggle;

    [SerializeField] 
    private Image HandleImage;
    private Vector3 HandleStartScale;

    [SerializeField]
    private RectTransform Handle;

    [SerializeField]
    private RectTransform HandleBounds;

    [SerializeField]
    private float ToggleTransitionSpeed = 0.1f;

    [SerializeField]
    private UI_ThemedObject PrimaryColor;

    [SpaceAttribute(16)]
    [SerializeField]
    private Toggle[] LinkedToggles;

    // Start is called before the first frame update
    void Start()
    {
        HandleStartScale = HandleImage.gameObject.transform.localScale;
        // The sibling Toggle replaces any inspector value, and PrimaryColor likewise comes from
        // HandleBounds.
        _Toggle = GetComponent<Toggle>();
        PrimaryColor = HandleBounds.GetComponent<UI_ThemedObject>();
        // Calling this here shows the starting isOn state without waiting for a value-changed
        // callback.
        SetToggleVisualState();
    }

    private void OnEnable()
    {
        SubscribeToEvents();
    }

    private void OnDisable()
    {
        UnsubscribeToEvents();
    }

    void SetToggleVisualState()
    {
        if (!RadioButton)
        {
            if (_Toggle != null && HandleBounds != null)
            {
                // With a HandleBounds rect 40 wide and a centered pivot, the handle moves to x 20
                // when on and x -20 when off.
                var targetPos = _Toggle.isOn ? new Vector2(HandleBounds.rect.xMax, 0) : new Vector2(HandleBounds.rect.xMin, 0);
                Color targetColor = _Toggle.isOn ? XSOverlay.XSettingsManager.Instance.Settings.AccentColor : PrimaryColor.ThemeSecondaryColor;
                Handle.DOAnchorPos(targetPos, ToggleTransitionSpeed).SetEase(Ease.InOutExpo);
                HandleImage.DOColor(targetColor, ToggleTransitionSpeed).SetEase(Ease.InOutExpo);

                DoHandleScalingAnim();
            }
        }
        else if (_Toggle != null)
        {
            HandleRadioButtonGroupState();
        }
    }

    private void DoHandleScalingAnim()
    {
        // The two tweens each take half the transition time, 0.05 s each at the default 0.1. The
        // toggle stays non-interactable until the second one completes, so it cannot be clicked
        // again mid-animation.
        _Toggle.interactable = false;
        HandleImage.gameObject.transform.DOScale(HandleStartScale * 0.8f, ToggleTransitionSpeed * 0.5f).SetEase(Ease.InBack).OnComplete(delegate
        {
            HandleImage.gameObject.transform.DOScale(HandleStartScale, ToggleTransitionSpeed * 0.5f).SetEase(Ease.OutBack).OnComplete(delegate
            {
                _Toggle.interactable = true;
            });
        });
    }

    private void HandleRadioButtonGroupState()
    {
        if (_Toggle.isOn)
        {
            for (int x = 0; x < LinkedToggles.Length; x++)
            {
                // The linked toggles are turned off and made clickable while this one is locked.
                // Because of this, an on radio button cannot be unchecked by clicking it again.
                LinkedToggles[x].isOn = false;
                LinkedToggles[x].interactable = true;
            }
            _Toggle.interactable = false;
        }
        HandleRadioButtonToggleVisualState();
    }

    private void HandleRadioButtonToggleVisualState()
    {
        // An off radio dot shrinks to zero with an InBack ease, and an on dot grows back to its
        // start scale with OutBack.
        var targetScale = _Toggle.isOn ? HandleStartScale : Vector3.zero;
        var easeType = _Toggle.isOn ? Ease.OutBack : Ease.InBack;
        Color targetColor = _Toggle.isOn ? XSOverlay.XSettingsManager.Instance.Settings.AccentColor : PrimaryColor.ThemeSecondaryColor;

        HandleImage.DOColor(targetColor, ToggleTransitionSpeed).SetEase(easeType);
        HandleImage.gameObject.transform.DOScale(targetScale, ToggleTransitionSpeed).SetEase(easeType);
    }

    public void SetToggleFromCallback()
    {
        SetToggleVisualState();
    }

    private void UpdateMainColors(Color optionalColor, bool useOptional)
    {
        // Both parameters are ignored, and the color is chosen from isOn alone.
        if (_Toggle.isOn)
        {
            HandleImage.DOColor(XSOverlay.XSettingsManager.Instance.Settings.AccentColor, ToggleTransitionSpeed);
        }
        else
        {
            HandleImage.DOColor(PrimaryColor.ThemeSecondaryColor, ToggleTransitionSpeed);
        }
    }

    private void SubscribeToEvents()
    {
        // Both theme events share one handler, and it is subscribed only while the toggle is
        // enabled.
        XSOverlay.XSettingsManager.UpdateMainColorTheme += UpdateMainColors;
        XSOverlay.XSettingsManager.UpdateAccentColors += UpdateMainColors;
    }

    private void UnsubscribeToEvents()
    {
        XSOverlay.XSettingsManager.UpdateMainColorTheme -= UpdateMainColors;
        XSOverlay.XSettingsManager.UpdateAccentColors -= UpdateMainColors;
    }
}
