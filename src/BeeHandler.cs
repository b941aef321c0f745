/*
 * Flies and animates a bee sprite shown on the Unity_Overlay attached to the same object. On each
 * Update where IsMoving is set, DetermineBeeMovement eases the overlay toward a jittered aim
 * point. DetermineTarget then chooses what the bee follows on the next frame: the head when the
 * bee strays, a hand or an active overlay at random, nothing (free wandering), or the BlackHoleToy
 * whenever that overlay is at least half opaque. A separate deadline steps a four-frame wing
 * cycle, and the overlay is turned to face the head each frame. The timers hold absolute Time.time
 * deadlines, and Start turns their Inspector values into the intervals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XSOverlay;

public class BeeHandler : MonoBehaviour
{
    /// <summary>
    /// Frames cycles idle, wings out, apex and wings out, so the wings rise and fall back before
    /// the loop restarts.
    /// </summary>
    [SerializeField] Texture2D BeeIdle;
    [SerializeField] Texture2D BeeWingsOut;
    [SerializeField] Texture2D BeeWingsOutApex;
    /// <summary>
    /// Multiplied by Time.deltaTime as a lerp factor; at 90 fps and a value of 1, each lerp closes
    /// about 1.1% of the remaining gap per frame.
    /// </summary>
    [SerializeField] float MovementSpeed = 1f;
    [SerializeField] bool IsMoving;

    [SerializeField] Transform Head;
    [SerializeField] Transform LeftHand;
    [SerializeField] Transform RightHand;
    /// <summary>
    /// Read on every moving frame for its opacity and transform, so it must be assigned.
    /// </summary>
    [SerializeField] Unity_Overlay BlackHoleToy;


    /// <summary>
    /// Null means the bee wanders around its own position.
    /// </summary>
    [SerializeField] Transform Target;
    /// <summary>
    /// The last randomly picked target, restored when the bee gets back near the head; it is null
    /// after a roam pick.
    /// </summary>
    [SerializeField] Transform OldTarget;
    [SerializeField] List<GameObject> PotentialTargets = new List<GameObject>();

    [SerializeField] Vector3 MovementTargetPos = Vector3.zero;

    float LerpTimer;
    bool ShouldLerpPoints;
    /// <summary>
    /// Offset added to the aim point: up to 1 per axis when wandering, up to 0.2 when following,
    /// and half of that for the toy.
    /// </summary>
    Vector3 RandomDir = Vector3.zero;
    bool PickNewTarget;
    bool PickNewMovementDirection = true;
    Vector3 OldMovementTargetPos = Vector3.zero;

    /// <summary>
    /// Start copies these into the Offset fields as intervals, and from then on they hold the next
    /// Time.time deadline. At 0.01 s the frame step is due on almost every Update, since one frame
    /// at 90 fps lasts about 0.011 s.
    /// </summary>
    float AnimationFrameTimer = 0.01f;
    float DirectionPickTimer = 1f;
    float TargetPickTimer = 5f;

    int CurrentAnimationFrame = 0;
    Texture2D[] Frames;

    Unity_Overlay Overlay;

    float AnimationRateOffset;
    float DirectionPickOffset;
    float TargetPickOffset;

    // Start is called before the first frame update
    void Start()
    {
        Frames = new Texture2D[4];
        Frames[0] = BeeIdle;
        Frames[1] = BeeWingsOut;
        Frames[2] = BeeWingsOutApex;
        Frames[3] = BeeWingsOut;
        // Copied before Update starts overwriting the timers with deadlines.
        AnimationRateOffset = AnimationFrameTimer;
        DirectionPickOffset = DirectionPickTimer;
        TargetPickOffset = TargetPickTimer;
    }

    // Update is called once per frame
    void Update()
    {
        // The first Update only caches the overlay, so movement and animation begin on the next
        // frame.
        if (Overlay == null)
        {
            Overlay = GetComponent<Unity_Overlay>();
            return;
        }

        if (IsMoving)
        {
            // Runs before DetermineTarget, so each frame moves toward the target chosen on the
            // previous frame.
            DetermineBeeMovement();
            DetermineTarget();
        }

        // When the bee is not moving the frame index is left alone, but DetermineBeeSprite still
        // runs and restores BeeIdle.
        if (Time.time >= AnimationFrameTimer)
        {
            AnimationFrameTimer = Time.time + AnimationRateOffset;

            if (IsMoving)
            {
                CurrentAnimationFrame++;

                // Wraps 3 back to 0, which keeps the index inside the four Frames slots.
                if (CurrentAnimationFrame > 3)
                {
                    CurrentAnimationFrame = 0;
                }
            }

            DetermineBeeSprite();
        }

        // Turns the overlay toward the head each frame, but only once both singletons exist.
        if (XSOverlay.WindowMovementManager.WMM_Inst != null && XSOverlay.Overlay_Manager.Instance != null)
        {
            XSOverlay.WindowMovementManager.PointTowardsTargetInstant(XSOverlay.Overlay_Manager.Instance.head.position, Overlay.transform);
        }
    }

    void DetermineBeeSprite()
    {
        if (IsMoving)
        {
            Overlay.overlayTexture = Frames[CurrentAnimationFrame];
        }
        else
        {
            // Assigns only when the texture differs, so an idle bee is not handed the same texture
            // on every step.
            if (Overlay.overlayTexture != BeeIdle)
            {
                Overlay.overlayTexture = BeeIdle;
            }
        }
    }

    void DetermineBeeMovement()
    {
        // A new offset is drawn when the deadline passes or when the overlay is within 0.05 of the
        // aim point; arriving early does not move the deadline.
        if (Time.time >= DirectionPickTimer || (Vector3.Distance(Overlay.transform.position, MovementTargetPos)) < 0.05f)
        {

            if (Time.time >= DirectionPickTimer)
            {
                // Each interval varies by up to 0.1 s around the starting 1 s.
                DirectionPickTimer = Time.time + DirectionPickOffset + (UnityEngine.Random.Range(-0.1f, 0.1f));
            }

            OldMovementTargetPos = MovementTargetPos;

            if (Target == null)
            {
                RandomDir = RandomVector(-1f, 1f);
            }
            else
            {
                RandomDir = RandomVector(-0.2f, 0.2f);
            }


            LerpTimer = 0f;
        }

        if (Target == null)
        {
            // The aim is recomputed from the bee's current position each frame, so with no target
            // the bee drifts in a random walk rather than settling.
            MovementTargetPos = Vector3.Lerp(MovementTargetPos, Overlay.transform.position + RandomDir, Time.deltaTime * MovementSpeed);
        }
        else if (Target != null && Target != BlackHoleToy.gameObject.transform)
        {
            MovementTargetPos = Vector3.Lerp(MovementTargetPos, Target.transform.position + RandomDir, Time.deltaTime * MovementSpeed);
        }

        if (Target == BlackHoleToy.gameObject.transform)
        {
            MovementTargetPos = Vector3.Lerp(MovementTargetPos, Target.transform.position + (RandomDir * 0.5f), Time.deltaTime * MovementSpeed);
        }

        // Two-stage easing: the aim point chases the goal and the overlay chases the aim point,
        // which smooths changes of direction.
        Overlay.transform.position = Vector3.Lerp(Overlay.transform.position, MovementTargetPos, Time.deltaTime * MovementSpeed);
    }

    void DetermineTarget()
    {
        // The head distance acts with hysteresis: at 3 or more the head becomes the target, at 1
        // or less the previous pick returns, and between the two the target is kept.
        float distance = Vector3.Distance(Head.position, Overlay.transform.position);

        if (BlackHoleToy.opacity < 0.5f)
        {
            // Releases the toy once it fades below half opacity.
            if (Target == BlackHoleToy.gameObject.transform)
            {
                Target = null;
            }

            if (distance >= 3f)
            {
                Target = Head;
            }

            if (distance <= 1f)
            {
                if (Target == Head)
                {
                    Target = OldTarget;
                }
            }

            // Uses the fixed interval taken from the Inspector value (5 s), with no jitter.
            if (Time.time >= TargetPickTimer)
            {
                TargetPickTimer = Time.time + TargetPickOffset;

                // About half of the picks clear both targets; of the rest, about half choose a new
                // target and the others keep the current one.
                if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                {
                    Target = null;
                    OldTarget = null;
                    return;
                }

                if (UnityEngine.Random.Range(-1f, 1f) > 0f && Overlay_Manager.Instance != null)
                {
                    PotentialTargets.Clear();

                    // Other overlays are candidates only in edit mode, while the two hands are
                    // added on every pick.
                    if (Overlay_Manager.Instance.editMode)
                    {
                        foreach (var t in Overlay_Manager.Instance.ActiveOverlayComponents)
                        {
                            PotentialTargets.Add(t.gameObject);
                        }
                    }

                    PotentialTargets.Add(LeftHand.gameObject);
                    PotentialTargets.Add(RightHand.gameObject);

                    if (PotentialTargets.Count > 0)
                    {
                        // The integer form of Random.Range excludes its maximum, so the index
                        // stays valid.
                        int pickTarget = UnityEngine.Random.Range(0, PotentialTargets.Count);
                        Target = PotentialTargets[pickTarget].transform;
                        OldTarget = Target;
                        return;
                    }
                    else
                    {
                        Target = null;
                        OldTarget = null;
                        return;
                    }
                }
            }
        }
        else
        {
            // The visible toy overrides every other choice, including the head.
            Target = BlackHoleToy.gameObject.transform;
        }
    }

    /// <summary>
    /// Each axis is drawn independently, so the offsets fill a cube rather than a sphere.
    /// </summary>
    Vector3 RandomVector(float min, float max)
    {
        float x = UnityEngine.Random.Range(min, max);
        float y = UnityEngine.Random.Range(min, max);
        float z = UnityEngine.Random.Range(min, max);
        return new Vector3(x, y, z);
    }
}
