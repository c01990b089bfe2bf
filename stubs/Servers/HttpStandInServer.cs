// Stand-in base for the servers the app talks to: a plain HTTP server on 127.0.0.1 (HttpListener).
namespace EVTARA.FIT.Stubs.Servers
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Listens on http://127.0.0.1:port/ and hands each request to Handle, one at a time.
    /// </summary>
    public abstract class HttpStandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <param name="port">The port to listen on; 0 takes a free port (see BaseUrl).</param>
        protected HttpStandInServer(int port)
        {
            Port = port != 0 ? port : FreePort();
            BaseUrl = "http://127.0.0.1:" + Port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = GetType().Name + " " + Port }.Start();
        }

        public int Port { get; private set; }

        /// <summary>The address to point the app's settings at (no trailing slash).</summary>
        public string BaseUrl { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        protected abstract void Handle(HttpListenerContext context);

        protected static void Reply(HttpListenerContext context, HttpStatusCode status, JToken body)
        {
            Reply(context, status, "application/json", Encoding.UTF8.GetBytes(body.ToString()));
        }

        protected static void Reply(HttpListenerContext context, HttpStatusCode status, string contentType, byte[] body)
        {
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        protected static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var data = new MemoryStream())
            {
                request.InputStream.CopyTo(data);
                return data.ToArray();
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("{0}: {1} {2}: {3}", GetType().Name, context.Request.HttpMethod, context.Request.Url, ex);
                    Reply(context, HttpStatusCode.InternalServerError, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
