using UnityEngine;

/// <summary>
/// Hides its GameObject on the first Start; later activations do not call Start again.
/// </summary>
public class DisableOnStartup : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        this.gameObject.SetActive(false);
    }
}
