using DG.Tweening;
using UnityEngine;
using XSOverlay;
using TMPro;

public class UI_ThemeableText : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
