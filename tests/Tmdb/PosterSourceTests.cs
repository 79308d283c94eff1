using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using MoviePoster;
using MoviePosterCommon;
using PosterUtilities;
using Tests.MoviePoster;
using WatTmdb.V3;
using xbox360MediaInterface;
using Xunit;

namespace Tests.Tmdb
{
    // The poster sources through MoviePoster's own code (PosterController's list builders, nfo_tools),
    // against a stand-in for TMDb, Sonarr, Radarr and GiantBomb. The controller is made without its
    // constructor; the fields the list builders read are set as start() sets them. Only cache=false:
    // writing posters to the cache (nfo_tools.cacheMovie) needs WPF's JPEG encoder.
    [Collection("MoviePoster")]
    public class PosterSourceTests : EnvTest, System.IDisposable
    {
        readonly StandIn server = new StandIn();
        readonly PosterController pc = (PosterController)FormatterServices.GetUninitializedObject(typeof(PosterController));

        public PosterSourceTests()
        {
            WatTmdb.V3.Tmdb.ApiBaseUrl = server.Url + "/3/";
            giantBomb.ApiBaseUrl = server.Url + "/api/";
            File.WriteAllText(locations.blacklistLocation, "tt0000023\n");
            Set(pc, "tmdb", new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, "en"));
            Set(pc, "blackListedMovies", New("customList", locations.blacklistLocation));
            pc.statusMessages = new FixedSizedQueue<statusMessage>(15);
            foreach (string source in new[] { "sonarr", "radarr" })
            {
                Settings[source + "Server"] = server.Host;
                Settings[source + "Port"] = server.Port;
                Settings[source + "ApiKey"] = source.ToUpper() + "KEY";
            }
        }

        public new void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        static string Movie(int id, string country, string poster = null) =>
            "{\"id\":" + id + ",\"imdb_id\":\"tt00000" + id + "\",\"title\":\"Title " + id + "\",\"tagline\":\"Line " + id + "\",\"release_date\":\"2023-12-24\","
            + "\"runtime\":142,\"poster_path\":" + (poster == null ? "null" : "\"" + poster + "\"") + ",\"backdrop_path\":\"/b" + id + ".jpg\",\"genres\":[{\"id\":18,\"name\":\"Drama\"}],"
            + "\"production_countries\":[{\"iso_3166_1\":\"" + country + "\"}],\"videos\":{\"results\":[{\"key\":\"clip\",\"site\":\"YouTube\",\"type\":\"Teaser\"},"
            + "{\"key\":\"trail" + id + "\",\"site\":\"YouTube\",\"type\":\"Trailer\"}]},\"release_dates\":{\"results\":[{\"iso_3166_1\":\"DE\",\"release_dates\":[{\"certification\":\"12\"}]},"
            + "{\"iso_3166_1\":\"US\",\"release_dates\":[{\"certification\":\"\"},{\"certification\":\"R\"}]}]}}";

        // getTMDBMoviesList("Upcoming"): page 1 gives total_pages; pages 1 .. total_pages are read up
        // to upcomingPageLimit; each result is looked up in full and kept unless blacklisted or from a
        // country not in tmdbProductionCountries.
        [Fact]
        public void UpcomingPagesBecomeThePosterList()
        {
            Settings["upcomingPageLimit"] = 5;
            Settings["tmdbProductionCountries"] = new StringCollection { "US" };
            server.Answer("/3/movie/upcoming?page=1", "{\"total_pages\":2,\"results\":[{\"id\":11}]}")
                  .Answer("/3/movie/upcoming?page=2", "{\"total_pages\":2,\"results\":[{\"id\":22},{\"id\":23},{\"id\":24}]}")
                  .Answer("/3/movie/11", Movie(11, "US")).Answer("/3/movie/22", Movie(22, "US"))
                  .Answer("/3/movie/23", Movie(23, "US")).Answer("/3/movie/24", Movie(24, "FR"));

            List<posterListObject> list = pc.getTMDBMoviesList("Upcoming", false);

            Assert.Equal(new[] { "tt0000011 Title 11 tmdb_upcoming", "tt0000022 Title 22 tmdb_upcoming" }, list.ConvertAll(l => l.posterid + " " + l.title + " " + l.source));
            Assert.Equal(7, server.Requests.Count);   // page 1 twice, the last page 2, four movies
            Assert.All(server.Requests, r => Assert.Contains("api_key=" + APIKeys.tmdbkey + "&language=en", r));
        }

        // nfo_tools.cacheMovieFromTMDB (getPosterDisplayObjectByIMDB, the web remote's add): the poster
        // from TMDb by IMDb id, a "_n" copy suffix left off the lookup. A title without a poster image
        // is returned uncached (with one, the image download and cache write need WPF).
        [Fact]
        public void LookupByImdbIdGivesThePoster()
        {
            server.Answer("/3/movie/tt0000033", Movie(33, "US"));

            PosterDisplayObject pdo = nfo_tools.cacheMovieFromTMDB(pc.statusMessages, "tt0000033_2", false, "fr");

            Assert.Equal(new object[] { "tt0000033_2", 33, "Title 33", 2023, "Line 33", null, "/b33.jpg", "142", "Drama", "trail33", PosterDisplayTrailerType.YOUTUBE, "R" },
                new object[] { pdo.imdbid, pdo.tmdbid, pdo.title, pdo.year, pdo.tagline, pdo.thumbnail, pdo.background, pdo.runtime, pdo.genre, pdo.trailerURL, pdo.trailerType, pdo.mpaaRating });
            Assert.Contains("&language=fr&append_to_response=videos,release_dates", server.Requests[0]);
            Assert.False(nfo_tools.isCached("tt0000033_2"));
        }

        // getSonarrTVList: Sonarr's series, each found on TMDb by title and matched by IMDb id, listed
        // under the TMDb TV id.
        [Fact]
        public void SonarrSeriesBecomeTvEntries()
        {
            server.Answer("/api/v3/series?includeSeasonImages=false", "[{\"title\":\"Show\",\"imdbId\":\"tt0000044\"}]")
                  .Answer("/3/search/tv?query=Show", "{\"results\":[{\"id\":44},{\"id\":45}]}")
                  .Answer("/3/tv/44/external_ids", "{\"imdb_id\":\"tt0000044\",\"tvdb_id\":7}")
                  .Answer("/3/tv/45/external_ids", "{\"imdb_id\":\"tt0000045\"}")
                  .Answer("/3/tv/44", "{\"id\":44,\"name\":\"Show\",\"first_air_date\":\"2010-01-02\",\"poster_path\":\"/s.jpg\"}");

            List<posterListObject> list = pc.getSonarrTVList(false);

            Assert.Equal(new[] { "44 Show sonarr" }, list.ConvertAll(l => l.posterid + " " + l.title + " " + l.source));
            Assert.Equal("/api/v3/series?includeSeasonImages=false SONARRKEY", server.Requests[0]);
        }

        // getRadarrMovieList: Radarr's first 30 missing movies, each looked up on TMDb. TMDb's error
        // reply for one ends the loop; the movies found so far are kept.
        [Fact]
        public void RadarrMissingMoviesUpToATmdbError()
        {
            server.Answer("/api/v3/wanted/missing?page=1&pageSize=30", "{\"page\":1,\"records\":[{\"title\":\"A\",\"imdbId\":\"tt0000055\"},"
                    + "{\"title\":\"B\",\"imdbId\":\"tt9999999\"},{\"title\":\"C\",\"imdbId\":\"tt0000066\"}]}")
                  .Answer("/3/movie/tt0000055", Movie(55, "US")).Answer("/3/movie/tt0000066", Movie(66, "US"))
                  .Answer("/3/movie/tt9999999", "{\"success\":false,\"status_code\":34,\"status_message\":\"The resource you requested could not be found.\"}", 404);

            List<posterListObject> list = pc.getRadarrMovieList(false);

            Assert.Equal(new[] { "tt0000055 Title 55 radarr" }, list.ConvertAll(l => l.posterid + " " + l.title + " " + l.source));
            Assert.Equal("/api/v3/wanted/missing?page=1&pageSize=30 RADARRKEY", server.Requests[0]);
            Assert.Equal(3, server.Requests.Count);
        }

        // getPosterDisplayObjectByGameID (/showgame): a GiantBomb game becomes a game poster keyed
        // "gdb<id>". The cover is not to be had here, so the poster comes without an image (a cover
        // would be made into a WPF image).
        [Fact]
        public void GiantBombGameBecomesGamePoster()
        {
            string cover = server.Url + "/img/halo.jpg";
            server.Answer("/api/game/3030-20710/", "{\"status_code\":1,\"results\":{\"id\":20710,\"name\":\"Halo 3\",\"original_release_date\":\"2007-09-25\","
                + "\"image\":{\"super_url\":\"" + cover + "\",\"thumb_url\":\"" + cover + "\"},\"developers\":[{\"name\":\"Bungie\"}],"
                + "\"original_game_rating\":[{\"name\":\"PEGI: 16+\"},{\"name\":\"ESRB: M\"}]}}");

            PosterDisplayObject pdo = PosterController.getPosterDisplayObjectByGameID(20710);

            Assert.Equal(new object[] { "gdb20710", "Halo 3", "Bungie", "M", new System.DateTime(2007, 9, 25), cover, PosterDisplayMediaType.GAME, null },
                new object[] { pdo.imdbid, pdo.title, pdo.studio, pdo.mpaaRating, pdo.released, pdo.thumbnail, pdo.type, Get(pdo, "poster") });
            Assert.Contains("api_key=" + giantBomb.ApiKey + "&format=json", server.Requests[0]);
            Assert.Equal("/img/halo.jpg ", server.Requests[1]);
        }
    }
}
