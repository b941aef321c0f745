/*
 * Component linking an overlay part to its top-level object.
 */
using UnityEngine;

public class OverlayIdentifier : MonoBehaviour
{
    public GameObject OverlayTopLevelObject;
}
