// Stand-in for the SonarrSharp library (Sonarr API client), written from MoviePoster's call: the series list
// is one HTTP GET of Sonarr's v3 API at the configured host and port, with the api key in X-Api-Key.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SonarrSharp.Models;

namespace SonarrSharp
{
    public class SonarrClient
    {
        internal readonly string ApiUrl;
        internal readonly string ApiKey;

        public SonarrClient(string host, int port, string apiKey, string urlBase = null, bool useSsl = false)
        {
            ApiUrl = (useSsl ? "https://" : "http://") + host + ":" + port + (urlBase ?? "") + "/api/v3/";
            ApiKey = apiKey;
            Series = new SeriesEndpoint(this);
        }

        public SeriesEndpoint Series { get; private set; }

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

    public class SeriesEndpoint
    {
        private readonly SonarrClient client;

        internal SeriesEndpoint(SonarrClient client) { this.client = client; }

        public Task<List<Series>> GetSeries(bool includeSeasonImages)
        {
            return client.GetAsync<List<Series>>("series?includeSeasonImages=" + (includeSeasonImages ? "true" : "false"));
        }
    }
}

namespace SonarrSharp.Models
{
    public class Series
    {
        public string Title { get; set; }
        public string ImdbId { get; set; }
    }
}
