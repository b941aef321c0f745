using UnityEngine;

/// <summary>
/// Moves this object under Target once, at Start; Target must be assigned.
/// </summary>
public class ReparentToTarget : MonoBehaviour
{
    [SerializeField] private GameObject Target;

    // Start is called before the first frame update
    void Start()
    {
        transform.SetParent(Target.transform);
    }
}
