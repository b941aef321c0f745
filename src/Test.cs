/*
 * Adds a window texture component that captures desktop 0. It logs the captured window's size
 * whenever the target window changes and each time that window is resized.
 */
using UnityEngine;
using uWindowCapture;

public class Test : MonoBehaviour
{
    UwcWindowTexture tex;
    void Start()
    {
        tex = gameObject.AddComponent<UwcWindowTexture>();
        tex.desktopIndex = 0;
        tex.type = WindowTextureType.Desktop;
        tex.onWindowChanged.AddListener((w, ow) =>
        {
            Debug.Log("onWindowChanged");
            Debug.Log($"width: {w.width}, height: {w.height}");
            w.onSizeChanged.AddListener(() =>
            {
                Debug.Log($"width: {w.width}, height: {w.height}");
            });
        });
    }
}
