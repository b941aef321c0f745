/*
 * Holds one flag for whether the keyboard has been opened.
 */
using Lachee.Discord;
using UnityEngine;
using UnityEngine.Events;

public class KeyboardGlobalManager : MonoBehaviour
{
    //Global State Settings
    public bool HasKeyboardBeenOpened = false;
}
