/*
 * Runs the poster display service. The constructor sets things up in this order: logging, render
 * sizes, the USB HID device, storage locations, transition effects, the tray menu, the configured
 * display views, media-player plugins and IR command mappings. Views are kept in DisplayGroups by
 * group ID. Plugin playback events switch the displays between now-playing mode and the rotating
 * home screen by stopping and restarting runTimer and the time-update thread. Incoming USB reports
 * are decoded on background tasks, and IR codes found in them run the irCommands handlers that
 * mapIrCommands binds by name.
 */
using Log;
using MediaPlayerInterface;
using MediaPlayerInterface.MediaPlayerInterface;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using MoviePosterCommon;
using Newtonsoft.Json;
using PosterUtilities;
using Registration;
using ShowtimeBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using TransitionEffects;
using UsbHid.USB.Classes.Messaging;
using WatTmdb.V3;

namespace MoviePoster
{
    public partial class PosterController
    {
        //Imports for disabling crappy windows 10 hibernate screen
        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        public static extern uint SetThreadExecutionState([In] uint esFlags);
        /// <summary>
        /// Command byte values for the USB HID device. processUSBData reads a report's command from
        /// byte 1 and handles only GET_SWVER, GET_DEVICE and REC_IRCODEVALUE. sendUSBCommand
        /// accepts any byte as its command.
        /// </summary>
        private const byte REBOOT_CMD = 0xAA;
        /// <summary>
        /// Filled in by the constructor from the embedded BuildDate resource, with underscores
        /// turned into spaces and CRLF removed.
        /// </summary>
        public static string versionsuffix;
        private const byte RESETTODEFAULTS = 0xD1;
        private const byte POWER_ON_CMD = 0xD2;
        private const byte POWER_OFF_CMD = 0xD3;
        private const byte SET_TIMEOUT_CMD = 0xB0;
        private const byte SET_PCTIMEOUT_CMD = 0xB1;
        private const byte SET_PCOFFDELAY = 0xB2;
        private const byte SET_PCONDELAY = 0xB3;
        private const byte SET_TVOFFDELAY = 0xB4;
        private const byte SET_TVONDELAY = 0xB5;
        private const byte SET_MODE = 0xB6;
        private const byte SET_RAWCODE = 0xB7;
        private const byte SET_CODETYPE = 0xB8;
        private const byte SET_CODELEN = 0xB9;
        private const byte SET_CODEVALUE = 0xBA;
        private const byte SET_RELAY1_MODE = 0xBE;
        private const byte SET_RELAY2_MODE = 0xBF;
        private const byte ACTIVATE_REALAY1 = 0xBE;
        private const byte ACTIVATE_REALAY2 = 0xBF;
        private const byte GET_STATUS = 0xF0;
        //Send IR Commands
        private const byte TURNTVOFF = 0xF1;
        private const byte TURNTVON = 0xF2;
        private const byte TURNPCOFF = 0xF3;
        private const byte TURNPCON = 0xF4;
        private const byte SENDING_IR = 0xF5;
        private const byte REC_IRCODEVALUE = 0xF6;
        //Get Values
        private const byte GET_SWVER = 0xF8;
        private const byte GET_DEVICE = 0xF9;
        private const byte GET_RAWSCODE = 0xE0;
        private const byte GET_RAWCODE = 0xE1;
        private const byte GET_CODETYPE = 0xE2;
        private const byte GET_CODELEN = 0xE3;
        private const byte GET_CODEVALUE = 0xE4;
        private const byte GET_MODE = 0xE5;
        private const byte TEST_POWER1 = 0xE6;
        private const byte TEST_POWER2 = 0xE7;
        private const byte MOTION_DETECT = 0xBB;
        private const byte EXTMOTION_DETECT = 0xBC;
        private const byte IRLEARNED = 0xBD;
        private const byte GET_TIME = 0xE8;
        private const byte SET_TIME = 0xE9;
        private const byte GET_ALARMS = 0xEA;
        private const byte SET_ALARMS = 0xFA;
        private const byte GET_SETTINGS = 0xFB;
        private const byte SET_SETTINGS = 0xFC;
        private const byte GET_TVPOWERVAL = 0xEC;
        private const byte GET_PCPOWERVAL = 0xED;
        /// <summary>
        /// Tray icon holding the context menu. It is hidden and disposed both on dispatcher
        /// shutdown and in restartApp.
        /// </summary>
        private NotifyIcon ni;
        private Queue<PosterDisplayObject> downloadQueue;
        private Tmdb tmdb;
        private string currentPosterImdb;
        private customList blackListedMovies;
        private System.Timers.Timer playerTimeTimer;
        /// <summary>
        /// Stopped when a plugin reports playback. It is restarted when playback stops, when the
        /// plugin display update returns false, or when either handler fails.
        /// </summary>
        private System.Timers.Timer runTimer;
        private PosterDisplayHeader posterStatus;
        /// <summary>
        /// Aborted when playback stops or a plugin update fails. If it is null, the Abort call
        /// throws and the surrounding empty catch absorbs it.
        /// </summary>
        private Thread updateTimeThread;
        private Thread downloadThread;
        private Thread webserverThread;
        private Thread autoPlayTrailerThread;
        public static int mplayertimeout;

        /// <summary>
        /// Render sizes shared as statics. In the constructor's 4k branch they end as a 3840 poster
        /// height, 2160 poster width and 3840x2160 fanart. Otherwise only posterHeight is set
        /// there, to 1920.
        /// </summary>
        public static int posterHeight;
        public static int posterWidth;
        public static int posterScaleMultiplier;
        public static int posterStretchMultiplier;
        public static int fanartHeight;
        public static int fanartWidth;
        private bool newPosterListDownloaded;
        private bool cachedListDownloading;
        public static string mPlayerLocation;
        public static string mPlayer2Location;
        private static bool logtofile = true;
        private static bool logtoconsole = true;
        private string previewUrl;
        public static LogWriter LogWriter;
        public Stack<posterListObject> cachedMovies;
        private int movieindex;
        private Thread createMovieListThread;
        private Thread createMovieCacheThread;
        /// <summary>
        /// Constructed with a size of 15.
        /// </summary>
        public FixedSizedQueue<statusMessage> statusMessages = new FixedSizedQueue<statusMessage>(15);
        public PosterDisplayObject display = new PosterDisplayObject();
        private static int minMovieCount;
        /// <summary>
        /// Static, so every instance and static member shares one USB device. It is created and
        /// connected in the constructor.
        /// </summary>
        public static UsbHid.UsbHidDevice Device;
        public string usbDeviceName = "";
        public string usbFirmwareversion = "";
        /// <summary>
        /// Set from the result of Device.Connect at startup and cleared by Device_OnDisConnected.
        /// Device_OnConnected leaves it unchanged.
        /// </summary>
        public bool usbConnected;
        private HttpParser http;
        private playerProgress currentPlayerProgress;
        private List<customList> customs;
        private Thread cacheOnlinePostersPostersThread;
        private TriviaList trivia;
        private List<scheduleConfig> contentSchedules = new List<scheduleConfig>();
        private Stack<string> notViewedUserPosters;
        private Stack<string> viewedUserPosters;
        private List<showtimeinstance> showTimeinstanceList;
        /// <summary>
        /// System.Timers intervals are in milliseconds, so these fire every 5 s, 10 s and 5 s once
        /// started. Nothing here starts them.
        /// </summary>
        private System.Timers.Timer usbrefresh = new System.Timers.Timer(5000);
        private System.Timers.Timer webserverwatchdog = new System.Timers.Timer(10000);
        private System.Timers.Timer clocktimer = new System.Timers.Timer(5000);
        public Stack<posterListObject> ViewedPosters = new Stack<posterListObject>();
        public Stack<posterListObject> NotViewedPosters = new Stack<posterListObject>();
        /// <summary>
        /// Gates IR handling in processUSBData. While false, received IR codes are ignored and not
        /// logged.
        /// </summary>
        private bool processIR = true;
        private List<ShowTimeObject> showTimeObjectList;
        private List<irCommand> irCommands;
        /// <summary>
        /// Counters of posters shown since each kind of interstitial content. The constructor
        /// zeroes three of them, and postersSinceTrailer starts at the int default of 0.
        /// </summary>
        private int postersSinceTrailer;
        private int postersSinceTrivia;
        private int postersSinceUserPoster;
        private int postersSinceShowtimes;
        private int downloadsInProgress;
        private scheduleConfig scheduledContent;
        private bool useSchedule;
        private string currentlyplaying = "";
        private int volume;
        private bool mute;
        public bool isrunning;
        /// <summary>
        /// Static arrays of transition groups. The constructor walks them to fill Transitions.list
        /// and Transitions.active.
        /// </summary>
        private static TransitionEffect[][] transitionEffects;
        private static TransitionEffect[][] transitionEffectsSingle;
        public ProductLicense license;
        private ThreadStart webserv;
        private bool webserverstarted;
        private bool purgeinprogress;
        private bool refreshinprogress;
        private Image fanart;
        private Image poster;
        private Bitmap gradient;
        private Image logo;
        private Sources posterSources;
        private int viewcount;
        private int displaygroupindex;

        /// <summary>
        /// The order of steps matters. Locations are set before any path is read, and displays are
        /// initialized before the home screen is shown. Plugins are imported after the views exist,
        /// so their events have views to update. IR commands are loaded before they are mapped.
        /// </summary>
        public PosterController()
        {
            // Created before anything else so every later step can log. Its file location is only
            // set once the locations have been computed.
            LogWriter = new LogWriter(logtoconsole, logtofile);
            string builddate = MoviePoster.Properties.Resources.BuildDate.Replace("_", " ").Replace("\r\n", "");
            versionsuffix = "Preview 1 (" + builddate + ")";

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Default portrait height. In the 4k branch posterHeight ends at 3840, because the
            // second assignment wins.
            posterHeight = 1920;
            if (MoviePoster.Properties.Settings.Default.renderat4k == true)
            {
                posterHeight = 3240;
                posterHeight = 3840;
                posterWidth = 2160;
                fanartHeight = 2160;
                fanartWidth = 3840;
            }

            // The device is identified by the two IDs passed here. Handlers are attached before
            // Connect so a connection event raised during Connect is not missed.
            Device = new UsbHid.UsbHidDevice(0x16C0, 0x0486);
            //subscribe to events
            Device.OnConnected += Device_OnConnected;
            Device.OnDisConnected += Device_OnDisConnected;
            Device.DataReceived += Device_DataReceived;

            // Connect's result becomes the initial usbConnected value. If no device is present
            // startup continues, and the disconnect handler clears the fields later.
            usbConnected = Device.Connect();

            // Resets the display idle timer once for this thread, so Windows does not blank the
            // screen at startup.
            disableScreenSaver();

            // The location setters fill static paths on locations. mPlayerLocation below reads
            // defaultYtdlPath, so setYtdlLocations must run first.
            locations.setCacheLocations();
            locations.setSystemLocations();
            locations.setYtdlLocations();
            mPlayerLocation = locations.defaultYtdlPath + "\\";

            locations.setThemeLocation();
            locations.setWebTempLocations();
            locations.setPluginSettingLocations();
            locations.setUserPosterBannerLocations();
            locations.setNetworkSourceListLocations();

            // Log output goes to the console only until this point. After it, lines are also
            // written under locations.logLocation.
            LogWriter.setfileLocation(locations.logLocation);

            LogWriter.WriteLine("Starting MoviePoster Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " ...........");
            DisplayGroups = new List<displayGroup>();

            // Needs a running WPF Application. Constructing the controller outside one fails here,
            // because Application.Current is null.
            System.Windows.Application.Current.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            // Creates the system, cache and theme folder structures under their computed locations
            // before views or plugins use them.
            createMyDocsSystem(locations.systemLocation);
            createMyDocsCache(locations.cacheRootLocation);
            createMyDocsThemes(locations.themeLocation);

            // Transitions.list gets each effect once, since Contains is checked before Add. An
            // effect becomes active when its Name is found in the saved Transistions setting. Any
            // exception while walking the arrays is swallowed, leaving whatever was added so far.
            try
            {
                for (int i = 0; i < transitionEffects.Length; i++)
                {
                    for (int j = 0; j < transitionEffects[i].Length; j++)
                    {
                        if (!Transitions.list.Contains(transitionEffects[i][j])) Transitions.list.Add(transitionEffects[i][j]);
                        if (MoviePoster.Properties.Settings.Default.Transistions.Contains(transitionEffects[i][j].Name))
                        {
                            Transitions.active.Add(transitionEffects[i][j]);
                        }
                    }
                }
            }
            catch { }

            LogWriter.WriteLine("Building context menu...");
            // Builds the tray menu. Each item routes to a handler on this controller: web remote,
            // show displays, identify, save positions, settings and quit.
            ni = new System.Windows.Forms.NotifyIcon();
            ni.Icon = MoviePoster.Properties.Resources.Movies_Drive;
            ni.ContextMenu = new System.Windows.Forms.ContextMenu();
            ni.ContextMenu.MenuItems.Add(new MenuItem("Open WebRemote", new EventHandler(OnOpenWebRemote)));
            ni.ContextMenu.MenuItems.Add(new MenuItem("Show/Open All Displays", new System.EventHandler(OnCentextShow)));
            ni.ContextMenu.MenuItems.Add(new MenuItem("Identify Displays", new EventHandler(OnCentextIdentify)));
            ni.ContextMenu.MenuItems.Add(new MenuItem("Save Display Positions", new EventHandler(OnSaveDisplayPositions)));
            ni.ContextMenu.MenuItems.Add(new MenuItem("Settings", new EventHandler(OnShowSettings)));
            ni.ContextMenu.MenuItems.Add(new MenuItem("Quit", new System.EventHandler(OnCentextQuit)));

            ni.Visible = true;
            ni.InitializeLifetimeService();

            isrunning = false;

            LogWriter.WriteLine("Init Variables...");
            postersSinceTrivia = 0;
            postersSinceUserPoster = 0;
            postersSinceShowtimes = 0;
            // The paused flag is cleared and saved on every start, so a pause never survives a
            // restart.
            MoviePoster.Properties.Settings.Default.paused = false;
            MoviePoster.Properties.Settings.Default.Save();
            downloadsInProgress = 0;
            volume = 100;
            mute = false;
            tempPause = false;

            // Schedules are loaded before the views are created, so they are already present when
            // the home screen is first shown.
            contentSchedules = nfo_tools.getScheduleConfig(-1);

            LogWriter.WriteLine("Initializing displays");
            // One view per configured display. initView creates no view for the portraitvlc
            // layout.
            foreach (displayConfig display in nfo_tools.getDisplayConfig(-1))
            {
                initView(display);
            }

            LogWriter.WriteLine("Displays have been started.");

            LogWriter.WriteLine("Init Home Screen....");
            showHomeScreen();

            // When monitors change, views are moved back onto their configured monitors and any
            // missing views are created.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            LogWriter.WriteLine("Importing Plugins...");
            // A failure anywhere in plugin import is logged and startup continues, leaving any
            // plugins already added in the plugin lists.
            try
            {
                foreach (string s in importMediaPlayerPlugins())
                {
                    LogWriter.WriteLine("Plugin Loaded: " + s);
                }
            } catch (Exception ex)
            {
                LogWriter.WriteLine("Error inporing plugins: " + ex.Message);
            }
            LogWriter.WriteLine("Finished Importing Plugins...");
            LogWriter.WriteLine("Importing IR Commands...");
            // Loaded first, then bound to handlers by name. Until this point irCommands is unset,
            // and IR reports arriving earlier fail inside their background task.
            irCommands = nfo_tools.getIrConfig();
            mapIrCommands();
            LogWriter.WriteLine("Finished Importing IR Commands...");

            LogWriter.WriteLine("postercontroller is ready.");
        }
        /// <summary>
        /// activePlugins holds plugins whose isActive was true at import. loadedPlugins holds every
        /// instantiated plugin. Both are sorted by ascending getPriority after import.
        /// </summary>
        public List<IMediaPlayerInterface> activePlugins = new List<IMediaPlayerInterface>();
        public List<IMediaPlayerInterface> loadedPlugins = new List<IMediaPlayerInterface>();
        /// <summary>
        /// Paths already loaded by loadDLL's recursion. It stops a reference cycle between sibling
        /// DLLs from recursing forever.
        /// </summary>
        private List<string> loadedAssy = new List<string>();

        /// <summary>
        /// Gets the latest yt-dlp release asset and compares it with the version info stored in the
        /// yt-dlp location. It downloads yt-dlp.exe only when an update is reported. The stored
        /// version info is rewritten only when the download returns true, so a failed download is
        /// retried next time.
        /// </summary>
        public void updateYTDL()
        {
            ytdlUpdater.YtdlUpdater u = new ytdlUpdater.YtdlUpdater("yt-dlp");
            var releasedownload = u.getYTDLReleaseAsset();
            if (u.isYTDLUpdateAvailable(releasedownload, u.getYTDLFileVersionInfo(locations.ytdlLocation)) == true)
            {
                if (u.downloadRelease(releasedownload, locations.ytdlLocation, "yt-dlp.exe",true))
                {
                    u.updateFileVersionInfo(locations.ytdlLocation, releasedownload);
                }
            }
            u.isYTDLUpdateAvailable(releasedownload, u.getYTDLFileVersionInfo(locations.ytdlLocation));
        }

        /// <summary>
        /// No version comparison gates this download, so the ffmpeg archive is fetched into the
        /// yt-dlp location on every call.
        /// </summary>
        public void updateFFMPEG()
        {
            ytdlUpdater.YtdlUpdater u = new ytdlUpdater.YtdlUpdater("yt-dlp");
            var releasedownload = u.getFFMPEGReleaseAsset();
            bool? update = true;
            if((bool)update)
            {
                u.downloadRelease(releasedownload,locations.ytdlLocation,"ffmpeg-master-latest-win64-gpl.zip",true);
            }
            u.isYTDLUpdateAvailable(releasedownload, u.getYTDLFileVersionInfo(locations.ytdlLocation));
        }

        /// <summary>
        /// Loads an assembly, then recursively loads each referenced assembly that exists as a
        /// sibling name.dll file. For example, if Foo.dll references Bar and Bar.dll sits next to
        /// it, Bar.dll is recorded in loadedAssy and loaded. Its own references are handled the
        /// same way.
        /// </summary>
        private bool loadDLL(string path)
        {
            bool success = true;

            try
            {
                // Adds the DLL's folder to the domain's private probing path, so references not
                // loaded explicitly can still be resolved from there.
                AppDomain.CurrentDomain.AppendPrivatePath(Path.GetDirectoryName(path));

                Assembly a = Assembly.LoadFile(path);
                foreach (AssemblyName an in a.GetReferencedAssemblies())
                {
                    try
                    {
                        // Only references with a matching file in the same folder are loaded.
                        // Framework and GAC references have no such file and are skipped.
                        string dllpath = Path.Combine(new FileInfo(path).Directory.FullName, an.Name + ".dll");
                        if (File.Exists(dllpath) && !loadedAssy.Contains(dllpath))
                        {
                            loadedAssy.Add(dllpath);
                            loadDLL(dllpath);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("Error Loading Plugin Dll: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error Loading Plugin Dll: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Scans the Plugins folder tree and the application folder's top level for files ending in
        /// nterface.dll. It loads each file with its sibling dependencies and instantiates every
        /// type that implements IMediaPlayerInterface. Per-file and per-type failures are logged
        /// and skipped, so one bad plugin does not stop the others.
        /// </summary>
        private List<string> importMediaPlayerPlugins() //Import media player plugins and check for References
        {
            List<string> pluginNames = new List<string>();
            string rootpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins"); ;
            List<string> dllFileNames = new List<string>();
            if (Directory.Exists(rootpath))
            {
                // The pattern omits the first letter, so names ending in Interface.dll or
                // interface.dll both match.
                dllFileNames = Directory.GetFiles(rootpath, "*nterface.dll", SearchOption.AllDirectories).ToList();
            }

            rootpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Plugins next to the executable are added after those under Plugins, so they are
            // instantiated later.
            dllFileNames.AddRange(Directory.GetFiles(rootpath, "*nterface.dll", SearchOption.TopDirectoryOnly).ToList());
            foreach (string pluginfile in dllFileNames)
            {
                try
                {
                    AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(pluginfile));
                    Assembly pluginclass = Assembly.LoadFile(pluginfile);
                    foreach (AssemblyName an in pluginclass.GetReferencedAssemblies())
                    {
                        try
                        {
                            AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(pluginfile));
                            string dllpath = Path.Combine(new FileInfo(pluginfile).Directory.FullName, an.Name + ".dll");
                            if (File.Exists(dllpath))
                            {
                                loadDLL(dllpath);
                            }
                        }
                        catch { }
                    }
                    try
                    {
                        foreach (var type in pluginclass.GetTypes())
                        {
                            // Matched by interface name string, not by type identity. A plugin
                            // built against a separately loaded copy of the interface assembly
                            // still qualifies, provided the cast below succeeds.
                            if (type.GetInterface("IMediaPlayerInterface") != null)
                            {
                                try
                                {
                                    // Counts plugins already loaded with the same type name,
                                    // giving each copy its own settings slot. A second file with
                                    // the same plugin class gets count 1, while the first got 0.
                                    int count = 0;
                                    foreach (var p in loadedPlugins) 
                                    { 
                                        if(p.GetType().Name == type.Name)
                                        {
                                            count++;
                                        }
                                    }

                                    // Needs a public parameterless constructor. If the cast yields
                                    // null, the next call throws and the catch below logs it.
                                    var pluginclasstoLoad = Activator.CreateInstance(type) as IMediaPlayerInterface; //type is some stored System.Type object

                                    pluginclasstoLoad.setPluginConfigLocation(locations.pluginSettingRootLocation,count);
                                    pluginclasstoLoad.loadSettings();
                                    // A plugin is activated before it is added to activePlugins.
                                    // Because activatePlugin swallows its own errors, a plugin
                                    // whose initialization fails is still added.
                                    if (pluginclasstoLoad.isActive()) { activatePlugin(pluginclasstoLoad); activePlugins.Add(pluginclasstoLoad); }
                                    loadedPlugins.Add(pluginclasstoLoad);
                                }
                                catch (Exception ex)
                                {
                                    LogWriter.WriteLine("Error importing plugin: " + ex.Message);
                                }
                            }
                        }
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // This failure is written to the console rather than the log file, and the
                        // rest of that file's types are skipped.
                        Console.WriteLine("unable to load dll." + ex.Message);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("Unable to load plugin file: " + pluginfile + " " + ex.Message);
                }
            }
            // Sorting happens once, after every file is processed, so list order follows ascending
            // priority rather than discovery order.
            loadedPlugins.Sort((a, b) => a.getPriority().CompareTo(b.getPriority()));
            activePlugins.Sort((a, b) => a.getPriority().CompareTo(b.getPriority()));
            return pluginNames;
        }

        /// <summary>
        /// Initializes the plugin, then subscribes to its events. Listening starts only after the
        /// handlers are attached, so early events are not lost. An exception at any step leaves the
        /// remaining steps undone.
        /// </summary>
        private void activatePlugin(IMediaPlayerInterface plugin)
        {
            try
            {
                plugin.InitInterface();
                plugin.mediaPlayerConnectionStatusChanged += pluginclass_mediaPlayerConnectionStatusChanged;
                plugin.PlaybackStarted += pluginclass_PlaybackStarted;
                plugin.PlaybackStopped += pluginclass_PlaybackStopped;
                plugin.LibraryUpdated += plugin_LibraryUpdated;
                plugin.startListening();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Publishes a plugin's changed library as a network source list named plugin_ plus the
        /// plugin name. An empty change list creates nothing. Otherwise the list is created,
        /// followed by a 500 ms pause on the event's thread, and then the items are added.
        /// </summary>
        void plugin_LibraryUpdated(object sender, EventArgs e)
        {
            string pluginName = ((IMediaPlayerInterface)sender).getSettings().pluginName;
            List<posterListObject> posterChanged = ((pluginLibraryEventArgs)e).library;
            string ListName = "plugin_" + pluginName;
            if (posterChanged.Count > 0)
            {
                NetworkSourceLists.createList(ListName);
                Thread.Sleep(500);
                NetworkSourceLists.addRangeToList(ListName, posterChanged);
            }

        }

        /// <summary>
        /// Returns the displays to idle. It stops the time updates, clears the time overlay on
        /// every view of every group, shows the home screen and resumes rotation. The outer catch
        /// repeats the last two steps so rotation restarts even if one of them threw the first
        /// time.
        /// </summary>
        void pluginclass_PlaybackStopped(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    updateTimeThread.Abort();
                }
                catch { }
                try
                {
                    foreach (var group in DisplayGroups)
                    {
                        foreach (IMoviePosterView view in group.views)
                        {
                            // Zero, empty strings and false clear the time display on each view. A
                            // failure on one view abandons the rest of the loop.
                            view.updateTimeDelegate(0, "", "", false);
                        }
                    }
                }
                catch { }
                showHomeScreen();
                runTimer.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Unable to update display from theater info - Player.OnStop" + ex.Message);
                showHomeScreen();
                runTimer.Start();
            }
        }

        /// <summary>
        /// Stops poster rotation and blocks on updateDisplayFromPlugin's task until it completes. A
        /// false result means nothing was shown, so the time thread is aborted and rotation
        /// resumes.
        /// </summary>
        void pluginclass_PlaybackStarted(object sender, EventArgs e)
        {
            try
            {
                if (posterStatus != PosterDisplayHeader.NONE)
                {
                    runTimer.Stop();
                }
                runTimer.Stop();
                if (!updateDisplayFromPlugin().Result)
                {
                    if (updateTimeThread != null) { try { updateTimeThread.Abort(); } catch { } }
                    runTimer.Start();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Unable to update display from plugin - Player.OnPlay - " + ex.Message);
                showHomeScreen();
                // runTimer may be null here, because an exception from its first use also lands in
                // this catch.
                if (runTimer != null) { runTimer.Start(); }
            }
        }

        /// <summary>
        /// Records each plugin's latest connection status by pluginID, replacing any earlier entry.
        /// Events without a pluginID are ignored. The same event arguments are then forwarded to
        /// xbmcConnectionStatusChanged subscribers.
        /// </summary>
        void pluginclass_mediaPlayerConnectionStatusChanged(object sender, EventArgs e)
        {
            if (((connectionStatusEventArgs)e).pluginID != null)
            {
                LogWriter.WriteLine("Plugin Connection Status Changed: " + ((connectionStatusEventArgs)e).connectedHostProperties + " : " + ((connectionStatusEventArgs)e).isConnected);

                if (pluginstatus.ContainsKey(((connectionStatusEventArgs)e).pluginID))
                {
                    pluginstatus[((connectionStatusEventArgs)e).pluginID] = (connectionStatusEventArgs)e;
                }
                else
                {
                    pluginstatus.Add(((connectionStatusEventArgs)e).pluginID,(connectionStatusEventArgs)e);
                }
                
                OnXbmcConnectionStatusChanged(e);
            }
        }
        /// <summary>
        /// One entry per pluginID, holding the most recent status event.
        /// </summary>
        public Dictionary<string, connectionStatusEventArgs> pluginstatus = new Dictionary<string, connectionStatusEventArgs>();

        /// <summary>
        /// Called once at startup. This flag only resets the display idle timer and is not
        /// continuous, so it does not keep the display awake indefinitely.
        /// </summary>
        private void disableScreenSaver()
        {
            SetThreadExecutionState(0x00000002);
        }


        /// <summary>
        /// Each command is sent on its own new thread so the caller never waits on the device. Two
        /// quick calls may therefore reach the device in either order.
        /// </summary>
        private void sendUSBCommand(byte command, ushort value)
        {
            Thread t = new Thread(() => sendUSBCommandProcess(command,value));
            t.Start();
        }

        /// <summary>
        /// Packs a 16-bit value big-endian into the first two bytes of a 60-byte zeroed payload.
        /// For example, value 0x1234 gives bytes[0]=0x12 and bytes[1]=0x34, with the remaining 58
        /// bytes 0. The first CommandMessage only carries the command byte into the final message.
        /// </summary>
        private void sendUSBCommandProcess(byte command, ushort value)
        {
            CommandMessage cmd = new CommandMessage(command);
            byte[] bytes;
            byte[] val = {(byte)(value>>8),(byte)value };

            byte counter = 0;
            bytes = new byte[60];
            for (var i = 0; i < 60; i++)
            {
                if(i < 2) { bytes[i] = val[counter]; counter++; }
                else { bytes[i] = 0x00; }
            }

            cmd = new CommandMessage(cmd.Command, 0x02, 0x01, 0x00, bytes);
            Device.SendMessage(cmd);
        }

        /// <summary>
        /// Reads a string from a report, with the length in byte 2 and the characters from byte 5
        /// on, one byte per char. For example, data[2]=3 reads data[5..7]. A report shorter than
        /// its length claims stops the loop with an exception, and the characters read so far are
        /// returned.
        /// </summary>
        private String getUSBStringValue(byte[] data)
        {
            String val = "";

            try
            {
                int len = Convert.ToInt32(data[2]);
                for (var i = 0; i < len; i++)
                {
                    val += ((char)data[i + 5]).ToString();
                }
            }
            catch { }

            return val;
        }

        /// <summary>
        /// Dispatches on the command byte at index 1. Version and device-name strings are stored
        /// for display. An IR code runs every irCommand whose irCode equals it, so duplicate codes
        /// trigger several commands. Other command bytes are ignored.
        /// </summary>
        private void processUSBData(byte[] data)
        {

            switch (data[1])
            {
                case GET_SWVER:
                    Console.WriteLine("USB Firmware Version: " + getUSBStringValue(data));
                    usbFirmwareversion = getUSBStringValue(data);
                    break;
                case GET_DEVICE:
                    Console.WriteLine("USB Device: " + getUSBStringValue(data));
                    usbDeviceName = getUSBStringValue(data);
                    break;
                case REC_IRCODEVALUE:
                    if (processIR)
                    {
                        string irhexnumber = getHexValue(data);
                        foreach (var cmd in irCommands)
                        {
                            if (cmd.irCode == irhexnumber)
                            {
                                cmd.Execute();
                            }
                        }
                        Console.WriteLine("Recieved IR Passthrough: " + irhexnumber);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Formats the payload as uppercase two-digit hex using the same layout as
        /// getUSBStringValue. For example, data[2]=2 with bytes 0x0A and 0xFF gives 0AFF, the form
        /// irCode values are compared against. Unlike the string reader it has no catch, so a short
        /// report throws into the calling task.
        /// </summary>
        private String getHexValue(byte[] data)
        {

            String value = "";
            int len = Convert.ToInt32(data[2]);
            for (var i = 0; i < len; i++)
            {
                value += data[i + 5].ToString("X2");
            }

            Console.WriteLine("Recieved value : " + value.ToString());

            return value;
        }

        /// <summary>
        /// Processing runs on a thread-pool task so the device's receive callback returns at once.
        /// Reports may therefore be handled out of order, and exceptions stay inside the task.
        /// </summary>
        void Device_DataReceived(byte[] data)
        {
            Task.Factory.StartNew(() => processUSBData(data));
        }

        void Device_OnDisConnected()
        {
            usbConnected = false;
            usbDeviceName = "";
            usbFirmwareversion = "";
        }

        void Device_OnConnected()
        {

        }
        /// <summary>
        /// Logs the exception and shuts down through quit. A failure inside quit is swallowed,
        /// since throwing here would only raise another unhandled exception.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                LogWriter.WriteLine("Unknown Fatal Error: " + e.ExceptionObject.ToString());
                quit();
                return;
            }
            catch { }
        }


        /// <summary>
        /// Removes the tray icon before exit so it does not linger in the notification area.
        /// </summary>
        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            ni.Visible = false;
            ni.Dispose();
        }

        /// <summary>
        /// Starts a new process of the application's own assembly before shutting this one down, so
        /// both run briefly. Environment.Exit runs even if any earlier step throws, so the old
        /// process always terminates.
        /// </summary>
        public void restartApp()
        {
            try
            {
                System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
                ni.Visible = false;
                ni.Dispose();
                quit();
                System.Windows.Application.Current.Shutdown();
            }
            catch
            {
            }

            Environment.Exit(0);
        }

        #region Methods
        //Initalize a display view

        private void initView(displayConfig display)
        {
            // Picks the view class from the layout. Landscape gets SecondaryWindow and both web
            // layouts get WebView. portraitvlc gets no view and the method returns, and any other
            // layout gets MainWindow.
            IMoviePosterView view = null;
            if (display.layout == displayLayout.landscape) { view = new SecondaryWindow(this); }
            else if (display.layout == displayLayout.webportrait) { view = new WebView(this); }
            else if (display.layout == displayLayout.weblandscape) { view = new WebView(this); }
            else if (display.layout != displayLayout.portraitvlc) { view = new MainWindow(this); }
            if (view == null) { return; }

            // All configuration is pushed before show, so the window opens with its final size,
            // position, rotation and monitor.
            view.showTrailersOnThisDisplay(display.showtrailers);
            view.showMotionPostersOnThisDisplay(display.showmotionposters);
            view.setDisplayID(display.displayid, display.friendlyname);
            view.setHeight(display.height);
            view.setWidth(display.width);
            view.setxpos(display.xpos);
            view.setypos(display.ypos);
            view.setRotation(display.rotation);
            view.setStartmaximized(display.startmaximized);
            view.setAudioDevice(display.audiodevice);
            view.setMonitorID(display.monitorid);
            view.setOnlyShowOnMonitor(display.onlyShowOnMonitor);
            view.showTriviaOnThisDisplay(display.showtrivia);
            view.showShowtimesOnThisDisplay(display.showshowtimes);
            view.setDisplayFunction(display.function);
            view.setVisualOptions(display.visualoptions);
            // Web views also need the layout itself and the casting options, which the other view
            // types do not take.
            if (view is IMoviePosterWebView) { ((IMoviePosterWebView)view).setLayout(display.layout); ((IMoviePosterWebView)view).setAutoStartCast(display.autostartcast); ((IMoviePosterWebView)view).setCastTarget(display.castdevicename); }
            bool found = false;

            // Groups are matched by displaygroupid. The first view with a new ID creates its
            // group, and later views with that ID join it.
            foreach (var group in DisplayGroups)
            {
                if (group.name == display.displaygroupid) { group.addView(view); found = true; }
            }
            if (!found)
            {
                displayGroup g = new displayGroup();
                g.name = display.displaygroupid;
                g.addView(view);
                DisplayGroups.Add(g);
            }



            view.show();
         }

        /// <summary>
        /// Checks whether any view in any group already has this config's displayid.
        /// </summary>
        private bool viewIsActive(displayConfig d)
        {
            bool isActive = false;
            foreach (var group in DisplayGroups)
            {
                foreach (IMoviePosterView view in group.views)
                {
                    if (view.getCurrentDisplayConfig().displayid == d.displayid)
                    {
                        isActive = true;
                    }
                }
            }
            return isActive;
        }
        /// <summary>
        /// Runs when the monitor setup changes. It first moves existing views back to their
        /// configured monitors, then creates views for configured displays that have none. It then
        /// moves all views again, including the new ones, and redraws the home screen. A failure on
        /// one view is swallowed so the others are still placed.
        /// </summary>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                foreach (var group in DisplayGroups)
                {
                    for (int index = 0; index < group.views.Count; index++)
                    {
                        try
                        {
                            IMoviePosterView view = group.views[index];
                            view.showOnMonitor(view.getCurrentDisplayConfig().monitorid);
                        }
                        catch { }
                    }
                }
            }
            catch { }


            foreach (displayConfig display in nfo_tools.getDisplayConfig(-1))
            {
                if (!viewIsActive(display)) { initView(display); }
            }
            foreach (var group in DisplayGroups)
            {
                foreach(IMoviePosterView view in group.views) 
                { 
                    try 
                    {
                        view.showOnMonitor(view.getCurrentDisplayConfig().monitorid); 
                    } 
                    catch { }
                }
            }
            try
            {
                showHomeScreen();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens a view for every configured display whose displayid has no view yet. Existing
        /// views are not moved or re-shown.
        /// </summary>
        public void ShowDisplays()
        {
            List<int> activeDisplays = new List<int>();
            foreach (var group in DisplayGroups)
            {
                foreach (IMoviePosterView view in group.views)
                {
                    activeDisplays.Add(view.getCurrentDisplayConfig().displayid);
                }
            }
            foreach (displayConfig display in nfo_tools.getDisplayConfig(-1))
            {
                bool found = false;
                foreach (int id in activeDisplays)
                {
                    if (id == display.displayid)
                    {
                        found = true;
                    }
                }
                if (!found) { initView(display); }
            }
        }

        /// <summary>
        /// Asks each view to identify itself. A view that throws does not stop the rest.
        /// </summary>
        public void IdentifyDisplays()
        {
            foreach (var group in DisplayGroups)
            {
                foreach (IMoviePosterView view in group.views)
                {
                    try { view.identifyDisplay(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Binds handler delegates to loaded IR commands by name. The volume and mute names, like
        /// unknown names, leave the command's function as loaded.
        /// </summary>
        private void mapIrCommands()
        {
            foreach (var cmd in irCommands)
            {
                switch (cmd.name)
                {
                    case "POWER_ON_DISPLAY":
                        cmd.function = new Irfunction(DisplayControl.turnDisplayOn);
                        break;
                    case "POWER_OFF_DISPLAY":
                        cmd.function = new Irfunction(DisplayControl.turnDisplayOff);
                        break;
                    case "NEXT_POSTER":
                        cmd.function = new Irfunction(showNext);
                        break;
                    case "PREV_POSTER":
                        cmd.function = new Irfunction(showPrevious);
                        break;
                    case "TOGGLE_PAUSE_POSTERS":
                        cmd.function = new Irfunction(TogglePause);
                        break;
                    case "TOGGLE_TRAILER":
                        cmd.function = new Irfunction(showTrailers);
                        break;
                    case "VIEW_SHOWTIMES":
                        cmd.function = new Irfunction(displayShowtimes);
                        break;
                    case "VIEW_NOW_PLAYING":
                        cmd.function = new Irfunction(showNowPlaying);
                        break;
                    case "VOLUME_UP":
                        break;
                    case "VOLUME_DOWN":
                        break;
                    case "TOGGLE_MUTE":
                        break;
                    default:
                        break;
                }
            }

        }
        #endregion

        public event EventHandler showTheaterInfo;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            var handler = showTheaterInfo;
            if (handler != null) { handler(this, e);}
        }

        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            var handler = showPoster;
            if (handler != null) { handler(this, e);}
        }

        public event EventHandler gettingNewPosters;
        protected virtual void OnGettingNewPosters(EventArgs e)
        {
            var handler = gettingNewPosters;
            if (handler != null) { handler(this, e); }
        }

        public event EventHandler newPostersReady;
        protected virtual void OnNewPostersReady(EventArgs e)
        {
            var handler = newPostersReady;
            if (handler != null) { handler(this, e); }
        }

        public event EventHandler xbmcConnectionStatusChanged;

        /// <summary>
        /// Raised from the plugin connection handler with the plugin's connectionStatusEventArgs
        /// passed on unchanged, so subscribers can cast it back.
        /// </summary>
        protected virtual void OnXbmcConnectionStatusChanged(EventArgs e)
        {
            var handler = xbmcConnectionStatusChanged;
            if (handler != null) { handler(this, e); }
        }
    }
}
