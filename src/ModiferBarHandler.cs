/*
 * Keeps a window's modifier bar in step with four flags on the toolbar's parent overlay: vision
 * clipping, pinning, input lock and window interaction lock. Button events flip those flags and
 * mark the overlay as animating. Each Update then shows or hides the matching icon objects and
 * counts how many are active. It fades the bar background when that count reaches or leaves zero,
 * and eases the bar width toward a size that fits the icons. Start must run before Update, since
 * it fills the icon list and fetches the background group and toolbar handler.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using XSOverlay;
/// <summary>
/// Handles a window's modifer bar that converys what features are currently activated.
/// </summary>
public class ModiferBarHandler : MonoBehaviour
{
    /// <summary>
    /// A collection of possible modifiers.
    /// </summary>
    List<GameObject> Modifiers = new List<GameObject>();

    /// <summary>
    /// How wide the modifier image is. Used to calculate how wide the UI needs to be to accomidate all active modifiers.
    /// </summary>
    int ModifierImageWidth = 70;

    /// <summary>
    /// Reference to the window this mod bar is operating on.
    /// </summary>
    [SerializeField] Unity_Overlay Overlay;
    public GameObject VisionMod;
    public GameObject PinMod;
    public GameObject LockedInputMod;
    public GameObject WindowLockMod;

    [SerializeField] RectTransform ModifierBar;
    CanvasGroup ModBarBackground;

    /// <summary>
    /// Toolbar handler to gather which window anchoring bars have been pressed.
    /// </summary>
    MoveWindowToolbars ToolbarHandler;

    /// <summary>
    /// Count of active icons, recomputed from scratch every Update.
    /// </summary>
    public int ActiveModifiers;

    int tempActiveNumber;

    /// <summary>
    /// Records which way the background last faded, so each fade tween starts only once per
    /// crossing of zero. Because it starts false, a bar with no active icons fades out on its first
    /// frame.
    /// </summary>
    bool IsFaded;

    private void OnEnable()
    {
        SubscribeToEvents();
    }

    private void OnDisable()
    {
        UnsubscribeToEvents();
    }

    private void SubscribeToEvents()
    {
        // These events are reached through the type, so every enabled bar receives each click and
        // toggles its own parent overlay's flag.
        WindowModifierButtons.AutoHideWindow += OnAutoHide;
        WindowModifierButtons.LockWindow += OnLock;
        WindowModifierButtons.MouseBlockWindow += OnMouseBlock;
        WindowModifierButtons.PinWindow += OnPin;
    }

    private void UnsubscribeToEvents()
    {
        WindowModifierButtons.AutoHideWindow -= OnAutoHide;
        WindowModifierButtons.LockWindow -= OnLock;
        WindowModifierButtons.MouseBlockWindow -= OnMouseBlock;
        WindowModifierButtons.PinWindow -= OnPin;
    }

    private void OnAutoHide()
    {
        ToolbarHandler.ParentOverlay.IsVisionClipping = !ToolbarHandler.ParentOverlay.IsVisionClipping;
        // In this class, IsAnimating is cleared only by the fade tweens, which run only when the
        // active count crosses zero.
        Overlay.IsAnimating = true;
    }

    private void OnLock()
    {
        ToolbarHandler.ParentOverlay.IsWindowInteractionLocked = !ToolbarHandler.ParentOverlay.IsWindowInteractionLocked;
        Overlay.IsAnimating = true;
    }

    private void OnMouseBlock()
    {
        ToolbarHandler.ParentOverlay.IsLocked = !ToolbarHandler.ParentOverlay.IsLocked;
        Overlay.IsAnimating = true;
    }

    private void OnPin()
    {
        ToolbarHandler.ParentOverlay.isPinned = !ToolbarHandler.ParentOverlay.isPinned;
        Overlay.IsAnimating = true;
    }

    void Start()
    {
        Modifiers.Add(VisionMod);
        Modifiers.Add(PinMod);
        Modifiers.Add(LockedInputMod);
        Modifiers.Add(WindowLockMod);
        ModBarBackground = ModifierBar.GetComponent<CanvasGroup>();
        ToolbarHandler = GetComponent<MoveWindowToolbars>();
    }

    void Update()
    {


        HandleModifiersEnabledState();

        tempActiveNumber = 0;

        foreach (GameObject item in Modifiers)
        {
            if (item.activeSelf)
            {
                tempActiveNumber += 1;
            }
        }

        ActiveModifiers = tempActiveNumber;

        //turn background on or off based on number of active modifiers.
        if (ActiveModifiers == 0 && !IsFaded)
        {
            IsFaded = true;
            DOTween.To(() => ModBarBackground.alpha, x => ModBarBackground.alpha = x, 0, 0.3f).OnComplete(() =>
            {
                Overlay.IsAnimating = false;
            });


        }
        if (ActiveModifiers != 0 && IsFaded)
        {
            IsFaded = false;
            DOTween.To(() => ModBarBackground.alpha, x => ModBarBackground.alpha = x, 1, 0.3f).OnComplete(() =>
            {
                Overlay.IsAnimating = false;
            });
        }



        Vector2 barSize = ModifierBar.sizeDelta;
        // Each icon takes its width plus a 10 unit gap, with 40 as the floor: three icons give
        // 3*70 + 3*10 = 240, and none gives 40.
        barSize.x = Mathf.Max(((ModifierImageWidth * ActiveModifiers) + (10 * ActiveModifiers)), 40);
        // Lerping by ten times the frame time moves the width part of the way each frame, easing
        // it toward the target instead of snapping.
        ModifierBar.sizeDelta = Vector2.Lerp(ModifierBar.sizeDelta, barSize, Time.deltaTime * 10);
    }

    private void HandleModifiersEnabledState()
    {
        if (ToolbarHandler.ParentOverlay != null)
        {
            if (ToolbarHandler.ParentOverlay.isPinned)
            {
                PinMod.SetActive(true);
            }
            else
            {
                PinMod.SetActive(false);
            }

            if (ToolbarHandler.ParentOverlay.IsLocked)
            {
                LockedInputMod.SetActive(true);
            }
            else
            {
                LockedInputMod.SetActive(false);
            }

            if (ToolbarHandler.ParentOverlay.IsVisionClipping)
            {
                VisionMod.SetActive(true);
            }
            else
            {
                VisionMod.SetActive(false);
            }
            if (ToolbarHandler.ParentOverlay.IsWindowInteractionLocked)
            {
                WindowLockMod.SetActive(true);
            }
            else
            {
                WindowLockMod.SetActive(false);
            }
        }
        else
        {
            // With no parent overlay there are no flags to mirror, so every icon is hidden and the
            // count drops to zero.
            foreach (GameObject mod in Modifiers)
            {
                if (mod.activeSelf)
                {
                    mod.SetActive(false);
                }
            }
        }
    }
}
