/*
 * Empty component; TabGroup finds its pages by searching for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabPage : MonoBehaviour
{

}
