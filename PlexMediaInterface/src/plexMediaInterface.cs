/*
 * Connects to a Plex Media Server and reports what one chosen client device is playing to a host
 * poster application, through the host's media player plugin interface. The connection is made
 * either directly by address and port or through a myPlex account. setPluginConfigLocation writes
 * a default XML template when no config exists, and loadSettings then reads it into private
 * fields, so the two must be called in that order. InitInterface starts a background thread that
 * builds the shared ConnectionManager and raises a connection-status event. Once startListening
 * runs, a polling thread calls getPlaybackStatus every second and raises PlaybackStarted or
 * PlaybackStopped on transitions; the progress, now-playing and artwork methods all find the
 * watched device's video or track in the connection manager's now-playing lists. A separate test
 * path builds a temporary connection manager from unsaved settings and reports its result only
 * through testMediaPlayerConnectionStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Reflection;
using System.Net;
using System.Xml.XPath;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using JimBobBennett.RestAndRelaxForPlex;
using JimBobBennett.JimLib.Xamarin;
using JimBobBennett.JimLib.Xamarin.Timers;
using JimBobBennett.JimLib.Xamarin.Network;
using JimBobBennett.JimLib.Xamarin.Images;
using JimBobBennett.JimLib.Xamarin.Win;
using JimBobBennett.JimLib.Xamarin.Win.Network;
using JimBobBennett.JimLib.Xamarin.Net45.Images;
using JimBobBennett.RestAndRelaxForPlex.Caches;
using JimBobBennett.RestAndRelaxForPlex.Connection;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects;
using Directory = JimBobBennett.RestAndRelaxForPlex.PlexObjects.Directory;


namespace PlexMediaInterface
{
    /// <summary>
    /// Implements the host's media player plugin contract. One instance holds one connection
    /// manager, which every query method reads, and the watched device setting, which every query
    /// method matches against.
    /// </summary>
    public class plexMediaInterface : MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface
    {
        public event System.EventHandler<EventArgs> AddToLog;

        #region variables
        /// <summary>
        /// Starts as a random GUID in the constructor and is replaced by the plugin's folder name
        /// in loadSettings. connectoPlex copies it into connection status events so the host can
        /// tell which plugin reported.
        /// </summary>
        string pluginID;
        /// <summary>
        /// Set at the start of connectoPlex and cleared at its end, even after a caught failure.
        /// InitInterface checks it so that it does not start a second connect thread while one is
        /// still running.
        /// </summary>
        bool connectioninProgress;
        System.Threading.Thread listenThread;
        /// <summary>
        /// The last status the listen loop announced. Each poll is compared with it to detect a
        /// transition, so an event fires once per change and not on every poll.
        /// </summary>
        MediaPlayerInterface.playbackStatus playStatus;
        bool listenForMediaPlayer;

        /// <summary>
        /// Reset to false by the constructor and by InitInterface; outside code can read it but
        /// only this assembly can set it.
        /// </summary>
        public bool tcpConnected
        {
            get;
            internal set;
        }
        /// <summary>
        /// When true, getPosterLibrary fills the poster list from the server's movie sections;
        /// loaded from the "uselibrary" setting.
        /// </summary>
        public bool getposterlistfromlibrary;
        /// <summary>
        /// Chooses recently added items over the whole library in getPosterLibrary. It defaults to
        /// true only until loadSettings reads the "onlyrecent" setting.
        /// </summary>
        public bool onlygetrecentfromlibrary = true;
        /// <summary>
        /// Passed to ConnectToServerAsync on the direct-server path only; the myPlex path ignores
        /// it.
        /// </summary>
        public bool usehttps;
        /// <summary>
        /// Passed to the TmdbConnection built in both connectoPlex and testconnectionasync.
        /// </summary>
        public const string TMDbApiKey = "YOUR_TMDB_API_KEY";
        private string ApplicationVersion;
        private bool active;
        /// <summary>
        /// Defaults to true, so if settings were never loaded connectoPlex takes the myPlex branch,
        /// using whatever username and password fields hold.
        /// </summary>
        private bool UseMyPlex = true;
        private MediaPlayerInterface.MediaPlayerSettings pluginSettings = new MediaPlayerInterface.MediaPlayerSettings();
        /// <summary>
        /// Duration of the item last seen by getVideoProgress or getTrackProgress. A different
        /// duration is treated as a new item and raises PlaybackStarted. InitInterface resets it to
        /// 0.
        /// </summary>
        private double medialength;
        /// <summary>
        /// A comma-separated list when matching videos, where each entry may be a player title,
        /// address or machine identifier. When matching tracks, the whole string is compared with
        /// the player title only.
        /// </summary>
        private string deviceIDtoWatch;
        private string ServerAddress;
        private string xplextoken;
        private int ServerPort;
        private int priority;
        /// <summary>
        /// Default settings written to config.xml by setPluginConfigLocation when the file is
        /// missing. Each entry carries an order, a data type, a name, a description and default
        /// data, and the names match the cases handled in loadSettings.
        /// </summary>
        const string defaultconf = "<?xml version=\"1.0\"?>\r\n<settings>\r\n  <setting>\r\n    <settingorder>2</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>serveraddress</settingname>\r\n    <settingdescription>IP address of the Plex server</settingdescription>\r\n    <settingdata>127.0.0.1</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>4</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>deviceidtowatch</settingname>\r\n    <settingdescription>Device for the Plex Client to watch</settingdescription>\r\n    <settingdata>My Device</settingdata>\r\n  </setting>\r\n\r\n  <setting>\r\n    <settingorder>3</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>serverport</settingname>\r\n    <settingdescription>Network port the Plex server is running on</settingdescription>\r\n    <settingdata>32400</settingdata>\r\n  </setting>\r\n\r\n  <setting>\r\n    <settingorder>5</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>x-plex-token</settingname>\r\n    <settingdescription>x-plex-token authentication string</settingdescription>\r\n    <settingdata>\r\n    </settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>6</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>usemyplex</settingname>\r\n    <settingdescription>Connect Using myPlex</settingdescription>\r\n    <settingdata>True</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>8</settingorder>\r\n    <datatype>maskedstring</datatype>\r\n    <settingname>myplexpassword</settingname>\r\n    <settingdescription>myPlex Password</settingdescription>\r\n    <settingdata>\r\n    </settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>7</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>myplexusername</settingname>\r\n    <settingdescription>myPlex Username</settingdescription>\r\n    <settingdata>testuser</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>0</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>active</settingname>\r\n    <settingdescription>Indicates whether this plugin should be active</settingdescription>\r\n    <settingdata>false</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>1</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>priority</settingname>\r\n    <settingdescription>Plugin Priority. A lower Value indicates a higher priority.</settingdescription>\r\n    <settingdata>2</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>9</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>uselibrary</settingname>\r\n    <settingdescription>Indicates whether this plugin should be used to populate the poster list from the PLEX movie library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n<setting>\r\n   <settingorder>10</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>onlyrecent</settingname>\r\n    <settingdescription>Indicates whether only recently added movies should be loaded from the PLEX library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n<setting>\r\n   <settingorder>11</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>usehttps</settingname>\r\n    <settingdescription>Indicates whether https should be used to establish connection.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n</settings>";
        /// <summary>
        /// A variant of the template that leaves out the serveraddress, serverport, x-plex-token
        /// and usemyplex entries, renumbers the order and sets priority to 1.
        /// </summary>
        const string defaultconf_onlymyplex = "<?xml version=\"1.0\"?>\r\n<settings>\r\n  <setting>\r\n    <settingorder>3</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>deviceidtowatch</settingname>\r\n    <settingdescription>Device for the Plex Client to watch</settingdescription>\r\n    <settingdata>My Device</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>6</settingorder>\r\n    <datatype>maskedstring</datatype>\r\n    <settingname>myplexpassword</settingname>\r\n    <settingdescription>myPlex Password</settingdescription>\r\n    <settingdata>\r\n    </settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>5</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>myplexusername</settingname>\r\n    <settingdescription>myPlex Username</settingdescription>\r\n    <settingdata>testuser</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>0</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>active</settingname>\r\n    <settingdescription>Indicates whether this plugin should be active</settingdescription>\r\n    <settingdata>false</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>1</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>priority</settingname>\r\n    <settingdescription>Plugin Priority. A lower Value indicates a higher priority.</settingdescription>\r\n    <settingdata>1</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>7</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>uselibrary</settingname>\r\n    <settingdescription>Indicates whether this plugin should be used to populate the poster list from the PLEX movie library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n<setting>\r\n   <settingorder>8</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>onlyrecent</settingname>\r\n    <settingdescription>Indicates whether only recently added movies should be loaded from the PLEX library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n<setting>\r\n   <settingorder>9</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>usehttps</settingname>\r\n    <settingdescription>Indicates whether https should be used to establish connection.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n</settings>";

        /// <summary>
        /// Stays null until connectoPlex assigns it. getPlaybackStatus treats null as "not
        /// connected" and starts a reconnect, and the other query methods get no match from the
        /// device lookups in that case.
        /// </summary>
        private ConnectionManager connectionManager = null;
        public event EventHandler mediaPlayerCommandRecieved;
        /// <summary>
        /// Each raiser copies the delegate to a local before the null check, so a handler removed
        /// on another thread between the check and the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            var handler = this.mediaPlayerCommandRecieved;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Raised by the listen loop on a change to Playing, and by getVideoProgress and
        /// getTrackProgress whenever the media duration changes.
        /// </summary>
        public event EventHandler PlaybackStarted;
        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            var handler = this.PlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Raised by the listen loop on a change to Stopped, and by the progress helpers when the
        /// duration drops to zero or progress reaches the end threshold.
        /// </summary>
        public event EventHandler PlaybackStopped;
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            var handler = this.PlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler ProgressUpdated;
        protected virtual void OnProgressUpdated(EventArgs e)
        {
            var handler = this.ProgressUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTheaterInfo;
        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            var handler = this.showTheaterInfo;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            var handler = this.showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler showTrailer;
        protected virtual void OnShowTrailer(EventArgs e)
        {
            var handler = this.showTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler hideTrailer;
        protected virtual void OnHideTrailer(EventArgs e)
        {
            var handler = this.hideTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Raised by connectoPlex after a connect attempt, and by getPlaybackStatus each time it
        /// finds no connection manager.
        /// </summary>
        public event EventHandler mediaPlayerConnectionStatusChanged;
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            var handler = this.mediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Raised only by testconnectionasync, so this is the only way a settings test reports its
        /// outcome.
        /// </summary>
        public event EventHandler testMediaPlayerConnectionStatusChanged;
        protected virtual void OnTestMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            var handler = this.testMediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// ClientName, DeviceName and DeviceID are filled at the end of loadSettings.
        /// </summary>
        private string ClientName;
        private string DeviceName;
        private string DeviceID;
        /// <summary>
        /// Read from the myplexusername and myplexpassword settings and passed to
        /// ConnectToMyPlexAsync.
        /// </summary>
        string MyPlexUsername;
        string MyPlexPassword;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Sets a default device to watch that loadSettings later replaces from the
        /// "deviceidtowatch" setting.
        /// </summary>
        public plexMediaInterface()
        {
            this.pluginID = Guid.NewGuid().ToString();
            this.deviceIDtoWatch = "THINKPAD";
            this.playStatus = MediaPlayerInterface.playbackStatus.Stopped;
            this.connectioninProgress = false;
            this.tcpConnected = false;
        }
        /// <summary>
        /// Resets the playback state and starts connectoPlex on a new thread unless a connect is
        /// already running. It returns true in every case, because a failure to start the thread is
        /// only logged; the real result arrives later through mediaPlayerConnectionStatusChanged.
        /// </summary>
        public bool InitInterface()
        {
            try
            {
                this.medialength = 0;
                this.playStatus = MediaPlayerInterface.playbackStatus.Stopped;
                this.tcpConnected = false;
                if (!this.connectioninProgress)
                {
                    this.playStatus = MediaPlayerInterface.playbackStatus.Stopped;
                    // connectoPlex is async void, so this thread returns at the first await that
                    // does not finish at once and the rest runs as a continuation.
                    // connectioninProgress stays true until that continuation ends.
                    new Thread(new ThreadStart(this.connectoPlex)) { Name = "Connect Thread" }.Start();

                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("Error initializing Plex Interface: " + ex.Message);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Lowercases the command, but both branches do nothing, so every command returns an empty
        /// string.
        /// </summary>
        public string executeCommand(string command, string[] args)
        {
            command = command.ToLower();
            switch (command)
            {
                case "test_connection":
                    break;
                default:
                    break;
            }

            return "";
        }

        /// <summary>
        /// Builds a fresh ConnectionManager, stores it in the shared field, connects it by myPlex
        /// or by direct address, and then raises a connection status event with a matching icon.
        /// Any exception is logged, and connectioninProgress is then cleared.
        /// </summary>
        private async void connectoPlex()
        {
            try
            {
                playStatus = MediaPlayerInterface.playbackStatus.Stopped;
                this.connectioninProgress = true;

                // One RestConnection is shared by the TVDB, TMDb, image and myPlex helpers, and
                // all of them feed the ConnectionManager.
                var restConnection = new RestConnection();
                var tvdbConnection = new TvdbConnection(restConnection);
                var tmdbConnection = new TmdbConnection(restConnection, TMDbApiKey);
                var imageHelper = new ImageHelper(restConnection);
                var myPlexConnection = new MyPlexConnection(restConnection);
                var localServerDiscovery = new LocalServerDiscovery();

                // The field is assigned before any await, so polling code on other threads can
                // already see a non-null manager while the connection is still being made.
                this.connectionManager = new ConnectionManager(
                    new JimBobBennett.JimLib.Xamarin.Timers.Timer(), new LocalServerDiscovery(), restConnection, myPlexConnection,
                    new TvdbCache(tvdbConnection), new TmdbCache(tmdbConnection),
                    new NowPlaying(imageHelper));

                // myPlex logs in with the account credentials; otherwise the configured address,
                // port, https flag and token are used.
                if (this.UseMyPlex)
                {
                    Console.WriteLine("Connecting to MyPlex...");
                    await connectionManager.ConnectToMyPlexAsync(this.MyPlexUsername, this.MyPlexPassword);
                }
                else
                {
                    if (usehttps) { Console.WriteLine("Connecting to local Plex Server using https: " + ServerAddress + " on " + ServerPort); }
                    else { Console.WriteLine("Connecting to local Plex Server: " + ServerAddress + " on " + ServerPort); }
                    await connectionManager.ConnectToServerAsync(ServerAddress, ServerPort, usehttps, xplextoken);
                }

                Console.WriteLine("Connecting...");
                // Runs after the source has been chosen above; the server connections read below
                // come from this step.
                await connectionManager.ConnectAsync();

                Console.WriteLine("Waiting for videos...");

                MediaPlayerInterface.connectionStatusEventArgs cse = new MediaPlayerInterface.connectionStatusEventArgs();
                cse.pluginID = this.pluginID;
                cse.isConnected = false;
                cse.connectedHostProperties = "";
                string iconnameppendix = "";
                // Each pass overwrites the event data, so only the last server connection decides
                // isConnected. With no server connections, isConnected stays false and the host
                // text stays empty.
                foreach (ServerConnection sc in this.connectionManager.ServerConnections)
                {
                    // getConnectedHostProperties contains no await, so .Result returns at once
                    // here with the last server's title.
                    cse.connectedHostProperties = this.getConnectedHostProperties().Result;
                    cse.isConnected = (sc.ConnectionStatus == ConnectionStatus.Connected);
                }
                if (cse.isConnected)
                {
                    iconnameppendix = "icon_connected.png";
                }
                else
                {
                    iconnameppendix = "icon_disconnected.png";
                }

                try
                {
                    // The plugin's folder is found from the assembly's CodeBase URI.
                    // UnescapeDataString turns escapes such as %20 back into characters before the
                    // path is built.
                    UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                    string directory = new FileInfo(Uri.UnescapeDataString(uri.Path)).DirectoryName;
                    string iconpath = Path.Combine(directory, iconnameppendix);
                    if (File.Exists(iconpath))
                    {
                        cse.icon = System.Drawing.Image.FromFile(iconpath);
                    }
                    // Builds a web path relative to the host, for example a plugin folder named
                    // Plex gives "plugins/Plex/icon_connected.png". It is set even when the icon
                    // file itself is missing.
                    cse.iconWebPath = "plugins/" + new DirectoryInfo(directory).Name + "/" + iconnameppendix;
                }
                catch
                {
                    //unable to open icon
                }
                // Raised on both the connected and the disconnected outcome; only an exception in
                // the block above skips it.
                OnMediaPlayerConnectionStatusChanged(cse);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error connecting to plex: " + ex.Message);
            }
            // Reached after both success and a caught exception, so a failed connect does not
            // block later InitInterface calls.
            this.connectioninProgress = false;
        }
        /// <summary>
        /// Returns "PLEX Server on " plus the title of the last server connection. It returns an
        /// empty string when there are none or when reading them throws, for example while
        /// connectionManager is still null.
        /// </summary>
        public async Task<string> getConnectedHostProperties()
        {
            string hostinfo = "";
            try
            {
                foreach (ServerConnection sc in this.connectionManager.ServerConnections)
                {
                    hostinfo = "PLEX Server on " + sc.Title;
                }
            }
            catch { }
            return hostinfo;
        }
        /// <summary>
        /// Returns an empty list unless uselibrary is set. Otherwise it chooses between recent and
        /// full library lists and keeps only movies that have an IMDb id. Each entry is tagged
        /// "Plugin_" plus the plugin name, which loadSettings sets to PLEX.
        /// </summary>
        public List<MoviePosterCommon.posterListObject> getPosterLibrary()
        {
            List<MoviePosterCommon.posterListObject> posters = new List<MoviePosterCommon.posterListObject>();
            MediaContainer m = new MediaContainer();
            if (this.getposterlistfromlibrary)
            {
                if (onlygetrecentfromlibrary == true)
                { 
                    foreach (var video in this.getrecentlyadded()) {
                        if (!string.IsNullOrWhiteSpace(video.ExternalIds.ImdbId) && video.VideoType == VideoType.movie)
                        {
                            posters.Add(new MoviePosterCommon.posterListObject(video.ExternalIds.ImdbId, video.Title, "Plugin_" + this.pluginSettings.pluginName));
                        }
                    }
                }
                else
                {
                    foreach (var video in this.getLibraryAll())
                    {
                        if (!string.IsNullOrWhiteSpace(video.ExternalIds.ImdbId) && video.VideoType == VideoType.movie)
                        {
                            posters.Add(new MoviePosterCommon.posterListObject(video.ExternalIds.ImdbId, video.Title, "Plugin_" + this.pluginSettings.pluginName));
                        }
                    }
                }
            }
            return posters;
        }
        /// <summary>
        /// Gathers recently added movies that have an IMDb id, at most maxpersection accepted per
        /// movie section. It blocks the calling thread on each server request through .Result.
        /// </summary>
        public IList<Video> getrecentlyadded(int maxpersection = 40)
        {
            List<Video> videolist = new List<Video>();
            PlexServerConnection psc = null;
            // Server choice: the first myPlex server connection if there is any; otherwise the
            // first local connection whose status is Connected. The found flag stops later matches
            // from replacing the first.
            if (connectionManager._myPlexServerConnections.Count > 0)
                psc = connectionManager._myPlexServerConnections[0];
            else
            {
                Boolean found = false;
                foreach (PlexServerConnection psc1 in connectionManager._serverConnections.Values)
                {
                    if (psc1.ConnectionStatus == ConnectionStatus.Connected && !found)
                    {
                        psc = psc1;
                        found = true;
                    }
                }
            }

            List<Directory> sectionList = new List<Directory>();
            if (psc != null)
            {
                sectionList = psc.GetLibrarySectionsAsync().Result;
                foreach (Directory section in sectionList)
                {
                    List<Video> iv = new List<Video>();
                    if (section.sectionType == SectionType.Movie)
                    {
                        // The cap counts accepted videos only. With 100 recent items and the
                        // default of 40, once 40 have been accepted the remaining 60 are still
                        // enumerated but skipped without any lookup.
                        foreach (Video v in psc.GetLibrarySectionRecentAsync(section.key).Result)
                        {
                            if (iv.Count < maxpersection)
                            {
                                // The external lookup is started without being awaited. The 700 ms
                                // pause gives it time to fill ExternalIds before the check below,
                                // and a video still lacking an id after that is left out.
                                if (string.IsNullOrWhiteSpace(v.ExternalIds.ImdbId))
                                {
                                    connectionManager.PopulateFromExternalSourcesAsync(v);
                                    System.Threading.Thread.Sleep(700);
                                }
                                if (!string.IsNullOrWhiteSpace(v.ExternalIds.ImdbId))
                                {
                                    iv.Add(v);
                                }
                            }
                        }
                    }
                    // For non-movie sections iv stays empty, so nothing is added.
                    videolist.AddRange(iv);
                }
            }
            return videolist;
        }
        /// <summary>
        /// Same server choice and id lookup as getrecentlyadded, but with no per-section cap. Each
        /// video that lacks an id adds a 700 ms pause, so 200 such videos add about 140 seconds.
        /// </summary>
        public IList<Video> getLibraryAll()
        {
            List<Video> videolist = new List<Video>();
            PlexServerConnection psc = null;
            if (connectionManager._myPlexServerConnections.Count > 0) psc = connectionManager._myPlexServerConnections[0]; 
            else
            {
                bool found = false;
                foreach (PlexServerConnection psc1 in connectionManager._serverConnections.Values)
                {
                    if (psc1.ConnectionStatus == ConnectionStatus.Connected && !found)
                    {
                        psc = psc1;
                        found = true;
                    }
                }
            }

            List<Directory> sectionList = new List<Directory>();
            if (psc != null)
            {
                sectionList = psc.GetLibrarySectionsAsync().Result;
                foreach (Directory section in sectionList)
                {
                    if (section.sectionType == SectionType.Movie)
                    {
                        foreach (Video v in psc.GetLibrarySectionAllAsync(section.key).Result)
                        {
                            if (string.IsNullOrWhiteSpace(v.ExternalIds.ImdbId))
                            {
                                connectionManager.PopulateFromExternalSourcesAsync(v);
                                System.Threading.Thread.Sleep(700);
                            }
                            if (!string.IsNullOrWhiteSpace(v.ExternalIds.ImdbId))
                            {
                                videolist.Add(v);
                            }
                        }
                    }
                }
            }
            return videolist;
        }

        /// <summary>
        /// Starts the polling thread that turns status changes into PlaybackStarted and
        /// PlaybackStopped events. A failure to start is only logged.
        /// </summary>
        public void startListening()
        {
            try
            {
                this.listenForMediaPlayer = true;
                this.listenThread = new Thread(new ThreadStart(this.listenForMediaPlayerNotifications));
                listenThread.Name = "Listen Thread";
                this.listenThread.Start();
            }
            catch
            {
                Console.WriteLine("Failed to Start listening for plex Notifications");
            }
        }
        /// <summary>
        /// Clears the flag and aborts the polling thread. If the thread was never started, Abort
        /// fails on the null reference, and that is only logged.
        /// </summary>
        public void stopListening()
        {
            try
            {
                this.listenForMediaPlayer = false;
                this.listenThread.Abort();
            }
            catch
            {
                Console.WriteLine("Failed to Stop listening for plex Notifications");
            }
        }
        /// <summary>
        /// Polls getPlaybackStatus about once a second. It announces a change to Playing from any
        /// other state and a change to Stopped from any other state. A Paused poll changes nothing,
        /// so Playing, then Paused, then Playing raises no second PlaybackStarted.
        /// </summary>
        private async void listenForMediaPlayerNotifications()
        {
            while (true)
            {
                try
                {
                    MediaPlayerInterface.playbackStatus status = this.getPlaybackStatus();
                    if (this.playStatus != MediaPlayerInterface.playbackStatus.Playing && status == MediaPlayerInterface.playbackStatus.Playing)
                    {
                        this.playStatus = MediaPlayerInterface.playbackStatus.Playing;
                        playbackEventArgs eventargs = new playbackEventArgs();
                        eventargs.status = MediaPlayerInterface.playbackStatus.Playing;
                        OnPlaybackStarted(eventargs);
                    }
                    else if (this.playStatus != MediaPlayerInterface.playbackStatus.Stopped && status == MediaPlayerInterface.playbackStatus.Stopped)
                    {
                        this.playStatus = MediaPlayerInterface.playbackStatus.Stopped;
                        playbackEventArgs eventargs = new playbackEventArgs();
                        eventargs.status = MediaPlayerInterface.playbackStatus.Stopped;
                        OnPlaybackStopped(eventargs);
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Lists each now-playing video's player as lowercased "title | address | machine id". For
        /// example, a player titled "TV" gives "tv | host | id1". The settings test uses this list
        /// to show which players are active.
        /// </summary>
        List<string> getPlayingDevices(ConnectionManager cm)
        {
            List<string> players = new List<string>();
            foreach (Video player in cm.NowPlaying.VideosNowPlaying.ToList())
            {
                string playerid = player.Player.Title.ToLower() + " | " + player.Player.Address.ToLower() + " | " + player.Player.MachineIdentifier.ToLower();
                players.Add(playerid);
            }
            return players;
        }
        /// <summary>
        /// Returns the first now-playing video whose player title, address or machine identifier
        /// equals any trimmed, case-insensitive entry of DeviceIDtoWatch, or null when cm is null
        /// or nothing matches. A video whose check throws counts as no match.
        /// </summary>
        Video getDeviceVideo(ConnectionManager cm, string DeviceIDtoWatch)
        {
            Video video = null;
            if (cm != null)
            {
                bool found = false;
                foreach (Video currentvideo in cm.NowPlaying.VideosNowPlaying.ToList())
                {
                    if (!found)
                    {
                        try
                        {
                            // Null player fields are replaced with empty strings on the shared
                            // Player objects themselves, so the ToLower calls below cannot throw.
                            if (currentvideo.Player.Title == null) currentvideo.Player.Title = "";
                            if (currentvideo.Player.Address == null) currentvideo.Player.Address = "";
                            if (currentvideo.Player.MachineIdentifier == null) currentvideo.Player.MachineIdentifier = "";

                            // For example, "THINKPAD, Living Room" becomes "thinkpad" and " living
                            // room", and the trim below turns the second into "living room".
                            List<string> devicelist = new List<string>(DeviceIDtoWatch.ToLower().Split(new char[] { ',' }));
                            if (devicelist.Count == 0) devicelist.Add(DeviceIDtoWatch.ToLower().Trim());

                            List<string> trimmeddevices = new List<string>();
                            foreach (string d in devicelist)
                            {
                                trimmeddevices.Add(d.Trim());
                            }
                            // Once a match sets found, later videos are skipped, so the first
                            // match wins.
                            if (trimmeddevices.Contains(currentvideo.Player.Title.ToLower()) || trimmeddevices.Contains(currentvideo.Player.Address.ToLower()) || trimmeddevices.Contains(currentvideo.Player.MachineIdentifier.ToLower()))
                            {
                                video = currentvideo;
                                found = true;
                            }
                            else
                            {
                                video = null;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return video;
        }
        /// <summary>
        /// Returns the first now-playing track whose player title equals the whole DeviceIDtoWatch
        /// text, ignoring case. There is no comma split or trim, so "THINKPAD, Living Room" matches
        /// no track. A null title throws, is caught, and counts as no match.
        /// </summary>
        Track getDeviceTrack(ConnectionManager cm, string DeviceIDtoWatch)
        {
            Track track = null;
            if (cm != null)
            {
                bool found = false;
                foreach (Track currenttrack in cm.NowPlaying.TracksNowPlaying.ToList())
                {
                    if (!found)
                    {
                        try
                        {
                            if (currenttrack.Player.Title.ToLower() == DeviceIDtoWatch.ToLower())
                            {
                                track = currenttrack;
                                found = true;
                            }
                            else
                            {
                                track = null;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return track;
        }
        /// <summary>
        /// Result rules: Playing if either the video or the track on the watched device is playing.
        /// Otherwise Paused if either is paused. A paused video with no track therefore yields Paused.
        /// Any other state value also counts as Stopped.
        /// </summary>
        public MediaPlayerInterface.playbackStatus getPlaybackStatus()
        {
            MediaPlayerInterface.playbackStatus videostatus = MediaPlayerInterface.playbackStatus.Stopped;
            MediaPlayerInterface.playbackStatus trackstatus = MediaPlayerInterface.playbackStatus.Stopped;
            MediaPlayerInterface.playbackStatus finalstatus = MediaPlayerInterface.playbackStatus.Stopped;
            // Any exception while matching or reading state leaves the result at Stopped.
            if (this.connectionManager != null)
            {
                try
                {
                    Track td = this.getDeviceTrack(this.connectionManager, this.deviceIDtoWatch);
                    Video vd = this.getDeviceVideo(this.connectionManager, this.deviceIDtoWatch);
                    if (vd != null)
                    {
                        switch (vd.Player.State)
                        {
                            case PlayerState.playing: videostatus = (MediaPlayerInterface.playbackStatus.Playing); break;
                            case PlayerState.paused: videostatus = (MediaPlayerInterface.playbackStatus.Paused); break;
                        }
                    }
                    if (td != null)
                    {
                        switch (td.Player.State)
                        {
                            case PlayerState.playing: trackstatus = (MediaPlayerInterface.playbackStatus.Playing); break;
                            case PlayerState.paused: trackstatus = (MediaPlayerInterface.playbackStatus.Paused); break;
                        }
                    }
                    if (trackstatus == MediaPlayerInterface.playbackStatus.Playing || videostatus == MediaPlayerInterface.playbackStatus.Playing)
                    {
                        finalstatus = MediaPlayerInterface.playbackStatus.Playing;
                    }
                    else if (trackstatus == MediaPlayerInterface.playbackStatus.Paused || videostatus == MediaPlayerInterface.playbackStatus.Paused)
                    {
                        finalstatus = MediaPlayerInterface.playbackStatus.Paused;
                    }

                }
                catch { }
            }
            else
            {
                // With no connection manager, it reports a disconnected status with its icon and
                // calls InitInterface to reconnect. InitInterface will not start a second connect
                // while one is running, and connectoPlex assigns the manager early, so later polls
                // take the normal branch.
                Console.WriteLine("error getting status, reconnecting");

                MediaPlayerInterface.connectionStatusEventArgs cse = new MediaPlayerInterface.connectionStatusEventArgs();
                cse.isConnected = false;
                cse.connectedHostProperties = "";
                cse.ipAddress = "";
                try
                {
                    UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                    string directory = new FileInfo(Uri.UnescapeDataString(uri.Path)).DirectoryName;
                    string iconpath = Path.Combine(directory, "icon_disconnected.png");
                    if (File.Exists(iconpath))
                    {
                        cse.icon = System.Drawing.Image.FromFile(iconpath);
                    }
                    cse.iconWebPath = "plugins/" + new DirectoryInfo(directory).Name + "/icon_disconnected.png";
                }
                catch
                {
                    //unable to open icon
                }
                OnMediaPlayerConnectionStatusChanged(cse);
                this.InitInterface();
            }
            return finalstatus;
        }

        /// <summary>
        /// Returns an empty string for every item and user.
        /// </summary>
        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        {
            string nr = "";
            return nr;
        }

        /// <summary>
        /// Chooses what to report: a playing video first; a paused video only when the track is not
        /// playing; otherwise a playing or paused track. When none applies, it returns zero
        /// progress with default times and empty strings. It contains no await, so it runs
        /// synchronously.
        /// </summary>
        public async Task<MoviePosterCommon.playerProgress> getPlayerProgress()
        {
            MoviePosterCommon.playerProgress pp = new MoviePosterCommon.playerProgress(0, new System.DateTime(), new System.DateTime(), "", "");
            try
            {
                Video vd = this.getDeviceVideo(this.connectionManager, this.deviceIDtoWatch);
                Track td = this.getDeviceTrack(this.connectionManager, this.deviceIDtoWatch);

                MediaPlayerInterface.playbackStatus videostatus = MediaPlayerInterface.playbackStatus.Stopped;
                MediaPlayerInterface.playbackStatus trackstatus = MediaPlayerInterface.playbackStatus.Stopped;
                // State here is read from the item's PlayerState, while getPlaybackStatus reads
                // Player.State.
                if (vd != null && vd.PlayerState == PlayerState.playing) videostatus = MediaPlayerInterface.playbackStatus.Playing;
                else if (vd != null && vd.PlayerState == PlayerState.paused) videostatus = MediaPlayerInterface.playbackStatus.Paused;
                if (td != null && td.PlayerState == PlayerState.playing) trackstatus = MediaPlayerInterface.playbackStatus.Playing;
                else if (td != null && td.PlayerState == PlayerState.paused) trackstatus = MediaPlayerInterface.playbackStatus.Paused;

                if (videostatus == MediaPlayerInterface.playbackStatus.Playing) //playing
                {
                    pp = getVideoProgress(vd);
                }
                else if (videostatus == MediaPlayerInterface.playbackStatus.Paused) //paused
                {
                    if (trackstatus == MediaPlayerInterface.playbackStatus.Paused || trackstatus == MediaPlayerInterface.playbackStatus.Stopped)
                    {
                        pp = getVideoProgress(vd);
                    }
                }
                else if (videostatus == MediaPlayerInterface.playbackStatus.Stopped) //no video
                {
                    if (trackstatus == MediaPlayerInterface.playbackStatus.Playing || trackstatus == MediaPlayerInterface.playbackStatus.Paused)
                    {
                        pp = getTrackProgress(td);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in GetPlayer Progress - " + ex.Message);
                pp.progress = 0;
                pp.startTime = new System.DateTime();
                pp.finishTime = new System.DateTime();
            }
            return pp;
        }
        /// <summary>
        /// Treats Progress as a fraction from 0 to 1 and Duration as milliseconds. It derives start
        /// and finish times by counting back from the current time, and it can raise playback
        /// events as a side effect.
        /// </summary>
        MoviePosterCommon.playerProgress getVideoProgress(Video vd)
        {
            double progress = vd.Progress;
            double duration = vd.Duration;
            double duration_MS = 0;
            MoviePosterCommon.playerProgress pp = new MoviePosterCommon.playerProgress(duration_MS, new System.DateTime(), new System.DateTime(), "", "");
            // A duration that differs from the last one seen counts as a new item. A zero duration
            // raises PlaybackStopped first, then PlaybackStarted is raised in every case and the
            // new duration is stored.
            if (vd.Duration != this.medialength)
            {
                double d = vd.Duration;
                if (d == 0) //media stopped
                {
                    playbackEventArgs p1 = new playbackEventArgs();
                    p1.status = MediaPlayerInterface.playbackStatus.Stopped;
                    OnPlaybackStopped(p1);
                }
                this.medialength = vd.Duration;
                playbackEventArgs p = new playbackEventArgs();
                p.status = MediaPlayerInterface.playbackStatus.Playing;
                OnPlaybackStarted(p);
            }
            // At 99.7% or more the item counts as ended, and PlaybackStopped is raised on every
            // call while progress stays at or above that point.
            if (vd.Progress >= 0.997) //media ended
            {
                playbackEventArgs p = new playbackEventArgs();
                p.status = MediaPlayerInterface.playbackStatus.Stopped;
                OnPlaybackStopped(p);
            }

            pp.progress = progress * 100;
            // Example: a duration of 7,200,000 ms and progress 0.25 give 0.25 × 7200 = 1800 s
            // elapsed, so the start is 30 minutes ago and the finish is 2 hours after the start.
            // Durations are cut to whole seconds before multiplying.
            TimeSpan x = new TimeSpan(0, 0, (int)(progress * (int)(duration / 1000)));
            TimeSpan d1 = new TimeSpan(0, 0, (int)duration / 1000);
            System.DateTime mymediastart = System.DateTime.Now.Subtract(x);
            pp.finishTime = mymediastart.Add(d1);
            pp.startTime = mymediastart;
            pp.file = vd.Title;
            // Uses the file name of the first media part when there is one; otherwise the title
            // set above stays.
            if (vd.Media.Parts.Count > 0)
            {
                pp.file = Path.GetFileName(vd.Media.Parts[0].file);
            }

            return pp;
        }
        /// <summary>
        /// Same arithmetic and events as getVideoProgress, but the file is always the track title.
        /// The shared medialength means that switching between a video and a track of different
        /// lengths raises PlaybackStarted.
        /// </summary>
        MoviePosterCommon.playerProgress getTrackProgress(Track vd)
        {
            double progress = vd.Progress;
            double duration = vd.Duration;
            double duration_MS = 0;
            MoviePosterCommon.playerProgress pp = new MoviePosterCommon.playerProgress(duration_MS, new System.DateTime(), new System.DateTime(), "", "");
            if (vd.Duration != this.medialength)
            {
                double d = vd.Duration;
                if (d == 0) //media stopped
                {
                    playbackEventArgs p1 = new playbackEventArgs();
                    p1.status = MediaPlayerInterface.playbackStatus.Stopped;
                    OnPlaybackStopped(p1);
                }
                this.medialength = vd.Duration;
                playbackEventArgs p = new playbackEventArgs();
                p.status = MediaPlayerInterface.playbackStatus.Playing;
                OnPlaybackStarted(p);
            }
            if (vd.Progress >= 0.997) //media ended
            {
                playbackEventArgs p = new playbackEventArgs();
                p.status = MediaPlayerInterface.playbackStatus.Stopped;
                OnPlaybackStopped(p);
            }

            pp.progress = progress * 100;
            TimeSpan x = new TimeSpan(0, 0, (int)(progress * (int)(duration / 1000)));
            TimeSpan d1 = new TimeSpan(0, 0, (int)duration / 1000);
            System.DateTime mymediastart = System.DateTime.Now.Subtract(x);
            pp.finishTime = mymediastart.Add(d1);
            pp.startTime = mymediastart;
            pp.file = vd.Title;

            return pp;
        }


        #region Common Functions
        public void setPluginConfigLocation(string configRootPath, int instance)
        {
            string inst = "";
            if (instance > 0) inst = "_" + instance;
            ConfigRootLocation = Path.Combine(configRootPath, "PLEX_" + Assembly.GetExecutingAssembly().GetName().Version + inst);
            if (!System.IO.Directory.Exists(ConfigRootLocation))
            {
                System.IO.Directory.CreateDirectory(ConfigRootLocation);
            }

            string configfile = Path.Combine(ConfigRootLocation, "config.xml");
            if (!File.Exists(configfile)) //copy default config into the file
            {
                File.WriteAllText(configfile, defaultconf);
            }
            
        }
        /// <summary>
        /// Set by setPluginConfigLocation. loadSettings reads settings from it, so
        /// setPluginConfigLocation must run first.
        /// </summary>
        private string ConfigRootLocation;
        /// <summary>
        /// Reads every setting from the config location into fields. Changes take effect at the
        /// next InitInterface, because this method does not reconnect by itself.
        /// </summary>
        public void loadSettings()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string mydirectory = new FileInfo(Uri.UnescapeDataString(uri.Path)).DirectoryName;
            this.pluginID = new DirectoryInfo(mydirectory).Name;
            List<MediaPlayerInterface.MediaPlayerSetting> settingsList = MediaPlayerInterface.MediaPlayerSettings.getSettingsFromFile(ConfigRootLocation);
            this.pluginSettings.settingsList = settingsList;
            this.pluginSettings.pluginName = "PLEX";
            this.pluginSettings.fileLocation = ConfigRootLocation;
            this.pluginSettings.plugin = this;
            // Unknown names are ignored. A failure in one setting, for example null data reaching
            // ToLower, is logged and the loop goes on to the next setting.
            foreach (MediaPlayerInterface.MediaPlayerSetting set in settingsList)
            {
                try
                {
                    switch (set.settingName)
                    {
                        case "active":
                            // Each boolean setting is true only when its text equals "true" in any
                            // case; any other text, such as "yes", gives false.
                            this.active = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "priority":
                            // Unparsable text falls back to priority 10 and port 32400.
                            try { this.priority = Convert.ToInt32(set.settingData); } catch { this.priority = 10; }
                            break;
                        case "serveraddress":
                            this.ServerAddress = set.settingData;
                            break;
                        case "serverport":
                            try { this.ServerPort = Convert.ToInt32(set.settingData); } catch { this.ServerPort = 32400; }
                            break;
                        case "x-plex-token":
                            this.xplextoken = set.settingData;
                            break;
                        case "usemyplex":
                            this.UseMyPlex = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "myplexpassword":
                            this.MyPlexPassword = set.settingData;
                            break;
                        case "myplexusername":
                            this.MyPlexUsername = set.settingData;
                            break;
                        case "deviceidtowatch":
                            this.deviceIDtoWatch = set.settingData;
                            break;
                        case "uselibrary":
                            this.getposterlistfromlibrary = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "onlyrecent":
                            this.onlygetrecentfromlibrary = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "usehttps":
                            this.usehttps = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error Loading Setting. " + ex.Message);
                }
            }

            // GetCallingAssembly returns whichever assembly called loadSettings, so the client
            // name and version come from the host and not from this plugin.
            Assembly caller = Assembly.GetCallingAssembly();
            this.ClientName = caller.GetName().Name;
            this.DeviceName = "MoviePoster";
            this.DeviceID = "MoviePoster";
            this.ApplicationVersion = caller.GetName().Version.ToString();
        }
        public class posterEventArgs : System.EventArgs
        {
            public posterEventArgs()
            {
            }
        }
        /// <summary>
        /// Carries the new status for PlaybackStarted and PlaybackStopped.
        /// </summary>
        public class playbackEventArgs : System.EventArgs
        {
            public MediaPlayerInterface.playbackStatus status { get; set; }
            public playbackEventArgs()
            {
            }
        }
        public class connectionStatusEventArgs : System.EventArgs
        {
            public bool isConnected { get; set; }
            public string connectedHostProperties { get; set; }
            public connectionStatusEventArgs()
            {
            }

        }
        public bool isActive()
        {
            return this.active;
        }
        public MediaPlayerInterface.MediaPlayerSettings getSettings()
        {
            return this.pluginSettings;
        }
        /// <summary>
        /// Builds the display object for the watched device using the same selection rules as
        /// getPlayerProgress. It has no try/catch, so a failure inside BuildPdo reaches the caller.
        /// When nothing qualifies, it returns an empty object.
        /// </summary>
        public MoviePosterCommon.PosterDisplayObject getNowPlaying()
        {
            MoviePosterCommon.PosterDisplayObject pdo = new MoviePosterCommon.PosterDisplayObject();
            Video vd = this.getDeviceVideo(this.connectionManager, this.deviceIDtoWatch);
            Track td = this.getDeviceTrack(this.connectionManager, this.deviceIDtoWatch);

            MediaPlayerInterface.playbackStatus videostatus = MediaPlayerInterface.playbackStatus.Stopped;
            MediaPlayerInterface.playbackStatus trackstatus = MediaPlayerInterface.playbackStatus.Stopped;
            if (vd != null && vd.PlayerState == PlayerState.playing) videostatus = MediaPlayerInterface.playbackStatus.Playing;
            else if (vd != null && vd.PlayerState == PlayerState.paused) videostatus = MediaPlayerInterface.playbackStatus.Paused;
            if (td != null && td.PlayerState == PlayerState.playing) trackstatus = MediaPlayerInterface.playbackStatus.Playing;
            else if (td != null && td.PlayerState == PlayerState.paused) trackstatus = MediaPlayerInterface.playbackStatus.Paused;

            if (videostatus == MediaPlayerInterface.playbackStatus.Playing) //playing
            {
                pdo = pdoBuilder.BuildPdo(vd);
            }
            else if (videostatus == MediaPlayerInterface.playbackStatus.Paused) //paused
            {
                if (trackstatus == MediaPlayerInterface.playbackStatus.Paused || trackstatus == MediaPlayerInterface.playbackStatus.Stopped)
                {
                    pdo = pdoBuilder.BuildPdo(vd);
                }
            }
            else if (videostatus == MediaPlayerInterface.playbackStatus.Stopped) //no video
            {
                if (trackstatus == MediaPlayerInterface.playbackStatus.Playing || trackstatus == MediaPlayerInterface.playbackStatus.Paused)
                {
                    pdo = pdoBuilder.BuildPdo(td);
                }
            }
            return pdo;
        }
        /// <summary>
        /// Scales an image to fit exactly Width by Height while keeping its aspect ratio, and
        /// centres it on a black background. For example, 2000×1000 into 1000×1500 gives width
        /// ratio 0.5 and height ratio 1.5; the smaller, 0.5, is used, which yields 1000×500 drawn
        /// at y = (1500 − 500) / 2 = 500. The result is always 24-bit RGB, and the caller owns it.
        /// </summary>
        public static System.Drawing.Image FixedSize(System.Drawing.Image imgPhoto, int Width, int Height)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);

            // The smaller ratio is used so that the whole image fits, and the leftover space on
            // the other axis is split evenly as bars on both sides.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            Bitmap bmPhoto = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(System.Drawing.Color.Black);
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            grPhoto.Dispose();
            return bmPhoto;
        }
        /// <summary>
        /// Downloads the image when the location is longer than five characters, then scales it
        /// with FixedSize. A WebException returns null; other exceptions reach the artwork methods,
        /// which catch them and leave that image null.
        /// </summary>
        private Image imageHelper(string imageLocation, int scaleWidth, int scaleHeight)
        {
            Image ret = null;
            if (imageLocation.ToUpper().Length > 5)
            {
                WebRequest request = WebRequest.Create(imageLocation);
                try
                {
                    System.IO.Stream s = request.GetResponse().GetResponseStream();
                    if (s != null)
                    {
                        ret = new Bitmap(s);
                        s.Close();
                        s.Dispose();
                    }
                }
                catch (WebException)
                {
                    return null;
                }
            }
            ret = FixedSize(ret, scaleWidth, scaleHeight);
            return ret;
        }
        /// <summary>
        /// True only when some video is now playing and the watched device's video has a positive
        /// duration. Tracks are ignored, and a missing device match throws inside the try, which
        /// yields false.
        /// </summary>
        public bool isMediaPlaying()
        {
            bool mediaplaying = false;
            try
            {
                if (this.connectionManager != null)
                {
                    if (this.connectionManager.NowPlaying.VideosNowPlaying.Count > 0)
                    {
                        double duration = getDeviceVideo(this.connectionManager, this.deviceIDtoWatch).Duration;
                        mediaplaying = (getDeviceVideo(this.connectionManager, this.deviceIDtoWatch).Duration > 0) ? true : false;
                    }
                }
            }
            catch 
            
            {   }
            return mediaplaying;
        }
        /// <summary>
        /// Chooses video or track artwork by the same rules as getPlayerProgress. Any failure
        /// returns an empty artwork object.
        /// </summary>
        public MediaPlayerInterface.MediaArtwork getNowPlayingArtwork()
        {
            MediaPlayerInterface.MediaArtwork ma = new MediaPlayerInterface.MediaArtwork();
            try
            {
                Video vd = this.getDeviceVideo(this.connectionManager, this.deviceIDtoWatch);
                Track td = this.getDeviceTrack(this.connectionManager, this.deviceIDtoWatch);

                MediaPlayerInterface.playbackStatus videostatus = MediaPlayerInterface.playbackStatus.Stopped;
                MediaPlayerInterface.playbackStatus trackstatus = MediaPlayerInterface.playbackStatus.Stopped;
                if (vd != null && vd.PlayerState == PlayerState.playing) videostatus = MediaPlayerInterface.playbackStatus.Playing;
                else if (vd != null && vd.PlayerState == PlayerState.paused) videostatus = MediaPlayerInterface.playbackStatus.Paused;
                if (td != null && td.PlayerState == PlayerState.playing) trackstatus = MediaPlayerInterface.playbackStatus.Playing;
                else if (td != null && td.PlayerState == PlayerState.paused) trackstatus = MediaPlayerInterface.playbackStatus.Paused;

                if (videostatus == MediaPlayerInterface.playbackStatus.Playing) //playing
                {
                    ma = getMediaArtworkForVideo(vd);
                }
                else if (videostatus == MediaPlayerInterface.playbackStatus.Paused) //paused
                {
                    if (trackstatus == MediaPlayerInterface.playbackStatus.Paused || trackstatus == MediaPlayerInterface.playbackStatus.Stopped)
                    {
                        ma = getMediaArtworkForVideo(vd);
                    }
                }
                else if (videostatus == MediaPlayerInterface.playbackStatus.Stopped) //no video
                {
                    if (trackstatus == MediaPlayerInterface.playbackStatus.Playing || trackstatus == MediaPlayerInterface.playbackStatus.Paused)
                    {
                        ma = getMediaArtworkForTrack(td);
                    }
                }
            }
            catch
            { }
            return ma;
        }
        /// <summary>
        /// Builds each image URL as the server URI, plus the image path, plus "?X-Plex-Token=" and
        /// the user's token; the token is empty when none can be read. The poster is scaled to
        /// 1000×1500 and the fanart to 1920×1080. Each image fails on its own, and the logged paths
        /// leave out the token.
        /// </summary>
        MediaPlayerInterface.MediaArtwork getMediaArtworkForVideo(Video v)
        {
            MediaPlayerInterface.MediaArtwork mab = new MediaPlayerInterface.MediaArtwork();
            string authtoken = "";
            try
            {
                authtoken = v.PlexServerConnection.User.AuthenticationToken;
            }
            catch
            {
                //no user authentication token found!
            }
            string posterlocation = "";
            string fanartlocation = "";
            try
            {
                if (!string.IsNullOrWhiteSpace(v.VideoImageSource))
                {
                    posterlocation = v.ConnectionUri + v.VideoImageSource + "?X-Plex-Token=" + authtoken;
                    mab.posterImage = imageHelper(posterlocation, 1000, 1500);
                    Console.WriteLine("PosterLocation: " + v.ConnectionUri + v.VideoImageSource);
                }
            }
            catch
            {
                //No poster image;
            }
            try
            {
                if (!string.IsNullOrWhiteSpace(v.Art))
                {
                    fanartlocation = v.ConnectionUri + v.Art + "?X-Plex-Token=" + authtoken;
                    mab.fanartImage = imageHelper(fanartlocation, 1920, 1080);
                    Console.WriteLine("FanartLocation: " + v.ConnectionUri + v.Art);
                }
            }
            catch
            {  //No fanart image;
            }

            mab.logoImage = null;
            return mab;
        }
        /// <summary>
        /// Same URL building and sizes as the video version, reading the poster and fanart paths
        /// from the track.
        /// </summary>
        MediaPlayerInterface.MediaArtwork getMediaArtworkForTrack(Track v)
        {
            MediaPlayerInterface.MediaArtwork mab = new MediaPlayerInterface.MediaArtwork();
            string authtoken = "";
            try
            {
                authtoken = v.PlexServerConnection.User.AuthenticationToken;
            }
            catch
            {
                //no user authentication token found!
            }
            string posterlocation = "";
            string fanartlocation = "";
            try
            {
                if (!string.IsNullOrWhiteSpace(v.VideoImageSource))
                {
                    posterlocation = v.ConnectionUri + v.VideoImageSource + "?X-Plex-Token=" + authtoken;
                    mab.posterImage = imageHelper(posterlocation, 1000, 1500);
                    Console.WriteLine("PosterLocation: " + v.ConnectionUri + v.VideoImageSource);
                }
            }
            catch
            {
                //No poster image;
            }
            try
            {
                if (!string.IsNullOrWhiteSpace(v.Art))
                {
                    fanartlocation = v.ConnectionUri + v.Art + "?X-Plex-Token=" + authtoken;
                    mab.fanartImage = imageHelper(fanartlocation, 1920, 1080);
                    Console.WriteLine("FanartLocation: " + v.ConnectionUri + v.Art);
                }
            }
            catch
            {  //No fanart image;
            }

            mab.logoImage = null;
            return mab;
        }
        public bool getlistfromlibrary()
        {
            return this.getposterlistfromlibrary;
        }
        public int getPriority()
        {
            return this.priority;
        }
        /// <summary>
        /// Connects a temporary ConnectionManager using the settings passed in, not the saved
        /// fields, and leaves this.connectionManager untouched. Its only output is
        /// testMediaPlayerConnectionStatusChanged; if it throws, the error is only logged and no
        /// event is raised.
        /// </summary>
        private async void testconnectionasync(MediaPlayerInterface.MediaPlayerSettings settings)
        {
            try
            {
                var restConnection = new RestConnection();
                var tvdbConnection = new TvdbConnection(restConnection);
                var tmdbConnection = new TmdbConnection(restConnection, TMDbApiKey);
                var imageHelper = new ImageHelper(restConnection);
                var myPlexConnection = new MyPlexConnection(restConnection);
                var localServerDiscovery = new LocalServerDiscovery();
                var tempconnectionManager = new ConnectionManager(
                    new JimBobBennett.JimLib.Xamarin.Timers.Timer(), new LocalServerDiscovery(), restConnection, myPlexConnection,
                    new TvdbCache(tvdbConnection), new TmdbCache(tmdbConnection),
                    new NowPlaying(imageHelper));

                bool UseMyPlex = false;
                string ServerAddress = "";
                int ServerPort = 32400;
                string xplextoken = "";
                bool usehttps = false;
                string MyPlexPassword = "";
                string MyPlexUsername = "";
                string tempDeviceIDtoWatch = "";
                // These locals hide the fields of the same names. A port that cannot be parsed
                // throws here and ends the test at the outer catch.
                foreach (MediaPlayerInterface.MediaPlayerSetting set in settings.settingsList)
                {
                    switch (set.settingName)
                    {
                        case "serveraddress":
                            ServerAddress = set.settingData;
                            break;
                        case "serverport":
                            ServerPort = Convert.ToInt32(set.settingData);
                            break;
                        case "x-plex-token":
                            xplextoken = set.settingData;
                            break;
                        case "usehttps":
                            usehttps = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "usemyplex":
                            UseMyPlex = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "myplexpassword":
                            MyPlexPassword = set.settingData;
                            break;
                        case "myplexusername":
                            MyPlexUsername = set.settingData;
                            break;
                        case "deviceidtowatch":
                            tempDeviceIDtoWatch = set.settingData;
                            break;
                    }
                }
                if (UseMyPlex)
                {
                    Console.WriteLine("Connecting to MyPlex...");
                    await tempconnectionManager.ConnectToMyPlexAsync(MyPlexUsername, MyPlexPassword);
                }
                else
                {
                    Console.WriteLine("Connecting to local Plex Server: " + ServerAddress);
                    await tempconnectionManager.ConnectToServerAsync(ServerAddress, ServerPort, usehttps, xplextoken);
                }
                Console.WriteLine("Connecting...");
                await tempconnectionManager.ConnectAsync();
                Console.WriteLine("Waiting for videos...");
                MediaPlayerInterface.connectionStatusEventArgs cse = new MediaPlayerInterface.connectionStatusEventArgs();
                // Starts from the myPlex login state, but every server connection below overwrites
                // it, so the last server decides. Titles build up: with servers A then B, the text
                // ends as B's status followed by " : A B ".
                cse.isConnected = tempconnectionManager.IsConnectedToMyPlex;
                cse.connectedHostProperties = "";
                string hostname = "";
                foreach (ServerConnection sc in tempconnectionManager.ServerConnections)
                {
                    hostname = hostname + sc.Title + " ";
                    cse.connectedHostProperties = sc.ConnectionStatus + " : " + hostname;
                    if (sc.ConnectionStatus == ConnectionStatus.Connected)
                    {
                        cse.isConnected = true;
                    }
                    else
                    {
                        cse.isConnected = false;
                    }
                }

                if (tempconnectionManager != null)
                {
                    if (tempconnectionManager.ServerConnections.Count > 0)
                    {

                        // Uses the same device matching as the live path, so a test shows whether
                        // the device setting would find a video now.
                        Video vd = this.getDeviceVideo(tempconnectionManager, tempDeviceIDtoWatch);
                        List<string> allplayers = this.getPlayingDevices(tempconnectionManager);
                        string playerids = "";
                        foreach (string pid in allplayers)
                        {
                            playerids = playerids + pid + Environment.NewLine;
                        }
                        if (vd != null)
                        {
                            cse.connectedHostProperties += Environment.NewLine + vd.Title + " is playing on " + tempDeviceIDtoWatch + "."
                                + Environment.NewLine + "The folowing players are active: " + Environment.NewLine + playerids;
                        }
                        else if (allplayers.Count > 0)
                        {
                            cse.connectedHostProperties += Environment.NewLine + "Nothing is playing or '" + tempDeviceIDtoWatch + "' was not found on your Plex Media Server."
                                + Environment.NewLine + "The folowing players are active: " + Environment.NewLine + playerids;
                        }
                        else
                        {
                            cse.connectedHostProperties += Environment.NewLine + "Nothing is playing or '" + tempDeviceIDtoWatch + "' was not found on your Plex Media Server.";
                        }
                    }
                }
                OnTestMediaPlayerConnectionStatusChanged(cse);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error connecting to plex: " + ex.Message);
            }
        }
        /// <summary>
        /// Starts the test without waiting for it and returns false with an empty message at once.
        /// The real result arrives later through testMediaPlayerConnectionStatusChanged.
        /// </summary>
        public MediaPlayerInterface.PluginTestResult testConnection(MediaPlayerInterface.MediaPlayerSettings settings)
        {
            bool result = false;
            string message = "";

            this.testconnectionasync(settings);
            return new MediaPlayerInterface.PluginTestResult(result, message);
        }
        #endregion


        #region LibraryUpdated

        public event EventHandler LibraryUpdated;
        #endregion

    }
}
