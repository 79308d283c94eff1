/*
 * Lets library tests run their own network code against canned answers on the loopback interface.
 * The constructor starts an accept thread that hands each connection to a Serve thread of its own.
 * It points both the WebClient default proxy and HTTPS_PROXY at the listener, and once per process
 * makes the embedded certificate trusted by one TLS handshake through itself. Serve reads one
 * request head, unwraps a CONNECT tunnel into TLS, looks the URL up in the shared routes
 * dictionary and writes a single response before closing. Answer may be called while threads
 * serve, since routes is concurrent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Tests.Libraries
{
    // One stand-in on 127.0.0.1 for a library test: a plain HTTP server, an HTTP proxy for the
    // libraries' fixed http hosts, and for CONNECT a TLS end point for their fixed https hosts.
    // Answers (string or byte[]) are keyed by the full URL ("/path" for direct requests); others get 404.
    // Dispose stops it, waits for its threads and puts the proxy settings back.
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Written by test threads through Answer and read by Serve threads at the same time. A
        /// missing key gives a 404 with an empty body.
        /// </summary>
        readonly ConcurrentDictionary<string, object> routes = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Port 0 lets the system choose a free port; Port reads it back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Holds the accept thread and every Serve thread so Dispose can join them. It is locked
        /// because the accept thread adds to it while Dispose may be walking it.
        /// </summary>
        readonly List<Thread> threads = new List<Thread>();
        readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        // Self-signed, CN "Tests stand-in", SAN webservice.fanart.tv and api.github.com, no password.
        static readonly X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(
            "MIIJiQIBAzCCCU8GCSqGSIb3DQEHAaCCCUAEggk8MIIJODCCA+8GCSqGSIb3DQEHBqCCA+AwggPcAgEAMIID1QYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQI4cVYfvjybFQCAggAgIIDqJzeENN8y6q44wzt98CllVIYatfKVyem4q0fcDoCN5kU/YEJYtV/7Rg8z7krRcUZN7mPyGniorv46gXg2lhykBMZ4GEtF5npK+IY4Oj+J5OPnD8h7sas33tp+qeVXWdqwhJaiL2r9Sc8OvMfsOkmNJistIouacWaJ6Q4sRhWROhs9ZGVT2c4PAI7RuG645W1ydmAYPngni2mdpNXwvte4A2HMwEtRl02CAFGGYCydVQrmLXdMG4JfP9bbWBA8FziLj72aIiM/X6tS594VhE9QzEKOS3v8Emk1xZVlNaId2c9iFMOgKBz5Ra4U+Mfs/2vmxD/a3ye2u3rP2lqrhMfJToItf3rMS8fYZvYo6o0GsJgUVT97maOIFphLcFEIFBNtOM6M1GwDVhz94HWU4wNRE4QxoGaTT/tOCxKDrdR2llF2LFkDXCBLnap9eGRBW+RBKdIRpZtDzFfHy5r4bUR5nxjGhYPUz3ZzceMOHpUi9zM3vXZZUYijrrArTES7Ohdskp2NmRDtMdnNNRdwx7kPubC7snRY7LSU9VVB6sLlrlhN5l/31O35AJvDFErg9Wa8ZQLvp4mxA381vmoFDwuzBJZTpBrcQ9VHtlof879ByhVPWTrJdr4aNRoln87TsFjAwsV3IYnMPeSxSvNLEI76NDE5pGo8Z0nOhJxtPpW3bNd8Am5k0X1PDmMXDWn2CIVooXESKO/zYwYknDmKNU9NHYkG2QqJAdCuTQJpubms7UZe/EFfnS10MPd0P+A+hI1T5vgALcGYuudpuiNjlcL45e+mpBY83CQsfLuDTP4g99sjknw9ftNIjrxmF9LRUMhHF61ns4L1ugKR7629oSWODTCPxSgdG43rU+hKeexCE636vDjoZAb42niHyFHvfPIvJvQTbT6wlf3q+MXZa2axhqEXhs13M1/+WwDHzRKPi9ZgUs0z1Fu6dIB/obZBxMehk8PurvpC/RUUG1i2NZ0YUgvOaKGYBviRWrFfN13gImJoDt2wmwy19XkoKk8X8r53JgfvRiP735aXvx3gHarTxEc9V8YL3SI9SEgo6onQMfo1uAdbAdOaaMMbB7PJTNmQb7J9B0Gli0WB+8OowUcqsIrMhWuzDtlVzJbowzrxl4yM50hUd9wBMDuhOlNKEWDSLt15OSJszL1mojdB3AiQVcbGci4G6OHFUuvLmIlHJFGo2YSblhNdkWnlhFDRwMfSRznCuVzlgkVPEATi96s8GO1nnNrafXbDzCCBUEGCSqGSIb3DQEHAaCCBTIEggUuMIIFKjCCBSYGCyqGSIb3DQEMCgECoIIE7jCCBOowHAYKKoZIhvcNAQwBAzAOBAg1W8kB4JeLOgICCAAEggTIHVpzF1Gqiq295ZD6egTO07S3t0wd6/c0d/3lZ5YhdsRHsLjLYsQUC67RvQkN3g//tI0ef/jt/P/vw7OzS9jIZX2SwNXAhB9MH3b/Zi83K9Y2ZjLL6lKuXYoy24oA3Q0L+xpy29LVlSy6hFrVQ1yquGGOdgS/gQUbxAqdRXBbfYwIgWegF/2zF6POchWhPflROl+M1kBi1nIE+tXDNJGLv4cJrbegcLYk/KvilAuqlPmYzrPm7I6BVQzdrOmbiemxeyCiL8Gwuq2/KCJFxLAobVc0j0D3no17N7M79WBYPZP11eU2VroXVNBJk0i6/8IAq/VwWPHpBqwahOfxJuAWTLI0Fodk5Vdn3VotGJJnNmeM9XxKQfZcLGU7UwwOgEsDQj6NEGud6lT5sUy4O2sb3ODpdNl+eqnf7VNpjZvwyRr+AHvB4SSn9s2eQZZEy+p6A5aB9eGseSznkJIz47fCFCvtUfne4CoMe6VQcZEL8HcoFJmIjeP5BK1rUCu0lYIhi8hvjSrdE0mYm865phm73u0/lIjIzSNrEenlrAEds6CPbiXiVNdDW0Fkd7X2Mn8akiZshuCsstwRBlZewino2ACbiiFGJejX8h46Y8tKox0XrXWVWiRyfVlUlj/RXRwdFsUp/lJ3Ma97AoTarM8MnuwsvFYkPQbtd3KcegN5HHpsww7P5EIRHQg8WhETXKyKbBJeaPwU93cWuqNtvsewxZTQgWqvzyzWGHWyssSYVGZ7FsysPOytwI6bjpFj5sSkfMtGhPkUd4rGOyOkoD+dvdf9efE4FPNva8913Rczh+R3PMSO4/iAzpxLThK9YSZGQ//ld5bRHnUH7KGFxI+dqv343rBryV4Nl8DrE7tkoAusq/sy2KyDPHrUuM+vKqz74shNuYVjH+zrMhbVC0TYROsKWpwiseaRJSsErJftDZ8xSlE32C/4mC7Tea4E2q2qFrRO0RkoelIArKwEkUWtfAKEFokFGjsjDlCJrpEaACW1GZEa9LNOTnb6/VgbU8ei7ItiSUda6D3s5DWKMN2DR8N0Xjet/rAhWAZeNiPd8SxoAkb41S14S4g85pwHkLgmEPtsNo5OloPjIUplxTZcOeanL2njDRovNFkzP7Z/I+mY+9SMNTEfg06LbUwrPJlHbfcQ0XSZP3cXjPe1m3kwpMgEQbS3KIvCm3KRw3dEdaSMCU1cibBajlsFNNIoWFyGG3RxS3moH5F3fd7MkH02RRYKZylMvdfqS/b6avV3rEnt3cBhtuEyr5wKOO4frzU37B3vzcKS/LYi7ZAXdgXmPyNUs7gKWboBiTsa/dQMyg2yJdQ2Go/uw4aykqldTY8W1IhhQqJREPk/PundbEyTi8BJRZlLOY4MhSb5vCtYA5dMI4fLVzmk5hGX2rnE3KbtCeW+B52Oi7A1b66TiJDPTXO7+6juHhzhyTJRZ2BspuwIYnMe8MFNmeexEA7Wk0k22EuVd+qsvObYIs4tY81f8gSOJ1yHV5yWdo0a3XSzzDV9ZbARvi5neJfQf14h3YwzRZfbY7gqQ7QFyfzfVB5MOp+6RYUUm2hHNHLZWPyfJeGoDY29H2XKZb8CbcsZcJFKKUTZIyt3HlhDIbO2eB9K7IDDCW2JQD/uMSUwIwYJKoZIhvcNAQkVMRYEFBrrsU7L8YMUwv7yjbLqOJJdEwXCMDEwITAJBgUrDgMCGgUABBSVfBCpJZ2rT+94UCzSxc6/MerI5AQI5igHE26auoECAggA"), "");

        static bool trusted;

        // Serves answer at url from now on; returns the stand-in's port.
        public int Answer(string url, object answer)
        {
            // A later call for the same URL replaces the earlier answer.
            routes[url] = answer;
            return Port;
        }

        public StandIn()
        {
            // Must start before Port is read or the proxy string built, since only a listening
            // socket has its chosen port.
            listener.Start();
            // The accept loop ends when Dispose calls Stop and AcceptTcpClient throws. That
            // exception is swallowed so the thread simply exits.
            start(() => { try { while (true) { var c = listener.AcceptTcpClient(); start(() => Serve(c)); } } catch (Exception) { } });
            string proxy = "http://127.0.0.1:" + Port;
            // Mono's WebClient reads http_proxy only once per process (maybe before now), so its
            // default proxy is set directly; its HttpClient (Octokit) reads HTTPS_PROXY per handler.
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Environment.SetEnvironmentVariable("HTTPS_PROXY", proxy);
            Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1,localhost");
            // Later instances stop here, after the per-instance proxy settings above have already
            // been applied.
            if (trusted)
                return;
            trusted = true;
            // Mono's TLS trusts the roots in $XDG_CONFIG_HOME/.mono/new-certs/Trust/<subject hash>.0
            // (what "cert-sync --user" writes) and fixes that folder at its first handshake: put the
            // certificate in a folder of our own for that handshake. 5c03dc6c = openssl x509 -hash.
            string config = Path.Combine(Path.GetTempPath(), "Tests.Libraries.config"), trust = Path.Combine(config, ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            // Writes the certificate's DER bytes as PEM text on a single base64 line, under the
            // file name the comment above gives.
            File.WriteAllText(Path.Combine(trust, "5c03dc6c.0"), "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(cert.RawData) + "\n-----END CERTIFICATE-----\n");
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Changed only for the one handshake below; the finally puts the old value back even
            // if the request fails.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            // Gives the priming request a 200 answer. The request goes through the default proxy
            // set above, so it reaches this listener as a CONNECT.
            routes["https://api.github.com/"] = "{}";
            try { new WebClient().DownloadString("https://api.github.com/"); }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old); }
        }

        void start(ThreadStart work)
        {
            // Background threads cannot keep the process alive on their own.
            var thread = new Thread(work) { IsBackground = true };
            lock (threads) threads.Add(thread);
            thread.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            // Waits for the accept loop, which Stop has just ended, and for each Serve thread,
            // which ends after its one response.
            lock (threads) threads.ForEach(t => t.Join());
            WebRequest.DefaultWebProxy = oldProxy;
            // HTTPS_PROXY is cleared, not set back to an earlier value.
            Environment.SetEnvironmentVariable("HTTPS_PROXY", null);
        }

        /// <summary>
        /// Reads one byte at a time up to the blank line that ends the head, so nothing past it is
        /// consumed. The same stream can then be handed to SslStream. At end of stream it returns
        /// whatever was read; bytes become chars one to one.
        /// </summary>
        static string ReadHead(Stream s)
        {
            var sb = new StringBuilder();
            int b;
            while (!sb.ToString().EndsWith("\r\n\r\n") && (b = s.ReadByte()) >= 0) sb.Append((char)b);
            return sb.ToString();
        }

        void Serve(TcpClient c)
        {
            Stream s = c.GetStream();
            try
            {
                string[] head = ReadHead(s).Split(' ');
                string url = head[1];
                if (head[0] == "CONNECT")
                {
                    // The tunnel is acknowledged in plain text before the client begins its TLS
                    // handshake on the same socket.
                    Write(s, "HTTP/1.1 200 Connection established\r\n\r\n");
                    var tls = new SslStream(s);
                    // s is replaced first, so the response below and the Dispose in finally both
                    // go through the TLS layer.
                    s = tls;
                    tls.AuthenticateAsServer(cert);
                    url = "https://" + url.Replace(":443", "") + ReadHead(s).Split(' ')[1];
                }
                // On a miss the URL is logged and answer stays null, which selects the 404 below.
                if (!routes.TryGetValue(url, out object answer)) Console.WriteLine("stand-in: no answer for " + url);
                // A byte[] answer is sent as it is, a string is UTF-8 encoded, and a null answer
                // becomes an empty body.
                byte[] body = answer as byte[] ?? Encoding.UTF8.GetBytes((string)answer ?? "");
                // Every response claims JSON and closes the connection, so each connection carries
                // exactly one request.
                Write(s, (answer == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Type: application/json\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n");
                s.Write(body, 0, body.Length);
                s.Flush();
            }
            catch (Exception e) { Console.WriteLine("stand-in: " + e.Message); }
            finally
            {
                // When a tunnel was made, s is the SslStream, so this disposes the TLS layer too.
                s.Dispose();
                c.Close();
            }
        }

        /// <summary>
        /// text.Length serves as the byte count, which holds because ASCII gives one byte per char.
        /// </summary>
        static void Write(Stream s, string text) => s.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
    }
}
