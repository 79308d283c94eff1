/*
 * Downloads the main feed plus up to five numbered release pages and pulls IMDb title ids from
 * every IMDb link found in their text. Each id is kept once, in the order first seen, and any
 * download or parsing error ends the scan but keeps the ids gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace RssReader
{
    public static class redboxnewreleasesRssReader
    {
        static Uri baseurl = new Uri("http://www.redboxnewreleases.com/rss.xml");
        public static List<string> getList(int pages)
        {
            List<string> movieids = new List<string>();
            List<Uri> urls = new List<Uri>();
            urls.Add(new Uri("http://www.redboxnewreleases.com/rss.xml"));
            // Example: pages = 3 gives d = 2 and adds release/0 and release/1; pages of 1 or less
            // fetch only the feed, and the i <= 4 check caps the extra pages at five.
            if (pages > 1)
            {
                int d = pages - 1;
                for (int i = 0; i < d; ++i)
                {
                    if (i <= 4)
                        urls.Add(new Uri("http://www.redboxnewreleases.com/release/" + i));
                }
            }
            try
            {
                using (WebClient wc = new WebClient())
                {

                    foreach (Uri url in urls)
                    {
                        String rssData = wc.DownloadString(url);

                        while (rssData.Contains("http://www.imdb.com"))
                        //loop while links are available
                        {
                            int urlbegins = rssData.IndexOf("http://www.imdb.com");// start of url
                            int urlends = rssData.IndexOf('"', urlbegins); // end of url
                            string partialmovieid = rssData.Substring(urlbegins, urlends - urlbegins);// site url and partial movie id
                            string movieid = partialmovieid.Substring(partialmovieid.IndexOf("/tt") + 1).TrimEnd('/');
                            if (!movieids.Contains(movieid))
                            {
                                movieids.Add(movieid);
                            }
                            // Cutting at the closing quote drops this match, so the next search
                            // finds a later link.
                            rssData = rssData.Substring(urlends); // continue looking
                        }


                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error in getting list from redbox rss. " + e.Message);
            }
            return movieids;
        }
    }
    class textfileReader
    {
        public textfileReader()
        {
        }
    }
}
