/*
 * Runs the Plex media plug-in against PlexServer, a local HTTP listener that returns fixed XML for
 * a few paths, and checks what the plug-in reports about connection, now playing, playback state,
 * progress and library. Each test starts a PlexServer with the sessions it wants. It then calls
 * connect, which writes the server's port and token into the plug-in's config.xml, loads the
 * settings, initialises the plug-in and waits for its connection event. connect records every
 * plug-in it makes, so the class's Dispose can wind each one down after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MoviePosterCommon;
using PlexMediaInterface;
using Tests.Support;
using Xunit;

namespace Tests.Plex
{
    // A plain Plex Media Server on 127.0.0.1: answers its XML to requests that carry its
    // X-Plex-Token (401 without, 404 for other paths). One movie section with two movies, one TV
    // section (never to be asked for), and the sessions the test gives. Dispose stops it and its thread.
    sealed class PlexServer : IDisposable
    {
        /// <summary>
        /// Any request whose X-Plex-Token header differs from this gets 401; connect writes the
        /// same value into the plug-in's x-plex-token setting.
        /// </summary>
        public const string Token = "plex-token";
        public readonly int Port;
        /// <summary>
        /// Maps an absolute path to its XML body. It is filled only in the constructor, before the
        /// listener starts, and the serving thread only reads it.
        /// </summary>
        readonly Dictionary<string, string> routes = new Dictionary<string, string>();
        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;

        /// <summary>
        /// {0} takes a Player element for a session and is left empty for the library. duration
        /// 7200000 ms is 2 h and viewOffset 1800000 ms is 30 min, which gives the 25 checked in
        /// ProgressOfTheWatchedPlayer.
        /// </summary>
        public const string Matrix = "<Video type='movie' title='The Matrix' year='1999' duration='7200000' viewOffset='1800000' guid='com.plexapp.agents.imdb://tt0133093?lang=en'>"
            + "<Media videoResolution='1080' aspectRatio='2.35'><Part file='/movies/The Matrix.mkv'><Stream streamType='1' codec='h264'/><Stream streamType='2' codec='dca' channels='6' selected='1'/></Part></Media>"
            + "<Role tag='Keanu Reeves' role='Neo'/><Role tag='Laurence Fishburne' role='Morpheus'/>{0}</Video>";
        /// <summary>
        /// Unlike Matrix, the guid attribute holds no IMDb id; tt0113277 appears only in a Guid
        /// child element, which the library test expects to be read.
        /// </summary>
        public const string Heat = "<Video type='movie' title='Heat' year='1995' duration='10200000' viewOffset='600000' guid='plex://movie/5d776825880197001ec9038e'>"
            + "<Guid id='imdb://tt0113277'/><Guid id='tmdb://949'/><Media videoResolution='720'><Part file='/movies/Heat.mkv'/></Media>{0}</Video>";

        /// <summary>
        /// machineIdentifier comes from the title's length, so "Bedroom" gives player-7 and "Living
        /// Room" gives player-11.
        /// </summary>
        public static string Player(string title) => "<Player title='" + title + "' address='10.0.0.7' machineIdentifier='player-" + title.Length + "' state='playing'/>";

        public PlexServer(string sessions)
        {
            // Port 0 makes the OS pick a free port, which is read and released before HttpListener
            // binds to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            routes["/"] = "<MediaContainer friendlyName='Den Server' machineIdentifier='pms-1'/>";
            routes["/status/sessions"] = "<MediaContainer>" + sessions + "</MediaContainer>";
            routes["/library/sections"] = "<MediaContainer><Directory key='1' type='movie' title='Movies'/><Directory key='2' type='show' title='TV'/></MediaContainer>";
            // Only section 1 has a route, so a request for the TV section's items would get 404.
            routes["/library/sections/1/all"] = "<MediaContainer>" + string.Format(Matrix, "") + string.Format(Heat, "") + "</MediaContainer>";
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // Once Dispose closes the listener, GetContext throws and the thread ends,
                    // which lets Join return.
                    try { c = listener.GetContext(); } catch { return; }
                    string body = "";
                    // The token is checked first, so a wrong token gets 401 even on an unknown
                    // path. On a miss, TryGetValue sets body to null, which the next line turns
                    // into an empty reply.
                    c.Response.StatusCode = c.Request.Headers["X-Plex-Token"] != Token ? 401 : routes.TryGetValue(c.Request.Url.AbsolutePath, out body) ? 200 : 404;
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    try
                    {
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                    catch { }   // the client went away
                }
            }) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Close must come before Join: it is what breaks the thread out of its blocking GetContext
        /// call.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
            thread.Join();
        }
    }

    /// <summary>
    /// xunit makes a new instance per test and calls Dispose after it, so plugins holds only that
    /// test's plug-ins.
    /// </summary>
    public class PlexPluginTests : IDisposable
    {
        // Heat plays on the bedroom player, The Matrix on the living room's.
        static readonly string sessions = string.Format(PlexServer.Heat, PlexServer.Player("Bedroom")) + string.Format(PlexServer.Matrix, PlexServer.Player("Living Room"));

        // The host's order (PosterController.cs): config folder, loadSettings, InitInterface; the
        // plug-in's config.xml points at the stand-in. Returns once the connection event is in.
        plexMediaInterface connect(PlexServer server, string device, out MediaPlayerInterface.connectionStatusEventArgs status)
        {
            // A fresh folder per call keeps each plug-in's config.xml apart from earlier runs.
            string root = Path.Combine(Path.GetTempPath(), "plex_" + Guid.NewGuid());
            plexMediaInterface plugin = new plexMediaInterface();
            plugin.setPluginConfigLocation(root, 0);
            // Single expects setPluginConfigLocation to have created exactly one config.xml
            // somewhere under root.
            string config = System.IO.Directory.GetFiles(root, "config.xml", SearchOption.AllDirectories).Single();
            XDocument doc = XDocument.Load(config);
            var values = new Dictionary<string, string> { ["active"] = "True", ["serverport"] = server.Port.ToString(), ["x-plex-token"] = PlexServer.Token,
                ["usemyplex"] = "False", ["deviceidtowatch"] = device, ["uselibrary"] = "True" };
            // Settings not named in values keep their defaults, and names in values that the file
            // lacks are skipped.
            foreach (XElement setting in doc.Root.Elements("setting"))
                if (values.ContainsKey(setting.Element("settingname").Value))
                    setting.Element("settingdata").Value = values[setting.Element("settingname").Value];
            doc.Save(config);
            // Runs after doc.Save so the plug-in reads the edited values.
            plugin.loadSettings();

            MediaPlayerInterface.connectionStatusEventArgs received = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The handler is attached before InitInterface so the connection event cannot be
            // missed.
            plugin.mediaPlayerConnectionStatusChanged += (s, e) => { received = (MediaPlayerInterface.connectionStatusEventArgs)e; done.Set(); };
            plugin.InitInterface();
            Assert.True(done.Wait(15000), "no connection event");
            status = received;
            plugins.Add(plugin);
            return plugin;
        }

        readonly List<plexMediaInterface> plugins = new List<plexMediaInterface>();

        // Nothing in the plug-in ends its connection: the test waits for its connect to finish and
        // stops the refresh timer of its connection manager.
        public void Dispose()
        {
            foreach (plexMediaInterface plugin in plugins)
            {
                // Waits up to 100 × 100 ms = 10 s for connectioninProgress to clear, reading the
                // private field through Threads.Field.
                for (int i = 0; i < 100 && (bool)Threads.Field(plugin, "connectioninProgress"); i++) Thread.Sleep(100);
                object timer = Threads.Field(Threads.Field(plugin, "connectionManager"), "timer");
                // The timer's type isn't named here, so its Stop method is found and called by
                // reflection.
                timer.GetType().GetMethod("Stop").Invoke(timer, null);
            }
        }

        [Fact]
        public void ConnectsAndReportsTheServer()
        {
            using (PlexServer server = new PlexServer(sessions))
            {
                connect(server, "Living Room", out var status);
                Assert.True(status.isConnected);
                // "Den Server" is the friendlyName of the server's root route.
                Assert.Equal("PLEX Server on Den Server", status.connectedHostProperties);
                Assert.False(string.IsNullOrEmpty(status.pluginID));
            }
        }

        [Fact]
        public void NowPlayingOnTheWatchedPlayer()
        {
            using (PlexServer server = new PlexServer(sessions))
            {
                // Heat on Bedroom comes first in sessions, so getting The Matrix shows that the
                // session was chosen by the watched player, not by its position.
                PosterDisplayObject now = connect(server, "Living Room", out _).getNowPlaying();
                Assert.Equal("The Matrix", now.title);
                Assert.Equal("tt0133093", now.imdbid);
                Assert.Equal("Neo", now.cast["Keanu Reeves"]);
                Assert.Equal(2, now.cast.Count);
                // Both sides use the same culture's short time format for 2:00, matching duration
                // 7200000 ms.
                Assert.Equal(new DateTime(1, 1, 1, 2, 0, 0).ToShortTimeString(), now.runtime);   // 7200000 ms
            }
        }

        [Fact]
        public void PausedVideoIsReportedPaused()
        {
            // The only session is The Matrix on the watched player, with state changed from
            // playing to paused.
            using (PlexServer server = new PlexServer(string.Format(PlexServer.Matrix, PlexServer.Player("Living Room").Replace("'playing'", "'paused'"))))
            {
                Assert.Equal(MediaPlayerInterface.playbackStatus.Paused, connect(server, "Living Room", out _).getPlaybackStatus());
            }
        }

        [Fact]
        public void ProgressOfTheWatchedPlayer()
        {
            using (PlexServer server = new PlexServer(sessions))
            {
                playerProgress progress = connect(server, "Living Room", out _).getPlayerProgress().Result;
                // 1800000 / 7200000 = 0.25, expected as 25 to 3 decimal places.
                Assert.Equal(25, progress.progress, 3);
                Assert.Equal("The Matrix.mkv", progress.file);
                // The span equals the 7200000 ms duration, whatever the start time is.
                Assert.Equal(TimeSpan.FromHours(2), progress.finishTime - progress.startTime);
            }
        }

        [Fact]
        public void LibraryListsTheMoviesOfTheMovieSection()
        {
            // No sessions at all: the library is read from the sections routes alone.
            using (PlexServer server = new PlexServer(""))
            {
                List<posterListObject> posters = connect(server, "Living Room", out _).getPosterLibrary();
                // Expected in the order of the section's XML.
                Assert.Equal(new[] { "tt0133093 The Matrix", "tt0113277 Heat" }, posters.Select(p => p.posterid + " " + p.title));
                Assert.All(posters, p => Assert.Equal("Plugin_PLEX", p.source));
            }
        }

        [Fact]
        public void SessionOnAnotherPlayerIsNotReported()
        {
            using (PlexServer server = new PlexServer(sessions))
            {
                // No session runs on "Kitchen", yet the connection itself still succeeds.
                plexMediaInterface plugin = connect(server, "Kitchen", out var status);
                Assert.True(status.isConnected);
                Assert.Equal(MediaPlayerInterface.playbackStatus.Stopped, plugin.getPlaybackStatus());
                Assert.Null(plugin.getNowPlaying().title);
                Assert.Equal(0, plugin.getPlayerProgress().Result.progress);
            }
        }
    }
}
