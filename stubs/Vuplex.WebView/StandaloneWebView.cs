// Stand-in for the Vuplex embedded browser: a web view that loads its URL over HTTP or from a file, reports the load's progress, shows a blank white page and records its input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// Each load is fetched only to decide between Finished and Failed; the bytes are dropped and
    /// the texture stays a blank white page, input calls are only recorded in Inputs, and
    /// command-line arguments and data clearing go no further than a log line, whereas the Vuplex
    /// browser renders the page, sends the input to it and applies those settings.
    /// </summary>
    public class StandaloneWebView : IWebView, IWithTouch, IWithMovablePointer
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static string CommandLineArguments { get; private set; } = "";
        public static int RemoteDebuggingPort { get; private set; }

        // Clicks, scrolls, pointer moves, touches and focus changes, in order, e.g. "Click 0.5,0.25".
        public readonly List<string> Inputs = new List<string>();

        private byte[] pixels;

        public Texture2D Texture { get; private set; }
        public Vector2Int Size { get; private set; }
        public string Url { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool IsFocused { get; private set; }

        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        public event EventHandler<EventArgs<bool>> FocusChanged;

        public static void SetCommandLineArguments(string args)
        {
            CommandLineArguments = args;
            Debug.Log("[WebView] Browser arguments: " + args);
        }

        // The stand-in's web views keep no cookies, cache or storage, so there is nothing to clear.
        public static void ClearAllData()
        {
            Debug.Log("[WebView] Browser data cleared");
        }

        public static void EnableRemoteDebugging(int port)
        {
            RemoteDebuggingPort = port;
            Debug.Log("[WebView] Remote debugging on port " + port);
        }

        internal StandaloneWebView(int width, int height)
        {
            Resize(width, height);
        }

        // A new blank white page of this many pixels.
        internal void Resize(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            Size = new Vector2Int(width, height);
            pixels = new byte[width * height * 4];
            Array.Fill(pixels, (byte)255);
            Texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Texture.LoadRawTextureData(pixels);
            Texture.Apply();
        }

        // Started at once, then Finished or Failed when the page has been read; raised on the engine's main thread.
        public void LoadUrl(string url)
        {
            Url = url;
            Debug.Log("[WebView] Loading " + url);
            RaiseProgress(ProgressChangeType.Started);
            Task.Run(async () =>
            {
                string error = await Fetch(url);
                if (error == null)
                {
                    Debug.Log("[WebView] Loaded " + url);
                }
                else
                {
                    Debug.Log("[WebView] Failed to load " + url + ": " + error);
                }
                RaiseProgress(error == null ? ProgressChangeType.Finished : ProgressChangeType.Failed);
            });
        }

        private static async Task<string> Fetch(string url)
        {
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                    request.Headers.TryAddWithoutValidation("User-Agent", Web.UserAgent);
                    using HttpResponseMessage response = await http.SendAsync(request);
                    await response.Content.ReadAsByteArrayAsync();
                    return response.IsSuccessStatusCode ? null : $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                }
                string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                if (!File.Exists(path))
                {
                    return "no such file";
                }
                await File.ReadAllBytesAsync(path);
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private void RaiseProgress(ProgressChangeType type)
        {
            EngineLoop.RunOnMainThread(() =>
            {
                if (!IsDisposed)
                {
                    LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(type));
                }
            });
        }

        public void SetFocused(bool focused)
        {
            if (focused == IsFocused)
            {
                return;
            }
            IsFocused = focused;
            Record("Focus " + focused, true);
            FocusChanged?.Invoke(this, new EventArgs<bool>(focused));
        }

        /// <summary>
        /// Empty in this stub, so rendering is never paused; in Vuplex, false stops the web view
        /// rendering to its texture.
        /// </summary>
        public void SetRenderingEnabled(bool enabled)
        {
        }

        public void Click(Vector2 normalizedPoint, bool preventStealingFocus)
        {
            Record("Click " + Point(normalizedPoint), true);
        }

        public void Scroll(Vector2 scrollDelta, Vector2 normalizedPoint)
        {
            Record("Scroll " + Point(scrollDelta) + " at " + Point(normalizedPoint), true);
        }

        public void MovePointer(Vector2 normalizedPoint, bool pointerLeave)
        {
            Record("MovePointer " + Point(normalizedPoint) + (pointerLeave ? " leave" : ""), false);
        }

        public void SendTouchEvent(TouchEvent touchEvent)
        {
            Record("Touch " + touchEvent.Type + " " + touchEvent.TouchID + " at " + Point(touchEvent.Point), true);
        }

        public Task<byte[]> GetRawTextureData()
        {
            return Task.FromResult((byte[])pixels.Clone());
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Debug.Log("[WebView] Disposed " + Url);
        }

        private void Record(string entry, bool log)
        {
            lock (Inputs)
            {
                Inputs.Add(entry);
            }
            if (log)
            {
                Debug.Log("[WebView] " + Url + ": " + entry);
            }
        }

        private static string Point(Vector2 p)
        {
            return p.x.ToString("0.###", CultureInfo.InvariantCulture) + "," + p.y.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
