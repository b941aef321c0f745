/*
 * Animates a UI button in two ways: a click plays a short shrink-and-return scale sequence, and
 * while any XR event system has this object selected the rect grows and can swap to a hover
 * sprite. Start caches the rect to animate, a layout group, and the original scale and size.
 * Update polls the event systems every frame. While a size tween runs, Update also forces the
 * layout group to rebuild so neighbouring elements reflow. OnEnable adds the click listener, and
 * OnDisable removes the button's listeners.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class ButtonAnimator : MonoBehaviour
{
	/// <summary>
	/// Stays null when no XInputManager exists at Start, and then Update skips hover handling
	/// entirely.
	/// </summary>
	private XEventSystem[] XEventSystems = null;

	private Vector3 OriginalScale = Vector3.zero;
	/// <summary>
	/// Makes the original scale and size get captured only once, so later Start calls cannot record
	/// an already-animated value as the baseline.
	/// </summary>
	private bool OriginalScaleStored = false;

	private Button button;

	private float shiftSpeed = 0.3f;
	private Sequence Seq;

	public bool AnimateCustomObject = false;
	[SerializeField] private GameObject CustomObjectToAnimate;

	private UI_ThemedObject Theme;
	private Color ActiveColor;

	private Vector2 OriginalRectSizeDelta = Vector2.zero;

	[SerializeField] private bool ShouldGrowOnHover = false;
	[SerializeField] private Ease HoverScaleEase;

	[SerializeField] private float HoverScaleTimme = 0.2f;
	[SerializeField] private float HoverScaleMultiplier = 1.2f;
	[SerializeField] private float HoverScaleMultiplierY = 1.2f;

	/// <summary>
	/// Turns the per-frame hover calls into one-shot transitions: grow runs only while this is
	/// false, and exit runs only while it is true.
	/// </summary>
	public bool HoverAnimTriggered { get; private set; }

	[SerializeField] private bool ShouldAnimateSprites = false;

    [SerializeField] private Sprite DefaultSprite = null;
    [SerializeField] private Sprite HoverSprite = null;
    [SerializeField] private Sprite ClickSprite = null;

    [SerializeField] private float SwapSpriteTime = 0.05f;

    /// <summary>
    /// While set, hover and exit sprite swaps are suppressed so the click sprite stays visible.
    /// </summary>
    private bool IsClicked = false;

	private int FontScaleActive = 55;
	private int FontScaleInactive = 30;

    /// <summary>
    /// True from the start of a hover size tween until that tween's OnComplete callback clears it;
    /// Update rebuilds the layout while it is set.
    /// </summary>
    private bool ForceUpdateLayoutGroup = false;

    private RectTransform Rect = null;
    private UnityEngine.UI.LayoutGroup ParentLayoutGroup = null;
    private RectTransform ParentLayoutGroupRect = null;

    // Start is called before the first frame update
    void Start()
	{
		if (XInputManager.Instance != null)
        {
			XEventSystems = XInputManager.Instance.XEventSystems;
		}

        //This is a dumb thing, but it makes sense since we may be using this script with two different layout groups (one on the top and one on the bottom...)
        //We can't cache this earlier because otherwise we'll just get (0,0) as the size.
        //We don't need to cache OriginalRectSizeDelta to continiously update it if our parent layout group is handling scale of our rect transform.
        //Kinda specific, but works for Tabs.
        Rect = AnimateCustomObject ? CustomObjectToAnimate.GetComponent<RectTransform>() : this.GetComponent<RectTransform>();

        // With a custom object, the layout group is searched on that object and its parents;
        // otherwise only this object's own LayoutGroup is used.
        ParentLayoutGroup = AnimateCustomObject ? CustomObjectToAnimate.GetComponentInParent<UnityEngine.UI.LayoutGroup>() : this.GetComponent<UnityEngine.UI.LayoutGroup>();
        if (ParentLayoutGroup)
        {
            ParentLayoutGroupRect = ParentLayoutGroup.GetComponent<RectTransform>();
        }

        if (OriginalScaleStored == false)
		{
			if (AnimateCustomObject == false)
			{
				OriginalScale = this.transform.localScale;
			}
			else
			{
				OriginalScale = CustomObjectToAnimate.transform.localScale;
			}

			// With no RectTransform, OriginalRectSizeDelta stays zero, and both hover-grow methods
			// return early.
			if (Rect != null)
			{
				OriginalRectSizeDelta = Rect.sizeDelta;
			}
			OriginalScaleStored = true;
		}
    }

    // Update is called once per frame
    void Update()
    {
		if (XEventSystems != null)
        {
			CheckIfActiveHover();
		}
		if (ForceUpdateLayoutGroup && ParentLayoutGroupRect != null)
		{
            // Rebuilding every frame during the tween lets siblings follow the changing size
            // instead of jumping once it ends.
            LayoutRebuilder.ForceRebuildLayoutImmediate(ParentLayoutGroupRect);
        }
    }

	private void CheckIfActiveHover()
	{
		bool IsHoveredOverByPointer = false;

		// Counts as hovered if any event system has this exact GameObject selected, and the search
		// stops at the first match.
		for (int i = 0; i < XEventSystems.Length; i++)
		{
			if (XEventSystems[i].currentSelectedGameObject == this.gameObject)
			{
				IsHoveredOverByPointer = true;
				break;
			}
		}

		if (IsHoveredOverByPointer)
		{
			OnHoverAnimateGrow();
            OnHoverSwapSprite();
            return;
        }

		OnExitHoverGrow();
        OnExitSwapSprite();
    }

	private void OnEnable()
	{
		Theme = this.GetComponent<UI_ThemedObject>();

		button = this.GetComponent<Button>();

		if (button != null)
		{
			if (AnimateCustomObject == false)
			{
				button.onClick.AddListener(OnClickAnimateButton);
			}
			else
			{
				button.onClick.AddListener(OnClickAnimateCustomTransform);
			}
		}

		if (XSettingsManager.Instance != null)
		{
			// Lightens the accent colour by adding 0.5 to r, g and b while leaving alpha
			// unchanged; for example, an accent of (0.2, 0.4, 0.1, 1) gives (0.7, 0.9, 0.6, 1).
			ActiveColor = XSettingsManager.Instance.Settings.AccentColor + new Color(0.5f, 0.5f, 0.5f, 0f);
		}
	}
    private void OnDisable()
    {
		if(button != null)
        {
			// RemoveAllListeners drops every runtime listener on the button, not only the one this
			// component added.
			button.onClick.RemoveAllListeners();
		}
    }

    private void OnClickAnimateButton()
	{
		// Snapping back to OriginalScale first means a click during a running sequence still
		// shrinks from the baseline. For example, a scale of 1 goes to 0.9 over 0.1 s and returns
		// to 1 over 0.05 s.
		this.transform.localScale = OriginalScale;
		Seq = DOTween.Sequence();
		Seq
			.Append(transform.DOScale(transform.localScale * 0.9f, 0.1f))
			.Append(transform.DOScale(OriginalScale, 0.05f))
			.Play()
			.OnComplete(KillSequence);
	}

	private void OnClickAnimateCustomTransform()
	{
		// Same sequence as OnClickAnimateButton, but it is applied to CustomObjectToAnimate and
		// uses its stored original scale.
		CustomObjectToAnimate.transform.localScale = OriginalScale;
		Seq = DOTween.Sequence();
		Seq
			.Append(CustomObjectToAnimate.transform.DOScale(CustomObjectToAnimate.transform.localScale * 0.9f, 0.1f))
			.Append(CustomObjectToAnimate.transform.DOScale(OriginalScale, 0.05f))
			.Play()
			.OnComplete(KillSequence);
	}

	Tween HoverTween;
	public void OnHoverAnimateGrow()
	{
		if (Rect == null)
		{
			return;
		}

		if (HoverAnimTriggered == false && ShouldGrowOnHover)
		{
			if (HoverTween != null && HoverTween.IsPlaying())
			{
				// Kill(false) stops an unfinished exit tween where it is, without completing it.
				HoverTween.Kill(false);
			}

			HoverAnimTriggered = true;
			ForceUpdateLayoutGroup = true;
			// Resetting to the original size first makes the target always original times the
			// multipliers; for example, 100×40 with 1.2 and 1.2 grows to 120×48, even if the exit
			// tween was cut short.
			Rect.sizeDelta = OriginalRectSizeDelta;
			HoverTween = Rect.DOSizeDelta(new Vector2(Rect.sizeDelta.x * HoverScaleMultiplier, Rect.sizeDelta.y * HoverScaleMultiplierY), HoverScaleTimme).SetEase(HoverScaleEase).OnComplete(() => { ForceUpdateLayoutGroup = false; });
        }
	}

	public void OnExitHoverGrow()
	{
        if (Rect == null)
        {
            return;
        }

        if (HoverAnimTriggered && ShouldGrowOnHover)
		{
			if (HoverTween != null && HoverTween.IsPlaying())
			{
				HoverTween.Kill(false);
			}

			HoverAnimTriggered = false;
            ForceUpdateLayoutGroup = true;
            // Shrinks from whatever size the interrupted or finished grow tween left back to the
            // cached original size.
            HoverTween = Rect.DOSizeDelta(OriginalRectSizeDelta, HoverScaleTimme).SetEase(HoverScaleEase).OnComplete(() => { ForceUpdateLayoutGroup = false; });
		}
	}

	private void OnHoverSwapSprite()
	{
        // Reads button.image, so a Button on this object is needed whenever ShouldAnimateSprites
        // is set.
        if (ShouldAnimateSprites && button.image.sprite != HoverSprite && IsClicked == false)
        {
            button.image.sprite = HoverSprite;
        }
    }

    private void OnExitSwapSprite()
    {
        if (ShouldAnimateSprites && button.image.sprite != DefaultSprite && IsClicked == false)
        {
            button.image.sprite = DefaultSprite;
        }
    }

    private void OnClickSwapSprite()
    {
        if (ShouldAnimateSprites)
        {
            if (IsClicked)
            {
                // On a second click while already clicked, starts the delay that clears IsClicked
                // after SwapSpriteTime.
                StartCoroutine(AllowSwapSpriteBackDelay());
            }

            if (button.image.sprite != ClickSprite)
            {  
                button.image.sprite = ClickSprite;
                IsClicked = true;
            }
        }
    }

    private IEnumerator AllowSwapSpriteBackDelay()
    {
        yield return new WaitForSeconds(SwapSpriteTime);
        IsClicked = false;
        yield return null;
    }

    private void KillSequence()
	{
		// Kills the stored sequence with complete set to true, once its OnComplete has fired.
		DOTween.Kill(Seq, true);
	}

}
