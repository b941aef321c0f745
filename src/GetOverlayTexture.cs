/*
 * Each frame until a shared static flag is set, finds the SteamVR "system.HeadsetView" overlay,
 * configures the headset view, and tries to show the overlay's texture on a renderer's material.
 * The flag is static, so once any instance gets past FindOverlay, no instance tries again.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;

public class GetOverlayTexture : MonoBehaviour
{
    public Texture2D t2d;
    public Renderer mesh;

    static bool init = false;
    /// <summary>
    /// Counts failed calls across all instances and numbers the error logs.
    /// </summary>
    static uint errCt;
    private VRNativeDevice_t m_nativeDevice;
    private VROverlayView_t m_overlayView;
    private ulong foundOverlayHandle;

    void Update()
    {
        if (!init)
        {
            EVROverlayError overlayError = OpenVR.Overlay.FindOverlay("system.HeadsetView", ref foundOverlayHandle);
            // These settings are reapplied on every frame in which FindOverlay fails, since the
            // whole block reruns until init is set.
            OpenVR.HeadsetView.SetHeadsetViewSize(1280, 768);
            OpenVR.HeadsetView.SetHeadsetViewCropped(true);
            OpenVR.HeadsetView.SetHeadsetViewMode(1);
            OpenVR.HeadsetView.SetHeadsetViewBlendRange(0.9f, 1f);
            // The view is acquired and released right away, before the FindOverlay result is
            // checked.
            OpenVR.OverlayView.AcquireOverlayView(foundOverlayHandle, ref m_nativeDevice, ref m_overlayView, (uint)Marshal.SizeOf(typeof(VROverlayView_t)));
            OpenVR.OverlayView.ReleaseOverlayView(ref m_overlayView);

            if (overlayError != EVROverlayError.None)
            {
                Debug.LogError($"[Err {errCt++}] FindOverlay returned {Enum.GetName(typeof(EVROverlayError), overlayError)}");
            }
            else
            {
                Debug.LogError($"Found overlay {foundOverlayHandle}");

                uint unWidth = 1280, unHeight = 768;
                IntPtr pNativeTextureHandle = IntPtr.Zero;
                uint pWidth = 0, pHeight = 0, pNativeFormat = 0;
                ETextureType pAPIType = (ETextureType)(-1);
                EColorSpace pColorSpace = EColorSpace.Auto;
                VRTextureBounds_t pTextureBounds = new VRTextureBounds_t();

                // This texture only supplies a native device pointer for GetOverlayTexture; on
                // success it is replaced below.
                t2d = new Texture2D(Convert.ToInt32(unWidth), Convert.ToInt32(unHeight), TextureFormat.BGRA32, false);
                overlayError = OpenVR.Overlay.GetOverlayTexture(foundOverlayHandle, ref pNativeTextureHandle, t2d.GetNativeTexturePtr(), ref pWidth, ref pHeight, ref pNativeFormat, ref pAPIType, ref pColorSpace, ref pTextureBounds);


                if (overlayError != EVROverlayError.None)
                {
                    Debug.LogError($"[Err {errCt++}] GetOverlayTexture returned {Enum.GetName(typeof(EVROverlayError), overlayError)}");
                }
                else
                {
                    Debug.LogError($"GetOverlayTexture refs {pNativeTextureHandle} {pWidth} {pHeight} {pNativeFormat} {pAPIType} {pColorSpace} {pTextureBounds}");
                    // The external texture wraps the returned native handle at the requested
                    // 1280x768 size rather than the returned pWidth and pHeight.
                    t2d = Texture2D.CreateExternalTexture(Convert.ToInt32(unWidth), Convert.ToInt32(unHeight), TextureFormat.BGRA32, false, false, pNativeTextureHandle);
                    mesh.material.mainTexture = t2d;
                }
                // Set once FindOverlay succeeded, whatever GetOverlayTexture returned, so a failed
                // texture fetch is not retried.
                init = true;
            }
        }
    }
}
