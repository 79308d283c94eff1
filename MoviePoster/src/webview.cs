/*
 * Drives a browser-rendered poster display by turning each display request into a function-call
 * string, such as UpdatePoster(json) or SetDim(40), and appending it to a shared command queue.
 * Poster, showtime, time and connection data are serialized with Json.NET before being wrapped,
 * while plain text arguments are inserted as given. Whoever calls getCurrentCommandList drains the
 * queue, so commands pile up between calls, and InvokeDisplayUpdate caps the backlog at 100. The
 * constructor subscribes to the controller's poster-download and connection events and queues the
 * theater home poster. Many window-related setters only store values that getCurrentDisplayConfig
 * reports back, and several interface methods have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using PosterUtilities;
using System.Drawing;
using ShowtimeBox;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Net;
using Newtonsoft.Json;
using MoviePosterCommon;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;

namespace MoviePoster
{
    class WebView : IMoviePosterView, IMoviePosterWebView
    {
        public int displayid { get; set; }
        public int monitorid { get; set; }
        /// <summary>
        /// Cast device name. getCurrentDisplayConfig reports it, and show() passes it to startCast
        /// when autostartcast is set.
        /// </summary>
        public string casttargetname = "";

        private bool onlyshowonmonitor { get; set; }
        private double xpos { get; set; }
        private double ypos { get; set; }
        private double height { get; set; }
        private double width { get; set; }
        private int rotation { get; set; }
        private bool startMaximized { get; set; }
        private int audioDevice { get; set; }

        /// <summary>
        /// Pending command strings for the page, oldest first. Every access in this class locks on
        /// the list itself, so event handlers, poster updates and the reader share it.
        /// </summary>
        private List<string> comandList = new List<string>();
        public PosterController controller;
        private static int headertimeoutms = 10000;
        private bool allowmousehide = true;
        private System.Timers.Timer headerTimer = new System.Timers.Timer(headertimeoutms);

        public bool ShowTrilersOnThisDisplay = true;
        public bool ShowTriviaOnThisDisplay = true;
        public bool ShowShowtimesOnThisDisplay = true;
        public bool ShowMotionPostersOnThisDisplay = true;
        public MoviePosterCommon.PosterDisplayObject currentPoster;
        public string registrationtext = "";
        /// <summary>
        /// Reported by getCurrentDisplayConfig. It starts as web portrait and changes only through
        /// setLayout.
        /// </summary>
        private displayLayout layout = displayLayout.webportrait;
        BitmapImage currentThumbnail = new System.Windows.Media.Imaging.BitmapImage();
        BitmapImage oldThumbnail = new System.Windows.Media.Imaging.BitmapImage();
        List<BitmapImage> imageList = new List<BitmapImage>();
        BitmapImage currentHeader = new System.Windows.Media.Imaging.BitmapImage();
        BitmapImage oldHeader = new System.Windows.Media.Imaging.BitmapImage();
        public bool autostartcast;
        BitmapImage theaterHeader = new System.Windows.Media.Imaging.BitmapImage();
        public string themeName = "Default";
        public visualOptions visualOptions = new visualOptions();
        private PosterDisplayHeader headerStatus = PosterDisplayHeader.Coming_Soon;
        private System.Threading.Thread updateUIThread;
        private string friendlyname = "";
        public displayFunction function;
        private string previewUrl;
        private string motionPosterPath;
        private bool mplayerInitialized = false;
        private bool theaterHeaderOn = false;
        private bool isUpdated = false;
        /// <summary>
        /// Number of showtimes in the last list given to displayShowTimes. It decides whether that
        /// list is sent doubled.
        /// </summary>
        private int ShowtimeCount = 0;
        private int imageIndex = 0;
        /// <summary>
        /// Set once InvokeDisplayUpdate has sent a non-zero SetDim for a Now Playing poster. This
        /// makes the dim go out once on entry and SetDim(0) go out once on leaving.
        /// </summary>
        private bool dimmed = false;
        private string currentlyPlayingFile;
        /// <summary>
        /// Resets settings before the controller is stored. updateRegistrationStatus("") queues a
        /// command here, but showTheaterInfo clears the queue a few lines later, so the first
        /// command the page can receive is the theater poster.
        /// </summary>
        public WebView(PosterController con)
        {
            comandList = new List<string>();
            ShowtimeCount = 0;
            rotation = 0;
            startMaximized = true;
            ShowTrilersOnThisDisplay = true;
            onlyshowonmonitor = true;
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;
            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;

            PosterController.LogWriter.WriteLine("Init Web Portrait Layout");
            isUpdated = false;
            updateRegistrationStatus("");
            theaterHeaderOn = false;
            // Loads the header for the initial Default theme. setThemeName reloads it when the
            // theme changes.
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.Theater, themeName, "");
            controller = con;

            // Each handler only queues a command. Queueing locks the list, so handlers raised on
            // other threads share it safely with poster updates.
            controller.gettingNewPosters += controller_gettingNewPosters;
            controller.newPostersReady += controller_newPostersReady;
            controller.xbmcConnectionStatusChanged += controller_xbmcConnectionStatusChanged;

            showTheaterInfo();
            isUpdated = true;
            PosterController.LogWriter.WriteLine("WebView ready");
        }

        private void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            // Expects the controller to raise this event with connectionStatusEventArgs. The whole
            // args object is serialized to JSON for the page.
            updateConnectionStatus((MediaPlayerInterface.connectionStatusEventArgs)e);
        }

        void updateConnectionStatus(MediaPlayerInterface.connectionStatusEventArgs e)
        {
            string json = JsonConvert.SerializeObject(e);
            queueCommand("UpdateConnectionStatusJSON(" + json + " )");
        }

        /// <summary>
        /// newPostersReady turns the page's download indicator off, and gettingNewPosters below
        /// turns it on.
        /// </summary>
        void controller_newPostersReady(object sender, EventArgs e)
        {
            updateDownloadStatus(false);
        }

        void controller_gettingNewPosters(object sender, EventArgs e)
        {
            updateDownloadStatus(true);
        }

        /// <summary>
        /// Always reports true. Updates here only queue commands, so there is nothing to wait for.
        /// </summary>
        public bool isUpdateComplete()
        {
            return true;
        }

        public void updatePlayerStatus()
        {

        }

        /// <summary>
        /// Replaces everything queued with the theater home poster. Pending commands are dropped
        /// first, so a poster queued earlier cannot show up after this one.
        /// </summary>
        public void showTheaterInfo()
        {
            PosterDisplayObject poster = new PosterDisplayObject();
            poster.header = PosterDisplayHeader.Theater;
            poster.tagline = Properties.Settings.Default.TheaterInfoTagline;
            // The lock covers only the if statement that follows. It is the same lock that
            // queueCommand and getCurrentCommandList take.
            lock (comandList)
            if (comandList.Count > 0)
            {
                comandList.Clear();
            }

            currentPoster = poster;

            PosterJSON p = new PosterJSON(poster, true);
            
            // Poster and background both point at the logo path. That path is an empty string if
            // getTheaterLogoLocation caught an exception.
            p.poster = getTheaterLogoLocation();
            p.background = getTheaterLogoLocation();

            string json = JsonConvert.SerializeObject(p);

            queueCommand("UpdatePoster(" + json + ")");
        }

        /// <summary>
        /// Returns a path relative to the web root. With no usable user file (null, empty, shorter
        /// than 5 characters, or missing on disk), it returns the theme's Home.jpg. Otherwise the
        /// file is copied into locations.weblocation under a hash-based name and the matching
        /// /temp/ path is returned. Any exception is logged and yields an empty string.
        /// </summary>
        public string getTheaterLogoLocation()
        {
            string path = "";
            try
            {
                if (String.IsNullOrEmpty(Properties.Settings.Default.userPosterFile) || Properties.Settings.Default.userPosterFile.Length < 5 || !File.Exists(Properties.Settings.Default.userPosterFile))
                {
                    path = "theme/Theater/Home.jpg";
                }
                else
                {
                    string hash = nfo_tools.CalculateMD5Hash(Properties.Settings.Default.userPosterFile);
                    path = @"/temp/" + hash + "." + Path.GetExtension(Properties.Settings.Default.userPosterFile);
                    string dest = Path.Combine(locations.weblocation, hash + "." + Path.GetExtension(Properties.Settings.Default.userPosterFile));
                    // Copies only when no file of that name exists yet, so repeated calls with the
                    // same setting reuse the first copy.
                    if (!File.Exists(dest))
                    {
                        File.Copy(Properties.Settings.Default.userPosterFile, dest);
                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting Theater Logo image location: " + ex.Message);
            }
            return path;
        }

        /// <summary>
        /// Queues trailer commands only while trailers are enabled for this display. showTrailer
        /// inserts the URL text without quoting.
        /// </summary>
        public void showTrailerForCurrent()
        {
            if (ShowTrilersOnThisDisplay)
            {
                queueCommand("ShowTrailerForCurrent()");
            }
        }

        public void showTrailer(string trailerUrl)
        {
            if (ShowTrilersOnThisDisplay)
            {
                queueCommand("ShowTrailer(" + trailerUrl + ")");
            }
        }

        public void pausePosters()
        {

        }

        public void unPausePosters()
        {

        }

        /// <summary>
        /// bool.ToString gives True or False, so the page receives, for example,
        /// updateLoadingStatus(True).
        /// </summary>
        public void updateLoadingStatus(bool isLoading)
        {
            queueCommand("updateLoadingStatus(" + isLoading.ToString() + ")");
        }

        public void updateDownloadStatus(bool isLoading)
        {
            queueCommand("updateDownloadStatus(" + isLoading.ToString() + ")");
        }

        /// <summary>
        /// Keeps the text in registrationtext as well as queuing it. The text goes in without
        /// quoting or JSON encoding.
        /// </summary>
        public void updateRegistrationStatus(string RegistrationText)
        {
            registrationtext = RegistrationText;
            queueCommand("UpdateRegistrationStatus(" + RegistrationText + ")");
        }

        public void updateStatusMessage(string MessageText)
        {
            queueCommand("UpdateStatusMessage(" + MessageText + ")");
        }

        public void updateTimeDelegate(double progress, string startTime, string finishTime, bool show)
        {
            TimeJSON time = new TimeJSON(progress, startTime, finishTime, show);
            string json = JsonConvert.SerializeObject(time);
            queueCommand("UpdateTime(" + json + ")"); ;
        }

        /// <summary>
        /// Queues a full poster change and ignores the name argument. Each call queues
        /// clearShowTimes, SetRotation and UpdatePoster in that order, then possibly
        /// ShowMotionPoster and a SetDim. Showtimes from the previous poster are cleared before the
        /// new one is drawn.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject poster, string name)
        {
            try
            {
                currentPoster = poster;
                PosterJSON p = new PosterJSON(poster, true);
                // Treats a logo string of 0 to 3 characters as no logo and uses the poster image
                // in its place. A null logo is left as PosterJSON set it.
                if (poster.logo != null && poster.logo.Length < 4)
                    p.logo = p.poster;

                // A motion poster needs this display's flag, the poster's own flag and a path
                // longer than 3 characters. When all hold, the still images become transparent.png
                // so the video can show through. The same test below queues ShowMotionPoster with
                // this JSON.
                if (this.ShowMotionPostersOnThisDisplay && p.ShowMotionPoster && p.motionPosterPath != null && p.motionPosterPath.Length > 3)
                {
                    p.poster = "transparent.png";
                    p.background = "transparent.png";
                }

                string json = JsonConvert.SerializeObject(p);
                clearShowTimes();
                queueCommand("SetRotation(" + rotation + ")");
                queueCommand("UpdatePoster(" + json + ")");
                if (this.ShowMotionPostersOnThisDisplay && p.ShowMotionPoster && p.motionPosterPath != null && p.motionPosterPath.Length > 3)
                {
                    queueCommand("ShowMotionPoster(" + json + ")");
                }
                // Dims only Now Playing posters, and only when the dimForNowPlaying setting is on.
                // For example, the sequence Now Playing, Now Playing, Coming Soon queues
                // SetDim(fadePercent), then nothing, then SetDim(0).
                if(poster.header == PosterDisplayHeader.Now_Playing && Properties.Settings.Default.dimForNowPlaying)
                {
                    if (!this.dimmed)
                    {
                        this.dimmed = true;
                        queueCommand(@"SetDim(" + Properties.Settings.Default.fadePercent + ")");
                    }
                }else if (dimmed)
                {
                    queueCommand(@"SetDim(0)");
                    dimmed = false;
                }

                // Caps the backlog at 100 by dropping the oldest commands. With 130 queued,
                // RemoveRange(0, 30) keeps the newest 100. This runs after queueing, so this
                // poster's own commands are among those kept.
                try
                {
                    int maxcount = 100;
                    lock (comandList)
                    {
                        int extra = comandList.Count - maxcount;
                        if (extra > 0)
                        {
                            comandList.RemoveRange(0, extra);
                        }
                    }
                }
                catch
                {

                }

            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error in Invoke Web Display Update: " + ex.Message);
            }
        }

        public void setVolume(int vol)
        {

        }

        public void setMute(bool muted)
        {

        }
        public void setThemeName(string themeName)
        {
            this.themeName = themeName;
            // Reloads the theater header so it matches the new theme.
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.Theater, themeName, "");
        }

        public void setVisualOptions(visualOptions visual)
        {
            this.visualOptions = visual;
        }

        public void minimize()
        {

        }

        public string current()
        {
            return "";
        }

        public void showUpdateMessage(Registration.UpdateInfo info)
        {
            queueCommand("ShowUpdateMessage(" + info.Version + " " + info.releaseNotes + ")"); ;
        }

        public void showRegistrationWindow()
        {

        }

        public void showSettingsWindow()
        {

        }

        public void showMessageBox(string message)
        {
            queueCommand("ShowMessageBox(" + message + ")");
        }

        /// <summary>
        /// Builds and serializes a ShowTimeJSON for one showtime. Nothing is queued from this
        /// method.
        /// </summary>
        public void addShowtime(ShowTimeObject showtime)
        {
            ShowTimeJSON showtimeJSON = new ShowTimeJSON(showtime);
            string json = JsonConvert.SerializeObject(showtimeJSON);
        }

        public void clearShowTimes()
        {
            queueCommand("clearShowTimes()"); ;
        }

        /// <summary>
        /// Sends all showtimes in one displayShowTimes command. With more than three, the whole
        /// list is appended a second time, so showtimes A B C D go out as A B C D A B C D. Three or
        /// fewer go out once, and an empty input sends an empty list.
        /// </summary>
        public void displayShowTimes(List<ShowTimeObject> showtimelist)
        {
            List<ShowTimeJSON> list = new List<ShowTimeJSON>();
            ShowtimeCount = 0;
            foreach (ShowTimeObject showtime in showtimelist)
            {
                addShowtime(showtime);
                list.Add(new ShowTimeJSON(showtime));
                ShowtimeCount++;
            }
            if (ShowtimeCount > 3)
            {
                foreach (ShowTimeObject showtime in showtimelist)
                {
                    ShowTimeJSON showtimeJSON = new ShowTimeJSON(showtime);
                    list.Add(showtimeJSON);
                    addShowtime(showtime);
                }

            }
            ShowTimeListJSON showTimeList = new ShowTimeListJSON(list);
            string json = JsonConvert.SerializeObject(showTimeList);
            queueCommand("displayShowTimes(" + json + ")"); ;
        }

        /// <summary>
        /// Returns the stored value, which is always the argument passed in.
        /// </summary>
        public bool showTrailersOnThisDisplay(bool show)
        {
            this.ShowTrilersOnThisDisplay = show;
            return ShowTrilersOnThisDisplay;
        }

        public bool showMotionPostersOnThisDisplay(bool show)
        {
            this.ShowMotionPostersOnThisDisplay = show;
            return show;
        }

        /// <summary>
        /// Queues Show() first. A cast starts only if setAutoStartCast(true) was called, using the
        /// name from setCastTarget.
        /// </summary>
        public void show()
        {
            queueCommand("Show()");
            if (autostartcast)
                startCast(casttargetname);

        }

        public void setxpos(double xpos)
        {
            this.xpos = xpos;
        }

        public void setypos(double ypos)
        {
            this.ypos = ypos;
        }

        public void setWidth(double width)
        {
            this.width = width;
        }

        public void setHeight(double height)
        {
            this.height = height;
        }

        public void setDisplayID(int displayid, string friendlyname)
        {
            this.friendlyname = friendlyname;
            this.displayid = displayid;
        }
        public void setMonitorID(int monitorid)
        {
            this.monitorid = monitorid;
        }

        public void setOnlyShowOnMonitor(bool onlyShowOnMonitor)
        {
            onlyshowonmonitor = onlyShowOnMonitor;
        }

        public void setStartmaximized(bool startmaximized)
        {
            startMaximized = startmaximized;
        }

        /// <summary>
        /// Stores the rotation so each later InvokeDisplayUpdate repeats it. It is also queued now
        /// so the page rotates without waiting for the next poster.
        /// </summary>
        public void setRotation(int rotation)
        {
            this.rotation = rotation;
            queueCommand("SetRotation(" + rotation + ")");
        }
        public void setAudioDevice(int audiodevice)
        {
            audioDevice = audiodevice;
        }

        /// <summary>
        /// Draws the display id as 500 pt white Tahoma text on a blank 600x850 bitmap. It sends the
        /// result through InvokeDisplayUpdate as a Theater poster whose tagline shows the id and
        /// friendly name. This lets a viewer match this page to its settings.
        /// </summary>
        public void identifyDisplay()
        {
            // Dispatcher.CurrentDispatcher is the dispatcher of the calling thread, created if
            // that thread has none. Errors inside are written to the console, not the log.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                try
                {
                    Bitmap bitmap = new Bitmap(600, 850);
                    RectangleF rectf = new RectangleF(0, 0, 600, 850);

                    Graphics g = Graphics.FromImage(bitmap);

                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    g.DrawString(displayid.ToString(), new Font("Tahoma", 500), Brushes.White, rectf);
                    g.Flush();
                    g.Dispose();
                    PosterDisplayObject poster = new PosterDisplayObject();
                    poster.title = "DisplayID-" + displayid;
                    poster.thumbnail = "";
                    poster.header = PosterDisplayHeader.Theater;
                    poster.imdbid = "0";
                    poster.tagline = "ID:" + displayid + " | " + friendlyname;
                    poster.poster = ImageGetter.GetBitmapFromImage(bitmap);
                    // Uses the same image as fanart, so the background matches the poster.
                    poster.fanartImage = poster.poster;
                    InvokeDisplayUpdate(poster, "identify display thread");

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }));

        }

        public void enableHideMouse(bool allowhide)
        {

        }

        public void showOnMonitor(int showOnMonitor)
        {

        }
        public void showWebPage(string url)
        {
            queueCommand("ShowWebPage(" + url + ")");
        }

        /// <summary>
        /// Reports width and height as a fixed 1080 by 1920 and the position as 0,0, whatever
        /// setWidth, setHeight, setxpos and setypos stored. The other values come from this
        /// instance's settings.
        /// </summary>
        public displayConfig getCurrentDisplayConfig()
        {
            displayConfig config = new displayConfig();
            config.layout = this.layout;
            config.audiodevice = audioDevice;
            config.height = 1920;
            config.width = 1080;
            config.xpos = 0;
            config.ypos = 0;
            config.rotation = rotation;
            config.startmaximized = startMaximized;
            config.showtrailers = ShowTrilersOnThisDisplay;
            config.showmotionposters = ShowMotionPostersOnThisDisplay;
            config.monitorid = this.monitorid;
            config.displayid = this.displayid;
            config.onlyShowOnMonitor = onlyshowonmonitor;
            config.layout = this.layout;

            config.showtrivia = this.ShowTriviaOnThisDisplay;
            config.showshowtimes = this.ShowShowtimesOnThisDisplay;
            config.function = this.function;

            config.castdevicename = this.casttargetname;
            config.autostartcast = this.autostartcast;

            config.visualoptions = this.visualOptions;
            return config;
        }

        public PosterDisplayObject getCurrentPoster()
        {
            return currentPoster;
        }

        public string getURL()
        {
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());

            string ipaddress = Dns.GetHostName();
            if (addresses.Count() > 0)
            {
                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipaddress = address.ToString();
                    }
                }
            }
            return "http://" + ipaddress + ":" + Properties.Settings.Default.remotePort + "/webview.html?displayid(" + displayid + ")";
        }
        /// <summary>
        /// Commands are queued under the list's lock, as getCurrentCommandList takes them.
        /// </summary>
        private void queueCommand(string command)
        {
            lock (comandList) comandList.Add(command);
        }
        /// <summary>
        /// The caller gets a copy, and the shared list is then emptied, so each command is handed
        /// out once. The copy and the clear happen under one lock, so no queued command is lost.
        /// </summary>
        public List<string> getCurrentCommandList()
        {
            List<string> currentCommands;
            lock (comandList)
            {
                currentCommands = new List<string>(comandList);
                try
                {
                    comandList.Clear();
                }
                catch (Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Failed to clear webview command list: " + ex.Message);
                    comandList.Clear();
                }
            }
            return currentCommands;
        }

        public void setLayout(displayLayout layout)
        {
            this.layout = layout;
        }

        public bool showTriviaOnThisDisplay(bool show)
        {
            this.ShowTriviaOnThisDisplay = show;
            return this.ShowTriviaOnThisDisplay;
        }

        public bool showShowtimesOnThisDisplay(bool show)
        {
            this.ShowShowtimesOnThisDisplay = show;
            return this.ShowShowtimesOnThisDisplay;
        }

        public void setDisplayFunction(displayFunction function)
        {
            this.function = function;
        }

        public void showStatusMessage(string message)
        {
            updateStatusMessage(message);
        }

        public async void stopCast()
        {
         
        }

        public async void startCast(string castdevicename)
        {
           
        }

        public void setAutoStartCast(bool autostart)
        {
            autostartcast = autostart;
        }

        public void setCastTarget(string castTarget)
        {
            casttargetname = castTarget;
        }

        /// <summary>
        /// Ignores dimDuration. This does not change the dimmed flag, so InvokeDisplayUpdate's own
        /// dim tracking does not know about it.
        /// </summary>
        public void setDisplayDim(decimal dimPercentage, int? dimDuration)
        {
            queueCommand(@"SetDim(" + dimPercentage + @")");
        }
    }

}
