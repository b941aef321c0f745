/*
 * A ScriptableObject asset, created from the Create menu, that holds a list of sprites.
 */
using UnityEngine;

[CreateAssetMenu()]
public class SpriteArray : ScriptableObject
{
    public Sprite[] Sprites;
}
