/*
 * Averages the RGB of opaque pixels into a Color whose components are scaled to the 0–255 range
 * and rounded, rather than left in 0–1. The synchronous path reads pixels from the CPU copy; with
 * asyncReadback set, it returns black.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ImageColorHandler
{
    private const float MULTI = 255.999f;

    public static Color GetAverageColor(Texture texture, bool asyncReadback)
    {
        // The as-cast yields null for any texture that is not a Texture2D.
        return GetAverageColor(texture as Texture2D, asyncReadback);
    }

    public static Color GetAverageColor(Texture2D texture, bool asyncReadback)
    {
        if (asyncReadback)
        {
            return Color.black;
        }
        else
        {
            return GetAverageColor(texture.GetPixels());
        }
    }

    private static Color OnCompleteReadback(AsyncGPUReadbackRequest request)
    {
        if (request.hasError)
        {
            XSOverlay.XSTools.log("[IMAGE_COLOR_HANDLER] Failed to do Async Readback. Cannot get texture.");
            return Color.black;
        }
        if (request.done)
        {
            XSOverlay.XSTools.log("[IMAGE_COLOR_HANDLER] Successful async fetch of texture.");
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            tex.hideFlags = HideFlags.HideAndDontSave;

            // Loads raw 32-bit pixels from readback layer 0 into a 32×32 RGBA32 texture, so the
            // request data must match that size.
            tex.LoadRawTextureData<uint>(request.GetData<uint>(0));
            tex.Apply();

            Color col = GetAverageColor(tex.GetPixels());
            // The temporary texture is destroyed once its colours have been averaged.
            UnityEngine.Object.Destroy(tex);
            return col;
        }

        return Color.black;
    }

    /// <summary>
    /// Calculates the color value of all passed in colors. By recieving an array of pixels, it generates an average of r, g and b values.
    /// </summary>
    /// <param name="colors"></param>
    /// <returns></returns>
    public static Color GetAverageColor(Color[] colors)
    {
        // The count includes transparent pixels, which pull the average toward black. For example,
        // one opaque red pixel and one transparent pixel give R = 1/2 = 0.5, which becomes
        // round(0.5 × 255.999) = 128. An empty array divides 0 by 0 and gives NaN.
        int count = colors.Length;

        float totalR = 0;
        float totalG = 0;
        float totalB = 0;

        foreach (Color c in colors)
        {
            // Only pixels with alpha above 0.5 add to the totals.
            if (c.a > 0.5f)
            {
                totalR += c.r;
                totalG += c.g;
                totalB += c.b;
            }
        }

        totalR /= count;
        totalG /= count;
        totalB /= count;

        totalR = Mathf.Round(totalR * MULTI);
        totalG = Mathf.Round(totalG * MULTI);
        totalB = Mathf.Round(totalB * MULTI);

        return new Color(totalR, totalG, totalB, 1f);
    }
}
