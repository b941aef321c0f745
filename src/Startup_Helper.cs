/*
 * Moves a startup bubble overlay. For its first five seconds it glides toward a point 1 m in front
 * of the head; then it flies to the wrist overlay, or its impostor, while shrinking toward 0.02 m
 * wide. On arrival it asks AnimInOutHandler to animate it out, and it faces the head every frame.
 */
using System.Collections;
using DG.Tweening;
using XSOverlay;
using UnityEngine;


public class Startup_Helper : MonoBehaviour
{
    public OVR_SpawnDespawnOverlay AnimInOutHandler;
    bool Initialized;
    bool IsAtWrist;
    Unity_Overlay Overlay;
    Unity_Overlay WristOverlay;

    void Start()
    {
        StartCoroutine(WaitToMoveStartupBubble());
        Overlay = GetComponent<Unity_Overlay>();
        WristOverlay = Overlay_Manager.Instance.WristOverlay.GetComponent<Unity_Overlay>();
    }

    void Update()
    {
        if (Overlay_Manager.Instance == null)
            return;

        var playspaceHead = Overlay_Manager.Instance.head;
        var wristPosition = WristOverlay.transform.position;
        if (WristOverlay.WorldSpaceSceneImpostor != null)
        {
            wristPosition = WristOverlay.WorldSpaceSceneImpostor.transform.position;
        }

        var currentPosition = transform.position;

        var distance = Vector3.Distance(currentPosition, wristPosition);

        if (!Initialized)
        {
            // Lerp with t = deltaTime * 8 covers a fixed share of the remaining gap each frame,
            // about 13% at 60 fps, which gives an eased approach.
            transform.position = Vector3.Lerp(currentPosition, playspaceHead.position + 1.0f * playspaceHead.forward, Time.deltaTime * 8.0f);
        }
        else if (!IsAtWrist)
        {
            transform.position = Vector3.Lerp(currentPosition, wristPosition, Time.deltaTime * 8.0f);
            Overlay.widthInMeters = Mathf.Lerp(Overlay.widthInMeters, 0.02f, Time.deltaTime * 8.0f);
        }

        // Distance is measured before this frame's move. IsAtWrist makes the 0.05 m arrival
        // trigger fire once, and the check runs even before the five-second wait ends.
        if (!IsAtWrist && distance <= 0.05f)
        {
            AnimInOutHandler.SetOnDisable();
            IsAtWrist = true;
        }

        WindowMovementManager.PointTowardsTargetInstant(playspaceHead.position, transform);
    }

    IEnumerator WaitToMoveStartupBubble()
    {
        yield return new WaitForSeconds(5);
        Initialized = true;
    }
}
