using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Tmdb
{
    // A stand-in web server on 127.0.0.1 (free port) for TMDb, GiantBomb, Sonarr and Radarr.
    // A route "/path?a=1" answers requests to /path whose query holds a=1; others get 404.
    // Every request to the services' paths (/3/ TMDb, /api/ the others, /img/ images) is kept as
    // "target X-Api-Key" for the tests to read; others (an earlier test's client on a reused port)
    // are not counted. Dispose stops it and its thread.
    sealed class StandIn : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<Tuple<string, int, string>> routes = new List<Tuple<string, int, string>>();
        public readonly List<string> Requests = new List<string>();
        readonly Thread thread;

        public StandIn()
        {
            listener.Start();
            thread = new Thread(() => { try { while (true) Serve(listener.AcceptTcpClient()); } catch (Exception) { } }) { IsBackground = true };
            thread.Start();
        }

        public string Host => "127.0.0.1";
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public string Url => "http://127.0.0.1:" + Port;

        public StandIn Answer(string route, string json, int status = 200)
        {
            lock (routes) routes.Add(Tuple.Create(route, status, json));
            return this;
        }

        static bool Matches(string route, string target)
        {
            string[] r = route.Split('?'), t = target.Split('?');
            string[] query = t.Length > 1 ? t[1].Split('&') : new string[0];
            return r[0] == t[0] && (r.Length == 1 || r[1].Split('&').All(query.Contains));
        }

        void Serve(TcpClient client)
        {
            using (client)
            try
            {
                client.ReceiveTimeout = 5000;
                Stream s = client.GetStream();
                var head = new StringBuilder();
                int b;
                while (!head.ToString().EndsWith("\r\n\r\n") && (b = s.ReadByte()) >= 0) head.Append((char)b);
                string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
                string target = lines[0].Split(' ')[1];
                string key = lines.Where(l => l.StartsWith("X-Api-Key:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(10).Trim()).FirstOrDefault();
                Tuple<string, int, string> answer;
                lock (routes)
                {
                    if (new[] { "/3/", "/api/", "/img/" }.Any(target.StartsWith))
                        Requests.Add(target + " " + key);
                    answer = routes.FirstOrDefault(r => Matches(r.Item1, target)) ?? Tuple.Create("", 404, "{}");
                }
                byte[] body = Encoding.UTF8.GetBytes(answer.Item3);
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + answer.Item2 + " X\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                s.Write(reply, 0, reply.Length);
                s.Write(body, 0, body.Length);
            }
            catch (Exception) { }   // not a request: dropped
        }

        public void Dispose()
        {
            listener.Stop();
            thread.Join();
        }
    }
}
