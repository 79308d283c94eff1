/*
 * Checks that the feed reader gathers title ids from the feed's item descriptions and from
 * numbered release pages. A StandIn serves those pages through the proxy it installs. The ids must
 * come out in first-seen order with repeats dropped.
 */
using RssReader;
using Xunit;

namespace Tests.Libraries
{
    public class RssReaderTests : System.IDisposable
    {
        /// <summary>
        /// Created anew for each test, because xunit builds a fresh instance per test; Dispose
        /// undoes its listener and proxy settings.
        /// </summary>
        readonly StandIn web = new StandIn();

        public void Dispose() => web.Dispose();

        [Fact]
        public void GetList_collects_the_imdb_ids_of_feed_and_release_pages_once_each()
        {
            web.Answer("http://www.redboxnewreleases.com/rss.xml", "<rss><channel><item><description><![CDATA["
                + "<a href=\"http://www.imdb.com/title/tt0111161/\">IMDb</a>]]></description></item><item><description><![CDATA["
                + "<a href=\"http://www.imdb.com/title/tt0068646/\">IMDb</a>]]></description></item></channel></rss>");
            web.Answer("http://www.redboxnewreleases.com/release/0", "<a href=\"http://www.imdb.com/title/tt0068646/\">"
                + "<a href=\"http://www.imdb.com/title/tt0468569\">");
            web.Answer("http://www.redboxnewreleases.com/release/1", "<a href=\"http://www.imdb.com/title/tt0110912/\">");

            // Expected order is the two feed items first, then release/0, then release/1.
            // tt0068646 is in both the feed and release/0 but is listed once. tt0468569 is written
            // without a trailing slash and is still expected.
            Assert.Equal(new[] { "tt0111161", "tt0068646", "tt0468569", "tt0110912" }, redboxnewreleasesRssReader.getList(3));
        }
    }
}
