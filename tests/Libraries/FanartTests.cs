using System.Threading.Tasks;
using fanartTV;
using Xunit;

namespace Tests.Libraries
{
    public class FanartTests : System.IDisposable
    {
        readonly StandIn web = new StandIn();

        public void Dispose() => web.Dispose();

        const string Key = "YOUR_FANARTTV_API_KEY";

        static string Img(string id, string lang, string more = "") =>
            "{\"id\":\"" + id + "\",\"url\":\"https://assets.fanart.tv/fanart/movies/" + id + ".jpg\",\"likes\":\"1\""
            + (lang == null ? "" : ",\"lang\":\"" + lang + "\"") + more + "}";

        MovieData Movie(string imdbid, string json, string language, bool getall)
        {
            // The answered URL must match the one the client requests, key included.
            web.Answer("https://webservice.fanart.tv/v3/movies/" + imdbid + "?api_key=" + Key, json);
            // The call runs on a task with a ten-second wait, so a client that never returns fails
            // the test instead of hanging it.
            var call = Task.Run(() => new Client(Key).getMovieData(imdbid, Type.all, Sort.mostPopular, language, getall));
            Assert.True(call.Wait(10000), "getMovieData did not return");
            return call.Result;
        }

        [Fact]
        public void GetMovieData_keeps_the_first_image_in_the_language_per_category()
        {
            var m = Movie("tt0113277", "{\"name\":\"Heat\",\"imdb_id\":\"tt0113277\",\"tmdb_id\":\"949\","
                + "\"moviebackground\":[" + Img("b1", "fr") + "," + Img("b2", "en") + "," + Img("b3", "en") + "],"
                + "\"moviedisc\":[" + Img("d1", "EN", ",\"disc\":\"1\",\"disc_type\":\"bluray\"") + "],"
                + "\"hdmovielogo\":[" + Img("h1", "") + "]}", "en", false);

            Assert.Equal(new[] { "Heat", "tt0113277", "949" }, new[] { m.title, m.imdb_id, m.tmdb_id });
            // Of fr, en, en only the first English background, b2, is kept; the disc marked "EN"
            // and the logo with an empty lang also pass, and the preview URL swaps fanart/ for
            // preview/ in the image path.
            Assert.Equal("b2", Assert.Single(m.MovieBackground).id);
            Assert.Equal("https://assets.fanart.tv/preview/movies/b2.jpg", m.MovieBackground[0].previewUrl);
            Assert.Equal("bluray", Assert.Single(m.movieDiscs).disc_type);
            Assert.Equal("h1", Assert.Single(m.HDMovieLogos).id);
            Assert.Empty(m.movieLogos);
        }

        [Fact]
        public void GetMovieData_with_getall_keeps_every_movie_logo()
        {
            var m = Movie("tt0068646", "{\"movielogo\":[" + Img("l1", "en") + "," + Img("l2", "de") + "]}", "", true);
            // With getall set, both logos stay whatever their languages.
            Assert.Equal(2, m.movieLogos.Count);
        }

        [Fact]
        public void GetMovieData_moves_past_an_image_without_lang()
        {
            var m = Movie("tt0110912", "{\"moviebackground\":[" + Img("b1", null) + "," + Img("b2", "en") + "]}", "en", false);
            Assert.Equal("b2", Assert.Single(m.MovieBackground).id);
        }

        [Fact]
        public void GetTVData_keeps_the_first_english_image_of_four_categories()
        {
            web.Answer("https://webservice.fanart.tv/v3/tv/81189?api_key=" + Key, "{\"name\":\"Breaking Bad\",\"thetvdb_id\":\"81189\","
                + "\"showbackground\":[" + Img("s1", "00") + "],\"hdtvlogo\":[" + Img("h1", "de") + "," + Img("h2", "en") + "],"
                + "\"clearlogo\":[" + Img("c1", "en") + "," + Img("c2", "en") + "],\"tvbanner\":[" + Img("t1", "EN") + "],"
                + "\"tvposter\":[" + Img("p1", "en") + "]}");

            var tv = new Client(Key).getTVData("81189", Type.all, Sort.mostPopular);

            Assert.Equal(new[] { "Breaking Bad", "81189" }, new[] { tv.name, tv.thetvdb_id });
            // The "00" background and the "EN" banner pass; of two English clear logos only the
            // first stays, and the English poster is not kept.
            Assert.Equal("s1", Assert.Single(tv.ShowBackground).id);
            Assert.Equal("h2", Assert.Single(tv.hdtvlogo).id);
            Assert.Equal("c1", Assert.Single(tv.clearLogo).id);
            Assert.Equal("t1", Assert.Single(tv.TVBanner).id);
            Assert.Empty(tv.TVPoster);
        }
    }
}
