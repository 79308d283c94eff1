/*
 * Connects the plugin host to a Kodi instance and reports what it is playing. Settings are read
 * from an XML file, which is created from a built-in default when missing, and fill the static
 * ConnectionSettings. InitInterface then builds an XBMCRPC.Client for JSON-RPC requests and an
 * XbmcNetworking object whose events are re-raised here. The expected order is
 * setPluginConfigLocation, loadSettings, InitInterface, then startListening, which starts a
 * polling thread that raises playback events. getNowPlaying, getNowPlayingArtwork and
 * getPlayerProgress query the active players on demand, and currentlyplaying with display caches
 * the last built display between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Reflection;
using System.Drawing;
using MediaPlayerInterface;
using Newtonsoft.Json;
using MoviePosterCommon;
using System.Linq;
using XBMCRPC;


namespace XbmcMediaInterface
{
    /// <summary>
    /// Implements the host's IMediaPlayerInterface against one Kodi instance. getPosterLibrary,
    /// getNowPlaying, getPlayerProgress and getNowPlayingArtwork catch exceptions internally and
    /// log them to the console. On a failure their callers get an empty or partial list, the last
    /// display, zeroed progress or partly filled artwork rather than an exception. getNowPlaying
    /// and getNowPlayingArtwork choose between the XBMCRPC 12-style library methods and older ones
    /// using the same test on the major.minor version string.
    /// </summary>
    public class xbmcMediaInterface : MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface
    {
        /// <summary>
        /// Starts as a random GUID from the constructor; loadSettings replaces it with the name of
        /// the directory the assembly sits in. The connection status handler copies it onto the
        /// event args so the host can tell which plugin instance reported the change.
        /// </summary>
        private string pluginID; // auto generated
        public class posterEventArgs : EventArgs
        {
            public posterEventArgs() : base() { }
        }

        /// <summary>
        /// Holds the address, both ports and the credentials for one Kodi host. The static
        /// ConnectionSettings instance feeds InitInterface, ArtworkUri and the authenticated image
        /// downloads. testconnectionasync builds its own separate instance from the settings it is
        /// handed, so a test leaves the live connection values alone.
        /// </summary>
        public class xbmcConnectionSettings
        {
            public string ServerAddress { get; set; }
            public int httpPort { get; set; }
            public int jsonPort { get; set; }
            public string xbmcusername { get; set; }
            public string xbmcpassword { get; set; }


        }
        /// <summary>
        /// Last display object built by getNowPlaying. It survives between calls and is returned
        /// unchanged whenever the playing item's key matches currentlyplaying, so repeated polls of
        /// the same media do not rebuild it or repeat the library lookups that feed BuildPdo.
        /// </summary>
        PosterDisplayObject display = new PosterDisplayObject();
        /// <summary>
        /// Set from the uselibrary setting. While it is false, getPosterLibrary returns an empty
        /// list without contacting Kodi, and getlistfromlibrary reports this value to the host.
        /// </summary>
        public bool getposterlistfromlibrary = false;
        /// <summary>
        /// Set from the onlyrecent setting, and true until loadSettings runs. When true,
        /// getPosterLibrary asks for recently added movies instead of the full movie list.
        /// </summary>
        private bool onlygetrecentfromlibrary = true;


        /// <summary>
        /// Filled from the priority setting. It is 0 until loadSettings runs and 10 when the stored
        /// text is not an integer; getPriority returns it unchanged.
        /// </summary>
        int priority;
        private Thread listenThread;
        /// <summary>
        /// State last seen by the polling thread. Each fresh getPlaybackStatus result is compared
        /// with it, so PlaybackStarted and PlaybackStopped fire once per transition rather than on
        /// every poll.
        /// </summary>
        playbackStatus playStatus;
        public event EventHandler<EventArgs> AddToLog;
        /* used to control wether to listen for an incuming MediaPlayer connection */
        private Boolean listenForMediaPlayer = false;
        public bool tcpConnected { get; internal set; }
        /// <summary>
        /// Static, so all instances in the process share one set of connection values. Each
        /// constructor call replaces the object with defaults, so constructing a second instance
        /// after another has run loadSettings discards the loaded address, ports and credentials
        /// for both.
        /// </summary>
        public static xbmcConnectionSettings ConnectionSettings { get; set; }
        private string ConfigRootLocation;
        /// <summary>
        /// Written verbatim to config.xml by setPluginConfigLocation when no config exists there.
        /// The settingname values are the keys loadSettings switches on, and settingdata holds the
        /// default text for each. settingorder, datatype and settingdescription are not read by
        /// this class.
        /// </summary>
        private const string defaultconf = "<?xml version=\"1.0\"?>\r\n<settings>\r\n  <setting>\r\n   <settingorder>3</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>serveraddress</settingname>\r\n    <settingdescription>IP address of the KODI Client</settingdescription>\r\n    <settingdata>127.0.0.1</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>0</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>active</settingname>\r\n    <settingdescription>Indicates whether this plugin should be active</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>1</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>priority</settingname>\r\n    <settingdescription>Plugin Priority. A lower Value indicates a higher priority.</settingdescription>\r\n    <settingdata>3</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>6</settingorder>\r\n    <datatype>maskedstring</datatype>\r\n    <settingname>password</settingname>\r\n    <settingdescription>Password for the KODI HTTP server (optional)</settingdescription>\r\n    <settingdata>kodi</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>5</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>username</settingname>\r\n    <settingdescription>Username for the KODI HTTP server (optional)</settingdescription>\r\n    <settingdata>kodi</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>4</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>jsonport</settingname>\r\n    <settingdescription>Network port the KODI JSON RPC server is running on</settingdescription>\r\n    <settingdata>9090</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>3</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>httpport</settingname>\r\n    <settingdescription>Network port the KODI HTTP server is running on</settingdescription>\r\n    <settingdata>8080</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>7</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>uselibrary</settingname>\r\n    <settingdescription>Indicates whether this plugin should be used to populate the poster list from the KODI movie library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n<setting>\r\n   <settingorder>8</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>onlyrecent</settingname>\r\n    <settingdescription>Indicates whether only recently added movies should be loaded from the KODI library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n</settings>";
    
     
        protected virtual void OnAddToLog(string log)
        {
            EventArgs e = new EventArgs();
            // Copying the delegate into a local before the null check means a handler that
            // unsubscribes on another thread between the check and the call cannot cause a null
            // invocation. Every On* raiser in this class follows the same pattern.
            EventHandler<EventArgs> handle = AddToLog;
            if (handle != null)
                handle(this, e);
        }
     
   
        /// <summary>
        /// Filled by loadSettings with the parsed setting list, the plugin name, the config
        /// location and a reference back to this instance. getSettings hands out this same object,
        /// and getPosterLibrary uses its pluginName to build the source tag for each poster.
        /// </summary>
        MediaPlayerSettings pluginSettings  = new MediaPlayerSettings();
        public event EventHandler mediaPlayerCommandRecieved;
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            EventHandler handle = mediaPlayerCommandRecieved;
            if (handle != null)
                handle(this, e);
        }


        /// <summary>
        /// Raised from two places: the XbmcNetworking playback notification, which passes null
        /// arguments, and the polling thread, which passes a playbackEventArgs with status PLAYING.
        /// Handlers therefore have to cope with both a null and a populated argument for the same
        /// event.
        /// </summary>
        public event EventHandler PlaybackStarted;
        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            EventHandler handle = PlaybackStarted;
            if (handle != null)
                handle(this, e);
        }

        /// <summary>
        /// Raised with null arguments from the XbmcNetworking notification, with a
        /// playbackEventArgs carrying STOPPED from the polling thread, and with a plain EventArgs
        /// by getNowPlayingArtwork each time it finds no active player.
        /// </summary>
        public event EventHandler PlaybackStopped;
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            EventHandler handle = PlaybackStopped;
            if (handle != null)
                handle(this, e);
        }
     
        public event EventHandler ProgressUpdated;
        protected virtual void OnProgressUpdated(EventArgs e)
        {
            EventHandler handle = ProgressUpdated;
            if (handle != null)
                handle(this, e);
        }
		public event EventHandler showTheaterInfo;
		protected virtual void OnShowTheaterInfo( EventArgs e )
		{
			EventHandler handle = showTheaterInfo;
			if ( handle != null )
				handle( this, e );
		}
		public event EventHandler showPoster;
		protected virtual void OnShowPoster( EventArgs e )
		{
			EventHandler handle = showPoster;
			if ( handle != null )
				handle( this, e );
		}

		public event EventHandler showTrailer;
		protected virtual void OnShowTrailer( EventArgs e )
		{
			EventHandler handle = showTrailer;
			if ( handle != null )
				handle( this, e );
		}
		public event EventHandler hideTrailer;
		protected virtual void OnHideTrailer( EventArgs e )
		{
			EventHandler handle = hideTrailer;
			if ( handle != null )
				handle( this, e );
		}

        /// <summary>
        /// Raised by the XbmcNetworking connection handler with the same connectionStatusEventArgs
        /// it received, after pluginID, icon and iconWebPath have been added to it.
        /// </summary>
        public event EventHandler mediaPlayerConnectionStatusChanged;
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handle = mediaPlayerConnectionStatusChanged;
            if (handle != null)
                handle(this, e);
        }
        /// <summary>
        /// Values set here stay in effect only for settings that loadSettings does not find in the
        /// config. Any setting present there overwrites the matching property.
        /// </summary>
        public xbmcMediaInterface() {
            pluginID = Guid.NewGuid().ToString();
            // new up the properties
            ConnectionSettings = new xbmcConnectionSettings();
            ConnectionSettings.ServerAddress = "127.0.0.1";
            ConnectionSettings.jsonPort = 9090;
            ConnectionSettings.httpPort = 8080;
            ConnectionSettings.xbmcusername = "xbmc";
            ConnectionSettings.xbmcpassword = "xbmc";
            // Starting at STOPPED means the first poll that sees an active player raises
            // PlaybackStarted.
            playStatus = playbackStatus.STOPPED;
            tcpConnected = false;
        }
        /// <summary>
        /// Builds the RPC client and the event connection from the current ConnectionSettings. Any
        /// failure, such as an address that is not a literal IP, is swallowed, and the method then
        /// returns false.
        /// </summary>
        public bool InitInterface()
        {
            // InitInterface must run after loadSettings, so that the client is built from the
            // stored values. It must also run before startListening, getNowPlaying and the other
            // queries, which all dereference xbmcRPCclient or xbmcNetworking.
            try
            {
                playStatus = playbackStatus.STOPPED;
                // The RPC client is replaced before the address is parsed. When parsing fails, the
                // method returns false with a new xbmcRPCclient in place, while xbmcNetworking
                // still holds its previous instance, or null on the first call.
                this.xbmcRPCclient = new XBMCRPC.Client(ConnectionSettings.ServerAddress, ConnectionSettings.httpPort, ConnectionSettings.xbmcusername, ConnectionSettings.xbmcpassword);
                xbmcRPCclient.logtoconsole = true;
                xbmcRPCclient.logtofile = true;
                // IPAddress.Parse only accepts literal IP address text; a host name throws here
                // and ends in the catch below.
                IPAddress xbmcIP = IPAddress.Parse(ConnectionSettings.ServerAddress);
                xbmcNetworking = new XbmcNetworking(xbmcIP, ConnectionSettings.httpPort, ConnectionSettings.jsonPort, ConnectionSettings.xbmcusername, ConnectionSettings.xbmcpassword);
                // These subscriptions route the notification object's events into the private
                // handlers below, which re-raise them as this class's own events.
                // getPlaybackStatus calls InitInterface again after an error, which creates a
                // fresh XbmcNetworking and subscribes to that one.
                xbmcNetworking.xbmcConnectionStatusChanged += new System.EventHandler(xbmcNetworking_xbmcConnectionStatusChanged);
                xbmcNetworking.xbmcPlaybackStarted += new System.EventHandler(xbmcNetworking_xbmcPlaybackStarted);
                xbmcNetworking.xbmcPlaybackStopped += new System.EventHandler(xbmcNetworking_xbmcPlaybackStopped);
                tcpConnected = false;
            }
            catch {
                return false;
            }
            return true;
        }

        private void xbmcNetworking_xbmcPlaybackStopped(object sender, EventArgs e )
        {
            System.Console.WriteLine("XBMC Playback has stopped.");
            // Forwards Kodi's push notification as PlaybackStopped with null arguments. The
            // polling thread tracks its own playStatus, so it may raise the same event again for
            // the same stop.
            OnPlaybackStopped(null);
        }
        private void xbmcNetworking_xbmcPlaybackStarted(object sender, EventArgs e)
        {
            System.Console.WriteLine("XBMC Playback has started.");
            // Forwards the notification as PlaybackStarted with null arguments. playStatus is not
            // touched here, so the polling thread also raises its own start event when it next
            // sees an active player.
            OnPlaybackStarted(null);
        }




        public string executeCommand(string command, string[] args)
        {
            string returndata = "";
            return returndata;
        }
        /// <summary>
        /// Decorates the connectionStatusEventArgs from XbmcNetworking and re-raises that same
        /// object. The args must really be connectionStatusEventArgs: a failed cast is caught by
        /// the outer handler and logged, and no event is raised. A failure while locating or
        /// loading the icon is swallowed by the inner catch, so the status event still goes out,
        /// possibly without an icon.
        /// </summary>
        private void xbmcNetworking_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                System.Console.WriteLine("Connection Status has changed: " + ((connectionStatusEventArgs)e).connectedHostProperties + " : " + ((connectionStatusEventArgs)e).isConnected.ToString());
                ((connectionStatusEventArgs)e).pluginID = pluginID;
                string icon;

                // The connected flag from the networking layer picks one of two icon files that
                // are looked up next to the plugin assembly.
                if (((connectionStatusEventArgs)e).isConnected)
                {
                    icon = "icon_connected.png";
                }
                else
                {
                    icon = "icon_disconnected.png";
                }
                try
                {
                    // CodeBase yields the assembly location as a file URI. UriBuilder and
                    // UnescapeDataString turn it back into a local path, so a directory name with
                    // a space written as %20 gets a real space again before FileInfo takes its
                    // directory.
                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(codeBase);
                    string path = Uri.UnescapeDataString(uri.Path);
                    string PlugindirName = new FileInfo(path).DirectoryName;
                    string iconPath = Path.Combine(PlugindirName, icon);
                    // The Image is loaded only when the file exists, but iconWebPath is set either
                    // way, in the form plugins/<plugin directory name>/<icon file name>.
                    if (System.IO.File.Exists(iconPath))
                    {
                        ((connectionStatusEventArgs)e).icon = Image.FromFile(iconPath);
                    }
                    ((connectionStatusEventArgs)e).iconWebPath = "plugins/" + new DirectoryInfo(PlugindirName).Name + "/" + icon;
                }
                catch
                {
                }

                OnMediaPlayerConnectionStatusChanged((connectionStatusEventArgs)e);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error showing connection status " + ex.Message);
            }
        }

        public event EventHandler testMediaPlayerConnectionStatusChanged;
        protected virtual void OnTestMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handle = testMediaPlayerConnectionStatusChanged;
            if (handle != null)
                handle(this, e);
        }






        /// <summary>
        /// Builds the poster list from the Kodi movie library. It returns an empty list when
        /// uselibrary is off or the RPC call fails. When a later movie throws inside the loop, the
        /// entries gathered so far are returned, since the catch surrounds the whole loop.
        /// </summary>
        public System.Collections.Generic.List<posterListObject> getPosterLibrary()
        {
            System.Collections.Generic.List<posterListObject> lo = new System.Collections.Generic.List<posterListObject>();

            if (getposterlistfromlibrary == true)
            {
                try
                {
                    //XBMC12
                    
                    
                    XBMCRPC.List.Limits Lim = new XBMCRPC.List.Limits();
                    Lim.start = 0;
                    Lim.end = 10;
                    XBMCRPC.Methods12.VideoLibrary12.GetMoviesfilter1 VF = new XBMCRPC.Methods12.VideoLibrary12.GetMoviesfilter1();
                    VF.genreid = 00;
                    XBMCRPC.Video12.Fields.Movie.AllFields();
                    // Only imdbnumber, uniqueid and title are requested, which covers everything
                    // the loops below read from each movie.
                    XBMCRPC.Video12.Fields.Movie MF = new XBMCRPC.Video12.Fields.Movie();
                    MF.Add(XBMCRPC.Video12.Fields.MovieItem12.imdbnumber);
                    MF.Add(XBMCRPC.Video12.Fields.MovieItem12.uniqueid);
                    MF.Add(XBMCRPC.Video12.Fields.MovieItem12.title);
                    // onlygetrecentfromlibrary chooses GetRecentlyAddedMovies over GetMovies; both
                    // responses are filtered and converted the same way.
                    if (onlygetrecentfromlibrary)
                    {
                        // Result blocks the calling thread until Kodi answers; a failed request
                        // surfaces as an exception that is caught at the end of the method.
                        XBMCRPC.Methods12.VideoLibrary12.GetRecentlyAddedMoviesResponse GetMoviesResult = this.xbmcRPCclient.VideoLibrary12.GetRecentlyAddedMovies(MF, null, null).Result;
                        foreach (var m in GetMoviesResult.movies)
                        {
                            // A movie is kept only when its imdb unique id is non-null and longer
                            // than two characters. For example, an empty id or a two-character id
                            // is skipped, while a full id is added. A movie whose uniqueid object
                            // itself is null throws here, which ends the loop.
                            if (m.uniqueid.imdb != null)
                            {
                                if (m.uniqueid.imdb.Length > 2)
                                {
                                    // The source tag is Plugin_ followed by
                                    // pluginSettings.pluginName, which gives Plugin_KODI once
                                    // loadSettings has run. The remaining constructor arguments
                                    // are passed as empty strings and null.
                                    lo.Add(new posterListObject(m.uniqueid.imdb, m.title, "Plugin_" + pluginSettings.pluginName, "", "", null));
                                }
                            }
                        }
                    }
                    else
                    {
                        XBMCRPC.Methods12.VideoLibrary12.GetMoviesResponse GetMoviesResult = this.xbmcRPCclient.VideoLibrary12.GetMovies(MF, null, null).Result;
                        foreach (var m in GetMoviesResult.movies)
                        {
                            if (m.uniqueid.imdb != null)
                            {
                                if (m.uniqueid.imdb.Length > 2)
                                {
                                    lo.Add(new posterListObject(m.uniqueid.imdb, m.title, "Plugin_" + pluginSettings.pluginName, "", "", null));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The whole exception, including its stack trace, source and inner exception,
                    // goes to the console; the caller still receives the list built so far.
                    System.Console.WriteLine("error in getting poster library: " + ex.Message + ", " + ex.StackTrace + ", " + ex.Source + ", " + ex.InnerException);
                }
            }
            return lo;
         }

        /// <summary>
        /// Asks Kodi for its active players. For each one it gathers InfoLabels, plus library
        /// details when the item is known to the library, and hands the merged data to
        /// pdoBuilder.BuildPdo. display is rebuilt only when the key compared against
        /// currentlyplaying changes, so a repeated poll of the same media returns the existing
        /// object. Every failure is logged and leaves display as it was.
        /// </summary>
        public PosterDisplayObject getNowPlaying()
        {
            
            bool movieinfomatched = false;

            try
            {
                int activeplayercount = 0;
                bool preferv12json = true;
                if (preferv12json)
                {
                    xbmcRPCclient.retryCount = 5;
                    // GetActivePlayers lists every player Kodi currently has open; only the count
                    // and each player's id and type are used below.
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] avp = xbmcRPCclient.Player.GetActivePlayers().Result;
                    activeplayercount = 0;
                    // If the response array is null, reading Length throws and the count stays 0,
                    // so no player is processed. The method then only stamps the header on the
                    // previous display.
                    try
                    {
                        activeplayercount = avp.Length;
                        System.Console.WriteLine("found active xbmc players: " + activeplayercount);
                    }
                    catch (Exception)
                    {
                        System.Console.WriteLine("found active xbmc players: " + activeplayercount);
                    }
                    if (activeplayercount > 0)
                    {
                        // Kodi's name and version are fetched only when something is playing,
                        // since the version string is needed only to choose between the two
                        // library APIs.
                        XBMCRPC.Application.Property.Name[] AppProperties = new XBMCRPC.Application.Property.Name[2];
                        AppProperties[0] = XBMCRPC.Application.Property.Name.name;
                        AppProperties[1] = XBMCRPC.Application.Property.Name.version;
                        XBMCRPC.Application.Property.Value appversion = this.xbmcRPCclient.Application.GetProperties(AppProperties).Result;
                        // Only the major and minor parts are joined; for example, major 19 and
                        // minor 4 give "19.4". The library branches test this text for substrings
                        // such as "11.".
                        string xbmcversion = appversion.version.major + "." + appversion.version.minor;
                        System.Console.WriteLine("Kodi Version is: " + xbmcversion.ToString());

                        //iterate through each player
                        for (int i = 0; i < activeplayercount; i++)
                        {
                            // Reset for every player. When Kodi reports no library id (0) or a
                            // type other than Movie or Episode, the branches below fall back to
                            // InfoLabel-only data.
                            int playingitemid = 0;
                            XBMCRPC.List.Item.typeEnum playingtype = XBMCRPC.List.Item.typeEnum.Unknown;
                            try
                            {
                                XBMCRPC.Methods.Player.GetItemResponse getplayingitem = this.xbmcRPCclient.Player.GetItem(avp[i].playerid, null).Result;
                                playingitemid = getplayingitem.item.id;
                                playingtype = getplayingitem.item.type;
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Error in xbmcRPCclient.Player.getItem - " + ex.Message);
                                // A failed GetItem leaves the whole loop, so players after this
                                // one are not examined during this call.
                                break;
                            }


                            // Players are handled in array order, and each one that reaches a
                            // rebuild overwrites display. When several players are active, the
                            // caller sees the last one rebuilt.
                            if ((avp[i].type == XBMCRPC.Player.Type.video))
                            {
                                //Update now playing
                                List<string> vpproperties = new List<string>();
                                // Receives the InfoLabel values in the same order as vpproperties;
                                // the fallback paths below read it by position.
                                List<string> vpplayerproperties = new List<string>();
                                vpproperties.Add("VideoPlayer.VideoResolution");
                                vpproperties.Add("VideoPlayer.VideoAspect");
                                vpproperties.Add("VideoPlayer.mpaa");
                                vpproperties.Add("VideoPlayer.Studio");
                                vpproperties.Add("VideoPlayer.Title");
                                vpproperties.Add("VideoPlayer.Tagline");
                                vpproperties.Add("VideoPlayer.AudioChannels");
                                vpproperties.Add("VideoPlayer.AudioCodec");
                                vpproperties.Add("VideoPlayer.VideoCodec");
                                vpproperties.Add("Player.Filenameandpath");
                                // GetInfoLabels returns a JSON object keyed by the requested label
                                // names; a label Kodi does not return reads as null.
                                Newtonsoft.Json.Linq.JObject vipresult = this.xbmcRPCclient.XBMC.GetInfoLabels(vpproperties.ToArray()).Result;

                                // Positions in vpplayerproperties: 0 resolution, 1 aspect, 2 mpaa,
                                // 3 studio, 4 title, 5 tagline, 6 audio channels, 7 audio codec, 8
                                // video codec, 9 file path. Reordering these adds would shift
                                // every indexed read in the movie, episode and unknown-media
                                // fallbacks.
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.VideoResolution"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.VideoAspect"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.mpaa"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.Studio"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.Title"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.Tagline"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.AudioChannels"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.AudioCodec"]);
                                vpplayerproperties.Add((string)vipresult["VideoPlayer.VideoCodec"]);
                                vpplayerproperties.Add((string)vipresult["Player.Filenameandpath"]);

                                //try to get extended metadata from kodi library
                                if ((playingitemid > 0) && (playingtype == XBMCRPC.List.Item.typeEnum.Movie))
                                {
                                    //Movie
                                    try
                                    {
                                        // This test is false only when the version contains "11."
                                        // and none of "12." through "24.". For example, "11.0"
                                        // takes the older API branch, while "19.4" or "21.0" make
                                        // the inner conjunction false, and the negation then
                                        // selects the 12-style branch. The same expression appears
                                        // in every library branch of this class.
                                        if (!(xbmcversion.Contains("11.") && !xbmcversion.Contains("12.") && !xbmcversion.Contains("13.") && !xbmcversion.Contains("14.") && !xbmcversion.Contains("15.") && !xbmcversion.Contains("16.") && !xbmcversion.Contains("17.") && !xbmcversion.Contains("18.") && !xbmcversion.Contains("19.") && !xbmcversion.Contains("20.") && !xbmcversion.Contains("21.") && !xbmcversion.Contains("22.") && !xbmcversion.Contains("23.") && !xbmcversion.Contains("24.")))
                                        {
                                            //XBMC12
                                            XBMCRPC.Video12.Fields.Movie GetMovieDetailsFields = new XBMCRPC.Video12.Fields.Movie();
                                            // The requested fields are exactly what BuildPdo
                                            // receives through moviedetails, including
                                            // streamdetails, whose aspect and height are then
                                            // overridden with the player's live values.
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.imdbnumber);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.mpaa);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.genre);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.title);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.thumbnail);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.fanart);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.tagline);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.streamdetails);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.trailer);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.file);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.studio);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.uniqueid);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.art);
                                            // Pre-constructing the response lets the code continue
                                            // after a failed details call. Reading moviedetails
                                            // from it afterwards may throw, which moves control to
                                            // the InfoLabel fallback.
                                            XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse GetMovieDetailsResult = new XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse();
                                            try
                                            {
                                                GetMovieDetailsResult = this.xbmcRPCclient.VideoLibrary12.GetMovieDetails(playingitemid, GetMovieDetailsFields).Result;                                                
                                            }
                                            catch (Exception)
                                            {
                                                System.Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", playingitemid));
                                            }
                                            //update play info
                                            movieinfomatched = true;

                                            // When the library stores no video stream for this
                                            // movie, a single blank videoItem is inserted so that
                                            // index 0 exists for the overrides below.
                                            if (GetMovieDetailsResult.moviedetails.streamdetails.video.Length == 0)
                                            {
                                                GetMovieDetailsResult.moviedetails.streamdetails.video = new XBMCRPC.Video12.Streams.videoItem[1];
                                                GetMovieDetailsResult.moviedetails.streamdetails.video[0] = new XBMCRPC.Video12.Streams.videoItem();
                                            }
                                            GetMovieDetailsResult.moviedetails.streamdetails.video[0].aspect = 0.0;
                                            try{
                                                GetMovieDetailsResult.moviedetails.streamdetails.video[0].aspect = Convert.ToDouble(vpplayerproperties[1]);
                                            }
                                            catch(Exception ex){
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            // Height follows the same pattern from
                                            // VideoResolution: a numeric label such as 1080
                                            // becomes 1080, and anything Convert.ToInt32 cannot
                                            // parse leaves 0.
                                            GetMovieDetailsResult.moviedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                GetMovieDetailsResult.moviedetails.streamdetails.video[0].height = Convert.ToInt32(vpplayerproperties[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }

                                            currentlyplaying = GetMovieDetailsResult.moviedetails.title;
                                            if (currentlyplaying != GetMovieDetailsResult.moviedetails.file)
                                            {
                                                currentlyplaying = GetMovieDetailsResult.moviedetails.file;
                                                // BuildPdo is given the library details with the
                                                // live aspect and height already applied, and the
                                                // new object's filename is set to the path just
                                                // stored in currentlyplaying.
                                                display = pdoBuilder.BuildPdo(GetMovieDetailsResult.moviedetails,true);
                                                display.filename = currentlyplaying;
                                            }
                                        }
                                        else
                                        {
                                            // Older-API branch, requesting the same fields without
                                            // uniqueid and art. The details call has no local
                                            // catch and an empty stream list is not padded, so
                                            // either failure jumps straight to the InfoLabel
                                            // fallback in the catch below.
                                            XBMCRPC.Video.Fields.Movie GetMovieDetailsFields = new XBMCRPC.Video.Fields.Movie();
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.imdbnumber);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.mpaa);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.genre);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.title);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.thumbnail);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.fanart);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.tagline);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.streamdetails);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.trailer);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.file);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video.Fields.MovieItem.studio);
                                            XBMCRPC.Methods.VideoLibrary.GetMovieDetailsResponse GetMovieDetailsResult = this.xbmcRPCclient.VideoLibrary.GetMovieDetails(playingitemid, GetMovieDetailsFields).Result;
                                            
                                            movieinfomatched = true;
                                            

                                            GetMovieDetailsResult.moviedetails.streamdetails.video[0].aspect = 0.0;
                                            try
                                            {
                                                GetMovieDetailsResult.moviedetails.streamdetails.video[0].aspect = Convert.ToDouble(vpplayerproperties[1]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            GetMovieDetailsResult.moviedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                GetMovieDetailsResult.moviedetails.streamdetails.video[0].height = Convert.ToInt32(vpplayerproperties[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }
                                            currentlyplaying = GetMovieDetailsResult.moviedetails.title;
                                            if (currentlyplaying != GetMovieDetailsResult.moviedetails.file)
                                            {
                                                currentlyplaying = GetMovieDetailsResult.moviedetails.file;
                                                display = pdoBuilder.BuildPdo(GetMovieDetailsResult.moviedetails,true);
                                                display.filename = currentlyplaying;
                                            }
                                        
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        // Fallback when the library lookup fails. A
                                        // Video.Details.Movie is filled by position from
                                        // vpplayerproperties, with empty imdb number, runtime and
                                        // trailer, and year 0. One audio and one video stream are
                                        // built from the live labels, so BuildPdo gets the same
                                        // shape it gets from the library.
                                        try
                                        {
                                            System.Console.WriteLine("Failed to get media info from xbmc Library. " + ex1.Message);
                                            XBMCRPC.Video.Details.Movie GetMovieDetailsResult = new XBMCRPC.Video.Details.Movie();
                                            GetMovieDetailsResult.title = vpplayerproperties[4];
                                            GetMovieDetailsResult.mpaa = vpplayerproperties[2];
                                            GetMovieDetailsResult.tagline = "";
                                            GetMovieDetailsResult.tagline = vpplayerproperties[4];
                                            GetMovieDetailsResult.studio = vpplayerproperties[3];
                                            GetMovieDetailsResult.file = vpplayerproperties[9];
                                            GetMovieDetailsResult.imdbnumber = "";
                                            GetMovieDetailsResult.runtime = "";
                                            GetMovieDetailsResult.trailer = "";
                                            GetMovieDetailsResult.year = 0;
                                            XBMCRPC.Video.Streams si = new XBMCRPC.Video.Streams();
                                            XBMCRPC.Video.Streams.audioItem ai = new XBMCRPC.Video.Streams.audioItem();
                                            XBMCRPC.Video.Streams.videoItem vi = new XBMCRPC.Video.Streams.videoItem();
                                            vi.aspect = 0.0;
                                            try
                                            {
                                                vi.aspect = Convert.ToDouble(vpplayerproperties[1]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            vi.height = 0;
                                            try
                                            {
                                                vi.height = Convert.ToInt32(vpplayerproperties[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }
                                            // The video codec label is copied as text; a missing
                                            // label leaves codec null.
                                            vi.codec = (string)vpplayerproperties[8];
                                            // Channels default to 0. A label such as 6 parses to
                                            // 6, and a null label also gives 0 directly, because
                                            // Convert.ToInt32 returns 0 for null. An empty or
                                            // non-numeric label throws, is logged and leaves 0.
                                            ai.channels = 0;
                                            try
                                            {
                                                ai.channels = Convert.ToInt32(vpplayerproperties[6]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.AudioChannels " + ex.Message);
                                            }
                                            ai.codec = vpplayerproperties[7];
                                            si.audio = new XBMCRPC.Video.Streams.audioItem[1];
                                            si.video = new XBMCRPC.Video.Streams.videoItem[1];
                                            si.video[0] = vi;
                                            si.audio[0] = ai;
                                            GetMovieDetailsResult.streamdetails = si;
                                            // The rebuild happens only when the label-derived file
                                            // path differs from currentlyplaying. For example, two
                                            // polls during the same film that is not in the
                                            // library both read the same Player.Filenameandpath,
                                            // so only the first rebuilds display.
                                            if (currentlyplaying != GetMovieDetailsResult.file)
                                            {
                                                currentlyplaying = GetMovieDetailsResult.file;
                                                display = pdoBuilder.BuildPdo(GetMovieDetailsResult,true);
                                                display.filename = currentlyplaying;
                                            }
                                        }
                                        catch(Exception ex){
                                            System.Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + ex.Message);
                                        }
                                        
                                    }

                                }

                                else if ((playingitemid > 0) && (playingtype == XBMCRPC.List.Item.typeEnum.Episode))
                                {
                                    //Episode
                                    
                                    try
                                    {
                                        if (!(xbmcversion.Contains("11.") && !xbmcversion.Contains("12.") && !xbmcversion.Contains("13.") && !xbmcversion.Contains("14.") && !xbmcversion.Contains("15.") && !xbmcversion.Contains("16.") && !xbmcversion.Contains("17.") && !xbmcversion.Contains("18.") && !xbmcversion.Contains("19.") && !xbmcversion.Contains("20.") && !xbmcversion.Contains("21.") && !xbmcversion.Contains("22.") && !xbmcversion.Contains("23.") && !xbmcversion.Contains("24.")))
                                        {
                                            //XBMC12
                                            XBMCRPC.Video12.Fields.Episode GetEpisodeDetailsFields = new XBMCRPC.Video12.Fields.Episode();
                                            // Episode fields cover the show id and title, the
                                            // episode number, artwork, file and stream details
                                            // that BuildPdo receives through episodedetails.
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.tvshowid);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.originaltitle);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.rating);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.title);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.thumbnail);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.fanart);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.file);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.streamdetails);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.episode);
                                            GetEpisodeDetailsFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.showtitle);
                                            // No local catch here: a failed episode lookup, or an
                                            // episode with no video stream when video[0] is
                                            // written, goes straight to the InfoLabel fallback.
                                            XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse GetEpisodeDetailsResult = this.xbmcRPCclient.VideoLibrary12.GetEpisodeDetails(playingitemid, GetEpisodeDetailsFields).Result;
                                            movieinfomatched = true;
                                            
                                            
                                            GetEpisodeDetailsResult.episodedetails.streamdetails.video[0].aspect = 0.0;
                                            try
                                            {
                                                GetEpisodeDetailsResult.episodedetails.streamdetails.video[0].aspect = Convert.ToDouble(vpplayerproperties[1]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            GetEpisodeDetailsResult.episodedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                GetEpisodeDetailsResult.episodedetails.streamdetails.video[0].height = Convert.ToInt32(vpplayerproperties[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }

                                            // Episodes use the file path alone as the change key,
                                            // so a new episode from the same show rebuilds
                                            // display, while a repeat poll of the same episode
                                            // does not.
                                            if (currentlyplaying != GetEpisodeDetailsResult.episodedetails.file)
                                            {
                                                currentlyplaying = GetEpisodeDetailsResult.episodedetails.file;
                                                display = pdoBuilder.BuildPdo(GetEpisodeDetailsResult.episodedetails, true);
                                                display.filename = currentlyplaying;
                                            }
                                        
                                        }
                                        else
                                        {
                                            // Older-API branch: all episode fields are requested
                                            // through XBMCRPC.Video and passed to BuildPdo without
                                            // the live aspect and height overrides used on the
                                            // 12-style path.
                                            XBMCRPC.Methods.VideoLibrary.GetEpisodeDetailsResponse GetEpisodeDetailsResult = this.xbmcRPCclient.VideoLibrary.GetEpisodeDetails(playingitemid, XBMCRPC.Video.Fields.Episode.AllFields()).Result;
                                            movieinfomatched = true;
                                            currentlyplaying = GetEpisodeDetailsResult.episodedetails.title;
                                            if (currentlyplaying != GetEpisodeDetailsResult.episodedetails.file)
                                            {
                                                currentlyplaying = GetEpisodeDetailsResult.episodedetails.file;
                                                display = pdoBuilder.BuildPdo(GetEpisodeDetailsResult.episodedetails, true);
                                                display.filename = currentlyplaying;
                                            }
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        // Episodes that cannot be looked up fall back to a
                                        // Video.Details.Movie built from InfoLabels, the same
                                        // shape used for movies and unknown media.
                                        try
                                        {
                                            System.Console.WriteLine("Failed to get media info from xbmc Library. " + ex1.Message);
                                            XBMCRPC.Video.Details.Movie MovieInfoDetailsResult = new XBMCRPC.Video.Details.Movie();
                                            MovieInfoDetailsResult.title = vpplayerproperties[4];
                                            MovieInfoDetailsResult.mpaa = vpplayerproperties[2];
                                            MovieInfoDetailsResult.tagline = "";
                                            MovieInfoDetailsResult.tagline = vpplayerproperties[4];
                                            MovieInfoDetailsResult.studio = vpplayerproperties[3];
                                            MovieInfoDetailsResult.file = vpplayerproperties[9];
                                            MovieInfoDetailsResult.imdbnumber = "";
                                            MovieInfoDetailsResult.runtime = "";
                                            MovieInfoDetailsResult.trailer = "";
                                            MovieInfoDetailsResult.year = 0;
                                            XBMCRPC.Video.Streams si = new XBMCRPC.Video.Streams();
                                            XBMCRPC.Video.Streams.audioItem ai = new XBMCRPC.Video.Streams.audioItem();
                                            XBMCRPC.Video.Streams.videoItem vi = new XBMCRPC.Video.Streams.videoItem();

                                            vi.aspect = 0.0;
                                            try
                                            {
                                                vi.aspect = Convert.ToDouble(vpplayerproperties[1]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            vi.height = 0;
                                            try
                                            {
                                                vi.height = Convert.ToInt32(vpplayerproperties[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.VideoResolution" + ex.Message);
                                            }
                                            vi.codec = (string)vpplayerproperties[8];
                                            ai.channels = 0;
                                            try
                                            {
                                                ai.channels = Convert.ToInt32(vpplayerproperties[6]);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine("Error getting VideoPlayer.AudioChannels " + ex.Message);
                                            }
                                            ai.codec = vpplayerproperties[7];
                                            si.audio = new XBMCRPC.Video.Streams.audioItem[1]; ;
                                            si.video = new XBMCRPC.Video.Streams.videoItem[1]; ;
                                            si.video[0] = vi;
                                            si.audio[0] = ai;
                                            MovieInfoDetailsResult.streamdetails = si;
                                            // With no Player.Filenameandpath value, the title is
                                            // copied into file, so the change check below and
                                            // display.filename still have a value. Two different
                                            // items with the same title and no path then count as
                                            // the same item.
                                            if (MovieInfoDetailsResult.file == null)
                                            {
                                                MovieInfoDetailsResult.file = MovieInfoDetailsResult.title;
                                            }
                                            if (currentlyplaying != MovieInfoDetailsResult.file)
                                            {
                                                currentlyplaying = MovieInfoDetailsResult.file;
                                                display = pdoBuilder.BuildPdo(MovieInfoDetailsResult, true);
                                                display.filename = currentlyplaying;
                                            }
                                        }
                                        catch (Exception ex2)
                                        {
                                            System.Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + ex2.Message);
                                        }
                                    }
                                
                                }
                                else {
                                    // Reached for video with no library id, or with a type other
                                    // than Movie or Episode; display is built purely from
                                    // InfoLabels, as in the fallbacks above.
                                    try
                                    {
                                        //pvr or unknown?
                                        System.Console.WriteLine("Could not determine the playing media.");
                                        XBMCRPC.Video.Details.Movie MovieInfoDetailsResult = new XBMCRPC.Video.Details.Movie();
                                        MovieInfoDetailsResult.title = vpplayerproperties[4];
                                        MovieInfoDetailsResult.mpaa = vpplayerproperties[2];
                                        MovieInfoDetailsResult.tagline = "";
                                        MovieInfoDetailsResult.tagline = vpplayerproperties[4];
                                        MovieInfoDetailsResult.file = vpplayerproperties[9];
                                        MovieInfoDetailsResult.studio = vpplayerproperties[3];
                                        MovieInfoDetailsResult.imdbnumber = "";
                                        MovieInfoDetailsResult.runtime = "";
                                        MovieInfoDetailsResult.trailer = "";
                                        MovieInfoDetailsResult.year = 0;
                                       XBMCRPC.Video.Streams si = new XBMCRPC.Video.Streams();
                                       XBMCRPC.Video.Streams.audioItem ai = new XBMCRPC.Video.Streams.audioItem();
                                        XBMCRPC.Video.Streams.videoItem vi = new XBMCRPC.Video.Streams.videoItem();

                                        // The audio codec is assigned before the numeric parses.
                                        // The video codec and channel count follow the same
                                        // defaults-then-parse steps as the other fallbacks.
                                        ai.codec = vpplayerproperties[7];
                                        vi.aspect = 0.0;
                                        try
                                        {
                                            vi.aspect = Convert.ToDouble(vpplayerproperties[1]);
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                        }
                                        vi.height = 0;
                                        try
                                        {
                                            vi.height = Convert.ToInt32(vpplayerproperties[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Console.WriteLine("Error getting VideoPlayer.VideoResolution" + ex.Message);
                                        }
                                        vi.codec = (string)vpplayerproperties[8];
                                        ai.channels = 0;
                                        try
                                        {
                                            ai.channels = Convert.ToInt32(vpplayerproperties[6]);
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Console.WriteLine("Error getting VideoPlayer.AudioChannels " + ex.Message);
                                        }
                                        si.audio = new XBMCRPC.Video.Streams.audioItem[1];
                                        si.video = new XBMCRPC.Video.Streams.videoItem[1];
                                        si.video[0] = vi;
                                        si.audio[0] = ai;
                                        MovieInfoDetailsResult.streamdetails = si;
                                        if (MovieInfoDetailsResult.file == null)
                                        {
                                            MovieInfoDetailsResult.file = MovieInfoDetailsResult.title;
                                        }
                                        // The change key is the file path, or the title when Kodi
                                        // gave no path.
                                        if (currentlyplaying != MovieInfoDetailsResult.file)
                                        {
                                            currentlyplaying = MovieInfoDetailsResult.file;
                                            string thumb = MovieInfoDetailsResult.thumbnail;
                                            string fanart = MovieInfoDetailsResult.fanart;
                                            string[] art = MovieInfoDetailsResult.art;
                                            display = pdoBuilder.BuildPdo(MovieInfoDetailsResult, true);
                                            display.filename = currentlyplaying;
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        System.Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + ex2.Message);
                                    }
                                }

                            
                            }//if videoplayer

                            else if ((avp[i].type == XBMCRPC.Player.Type.audio))
                            {
                                //Update now playing
                                List<string> vpproperties = new List<string>();
                                // Holds AudioChannels, AudioCodec and Filenameandpath, in that
                                // order.
                                List<string> vpplayerproperties = new List<string>();
                                vpproperties.Add("AudioPlayer.AudioChannels");
                                vpproperties.Add("AudioPlayer.AudioCodec");
                                vpproperties.Add("Player.Filenameandpath");
                                Newtonsoft.Json.Linq.JObject vipresult = this.xbmcRPCclient.XBMC.GetInfoLabels(vpproperties.ToArray()).Result;

                                vpplayerproperties.Add((string)vipresult["AudioPlayer.AudioChannels"]);
                                vpplayerproperties.Add((string)vipresult["AudioPlayer.AudioCodec"]);
                                vpplayerproperties.Add((string)vipresult["Player.Filenameandpath"]);

                                // Audio needs a library id above 0; without one, the branch below
                                // only logs and display keeps its previous content.
                                if ((playingitemid > 0))
                                {
                                    if (!(xbmcversion.Contains("11.") && !xbmcversion.Contains("12.") && !xbmcversion.Contains("13.") && !xbmcversion.Contains("14.") && !xbmcversion.Contains("15.") && !xbmcversion.Contains("16.") && !xbmcversion.Contains("17.") && !xbmcversion.Contains("18.") && !xbmcversion.Contains("19.") && !xbmcversion.Contains("20.") && !xbmcversion.Contains("21.") && !xbmcversion.Contains("22.") && !xbmcversion.Contains("23.") && !xbmcversion.Contains("24.")))
                                    {
                                        //XBMC12
                                        movieinfomatched = true;
                                        // The 12-style audio path keys changes on the
                                        // Player.Filenameandpath label, not on the library record,
                                        // and updates currentlyplaying before the song lookup. If
                                        // that lookup fails, the previous display object is kept
                                        // with only its filename changed. Later polls of the same
                                        // path skip the lookup because the key already matches.
                                        string songFilename = (string)vipresult["Player.Filenameandpath"];
                                        if (currentlyplaying != songFilename)
                                        {
                                            currentlyplaying = songFilename;
                                            try
                                            {
                                                //Utilize the media's specific details route if it exists
                                                XBMCRPC.Audio12.Fields.Song songFields = new XBMCRPC.Audio12.Fields.Song();
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.album);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.artist);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.title);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.thumbnail);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.year);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.albumartist);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.displayartist);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.duration);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.file);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.track);
                                                // Fields cover album, artists, title, thumbnail,
                                                // year, duration, file and track, all passed through
                                                // to BuildPdo.
                                                XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse GetSongDetailsResult = this.xbmcRPCclient.AudioLibrary12.GetSongDetails(playingitemid, songFields).Result;
                                                display = pdoBuilder.BuildPdo(GetSongDetailsResult.songdetails,true);
                                            }
                                            catch
                                            {
                                            }
                                            // Runs whether or not BuildPdo succeeded, so on this
                                            // branch display.filename reflects the newest audio
                                            // path.
                                            display.filename = currentlyplaying;

                                        }
                                    }
                                    else
                                    {
                                        // Older-API audio path. The details are requested before
                                        // the change check, so this branch makes a GetSongDetails
                                        // call on every call while such a song plays, and a
                                        // failure goes to the method's outer catch.
                                        XBMCRPC.Methods.AudioLibrary.GetSongDetailsResponse GetSongDetailsResult = this.xbmcRPCclient.AudioLibrary.GetSongDetails(playingitemid, XBMCRPC.Audio.Fields.Song.AllFields()).Result;
                                        movieinfomatched = true;
                                        string songFilename = (string)vipresult["Player.Filenameandpath"];
                                        if (currentlyplaying != songFilename)
                                        {
                                            currentlyplaying = songFilename;
                                            display = pdoBuilder.BuildPdo(GetSongDetailsResult.songdetails,true);
                                            display.filename = currentlyplaying;
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        //pvr or unknown?
                                        System.Console.WriteLine("Could not determine the playing media.");
                                    }
                                    catch (Exception ex2)
                                    {
                                        System.Console.WriteLine("Unable to update display from theater info and start Runtimer after xbmc audio display - " + ex2.Message);
                                    }
                                }




                            }//if audioplayer


                        }//for active players

                    }//if activeplayer >0
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled in a branch, including older-API lookups; display
                // keeps whatever was built before the failure.
                System.Console.WriteLine("Error updating media information from XBMC - " + ex.Message + " | " + ex.InnerException + " | " + ex.StackTrace);
            }
            // Set after the try, so the returned object carries the post header even when it was
            // not rebuilt during this call.
            display.header = PosterDisplayHeader.post;

            return display;

        }        
        
		/// <summary>
		/// Returns the XbmcNetworking host description. The text "XBMC" is assigned first, so when
		/// the networking call throws, or InitInterface never created xbmcNetworking, the caller
		/// receives "XBMC" rather than an empty string. getPlaybackStatus relies on the length of
		/// this text.
		/// </summary>
		public async Task<string> getConnectedHostProperties()
		{
			string returnString = "";

             try
            {
                returnString = "XBMC";
				// Result blocks until the networking task finishes, so the task this method
				// returns is already complete when it returns.
				returnString = this.xbmcNetworking.getConnectedHostProperties().Result;
            }
            catch
            {
                    //nothing
            }
            return returnString;
		}

        /// <summary>
        /// Created by InitInterface; it delivers connection and playback notifications and answers
        /// getConnectedHostProperties. It stays null until InitInterface has parsed an address
        /// successfully.
        /// </summary>
        private XbmcNetworking xbmcNetworking;
        /// <summary>
        /// Set from the active setting; isActive returns it.
        /// </summary>
        bool active = false;
        /// <summary>
        /// Change key for getNowPlaying: the file path, or on some paths the title, of the item
        /// display was last built for.
        /// </summary>
        string currentlyplaying;
        /// <summary>
        /// JSON-RPC client built by InitInterface from the static ConnectionSettings and used by
        /// every query method. InitInterface replaces it when getPlaybackStatus hits an error.
        /// </summary>
        XBMCRPC.Client xbmcRPCclient;

        /// <summary>
        /// Requires a successful InitInterface. xbmcNetworking.startListening runs outside the try,
        /// so a null xbmcNetworking throws to the caller before the polling thread is created.
        /// </summary>
        public void startListening()
        {
			xbmcNetworking.startListening();
            try
            {
                listenForMediaPlayer = true;
                // The polling thread is created as a foreground thread, so it keeps the process
                // running until stopListening aborts it. Calling startListening twice starts a
                // second thread and keeps only the newest one in listenThread.
                listenThread = new Thread(listenForMediaPlayerNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                System.Console.WriteLine("Failed to Start listening for xbmc Notifications");
            }
        }
        public void stopListening()
        {
            try
            {
                listenForMediaPlayer = false;
                // Abort ends the polling loop, which has no exit of its own. If startListening
                // never ran, listenThread is null and the exception is caught and logged.
                listenThread.Abort();
            }
            catch
            {
                System.Console.WriteLine("Failed to Stop listening for xbmc Notifications");
            }
        }
        public event EventHandler LibraryUpdated;
        /// <summary>
        /// Argument type that the polling thread passes with PlaybackStarted and PlaybackStopped,
        /// carrying the new status.
        /// </summary>
        public class playbackEventArgs : EventArgs
        {

            public playbackStatus status { get; set; }

        }





        /// <summary>
        /// Polls once a second and raises an event only when playStatus and getPlaybackStatus
        /// disagree. Example: with playStatus STOPPED, Kodi opens a player; the next poll returns
        /// PLAYING, playStatus becomes PLAYING and PlaybackStarted fires once. Polls while the
        /// player stays open raise nothing, and the first poll after it closes raises
        /// PlaybackStopped. Handlers run on this polling thread.
        /// </summary>
        private async void listenForMediaPlayerNotifications()
        {
            {
                playStatus = playbackStatus.STOPPED;
                while (true)
                    {

                        try
                        {
                                    // When the first test fails, getPlaybackStatus runs again for
                                    // the second test. A single pass can therefore make two full
                                    // rounds of RPC calls and, on errors, two reconnect attempts.
                                    if ((playStatus != playbackStatus.PLAYING) && (this.getPlaybackStatus() == playbackStatus.PLAYING))
                                    {
                                        playStatus = playbackStatus.PLAYING;
                                        playbackEventArgs pea = new playbackEventArgs();
                                        pea.status = playbackStatus.PLAYING;
                                        OnPlaybackStarted(pea);
                                    }
                                    else if ((playStatus != playbackStatus.STOPPED) && (this.getPlaybackStatus() == playbackStatus.STOPPED))
                                    {
                                        playStatus = playbackStatus.STOPPED;
                                        playbackEventArgs pea = new playbackEventArgs();
                                        pea.status = playbackStatus.STOPPED;
                                        OnPlaybackStopped(pea);
                                    }
                        }
                        catch
                        {
                        }
                        // Exceptions from either test are swallowed, so a single failed poll does
                        // not end the thread; the one-second sleep sets the polling rate.
                        Thread.Sleep(1000);
                    }
                }

        }

        /// <summary>
        /// PLAYING here only means that Kodi reported at least one active player, whatever that
        /// player is doing. STOPPED is returned on any error, and the error also triggers a rebuild
        /// of the connection.
        /// </summary>
        public playbackStatus getPlaybackStatus()
        {
            playbackStatus rt = playbackStatus.STOPPED;
            try
            {
                // Acts as a connection check: any text longer than one character passes.
                // getConnectedHostProperties returns "XBMC" when the networking call throws, so
                // that case passes too and the player query below still runs.
                if (getConnectedHostProperties().Result.Length > 1)
                {                    
                    int activeplayercount = 0;
                    xbmcRPCclient.retryCount = 5;
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] avp = xbmcRPCclient.Player.GetActivePlayers().Result;
                    activeplayercount = 0;
                    try
                    {
                        activeplayercount = avp.Length;
                    }
                    catch (Exception)
                    {
                    }
                    // A null player array leaves the count at 0, so STOPPED is returned.
                    if (activeplayercount > 0)
                    {
                        rt = playbackStatus.PLAYING;
                    }
            }
            }
            catch
            {
                //probably not connected.
                System.Console.WriteLine("error getting status, reconnecting");
                // Rebuilds the RPC client and the notification connection from ConnectionSettings.
                // The result of InitInterface is ignored, and the next poll tries again.
                this.InitInterface();
            }
            return rt;

        }

        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        {
            string pDisplayInfo = "";
            return pDisplayInfo;
        }



        /// <summary>
        /// Returns Kodi's playback position as a percentage, an estimated start time, the finish
        /// time and the playing file. Any failure, including a label that does not parse, yields
        /// progress 0 and default DateTime values for start and finish.
        /// </summary>
        public async Task<playerProgress> getPlayerProgress()
        {

            double progress = 00;
            DateTime startTime = new DateTime();
            DateTime finishTime = new DateTime();
                List<string> ip = new List<string>();
                ip.Add("Player.Time");
                ip.Add("Player.Duration");
                ip.Add("Player.TimeRemaining");
                ip.Add("Player.FinishTime");
                ip.Add("Player.Filenameandpath");
                // Built before the request, so the catch can reset it and it is returned even when
                // the RPC call fails.
                playerProgress pp = new playerProgress(progress, startTime, finishTime,"","");
                try
                {
                    // Awaited rather than blocked on, so a caller that awaits this method does not
                    // hold a thread during the request.
                    Newtonsoft.Json.Linq.JObject ur = await this.xbmcRPCclient.XBMC.GetInfoLabels(ip.ToArray());
                    List<string> ipvalues = new List<string>();
                    ipvalues.Add((string)ur["Player.Time"]);
                    ipvalues.Add((string)ur["Player.Duration"]);
                    ipvalues.Add((string)ur["Player.TimeRemaining"]);
                    ipvalues.Add((string)ur["Player.FinishTime"]);
                    ipvalues.Add((string)ur["Player.Filenameandpath"]);
                    TimeSpan Duration = new TimeSpan();
                    // The format for both Duration and Time is chosen from the length of
                    // Player.Time. Five characters, such as 12:34, parse as mm:ss; eight
                    // characters, such as 01:02:03, parse as hh:mm:ss. Any other length, including
                    // 11, leaves the TimeSpan at zero.
                    switch (((string)ur["Player.Time"]).Length)
                    {

                        case 5:
                            Duration = TimeSpan.ParseExact((string)ur["Player.Duration"], "mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case 8:
                            Duration = TimeSpan.ParseExact((string)ur["Player.Duration"], "hh':'mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case 11:
                            break;
                    }
                    TimeSpan Timecur = new TimeSpan();
                    // Time uses the same length-based choice; for example, 00:30:00 becomes 30
                    // minutes.
                    switch (((string)ur["Player.Time"]).Length)
                    {

                        case 5:
                            Timecur = TimeSpan.ParseExact((string)ur["Player.Time"], "mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case 8:
                            Timecur = TimeSpan.ParseExact((string)ur["Player.Time"], "hh':'mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case 11:
                            break;
                    }
                    finishTime = System.DateTime.Now;
                    // The start estimate is the current time minus the elapsed time: with 30
                    // minutes elapsed, startTime is 30 minutes before the current clock time.
                    DateTime adjTime = finishTime.Subtract(Timecur);
                    // Progress is elapsed time over duration, in percent: 30 minutes of a two-hour
                    // film gives 1800 s / 7200 s × 100 = 25. With a zero Duration, the double
                    // division gives NaN or infinity rather than an exception.
                    pp.progress = Convert.ToDouble(Timecur.Ticks) / Convert.ToDouble(Duration.Ticks) * 100;
                    // DateTime.Parse reads Player.FinishTime with the current culture; time-only
                    // text gets the current day. If it throws, the catch also resets the progress
                    // already computed to 0.
                    pp.finishTime = DateTime.Parse((string)ur["Player.FinishTime"]);
                    pp.startTime = adjTime;
                    pp.file = (string)ur["Player.Filenameandpath"];
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error in GetPlayer Progress - " + ex.Message);
                    // Start and finish fall back to default(DateTime), which marks a failed read
                    // to the caller.
                    pp.progress = 0;
                    pp.startTime = new DateTime();
                    pp.finishTime = new DateTime();
                }
                return pp;
        }
        #region Salvaged & setting methods
        /// <summary>
        /// Derives this instance's config folder from the host's root path and the assembly
        /// version, and creates the folder and a default config.xml if absent. Instance 0 or below
        /// gets no suffix and instance 2 gets _2, so several instances keep separate configs.
        /// Because the version is part of the folder name, a different assembly version starts from
        /// the default config. This must run before loadSettings, which reads ConfigRootLocation.
        /// </summary>
        public void setPluginConfigLocation(string configRootPath, int instance)
		{
            string instanceString = "";
            if (instance > 0)
            {
                instanceString = "_" + instance.ToString();
            }
			ConfigRootLocation = Path.Combine( configRootPath, "KODI_" + Assembly.GetExecutingAssembly().GetName().Version + instanceString );

			if ( !Directory.Exists( ConfigRootLocation ) )
			{
				Directory.CreateDirectory( ConfigRootLocation );
			}

			string config = Path.Combine( ConfigRootLocation, "config.xml" );
			if ( !File.Exists( config ) )
			{
				// An existing config.xml is never overwritten here, so edits to it survive
				// restarts.
				File.WriteAllText( config, defaultconf );
			}
		}

		public void loadSettings()
		{
       
            // Same CodeBase-to-directory conversion as the icon lookup; here only the directory's
            // name is kept.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            string PlugindirName = new FileInfo(path).DirectoryName;

            // Replaces the GUID from the constructor. After loadSettings the ID equals the plugin
            // directory name and is identical for every instance loaded from that directory.
            pluginID = new DirectoryInfo(PlugindirName).Name;


            // Settings are read from ConfigRootLocation, so setPluginConfigLocation has to have
            // run first.
            List<MediaPlayerSetting> thesettings = MediaPlayerSettings.getSettingsFromFile( ConfigRootLocation );
			pluginSettings.settingsList = thesettings;
            pluginSettings.pluginName = "KODI";
			pluginSettings.fileLocation = ConfigRootLocation;
            pluginSettings.plugin = this;


			// Each setting is applied on its own; a setting with an unknown name is ignored. One
			// whose data throws, for example null text for a bool, is logged and skipped without
			// affecting the rest.
			foreach (MediaPlayerSetting set in thesettings)
			{
				try
				{
					switch ( set.settingName )
					{
						case "active":
							// Only the text true, in any letter case, enables it; for example,
							// False, yes or 1 all give false.
							active = ( set.settingData.ToLower() == "true" ) ? true : false;
							break;
						case "priority":
							try
							{
								priority = Convert.ToInt32( set.settingData );
							}
							catch
							{
								// Priority text that is not an integer gives 10.
								priority = 10;
							}
							break;
						case "serveraddress":
							// Address, ports and credentials go into the static
							// ConnectionSettings, so they take effect on the next InitInterface
							// rather than immediately.
							xbmcMediaInterface.ConnectionSettings.ServerAddress = set.settingData;
							break;
                        case "httpport":
                            try
                            {
                                xbmcMediaInterface.ConnectionSettings.httpPort = Convert.ToInt32(set.settingData);
                            }
                            catch
                            {
                                // Non-numeric port text falls back to 8080 for HTTP, and the JSON
                                // port below falls back to 9090, the same values the constructor
                                // uses.
                                xbmcMediaInterface.ConnectionSettings.httpPort = 8080;
                            }
                            break;
                        case "jsonport":
                            try
                            {
                                xbmcMediaInterface.ConnectionSettings.jsonPort = Convert.ToInt32(set.settingData);
                            }
                            catch
                            {
                                xbmcMediaInterface.ConnectionSettings.jsonPort = 9090;
                            }
                            break;
                        case "username":
							xbmcMediaInterface.ConnectionSettings.xbmcusername = set.settingData;
							break;
						case "password":
                            xbmcMediaInterface.ConnectionSettings.xbmcpassword = set.settingData;
							break;
                        case "uselibrary":
                            this.getposterlistfromlibrary = (set.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "onlyrecent":
                            this.onlygetrecentfromlibrary = (set.settingData.ToLower() == "true") ? true : false;
                            break;
					}
				}
				catch ( Exception exe )
				{
					System.Console.WriteLine( "Error Loading Setting. " + exe.Message );
				}
			}
		}

		#endregion


        /// <summary>
        /// Reflects the active setting from the last loadSettings; it is false before loadSettings
        /// runs.
        /// </summary>
        public bool isActive()
        {
            return active;
        }

        /// <summary>
        /// Returns the object filled by loadSettings, not a copy, so changes a caller makes to it
        /// are visible here.
        /// </summary>
        public MediaPlayerSettings getSettings()
        {

            return pluginSettings;
        }

        /// <summary>
        /// Looks up poster and fanart paths for the active players' library items and loads them
        /// through xbmcImageHelper, scaling the poster to 1000x1500 and the fanart to 1920x1080.
        /// Only 12-style servers get library art. Other versions, and items without a library id,
        /// leave the paths empty, which makes xbmcImageHelper load a bundled fallback image. A
        /// failed details call is only logged, while the outer catch in each branch sets
        /// moviedefault.jpg as both paths.
        /// </summary>
        public MediaArtwork getNowPlayingArtwork()
        {
            MediaArtwork retval = new MediaArtwork();
            
            Image discImage = null;
            Image logoimage = null;
            string genericCover = "";
            string genericFanart = "";


            try
            {
                    // This query has no null check. When InitInterface never built the client, the
                    // exception lands in the outer catch and a new MediaArtwork with nothing set
                    // is returned.
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] avp = xbmcRPCclient.Player.GetActivePlayers().Result;
                    int activeplayercount = 0;
                    try
                    {
                        activeplayercount = avp.Length;
                        System.Console.WriteLine("found active xbmc players: " + activeplayercount);
                    }
                    catch (Exception)
                    {
                        System.Console.WriteLine("found active xbmc players: " + activeplayercount);
                    }
                    // With no active player, PlaybackStopped is raised on every call and both
                    // paths stay empty.
                    if (activeplayercount > 0)
                    {
                        XBMCRPC.Application.Property.Name[] AppProperties = new XBMCRPC.Application.Property.Name[2];
                        AppProperties[0] = XBMCRPC.Application.Property.Name.name;
                        AppProperties[1] = XBMCRPC.Application.Property.Name.version;
                        XBMCRPC.Application.Property.Value appversion = this.xbmcRPCclient.Application.GetProperties(AppProperties).Result;
                        string xbmcversion = appversion.version.major + "." + appversion.version.minor;
                        System.Console.WriteLine("XBMC Version is: " + xbmcversion.ToString());

                        //iterate through each player
                        for (int i = 0; i < activeplayercount; i++)
                        {
                            // Reset per player. A failed GetItem breaks out of the loop, leaving
                            // paths from earlier players in place.
                            int playingitemid = 0;
                            XBMCRPC.List.Item.typeEnum playingitemtype = XBMCRPC.List.Item.typeEnum.Unknown;
                            try
                            {
                                XBMCRPC.Methods.Player.GetItemResponse getplayingitem = this.xbmcRPCclient.Player.GetItem(avp[i].playerid, null).Result;
                                playingitemid = getplayingitem.item.id;
                                playingitemtype = getplayingitem.item.type;
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Error in xbmcRPCclient.Player.getItem - " + ex.Message);
                                break;
                            }
                            if ((avp[i].type == XBMCRPC.Player.Type.video) && (playingitemid > 0))
                            {

                                // Only Movie and Episode video items get artwork lookups; other
                                // video types leave both paths empty.
                                if (playingitemtype == XBMCRPC.List.Item.typeEnum.Movie)
                                {
                                    try
                                    {
                                        if (!(xbmcversion.Contains("11.") && !xbmcversion.Contains("12.") && !xbmcversion.Contains("13.") && !xbmcversion.Contains("14.") && !xbmcversion.Contains("15.") && !xbmcversion.Contains("16.") && !xbmcversion.Contains("17.") && !xbmcversion.Contains("18.") && !xbmcversion.Contains("19.") && !xbmcversion.Contains("20.") && !xbmcversion.Contains("21.") && !xbmcversion.Contains("22.") && !xbmcversion.Contains("23.") && !xbmcversion.Contains("24.")))
                                        {
                                            //XBMC12
                                            XBMCRPC.Video12.Fields.Movie GetMovieDetailsFields = new XBMCRPC.Video12.Fields.Movie();
                                            // A movie's poster comes from art.poster and its
                                            // background from the fanart field. A failed call is
                                            // only logged and leaves the paths as they were.
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.thumbnail);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.art);
                                            GetMovieDetailsFields.Add(XBMCRPC.Video12.Fields.MovieItem12.fanart);

                                            

                                            XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse GetMovieDetailsResult = new XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse();
                                            try
                                            {
                                                GetMovieDetailsResult = this.xbmcRPCclient.VideoLibrary12.GetMovieDetails(playingitemid, GetMovieDetailsFields).Result;
                                                genericCover = GetMovieDetailsResult.moviedetails.art.poster;
                                                genericFanart = GetMovieDetailsResult.moviedetails.fanart;
                                            }
                                            catch (Exception)
                                            {
                                                System.Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", playingitemid));
                                            }

                                        }
                                    }
                                    catch
                                    {
                                        genericCover = "moviedefault.jpg";
                                        genericFanart = "moviedefault.jpg";

                                    }

                                }
                                else if (playingitemtype == XBMCRPC.List.Item.typeEnum.Episode)
                                {
                                    //Episode
                                    try
                                    {
                                        if (!(xbmcversion.Contains("11.") && !xbmcversion.Contains("12.") && !xbmcversion.Contains("13.") && !xbmcversion.Contains("14.") && !xbmcversion.Contains("15.") && !xbmcversion.Contains("16.") && !xbmcversion.Contains("17.") && !xbmcversion.Contains("18.") && !xbmcversion.Contains("19.") && !xbmcversion.Contains("20.") && !xbmcversion.Contains("21.") && !xbmcversion.Contains("22.") && !xbmcversion.Contains("23.") && !xbmcversion.Contains("24.")))
                                        {
                                            //XBMC12
                                            XBMCRPC.Video12.Fields.Episode ep = new XBMCRPC.Video12.Fields.Episode();
                                            // An episode's artwork comes from its TV show, not
                                            // from the episode itself: the episode lookup supplies
                                            // tvshowid, and GetTVShowDetails then provides
                                            // art.poster and art.fanart.
                                            XBMCRPC.Video12.Fields.TVShow12 shfields = new XBMCRPC.Video12.Fields.TVShow12();
                                            XBMCRPC.Video12.Fields.Season seafields = new XBMCRPC.Video12.Fields.Season();
                                            shfields.Add(XBMCRPC.Video12.Fields.TVShowItem.thumbnail);
                                            seafields.Add(XBMCRPC.Video12.Fields.SeasonItem.thumbnail);
                                            ep.Add(XBMCRPC.Video12.Fields.EpisodeItem12.thumbnail);
                                            ep.Add(XBMCRPC.Video12.Fields.EpisodeItem12.season);
                                            ep.Add(XBMCRPC.Video12.Fields.EpisodeItem12.fanart);
                                            ep.Add(XBMCRPC.Video12.Fields.EpisodeItem12.tvshowid);
                                            ep.Add(XBMCRPC.Video12.Fields.EpisodeItem12.art);
                                            ep.Add(XBMCRPC.Video12.Fields.EpisodeItem12.uniqueid);
                                            
                                            shfields.Add(XBMCRPC.Video12.Fields.TVShowItem.art);
                                            shfields.Add(XBMCRPC.Video12.Fields.TVShowItem.fanart);
                                            XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse GetEpisodeDetailsResult = new XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse();
                                            XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse GetTVShowDetailsResult = new XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse();
                                            XBMCRPC.Methods12.VideoLibrary12.GetSeasonsResponse GetSeasonDetailsResult = new XBMCRPC.Methods12.VideoLibrary12.GetSeasonsResponse();
                                            
                                            try
                                            {
                                                GetEpisodeDetailsResult = this.xbmcRPCclient.VideoLibrary12.GetEpisodeDetails(playingitemid, ep).Result;
                                                // The show lookup depends on the tvshowid from the
                                                // episode lookup, so both run in sequence inside one
                                                // try. If either fails, the error is logged and the
                                                // paths stay empty.
                                                GetTVShowDetailsResult = this.xbmcRPCclient.VideoLibrary12.GetTVShowDetails(GetEpisodeDetailsResult.episodedetails.tvshowid, shfields).Result;
                                                genericCover = GetTVShowDetailsResult.tvshowdetails.art.poster;
                                                genericFanart = GetTVShowDetailsResult.tvshowdetails.art.fanart;
                                            }
                                            catch (Exception)
                                            {
                                                System.Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetEpisodeDetails({0},)", playingitemid));
                                            }

                                        }
                                    }
                                    catch
                                    {
                                        genericCover = "moviedefault.jpg";
                                        genericFanart = "moviedefault.jpg";

                                    }

                                }
                                
                            
                            }
                            else if (avp[i].type == XBMCRPC.Player.Type.audio )
                            {
                                //get audio player info.

                                if (playingitemid > 0)
                                {
                                    try
                                    {
                                        if (!(xbmcversion.Contains("11.") && !xbmcversion.Contains("12.") && !xbmcversion.Contains("13.") && !xbmcversion.Contains("14.") && !xbmcversion.Contains("15.") && !xbmcversion.Contains("16.") && !xbmcversion.Contains("17.") && !xbmcversion.Contains("18.") && !xbmcversion.Contains("19.") && !xbmcversion.Contains("20.") && !xbmcversion.Contains("21.") && !xbmcversion.Contains("22.") && !xbmcversion.Contains("23.") && !xbmcversion.Contains("24.")))
                                        {
                                            //XBMC12

                                            XBMCRPC.Audio12.Fields.Song GetMovieDetailsFields = new XBMCRPC.Audio12.Fields.Song();
                                            // Songs use their thumbnail as the cover and their
                                            // fanart as the background.
                                            GetMovieDetailsFields.Add(XBMCRPC.Audio12.Fields.SongItem.thumbnail);
                                            GetMovieDetailsFields.Add(XBMCRPC.Audio12.Fields.SongItem.fanart);
                                            
                                            

                                            XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse GetMovieDetailsResult = new XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse();
                                            try
                                            {
                                                GetMovieDetailsResult = this.xbmcRPCclient.AudioLibrary12.GetSongDetails(playingitemid, GetMovieDetailsFields).Result;
                                                genericCover = GetMovieDetailsResult.songdetails.thumbnail;
                                                genericFanart = GetMovieDetailsResult.songdetails.fanart;
                                            }
                                            catch (Exception)
                                            {
                                                System.Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", playingitemid));
                                            }

                                        }
                                    }
                                    catch
                                    {
                                        genericCover = "moviedefault.jpg";
                                        genericFanart = "moviedefault.jpg";

                                    }
                                    

                                }
                            
                            }
                        }
                    }

                    else
                    {
                        OnPlaybackStopped(new EventArgs());
                    }

                // Both images go through xbmcImageHelper, which resizes only images fetched
                // through the RPC client; empty paths produce the bundled fallback image.
                retval.posterImage = xbmcImageHelper(genericCover, 1000, 1500);
                // Empty fanart falls back to the cover: a song with a thumbnail but no fanart gets
                // that thumbnail scaled to 1920x1080 as its background.
                if (string.IsNullOrEmpty(genericFanart))
                {
                    retval.fanartImage = xbmcImageHelper(genericCover, 1920, 1080);
                }
                else
                {
                    retval.fanartImage = xbmcImageHelper(genericFanart, 1920, 1080);
                }

                try
                {
                    // A null poster, for example after a failed vfs download, is replaced by
                    // moviedefault.jpg from the plugin directory when that file exists.
                    if (retval.posterImage == null)
                    {
                        string icon = "moviedefault.jpg";
                        string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                        UriBuilder uri = new UriBuilder(codeBase);
                        string path = Uri.UnescapeDataString(uri.Path);
                        string PlugindirName = new FileInfo(path).DirectoryName;
                        string iconPath = Path.Combine(PlugindirName, icon);

                        if (System.IO.File.Exists(iconPath))
                        {
                            retval.posterImage = Image.FromFile(iconPath);
                        }
                    }
                }
                catch
                {
                }

                // The returned artwork carries null disc and logo images.
                retval.discImage = discImage;
                retval.logoImage = logoimage;


            }
            catch
            {
                //do nothing
            }
  





            // Returned even after an exception, with whatever images were set before it.
            return retval;

        }

        
        
        /// <summary>
        /// Turns a Kodi image path into an Image in one of three ways. A path containing special:
        /// is fetched over HTTP from Kodi's vfs with the stored credentials. Any other non-blank
        /// path is fetched through the RPC client and letterboxed to the requested size. A blank
        /// path loads a bundled fallback image. A null path throws at ToUpper, and the exception
        /// reaches the caller.
        /// </summary>
        private Image xbmcImageHelper(string imageLocation, int scaleWidth, int scaleHeight)
        {
            System.Console.WriteLine("KODI IMAGE: " + imageLocation);
            Image foundImage = null; 
            if (imageLocation.ToUpper().Contains("SPECIAL:"))
            {
                // The vfs download is returned at its original size; scaleWidth and scaleHeight
                // apply only to the RPC path. A WebException, such as an authentication failure,
                // returns null, while other exceptions propagate.
                WebRequest request = WebRequest.Create(ArtworkUri(imageLocation));
                request.Credentials = new NetworkCredential(xbmcMediaInterface.ConnectionSettings.xbmcusername, xbmcMediaInterface.ConnectionSettings.xbmcpassword );

                try
                {
                    WebResponse response = request.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    if (responseStream != null)
                    {

                        foundImage = new Bitmap(responseStream);
                        //close
                        responseStream.Close();
                        responseStream.Dispose();
                    }
                }
                catch (WebException)
                {
                    return null;
                }           
            }
            else if (!string.IsNullOrWhiteSpace(imageLocation))
            {
                // Result blocks for the stream. The decoded Bitmap is then passed through
                // FixedSize, so on this path images come back at exactly the requested dimensions.
                Stream img = this.xbmcRPCclient.GetImageStream(imageLocation).Result;
                foundImage = new Bitmap(img);
                img.Close();
                foundImage = FixedSize(foundImage, scaleWidth, scaleHeight);
            }
            else
            {
                // For a blank path, the items of playlist 1 are scanned before the fallback image
                // is chosen.
                bool iscinemavision = false;
                //check cinemavision override
                try
                {
                    XBMCRPC.List.Fields.All pifields = new XBMCRPC.List.Fields.All();
                    pifields.Add(XBMCRPC.List.Fields.AllItem.comment);
                    pifields.Add(XBMCRPC.List.Fields.AllItem.originaltitle);
                    pifields.Add(XBMCRPC.List.Fields.AllItem.showtitle);
                    XBMCRPC.Methods.Playlist.GetItemsResponse Results = this.xbmcRPCclient.Playlist.GetItems(1, null, null, null).Result;
                    foreach (var poi in Results.items)
                    {
                        // Any item whose label contains cinemavision, in any letter case, selects
                        // the alternative fallback image; a failed playlist query keeps the
                        // default.
                        if (!string.IsNullOrWhiteSpace(poi.label))
                            if (poi.label.ToLower().Contains("cinemavision"))
                            {
                                iscinemavision = true;
                            }
                    }
                }
                catch
                {
                    //keep default
                }

                try
                {
                    //Load fallback poster
                    string icon = "moviedefaultkodi.png";

                    if (iscinemavision)
                    {
                        icon = "moviecinemavision.png";
                    }


                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(codeBase);
                    string path =  Uri.UnescapeDataString(uri.Path);
                    string PlugindirName = new FileInfo(path).DirectoryName;
                    string iconPath = Path.Combine(PlugindirName, icon);

                    // Returns null when the chosen fallback image is not next to the assembly.
                    if (System.IO.File.Exists(iconPath))
                    {
                        foundImage = Image.FromFile(iconPath);
                    }
                }
                catch
                {
                    //do nothing
                }
            }
            return foundImage;

        }
        /// <summary>
        /// Fetches the thumbnail of the item in the first active player and returns it as an Image,
        /// using the same vfs-or-RPC split as xbmcImageHelper. It returns null when the client is
        /// missing, when nothing is playing, when the item has no thumbnail, or when any step
        /// fails.
        /// </summary>
        public Image getNowPlayingPoster2()
        {
            Image imageFound = null;
                try
                {
                    if (xbmcRPCclient != null)
                    {
                        XBMCRPC.Methods.Player.GetActivePlayersResponse[] foundactiveplayers = xbmcRPCclient.Player.GetActivePlayers().Result;
                        // Only index 0 is read. With no active player, the empty array throws, the
                        // catch logs, and null is returned.
                        int playerid = foundactiveplayers[0].playerid;
                        XBMCRPC.List.Fields.All property = new XBMCRPC.List.Fields.All();
                        property.Add(XBMCRPC.List.Fields.AllItem.thumbnail);
                        XBMCRPC.Methods.Player.GetItemResponse foundmedia = xbmcRPCclient.Player.GetItem(playerid, property).Result;
                        // The item is cast with as, so an item of another type gives null, and the
                        // thumbnail read then throws into the catch.
                        XBMCRPC.Media.Details.Base object1 = foundmedia.item as XBMCRPC.Media.Details.Base;
                        if (object1.thumbnail.ToUpper().Contains("SPECIAL:"))
                        {
                            WebRequest request = WebRequest.Create(ArtworkUri(object1.thumbnail));
                            request.Credentials = new NetworkCredential(xbmcMediaInterface.ConnectionSettings.xbmcusername, xbmcMediaInterface.ConnectionSettings.xbmcpassword);

                            try
                            {
                                WebResponse response = request.GetResponse();
                                Stream responseStream = response.GetResponseStream();
                                if (responseStream != null)
                                {

                                    imageFound = new Bitmap(responseStream);
                                    //close
                                    responseStream.Close();
                                    responseStream.Dispose();
                                }
                            }
                            catch (WebException)
                            {
                                return null;
                            }

                        }
                        else
                        {
                            Stream img = this.xbmcRPCclient.GetImageStream(object1.thumbnail).Result;
                            imageFound = new Bitmap(img);
                            img.Close();
                            // As in xbmcImageHelper, only the image fetched through the RPC client
                            // is letterboxed, here to a fixed 1000x1500.
                            imageFound = FixedSize(imageFound, 1000, 1500);
                        }

                    }
                }
                catch
                {
                    System.Console.WriteLine("Unable to retrieve Now Playing Thumbnail, using default.");
                }
            return imageFound;
        }


        /// <summary>
        /// Scales the image to fit inside the given size, keeping its aspect ratio,
        /// and centres it on a black background of exactly that size
        /// </summary>
        /// <param name="imgPhoto">The image to resize</param>
        /// <param name="Width">The target width</param>
        /// <param name="Height">The target height</param>
        /// <returns>The resulting resized image</returns>
        public static Image FixedSize(Image imgPhoto, int Width, int Height)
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

            // The smaller of the two scale factors keeps the whole image inside the target, and
            // the spare space is split evenly on the other axis. Example: 2000x1000 into 1000x1500
            // gives factors 0.5 for width and 1.5 for height. 0.5 wins, the image is drawn at
            // 1000x500, and destY is (1500 - 500) / 2 = 500.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                // Convert.ToInt16 rounds the centring offset to a whole number and throws an
                // OverflowException if it exceeds 32767.
                destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
            }

            // The sizes are truncated, so the drawn image can end up one pixel short of the target
            // edge on the scaled axis.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            // The result always has exactly Width x Height pixels in 24-bit RGB, so any
            // transparency in the source is lost against the black fill.
            Bitmap bmPhoto = new Bitmap(Width, Height,
                           System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                             imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(Color.Black);
            grPhoto.InterpolationMode =
                System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;


            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            // Only the Graphics object is disposed here. The source image stays with the caller,
            // who also owns the returned bitmap.
            grPhoto.Dispose();
            return bmPhoto;
        }
        private static Uri ArtworkUri(string thumbnail)
        {
            return new Uri(string.Format("http://{0}:{1}/vfs/{2}", ConnectionSettings.ServerAddress, ConnectionSettings.httpPort, thumbnail));
        }
        public bool isMediaPlaying()
        {
            System.Console.WriteLine("Method not implmented: xbmcMediaInterface:isMediaPlaying()");
            return true;
        }



        public bool getlistfromlibrary()
        {
            return this.getposterlistfromlibrary;
        }


        /// <summary>
        /// Returns 0 before loadSettings runs, and afterwards the parsed priority, or 10 when the
        /// text did not parse.
        /// </summary>
        public int getPriority()
        {
            return priority;
        }

        private async void testconnectionasync(MediaPlayerSettings settings)
        {
            // A fresh settings object keeps the test separate from the live connection. Names
            // absent from the list leave null text and port 0, and a port that fails to parse is
            // skipped by the empty catch, which also leaves 0.
            xbmcConnectionSettings cs = new xbmcConnectionSettings();
            foreach (MediaPlayerSetting set in settings.settingsList)
            {
                try
                {
                    switch ( set.settingName )
                    {
                        case "serveraddress":
                            cs.ServerAddress = set.settingData;
                            break;
                        case "httpport":
                            cs.httpPort = Convert.ToInt32(set.settingData);
                            break;
                        case "jsonport":
                            cs.jsonPort = Convert.ToInt32(set.settingData);
                            break;
                        case "username":
                            cs.xbmcusername = set.settingData;
                            break;
                        case "password":
                            cs.xbmcpassword = set.settingData;
                            break;
                    }
                }
                catch
                {
                }
            }
            XBMCRPC.Client tempxbmcRPCclient = new XBMCRPC.Client(cs.ServerAddress, cs.httpPort, cs.xbmcusername, cs.xbmcpassword);
            tempxbmcRPCclient.logtoconsole = true;
            tempxbmcRPCclient.logtofile = true;
            // A missing or non-numeric address is reported as not connected through the test
            // connection event.
            IPAddress xbmcIP;
            if (!IPAddress.TryParse(cs.ServerAddress, out xbmcIP))
            {
                connectionStatusEventArgs failed = new connectionStatusEventArgs();
                failed.isConnected = false;
                failed.connectedHostProperties = "";
                OnTestMediaPlayerConnectionStatusChanged(failed);
                return;
            }
            // A temporary notification connection is opened with the test values. Its status
            // event, not a return value, carries the result to
            // testxbmcNetworking_xbmcConnectionStatusChanged.
            XbmcNetworking tempxbmcNetworking = new XbmcNetworking(xbmcIP, cs.httpPort, cs.jsonPort, cs.xbmcusername, cs.xbmcpassword);
            tempxbmcNetworking.xbmcConnectionStatusChanged += new System.EventHandler(this.testxbmcNetworking_xbmcConnectionStatusChanged);
            tempxbmcNetworking.ClientConnect(xbmcIP, cs.jsonPort);
        }

        public PluginTestResult testConnection(MediaPlayerSettings settings)
        {
            
            // testconnectionasync has no await, so it runs to completion on the calling thread
            // before the fixed result below is returned. The real outcome arrives only through
            // testMediaPlayerConnectionStatusChanged.
            testconnectionasync(settings);
            return new PluginTestResult(false,"");
        }
        /// <summary>
        /// Converts the temporary connection's status into a fresh connectionStatusEventArgs for
        /// testMediaPlayerConnectionStatusChanged. Connected is judged from the host description
        /// alone: any non-empty text counts as connected and an empty one as not. A null
        /// description throws on Length, is logged, and no event is raised.
        /// </summary>
        private void testxbmcNetworking_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                System.Console.WriteLine("Connection Status has changed: " + ((connectionStatusEventArgs)e).connectedHostProperties + " : " + ((connectionStatusEventArgs)e).isConnected.ToString());
                connectionStatusEventArgs ct = new connectionStatusEventArgs();
                ct.isConnected = ((((connectionStatusEventArgs)e).connectedHostProperties.Length > 0) ? true : false);
                ct.connectedHostProperties = ((connectionStatusEventArgs)e).connectedHostProperties;
                string icon;
                
                if (ct.isConnected)
                {
                    icon = "icon_connected.png";
                }
                else
                {
                    icon = "icon_disconnected.png";
                }

                OnTestMediaPlayerConnectionStatusChanged(ct);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error showing connection status " + ex.Message);
            }
        }
    }
}
