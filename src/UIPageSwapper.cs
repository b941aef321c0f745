using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using XSOverlay;

/// <summary>
/// Swaps between PageMarker children. The current page moves to CardStart, then the new page snaps
/// to CardStart and moves to CardTarget.
/// </summary>
public class UIPageSwapper : MonoBehaviour
{

    #region Members
    //Page holder.
    public GameObject UIPageHolder;

    //Array of the pages, generated during runtime.
    private PageMarker[] Pages;

    //Animation targets.
    [SerializeField]
    private GameObject CardTarget;
    [SerializeField]
    private GameObject CardStart;

    //Number of pages available
    private int NumberOfPages;
    [SerializeField]
    private int CurrentPage;

    //Ensures that multiple inputs doesn't break the page swap.
    private bool PageIsSwapping;
    private float Speed = 0.25f;

    public GameObject CheckLeftC;
    public GameObject CheckRightC;
    public GameObject CheckMiddleC;
    #endregion


    #region Unity events
    private void OnEnable()
    {
        //Generate array of the pages.
        UIPageHolder = gameObject;
        // Includes inactive pages, so hidden pages are counted. Order follows the hierarchy.
        Pages = UIPageHolder.GetComponentsInChildren<PageMarker>(true);
        NumberOfPages = Pages.Length;
        XSTools.log($"Number of pages {NumberOfPages}");
        // Every enable rescans the pages and returns to page 0.
        ResetToDefaultState();
    }
    #endregion

    #region Public functions

    ///<summary> Swaps to the next available page when reaching the end of the array, it will roll back to the beginning.</summary>
    public void SwapToNextPage()
        {
        // Input is ignored while a swap runs. The flag is set by AnimatePageOut and cleared after
        // AnimatePageIn's two waits, 0.5 s at Speed 0.25.
        if (!PageIsSwapping)
        {
            StartCoroutine(AnimatePageOut(CurrentPage));
            AdvanceCurrentPage();
            StartCoroutine(AnimatePageIn(CurrentPage));
        }
    }

    ///<summary> Swaps to the next page based on the index.</summary>
    public void SwapToPageIndex(int index)
    {
        // index must be within 0 to NumberOfPages-1. CurrentPage changes even while a swap is
        // running, and that swap's SetActivePage reads it; the page shown before moves out.
        int previousPage = CurrentPage;
        CurrentPage = index;

        if (!PageIsSwapping)
        {
            StartCoroutine(AnimatePageOut(previousPage));
            StartCoroutine(AnimatePageIn(CurrentPage));
        }

    }
    #endregion

    #region Private methods

    ///<summary>Disables/Enables all pages.</summary>
    private void SetActivePage()
    {
        XSTools.log($"Swapping page to {CurrentPage}");
        for (int i = 0; i < NumberOfPages; i++)
        {
            if (i != CurrentPage)
                Pages[i].gameObject.SetActive(false);
            else
                Pages[i].gameObject.SetActive(true);
        }
    }

    public void ResetToDefaultState()
    {
        // The old page is animated out before the index resets to 0.
        StartCoroutine(AnimatePageOut(CurrentPage));
        CurrentPage = 0;
        StartCoroutine(AnimatePageIn(CurrentPage));
    }

    ///<summary>Swaps current page index by 1.</summary>
    private void AdvanceCurrentPage()
    {
        CurrentPage++;
        if (CurrentPage >= NumberOfPages)
        {
            CurrentPage = 0;
        }
    }

    private IEnumerator AnimatePageOut(int index)
    {
        PageIsSwapping = true;
        Pages[index].transform.DOMove(CardStart.transform.position, Speed).SetEase(Ease.InBack);
        yield return null;
    }

    private IEnumerator AnimatePageIn(int index)
    {
        // Waits out the exit move before switching the active page.
        yield return new WaitForSeconds(Speed);
        SetActivePage();
        Pages[index].transform.position = CardStart.transform.position;
        Pages[index].transform.DOMove(CardTarget.transform.position, Speed).SetEase(Ease.OutBack);

        yield return new WaitForSeconds(Speed);
        PageIsSwapping = false;
    }
    #endregion

}
