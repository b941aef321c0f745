/*
 * Drives a group of tabbed pages. On the first enable every page under TabPageHolder is activated
 * and page 0 is selected. Each later change fades and slides the other pages to
 * InactivePagePosition. After a TransitionTime delay, the chosen page is enabled, slid to
 * ActivePagePosition and faded in. When an Overlay_Manager exists, each change also shows the
 * window settings root, or closes it when the same tab is picked again. Overlay.IsAnimating is set
 * while a page animates in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using XSOverlay;

public class TabGroup : MonoBehaviour
{
    [SerializeField] private string TabGroupName;
    [SerializeField] private Unity_Overlay Overlay;

    [SerializeField] private GameObject TabPageHolder;

    [SerializeField] private RectTransform SelectedTabBackground;

    private List<TabPage> Pages;
    private List<TabButton> Tabs;

    [SerializeField] private RectTransform InactivePagePosition, ActivePagePosition;

    public int ActiveTab;

    bool Initialized;

    [SerializeField] private bool ToggleTabs;

    [SerializeField] private float TransitionTime = .1f;

    private void Awake()
    {
        Tabs = new List<TabButton>();
        Pages = new List<TabPage>();
    }

    private void OnEnable()
    {
        InitializeTabGroup();
    }
    
    private void InitializeTabGroup()
    {
        // Tabs and pages, inactive ones included, are collected again on every enable, so children
        // added since the last enable are picked up.
        TabButton[] tabList = transform.GetComponentsInChildren<TabButton>(true);
        Tabs = tabList.ToList();

        TabPage[] pages = TabPageHolder.GetComponentsInChildren<TabPage>(true);
        Pages = pages.ToList();

        if (!Initialized)
        {
            // Pages are activated once, before the first change, because ChangeActiveTab disables
            // and moves only pages that are already active.
            foreach(TabPage page in pages)
            {
                page.gameObject.SetActive(true);
            }
            ChangeActiveTab(TabGroupName, 0);
            Initialized = true;
        }
    }

    void ChangeActiveTab(string groupName, int PageIndex)
    {
        // A call naming another group does nothing.
        if (groupName != TabGroupName)
            return;

        DetermineOpenTabs(PageIndex);

        for(int i = 0; i < Pages.Count; i++)
        {
            CanvasGroup pageGroup = Pages[i].GetComponent<CanvasGroup>();

            if (i == PageIndex)
            {
                ActiveTab = PageIndex;

                // Tabs[i] is indexed by page index, so the tab buttons must follow the same order
                // as the pages and cover every page index used.
                if (SelectedTabBackground != null)
                    SelectedTabBackground.DOAnchorPos(Tabs[i].GetComponent<RectTransform>().anchoredPosition, TransitionTime * 1.5f).SetEase(Ease.OutExpo);

                StartCoroutine(AnimateInActiveTab(pageGroup));
            }

            else
            {
                // Every unselected page fades to alpha 0, but only active ones also lose input and
                // slide away. With ToggleTabs, a page disabled here is skipped on later changes.
                DOTween.To(() => pageGroup.alpha, x => pageGroup.alpha = x, 0f, TransitionTime);
                int PageHierarchyIndex = Pages[i].transform.GetSiblingIndex();
                if (Pages[i].gameObject.activeSelf)
                {
                    EnableOrDisableCanvasGroup(pageGroup, false);               
                    Pages[i].GetComponent<RectTransform>().DOAnchorPos(InactivePagePosition.anchoredPosition, TransitionTime).SetEase(Ease.OutBack);
                }
            }
        }
    }

    private void DetermineOpenTabs(int index)
    {
        if (Overlay_Manager.Instance)
        {
            var RootObject = Overlay_Manager.Instance.WindowSettingsConfigurerRootObject;
            // ActiveTab still holds the previous tab here, because ChangeActiveTab updates it only
            // after this call.
            bool isSameTab = ActiveTab == index;
            bool IsAlreadyOpen = Overlay_Manager.Instance.WindowSettingsConfigurerRootObject.activeSelf;

            if (!RootObject.activeSelf)
            {
                RootObject.SetActive(true);
            }

            // if windows settings are open and pressing on the same tab again disable it
            else if(RootObject.activeSelf && isSameTab)
            {
                RootObject.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable();
            }
        }
    }

    IEnumerator AnimateInActiveTab(CanvasGroup group)
    {
        Overlay.IsAnimating = true;
        // The delay lets outgoing pages fade for TransitionTime before the new page appears.
        yield return new WaitForSeconds(TransitionTime);

        // A second tab change during the delay leaves that page to its own call.
        if (group != Pages[ActiveTab].GetComponent<CanvasGroup>())
            yield break;

        EnableOrDisableCanvasGroup(group, true);
        Pages[ActiveTab].GetComponent<RectTransform>().DOAnchorPos(ActivePagePosition.anchoredPosition, TransitionTime).SetEase(Ease.OutBack);
        DOTween.To(() => group.alpha, x => group.alpha = x, 1f, TransitionTime)
            .SetEase(Ease.OutBack)
            .OnComplete(() => {
                Overlay.IsAnimating = false;
                // The OutBack ease overshoots before it settles, so the final alpha is set to
                // exactly 1.
                group.alpha = 1;
            });  
        yield return null;
    }

    void EnableOrDisableCanvasGroup(CanvasGroup Group, bool Enabled)
    {
        // Without ToggleTabs the page object stays active and only stops taking raycasts and
        // input. With it, the whole object is switched on or off.
        if (!ToggleTabs)
        {
            Group.blocksRaycasts = Enabled;
            Group.interactable = Enabled;
        }
        else
        {
            Group.gameObject.SetActive(Enabled);
        }
    }

    void DisableWindowSettings()
    {
        // Closes the settings root through the same call used by the same-tab branch of
        // DetermineOpenTabs.
        Overlay_Manager.Instance.WindowSettingsConfigurerRootObject.GetComponent<OVR_SpawnDespawnOverlay>().SetOnDisable();
    }

}
