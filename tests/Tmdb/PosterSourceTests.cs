using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using MoviePosterCommon;
using WatTmdb.V3;
using xbox360MediaInterface;
using Xunit;

namespace Tests.Tmdb
{
    // The poster sources as MoviePoster's PosterController and nfo_tools call them (008 is a WPF
    // program the tests cannot start): TMDb, Sonarr, Radarr and GiantBomb, each against a stand-in.
    public class PosterSourceTests : IDisposable
    {
        readonly StandIn server = new StandIn();

        public PosterSourceTests()
        {
            WatTmdb.V3.Tmdb.ApiBaseUrl = server.Url + "/3/";
            giantBomb.ApiBaseUrl = server.Url + "/api/";
        }

        public void Dispose() => server.Dispose();

        static string Movie(int id, string imdb, string title, string date, string tagline) =>
            "{\"id\":" + id + ",\"imdb_id\":\"" + imdb + "\",\"title\":\"" + title + "\",\"tagline\":\"" + tagline + "\",\"release_date\":\"" + date
            + "\",\"runtime\":142,\"poster_path\":\"/p" + id + ".jpg\",\"backdrop_path\":\"/b" + id + ".jpg\",\"genres\":[{\"id\":18,\"name\":\"Drama\"}],"
            + "\"production_countries\":[{\"iso_3166_1\":\"US\"}],\"videos\":{\"results\":[{\"key\":\"clip" + id + "\",\"site\":\"YouTube\",\"type\":\"Teaser\"},"
            + "{\"key\":\"trail" + id + "\",\"site\":\"YouTube\",\"type\":\"Trailer\"}]},\"release_dates\":{\"results\":[{\"iso_3166_1\":\"DE\",\"release_dates\":[{\"certification\":\"12\"}]},"
            + "{\"iso_3166_1\":\"US\",\"release_dates\":[{\"certification\":\"\"},{\"certification\":\"R\"}]}]}}";

        // getTMDBMoviesList("Upcoming"): page 1 gives total_pages, pages 1 .. total_pages-1 are read,
        // each result is looked up in full and becomes a list entry and a poster to cache.
        [Fact]
        public void UpcomingPagesBecomePosters()
        {
            server.Answer("/3/movie/upcoming?page=1", "{\"total_pages\":3,\"results\":[{\"id\":11}]}")
                  .Answer("/3/movie/upcoming?page=2", "{\"total_pages\":3,\"results\":[{\"id\":22}]}")
                  .Answer("/3/movie/11?append_to_response=videos,release_dates", Movie(11, "tt0000011", "First", "2024-05-01", "One line"))
                  .Answer("/3/movie/22?append_to_response=videos,release_dates", Movie(22, "tt0000022", "Second", "2023-12-24", "Two lines"));
            var tmdb = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, "de");
            var list = new List<posterListObject>();
            var posters = new List<PosterDisplayObject>();
            TmdbUpcoming first = tmdb.GetUpcomingMovies(1);
            for (int page = 1; page < first.total_pages; page++)
                foreach (UpcomingResult r in tmdb.GetUpcomingMovies(page).results)
                {
                    TmdbMovie movie = tmdb.GetMovieInfo(r.id, "");
                    list.Add(new posterListObject(movie.imdb_id, movie.title, "tmdb_upcoming", "", "", null));
                    posters.Add(new PosterDisplayObject(movie));
                }

            Assert.Equal(new[] { "tt0000011", "tt0000022" }, list.ConvertAll(l => l.posterid));
            PosterDisplayObject second = posters[1];
            Assert.Equal(new object[] { "Second", 2023, "Two lines", "/p22.jpg", "/b22.jpg", "142", "Drama", "tt0000022", 22 },
                new object[] { second.title, second.year, second.tagline, second.thumbnail, second.background, second.runtime, second.genre, second.imdbid, second.tmdbid });
            // The trailer is the first YouTube "Trailer"; the rating the US certification.
            Assert.Equal("trail22", second.trailerURL);
            Assert.Equal(PosterDisplayTrailerType.YOUTUBE, second.trailerType);
            Assert.Equal("R", second.mpaaRating);
            Assert.Equal("First", posters[0].title);
            // Every call carries the key; "" takes the client's language.
            Assert.All(server.Requests, r => Assert.Contains("api_key=" + APIKeys.tmdbkey + "&language=de", r));
            Assert.Equal(5, server.Requests.Count); // page 1 twice, as the 008 loop reads it
        }

        // nfo_tools.cacheMovieFromTMDB / Redbox: a title is looked up by its IMDb id.
        [Fact]
        public void LookupByImdbId()
        {
            server.Answer("/3/movie/tt0000033", Movie(33, "tt0000033", "Third", "1999-03-31", "Free your mind"));
            TmdbMovie movie = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, "en").GetMovieByIMDB("tt0000033", "fr");
            var pdo = new PosterDisplayObject(movie, "fr");
            Assert.Equal("Third", pdo.title);
            Assert.Equal(1999, pdo.year);
            Assert.Equal(33, pdo.tmdbid);
            Assert.Contains("&language=fr&append_to_response=videos,release_dates", server.Requests[0]);
        }

        // An error reply throws with TMDb's message: Redbox then lists the raw id and logs the
        // message, the Radarr loop stops there.
        [Fact]
        public void ErrorReplyThrowsWithTmdbsMessage()
        {
            server.Answer("/3/movie/tt9999999", "{\"success\":false,\"status_code\":34,\"status_message\":\"The resource you requested could not be found.\"}", 404);
            var e = Assert.Throws<WebException>(() => new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, "en").GetMovieByIMDB("tt9999999"));
            Assert.Equal("TMDb 404: The resource you requested could not be found.", e.Message);
        }

        // getSonarrTVList: Sonarr's series, each found on TMDb by title and matched by IMDb id.
        [Fact]
        public async Task SonarrSeriesBecomeTvPosters()
        {
            server.Answer("/api/v3/series?includeSeasonImages=false", "[{\"title\":\"Show\",\"imdbId\":\"tt0000044\"}]")
                  .Answer("/3/search/tv?query=Show", "{\"results\":[{\"id\":44},{\"id\":45}]}")
                  .Answer("/3/tv/44/external_ids", "{\"imdb_id\":\"tt0000044\",\"tvdb_id\":7}")
                  .Answer("/3/tv/45/external_ids", "{\"imdb_id\":\"tt0000045\"}")
                  .Answer("/3/tv/44", "{\"id\":44,\"name\":\"Show\",\"first_air_date\":\"2010-01-02\",\"poster_path\":\"/s.jpg\",\"networks\":[{\"name\":\"Net\"}]}");
            var sonarr = new SonarrSharp.SonarrClient(server.Host, server.Port, "SONARRKEY", null, false);
            SonarrSharp.Models.Series series = (await sonarr.Series.GetSeries(false))[0];
            var tmdb = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, "en");
            int tvid = 0;
            foreach (TvResult tv in tmdb.SearchTV(series.Title, 1, "en").results)
                if (tmdb.GetTVExternal(Convert.ToInt32(tv.id)).imdb_id == series.ImdbId)
                    tvid = Convert.ToInt32(tv.id);
            var pdo = new PosterDisplayObject(tmdb.GetTVInfo(tvid));

            Assert.Equal(new object[] { "44", "Show", 2010, "/s.jpg", "Net", PosterDisplayMediaType.TV },
                new object[] { pdo.imdbid, pdo.title, pdo.year, pdo.thumbnail, pdo.studio, pdo.type });
            Assert.Equal("/api/v3/series?includeSeasonImages=false SONARRKEY", server.Requests[0]);
        }

        // getRadarrMovieList: the first 30 missing movies of Radarr, each looked up on TMDb.
        [Fact]
        public async Task RadarrMissingMoviesBecomePosters()
        {
            server.Answer("/api/v3/wanted/missing?page=1&pageSize=30", "{\"page\":1,\"records\":[{\"title\":\"Fourth\",\"imdbId\":\"tt0000055\"}]}")
                  .Answer("/3/movie/tt0000055", Movie(55, "tt0000055", "Fourth", "2001-01-01", ""));
            var radarr = new RadarrSharp.RadarrClient(server.Host, server.Port, "RADARRKEY", null, false);
            var posters = new List<PosterDisplayObject>();
            foreach (RadarrSharp.Models.Movie m in (await radarr.Wanted.GetMissing(1, 30)).Records)
                posters.Add(new PosterDisplayObject(new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, "en").GetMovieByIMDB(m.ImdbId)));

            Assert.Equal("tt0000055 Fourth", posters[0].imdbid + " " + posters[0].title);
            Assert.Equal("/api/v3/wanted/missing?page=1&pageSize=30 RADARRKEY", server.Requests[0]);
        }

        // http_showGame / cacheGame: a game by its GiantBomb id becomes a game poster keyed "gdb<id>".
        [Fact]
        public void GiantBombGameBecomesGamePoster()
        {
            server.Answer("/api/game/3030-20710/", "{\"status_code\":1,\"results\":{\"id\":20710,\"name\":\"Halo 3\",\"original_release_date\":\"2007-09-25\","
                + "\"image\":{\"super_url\":\"http://img/halo.jpg\",\"thumb_url\":\"http://img/t.jpg\"},\"developers\":[{\"name\":\"Bungie\"}],"
                + "\"original_game_rating\":[{\"name\":\"PEGI: 16+\"},{\"name\":\"ESRB: M\"}]}}");
            var pdo = new PosterDisplayObject(giantBomb.getGamesDBByID(20710), false);

            Assert.Equal(new object[] { "gdb20710", "Halo 3", "Bungie", "M", new DateTime(2007, 9, 25), "http://img/halo.jpg", PosterDisplayMediaType.GAME },
                new object[] { pdo.imdbid, pdo.title, pdo.studio, pdo.mpaaRating, pdo.released, pdo.thumbnail, pdo.type });
            Assert.Contains("api_key=YOUR_GIANTBOMB_API_KEY&format=json", server.Requests[0]);
        }

        // The game search (web remote): with a platform, only games released on it are kept.
        [Fact]
        public void GameSearchKeepsThePlatformsGames()
        {
            server.Answer("/api/search/?resources=game&query=Halo%203", "{\"status_code\":1,\"results\":["
                + "{\"id\":1,\"name\":\"Halo 3\",\"platforms\":[{\"name\":\"Xbox 360\",\"abbreviation\":\"X360\"}]},"
                + "{\"id\":2,\"name\":\"Halo 3: ODST\",\"platforms\":[{\"name\":\"Xbox One\",\"abbreviation\":\"XONE\"}]}]}");
            Assert.Equal(new[] { "gdb1" }, giantBomb.getGamesDBByCriteria("Halo 3", "x360").ConvertAll(g => g.thegamedbid));
            Assert.Equal(2, giantBomb.getGamesDBByCriteria("Halo 3", null).Count);
        }
    }
}
