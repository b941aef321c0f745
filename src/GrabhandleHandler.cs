/*
 * Records the transform a grab handle treats as its original parent, and can draw a cyan wire
 * sphere at its position in the Scene view.
 */
using Lachee.Discord;
using UnityEngine;
using UnityEngine.Events;

public class GrabhandleHandler : MonoBehaviour
{
    [SerializeField] private float DebugViewRadius = 0.03f;
    public Transform OriginalParent;
    [SerializeField] bool ShowDebugView;
    
    void Start()
    {
        // Keeps a parent already set before Start, from the inspector or an earlier SetOrigParent
        // call.
        if (OriginalParent == null)
        {
            SetOrigParent();
        }
    }
    
    public void SetOrigParent()
    {
        OriginalParent = transform.parent;
    }

    public void SetOrigParent(Transform t)
    {
        OriginalParent = t;
    }

    private void OnDrawGizmos()
    {
        if (ShowDebugView)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, DebugViewRadius);
        }
    }
}
