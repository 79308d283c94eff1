// Stand-in for the HttpServer web server library's Server and HttpListener (namespace HttpServer), written
// from MoviePoster/src/HttpParser.cs: modules are added, then Start listens; HTTP/1.1 over a TcpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HttpServer.BodyDecoders;
using HttpServer.Headers;
using HttpServer.Modules;

namespace HttpServer {
    public enum ProcessingResult { Continue, SendResponse, Abort, Stop }

    /// <summary>An address and port the server listens on once started.</summary>
    public class HttpListener {
        internal IPAddress Address;
        internal int Port;
        internal TcpListener Tcp;

        public static HttpListener Create(IPAddress address, int port) {
            return new HttpListener { Address = address, Port = port };
        }
    }

    public class Server {
        readonly List<IModule> modules = new List<IModule>();
        readonly List<HttpListener> listeners = new List<HttpListener>();
        public long MaxContentSize { get; set; } = 1000000;
        public bool _isStarted;

        /// <summary>Modules run in the order added, until one returns something other than Continue.</summary>
        public void Add(IModule module) { modules.Add(module); }
        public void Add(HttpListener listener) { listeners.Add(listener); }
        /// <summary>Request bodies stay raw in Request.Body (a MemoryStream); no caller reads decoded form fields.</summary>
        public void Add(MultiPartDecoder decoder) { }

        public bool Start(int backLog) {
            foreach (var listener in listeners) {
                var tcp = new TcpListener(listener.Address, listener.Port);
                tcp.Start(backLog);
                listener.Tcp = tcp;
                new Thread(() => Accept(tcp)) { IsBackground = true }.Start();
            }
            _isStarted = true;
            return true;
        }

        public void Stop(bool now) {
            _isStarted = false;
            foreach (var listener in listeners) {
                if (listener.Tcp != null) listener.Tcp.Stop();
                listener.Tcp = null;
            }
        }

        void Accept(TcpListener tcp) {
            try {
                while (true) {
                    TcpClient client = tcp.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        void Serve(TcpClient client) {
            try {
                using (client) {
                    client.ReceiveTimeout = 30000;
                    NetworkStream stream = client.GetStream();
                    var input = new BufferedStream(stream);
                    bool open = true;
                    while (open) {
                        string requestLine = ReadLine(input);
                        if (string.IsNullOrEmpty(requestLine)) return;
                        string[] parts = requestLine.Split(' ');
                        if (parts.Length < 3) return;
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (string line = ReadLine(input); !string.IsNullOrEmpty(line); line = ReadLine(input)) {
                            int colon = line.IndexOf(':');
                            if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                        string value;
                        headers.TryGetValue("Connection", out value);
                        bool keepAlive = parts[2] == "HTTP/1.0"
                            ? string.Equals(value, "keep-alive", StringComparison.OrdinalIgnoreCase)
                            : !string.Equals(value, "close", StringComparison.OrdinalIgnoreCase);
                        var context = new RequestContext(stream, parts[0], headers.TryGetValue("Host", out value) ? value : "localhost", parts[1]);
                        context.Response.Connection.Type = keepAlive ? ConnectionType.KeepAlive : ConnectionType.Close;

                        long length = headers.TryGetValue("Content-Length", out value) ? long.Parse(value) : 0;
                        if (length > MaxContentSize) {
                            context.Response.Status = HttpStatusCode.RequestEntityTooLarge;
                            context.Response.Connection.Type = ConnectionType.Close;
                        }
                        else {
                            if (length > 0 && headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase)) {
                                byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                                stream.Write(go, 0, go.Length);
                            }
                            var body = (MemoryStream)context.Request.Body;
                            var buffer = new byte[8192];
                            while (body.Length < length) {
                                int read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, length - body.Length));
                                if (read <= 0) return;
                                body.Write(buffer, 0, read);
                            }
                            body.Position = 0;
                            Process(context);
                        }
                        if (!keepAlive) context.Response.Connection.Type = ConnectionType.Close;
                        Send(stream, context);
                        open = context.Response.Connection.Type != ConnectionType.Close;
                    }
                }
            }
            catch (Exception) { } // bad request, client went away or stayed idle past the timeout: drop the connection
        }

        void Process(RequestContext context) {
            try {
                ProcessingResult result = ProcessingResult.Continue;
                foreach (IModule module in modules) {
                    result = module.Process(context);
                    if (result != ProcessingResult.Continue) break;
                }
                // Nobody answered and nothing was written: no such page or file.
                if (result == ProcessingResult.Continue && context.Response.Body.Length == 0)
                    context.Response.Status = HttpStatusCode.NotFound;
            }
            catch (Exception e) {
                context.Response.Body.Dispose();
                context.Response.Body = new MemoryStream(Encoding.UTF8.GetBytes(e.Message));
                context.Response.Status = HttpStatusCode.InternalServerError;
                context.Response.ContentType = new ContentTypeHeader("text/plain; charset=utf-8");
            }
        }

        static void Send(Stream stream, RequestContext context) {
            Response response = context.Response;
            using (Stream body = response.Body) {
                body.Position = 0;
                string head = "HTTP/1.1 " + (int)response.Status + " " + (string.IsNullOrEmpty(response.Reason) ? response.Status.ToString() : response.Reason) + "\r\n"
                    + "Content-Type: " + (response.ContentType != null ? response.ContentType.Value : "text/html; charset=utf-8") + "\r\n"
                    + "Content-Length: " + body.Length + "\r\n"
                    + "Connection: " + (response.Connection.Type == ConnectionType.Close ? "close" : "keep-alive") + "\r\n"
                    + response.Headers + "\r\n";
                byte[] bytes = Encoding.UTF8.GetBytes(head);
                stream.Write(bytes, 0, bytes.Length);
                if (context.Request.Method != "HEAD") body.CopyTo(stream);
                stream.Flush();
            }
        }

        static string ReadLine(Stream input) {
            var line = new MemoryStream();
            int b;
            while ((b = input.ReadByte()) != -1 && b != '\n') {
                if (b != '\r') line.WriteByte((byte)b);
            }
            if (b == -1 && line.Length == 0) return null;
            return Encoding.UTF8.GetString(line.ToArray());
        }
    }
}
