/*
 * Component holding one public tab index that its own code never reads or changes.
 */
using UnityEngine;

public class ActiveSettings : MonoBehaviour
{
    public int ActiveTabIndex;
}
