/*
 * Event system that makes itself EventSystem.current only while its own Update runs, then restores
 * the previous current system.
 */
using UnityEngine.EventSystems;

public class XEventSystem : EventSystem
{
    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void Update()
    {
        var lastEventSystem = current;
        current = this;
        // The base Update processes input only while this system is current, so several systems
        // can each process input in the same frame.
        base.Update();
        current = lastEventSystem;
    }
}
