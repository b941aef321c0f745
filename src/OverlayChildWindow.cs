/*
 * Empty component whose presence alone marks a GameObject.
 */
using UnityEngine;

public class OverlayChildWindow : MonoBehaviour
{
}
