using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using XSOverlay;

/// <summary>
/// Marker component; TabGroup finds its tabs by this type.
/// </summary>
public class TabButton : MonoBehaviour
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
