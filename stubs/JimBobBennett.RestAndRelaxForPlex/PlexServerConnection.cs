// Stands in for JimBobBennett.RestAndRelaxForPlex's PlexServerConnection: one Plex Media Server,
// asked over its HTTP API with the X-Plex-Token. Plex answers in XML (a MediaContainer).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using JimBobBennett.JimLib.Xamarin.Network;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects;

namespace JimBobBennett.RestAndRelaxForPlex.Connection
{
    public class PlexServerConnection : ServerConnection
    {
        private readonly RestConnection restConnection;

        public PlexServerConnection(RestConnection restConnection, string connectionUri, string token)
        {
            this.restConnection = restConnection;
            ConnectionUri = connectionUri;
            User = new User { AuthenticationToken = token };
        }

        public string ConnectionUri { get; }
        public User User { get; }

        /// <summary>
        /// Reads the server's name from its root; a server that does not answer is NotConnected.
        /// </summary>
        internal async Task ConnectAsync()
        {
            try
            {
                XElement root = await GetAsync("/").ConfigureAwait(false);
                Title = (string)root.Attribute("friendlyName");
                ConnectionStatus = ConnectionStatus.Connected;
            }
            catch
            {
                ConnectionStatus = ConnectionStatus.NotConnected;
            }
        }

        internal async Task AddSessionsAsync(List<Video> videos, List<Track> tracks)
        {
            try
            {
                XElement sessions = await GetAsync("/status/sessions?includeGuids=1").ConfigureAwait(false);
                videos.AddRange(sessions.Elements("Video").Select(v => new Video(v, this)));
                tracks.AddRange(sessions.Elements("Track").Select(t => new Track(t, this)));
            }
            catch
            {
                ConnectionStatus = ConnectionStatus.NotConnected;
            }
        }

        public async Task<List<Directory>> GetLibrarySectionsAsync()
        {
            XElement sections = await GetAsync("/library/sections").ConfigureAwait(false);
            return sections.Elements("Directory").Select(d => new Directory(d)).ToList();
        }

        public Task<List<Video>> GetLibrarySectionRecentAsync(string key)
        {
            return GetVideosAsync("/library/sections/" + key + "/recentlyAdded?includeGuids=1");
        }

        public Task<List<Video>> GetLibrarySectionAllAsync(string key)
        {
            return GetVideosAsync("/library/sections/" + key + "/all?includeGuids=1");
        }

        private async Task<List<Video>> GetVideosAsync(string path)
        {
            XElement container = await GetAsync(path).ConfigureAwait(false);
            return container.Elements("Video").Select(v => new Video(v, this)).ToList();
        }

        private async Task<XElement> GetAsync(string path)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(User.AuthenticationToken))
                headers["X-Plex-Token"] = User.AuthenticationToken.Trim();
            return XElement.Parse(await restConnection.GetAsync(ConnectionUri + path, headers).ConfigureAwait(false));
        }
    }
}
