/*
 * Static helpers: tagged, timestamped logging whose errors also go to the analytics error event, a
 * search of the active scene, bit and hex conversions, frame-rate-independent damping and a
 * main-thread runner.
 */
using UnityEngine;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Valve.VR;
using TMPro;
using Cysharp.Threading.Tasks;

namespace XSOverlay
{
    public class XSTools : MonoBehaviour
    {
        /// <summary>
        /// Starts true, so the log methods write outside the editor too.
        /// </summary>
        static bool debugging = true;

        public static void log(object msg)
        {
            if (Application.isEditor || debugging) {
                Debug.Log($"[XSOVR] | {System.DateTime.UtcNow} | {msg}");
            }
        }
        public static void logErr(object msg)
        {
            if (Application.isEditor || debugging) {
                string err = $"[XSOVR][ERROR] | {System.DateTime.UtcNow} | {msg}";
                Debug.LogError(err);
                XSOEventSystem.Current.EventAnalyticsError(err, string.Empty);
            }
        }
        public static void logAPI(object msg)
        {
        }
        public static void logErrAPI(object msg)
        {
            if (Application.isEditor || debugging) {
                if (string.IsNullOrEmpty(msg.ToString()))
                    return;
                Debug.LogError($"[XSOVR][CAPTURE][ERROR] | {msg}");
            }
        }

        public static List<T> FindObjectsOfTypeAll<T>() {
            List<T> results = new List<T>();
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().ToList().ForEach(g => results.AddRange(g.GetComponentsInChildren<T>(true)));
            return results;
        }

        /// <summary>
        /// Returns the index of the highest set bit: 256 shifts nine times and gives 8, 10 gives 3,
        /// and 0 or a negative mask gives -1.
        /// </summary>
        public static int LayermaskToInt(LayerMask layerMask) {
            int result = 0;
            int val = layerMask.value;

            while (val > 0) {
                val >>= 1;
                result++;
            }
            return result - 1;
        }

        /// <summary>
        /// Parses base 16, so "ff" gives 255; Convert throws FormatException on bad digits and
        /// OverflowException past 32 bits.
        /// </summary>
        public static uint HexToInt(string hex) {
            return System.Convert.ToUInt32(hex, 16);
        }

        /// <summary>
        /// The lerp factor is 1 − smoothing^dt: smoothing 0.01 over dt 0.5 gives 0.9, smoothing 1
        /// never moves, and smoothing 0 snaps to target for any dt above 0.
        /// </summary>
        public static float Damp(float source, float target, float smoothing, float dt) {
            return Mathf.Lerp(source, target, 1 - Mathf.Pow(smoothing, dt));
        }

        public static Vector3 Damp(Vector3 source, Vector3 target, float smoothing, float dt) {
            return Vector3.Lerp(source, target, 1 - Mathf.Pow(smoothing, dt));
        }

        /// <summary>
        /// Assigning only on change skips the setter's work when the text is the same.
        /// </summary>
        public static void SetTMPUIText(TMP_Text textElement, string text) {
            if (textElement.text != text)
                textElement.text = text;        
        }

        /// <summary>
        /// Rejects only file: URLs, in any letter case; every other string passes.
        /// </summary>
        public static bool ValidateURL(string url)
        {
                        return !url.StartsWith("file:", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Continues on Unity's main thread before running the action, so callers on other threads
        /// can touch Unity objects inside it.
        /// </summary>
        public static async Task ExecuteOnMainThread(System.Action action)
        {
            await UniTask.SwitchToMainThread();
            // The returned task is never awaited, so a throw would vanish in it unlogged.
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

    }

}
