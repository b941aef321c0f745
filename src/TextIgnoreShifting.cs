/*
 * Declares an empty component that adds no behaviour of its own.
 */
using UnityEngine;
using TMPro;

public class TextIgnoreShifting : MonoBehaviour
{

}
