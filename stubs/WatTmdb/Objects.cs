// Stand-in for the WatTmdb library's result types (WatTmdb.V3): the TMDb v3 JSON replies, with the fields
// MoviePoster reads; names follow TMDb's JSON so Newtonsoft.Json maps them directly.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WatTmdb.V3
{
    public class TmdbConfiguration
    {
        public ConfigImages images { get; set; }
    }

    public class ConfigImages
    {
        public string base_url { get; set; }
    }

    public class MovieGenre
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class TmdbGenre
    {
        public List<MovieGenre> genres { get; set; }
    }

    public class ProductionCompany
    {
        public string name { get; set; }
    }

    public class ProductionCountry
    {
        public string iso_3166_1 { get; set; }
    }

    public class BelongsToCollection
    {
        public int id { get; set; }
    }

    public class MovieVideo
    {
        public string key { get; set; }
        public string site { get; set; }
        public string type { get; set; }
    }

    public class MovieVideos
    {
        public List<MovieVideo> results { get; set; }
    }

    public class TmdbMovie
    {
        public int id { get; set; }
        public string imdb_id { get; set; }
        public string title { get; set; }
        public string tagline { get; set; }
        public string overview { get; set; }
        public string release_date { get; set; }
        public int? runtime { get; set; }
        public string poster_path { get; set; }
        public string backdrop_path { get; set; }
        public string homepage { get; set; }
        public double vote_average { get; set; }
        public int vote_count { get; set; }
        public List<MovieGenre> genres { get; set; }
        public List<ProductionCompany> production_companies { get; set; }
        public List<ProductionCountry> production_countries { get; set; }
        public BelongsToCollection belongs_to_collection { get; set; }
        public MovieVideos videos { get; set; }
        public TmdbMovieReleases release_dates { get; set; }
    }

    public class TmdbTv
    {
        public int id { get; set; }
        public string name { get; set; }
        public string overview { get; set; }
        public string first_air_date { get; set; }
        public List<int> episode_run_time { get; set; }
        public string poster_path { get; set; }
        public string backdrop_path { get; set; }
        public string homepage { get; set; }
        public double vote_average { get; set; }
        public int vote_count { get; set; }
        public List<MovieGenre> genres { get; set; }
        public List<ProductionCompany> networks { get; set; }
    }

    public class TmdbTvExternal
    {
        public string imdb_id { get; set; }
        public string tvdb_id { get; set; }
    }

    public class Poster
    {
        public string file_path { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Backdrop
    {
        public string file_path { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class TmdbMovieImages
    {
        public List<Backdrop> backdrops { get; set; }
        public List<Poster> posters { get; set; }
    }

    public class TmdbTvImages
    {
        public List<Backdrop> backdrops { get; set; }
    }

    public class ReleaseDate
    {
        public string certification { get; set; }
    }

    // One country of /movie/{id}/release_dates; its certification is the first one given.
    public class ReleaseCountry
    {
        public string iso_3166_1 { get; set; }
        public List<ReleaseDate> release_dates { get; set; }

        /// <summary>
        /// Computed here and never read from the JSON, because TMDb's /release_dates reply gives a
        /// certification for each release date, not for each country.
        /// </summary>
        public string certification
        {
            get
            {
                foreach (ReleaseDate d in release_dates ?? new List<ReleaseDate>())
                    if (!string.IsNullOrEmpty(d.certification)) return d.certification;
                return "";
            }
        }
    }

    public class TmdbMovieReleases
    {
        [JsonProperty("results")]
        public List<ReleaseCountry> countries { get; set; }
    }

    public class CollectionPart
    {
        public int id { get; set; }
        public string title { get; set; }
    }

    public class TmdbCollection
    {
        public List<CollectionPart> parts { get; set; }
    }

    public class ListMovie
    {
        public int id { get; set; }
    }

    public class TmdbListItem
    {
        public string description { get; set; }
        public List<ListMovie> items { get; set; }
    }

    // A movie in a paged reply (lists, search, similar, recommended).
    public class MovieSummary
    {
        public int id { get; set; }
        public string title { get; set; }
    }

    public class UpcomingResult : MovieSummary { }
    public class NowPlaying : MovieSummary { }
    public class TopRated : MovieSummary { }
    public class PopularMovie : MovieSummary { }
    public class MovieResult : MovieSummary { }
    public class RecommendedMovie : MovieSummary { }
    public class SimilarMovie : MovieSummary { }

    public class TvResult
    {
        /// <summary>
        /// TMDb sends this id as a number, and Newtonsoft.Json stores it here as its digit string,
        /// for example 1399 becomes "1399".
        /// </summary>
        public string id { get; set; }
    }

    public class TmdbPage<T>
    {
        public int total_pages { get; set; }
        public List<T> results { get; set; }
    }

    public class TmdbUpcoming : TmdbPage<UpcomingResult> { }
    public class TmdbNowPlaying : TmdbPage<NowPlaying> { }
    public class TmdbTopRated : TmdbPage<TopRated> { }
    public class TmdbPopular : TmdbPage<PopularMovie> { }
    public class TmdbMovieSearch : TmdbPage<MovieResult> { }
    public class TmdbRecommendedMovies : TmdbPage<RecommendedMovie> { }
    public class TmdbSimilarMovies : TmdbPage<SimilarMovie> { }
    public class TmdbTvSearch : TmdbPage<TvResult> { }
}
