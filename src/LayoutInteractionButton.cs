/*
 * Binds a button's click to LayoutHandler's load, save or reset call, chosen by the serialized
 * ButtonPurpose, and logs each attempt. The listener is added in OnEnable, and every listener on
 * the button is removed in OnDisable, so re-enabling the object does not stack duplicate handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class LayoutInteractionButton : MonoBehaviour
{
    [SerializeField] ButtonType ButtonPurpose;
    Button ThisButton;
    public enum ButtonType
    {
        Load,
        Save,
        Delete,
    }
    private void Awake()
    {
        // Including inactive children finds the button even when its object starts disabled.
        ThisButton = GetComponentInChildren<Button>(true);
    }
    private void OnEnable()
    {
        switch (ButtonPurpose)
        {
            case ButtonType.Save:
                ThisButton.onClick.AddListener(InvokeLayoutSave);
                break;
            case ButtonType.Load:
                ThisButton.onClick.AddListener(InvokeLayoutLoad);
                break;
            case ButtonType.Delete:
                ThisButton.onClick.AddListener(InvokeLayoutDelete);
                break;
            default:
                break;
        }
    }
    private void OnDisable()
    {
        ThisButton.onClick.RemoveAllListeners();
    }
    void InvokeLayoutLoad()
    {
        XSTools.log("Attempting to Load Layout.");
        LayoutHandler.Instance.LoadLayout();
    }

    private void InvokeLayoutDelete()
    {
        XSTools.log("Attempting to Delete Layout.");
        // The Delete purpose is served by ResetLayout.
        LayoutHandler.Instance.ResetLayout();
    }

    private void InvokeLayoutSave()
    {
        XSTools.log("Attempting to Save Layout.");
        LayoutHandler.Instance.SaveLayout();
    }
}
