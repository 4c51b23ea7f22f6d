// A small HTTP server on 127.0.0.1 for the tests: each path answers with the handler's bytes and content type.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    public sealed class LocalServer : IDisposable
    {
        public delegate byte[] Handler(HttpListenerRequest request, HttpListenerResponse response);

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Handler> routes = new Dictionary<string, Handler>();
        public readonly string Url;
        public int Hits;

        public LocalServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Route(string path, string contentType, Handler handler)
        {
            routes[path] = (request, response) =>
            {
                response.ContentType = contentType;
                return handler(request, response);
            };
        }

        private void Serve()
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
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Interlocked.Increment(ref Hits);
            try
            {
                Handler handler;
                byte[] body = routes.TryGetValue(context.Request.Url.AbsolutePath, out handler)
                    ? handler(context.Request, context.Response)
                    : new byte[0];
                if (handler == null)
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
