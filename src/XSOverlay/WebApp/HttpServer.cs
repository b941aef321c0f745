using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace XSOverlay.WebApp
{
    /// <summary>
    /// Serves the files under a root folder (the web UIs and plugin apps) on 127.0.0.1 at a port,
    /// on its own background thread, until stopped.
    /// </summary>
    public static class HttpServer
    {
        /// <summary>
        /// Looked up by extension, ignoring case, so .PNG matches too; any other extension is sent
        /// as application/octet-stream.
        /// </summary>
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "text/javascript; charset=utf-8" },
            { ".css", "text/css; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" },
            { ".png", "image/png" },
            { ".svg", "image/svg+xml" },
            { ".ogg", "audio/ogg" }
        };

        /// <summary>
        /// Static, so only one server exists at a time; Start and Stop both replace these.
        /// </summary>
        private static HttpListener Listener;
        private static Thread ServerThread;
        private static string RootDirectory;
        private static Action<string> Log;

        // log receives the server's log lines (start, 404s, errors); when null they go to XSTools.log.
        public static void StartHttpServerOnThread(string rootDirectory, int port, Action<string> log = null)
        {
            // A second call, even on another port, stops the first server, leaving only the new
            // one running.
            StopHttpServerOnThread();

            // Made absolute and without a trailing separator, which Respond's inside-the-root test
            // needs; a root given as web\ becomes the full path ending in web.
            RootDirectory = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootDirectory));
            Log = log ?? (s => XSTools.log(s));

            Listener = new HttpListener();
            Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            // The web UIs are loaded from http://localhost:<port>/, and the listener matches the Host header.
            Listener.Prefixes.Add($"http://localhost:{port}/");
            try
            {
                Listener.Start();
            }
            catch (Exception e)
            {
                // This failure goes to XSTools.logErr whatever log was given; Listener stays null,
                // so a later Stop does nothing.
                XSTools.logErr($"[HTTP SERVER] Could not listen on port {port}: {e.Message}");
                Listener = null;
                return;
            }

            // The thread keeps its own reference, so Stop setting the field to null cannot take
            // the listener from under the loop.
            HttpListener listener = Listener;
            ServerThread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "HttpServer" };
            ServerThread.Start();
            Log($"[HTTP SERVER] Serving {RootDirectory} on http://127.0.0.1:{port}/");
        }

        public static void StopHttpServerOnThread()
        {
            if (Listener == null) return;

            Listener.Close();
            // Waits at most a second for the loop to leave; the fields are cleared even if the
            // thread is still finishing its last response.
            ServerThread.Join(1000);
            Listener = null;
            ServerThread = null;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Close() ends a waiting GetContext with an exception.
                    return;
                }

                try
                {
                    // Requests are answered one at a time on this thread, so a large file delays
                    // the next request.
                    Respond(context);
                }
                catch (Exception e)
                {
                    Log($"[HTTP SERVER] {context.Request.Url.AbsolutePath}: {e.Message}");
                }
                finally
                {
                    // Closing in finally sends every response, including 404s and ones whose
                    // handling threw.
                    context.Response.Close();
                }
            }
        }

        private static void Respond(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            // Decoded, so /my%20app/ looks for a folder named my app.
            string requestPath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            // Leading slashes are dropped so Combine keeps the root, and GetFullPath folds away
            // dots: with root C:\web, /../secret.txt becomes C:\secret.txt and fails the test
            // below, whose added separator also stops C:\web2 passing as inside C:\web.
            string path = Path.GetFullPath(Path.Combine(RootDirectory, requestPath.TrimStart('/')));

            // Nothing above the root is served, whatever the request's dots and slashes.
            bool insideRoot = path == RootDirectory || path.StartsWith(RootDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal);
            // A folder stands for its index.html, so / serves the root's index.html, and a folder
            // without one gives 404.
            if (insideRoot && Directory.Exists(path))
            {
                path = Path.Combine(path, "index.html");
            }

            if (!insideRoot || !File.Exists(path))
            {
                response.StatusCode = 404;
                Log($"[HTTP SERVER] 404 {requestPath}");
                return;
            }

            byte[] body = File.ReadAllBytes(path);
            response.ContentType = ContentTypes.TryGetValue(Path.GetExtension(path), out string type) ? type : "application/octet-stream";
            // The length is set for HEAD too, so HEAD reports the size without a body; every other
            // method, POST included, gets the file.
            response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
