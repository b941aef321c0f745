/*
 * Each frame, turns overrideSorting back off on this object's Canvas if anything has turned it on.
 */
using UnityEngine;

public class DropdownDisableCanvasSortingOverride : MonoBehaviour
{
    private Canvas canvas;

    private void OnEnable()
    {
        canvas = this.GetComponent<Canvas>();
    }
    void Update()
    {
        if (canvas != null && canvas.overrideSorting == true)
        {
            canvas.overrideSorting = false;
        }
    }
}
