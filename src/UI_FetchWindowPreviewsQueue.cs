/*
 * Collects window list buttons raised through AddWindowToTextureQueue while enabled. Each frame it
 * drains them from the end of the list, at most WindowsToUpdatePerFrame per frame, logging each
 * one before removing it.
 */
using System.Collections.Generic;
using UnityEngine;
using XSOverlay;

public class UI_FetchWindowPreviewsQueue : MonoBehaviour
{
    [SerializeField]
    private int WindowsToUpdatePerFrame = 3;
    private List<UI_WindowListButton> WindowQueue;

    private bool UpdateWindowPreviews;
    private int LastFrameIndex;

    private void Awake()
    {
        WindowQueue = new List<UI_WindowListButton>();
    }

    private void OnEnable()
    {
        UI_WindowListButton.AddWindowToTextureQueue += AddWindow;
    }

    private void OnDisable()
    {
        UI_WindowListButton.AddWindowToTextureQueue -= AddWindow;
    }

    void AddWindow(UI_WindowListButton button)
    {
        WindowQueue.Add(button);
    }

    void RemoveWindow(UI_WindowListButton button)
    {
        WindowQueue.Remove(button);
    }

    void Update()
    {
        if (WindowQueue.Count > 0)
        {
            var windowButtonsPerFrame = 0;

            while (WindowQueue.Count > 0)
            {
                var lastIndex = WindowQueue.Count - 1;
                var attempts = 0;

                // The loop body is empty, so attempts ends at 0 if the window already has a
                // texture and at 10 if it is null.
                for (; WindowQueue[lastIndex].window.texture == null && attempts < 10; attempts++)
                {
                }

                XSTools.log($"Capture Thumbnail took {attempts} attempts for {WindowQueue[lastIndex].window.title}");

                RemoveWindow(WindowQueue[lastIndex]);
                windowButtonsPerFrame++;
                // With the default 3 and seven queued buttons, the queue empties over three
                // frames: 3, 3, then 1.
                if (windowButtonsPerFrame >= WindowsToUpdatePerFrame)
                {
                    return;
                }
            }
        }
    }
}
