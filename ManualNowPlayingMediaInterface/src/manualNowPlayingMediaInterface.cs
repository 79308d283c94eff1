/*
 * Acts as a media-player plugin whose playback is simulated by a countdown instead of being read
 * from a player. executeCommand("start") stores an id and a length, then starts a one-second timer
 * that counts secsRemaining down, and "stop" zeros these values. A thread from startListening
 * reports a connected status once, then polls getPlaybackStatus, which treats any remaining
 * seconds as playing, and raises PlaybackStarted or PlaybackStopped when that changes.
 * getPlayerProgress and getNowPlaying turn the same fields into times and a poster object, and
 * setPluginConfigLocation must run before loadSettings, which reads the folder it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MediaPlayerInterface;

using System.Net;
using System.Threading;

using System.Timers;

using System.IO;
using System.Reflection;

using System.Drawing;

namespace ManualNowPlayingMediaInterface
{
    public class manualNowPlayingMediaInterface : MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface
    {
        public class posterEventArgs : EventArgs
        {
           
        }

        /// <summary>
        /// Carries the new state when the listen loop or getPlayerProgress raises PlaybackStarted
        /// or PlaybackStopped.
        /// </summary>
        public class playbackEventArgs : EventArgs
        {
            public playbackStatus status { get; set; }
        }

        public class connectionStatusEventArgs : EventArgs
        {
            public bool isConnected { get; set; }
            public string connectedHostProperties { get; set; }
        }

        bool connectioninProgress = false;

        /// <summary>
        /// Created anew by each startListening call, overwriting any earlier reference, and aborted
        /// by stopListening.
        /// </summary>
        private Thread listenThread;

        /// <summary>
        /// Last state announced through events; the listen loop compares it with getPlaybackStatus
        /// so that each change is raised once instead of on every poll.
        /// </summary>
        private playbackStatus playStatus;

        private bool listenForMediaPlayer;

        /// <summary>
        /// Countdown in seconds; any value above zero counts as playing for getPlaybackStatus and
        /// isMediaPlaying. The timer decrements it on a thread-pool thread while the listen thread
        /// and callers read it.
        /// </summary>
        private int secsRemaining = 0;
        private bool isPlaying = false;

        /// <summary>
        /// Ticks every 1000 ms once started by the "start" command, and keeps ticking after the
        /// countdown reaches zero until "stop" is executed.
        /// </summary>
        private System.Timers.Timer secsTimer = new System.Timers.Timer(1000);

        public event EventHandler LibraryUpdated;

        public event EventHandler mediaPlayerCommandRecieved;
        /// <summary>
        /// Each On... raiser in this class copies the delegate to a local first, so an unsubscribe
        /// on another thread between the null check and the call cannot make it invoke null.
        /// </summary>
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            EventHandler handler = mediaPlayerCommandRecieved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler PlaybackStarted;

        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            EventHandler handler = PlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        public event EventHandler PlaybackStopped;
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            EventHandler handler = PlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler ProgressUpdated;
        protected virtual void OnProgressUpdated(EventArgs e)
        {
            EventHandler handler = ProgressUpdated;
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

        public event EventHandler mediaPlayerConnectionStatusChanged;
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = mediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler testMediaPlayerConnectionStatusChanged;
        protected virtual void OnTestMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = testMediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        public event EventHandler<EventArgs> AddToLog;

        /// <summary>
        /// Set to false by the constructor and to true by InitInterface, which opens no connection.
        /// </summary>
        public bool tcpConnected { get; internal set; }



        /// <summary>
        /// Starts as a random GUID and is replaced by the plugin folder name in loadSettings; the
        /// listen thread sends whichever value it holds when it runs.
        /// </summary>
        private string pluginID = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Length of the simulated item in seconds, taken from the "start" command and reset to 0
        /// by "stop"; getPlayerProgress divides by it.
        /// </summary>
        private int durationSecs = 0;

        /// <summary>
        /// Becomes the title, filename and id of the poster object; it is null until a start and ""
        /// after a stop.
        /// </summary>
        private string imdbid;

        /// <summary>
        /// Filled by loadSettings and handed out unchanged by getSettings.
        /// </summary>
        private MediaPlayerSettings pluginSettings = new MediaPlayerSettings();

        /// <summary>
        /// Read from the "priority" setting, falling back to 10 when the text is not an integer.
        /// </summary>
        private int priority;

        public const string TMDbApiKey = "YOUR_TMDB_API_KEY";

        private bool UseMyPlex;

        private string ApplicationVersion;

        /// <summary>
        /// Read from the "active" setting; false until loadSettings runs.
        /// </summary>
        private bool active = false;

        /// <summary>
        /// Starts at 0 and is reset to 0 by InitInterface, so the first nonzero duration seen
        /// afterwards counts as new.
        /// </summary>
        private double medialength = 0;

        /// <summary>
        /// Set by setPluginConfigLocation; loadSettings reads settings from here, so that call must
        /// come first.
        /// </summary>
        private string ConfigRootLocation;

        /// <summary>
        /// Written to config.xml only when no file exists there; its settingname values match the
        /// cases handled in loadSettings.
        /// </summary>
        private const string defaultconf = @"<?xml version=""1.0""?>
<settings>
  <setting>
   <settingorder>0</settingorder>
    <datatype>bool</datatype>
    <settingname>active</settingname>
    <settingdescription>Indicates whether this plugin should be active</settingdescription>
    <settingdata>True</settingdata>
  </setting>
  <setting>
    <settingorder>1</settingorder>
    <datatype>int</datatype>
    <settingname>priority</settingname>
    <settingdescription>Plugin Priority. A lower Value indicates a higher priority.</settingdescription>
    <settingdata>1</settingdata>
  </setting>
</settings>";

        /// <summary>
        /// Hooks the countdown handler without starting the timer, so nothing counts down until a
        /// "start" command.
        /// </summary>
        public manualNowPlayingMediaInterface()
        {
            secsTimer.Elapsed += secsTimer_Elapsed;

            playStatus = playbackStatus.stopped;

            tcpConnected = false;
        }

        /// <summary>
        /// Removes one second per tick and stops at zero. For example, a start with 3 seconds
        /// reaches 0 after three ticks, and getPlaybackStatus then reports stopped.
        /// </summary>
        private void secsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (secsRemaining > 0)
            {
                secsRemaining--;
            }
        }

        /// <summary>
        /// Returns true even when the catch block runs, so callers cannot detect a failure from the
        /// result.
        /// </summary>
        public bool InitInterface()
        {
            try
            {                
                medialength = 0;
                playStatus = playbackStatus.stopped;
                tcpConnected = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error initializing Manual Now Playing Interface: " + ex.Message);
            }
            return true;
        }


        /// <summary>
        /// Contains no await, so the returned task is already complete with the fixed label; this
        /// lets the listen thread read .Result without waiting.
        /// </summary>
        public async Task<string> getConnectedHostProperties()
        {
            string connectedTo = "";

            try
            {
                connectedTo = "Manual Now Playing";

               
            }
            catch
            {

            }

            return connectedTo;

        }

        public void startListening()
        {
            //this starts the thread listening to the media player  

            try
            {
                listenForMediaPlayer = true;
                listenThread = new Thread(listenForMediaPlayerNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                Console.WriteLine("Failed to Start listening for manual Now Playing Notifications");
            }
        }

        /// <summary>
        /// Any exception, including the one from calling this before startListening while
        /// listenThread is still null, is caught and logged.
        /// </summary>
        public void stopListening()
        {
            try
            {
                listenForMediaPlayer = false;
                listenThread.Abort();
            }
            catch
            {
                Console.WriteLine("Failed to Stop listening for manual Now playing Notifications");
            }
        }

        /// <summary>
        /// Reports a connected status once, then polls forever; it ends only when the thread is
        /// aborted.
        /// </summary>
        async private void listenForMediaPlayerNotifications()
        {

            //try to report status to PosterDisplay
            try
            {
                MediaPlayerInterface.connectionStatusEventArgs e = new MediaPlayerInterface.connectionStatusEventArgs();
                e.isConnected = true;
                e.connectedHostProperties = getConnectedHostProperties().Result;

                e.pluginID = this.pluginID;

                try
                {

                    // CodeBase is a file URI, so it is turned into a local path, which unescapes
                    // sequences such as %20, and then into the folder holding the plugin.
                    string ExePath = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(ExePath);
                    string path = Uri.UnescapeDataString(uri.Path);
                    string folder = new FileInfo(path).DirectoryName;

                    string iconPath = Path.Combine(folder, "icon_connected.png");
                    if (System.IO.File.Exists(iconPath))
                    {
                        // The icon image is loaded only when the file exists, while the relative
                        // web path is built in every case.
                        e.icon = System.Drawing.Image.FromFile(iconPath);
                    }

                    // Gives a path of the form plugins/<plugin folder>/icon_connected.png, joined
                    // with the platform's path separator.
                    e.iconWebPath = System.IO.Path.Combine("plugins", new DirectoryInfo(folder).Name, "icon_connected.png");

                    ExePath = null;
                    uri = null;
                    path = null;
                    folder = null;
                    iconPath = null;

                }
                catch
                {

                }

                // Raised after the icon lookup even if that lookup failed, because its catch block
                // swallows the error.
                OnMediaPlayerConnectionStatusChanged(e);

                while (true)
                {
                    try
                    {
                        // getPlaybackStatus is read separately in each branch. With a start of 5
                        // seconds, the next poll raises PlaybackStarted, and once the countdown
                        // hits 0 a later poll raises PlaybackStopped once.
                        if (playStatus != MediaPlayerInterface.playbackStatus.playing &&
                                getPlaybackStatus() == playbackStatus.playing)
                        {
                            this.playStatus = playbackStatus.playing;

                            playbackEventArgs args = new playbackEventArgs();
                            args.status = playbackStatus.playing;
                            OnPlaybackStarted(args);
                            args = null;
                        }
                        else if (playStatus != MediaPlayerInterface.playbackStatus.stopped &&
                                        getPlaybackStatus() == playbackStatus.stopped)
                        {
                            playStatus = playbackStatus.stopped;
                            playbackEventArgs args = new playbackEventArgs();
                            args.status = playbackStatus.stopped;
                            OnPlaybackStopped(args);
                            args = null;                            
                        }

                        // Polls at twice the timer rate, so a change in the countdown is noticed
                        // within half a second.
                        Thread.Sleep(500);
                    }
                    catch
                    {

                    }
                }


            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the id, the length and the countdown. The count decreases only while secsTimer
        /// runs, and the timer is started by executeCommand("start").
        /// </summary>
        public void startManualNowPlaying(string imdbid, int mediaLengthSecs)
        {
            this.imdbid = imdbid;
            this.durationSecs = mediaLengthSecs;
            this.secsRemaining = mediaLengthSecs;
            this.isPlaying = true;
        }

        /// <summary>
        /// Depends only on secsRemaining, so both a "stop" command and a countdown that reaches
        /// zero report stopped.
        /// </summary>
        public MediaPlayerInterface.playbackStatus getPlaybackStatus()
        {
            playbackStatus status = playbackStatus.stopped;

            if (this.secsRemaining > 0)
            {
                status = playbackStatus.playing;
            }
            else
            {
                status = playbackStatus.stopped;
            }


            return status;
        }

        /// <summary>
        /// Ignores both arguments and always returns an empty string.
        /// </summary>
        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        {
            string infostring = "";

            

            return infostring;
        }

        /// <summary>
        /// The command is matched case-insensitively, and every path returns an empty string.
        /// "start" needs args[0] as the id and args[1] as whole seconds; a short array or
        /// non-numeric length throws out of this method uncaught.
        /// </summary>
        public string executeCommand(String command, String[] args)
        {
            switch (command.ToLower())
            {
                case "start":
                     //stop any current Playback
                     OnPlaybackStopped(null);

                    this.imdbid = args[0];
                    durationSecs = Convert.ToInt32(args[1]);
                    this.secsRemaining = this.durationSecs;

                    // Starting a timer that is already running leaves it running, so a repeated
                    // start only resets the countdown.
                    this.secsTimer.Start();

                    break;

                case "stop":
                    // After this, the next poll of the listen loop sees stopped and raises
                    // PlaybackStopped, and getPlayerProgress sees a zero duration.
                    this.secsTimer.Stop();
                    this.imdbid = "";
                    this.durationSecs = 0;
                    this.secsRemaining = 0;
                    break;

                default:
                    break;
            }

            return "";
        }

        /// <summary>
        /// Contains no await and completes synchronously. With durationSecs 7200 and secsRemaining
        /// 1800, position is 0.75 and progress 75, startTime is now minus 1h30m, and finishTime is
        /// startTime plus 2h.
        /// </summary>
        public async Task<MoviePosterCommon.playerProgress> getPlayerProgress()
        {
            
            MoviePosterCommon.playerProgress playerProgressInfo = new MoviePosterCommon.playerProgress(0, new DateTime(), new DateTime(), "", "");


            try
            {
                double duration = durationSecs;
                // duration is a double, so with durationSecs 0 this evaluates 0.0/0 and yields NaN
                // instead of throwing.
                double position = (double)(duration - secsRemaining) / durationSecs;
                double length = durationSecs;

                // medialength caches the last duration seen, so PlaybackStarted is raised once per
                // new duration rather than on every call. A change to 0 raises PlaybackStopped
                // instead.
                if (duration != medialength)
                {

                    if (duration == 0)
                    {
                        playbackEventArgs stopShowingPlayingOnPoster = new playbackEventArgs();
                        stopShowingPlayingOnPoster.status = MediaPlayerInterface.playbackStatus.stopped;
                        OnPlaybackStopped(stopShowingPlayingOnPoster);
                    }

                    medialength = duration;
                    if (duration != 0)
                    {
                        playbackEventArgs startShowingOnPoster = new playbackEventArgs();
                        startShowingOnPoster.status = MediaPlayerInterface.playbackStatus.playing;
                        OnPlaybackStarted(startShowingOnPoster);
                    }
                }

                // Raised on every call past the threshold, not once. For a 7200-second item it
                // fires with 21 or fewer seconds left (7179/7200 ≈ 0.99708), but not with 22 left
                // (≈ 0.99694).
                if (position >= 0.9970)
                {
                    playbackEventArgs stopShowingPlayingOnPoster = new playbackEventArgs();
                    stopShowingPlayingOnPoster.status = MediaPlayerInterface.playbackStatus.stopped;
                    OnPlaybackStopped(stopShowingPlayingOnPoster);
                }

                playerProgressInfo.progress = position * 100;

                //calculate dates and Time
                TimeSpan timeinmovie = new TimeSpan(0, 0, (int)(position * (double)length));
                TimeSpan total = new TimeSpan(0, 0, (int)length);

                // Uses local time, so the start and finish times are local clock times.
                DateTime timeNow = System.DateTime.Now;

                DateTime movieStart = timeNow.Subtract(timeinmovie);

                playerProgressInfo.finishTime = movieStart.Add(total);
                playerProgressInfo.startTime = movieStart;
                playerProgressInfo.file = this.imdbid;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in GetPlayer Progress - " + e.Message);
                // On any failure, progress and both times fall back to their zero values; the file
                // field keeps its initial empty string.
                playerProgressInfo.progress = 0;
                playerProgressInfo.startTime = new DateTime();
                playerProgressInfo.finishTime = new DateTime();
            }

            return playerProgressInfo;
        }


        /// <summary>
        /// Builds a folder name from the assembly version plus "_&lt;instance&gt;" for instances
        /// above zero, so instance 2 adds "_2" while 0 or below adds nothing. An existing
        /// config.xml is left untouched.
        /// </summary>
        public void setPluginConfigLocation(string configRootPath, int instance)
        {
            string instanceString = "";

            if (instance > 0)
            {
                instanceString = "_" + instance;
            }

            ConfigRootLocation = Path.Combine(configRootPath,  
                "ManualNowPlaying_" + Assembly.GetExecutingAssembly().GetName().Version + instanceString);
            
            if(!Directory.Exists(ConfigRootLocation))
            {
                Directory.CreateDirectory(ConfigRootLocation);
            }

            string fileLocation = Path.Combine(ConfigRootLocation, "config.xml");

            if (!File.Exists(fileLocation))
            {
                // write all default settings
                File.WriteAllText(fileLocation, defaultconf);
            }

        }

        /// <summary>
        /// Replaces pluginID with the plugin folder name, then reads settings from
        /// ConfigRootLocation. Setting names other than "active" and "priority" are ignored.
        /// </summary>
        public void loadSettings()
        {
            string ExePath = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(ExePath);
            string path = Uri.UnescapeDataString(uri.Path);
            string folder = new FileInfo(path).DirectoryName;

            pluginID = new DirectoryInfo(folder).Name;

            //load settings from XML files
            //get settings for each section from the setting file in the config section
            
            List<MediaPlayerSetting> settings = MediaPlayerSettings.getSettingsFromFile(this.ConfigRootLocation);

            //pluginSettings assignements
            pluginSettings.settingsList = settings;
            pluginSettings.pluginName = "ManualNowPlaying";
            pluginSettings.fileLocation = ConfigRootLocation;
            pluginSettings.plugin = this;

            //strongly typed settings
            foreach (MediaPlayerSetting setting in settings)
            {
                switch (setting.settingName)
                {

                    case "active":
                        // Compared case-insensitively; any text other than "true" makes the plugin
                        // inactive.
                        this.active = (setting.settingData.ToLower() == "true") ? true : false;
                        break;


                    case "priority":
                        try
                        {
                            this.priority = Convert.ToInt32(setting.settingData);
                        }
                        catch
                        {
                            this.priority = 10;
                        }
                        break;
                    
                    default:
                        break;
                }
            }
        }

        public bool isActive()
        {
            return this.active;
        }

        public MediaPlayerSettings getSettings()
        {
            return pluginSettings;
        }

        /// <summary>
        /// Built from the current id and length on each call, so before any start the id is null
        /// and the length is 0.
        /// </summary>
        public MoviePosterCommon.PosterDisplayObject getNowPlaying()
        {
            MoviePosterCommon.PosterDisplayObject obj = new MoviePosterCommon.PosterDisplayObject();
 
            obj = pdoBuilder.BuildPdo(imdbid, durationSecs);
            
            return obj;
        }

        /// <summary>
        /// Scales the image to fit inside Width×Height while keeping its aspect ratio, centres it
        /// and fills the rest with black. For a 1000×500 image into 400×400, the scale is 0.4 and
        /// the 400×200 picture is drawn at y=100. The caller owns the returned bitmap, and the
        /// source image is not disposed.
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
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                // Convert.ToInt16 rounds the half-margin instead of truncating it.
                destX = System.Convert.ToInt16((Width -
                              (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height -
                              (sourceHeight * nPercent)) / 2);
            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The 24-bit format has no alpha channel, so the margins are solid black from the
            // Clear call.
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

            grPhoto.Dispose();
            return bmPhoto;
        }

        /// <summary>
        /// Downloads the image when the location string is longer than five characters and scales
        /// it with FixedSize. A WebException returns null, while other exceptions propagate to the
        /// caller.
        /// </summary>
        private Image imageHelper(string imageLocation, int scaleWidth, int scaleHeight)
        {
            Image img = null;

            if(imageLocation.ToUpper().Length > 5)
            {
                WebRequest imgWebReq = System.Net.WebRequest.Create(imageLocation);
                try
                {
                    System.Net.WebResponse imgWebResp = imgWebReq.GetResponse();
                    Stream imageStream = imgWebResp.GetResponseStream();

                    if (imageStream != null)
                    {
                        img = new System.Drawing.Bitmap(imageStream);
                        imageStream.Close();
                        imageStream.Dispose();
                    }
                }
                catch (WebException)
                {
                    return null;
                }
            }

            img = FixedSize(img, scaleWidth, scaleHeight);
            
            return img;
        }

        /// <summary>
        /// Uses the same rule as getPlaybackStatus: playing while any seconds remain.
        /// </summary>
        public bool isMediaPlaying()
        {
            bool isActive = false;

            try
            {
                
                if (this.secsRemaining > 0)
                {
                    isActive = true;
                }
                
                
            }
            catch
            {

            }
            return isActive;
        }

        /// <summary>
        /// Always returns artwork whose three images are null.
        /// </summary>
        public MediaArtwork getNowPlayingArtwork()
        {
            MediaArtwork mediaArtwork = new MediaArtwork();

            try
            {
                mediaArtwork.fanartImage = null;

                mediaArtwork.logoImage = null;

                mediaArtwork.posterImage = null;
            }
            catch
            {
            }

            return mediaArtwork;
        }

        public List<MoviePosterCommon.posterListObject> getPosterLibrary()
        {
            //posters are probably too large to share, so they will not be maintained in the "pluginPosters" store.
            return new List<MoviePosterCommon.posterListObject>();
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool getlistfromlibrary()
        {
            return false;
        }

        /// <summary>
        /// Ignores the given settings, raises the test status event with a fixed success message
        /// and always reports success.
        /// </summary>
        public MediaPlayerInterface.PluginTestResult testConnection(MediaPlayerInterface.MediaPlayerSettings settings)
        {
            MediaPlayerInterface.connectionStatusEventArgs e = new MediaPlayerInterface.connectionStatusEventArgs();

            e.isConnected = true;
            e.connectedHostProperties = "Connection to Manual Now Playing events is successful.";
            OnTestMediaPlayerConnectionStatusChanged(e);

            return new MediaPlayerInterface.PluginTestResult(true, "Connection is succesful.");
        }

        public int getPriority()
        {
            return priority;
        }

    }

}
