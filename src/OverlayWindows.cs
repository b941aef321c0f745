/*
 * Asset holding two GameObject references: a window and a plugin application.
 */
using UnityEngine;

[CreateAssetMenu()]
public class OverlayWindows : ScriptableObject
{
    public GameObject Window;

    public GameObject PluginApplication;
}
