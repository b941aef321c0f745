// Stand-in for the SteamVR plugin: the SteamVR class's initialised event and the engine <-> OpenVR pose conversion.
using System;
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR
    {
        // Raised by OpenVR.Init once the runtime is up.
        public static event Action SteamVRInitialized;

        internal static void RaiseInitialized()
        {
            SteamVRInitialized?.Invoke();
        }
    }

    public class SteamVR_Utils
    {
        // OpenVR is right-handed with -z forward, the engine left-handed with +z forward: a pose
        // converts by mirroring z, i.e. position (x, y, -z) and rotation S R S with S = diag(1, 1, -1).
        public struct RigidTransform
        {
            public Vector3 pos;
            public Quaternion rot;

            public RigidTransform(Vector3 pos, Quaternion rot)
            {
                this.pos = pos;
                this.rot = rot;
            }

            public RigidTransform(HmdMatrix34_t pose)
            {
                pos = new Vector3(pose.m3, pose.m7, -pose.m11);
                rot = Quaternion.FromBasis(new Vector3(pose.m0, pose.m4, -pose.m8), new Vector3(pose.m1, pose.m5, -pose.m9), new Vector3(-pose.m2, -pose.m6, pose.m10));
            }

            public HmdMatrix34_t ToHmdMatrix34()
            {
                Quaternion q = rot;
                float n = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                float x = n > 0f ? q.x / n : 0f, y = n > 0f ? q.y / n : 0f, z = n > 0f ? q.z / n : 0f, w = n > 0f ? q.w / n : 1f;

                return new HmdMatrix34_t
                {
                    m0 = 1f - 2f * (y * y + z * z),
                    m1 = 2f * (x * y - z * w),
                    m2 = -2f * (x * z + y * w),
                    m3 = pos.x,
                    m4 = 2f * (x * y + z * w),
                    m5 = 1f - 2f * (x * x + z * z),
                    m6 = -2f * (y * z - x * w),
                    m7 = pos.y,
                    m8 = -2f * (x * z - y * w),
                    m9 = -2f * (y * z + x * w),
                    m10 = 1f - 2f * (x * x + y * y),
                    m11 = -pos.z
                };
            }
        }
    }
}
