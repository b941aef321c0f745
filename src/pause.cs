using UnityEngine;

public class pause : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        //Break after 20 seconds, to make sure it actually dies
        if (Time.time >= 20f)
        {
            // Once past 20 seconds this runs every frame, so resuming pauses again.
            Debug.Break();
        }
    }
}
