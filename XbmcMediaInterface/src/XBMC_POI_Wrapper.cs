/*
 * Watches an XBMC host for playback notifications and reports connection and playback changes
 * through events. startListening runs listenForXBMCNotifications on its own thread. That loop
 * calls ClientConnect to open a TCP socket to the JSON-RPC port, then reads the shared
 * clientStream once a second, scanning each chunk for Player.OnPlay or Player.OnStop and raising
 * the matching event. ClientConnect pings the host first and keeps retrying the socket until it
 * connects. It raises xbmcConnectionStatusChanged with a host description that
 * getConnectedHostProperties fetches over the HTTP port. stopListening clears the loop flag and
 * aborts the thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using MoviePosterCommon;
using XBMCRPC;
using MediaPlayerInterface;


namespace XbmcMediaInterface
{
    public class posterEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries the playback state to handlers of xbmcPlaybackStarted and xbmcPlaybackStopped; the
    /// listen loop sets status to playbackStarted or playbackStopped before raising.
    /// </summary>
    public class playbackEventArgs : EventArgs
    {
        public playbackStatus status { get; set; }
    }

    class XbmcNetworking
    {
        /// <summary>
        /// Bit flags filled in by wininet's InternetGetConnectedState; HasConnection tests only the
        /// OFFLINE bit, so the other values serve to name the remaining bits.
        /// </summary>
        [Flags]
        private enum ConnectionStatusEnum : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }
        [DllImport("wininet", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(ref ConnectionStatusEnum flags, int dw);

        IPAddress ipaddress;
        /// <summary>
        /// Port for the XBMC HTTP JSON-RPC client that getConnectedHostProperties builds; it is
        /// separate from the raw TCP notification port below.
        /// </summary>
        int httpPort;
        /// <summary>
        /// Port of the raw TCP socket on which XBMC pushes notifications; used by every
        /// ClientConnect call from the listen loop.
        /// </summary>
        int JSONRPCPort;
        public bool tcpConnected { get; internal set; }

        String xbmcusername;
        String xbmcpassword;
        /// <summary>
        /// Written by ClientConnect after a successful connect and read by the listen loop, so
        /// ClientConnect must have succeeded at least once before the loop reads it.
        /// </summary>
        NetworkStream clientStream;
        XBMCRPC.Client xbmcRPCclient;

        private Thread listenThread;
        /// <summary>
        /// Set by startListening and cleared by stopListening; the listen loop checks it once per
        /// pass, so a stop takes effect at the next check.
        /// </summary>
        private bool listenForXBMC;

        /// <summary>
        /// Each On... raiser copies the delegate to a local before the null check, so a subscriber
        /// that detaches between the check and the call cannot cause a null invocation.
        /// </summary>
        public event EventHandler xbmcCommandRecieved;
        protected virtual void OnXbmcCommandRecieved(EventArgs e)
        {
            EventHandler handler = xbmcCommandRecieved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised from the listen thread, not the caller's thread, whenever a received chunk
        /// contains Player.OnPlay.
        /// </summary>
        public event EventHandler xbmcPlaybackStarted;
        protected virtual void OnXbmcPlaybackStarted(EventArgs e)
        {
            EventHandler handler = xbmcPlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised from the listen thread when a chunk contains Player.OnStop and not Player.OnPlay.
        /// </summary>
        public event EventHandler xbmcPlaybackStopped;
        protected virtual void OnXbmcPlaybackStopped(EventArgs e)
        {
            EventHandler handler = xbmcPlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler xbmcProgressUpdated;
        protected virtual void OnXbmcProgressUpdated(EventArgs e)
        {
            EventHandler handler = xbmcProgressUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTheaterInfo;
        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            EventHandler handler = showTheaterInfo;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTrailer;
        protected virtual void OnShowTrailer(EventArgs e)
        {
            EventHandler handler = showTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler hideTrailer;
        protected virtual void OnHideTrailer(EventArgs e)
        {
            EventHandler handler = hideTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised by ClientConnect with a connectionStatusEventArgs holding the host address, the
        /// tcpConnected value and the host description string.
        /// </summary>
        public event EventHandler xbmcConnectionStatusChanged;
        protected virtual void OnXbmcConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = xbmcConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public XbmcNetworking(IPAddress ip, int port, int jsonport, String user, String pass)
        {
            ipaddress = ip;
            httpPort = port;
            JSONRPCPort = jsonport;
            xbmcusername = user;
            xbmcpassword = pass;
            // No socket is opened here; the object stays disconnected until startListening runs
            // the listen thread.
            tcpConnected = false;
        }

        /// <summary>
        /// The return value of InternetGetConnectedState is not consulted; the result rests only on
        /// whether the OFFLINE bit ends up set in flags, so a flags value of 0 counts as connected.
        /// </summary>
        static bool HasConnection()
        {
            XbmcNetworking.ConnectionStatusEnum flags = 0;
            InternetGetConnectedState(ref flags, 0);
            if ((flags & ConnectionStatusEnum.INTERNET_CONNECTION_OFFLINE) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Sends one ping with a TTL of 128, the don't-fragment option, a 32-byte zero buffer and a
        /// 10000 ms timeout. It returns true only when the reply status is Success. Any other
        /// status, a ping or socket exception, or a local offline state yields false, and every
        /// case except a non-Success reply also logs a message to the console.
        /// </summary>
        public static bool isHostOnline(IPAddress ipaddress)
        {
            string error = string.Empty;
            bool ret = false;
            System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions(128, true);
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            byte[] buffer = new byte[32];

            // The local offline check comes first so an offline machine skips the ping and its 10
            // second timeout.
            if (HasConnection())
            {
                try
                {
                    var reply = ping.Send(ipaddress, 10000, buffer, options);
                    if (reply != null)
                    {
                        switch (reply.Status)
                        {
                            case System.Net.NetworkInformation.IPStatus.Success:
                                ret = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        error = "Connection failed for an unknown reason...";
                    }
                }
                catch (System.Net.NetworkInformation.PingException e)
                {
                    error = string.Format("Connection Error: {0}", e.Message);
                }
                catch (System.Net.Sockets.SocketException f)
                {
                    error = string.Format("Connection Error: {0}", f.Message);
                }
            }
            else
            {
                error = "No Internet connection found...";
            }
            
            // A reply with a non-Success status, such as a timeout, leaves error empty, so that
            // case returns false without logging.
            if (error.Length > 0)
            {
                Console.WriteLine("Could not find " + ipaddress + " on the network. " + error);
            }
            
            return ret;
        }

        /// <summary>
        /// Starts the loop on a dedicated thread because ClientConnect and the blocking reads would
        /// otherwise hold up the caller.
        /// </summary>
        public void startListening()
        {
            /*tcp connection to listen for xbmc notifications*/
            try
            {
                listenForXBMC = true;
                listenThread = new Thread(listenForXBMCNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                Console.WriteLine("Failed to Start listening for xbmc Notifications");
            }
        }

        /// <summary>
        /// Clears the flag first so the loop would exit on its own, then aborts the thread, which
        /// may be blocked inside Read or Sleep.
        /// </summary>
        public void stopListening()
        {
            try
            {
                listenForXBMC = false;
                listenThread.Abort();
            }
            catch
            {
                Console.WriteLine("Failed to Stop listening for xbmc Notifications");
            }
        }

        /// <summary>
        /// Returns a TcpClient in every case. When the host answers the ping, it loops, building a
        /// fresh TcpClient each pass, until a connect succeeds. When the host does not answer, it
        /// returns the unconnected client made at the start. Each failed connect that changes
        /// tcpConnected raises a status event. getConnectedHostProperties is awaited through
        /// .Result, so each event blocks this thread on a further ping and an HTTP call.
        /// </summary>
        public System.Net.Sockets.TcpClient ClientConnect(IPAddress ip, int port)
        {
            bool connected = false;
            TcpClient netClient = new TcpClient();

            if (isHostOnline(ip))
            {
                while (!netClient.Connected)
                {
                    try
                    {
                        // A new client is made on each pass so a failed connect attempt does not
                        // carry into the next one.
                        netClient = new TcpClient();
                        IPEndPoint ipep = new System.Net.IPEndPoint(ip, port);
                        netClient.Connect(ipep);
                        connected = true;
                        connectionStatusEventArgs e = new connectionStatusEventArgs();
                        e.ipAddress = ip.ToString();
                        e.isConnected = tcpConnected;
                        e.connectedHostProperties = getConnectedHostProperties().Result;
                        OnXbmcConnectionStatusChanged(e);
                    }
                    catch (Exception e)
                    {
                        /*Unable to Connect*/
                        Console.WriteLine("TCP Listener Unable to Connect " + e.Message);
                        connected = false;

                        // Only a change is reported: tcpConnected goes from true to false once,
                        // and further failures in the same loop raise no more events.
                        if (tcpConnected != connected)
                        {
                            tcpConnected = connected;
                            connectionStatusEventArgs e2 = new connectionStatusEventArgs();
                            e2.ipAddress = ip.ToString();
                            e2.isConnected = tcpConnected;
                            e2.connectedHostProperties = getConnectedHostProperties().Result;
                            OnXbmcConnectionStatusChanged(e2);
                            playbackEventArgs playbackevent = new playbackEventArgs();
                            playbackevent.status = playbackStatus.playbackStopped;
                        }
                    }
                }

                try
                {
                    clientStream = netClient.GetStream();
                    // A 10 second read timeout lets the listen loop wake up and check
                    // listenForXBMC even when XBMC sends nothing.
                    clientStream.ReadTimeout = 10000;
                }
                catch { }
            }

            // When the host does not answer a ping, connected stays false, so a previously
            // connected state is reported as lost here.
            if (tcpConnected != connected)
            {
                tcpConnected = connected;
                connectionStatusEventArgs e = new connectionStatusEventArgs();
                e.ipAddress = ip.ToString();
                e.isConnected = tcpConnected;
                e.connectedHostProperties = getConnectedHostProperties().Result;
                OnXbmcConnectionStatusChanged(e);
                playbackEventArgs playbackevent = new playbackEventArgs();
                playbackevent.status = playbackStatus.playbackStopped;
            }
            return netClient;
        }

        /// <summary>
        /// Pings the host, then asks XBMC for its application name and version over JSON-RPC on
        /// httpPort and joins them as "name major.minor tag"; for example name XBMC with version
        /// 12.2 and tag stable gives "XBMC 12.2 stable". It returns "Unable to contact host" when
        /// the ping fails and "Error getting host properties" when any exception occurs.
        /// </summary>
        public async System.Threading.Tasks.Task<string> getConnectedHostProperties()
        {
            string connectedHostProperties = "";

            try
            {
                if (isHostOnline(ipaddress))
                {
                    connectedHostProperties = (ipaddress.ToString());
                    // A fresh client is built on each call from the stored address, HTTP port and
                    // credentials.
                    XBMCRPC.Client xbmcRPCclient = new Client(ipaddress.ToString(), httpPort, xbmcusername, xbmcpassword);

                    XBMCRPC.Application.Property.Name[] ApplicationPropertyList = 
                {
					XBMCRPC.Application.Property.Name.name,        // Build dependent XBMC name, for example XBMC
                    XBMCRPC.Application.Property.Name.version,     // Curent XBMC version
                };
                    XBMCRPC.Application.Property.Value ApplicationValues;
                    XBMCRPC.Application.Property.Value returnedValue = await xbmcRPCclient.Application.GetProperties(ApplicationPropertyList);
                    ApplicationValues = returnedValue;
                    connectedHostProperties = ApplicationValues.name + " " + ApplicationValues.version.major + "." + ApplicationValues.version.minor + " " + ApplicationValues.version.tag;
                }
                else 
                {
                    Console.WriteLine("xbmc host is offline");
                    connectedHostProperties = "Unable to contact host";
                }
            }
            catch(Exception e) 
            {
                Console.WriteLine("Error getting XBMC Properties: " + e.Message);
                connectedHostProperties = "Error getting host properties";
            }
            
            return connectedHostProperties;
        }
        
        /// <summary>
        /// The loop polls once a second. A disconnected client triggers ClientConnect, and a
        /// connected one gets a single read of up to 4096 bytes that is decoded as ASCII. The
        /// method is async void and runs as the thread's start routine, so the outer catch is the
        /// only thing that reports its failures.
        /// </summary>
        private async void listenForXBMCNotifications()
        {
            try
            {
                
                TcpClient xbmctcpClient = null;
                xbmctcpClient = ClientConnect(ipaddress, JSONRPCPort);

                Byte[] bytes = new Byte[4096];
                while (listenForXBMC)
                {
                    if (xbmctcpClient.Connected == false)
                    {
                        xbmctcpClient = ClientConnect(ipaddress, JSONRPCPort);
                    }
                    else
                    {
                        try
                        {
                            int i = 0;
                            try
                            {
                                if (clientStream.CanRead)
                                {
                                    // Read blocks for up to ReadTimeout (10 seconds) and returns
                                    // the count of bytes placed in the buffer, with 0 when the
                                    // peer has closed the stream.
                                    i = clientStream.Read(bytes, 0, 4096);
                                }
                            }
                            catch (Exception e)
                            {
                                // A read timeout arrives as an IOException wrapping a
                                // SocketException with TimedOut; mapping it to -1 keeps the
                                // connection, because neither the close branch nor the parse
                                // branch runs. Any other exception leaves i at 0 and forces a
                                // reconnect.
                                SocketException se = e.InnerException as SocketException;
                                if (se != null && se.SocketErrorCode == SocketError.TimedOut)
                                    i = -1;
                            }

                            // Zero bytes means the peer closed the stream or the read failed;
                            // swapping in an unconnected TcpClient makes the next pass
                            // reconnect.
                            if (i == 0)
                            {
                                xbmctcpClient.Close();
                                xbmctcpClient = new TcpClient();
                            }
                            if (i > 0)
                            {
                                ASCIIEncoding asen = new ASCIIEncoding();
                                string response = asen.GetString(bytes, 0, i);
                                // The chunk is scanned for substrings only, without parsing the
                                // JSON; OnPlay is tested first, so a chunk holding both
                                // notifications raises only the started event.
                                if (response.Contains("Player.OnPlay"))
                                {
                                    playbackEventArgs e = new playbackEventArgs();
                                    e.status = playbackStatus.playbackStarted;
                                    OnXbmcPlaybackStarted(e);
                                }
                                else if (response.Contains("Player.OnStop"))
                                {
                                    playbackEventArgs e = new playbackEventArgs();
                                    e.status = playbackStatus.playbackStopped;
                                    OnXbmcPlaybackStopped(e);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error recieving status from xbmc....");
                        }
                    }

                    // The one-second pause applies after every pass, including reconnect attempts,
                    // so it caps the rate of retries and reads.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("TCP Listener Failed - " + e.Message);
            }
        }
    }
}
