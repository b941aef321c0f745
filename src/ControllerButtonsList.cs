/*
 * An asset holding the icon textures for each controller action, created from Unity's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class ControllerButtonsList : ScriptableObject
{
    public Texture2D GrabWindow;
    public Texture2D PushWindow;
    public Texture2D ScaleWindow;
    public Texture2D LeftClick;
    public Texture2D RightClick;
    public Texture2D MiddleClick;
    
}
