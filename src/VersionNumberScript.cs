/*
 * On Start, writes the application's version string into a UI Text on the same object, if one
 * exists.
 */
using UnityEngine;

public class VersionNumberScript : MonoBehaviour
{
    private UnityEngine.UI.Text versionText;

    private void Start()
    {
        versionText = GetComponent<UnityEngine.UI.Text>();
        if (versionText != null)
        {
            versionText.text = Application.version;
        }
    }
}
