/*
 * Adds a BoxCollider on enable unless the object already has one.
 */
using UnityEngine;

public class ScaleColliderToOverlay : MonoBehaviour
{
    void OnEnable()
    {
        if(gameObject.GetComponent<BoxCollider>() == null)
        {
            gameObject.AddComponent<BoxCollider>();  
        }
    }
}
