/*
 * Plays a sprite sequence on an Image at FrameRate, showing one frame per coroutine run. Update
 * starts UpdateFrame only while IsWaitingForNextFrame is set, and the coroutine clears that flag
 * before waiting and sets it again after showing a frame. OnDisable stops the coroutine, and
 * OnEnable re-arms the flag and rewinds non-looping players to frame 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ImageSequencePlayer : MonoBehaviour
{
    [SerializeField] private Image m_Image;
    [SerializeField] private float FrameRate = 24.0f;
    [SerializeField] private Sprite[] Images;
    [SerializeField] private bool Looping = true;

    private bool IsWaitingForNextFrame = true;
    private bool IsAtEndFrame = false;
    private int currentIndex = 0;
    private int maxFrames = 0;
    float WaitTime;

    void Start()
    {
        m_Image = this.GetComponent<Image>();
        maxFrames = Images.Length;
    }

    void Update()
    {
        // For example, 24 fps gives about 0.0417 s per frame; it is recomputed each frame so
        // inspector changes apply.
        WaitTime = 1 / FrameRate;
        if (IsWaitingForNextFrame)
        {
            StartCoroutine(UpdateFrame());
        }
    }

    void OnEnable()
    {
        // A coroutine stopped mid-wait by OnDisable leaves the flag false, and without this re-arm
        // playback would never restart.
        if (!IsWaitingForNextFrame)
        {
            IsWaitingForNextFrame = true;
        }

        if (!Looping)
        {
            IsAtEndFrame = false;
            currentIndex = 0;
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator UpdateFrame()
    {
        // Pins the last sprite and exits without clearing the flag, so Update re-enters this
        // branch every frame.
        if (IsAtEndFrame && !Looping)
        {
            m_Image.sprite = Images[maxFrames - 1];
            yield break;
        }

        // Cleared before the wait so Update does not start overlapping coroutines.
        IsWaitingForNextFrame = false;

        yield return new WaitForSeconds(WaitTime);

        m_Image.sprite = Images[currentIndex];

        // After showing the last index this wraps to 0 and marks the end. A non-looping player then
        // keeps the final sprite on its next call.
        if (currentIndex >= (maxFrames - 1))
        {
            IsAtEndFrame = true;
            currentIndex = 0;
        }
        else
        {
            IsAtEndFrame = false;
            currentIndex++;
        }

        IsWaitingForNextFrame = true;
    }
}
