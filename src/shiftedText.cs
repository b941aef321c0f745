/*
 * Component holding one public flag, Alt, with no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class shiftedText : MonoBehaviour
{
    public bool Alt;
}
