/*
 * Stores a target setting with its minimum, maximum, step size and a string trim-and-round flag,
 * all set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdjustSettings : MonoBehaviour
{
	[SerializeField] private XSSettings SettingToAffect;
	[SerializeField] private float MinVal;
	[SerializeField] private float MaxVal;
	[SerializeField] private float IncrementAmount;
	[SerializeField] private bool TrimAndRoundString;
}
