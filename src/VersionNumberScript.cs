using UnityEngine;

public class VersionNumberScript : MonoBehaviour
{
    private UnityEngine.UI.Text VersionNumber;

    /// <summary>
    /// Shows Application.version only when a Text component sits on the same object.
    /// </summary>
    private void Start()
    {
        VersionNumber = GetComponent<UnityEngine.UI.Text>();
        if (VersionNumber != null)
        {
            VersionNumber.text = Application.version;
        }
    }
}
