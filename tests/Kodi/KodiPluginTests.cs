using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using MediaPlayerInterface;
using MediaPlayerInterface.MediaPlayerInterface;
using MoviePoster;
using MoviePosterCommon;
using Newtonsoft.Json.Linq;
using Tests.Support;
using XbmcMediaInterface;
using Xunit;

namespace Tests.Kodi
{
    // The Kodi plug-in as the host drives it, against KodiStandIn. One class: the plug-in keeps its
    // connection settings in a static, so these tests must not run side by side.
    public class KodiPluginTests : IDisposable
    {
        readonly KodiStandIn kodi = new KodiStandIn();
        readonly xbmcMediaInterface plugin = new xbmcMediaInterface();

        public void Dispose() => kodi.Dispose();

        public KodiPluginTests()
        {
            // Three library records: a full one (id 7) used by the now-playing and progress tests,
            // one with only an IMDb id (8), and one with an empty uniqueid (9), which the library
            // test expects to be left out.
            kodi.Movies.Add(JObject.Parse("{\"movieid\":7,\"label\":\"Alien\",\"title\":\"Alien\",\"file\":\"/films/Alien.mkv\",\"imdbnumber\":\"tt0078748\",\"uniqueid\":{\"imdb\":\"tt0078748\"},\"mpaa\":\"R\",\"genre\":[\"Horror\"],\"runtime\":7020,\"thumbnail\":\"image://a.jpg/\",\"fanart\":\"image://b.jpg/\",\"art\":{\"poster\":\"image://a.jpg/\",\"fanart\":\"image://b.jpg/\"},\"streamdetails\":{\"audio\":[{\"channels\":6,\"codec\":\"dts\"}],\"video\":[{\"aspect\":2.35,\"codec\":\"h264\",\"duration\":7020,\"height\":1080}]}}"));
            kodi.Movies.Add(JObject.Parse("{\"movieid\":8,\"label\":\"Brazil\",\"title\":\"Brazil\",\"uniqueid\":{\"imdb\":\"tt0088846\"}}"));
            kodi.Movies.Add(JObject.Parse("{\"movieid\":9,\"label\":\"Home video\",\"title\":\"Home video\",\"uniqueid\":{}}"));
        }

        // PosterController.importMediaPlayerPlugins: settings folder, config.xml, loadSettings, InitInterface.
        void connect(bool uselibrary = false)
        {
            // A new Guid-named folder on each call keeps each test's plug-in settings apart.
            string root = Path.Combine(Path.GetTempPath(), "kodi_" + Guid.NewGuid());
            plugin.setPluginConfigLocation(root, 0);
            // The array alternates names and values: even indexes open a setting with its name and
            // odd ones close it with its data, so "active","True" becomes
            // <setting><settingname>active</settingname><settingdata>True</settingdata></setting>.
            string settings = string.Concat(new[] { "active", "True", "serveraddress", "127.0.0.1", "httpport", kodi.HttpPort.ToString(), "jsonport", kodi.JsonPort.ToString(),
                "username", "kodi", "password", "secret", "uselibrary", uselibrary.ToString(), "onlyrecent", "False" }
                .Select((v, i) => i % 2 == 0 ? "<setting><settingname>" + v + "</settingname>" : "<settingdata>" + v + "</settingdata></setting>"));
            // Single fails the test unless setPluginConfigLocation made exactly one folder under
            // the root, and config.xml must be there before loadSettings reads it.
            File.WriteAllText(Path.Combine(Directory.GetDirectories(root).Single(), "config.xml"), "<settings>" + settings + "</settings>");
            plugin.loadSettings();
            Assert.True(plugin.InitInterface());
        }

        static void waitFor(Func<bool> condition)
        {
            // Up to 100 checks 100 ms apart, about ten seconds; the final Assert fails the test if
            // the condition is still false.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ConnectsAndReportsTheHostAndItsNotifications()
        {
            connectionStatusEventArgs status = null;
            int started = 0;
            // Events with isConnected false are ignored, so only a connected status ends the wait.
            plugin.mediaPlayerConnectionStatusChanged += (s, e) => { if (((connectionStatusEventArgs)e).isConnected) status = (connectionStatusEventArgs)e; };
            // The handler runs on a plug-in thread, hence Interlocked for the count that waitFor
            // reads.
            plugin.PlaybackStarted += (s, e) => Interlocked.Increment(ref started);
            connect();
            plugin.startListening();
            try
            {
                waitFor(() => status != null);
                Assert.Equal("Kodi 19.4 stable", status.connectedHostProperties);
                Assert.Equal("127.0.0.1", status.ipAddress);
                kodi.Notify("Player.OnPlay");
                waitFor(() => started == 1);
            }
            finally
            {
                // The host's stopListening ends the polling thread only; the notification thread
                // of the plug-in's networking part is stopped through that part's own stopListening.
                plugin.stopListening();
                // The networking part is a private field reached by reflection and its
                // stopListening is invoked by name; it and the plug-in are then joined so no
                // thread outlives the test.
                object networking = Threads.Field(plugin, "xbmcNetworking");
                networking.GetType().GetMethod("stopListening").Invoke(networking, null);
                Threads.Join(networking);
                Threads.Join(plugin);
            }
        }

        [Fact]
        public void NowPlayingIsBuiltFromTheLibraryMovie()
        {
            // With movie 7 playing, title, file, IMDb id, thumbnail and audio codec come from that
            // library record, and the resolution from the label set here.
            kodi.PlayingMovieId = 7;
            kodi.Labels["VideoPlayer.VideoResolution"] = "1080";
            connect();
            Assert.Equal(playbackStatus.PLAYING, plugin.getPlaybackStatus());
            PosterDisplayObject now = plugin.getNowPlaying();
            Assert.Equal("Alien", now.title);
            Assert.Equal("tt0078748", now.imdbid);
            Assert.Equal("/films/Alien.mkv", now.filename);
            Assert.Equal("image://a.jpg/", now.thumbnail);
            Assert.Equal("dts", now.audioCodec);
            Assert.Equal("1080", now.resolution);
        }

        // A library movie without art still gets the fields built after the poster.
        [Fact]
        public void NowPlayingOfAMovieWithoutArt()
        {
            kodi.Movies.Add(JObject.Parse("{\"movieid\":10,\"label\":\"Ran\",\"title\":\"Ran\",\"file\":\"/films/Ran.mkv\",\"imdbnumber\":\"tt0089881\",\"uniqueid\":{\"imdb\":\"tt0089881\"},\"thumbnail\":\"image://r.jpg/\",\"streamdetails\":{\"audio\":[{\"channels\":2,\"codec\":\"aac\"}],\"video\":[{\"aspect\":1.85,\"codec\":\"h264\",\"duration\":9600,\"height\":720}]}}"));
            kodi.PlayingMovieId = 10;
            connect();
            PosterDisplayObject now = plugin.getNowPlaying();
            // The record has a thumbnail field but no art, and the thumbnail still comes back
            // empty; the IMDb id is filled regardless.
            Assert.Equal("", now.thumbnail);
            Assert.Equal("tt0089881", now.imdbid);
        }

        // The settings page's Test button with a host name: the plug-in answers "not connected".
        [Fact]
        public void TestingAHostNameReportsNotConnected()
        {
            connect();
            MediaPlayerSettings settings = plugin.getSettings();
            // Only the copy returned by getSettings gets the host name; the answer arrives through
            // the test event.
            settings.settingsList.Single(s => s.settingName == "serveraddress").settingData = "localhost";
            connectionStatusEventArgs result = null;
            plugin.testMediaPlayerConnectionStatusChanged += (s, e) => result = (connectionStatusEventArgs)e;
            plugin.testConnection(settings);
            waitFor(() => result != null);
            Assert.False(result.isConnected);
        }

        [Fact]
        public void ProgressComesFromThePlayerTimeLabels()
        {
            kodi.PlayingMovieId = 7;
            kodi.Labels["Player.Time"] = "00:45:00";
            kodi.Labels["Player.Duration"] = "01:30:00";
            kodi.Labels["Player.FinishTime"] = "23:15";
            kodi.Labels["Player.Filenameandpath"] = "/films/Alien.mkv";
            connect();
            playerProgress progress = plugin.getPlayerProgress().Result;
            // 00:45:00 played of 01:30:00 gives 2700 / 5400 = 50 percent, compared to six decimal
            // places.
            Assert.Equal(50, progress.progress, 6);
            Assert.Equal("/films/Alien.mkv", progress.file);
            Assert.Equal(new TimeSpan(23, 15, 0), progress.finishTime.TimeOfDay);
            // The start time lies about the 45 played minutes before now; the range leaves room
            // for the test's own running time.
            Assert.InRange((DateTime.Now - progress.startTime).TotalMinutes, 44.9, 46);
        }

        [Fact]
        public void LibraryListsMoviesWithAnImdbId()
        {
            connect(uselibrary: true);
            var posters = plugin.getPosterLibrary();
            // Movie 9 has no IMDb id, so only 7 and 8 appear, in library order.
            Assert.Equal(new[] { "tt0078748", "tt0088846" }, posters.Select(p => p.posterid));
            Assert.Equal(new[] { "Alien", "Brazil" }, posters.Select(p => p.title));
            Assert.All(posters, p => Assert.Equal("Plugin_KODI", p.source));

            // The host's poster list from its media player plug-ins.
            var host = (PosterController)FormatterServices.GetUninitializedObject(typeof(PosterController));
            // GetUninitializedObject skips the controller's constructor and its WPF parts; only
            // activePlugins is set before the host's list is built.
            host.activePlugins = new List<IMediaPlayerInterface> { plugin };
            // The static writer is created only when no earlier test set one.
            PosterController.LogWriter = PosterController.LogWriter ?? new Log.LogWriter(false, false);
            Assert.Equal(new[] { "tt0078748", "tt0088846" }, host.getNewPostersListFromMediaPlayerPlugin(false).Select(p => p.posterid));
        }

        [Fact]
        public void NoActivePlayerMeansStopped()
        {
            int stopped = 0;
            plugin.PlaybackStopped += (s, e) => stopped++;
            connect();
            // With no PlayingMovieId set the status is STOPPED, and fetching artwork then raises
            // PlaybackStopped exactly once.
            Assert.Equal(playbackStatus.STOPPED, plugin.getPlaybackStatus());
            plugin.getNowPlayingArtwork();
            Assert.Equal(1, stopped);
        }
    }
}
