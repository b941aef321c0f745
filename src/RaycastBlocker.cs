/*
 * A component with no fields whose Start and Update do nothing when Unity calls them.
 */
using UnityEngine;

public class RaycastBlocker : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
