/*
 * At Start it makes the sibling Slider step through whole numbers up to Steps. UI_AnimatedSlider
 * reads ShowIncrementsInNormalizedPerecentage to display value divided by maxValue instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SteppedSlider : MonoBehaviour
{
    [SerializeField]
    private int Steps = 10;

    public bool ShowIncrementsInNormalizedPerecentage = true;

    void Start()
    {
        Slider slider = GetComponent<Slider>();
        slider.maxValue = Steps;
        slider.wholeNumbers = true;
    }
}
