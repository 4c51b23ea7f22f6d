// Stands in for the game's subscription server: answers the current redeem day and how long that answer holds.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SubscriptionServer
{
    public sealed class Server
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        // Listens on 127.0.0.1 on a free port until the process ends.
        public Server()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        // d: whole days since 1970-01-01 UTC; r: the seconds until the next UTC day.
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                DateTime now = DateTime.UtcNow;
                byte[] body = Encoding.UTF8.GetBytes("{\"d\":" + (now - DateTime.UnixEpoch).Days + ",\"r\":" + (long)(now.Date.AddDays(1) - now).TotalSeconds + "}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
