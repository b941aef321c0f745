/*
 * Draws an editor gizmo at the object's position: a wire sphere plus either one forward ray or
 * three colored axis rays. All axes are flipped while InvertDir is set. That happens on enable for
 * objects that carry a Unity_Overlay, or through SetInvertForward.
 */
using UnityEngine;

public class DrawGizmo : MonoBehaviour
{
    [SerializeField] private Color GizmoColor = Color.white;
    [SerializeField] private float GizmoSize = 0.02f;
    [SerializeField] private bool DrawAllAxes;

    private bool InvertDir;


	private void OnEnable()
	{
		// This only ever sets the flag to true, so a value set earlier through SetInvertForward
		// stays for objects without an overlay.
		if (gameObject.GetComponent<Unity_Overlay>() != null) InvertDir = true;
	}
	public void SetInvertForward(bool invert)
    {
        InvertDir = invert;
    }
		public void OnDrawGizmos()
    {
        Gizmos.color = GizmoColor; // for quick reference in editor
        Gizmos.DrawWireSphere(transform.position, GizmoSize);
        Vector3 fwd = (InvertDir ? -transform.forward : transform.forward);
        Vector3 right = (InvertDir ? -transform.right : transform.right);
        Vector3 up = (InvertDir ? -transform.up : transform.up);
        if(DrawAllAxes)
        {
            Gizmos.color = Color.blue;
            // Each axis ray is six times GizmoSize long, which is 0.12 at the default 0.02; the
            // single forward ray is twice GizmoSize.
            Gizmos.DrawRay(transform.position, fwd * GizmoSize * 6f);
            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, right * GizmoSize * 6f);
            Gizmos.color = Color.green;
            Gizmos.DrawRay(transform.position, up * GizmoSize * 6f);   
            // The color is restored so that later gizmo drawing uses GizmoColor again.
            Gizmos.color = GizmoColor;
        }
        else Gizmos.DrawRay(transform.position, fwd * GizmoSize * 2f);
     
            
    }
}
