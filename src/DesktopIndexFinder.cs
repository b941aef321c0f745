/*
 * Logs each desktop the capture library knows about. On Start it subscribes to desktop added and
 * removed events, then passes every desktop already in UwcManager.windows to the same add handler.
 * The add handler logs the desktop's title and texture x offset, and the remove handler does
 * nothing. Both listeners are detached in OnDestroy.
 */
using UnityEngine;
using uWindowCapture;

public class DesktopIndexFinder : MonoBehaviour
{
    public UwcWindowTextureManager windowTextureManager;
    [SerializeField]
    private UwcWindowTexture WindowAPI;

    private void Update()
    {
    }

    void Start()
    {
        if (windowTextureManager == null)
            windowTextureManager = FindObjectOfType<UwcWindowTextureManager>();


        UwcManager.onDesktopAdded.AddListener(OnAddMonitor);
        UwcManager.onDesktopRemoved.AddListener(OnRemovedMonitor);
        // Desktops already listed are handled here the same way as ones added later.
        foreach (var pair in UwcManager.windows)
        {
            if (pair.Value.isDesktop)
                OnAddMonitor(pair.Value);
        }

    }

    void OnDestroy()
    {
        UwcManager.onDesktopAdded.RemoveListener(OnAddMonitor);
        UwcManager.onDesktopRemoved.RemoveListener(OnRemovedMonitor);
    }

    private void OnAddMonitor(UwcWindow window)
    {
        Debug.Log($"{window.title} {window.textureOffsetX}");
    }

    private void OnRemovedMonitor(UwcWindow window)
    {

    }
}
