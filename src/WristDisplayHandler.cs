/*
 * Holds references to the compact and default wrist displays; its Update is empty.
 */
using DG.Tweening;
using UnityEngine;

public class WristDisplayHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject CompactDisplay;
	[SerializeField]
	private GameObject DefaultDisplay;

	void Update()
	{

	}
}
