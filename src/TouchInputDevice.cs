/*
 * Start, Update and GetTouchPositionOnCanvas all have empty bodies, so nothing runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TouchInputDevice : MonoBehaviour
{
    bool CanSendTouchEvent;
    void Start()
    {
        
    }

    void Update()
    {
        
    }
    
    void GetTouchPositionOnCanvas()
    {
        
    }
}
