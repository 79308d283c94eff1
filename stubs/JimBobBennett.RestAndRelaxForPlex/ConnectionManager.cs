// Stands in for JimBobBennett.RestAndRelaxForPlex's ConnectionManager: keeps the Plex server
// connections, reads what they play (/status/sessions) now and then every two seconds, and fills
// missing movie ids from TMDb. myPlex is a sign-in service: this stand-in signs nobody in, and
// finds no servers on the LAN, so only servers given to ConnectToServerAsync are used. Connects may
// run side by side on one manager: they share its server connections, and each leaves it connected.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JimBobBennett.JimLib.Xamarin.Network;
using JimBobBennett.RestAndRelaxForPlex.Caches;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects;

namespace JimBobBennett.RestAndRelaxForPlex.Connection
{
    public class ConnectionManager
    {
        private readonly JimBobBennett.JimLib.Xamarin.Timers.Timer timer;
        private readonly RestConnection restConnection;
        private readonly TmdbCache tmdbCache;

        public readonly List<PlexServerConnection> _myPlexServerConnections = new List<PlexServerConnection>();
        // Keyed by the server's address, "http(s)://host:port"; read while connects add to it.
        public readonly ConcurrentDictionary<string, PlexServerConnection> _serverConnections = new ConcurrentDictionary<string, PlexServerConnection>();

        public ConnectionManager(JimBobBennett.JimLib.Xamarin.Timers.Timer timer, LocalServerDiscovery localServerDiscovery,
            RestConnection restConnection, MyPlexConnection myPlexConnection, TvdbCache tvdbCache, TmdbCache tmdbCache, NowPlaying nowPlaying)
        {
            this.timer = timer;
            this.restConnection = restConnection;
            this.tmdbCache = tmdbCache;
            NowPlaying = nowPlaying;
        }

        public NowPlaying NowPlaying { get; }

        public bool IsConnectedToMyPlex { get; private set; }

        public List<ServerConnection> ServerConnections
        {
            get { return _myPlexServerConnections.Concat(_serverConnections.Values).Cast<ServerConnection>().ToList(); }
        }

        public Task ConnectToMyPlexAsync(string username, string password)
        {
            return Task.FromResult(0);
        }

        public async Task ConnectToServerAsync(string address, int port, bool useHttps, string token)
        {
            string uri = (useHttps ? "https" : "http") + "://" + address + ":" + port;
            PlexServerConnection server = _serverConnections.GetOrAdd(uri, u => new PlexServerConnection(restConnection, u, token));
            await server.ConnectAsync().ConfigureAwait(false);
        }

        public async Task ConnectAsync()
        {
            await RefreshNowPlayingAsync().ConfigureAwait(false);
            timer.Start(TimeSpan.FromSeconds(2), RefreshNowPlayingAsync);
        }

        private async Task RefreshNowPlayingAsync()
        {
            List<Video> videos = new List<Video>();
            List<Track> tracks = new List<Track>();
            foreach (PlexServerConnection server in _myPlexServerConnections.Concat(_serverConnections.Values).ToList())
            {
                if (server.ConnectionStatus != ConnectionStatus.Connected)
                    await server.ConnectAsync().ConfigureAwait(false);
                if (server.ConnectionStatus == ConnectionStatus.Connected)
                    await server.AddSessionsAsync(videos, tracks).ConfigureAwait(false);
            }
            NowPlaying.VideosNowPlaying = videos;
            NowPlaying.TracksNowPlaying = tracks;
        }

        /// <summary>
        /// Fills a movie's missing IMDb and TMDb ids from TMDb. Episodes and other types are left
        /// as they are.
        /// </summary>
        public async Task PopulateFromExternalSourcesAsync(Video video)
        {
            if (video.Type == "movie")
                await tmdbCache.PopulateAsync(video).ConfigureAwait(false);
        }
    }

    public enum ConnectionStatus
    {
        NotConnected,
        Connected
    }

    public class ServerConnection
    {
        public string Title { get; protected set; }
        public ConnectionStatus ConnectionStatus { get; protected set; }
    }

    // The plug-in only builds these; LAN discovery and myPlex sign-in are not stood in for.
    public class LocalServerDiscovery
    {
    }

    public class MyPlexConnection
    {
        public MyPlexConnection(RestConnection restConnection)
        {
        }
    }

    // TheTVDB: the plug-in only looks up movies, so nothing is fetched from it.
    public class TvdbConnection
    {
        public TvdbConnection(RestConnection restConnection)
        {
        }
    }
}
