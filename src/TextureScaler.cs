using UnityEngine;

/// <summary>
/// Static helpers that scale a texture by drawing it into a render target on the GPU and reading
/// the result back.
/// </summary>
public class TextureScaler
{
	public static Texture2D CopyAndRescale(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
	{
		Rect r;
		// A height of zero keeps the source aspect ratio, e.g. 1920x1080 scaled to width 512 gives
		// height (int)(512 * 0.5625) = 288.
		if (height == 0)
        {
			var ratio = (float)src.height / (float)src.width;
			height = (int)(width * ratio);
        }
		r = new Rect(0, 0, width, height);
		// This must run before ReadPixels, because ReadPixels copies from the render target that
		// _Gpu_Scale leaves active.
		_Gpu_Scale(src, width, height, mode);
		// Get rendered data back to a new texture
		Texture2D result = new Texture2D(width, height, src.format, true);
		//Must reinitialize render texture to prevent overwriting the texture.
		result.Reinitialize(width, height);
		result.ReadPixels(r, 0, 0, true); // Doing this without the reinintialize would replace the pixels of the source texture, allowing the possibility to rescale them automatically
		result.Apply(true);
		// Frees the render target _Gpu_Scale left active, now that its pixels are read back.
		Object.Destroy(RenderTexture.active);
		RenderTexture.active = null;
		return result;
	}

	/// <summary>
	/// Rescales the given texture in place, so its size and pixels change for every holder of this
	/// reference.
	/// </summary>
	public static void Rescale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
	{
		Rect r;
        if (height == 0)
        {
            var ratio = (float)tex.height / (float)tex.width;
            height = (int)(width * ratio);
        }
        r = new Rect(0, 0, width, height);
		_Gpu_Scale(tex, width, height, mode);
		// Update new texture
		tex.Reinitialize(width, height);
		tex.ReadPixels(r, 0, 0, true);
		// Uploads the read-back pixels to the GPU and regenerates mipmaps.
		tex.Apply(true);
		Object.Destroy(RenderTexture.active);
		RenderTexture.active = null;
	}

	// Internal utility that renders the source texture into the RTT - the scaling method itself.
	static void _Gpu_Scale(Texture2D src, int width, int height, FilterMode fmode)
	{
		//We need the source texture in VRAM because we render with it
		src.filterMode = fmode;
		src.Apply(true);

		//Using RTT for best quality and performance. Thanks, Unity 5
		RenderTexture rtt = new RenderTexture(width, height, 32);
		// Leaves the active render target set to the new texture, so both callers read from it
		// right after this returns.
		Graphics.SetRenderTarget(rtt);

		//Set up the simplest possible renderer and event to generate final image
		GL.LoadPixelMatrix(0, 1, 1, 0);
		// Clears to transparent black so that areas the source doesn't cover read back as alpha 0.
		GL.Clear(true, true, new Color(0, 0, 0, 0) );
		Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
	}
}
