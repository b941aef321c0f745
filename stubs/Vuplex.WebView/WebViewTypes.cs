// Stand-in for the Vuplex embedded browser: the web view interfaces, events and input types the program uses.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// SetUserAgent picks one of two fixed strings that this stub's web view sends with its HTTP
    /// requests, and the interfaces hold only the members the program calls, far fewer than those
    /// in Vuplex.
    /// </summary>
    public enum ProgressChangeType
    {
        Started,
        Updated,
        Finished,
        Failed
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangeType Type { get; }

        public ProgressChangedEventArgs(ProgressChangeType type)
        {
            Type = type;
        }
    }

    public class EventArgs<T> : EventArgs
    {
        public T Value { get; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }

    public enum TouchEventType
    {
        Start,
        Move,
        End
    }

    public struct TouchEvent
    {
        public int TouchID;
        public Vector2 Point;
        public TouchEventType Type;
    }

    public interface IWebView
    {
        Texture2D Texture { get; }
        Vector2Int Size { get; }
        string Url { get; }
        bool IsDisposed { get; }
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<EventArgs<bool>> FocusChanged;
        void LoadUrl(string url);
        void SetFocused(bool focused);
        void SetRenderingEnabled(bool enabled);
        void Click(Vector2 normalizedPoint, bool preventStealingFocus);
        void Scroll(Vector2 scrollDelta, Vector2 normalizedPoint);
        Task<byte[]> GetRawTextureData();
        void Dispose();
    }

    public interface IWithTouch
    {
        void SendTouchEvent(TouchEvent touchEvent);
    }

    public interface IWithMovablePointer
    {
        void MovePointer(Vector2 normalizedPoint, bool pointerLeave);
    }

    public static class Web
    {
        internal static string UserAgent = DesktopUserAgent;

        private const string DesktopUserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";
        private const string MobileUserAgent = "Mozilla/5.0 (Linux; Android 10; Mobile)";

        // The User-Agent header the web views send.
        public static void SetUserAgent(bool mobile)
        {
            UserAgent = mobile ? MobileUserAgent : DesktopUserAgent;
        }
    }
}
