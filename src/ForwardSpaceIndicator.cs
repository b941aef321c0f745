/*
 * Each frame, puts this object on the floor plane (y = 0) directly below WindowSpace. The object
 * lies flat (x rotation 90) and turns only with WindowSpace's yaw, so the window's pitch and roll
 * are ignored.
 */
using UnityEngine;

public class ForwardSpaceIndicator : MonoBehaviour
{
    [SerializeField] private GameObject WindowSpace;

    private Vector3 NewPosition = Vector3.zero;
    private Vector3 NewRotationEuler = Vector3.zero;
    private Quaternion NewRotation = Quaternion.identity;

    void Update()
    {
        NewPosition.x = WindowSpace.transform.position.x;
        NewPosition.y = 0;
        NewPosition.z = WindowSpace.transform.position.z;

        NewRotationEuler.x = 90;
        NewRotationEuler.y = WindowSpace.transform.rotation.eulerAngles.y;
        NewRotationEuler.z = 0;

        // For example, a window at (1, 1.5, 2) with yaw 30 gives position (1, 0, 2) and rotation
        // (90, 30, 0).
        NewRotation = Quaternion.Euler(NewRotationEuler);

        gameObject.transform.position = NewPosition;
        gameObject.transform.rotation = NewRotation;
    }
}
