// Stand-in for the Valve OpenVR runtime: the overlay interface, keeping each overlay's last values in VRRuntime.Overlays.
using System;
using UnityEngine;

namespace Valve.VR
{
    public class CVROverlay
    {
        public EVROverlayError CreateOverlay(string pchOverlayKey, string pchOverlayName, ref ulong pOverlayHandle)
        {
            lock (VRRuntime.Sync)
            {
                if (VRRuntime.FindOverlay(pchOverlayKey) != null)
                    return EVROverlayError.KeyInUse;

                VROverlayState overlay = new VROverlayState { Handle = VRRuntime.NewOverlayHandle(), Key = pchOverlayKey, Name = pchOverlayName };
                VRRuntime.Overlays.Add(overlay.Handle, overlay);
                pOverlayHandle = overlay.Handle;
            }
            return EVROverlayError.None;
        }

        public EVROverlayError FindOverlay(string pchOverlayKey, ref ulong pOverlayHandle)
        {
            VROverlayState overlay = VRRuntime.FindOverlay(pchOverlayKey);
            if (overlay == null)
                return EVROverlayError.UnknownOverlay;
            pOverlayHandle = overlay.Handle;
            return EVROverlayError.None;
        }

        public EVROverlayError DestroyOverlay(ulong ulOverlayHandle)
        {
            lock (VRRuntime.Sync)
            {
                return VRRuntime.Overlays.Remove(ulOverlayHandle) ? EVROverlayError.None : EVROverlayError.InvalidHandle;
            }
        }

        public EVROverlayError SetOverlayTexture(ulong ulOverlayHandle, ref Texture_t pTexture)
        {
            VROverlayState overlay = Get(ulOverlayHandle);
            if (overlay == null)
                return EVROverlayError.InvalidHandle;

            overlay.Texture = pTexture;
            Texture texture = Texture.FromNativePtr(pTexture.handle);
            overlay.TextureWidth = texture != null ? texture.width : 0;
            overlay.TextureHeight = texture != null ? texture.height : 0;
            return EVROverlayError.None;
        }

        public EVROverlayError GetOverlayTexture(ulong ulOverlayHandle, ref IntPtr pNativeTextureHandle, IntPtr pNativeTextureRef, ref uint pWidth, ref uint pHeight, ref uint pNativeFormat, ref ETextureType pAPIType, ref EColorSpace pColorSpace, ref VRTextureBounds_t pTextureBounds)
        {
            VROverlayState overlay = Get(ulOverlayHandle);
            if (overlay == null)
                return EVROverlayError.InvalidHandle;

            pNativeTextureHandle = overlay.Texture.handle;
            pWidth = (uint)overlay.TextureWidth;
            pHeight = (uint)overlay.TextureHeight;
            // The format is always 0 and pNativeTextureRef is ignored, while OpenVR reports the
            // native format of the texture that was set.
            pNativeFormat = 0;
            pAPIType = overlay.Texture.eType;
            pColorSpace = overlay.Texture.eColorSpace;
            pTextureBounds = overlay.Bounds;
            return EVROverlayError.None;
        }

        public EVROverlayError SetOverlayWidthInMeters(ulong ulOverlayHandle, float fWidthInMeters)
        {
            return Set(ulOverlayHandle, o => o.Width = fWidthInMeters);
        }

        public EVROverlayError SetOverlayAlpha(ulong ulOverlayHandle, float fAlpha)
        {
            return Set(ulOverlayHandle, o => o.Alpha = fAlpha);
        }

        public EVROverlayError SetOverlayColor(ulong ulOverlayHandle, float fRed, float fGreen, float fBlue)
        {
            return Set(ulOverlayHandle, o =>
            {
                o.R = fRed;
                o.G = fGreen;
                o.B = fBlue;
            });
        }

        public EVROverlayError SetOverlayCurvature(ulong ulOverlayHandle, float fCurvature)
        {
            return Set(ulOverlayHandle, o => o.Curvature = fCurvature);
        }

        public EVROverlayError SetOverlayTextureBounds(ulong ulOverlayHandle, ref VRTextureBounds_t pOverlayTextureBounds)
        {
            VRTextureBounds_t bounds = pOverlayTextureBounds;
            return Set(ulOverlayHandle, o => o.Bounds = bounds);
        }

        public EVROverlayError SetOverlaySortOrder(ulong ulOverlayHandle, uint unSortOrder)
        {
            return Set(ulOverlayHandle, o => o.SortOrder = unSortOrder);
        }

        public EVROverlayError ShowOverlay(ulong ulOverlayHandle)
        {
            return Set(ulOverlayHandle, o => o.Visible = true);
        }

        public EVROverlayError HideOverlay(ulong ulOverlayHandle)
        {
            return Set(ulOverlayHandle, o => o.Visible = false);
        }

        public bool IsOverlayVisible(ulong ulOverlayHandle)
        {
            VROverlayState overlay = Get(ulOverlayHandle);
            return overlay != null && overlay.Visible;
        }

        public EVROverlayError SetOverlayTransformAbsolute(ulong ulOverlayHandle, ETrackingUniverseOrigin eTrackingOrigin, ref HmdMatrix34_t pmatTrackingOriginToOverlayTransform)
        {
            HmdMatrix34_t transform = pmatTrackingOriginToOverlayTransform;
            return Set(ulOverlayHandle, o =>
            {
                o.Origin = eTrackingOrigin;
                o.Transform = transform;
                o.DeviceIndex = OpenVR.k_unTrackedDeviceIndexInvalid;
            });
        }

        public EVROverlayError SetOverlayTransformTrackedDeviceRelative(ulong ulOverlayHandle, uint unTrackedDevice, ref HmdMatrix34_t pmatTrackedDeviceToOverlayTransform)
        {
            HmdMatrix34_t transform = pmatTrackedDeviceToOverlayTransform;
            return Set(ulOverlayHandle, o =>
            {
                o.Transform = transform;
                o.DeviceIndex = unTrackedDevice;
            });
        }

        // Intersects the ray with the overlay's flat quad: width in metres along its x axis, height
        // from the texture's aspect (width if unknown), facing its z axis. u runs left to right and
        // v bottom to top, both 0..1. Curvature is not taken into account.
        public bool ComputeOverlayIntersection(ulong ulOverlayHandle, ref VROverlayIntersectionParams_t pParams, ref VROverlayIntersectionResults_t pResults)
        {
            VROverlayState overlay = Get(ulOverlayHandle);
            if (overlay == null || overlay.Width <= 0f)
                return false;

            HmdMatrix34_t m = overlay.Transform;
            if (overlay.IsDeviceRelative)
            {
                VRDevice device = VRRuntime.ConnectedDevice(overlay.DeviceIndex);
                if (device == null)
                    return false;
                m = Multiply(new SteamVR_Utils.RigidTransform(device.Position, device.Rotation).ToHmdMatrix34(), m);
            }

            // pParams.eOrigin is never read, so the ray and the overlay's transform are treated as
            // being in the same space whatever origin either was given in, while OpenVR converts
            // between tracking universes.
            double[] source = { pParams.vSource.v0, pParams.vSource.v1, pParams.vSource.v2 };
            double[] dir = Normalize(new double[] { pParams.vDirection.v0, pParams.vDirection.v1, pParams.vDirection.v2 });
            double[] origin = { m.m3, m.m7, m.m11 };
            double[] xAxis = Normalize(new double[] { m.m0, m.m4, m.m8 });
            double[] yAxis = Normalize(new double[] { m.m1, m.m5, m.m9 });
            double[] normal = Normalize(new double[] { m.m2, m.m6, m.m10 });
            if (dir == null || xAxis == null || yAxis == null || normal == null)
                return false;

            double facing = Dot(dir, normal);
            if (Math.Abs(facing) < 1e-9)
                return false;

            double distance = (Dot(origin, normal) - Dot(source, normal)) / facing;
            if (distance < 0)
                return false;

            double[] point = { source[0] + dir[0] * distance, source[1] + dir[1] * distance, source[2] + dir[2] * distance };
            double[] local = { point[0] - origin[0], point[1] - origin[1], point[2] - origin[2] };
            double u = Dot(local, xAxis) / overlay.Width + 0.5;
            double v = Dot(local, yAxis) / Height(overlay) + 0.5;
            if (u < 0 || u > 1 || v < 0 || v > 1)
                return false;

            pResults.vPoint = new HmdVector3_t { v0 = (float)point[0], v1 = (float)point[1], v2 = (float)point[2] };
            pResults.vNormal = new HmdVector3_t { v0 = (float)normal[0], v1 = (float)normal[1], v2 = (float)normal[2] };
            pResults.vUVs = new HmdVector2_t { v0 = (float)u, v1 = (float)v };
            pResults.fDistance = (float)distance;
            return true;
        }

        static float Height(VROverlayState overlay)
        {
            float texelsWide = overlay.TextureWidth * Math.Abs(overlay.Bounds.uMax - overlay.Bounds.uMin);
            float texelsHigh = overlay.TextureHeight * Math.Abs(overlay.Bounds.vMax - overlay.Bounds.vMin);
            return texelsWide > 0f && texelsHigh > 0f ? overlay.Width * texelsHigh / texelsWide : overlay.Width;
        }

        static HmdMatrix34_t Multiply(HmdMatrix34_t a, HmdMatrix34_t b)
        {
            return new HmdMatrix34_t
            {
                m0 = a.m0 * b.m0 + a.m1 * b.m4 + a.m2 * b.m8,
                m1 = a.m0 * b.m1 + a.m1 * b.m5 + a.m2 * b.m9,
                m2 = a.m0 * b.m2 + a.m1 * b.m6 + a.m2 * b.m10,
                m3 = a.m0 * b.m3 + a.m1 * b.m7 + a.m2 * b.m11 + a.m3,
                m4 = a.m4 * b.m0 + a.m5 * b.m4 + a.m6 * b.m8,
                m5 = a.m4 * b.m1 + a.m5 * b.m5 + a.m6 * b.m9,
                m6 = a.m4 * b.m2 + a.m5 * b.m6 + a.m6 * b.m10,
                m7 = a.m4 * b.m3 + a.m5 * b.m7 + a.m6 * b.m11 + a.m7,
                m8 = a.m8 * b.m0 + a.m9 * b.m4 + a.m10 * b.m8,
                m9 = a.m8 * b.m1 + a.m9 * b.m5 + a.m10 * b.m9,
                m10 = a.m8 * b.m2 + a.m9 * b.m6 + a.m10 * b.m10,
                m11 = a.m8 * b.m3 + a.m9 * b.m7 + a.m10 * b.m11 + a.m11
            };
        }

        static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        static double[] Normalize(double[] v)
        {
            double length = Math.Sqrt(Dot(v, v));
            return length < 1e-12 ? null : new double[] { v[0] / length, v[1] / length, v[2] / length };
        }

        static VROverlayState Get(ulong handle)
        {
            lock (VRRuntime.Sync)
            {
                VRRuntime.Overlays.TryGetValue(handle, out VROverlayState overlay);
                return overlay;
            }
        }

        static EVROverlayError Set(ulong handle, Action<VROverlayState> change)
        {
            VROverlayState overlay = Get(handle);
            if (overlay == null)
                return EVROverlayError.InvalidHandle;
            change(overlay);
            return EVROverlayError.None;
        }
    }
}
