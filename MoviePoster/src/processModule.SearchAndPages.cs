/*
 * Serves the web front end's search, settings and detail pages. Each handler takes its argument
 * from the request URI with the shared "?action(argument)" pattern and gathers data from one
 * source: TMDB, Giant Bomb, the local movie cache or Properties.Settings.Default. It then fills
 * {placeholders} in an HTML template from the Webserver folder, or serialises searchResult entries
 * to JSON. Finally it writes the UTF-8 bytes to the response body with status OK and returns
 * Abort. The handlers keep no instance state of their own, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HttpServer;
using HttpServer.Modules;
using System.Net.Sockets;
using System.Windows;
using System.Drawing;
using Newtonsoft.Json;
using MoviePosterCommon;

namespace MoviePoster
{
    partial class processModule : global::HttpServer.Modules.IModule
    {

        /// <summary>
        /// Builds the HTML game search page. The term is passed to Giant Bomb's
        /// getGamesDBByCriteria with a null second argument, and the matches become &lt;li&gt;
        /// items inserted into gamesearchResult.html.
        /// </summary>
        private ProcessingResult handleGameSearch(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\gamesearchResult.html");

            // find the search term
            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // The greedy pattern needs a "?" followed later by "(...)". For
                // "/gamesearch?gamesearch(halo%203)", group 1 is "gamesearch" and group 2 is
                // "halo%203".
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    // The term keeps its URL form, such as "halo%203", when it is passed to the
                    // lookup. Only %20 is turned back into a space, and only for the displayed
                    // {searchString}.
                    searchTerm = m.Groups[2].Value;
                }
            }

            string images = "";

            // If the URI has no "?" or no parenthesised part, the term stays empty and is still
            // sent to the lookup.
            List<xbox360MediaInterface.gameData> games = xbox360MediaInterface.giantBomb.getGamesDBByCriteria(searchTerm, null);
            foreach (xbox360MediaInterface.gameData g in games)
            {
                // A game needs a cover URL longer than one character to be listed, but the image
                // shown is its thumbnailURL.
                if ((g.coverURL != null) && (g.coverURL.Length >1))
                {
                    // Each item carries the Giant Bomb id in its id attribute and the title in its
                    // title attribute. The src is black.jpg, while the real thumbnail URL sits in
                    // data-original for the "lazy" class.
                    images = images + "<li class=\"movie\"  id=\"" + g.thegamedbid + "\"  title=\"" + g.title + "\">" +
                        "<a class=\"poster\" href=\"#\"><img data-original=\"" + g.thumbnailURL + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/>" +
                        " <h3>" + g.title + " </h3></a>" +
                        "<a href='#' class='confirm_add' >Add Poster</a></li>";
                }
            }

            // {0} receives the concatenated items, which is empty when nothing qualifies.
            // {searchString} receives the term with %20 as spaces, HTML-encoded, so "halo%203"
            // shows as "halo 3".
            string result = html.Replace("{0}", images);
            result = result.Replace("{searchString}", WebUtility.HtmlEncode(searchTerm.Replace("%20", " ")));
            context.Response.Status = System.Net.HttpStatusCode.OK;
            // The page is sent as UTF-8 bytes with status OK. No content type is set in this
            // handler.
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            // Abort is returned once the body has been written, as every handler here does.
            return ProcessingResult.Abort;
        }


        /// <summary>
        /// Shape of each entry in the JSON search responses. Json.NET writes the public fields as
        /// keys, and type is "game", "movie" or "tvshow" depending on the handler.
        /// </summary>
        class searchResult
        {
            public string type;
            public string id;
            public string title;
            public string image;
        }

        /// <summary>
        /// JSON version of the game search. It uses the same URI parsing and Giant Bomb lookup and
        /// returns an array of searchResult objects instead of a page.
        /// </summary>
        private ProcessingResult handleGameSearchJSON(RequestContext context)
        {

            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    searchTerm = m.Groups[2].Value;
                }
            }

            List<searchResult> sr = new List<searchResult>();
            List<xbox360MediaInterface.gameData> games = xbox360MediaInterface.giantBomb.getGamesDBByCriteria(searchTerm, null);
            foreach (xbox360MediaInterface.gameData g in games)
            {
                // A game is kept only if both its id and its thumbnail URL have non-whitespace
                // text, because those become the entry's id and image.
                if (!string.IsNullOrEmpty(g.thegamedbid) && !string.IsNullOrWhiteSpace(g.thegamedbid) && !string.IsNullOrEmpty(g.thumbnailURL) && !string.IsNullOrWhiteSpace(g.thumbnailURL))
                {
                    searchResult s = new searchResult();
                    s.id = g.thegamedbid;
                    s.type = "game";
                    s.title = g.title;
                    s.image = g.thumbnailURL;
                    sr.Add(s);
                }
            }

            // When no game qualifies, the array is empty and the body is "[]".
            string result = JsonConvert.SerializeObject(sr.ToArray());
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;

        }

        /// <summary>
        /// Returns TMDB movie matches as a JSON array. Each entry's id is the IMDb id and its image
        /// is a full w185 poster URL.
        /// </summary>
        private ProcessingResult handleMovieSearchJSON(RequestContext context)
        {

            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    searchTerm = m.Groups[2].Value;
                }
            }

            // A new Tmdb client is created and the image configuration is requested on every call.
            // This gives the base that poster paths are appended to.
            string baseUrl = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language).GetConfiguration().images.base_url;
            // Size segment placed between the base URL and the poster path.
            string imagesize = "w185";


            // The search language comes from the language setting, the same value given to the
            // Tmdb client.
            List<WatTmdb.V3.TmdbMovie> foundMovies = PosterUtilities.nfo_tools.tmdbSearch(searchTerm, Properties.Settings.Default.language);

            List<searchResult> sr = new List<searchResult>();

            foreach (WatTmdb.V3.TmdbMovie m in foundMovies)
            {
                // Movies without an IMDb id or without a poster path are dropped, because the
                // entry's id and image depend on them.
                if (((!String.IsNullOrEmpty(m.imdb_id)) && (!String.IsNullOrWhiteSpace(m.imdb_id))) && ((!String.IsNullOrEmpty(m.poster_path)) && (!String.IsNullOrWhiteSpace(m.poster_path))))
                {
                    searchResult s = new searchResult();
                    s.id = m.imdb_id;
                    s.type = "movie";
                    s.title = m.title;
                    // With a base of B and a poster path of "/abc.jpg", the image becomes B +
                    // "w185/abc.jpg".
                    s.image = baseUrl + imagesize + m.poster_path;
                    sr.Add(s);
                }
            }



            string result = JsonConvert.SerializeObject(sr.ToArray());
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;

        }

        /// <summary>
        /// JSON TV search. It works like the movie variant but uses tmdbTVSearch, and entries are
        /// typed "tvshow".
        /// </summary>
        private ProcessingResult handleTvSearchJSON(RequestContext context)
        {

            // find the search term
            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    searchTerm = m.Groups[2].Value;
                }
            }

            string baseUrl = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language).GetConfiguration().images.base_url;
            string imagesize = "w185";


            List<WatTmdb.V3.TmdbTv> foundTvs = PosterUtilities.nfo_tools.tmdbTVSearch(searchTerm, Properties.Settings.Default.language);

            List<searchResult> sr = new List<searchResult>();

            foreach (WatTmdb.V3.TmdbTv tv in foundTvs)
            {
                int id = tv.id;
                // Only a poster path is required. The numeric TMDB id is always present and is
                // turned into a string for the entry.
                if ((!String.IsNullOrEmpty(tv.poster_path)) && (!String.IsNullOrWhiteSpace(tv.poster_path)))
                {
                    searchResult s = new searchResult();
                    s.id = tv.id.ToString();
                    s.type = "tvshow";
                    s.title = tv.name;
                    s.image = baseUrl + imagesize + tv.poster_path;
                    sr.Add(s);
                }
            }

            string result = JsonConvert.SerializeObject(sr.ToArray());
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;

        }

        /// <summary>
        /// HTML movie search. TMDB matches with a poster become &lt;li&gt; items in
        /// searchResult.html, with the poster URL built as in the JSON handler.
        /// </summary>
        private ProcessingResult handleSearch(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\searchResult.html");

            // find the search term
            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    searchTerm = m.Groups[2].Value;
                }
            }

            string images = "";
            

            string baseUrl = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language).GetConfiguration().images.base_url;
            string imagesize = "w185";


            List<WatTmdb.V3.TmdbMovie> foundMovies = PosterUtilities.nfo_tools.tmdbSearch(searchTerm, Properties.Settings.Default.language);

            foreach (WatTmdb.V3.TmdbMovie m in foundMovies)
            {
                // A poster path of "/" alone, or a null one, is skipped. No IMDb id is required,
                // so an item can have an empty id attribute, unlike the JSON variant.
                if (m.poster_path != null && m.poster_path.Length > 1)
                {
                    images = images + "<li class=\"movie\"  id=\"" + m.imdb_id + "\"  title=\"" + m.title + "\">" +
                        "<a class=\"poster\" href=\"#\"><img data-original=\"" + baseUrl + imagesize + m.poster_path + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/>" +
                        " <h3>" + m.title + " </h3></a>" +
                        "<a href='#' class='confirm_add' >Add Poster</a></li>";
                }
            }


            string result = html.Replace("{0}", images);
            result = result.Replace("{searchString}", WebUtility.HtmlEncode(searchTerm.Replace("%20", " ")));
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// HTML TV search against TMDB. It fills tvsearchResult.html, and the items reuse the
        /// "movie" class with the numeric TMDB id as their id.
        /// </summary>
        private ProcessingResult handleTVSearch(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\tvsearchResult.html");

            // find the search term
            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    searchTerm = m.Groups[2].Value;
                }
            }

            string images = "";


            string baseUrl = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language).GetConfiguration().images.base_url;
            string imagesize = "w185";


            List<WatTmdb.V3.TmdbTv> foundTvs = PosterUtilities.nfo_tools.tmdbTVSearch(searchTerm, Properties.Settings.Default.language);

            foreach (WatTmdb.V3.TmdbTv tv in foundTvs)
            {

                // The same poster test as the movie page: null paths and single-character paths
                // are skipped.
                if (tv.poster_path != null && tv.poster_path.Length > 1)
                {
                    images = images + "<li class=\"movie\"  id=\"" + tv.id + "\"  title=\"" + tv.name + "\">" +
                        "<a class=\"poster\" href=\"#\"><img data-original=\"" + baseUrl + imagesize + tv.poster_path + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/>" +
                        " <h3>" + tv.name + " </h3></a>" +
                        "<a href='#' class='confirm_add' >Add Poster</a></li>";
                }
            }


            string result = html.Replace("{0}", images);
            result = result.Replace("{searchString}", WebUtility.HtmlEncode(searchTerm.Replace("%20", " ")));
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Showtime search. It looks only at the local movie cache, not an online service, and
        /// builds one small form per matching cached movie for entering showtime text.
        /// </summary>
        private ProcessingResult handleshowtimeSearch(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\showtimesearchResult.html");

            // find the search term
            string searchTerm = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    searchTerm = m.Groups[2].Value;
                }
            }

            string results = "";
            // %20 is decoded before the term is used in a wildcard, so "star%20wars" matches a
            // directory containing "star wars".
            searchTerm = searchTerm.Replace("%20", " ");
            
            // The directory search pattern is "*" + term + "*", so an empty term lists every cache
            // directory. A missing cache location throws before any output.
            string[] movieDirectories = System.IO.Directory.GetDirectories(locations.movieCacheLocation, "*" + searchTerm + "*");

            foreach (string directory in movieDirectories)
            {
                // Only the first .nfo found directly in each directory is imported. Directories
                // without one produce no form.
                string[] results2 = System.IO.Directory.GetFiles(directory, "*.nfo", System.IO.SearchOption.TopDirectoryOnly);
                if ((results2 != null) && (results2.Length > 0))
                {
                    PosterDisplayObject movie = PosterUtilities.nfo_tools.ImportPosterDisplayObject(results2[0], false, null);

                    // let's make sure we have a web version of an extra artwork (we always use the layout from cover)
                    string imagefilename = "";

                    try
                    {
                        // The expected data folder is "<imdbid>-<title>" under the cache, with the
                        // title passed through MakeValidFileName.
                        string movieDatapath = System.IO.Path.Combine(locations.movieCacheLocation, movie.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(movie.title));

                        // Extra art is fetched only when the banner is unset or its file is not in
                        // that folder. The ternary avoids combining a null banner.
                        if ((movie.banner == null) || (!System.IO.File.Exists(System.IO.Path.Combine(movieDatapath, (movie.banner == null) ? "" : movie.banner))))
                        {
                            PosterUtilities.nfo_tools.cacheExtraArt(movie.imdbid, movieDatapath, Properties.Settings.Default.language);

                            // The nfo is imported again after caching, so movie.banner reflects
                            // the newly cached art.
                            movie = PosterUtilities.nfo_tools.ImportPosterDisplayObject(results2[0], false, null);
                            // Leading slashes are trimmed so the banner name joins the web
                            // location cleanly. Any exception in this block leaves imagefilename
                            // empty.
                            imagefilename = locations.weblocation + movie.banner.TrimStart(new char[] { '/' });
                        }
                    }
                    catch
                    {
                        // do nothing, we just won't find anything to web it or those directory really won't exist
                    }

                    // When the banner already existed, imagefilename is still empty.
                    // File.Exists("") returns false, so the thumbnail save also runs in that case.
                    if (!File.Exists(imagefilename))
                    {
                        try
                        {
                            // save them to the web directory
                            PosterUtilities.nfo_tools.saveExtraArtThumb(movie);
                        }
                        catch
                        {
                            // do nothing, we just won't find anything to web it or those directory really won't exist
                        }
                    }

                    // The title is HTML-encoded here. The text input is named "<imdbid>_text" and
                    // the submit button reuses the IMDb id as its id. The banner is loaded lazily
                    // from /temp/.
                    results = results + "<p><form><ul data-role=\"listview\" data-inset=\"true\" class=\"mobilelist2\"><li class=\"movie\"  id=\"" + movie.imdbid + "\"  title=\"" + WebUtility.HtmlEncode(movie.title) +
                        "\" data-role=\"fieldcontain\"><div class=\"poster\" href=\"#\"><img data-original=\"/temp/" + movie.banner + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/>" +
                        " <h3>" + WebUtility.HtmlEncode(movie.title) + " </h3></div></li><li><label for=\"" + movie.imdbid + "_text\">Showtime Text:</label><input type=\"text\" class=\"txtinput\" name=\"" + movie.imdbid + "_text\" id=\"" + movie.imdbid + "_text\" value=\"\"></li>" +
                        "<li><button id=\"" + movie.imdbid + "\" type=\"submit\" data-theme=\"a\">Add Showtime</button></li></ul></form></p>";
                }
            }


            string result = html.Replace("{0}", results);
            // Unlike the other search pages, the term was already decoded above, so it is only
            // HTML-encoded.
            result = result.Replace("{searchString}", WebUtility.HtmlEncode(searchTerm));
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Alternate poster picker. The argument selects the source: "tt..." uses TMDB posters for
        /// that IMDb id, and "gb..." uses Giant Bomb box art.
        /// </summary>
        private ProcessingResult handleAlternatePosters(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\alternatePosters.html");

            // find the search term
            string movieTitle = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    movieTitle = m.Groups[2].Value;
                }
            }

            string images = "";

            // The prefix test is case-insensitive through ToLower.
            if (movieTitle.ToLower().StartsWith("tt"))
            {
                // tmdbapi imdb search

                string baseUrl = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language).GetConfiguration().images.base_url;
                string imagesize = "w185";

                // Each TMDB poster becomes an item whose title attribute holds the poster's file
                // path and whose heading shows its width x height.
                List<WatTmdb.V3.Poster> foundImages = ImageGetter.getAlternatePosters(movieTitle, Properties.Settings.Default.language);

                foreach (WatTmdb.V3.Poster m in foundImages)
                {
                    images = images + "<li class=\"movie\"  id=\"" + WebUtility.HtmlEncode(movieTitle) + "\"  title=\"" + m.file_path + "\">" +
                    "<a class=\"poster\" href=\"#\"><img data-original=\"" + baseUrl + imagesize + m.file_path + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/>" +
                    " <h3>" + m.width + " x " + m.height + " </h3></a></li>";
                }
            }
            else if (movieTitle.ToLower().StartsWith("gb"))
            {
                // giant bomb id
                List<string> gameimages = xbox360MediaInterface.giantBomb.getAlternatePosters(Convert.ToInt32(movieTitle.Replace("gb", "")));
                // The id comes from removing "gb" from the argument, so "gb1234" gives 1234. A
                // non-numeric remainder makes Convert.ToInt32 throw before this loop runs.
                foreach (string boxart in gameimages)
                {
                    // Box art entries are full URLs, used as both the title attribute and the lazy
                    // image source, with an empty heading.
                    images = images + "<li class=\"movie\"  id=\"" + WebUtility.HtmlEncode(movieTitle) + "\"  title=\"" + boxart + "\">" +
                   "<a class=\"poster\" href=\"#\"><img data-original=\"" + boxart + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/>" +
                   " <h3> </h3></a></li>";
                }
            }



            // {movieTitle} and {imdb} both receive the same HTML-encoded argument.
            string result = html.Replace("{0}", images);
            result = result.Replace("{movieTitle}", WebUtility.HtmlEncode(movieTitle));
            result = result.Replace("{imdb}", WebUtility.HtmlEncode(movieTitle));
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// About page. {version} is filled with the executing assembly's product version followed
        /// by PosterController.versionsuffix, separated by a space.
        /// </summary>
        private ProcessingResult handleAbout(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\about.html");

            // The version is read from the file version resource of the assembly's file on disk.
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion + " " + PosterController.versionsuffix;

            string result = html.Replace("{version}", version);

            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;

        }
        /// <summary>
        /// Settings page. It marks the current value of each on/off setting in its select box and
        /// lists the custom lists as options.
        /// </summary>
        private ProcessingResult handleSettings(RequestContext context)
        {

            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings.html");

            string pausedTrue = "";
            string pausedFalse = "";

            string customListOn = "";
            string customListOff = "";

            string muteOn = "";
            string muteOff = "";


            string autoPlayOn = "";
            string autoPlayOff = "";

            string showtimesOn = "";
            string showTimesOff = "";

            string triviaOn = "";
            string triviaOff = "";

            string intervalSec = "";

            // Each setting has an On and an Off placeholder. Exactly one of each pair gets
            // "selected='selected'" and the other is replaced with an empty string.
            if (Properties.Settings.Default.useCustomList)
            {
                customListOn = "selected='selected'";
            }
            else
            {
                customListOff = "selected='selected'";
            }

            if (Properties.Settings.Default.paused)
            {
                pausedTrue = "selected='selected'";
            }
            else
            {
                pausedFalse = "selected='selected'";
            }

            if (Properties.Settings.Default.MuteOn)
            {
                muteOn = "selected='selected'";
            }
            else
            {
                muteOff = "selected='selected'";
            }


            if (Properties.Settings.Default.AutoPlayTrailers)
            {
                autoPlayOn = "selected='selected'";
            }
            else
            {
                autoPlayOff = "selected='selected'";
            }


            if (Properties.Settings.Default.useShowtimes)
            {
                showtimesOn = "selected='selected'";
            }
            else
            {
                showTimesOff = "selected='selected'";
            }

            if (Properties.Settings.Default.ShowTriviaSlides)
            {
                triviaOn = "selected='selected'";
            }
            else
            {
                triviaOff = "selected='selected'";
            }

            // The interval is inserted with the default ToString formatting, with no unit
            // conversion.
            intervalSec = Properties.Settings.Default.upcomingPosterInterval.ToString();

            // Replace substitutes every occurrence, so a placeholder repeated in the template is
            // filled everywhere.
            string result = html.Replace("{customListOff}", customListOff);
            result = result.Replace("{customListOn}", customListOn);
            result = result.Replace("{pauseOff}", pausedFalse);
            result = result.Replace("{pauseOn}", pausedTrue);
            result = result.Replace("{muteOff}", muteOff);
            result = result.Replace("{muteOn}", muteOn);
            result = result.Replace("{autoPlayOff}", autoPlayOff);
            result = result.Replace("{autoPlayOn}", autoPlayOn);
            result = result.Replace("{showtimesOff}", showTimesOff);
            result = result.Replace("{showtimesOn}", showtimesOn);
            result = result.Replace("{triviaOff}", triviaOff);
            result = result.Replace("{triviaOn}", triviaOn);
            result = result.Replace("{intervalsec}", intervalSec);
            // now modify the select box
            string selectOption = "selected='selected'";
            string optionString = "";
            // One option is built per custom list, and the one equal to customListName is
            // pre-selected. If none matches, the browser shows its default choice.
            foreach (string list in CustomLists.getCustomLists())
            {
                string option = "";
                if (Properties.Settings.Default.customListName == list) option = selectOption;
                string selectString = "<option value='" + list + "' reRender='selectCustomList' " + option + ">" + list + "</option>";
                optionString += selectString;
            }
            result = result.Replace("{customList}", optionString);
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Remote page. It uses the same selected-flag scheme as the settings page for its on/off
        /// boxes, but shows the custom lists as checkboxes for the active set.
        /// </summary>
        private ProcessingResult handleRemote(RequestContext context)
        {

            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\remote.html");

            string pausedTrue = "";
            string pausedFalse = "";

            string customListOn = "";
            string customListOff = "";

            string muteOn = "";
            string muteOff = "";

            string autoPlayOn = "";
            string autoPlayOff = "";

            string showtimesOn = "";
            string showTimesOff = "";

            string triviaOn = "";
            string triviaOff = "";

            if (Properties.Settings.Default.useCustomList)
            {
                customListOn = "selected='selected'";
            }
            else
            {
                customListOff = "selected='selected'";
            }

            if (Properties.Settings.Default.paused)
            {
                pausedTrue = "selected='selected'";
            }
            else
            {
                pausedFalse = "selected='selected'";
            }

            if (Properties.Settings.Default.MuteOn)
            {
                muteOn = "selected='selected'";
            }
            else
            {
                muteOff = "selected='selected'";
            }


            if (Properties.Settings.Default.AutoPlayTrailers)
            {
                autoPlayOn = "selected='selected'";
            }
            else
            {
                autoPlayOff = "selected='selected'";
            }


            if (Properties.Settings.Default.useShowtimes)
            {
                showtimesOn = "selected='selected'";
            }
            else
            {
                showTimesOff = "selected='selected'";
            }

            if (Properties.Settings.Default.ShowTriviaSlides)
            {
                triviaOn = "selected='selected'";
            }
            else
            {
                triviaOff = "selected='selected'";
            }

            string result = html.Replace("{customListOff}", customListOff);
            result = result.Replace("{customListOn}", customListOn);
            result = result.Replace("{pauseOff}", pausedFalse);
            result = result.Replace("{pauseOn}", pausedTrue);
            result = result.Replace("{muteOff}", muteOff);
            result = result.Replace("{muteOn}", muteOn);
            result = result.Replace("{autoPlayOff}", autoPlayOff);
            result = result.Replace("{autoPlayOn}", autoPlayOn);
            result = result.Replace("{showtimesOff}", showTimesOff);
            result = result.Replace("{showtimesOn}", showtimesOn);
            result = result.Replace("{triviaOff}", triviaOff);
            result = result.Replace("{triviaOn}", triviaOn);

            string customlists = "";
            string checkedOption = "";
            //createlist of checkboxes
            foreach (string list in CustomLists.getCustomLists())
            {
                // The flag is reset for each list, so one checked list does not carry over to the
                // next.
                checkedOption = "";
                // flag ones that are in customActive
                foreach (string list2 in Properties.Settings.Default.activeCustomLists)
                {
                    // A list is checked when its name equals any entry of activeCustomLists,
                    // compared case-sensitively.
                    if (list2 == list) checkedOption = "checked";
                    
                }
                // Each list name and its flag ("checked" or empty) is written to the console.
                System.Console.WriteLine(list + " " + checkedOption);
                // Each list gets its own controlgroup fieldset, with the list name used as the
                // checkbox id and as the label's for target.
                customlists = customlists + "<fieldset data-role='controlgroup'>\r\n";
                customlists = customlists + "<li><input type='checkbox' id='" + list + "' class='customlist' " + checkedOption + "/>\r\n";
                customlists = customlists + "<label for='" + list + "'> <h3>" + list + "</h3> </label>\r\n";
                customlists = customlists + "</li></fieldset>\r\n";

            }
            // An empty custom list collection leaves {customLists} as an empty string.
            result = result.Replace("{customLists}", customlists);



            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Poster options page. The cached poster object for the given id supplies the title and
        /// user rating, and the id itself fills {imdb}.
        /// </summary>
        private ProcessingResult handlePosterOptions(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\PosterOptions.html");

            // find the search term
            string movieTitle = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    movieTitle = m.Groups[2].Value;
                }
            }

            // The object is read from the cache with the second argument false, whereas the
            // details page passes true.
            PosterDisplayObject po = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(movieTitle, false, null);


            string result = html.Replace("{imdb}", WebUtility.HtmlEncode(movieTitle));
            // The user rating is inserted with default ToString formatting.
            result = result.Replace("{userrating}", po.userRating.ToString());
            result = result.Replace("{title}", WebUtility.HtmlEncode(po.title));
            // {ManualNP} is replaced by a script statement, so the template must place it inside
            // script code.
            result = result.Replace("{ManualNP}", "manualNP =true;");

            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Makes a width x height thumbnail of OriginalFile in the web folder and returns its path
        /// relative to the site as "temp" joined with the name. It returns "" when the image cannot
        /// be loaded or saved.
        /// </summary>
        private string saveWebThumb(string OriginalFile, string thumbfilename, int height, int width)
        {
            string fullFilename = Path.Combine(locations.weblocation, thumbfilename);
            // An existing file with that name is reused as is, even if it came from another source
            // image or size.
            if (!File.Exists(fullFilename))
            {
                try
                {
                    Image image = Image.FromFile(OriginalFile);
                    // GetThumbnailImage scales to exactly the given size. The callback never
                    // requests an abort, and IntPtr.Zero is the required callback data.
                    image.GetThumbnailImage(width, height, () => false, System.IntPtr.Zero)
                        .Save(fullFilename);
                }
                catch (Exception ex)
                {
                    // The failure is written to the application's log writer, and callers receive
                    // an empty path.
                    PosterController.LogWriter.WriteLine("Unable to save web thumb " + ex.Message);
                    return "";
                }
            }

            return Path.Combine("temp", thumbfilename);
        }

        /// <summary>
        /// Poster details page. It fills posterdetail.html with the title, tagline, logo icon
        /// paths, artwork paths, rating and a trailer link for one cached movie.
        /// </summary>
        private ProcessingResult handlePosterDetails(RequestContext context)
        {
            // read html
            string html = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\posterdetail.html");

            // find the search term
            string movieTitle = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string action = m.Groups[1].Value;
                    movieTitle = m.Groups[2].Value;
                }
            }

            // The second argument is true here. Default resolution, audio and aspect flags from
            // settings are then applied before any fields are read.
            PosterDisplayObject po = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(movieTitle, true, null);
            po.applyDefaultFlags(Properties.Settings.Default.defaultResolutionFlag,
                Properties.Settings.Default.defaultAudioFlag, Properties.Settings.Default.defaultAspectFlag);

            string audioIconPath = "theme/Logos/Audio/";
            string studioIconPath = "theme/Logos/Studio/";
            string mpaaIconPath = "theme/Logos/MPAA/";

            // Relative trailer folder, extended below with the first cache directory whose name
            // starts with the requested id.
            string movieTrailerPath = "\\movies\\";
            // now lets create the path to the trailer.  Not perfect but we need to find the directory.
            // if we can't then we won't include it.
            List<string> directories = Directory.GetDirectories(locations.movieCacheLocation, movieTitle + "*").ToList();
            // Directory order is not defined, so if several directories match the prefix, the
            // first one returned is used.
            if (directories.Count > 0)
            {
                // there should only be one
                movieTrailerPath = movieTrailerPath + Path.GetFileName(directories[0]);
            }


            // Rating strings in several spellings map to one icon each, compared case-sensitively.
            // An unlisted rating leaves only the folder path "theme/Logos/MPAA/".
            switch (po.mpaaRating)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    mpaaIconPath = mpaaIconPath + "mpaa_r.png";
                    break;
                case "PG-13":
                    mpaaIconPath = mpaaIconPath + "mpaa_pg13.png";
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    mpaaIconPath = mpaaIconPath + "mpaa_g.png";
                    break;
                case "PG":
                case "RATED PG":
                    mpaaIconPath = mpaaIconPath + "mpaa_pg.png";
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    mpaaIconPath = mpaaIconPath + "mpaa_nc17.png";
                    break;
                case "NR":
                case "NOT YET RATED":
                case "NOT RATED":
                    mpaaIconPath = mpaaIconPath + "mpaa_nr.png";
                    break;
            }



            string result = html.Replace("{imdb}", WebUtility.HtmlEncode(movieTitle));
            result = result.Replace("{title}", WebUtility.HtmlEncode(po.title));
            // The tagline is inserted as is, without HTML encoding.
            result = result.Replace("{tagline}", po.tagline);
            string audioChannels ="";
            // The channel count is appended only when it is positive: codec "dts" with 6 channels
            // gives "dts6.png", and with 0 channels gives "dts.png".
            if (po.audioChanels > 0) audioChannels = po.audioChanels.ToString();
            result = result.Replace("{audio}", audioIconPath + po.audioCodec + audioChannels +".png");
            // The studio icon name is the studio passed through MakeValidFileName, so characters
            // not allowed in file names do not break the path.
            result = result.Replace("{studio}", studioIconPath + PosterUtilities.nfo_tools.MakeValidFileName(po.studio) + ".png");
            result = result.Replace("{resolution}", "theme/Logos/Resolution/" + po.resolution + ".png");
            
            // Artwork paths are "movies/" + MakeValidFileName("<imdbid>-<title>") + "/" + the file
            // with leading slashes trimmed. For example, "tt1-Alien" and "/thumb.jpg" give
            // "movies/tt1-Alien/thumb.jpg".
            result = result.Replace("{thumbnail}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(po.imdbid + "-" + po.title) + "/" + po.thumbnail.TrimStart(new char[]{'/'}));
            result = result.Replace("{banner}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(po.imdbid + "-" + po.title) + "/" + po.banner.TrimStart(new char[] { '/' }));
            result = result.Replace("{background}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(po.imdbid + "-" + po.title) + "/" + po.background.TrimStart(new char[] { '/' }));


            result = result.Replace("{mpaa}", mpaaIconPath);
            // The critic rating string is inserted unchanged.
            result = result.Replace("{rtcritic}", po.RTcriticRating);
            // now the poster
            result = result.Replace("{banner}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(po.imdbid + "-" + po.title) + "/" + po.banner.TrimStart(new char[]{'/'}));
            // now the trailer
            string trailername = "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(po.imdbid + "-" + po.title) + "/" + new FileInfo(po.trailerURL).Name;
            

            // The trailer link uses only the file name of trailerURL inside the movie's folder,
            // with spaces written as %20, so "My Trailer.mp4" becomes "My%20Trailer.mp4".
            result = result.Replace("{trailer}", trailername.Replace(" ", "%20"));

            // The response is written the same way as the other pages: UTF-8 bytes with status OK.
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(result);
            context.Response.Body.Write(data, 0, data.Length);

            return ProcessingResult.Abort;
        }


    }
}
