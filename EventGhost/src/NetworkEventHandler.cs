using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace EventGhost
{
    /// <summary>
    /// Sends an event to the Network Event Receiver of an EventGhost host: a TCP connection that
    /// answers the greeting with a cookie, takes the MD5 of "cookie:password", then the payloads,
    /// the event name and "close".
    /// </summary>
    public static class NetworkEventHandler
    {
        public static void SendEventToNetworkEventReceiver(string host, int port, string password, string eventName, string[] payloads)
        {
            using (TcpClient client = new TcpClient(host, port))
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
                writer.Write("quintessence\n\r");
                string cookie = reader.ReadLine();
                writer.WriteLine(md5Hex(cookie + ":" + password));
                string answer = reader.ReadLine();
                if (answer != "accept")
                    throw new IOException("EventGhost refused the connection: " + answer);
                foreach (string payload in payloads)
                {
                    if (!string.IsNullOrEmpty(payload))
                        writer.WriteLine("payload " + payload);
                }
                writer.WriteLine(eventName);
                writer.WriteLine("close");
            }
        }

        private static string md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.ASCII.GetBytes(text)))
                    hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }
    }
}
