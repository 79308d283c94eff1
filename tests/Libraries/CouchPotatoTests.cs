/*
 * Checks the CouchPotato Client against a StandIn web server. web.Answer takes a request path and
 * a fixed JSON body and returns the port to call.
 */
using CouchPotato;
using Xunit;

namespace Tests.Libraries
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test has its own StandIn, which Dispose
    /// shuts.
    /// </summary>
    public class CouchPotatoTests : System.IDisposable
    {
        readonly StandIn web = new StandIn();

        public void Dispose() => web.Dispose();

        [Fact]
        public void GetApiKey_sends_the_hashes_and_reads_the_key()
        {
            // The query must carry the given strings as they are: p from the password argument and
            // u from the user argument.
            int port = web.Answer("/getkey/?p=md5pass&u=md5user", "{\"api_key\":\"key1\"}");
            Assert.Equal("key1", Client.getApiKey("127.0.0.1", port, "md5user", "md5pass"));
        }

        [Fact]
        public void GetWantedMovieList_reads_every_movie()
        {
            // tmdb_id comes once as a JSON number and once as a string; both must be read as text,
            // "278" and "949".
            int port = web.Answer("/api/key2/media.list/", "{\"movies\":["
                + "{\"title\":\"The Shawshank Redemption\",\"type\":\"movie\",\"info\":{\"imdb\":\"tt0111161\",\"tmdb_id\":278}},"
                + "{\"title\":\"Heat\",\"type\":\"movie\",\"info\":{\"imdb\":\"tt0113277\",\"tmdb_id\":\"949\"}}]}");

            var movies = new Client("127.0.0.1", port, "key2").getWantedMovieList();

            Assert.Equal(2, movies.Count);
            Assert.Equal(new[] { "tt0111161", "278", "The Shawshank Redemption", "movie" }, new[] { movies[0].imdb_id, movies[0].tmdb_id, movies[0].title, movies[0].type });
            Assert.Equal(new[] { "tt0113277", "949", "Heat" }, new[] { movies[1].imdb_id, movies[1].tmdb_id, movies[1].title });
        }

        [Fact]
        public void GetWantedMovieList_of_an_empty_list_is_empty()
        {
            int port = web.Answer("/api/key3/media.list/", "{\"movies\":[]}");
            // An empty movies array must give an empty list, not null.
            Assert.Empty(new Client("127.0.0.1", port, "key3").getWantedMovieList());
        }
    }
}
