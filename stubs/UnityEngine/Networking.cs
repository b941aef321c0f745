// Stand-in for the game engine's web requests: real transfers over http(s), file:// and plain paths, finished on the main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data
        {
            get { return m_Data; }
        }

        public string text
        {
            get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); }
        }

        /// <summary>
        /// Disposing is a no-op in this stub, unlike Unity, whose DownloadHandler.Dispose releases
        /// the handler's native buffer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string m_Uri;
        private readonly AudioType m_Type;
        private AudioClip m_Clip;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            m_Uri = uri;
            m_Type = audioType;
        }

        public AudioClip audioClip
        {
            get
            {
                if (m_Clip == null && m_Data != null)
                {
                    m_Clip = AudioClip.FromFileData(Path.GetFileNameWithoutExtension(m_Uri), m_Data, m_Type);
                    if (m_Clip == null)
                    {
                        Debug.LogError("Error: Cannot create FMOD::Sound instance for clip \"" + m_Uri + "\" (FMOD error: Unsupported file or audio format. )");
                    }
                }
                return m_Clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        private static readonly HttpClient s_Http = new HttpClient();

        internal volatile bool m_Finished;
        private Task m_Transfer;
        private bool m_Done;

        internal UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;

        public bool isDone
        {
            get { return m_Done; }
        }

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerBuffer());
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            StartTransfer().ContinueWith(_ =>
            {
                EngineLoop.RunOnMainThread(() => m_Done = true);
                op.SetDone();
            });
            return op;
        }

        internal Task StartTransfer()
        {
            // A second SendWebRequest call here reuses the first transfer and returns a new
            // operation, unlike Unity, which throws InvalidOperationException when a request is
            // sent twice.
            if (m_Transfer == null)
            {
                m_Transfer = Task.Run(Transfer);
            }
            return m_Transfer;
        }

        private async Task Transfer()
        {
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    using (HttpResponseMessage response = await s_Http.GetAsync(url))
                    {
                        downloadHandler.m_Data = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            Fail(Result.ProtocolError, "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
                            return;
                        }
                    }
                }
                else
                {
                    string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(new Uri(url).LocalPath) : url;
                    downloadHandler.m_Data = await File.ReadAllBytesAsync(path);
                }
                result = Result.Success;
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException || e is UnauthorizedAccessException || e is UriFormatException || e is TaskCanceledException)
            {
                // Every caught transport or file error gets this one fixed message in this stub,
                // while Unity reports a message that depends on the actual failure, such as an
                // unresolved host.
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            finally
            {
                m_Finished = true;
            }
        }

        private void Fail(Result r, string message)
        {
            result = r;
            error = message;
        }

        /// <summary>
        /// This Dispose does nothing, unlike Unity, where it aborts the request and releases its
        /// native resources and handler.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
