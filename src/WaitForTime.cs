/*
 * Time helpers. An instance is ready once Time.time reaches its construction or Reset time plus
 * WaitTime. Frames yields once per frame for the given count, so Frames(5) resumes five frames
 * later, and a count of zero or less returns at once.
 */
using System.Collections;
using UnityEngine;

public class WaitForTime
{
    public float WaitTime;

    private float CompletionTime;

    public bool IsReady
    {
        get
        {
            return Time.time >= CompletionTime;
        }
    }

    public WaitForTime(float waitTime)
    {
        WaitTime = waitTime;
        Reset();
    }

    public void Reset()
    {
        CompletionTime = Time.time + WaitTime;
    }


    public static IEnumerator Frames(int frames)
    {
        while (frames > 0)
        {
            frames--;
            yield return null;
        }
    }
}
