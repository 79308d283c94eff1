// Stand-in for the RadarrSharp library (Radarr API client), written from MoviePoster's call: the missing
// (wanted) movies are one HTTP GET of Radarr's v3 API at the configured host and port, api key in X-Api-Key.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RadarrSharp.Models;

namespace RadarrSharp
{
    public class RadarrClient
    {
        internal readonly string ApiUrl;
        internal readonly string ApiKey;

        public RadarrClient(string host, int port, string apiKey, string urlBase = null, bool useSsl = false)
        {
            ApiUrl = (useSsl ? "https://" : "http://") + host + ":" + port + (urlBase ?? "") + "/api/v3/";
            ApiKey = apiKey;
            Wanted = new WantedEndpoint(this);
        }

        public WantedEndpoint Wanted { get; private set; }

        internal async Task<T> GetAsync<T>(string path)
        {
            using (HttpClient http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("X-Api-Key", ApiKey);
                HttpResponseMessage response = await http.GetAsync(ApiUrl + path).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }

    public class WantedEndpoint
    {
        private readonly RadarrClient client;

        internal WantedEndpoint(RadarrClient client) { this.client = client; }

        public Task<Wanted> GetMissing(int page, int pageSize)
        {
            return client.GetAsync<Wanted>("wanted/missing?page=" + page + "&pageSize=" + pageSize);
        }
    }
}

namespace RadarrSharp.Models
{
    /// <summary>
    /// Only Records is mapped here, so the page, pageSize and totalRecords fields that Radarr's
    /// wanted/missing reply also carries are dropped.
    /// </summary>
    public class Wanted
    {
        public List<Movie> Records { get; set; }
    }

    public class Movie
    {
        public string ImdbId { get; set; }
    }
}
