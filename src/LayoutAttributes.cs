/*
 * Stores a saved window layout as a count, a format number and per-window lists of placement,
 * capture source, update rates, attachment and modifier flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable together with CreateAssetMenu lets a layout be saved as an asset and created from
/// the editor's Create menu.
/// </summary>
[Serializable]
[CreateAssetMenu]
public class LayoutAttributes : ScriptableObject
{
    /// <summary>
    /// Kept with the data, but no code here reads it.
    /// </summary>
    public int LayoutFormatVersion;

    public int SavedWindowCount;

    public List<Vector3> WindowPositions;
    public List<Quaternion> WindowRotations;
    public List<float> WindowScales;
    public List<float> WindowOpacities;
    public List<float> WindowCurvatures;

    public List<bool> WindowModLock;
    public List<bool> WindowModBlockMouse;
    public List<bool> WindowModAutoHide;
    public List<bool> WindowModPin;

    public List<bool> WindowIsDesktopCapture;
    public List<bool> WindowIsWindowCapture;

    public List<bool> WindowIsRotated90;
    public List<bool> WindowIsRotated180;
    public List<bool> WindowIsRotated270;

    public List<int> WindowUpdateRateMin;
    public List<int> WindowUpdateRateMax;

    public List<bool> WindowAttachedToDevice;
    public List<uint> AttachedIndex;
    public List<uint> AttachedCustomIndex;

    public List<int> WindowMonitorIndex;
    public List<string> WindowTitle;
    public List<string> FallbackCapturePath;
    public List<Vector2> WindowResolution;

    public List<string> WindowClassName;
    public List<string> WindowImageName;
    public List<string> WindowProcessName;
}
