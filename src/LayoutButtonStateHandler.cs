/*
 * Wires a button so that clicking it selects layout Index through LayoutHandler. It also recolours
 * the button every frame, so only the button whose Index matches the selected layout looks
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutButtonStateHandler : MonoBehaviour
{
    Button ThisButton;
    [SerializeField] int Index;
    private ColorBlock Colors;
    Color Multiplier = new Color(0.8f, 0.8f, 0.8f, 1);
    UI_ThemedObject ThemeColors;
    private void Awake()
    {
        ThemeColors = GetComponent<UI_ThemedObject>();
        ThisButton = gameObject.GetComponentInChildren<Button>(true);
    }

    private void OnEnable()
    {
        ThisButton.onClick.AddListener(Click);
        DoColors();
    }
    private void OnDisable()
    {
        ThisButton.onClick.RemoveAllListeners();
    }
    private void Click()
    {
        LayoutHandler.Instance.SetSelectedLayout(Index);
    }
    // Update is called once per frame
    void Update()
    {
        DoColors();

    }

    private void DoColors()
    {
        if (LayoutHandler.Instance != null)
        {
            if (LayoutHandler.Instance.SelectedLayout == Index)
            {

                Colors = ThisButton.colors;
                // A selected button darkens its highlighted colour by 0.8 on RGB and keeps alpha,
                // e.g. a highlight of (1, 0.5, 0, 1) becomes (0.8, 0.4, 0, 1); other buttons fall
                // back to the theme's main colour.
                Colors.normalColor = Colors.highlightedColor * Multiplier;
                ThisButton.colors = Colors;
            }
            else
            {
                Colors = ThisButton.colors;
                Colors.normalColor = ThemeColors.ThemeMainColor;
                ThisButton.colors = Colors;
            }
        }
    }
}
