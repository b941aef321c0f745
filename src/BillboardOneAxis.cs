/*
 * Turns this object every frame so its forward axis points away from Target, within the world YZ
 * plane.
 */
using UnityEngine;

public class BillboardOneAxis : MonoBehaviour
{
    [SerializeField]
    private Transform Target;

    void Update()
    {
        Vector3 PointAtAxis = (Target.position - transform.position);
        PointAtAxis.x = 0;

        transform.rotation = Quaternion.LookRotation(-PointAtAxis);
    }
}
