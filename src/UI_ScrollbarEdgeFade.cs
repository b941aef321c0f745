/*
 * Shows or hides the top and bottom fade images each frame according to the scrollbar value.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ScrollbarEdgeFade : MonoBehaviour
{
    [SerializeField]
    private Scrollbar _Scrollbar;

    [SerializeField]
    private Image TopFade;
    [SerializeField]
    private Image BottomFade;

    void Start()
    {
        if(_Scrollbar == null)
        {
            _Scrollbar = GetComponent<Scrollbar>();
        }
    }

    void Update()
    {
        // A value within 0.01 of 0, or an inactive scrollbar, shows only the bottom fade. A value
        // of 0.99 or more shows only the top fade, and anything between shows both.
        if (_Scrollbar.value <= 0.01f || !_Scrollbar.gameObject.activeSelf)
        {
            TopFade.gameObject.SetActive(false);
            BottomFade.gameObject.SetActive(true);
        }
        else if (_Scrollbar.value >= 0.99)
        {
            TopFade.gameObject.SetActive(true);
            BottomFade.gameObject.SetActive(false);
        }
        else
        {
            TopFade.gameObject.SetActive(true);
            BottomFade.gameObject.SetActive(true);
        }
    }
}
