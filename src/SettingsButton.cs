/*
 * Wires a button that opens the window settings panel on a given tab. When the panel is hidden it
 * is shown. When the panel is open and this tab is already active, the click closes it instead. In
 * every case the tab group's active index is then set to this button's tab.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class SettingsButton : MonoBehaviour
{
    [SerializeField] private MoveWindowToolbars toolbarTracker;
    [SerializeField] private Unity_Overlay overlay;

    [SerializeField] private ActiveSettings _TabGroup;
    [SerializeField] private int ThisTabIndex;

    private void OnEnable()
    {
        // The listener is added in OnEnable and removed in OnDisable, so re-enabling never stacks
        // duplicate handlers.
        GetComponent<Button>().onClick.AddListener(EnableSettingsPanelForThisWindow);
    }

    private void OnDisable()
    {
        GetComponent<Button>().onClick.RemoveListener(EnableSettingsPanelForThisWindow);
    }

    void EnableSettingsPanelForThisWindow()
    {
        overlay = toolbarTracker.ParentOverlay;
        var RootObject = Overlay_Manager.Instance.WindowSettingsConfigurerRootObject;
        // This compares against the tab index from before this click, because the new index is
        // written only at the end.
        bool IsTabTheSame = _TabGroup.ActiveTabIndex == ThisTabIndex;

        if (!RootObject.activeSelf)
        {
            RootObject.SetActive(true);
        }

        else if (RootObject.activeSelf && IsTabTheSame)
        {
            RootObject.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable();
        }

        _TabGroup.ActiveTabIndex = ThisTabIndex;
    }
}
