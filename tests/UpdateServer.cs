using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Serves files held in memory over HTTP on 127.0.0.1:80 behind basic credentials, as the
    /// update server does. The credentials are checked here, so every answer, a 401 included, takes
    /// the same path; with Mono's listener checking them itself a request now and then went
    /// unanswered.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        public const string Username = "user";
        public const string Password = "secret";
        public readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();
        private readonly HttpListener _listener = new HttpListener();
        private static readonly string Authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));

        public UpdateServer()
        {
            _listener.Prefixes.Add("http://127.0.0.1:80/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }
                try
                {
                    string body;
                    context.Response.KeepAlive = false;
                    if (context.Request.Headers["Authorization"] != Authorization)
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"updates\"");
                    }
                    else if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    {
                        var bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.Headers["Last-Modified"] = new DateTime(2026, 5, 6, 7, 8, 9, DateTimeKind.Utc).ToString("R");
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // A client that hangs up early (size look-ups read only the headers) must not
                    // stop the server.
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
