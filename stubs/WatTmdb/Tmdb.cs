// Stand-in for the WatTmdb library's TMDb v3 client (WatTmdb.V3.Tmdb), written from MoviePoster's calls:
// each method is one HTTP GET against the TMDb v3 REST API with the api key, its JSON mapped with Newtonsoft.Json.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WatTmdb.V3
{
    public class Tmdb
    {
        // Address of the API; every request path is appended to it.
        public static string ApiBaseUrl = "https://api.themoviedb.org/3/";

        public string ApiKey { get; private set; }
        // Used when a call passes no language of its own ("" or null).
        public string Language { get; private set; }

        public Tmdb(string apiKey) : this(apiKey, null) { }

        public Tmdb(string apiKey, string language)
        {
            ApiKey = apiKey;
            Language = language;
        }

        public TmdbConfiguration GetConfiguration() { return Get<TmdbConfiguration>("configuration", null); }

        public TmdbGenre GetGenreList(string language) { return Get<TmdbGenre>("genre/movie/list", language); }

        public TmdbListItem GetList(string listId) { return Get<TmdbListItem>("list/" + listId, null); }

        // The details carry the trailers (videos) and the certifications (release_dates) in the same reply.
        public TmdbMovie GetMovieInfo(int id, string language = null) { return Get<TmdbMovie>("movie/" + id, language, "&append_to_response=videos,release_dates"); }

        // TMDb's movie details take an IMDb id ("tt...") in place of the TMDb id.
        public TmdbMovie GetMovieByIMDB(string imdbId, string language = null) { return Get<TmdbMovie>("movie/" + imdbId, language, "&append_to_response=videos,release_dates"); }

        public TmdbMovieImages GetMovieImages(int id, string language) { return Get<TmdbMovieImages>("movie/" + id + "/images", language); }

        public TmdbMovieReleases GetMovieReleases(int id) { return Get<TmdbMovieReleases>("movie/" + id + "/release_dates", null); }

        public TmdbCollection GetCollectionInfo(int id, string language) { return Get<TmdbCollection>("collection/" + id, language); }

        public TmdbRecommendedMovies GetRecommendedMovies(int id, int page, string language) { return Get<TmdbRecommendedMovies>("movie/" + id + "/recommendations", language, "&page=" + page); }

        public TmdbSimilarMovies GetSimilarMovies(int id, int page, string language) { return Get<TmdbSimilarMovies>("movie/" + id + "/similar", language, "&page=" + page); }

        public TmdbUpcoming GetUpcomingMovies(int page, string language = null) { return Get<TmdbUpcoming>("movie/upcoming", language, "&page=" + page); }

        public TmdbNowPlaying GetNowPlayingMovies(int page, string language = null) { return Get<TmdbNowPlaying>("movie/now_playing", language, "&page=" + page); }

        public TmdbTopRated GetTopRatedMovies(int page, string language = null) { return Get<TmdbTopRated>("movie/top_rated", language, "&page=" + page); }

        public TmdbPopular GetPopularMovies(int page, string language = null) { return Get<TmdbPopular>("movie/popular", language, "&page=" + page); }

        public TmdbMovieSearch SearchMovie(string query, int page, string language, bool? includeAdult, int? year)
        {
            string extra = "&query=" + Uri.EscapeDataString(query) + "&page=" + page;
            if (includeAdult != null) extra += "&include_adult=" + (includeAdult.Value ? "true" : "false");
            if (year != null) extra += "&year=" + year;
            return Get<TmdbMovieSearch>("search/movie", language, extra);
        }

        public TmdbTvSearch SearchTV(string query, int page, string language) { return Get<TmdbTvSearch>("search/tv", language, "&query=" + Uri.EscapeDataString(query) + "&page=" + page); }

        public TmdbTv GetTVInfo(int id, string language = null) { return Get<TmdbTv>("tv/" + id, language); }

        public TmdbTvExternal GetTVExternal(int id, string language = null) { return Get<TmdbTvExternal>("tv/" + id + "/external_ids", language); }

        public TmdbTvImages GetTVImages(int id, string language) { return Get<TmdbTvImages>("tv/" + id + "/images", language); }

        // An error reply (TMDb answers {"status_code":..,"status_message":".."} with a 4xx/5xx status)
        // throws, with TMDb's message; callers catch it per title.
        private T Get<T>(string path, string language, string extra = null)
        {
            string lang = string.IsNullOrEmpty(language) ? Language : language;
            string url = ApiBaseUrl + path + "?api_key=" + Uri.EscapeDataString(ApiKey ?? "")
                + (string.IsNullOrEmpty(lang) ? "" : "&language=" + Uri.EscapeDataString(lang)) + extra;
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(client.DownloadString(url));
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    HttpWebResponse response = (HttpWebResponse)e.Response;
                    string message;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string body = reader.ReadToEnd();
                        try { message = (string)JObject.Parse(body)["status_message"] ?? body; }
                        catch (JsonException) { message = body; }
                    }
                    throw new WebException("TMDb " + (int)response.StatusCode + ": " + message, e, e.Status, response);
                }
            }
        }
    }
}
