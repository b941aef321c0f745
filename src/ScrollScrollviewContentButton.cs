/*
 * Steps a Scrollbar value by Step, clamped to 0–1, and disables this button once that end is
 * reached while re-enabling the opposite button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollScrollviewContentButton : MonoBehaviour
{
    public float Step = .1f;

    public Scrollbar Target;
    public Button TheOtherButton;

    public void Increment()
    {
        Target.value = Mathf.Clamp(Target.value + Step, 0f, 1f);
        // For example, with Step 0.1 and value 0.95 the clamp gives 1, so this button becomes
        // non-interactive.
        GetComponent<Button>().interactable = Target.value == 1f ? false : true;
        TheOtherButton.interactable = true;
    }

    public void Decrement()
    {
        Target.value = Mathf.Clamp(Target.value - Step, 0f, 1f);
        GetComponent<Button>().interactable = Target.value == 0f ? false : true;
        TheOtherButton.interactable = true;
    }
}
