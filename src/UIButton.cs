/*
 * Binds a button click to an Overlay_Manager action chosen by ButtonType: toggling edit mode or
 * creating an overlay window. None binds nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class UIButton : MonoBehaviour
{
    public enum BType {None, EditModeToggle, CreateWindow}

    [SerializeField]
    BType ButtonType = BType.None;

    Button ThisButton;

    void Awake()
    {
        ThisButton = GetComponent<Button>();
    }

    /// <summary>
    /// Each enable adds the listener and each disable removes the same one through a matching
    /// switch, so toggling the object never stacks duplicate handlers.
    /// </summary>
    void OnEnable()
    {
        switch (ButtonType)
        {
            case BType.EditModeToggle:
                ThisButton.onClick.AddListener(ToggleEdit);
                break;
            case BType.CreateWindow:
                ThisButton.onClick.AddListener(CreateWindow);
                break;
        }
    }

    void OnDisable()
    {
        switch (ButtonType)
        {
            case BType.EditModeToggle:
                ThisButton.onClick.RemoveListener(ToggleEdit);
                break;
            case BType.CreateWindow:
                ThisButton.onClick.RemoveListener(CreateWindow);
                break;
        }
    }

    void ToggleEdit()
    {
        Overlay_Manager.Instance.ToggleEditMode();
    }

    void CreateWindow()
    {
        Overlay_Manager.Instance.CreateNewOverlayWindow(false); 
    }
}
