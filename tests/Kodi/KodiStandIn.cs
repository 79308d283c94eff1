/*
 * Tests fill Movies, PlayingMovieId and Labels, then point the code under test at HttpPort and
 * JsonPort. The constructor binds both listeners to free ports and starts one background thread
 * each. The HTTP thread serves one request per connection, one connection at a time, and builds
 * replies from that public state through Answer. The JSON thread keeps the most recent accepted
 * connection in Notifications, which Notify writes to. Dispose stops the listeners, so each
 * blocked AcceptTcpClient throws, its thread's loop ends in the catch, and Join returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Tests.Kodi
{
    // A plain Kodi on 127.0.0.1: JSON-RPC over HTTP at /jsonrpc (basic auth kodi/secret) answered from
    // the state below, and a JSON port that accepts the notification connection and can send on it.
    // Dispose stops both and waits for their threads.
    class KodiStandIn : IDisposable
    {
        public List<JObject> Movies = new List<JObject>();     // VideoLibrary movies, each with a movieid
        public int PlayingMovieId;                              // 0: no active player
        /// <summary>
        /// Answers for XBMC.GetInfoLabels; a label missing here is answered with an empty string.
        /// </summary>
        public Dictionary<string, string> Labels = new Dictionary<string, string>();
        readonly TcpListener http = new TcpListener(IPAddress.Loopback, 0), json = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Holds only the latest accepted connection and stays null until one arrives, so Notify
        /// needs the code under test to have connected first.
        /// </summary>
        public TcpClient Notifications;
        readonly Thread[] threads;
        /// <summary>
        /// Both ports are valid once the constructor has started the listeners.
        /// </summary>
        public int HttpPort => ((IPEndPoint)http.LocalEndpoint).Port;
        public int JsonPort => ((IPEndPoint)json.LocalEndpoint).Port;

        public KodiStandIn()
        {
            http.Start();
            json.Start();
            // Neither loop has an exit of its own; the exception from AcceptTcpClient after Stop
            // ends it and is swallowed.
            threads = new[] {
                new Thread(() => { try { while (true) Serve(http.AcceptTcpClient()); } catch { } }) { IsBackground = true },
                new Thread(() => { try { while (true) Notifications = json.AcceptTcpClient(); } catch { } }) { IsBackground = true } };
            foreach (Thread t in threads) t.Start();
        }

        public void Dispose()
        {
            http.Stop();
            json.Stop();
            // The notification connection is closed here; the threads are joined after the
            // listeners stop, since the stop is what ends their loops.
            Notifications?.Close();
            foreach (Thread t in threads) t.Join();
        }

        public void Notify(string method)
        {
            // The method name goes into the JSON unescaped, so it must be a plain name. With no id
            // the message is a JSON-RPC notification.
            byte[] bytes = Encoding.ASCII.GetBytes("{\"jsonrpc\":\"2.0\",\"method\":\"" + method + "\",\"params\":{}}");
            Notifications.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads one request and answers with Connection: close. Any exception, from parsing or
        /// from Answer, is logged, and the client is closed with no reply.
        /// </summary>
        void Serve(TcpClient client)
        {
            using (client)
            try
            {
                var reader = new StreamReader(client.GetStream());
                int length = 0;
                bool authorized = false;
                // The header loop ends at the blank line or at the end of the stream.
                for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                {
                    // "Content-Length:" is 15 characters, so the rest after trimming is the
                    // number, e.g. "Content-Length: 58" gives 58.
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                    // Only this exact header line (base64 of "kodi:secret") authorizes; otherwise
                    // the reply is 401 with an empty body.
                    if (line == "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("kodi:secret"))) authorized = true;
                }
                var body = new char[length];
                // Read may return fewer characters than asked, hence the loop until length are in.
                for (int read = 0; read < length;) read += reader.Read(body, read, length - read);
                string reply = "";
                if (authorized)
                {
                    JObject request = JObject.Parse(new string(body));
                    // A request without params is answered as if given an empty object.
                    JToken result = Answer((string)request["method"], (JObject)request["params"] ?? new JObject());
                    // A null from Answer becomes JSON-RPC error -32601, and the request id is
                    // echoed either way.
                    reply = new JObject { ["jsonrpc"] = "2.0", ["id"] = request["id"], [result == null ? "error" : "result"] = result ?? JObject.Parse("{\"code\":-32601,\"message\":\"Method not found.\"}") }.ToString();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                // Content-Length is the byte count of the UTF-8 body, not its character count.
                byte[] head = Encoding.ASCII.GetBytes((authorized ? "HTTP/1.1 200 OK" : "HTTP/1.1 401 Unauthorized") + "\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                client.GetStream().Write(head, 0, head.Length);
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex) { Console.WriteLine("Kodi stand-in: " + ex.Message); }
        }

        // Library replies carry only the requested properties, as Kodi's do.
        JObject Fields(JObject movie, JToken properties) =>
            new JObject(movie.Properties().Where(p => p.Name == "movieid" || p.Name == "label" || properties.Any(f => (string)f == p.Name)));

        /// <summary>
        /// Returns null for any method it does not know. playing is null when no movie has
        /// PlayingMovieId.
        /// </summary>
        JToken Answer(string method, JObject args)
        {
            JObject playing = Movies.FirstOrDefault(m => (int)m["movieid"] == PlayingMovieId);
            switch (method)
            {
                case "Player.GetActivePlayers":
                    // An empty array means nothing plays; otherwise there is a single video
                    // player, id 1.
                    return PlayingMovieId == 0 ? new JArray() : JArray.Parse("[{\"playerid\":1,\"type\":\"video\"}]");
                case "Player.GetItem":
                    // With no matching movie, playing["title"] throws, and Serve logs it and
                    // closes without a reply.
                    return new JObject { ["item"] = new JObject { ["id"] = PlayingMovieId, ["type"] = "movie", ["label"] = playing["title"] } };
                case "Application.GetProperties":
                    // The version is fixed at 19.4, whatever the test sets.
                    return JObject.Parse("{\"name\":\"Kodi\",\"version\":{\"major\":19,\"minor\":4,\"revision\":\"\",\"tag\":\"stable\"}}");
                case "XBMC.GetInfoLabels":
                    // Each requested label becomes a property of the same name.
                    return new JObject(args["labels"].Select(l => new JProperty((string)l, Labels.TryGetValue((string)l, out string v) ? v : "")));
                case "VideoLibrary.GetMovieDetails":
                    // First throws for an unknown movieid, so that request also gets no reply.
                    return new JObject { ["moviedetails"] = Fields(Movies.First(m => (int)m["movieid"] == (int)args["movieid"]), args["properties"]) };
                case "VideoLibrary.GetMovies":
                    // Every movie is returned, cut to the requested properties; only "properties"
                    // is read from the arguments.
                    return new JObject { ["movies"] = new JArray(Movies.Select(m => Fields(m, args["properties"]))) };
            }
            return null;
        }
    }
}
