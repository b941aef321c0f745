using System.Runtime.InteropServices;
using System.Text;
using TMPro;
using UnityEngine;
using WindowsInput.Native;

/// <summary>
/// Sets the label once, at start, to the current keyboard layout's name for Key.
/// </summary>
public class GetKeyNameText : MonoBehaviour
{
    [SerializeField]
    private TMP_Text UIText;

    [SerializeField]
    private VirtualKeyCode Key;

    [DllImport("user32", CharSet = CharSet.Unicode, EntryPoint = "GetKeyNameTextW", SetLastError = true)]
    private static extern int GetKeyNameTextW(uint lParam, [Out] StringBuilder lpString, int nSize);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint MapVirtualKeyW(uint uCode, uint uMapType);

    private void Start()
    {
        // Prepare string that will accept the key name
        var keyName = new StringBuilder(260); // 260U is a win32 max characters for name length
        // Map type 0 turns the virtual key into a scan code. GetKeyNameTextW reads the scan code
        // from bits 16–23 of lParam, hence the shift.
        GetKeyNameTextW(MapVirtualKeyW((uint)Key, 0) << 16, keyName, 260);

        // Now that we have the name, we can just apply it to the UIText
        UIText.text = keyName.ToString();
    }
}
