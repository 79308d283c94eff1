// Stands in for JimBobBennett.RestAndRelaxForPlex's TMDb connection and cache (and, plain, the
// TheTVDB cache): finds a movie on TMDb (api.themoviedb.org, v3) by title and year, or by a known
// TMDb id, and reads its IMDb id. TMDb answers in JSON, read here as XML.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using JimBobBennett.JimLib.Xamarin.Network;
using JimBobBennett.RestAndRelaxForPlex.Connection;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects;

namespace JimBobBennett.RestAndRelaxForPlex.Connection
{
    public class TmdbConnection
    {
        private const string BaseUrl = "https://api.themoviedb.org/3/";
        private readonly RestConnection restConnection;
        private readonly string apiKey;

        public TmdbConnection(RestConnection restConnection, string apiKey)
        {
            this.restConnection = restConnection;
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Returns the movie's ids, or null when TMDb finds no such movie.
        /// </summary>
        internal async Task<ExternalIds> GetMovieIdsAsync(string title, int year, string tmdbId)
        {
            if (string.IsNullOrEmpty(tmdbId))
            {
                XElement found = await GetAsync("search/movie?query=" + System.Uri.EscapeDataString(title ?? "") + (year > 0 ? "&year=" + year : "")).ConfigureAwait(false);
                tmdbId = found.Element("results")?.Elements("item").FirstOrDefault()?.Element("id")?.Value;
                if (tmdbId == null)
                    return null;
            }
            XElement movie = await GetAsync("movie/" + tmdbId).ConfigureAwait(false);
            return new ExternalIds { TmdbId = tmdbId, ImdbId = movie.Element("imdb_id")?.Value };
        }

        private async Task<XElement> GetAsync(string resource)
        {
            string json = await restConnection.GetAsync(BaseUrl + resource + (resource.Contains("?") ? "&" : "?") + "api_key=" + apiKey, null).ConfigureAwait(false);
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }
    }
}

namespace JimBobBennett.RestAndRelaxForPlex.Caches
{
    public class TmdbCache
    {
        private readonly TmdbConnection connection;
        private readonly Dictionary<string, ExternalIds> found = new Dictionary<string, ExternalIds>();

        public TmdbCache(TmdbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Fills the ids the video lacks; a movie is asked for once per title and year.
        /// </summary>
        internal async Task PopulateAsync(Video video)
        {
            string key = video.Title + " (" + video.Year + ")";
            ExternalIds ids;
            lock (found)
                found.TryGetValue(key, out ids);
            if (ids == null)
            {
                ids = await connection.GetMovieIdsAsync(video.Title, video.Year, video.ExternalIds.TmdbId).ConfigureAwait(false);
                if (ids == null)
                    return;
                lock (found)
                    found[key] = ids;
            }
            if (string.IsNullOrWhiteSpace(video.ExternalIds.ImdbId))
                video.ExternalIds.ImdbId = ids.ImdbId;
            if (string.IsNullOrWhiteSpace(video.ExternalIds.TmdbId))
                video.ExternalIds.TmdbId = ids.TmdbId;
        }
    }

    public class TvdbCache
    {
        public TvdbCache(TvdbConnection connection)
        {
        }
    }
}
