/*
 * Holds the rect transforms for the device icon, battery life and charge icon, each with a default
 * target and a collapsed target. It has no behavior of its own.
 */
using UnityEngine;
public class UI_WristDeviceBubble : MonoBehaviour
{
    public RectTransform DeviceIcon;
    public RectTransform BatteryLife;
    public RectTransform ChargeIcon;

    [Space(18)]
    public RectTransform DeviceIconDefaultTarget;
    public RectTransform BatteryLifeDefaultTarget;
    public RectTransform ChargeIconDefaultTarget;

    [Space(18)]
    public RectTransform DeviceIconCollapsedTarget;
    public RectTransform BatteryLifeCollapsedTarget;
    public RectTransform ChargeIconCollapsedTarget;


}
