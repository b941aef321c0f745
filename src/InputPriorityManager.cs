/*
 * Tracks which raycasters are over an overlay and reports through TakeInputPriorityControl whether
 * at least one is.
 */
using System.Collections.Generic;
using Lachee.Discord;
using UnityEngine;
using UnityEngine.Events;
using XSOverlay;

public class InputPriorityManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one others reach.
    /// </summary>
    public static InputPriorityManager Instance;

    //Public Stuff
    public List<Raycaster> Raycasters = new List<Raycaster>();

    public static event System.Action<bool> TakeInputPriorityControl;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        XSOEventSystem.OnSwitchHoveringOverlay += OnSwitchHoveringOverlay;
    }

    private void OnSwitchHoveringOverlay(Raycaster raycaster, Unity_Overlay overlay)
    {
        // A non-null overlay means the raycaster now hovers one, and null means it left; the
        // Contains checks keep each raycaster listed at most once.
        if(overlay != null) {
            if (!Raycasters.Contains(raycaster))
            {
                Raycasters.Add(raycaster);
            }
        }else
        {
            if(Raycasters.Contains(raycaster))
            {
                Raycasters.Remove(raycaster);
            }
        }

        // Raised on every switch, even when the count stays the same.
        TakeInputPriorityControl?.Invoke(Raycasters.Count > 0);
    }

    public bool IsBlockingInputs()
    {
        return Raycasters.Count > 0;
    }
}
