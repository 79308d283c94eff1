// Stand-in for the XBMCRPC client library (Kodi/XBMC JSON-RPC), written from the calls in
// XbmcMediaInterface: posts JSON-RPC 2.0 requests to http://host:port/jsonrpc with basic auth
// and maps the "result" of each reply onto the types in Types.cs with Newtonsoft.Json.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace XBMCRPC
{
    public class Client
    {
        static readonly HttpClient http = new HttpClient();
        static readonly object logLock = new object();
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        });
        readonly string baseUri;
        readonly AuthenticationHeaderValue auth;
        int requestId;

        public bool logtoconsole { get; set; }
        public bool logtofile { get; set; }
        /// <summary>Extra attempts after a failed request.</summary>
        public int retryCount { get; set; }

        public PlayerApi Player { get; }
        public ApplicationApi Application { get; }
        public XbmcApi XBMC { get; }
        public PlaylistApi Playlist { get; }
        public VideoLibraryApi VideoLibrary { get; }
        public VideoLibrary12Api VideoLibrary12 { get; }
        public AudioLibraryApi AudioLibrary { get; }
        public AudioLibrary12Api AudioLibrary12 { get; }

        public Client(string host, int port, string user, string password)
        {
            baseUri = "http://" + host + ":" + port + "/";
            if (!string.IsNullOrEmpty(user))
                auth = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            Player = new PlayerApi(this);
            Application = new ApplicationApi(this);
            XBMC = new XbmcApi(this);
            Playlist = new PlaylistApi(this);
            VideoLibrary = new VideoLibraryApi(this);
            VideoLibrary12 = new VideoLibrary12Api(this);
            AudioLibrary = new AudioLibraryApi(this);
            AudioLibrary12 = new AudioLibrary12Api(this);
        }

        /// <summary>Sends one JSON-RPC request and returns its "result" as T; a JSON-RPC error throws.</summary>
        internal async Task<T> Call<T>(string method, object parameters)
        {
            var request = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["id"] = Interlocked.Increment(ref requestId) };
            if (parameters != null)
                request["params"] = JObject.FromObject(parameters, serializer);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    string reply = await Send(HttpMethod.Post, "jsonrpc", request.ToString(Formatting.None)).ConfigureAwait(false);
                    Log(method + " -> " + reply);
                    JObject response = JObject.Parse(reply);
                    // A JSON-RPC 2.0 error object also carries a code and optional data, but only
                    // its message is kept in the exception thrown here.
                    if (response["error"] != null)
                        throw new InvalidOperationException(method + ": " + response["error"]["message"]);
                    JToken result = response["result"];
                    return result == null || result.Type == JTokenType.Null ? default(T) : result.ToObject<T>(serializer);
                }
                catch (Exception ex) when (attempt < retryCount)
                {
                    Log(method + " failed, retrying: " + ex.Message);
                }
            }
        }

        async Task<string> Send(HttpMethod verb, string path, string body)
        {
            using (var message = new HttpRequestMessage(verb, baseUri + path))
            {
                message.Headers.Authorization = auth;
                if (body != null)
                    message.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await http.SendAsync(message).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>Downloads an image through Kodi's web server (/image/ followed by the escaped Kodi path).</summary>
        public async Task<Stream> GetImageStream(string path)
        {
            using (var message = new HttpRequestMessage(HttpMethod.Get, baseUri + "image/" + Uri.EscapeDataString(path)))
            {
                message.Headers.Authorization = auth;
                using (HttpResponseMessage response = await http.SendAsync(message).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                }
            }
        }

        void Log(string line)
        {
            if (logtoconsole)
                Console.WriteLine("XBMCRPC " + line);
            if (logtofile)
                lock (logLock)
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "XBMCRPC.log"), DateTime.Now + " " + line + Environment.NewLine);
        }
    }

    public class PlayerApi
    {
        readonly Client c;
        internal PlayerApi(Client client) { c = client; }
        public Task<Methods.Player.GetActivePlayersResponse[]> GetActivePlayers() => c.Call<Methods.Player.GetActivePlayersResponse[]>("Player.GetActivePlayers", null);
        public Task<Methods.Player.GetItemResponse> GetItem(int playerid, List.Fields.All properties) => c.Call<Methods.Player.GetItemResponse>("Player.GetItem", new { playerid, properties });
    }

    public class ApplicationApi
    {
        readonly Client c;
        internal ApplicationApi(Client client) { c = client; }
        public Task<Application.Property.Value> GetProperties(Application.Property.Name[] properties) => c.Call<Application.Property.Value>("Application.GetProperties", new { properties });
    }

    public class XbmcApi
    {
        readonly Client c;
        internal XbmcApi(Client client) { c = client; }
        public Task<JObject> GetInfoLabels(string[] labels) => c.Call<JObject>("XBMC.GetInfoLabels", new { labels });
    }

    public class PlaylistApi
    {
        readonly Client c;
        internal PlaylistApi(Client client) { c = client; }
        public Task<Methods.Playlist.GetItemsResponse> GetItems(int playlistid, List.Fields.All properties, List.Limits limits, object sort) => c.Call<Methods.Playlist.GetItemsResponse>("Playlist.GetItems", new { playlistid, properties, limits, sort });
    }

    public class VideoLibraryApi
    {
        readonly Client c;
        internal VideoLibraryApi(Client client) { c = client; }
        public Task<Methods.VideoLibrary.GetMovieDetailsResponse> GetMovieDetails(int movieid, Video.Fields.Movie properties) => c.Call<Methods.VideoLibrary.GetMovieDetailsResponse>("VideoLibrary.GetMovieDetails", new { movieid, properties });
        public Task<Methods.VideoLibrary.GetEpisodeDetailsResponse> GetEpisodeDetails(int episodeid, Video.Fields.Episode properties) => c.Call<Methods.VideoLibrary.GetEpisodeDetailsResponse>("VideoLibrary.GetEpisodeDetails", new { episodeid, properties });
        public Task<Methods.VideoLibrary.GetTVShowDetailsResponse> GetTVShowDetails(int tvshowid, Video.Fields.TVShow properties) => c.Call<Methods.VideoLibrary.GetTVShowDetailsResponse>("VideoLibrary.GetTVShowDetails", new { tvshowid, properties });
    }

    public class VideoLibrary12Api
    {
        readonly Client c;
        internal VideoLibrary12Api(Client client) { c = client; }
        public Task<Methods12.VideoLibrary12.GetMovieDetailsResponse> GetMovieDetails(int movieid, Video12.Fields.Movie properties) => c.Call<Methods12.VideoLibrary12.GetMovieDetailsResponse>("VideoLibrary.GetMovieDetails", new { movieid, properties });
        public Task<Methods12.VideoLibrary12.GetEpisodeDetailsResponse> GetEpisodeDetails(int episodeid, Video12.Fields.Episode properties) => c.Call<Methods12.VideoLibrary12.GetEpisodeDetailsResponse>("VideoLibrary.GetEpisodeDetails", new { episodeid, properties });
        public Task<Methods12.VideoLibrary12.GetTVShowDetailsResponse> GetTVShowDetails(int tvshowid, Video12.Fields.TVShow12 properties) => c.Call<Methods12.VideoLibrary12.GetTVShowDetailsResponse>("VideoLibrary.GetTVShowDetails", new { tvshowid, properties });
        public Task<Methods12.VideoLibrary12.GetMoviesResponse> GetMovies(Video12.Fields.Movie properties, List.Limits limits, object sort) => c.Call<Methods12.VideoLibrary12.GetMoviesResponse>("VideoLibrary.GetMovies", new { properties, limits, sort });
        public Task<Methods12.VideoLibrary12.GetRecentlyAddedMoviesResponse> GetRecentlyAddedMovies(Video12.Fields.Movie properties, List.Limits limits, object sort) => c.Call<Methods12.VideoLibrary12.GetRecentlyAddedMoviesResponse>("VideoLibrary.GetRecentlyAddedMovies", new { properties, limits, sort });
    }

    public class AudioLibraryApi
    {
        readonly Client c;
        internal AudioLibraryApi(Client client) { c = client; }
        public Task<Methods.AudioLibrary.GetSongDetailsResponse> GetSongDetails(int songid, Audio.Fields.Song properties) => c.Call<Methods.AudioLibrary.GetSongDetailsResponse>("AudioLibrary.GetSongDetails", new { songid, properties });
    }

    public class AudioLibrary12Api
    {
        readonly Client c;
        internal AudioLibrary12Api(Client client) { c = client; }
        public Task<Methods12.AudioLibrary12.GetSongDetailsResponse> GetSongDetails(int songid, Audio12.Fields.Song properties) => c.Call<Methods12.AudioLibrary12.GetSongDetailsResponse>("AudioLibrary.GetSongDetails", new { songid, properties });
    }

    /// <summary>A "properties" list sent with a request; AllFields asks for every field the matching details type maps.</summary>
    public class FieldList<T> : System.Collections.Generic.List<T>
    {
        protected static L All<L>() where L : FieldList<T>, new()
        {
            var list = new L();
            list.AddRange((T[])Enum.GetValues(typeof(T)));
            return list;
        }
    }
}
