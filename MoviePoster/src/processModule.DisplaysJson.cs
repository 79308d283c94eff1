/*
 * Serves the JSON endpoints of the web module: media-flag logo counts and pages, playlists,
 * related movies, plugin status, and the stored display and display-group settings, including
 * creating and updating those settings. Read handlers take their arguments from the raw request
 * URI in the form ?name(arg1,arg2,...), split the bracketed part on commas and pass the pieces to
 * nfo_tools, the controller or the file system. Update handlers instead parse a JSON request body,
 * merge it into the stored record and save it back through nfo_tools. Every handler ends the same
 * way: it serializes its result with Json.NET, writes it as UTF-8 with no-cache headers, closes
 * the connection and returns SendResponse.
 */
using HttpServer;
using HttpServer.Headers;
using HttpServer.Modules;
using MediaPlayerInterface;
using MoviePosterCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace MoviePoster
{
    partial class processModule : IModule
    {
        /// <summary>
        /// This function serves up a count of the media flags available in the logos folder
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        private ProcessingResult handleMediaFlagCountJSON(RequestContext context, string Type)
        {
            string json = "";
            string search = "";
            // Arguments are read only when the raw URI holds a '?'; without one, search stays
            // empty and is passed on as is.
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // The greedy groups split '?flags(Dolby%20Digital,0,10)' into group 1 'flags' and
                // group 2 'Dolby%20Digital,0,10'; with several brackets, group 1 runs to the last
                // '(' that still has text and a ')' after it.
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                // In .NET the group count follows the pattern, not the outcome, so this test also
                // holds when nothing matched; both groups are then empty, Split yields one empty
                // string, and search ends up empty.
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        // Only %20 and %26 are decoded, to a space and '&'; any other escape in
                        // the search text reaches the lookup unchanged.
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                    }
                    if (numbers.Length == 2)
                    {
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                        int offset = Convert.ToInt32(numbers[1]);
                    }
                    else if (numbers.Length == 3)
                    {
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                        int offset = Convert.ToInt32(numbers[1]);
                        int count = Convert.ToInt32(numbers[2]);
                    }
                }
            }
            // The count comes from getMediaFlagCountFromCache, which resolves the theme folder the
            // same way as handlemediaFlagListJSON, and the reply is the bare integer, e.g. 12.
            json = JsonConvert.SerializeObject(getMediaFlagCountFromCache(Type, search));

            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            // Closing the connection after each reply and sending no-cache with an Expires header
            // set to a fixed past time stops clients and proxies from reusing an earlier JSON
            // answer; every handler below repeats this block.
            context.Response.Connection.Type = ConnectionType.Close;
            // The body is the UTF-8 bytes of the JSON text, written to the response in a single
            // call.
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Counts .nfo files anywhere under the movie cache whose immediate parent folder name
        /// contains search, compared lower-cased with search trimmed. An empty search matches every
        /// folder, since every string contains the empty string; e.g. search ' Alien ' counts files
        /// in folders 'Alien Resurrection' and 'Aliens' but not 'The Thing'.
        /// </summary>
        public static int getPosterDisplayObjectCountFromCache(string search = "")
        {
            int count = (from s in Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                         where new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())
                         select s).ToArray().Length;
            return count;
        }
        /// <summary>
        /// Resolves the Logos/&lt;Type&gt; folder of the current theme and returns how many entries
        /// getFormatList yields there for search. Type is both a path segment and an argument to
        /// getFormatList; e.g. Type 'audio' with theme 'Blue' reads
        /// '&lt;themeLocation&gt;/Blue/Logos/audio' when that folder exists, else
        /// '&lt;defaultThemesPath&gt;/Blue/Logos/audio'.
        /// </summary>
        public static int getMediaFlagCountFromCache(string Type, string search = "")
        {
            string perferredTheme = Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", Type);
            string userTheme = Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", Type);
            // Only the existence of the folder is checked, so an empty user folder still takes
            // precedence over the default theme.
            if (Directory.Exists(userTheme))
            {
                perferredTheme = userTheme;
            }
            // Offset and count are both 0 here, the same values the list handler passes when the
            // query supplies only a search term.
            int count = nfo_tools.getFormatList(perferredTheme, Type, search, 0, 0).Count;
            return count;
        }

        /// <summary>
        /// This function serves up a json listing of the media flags available in the logos folder
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        private ProcessingResult handlemediaFlagListJSON(RequestContext context, string Type)
        {
            // offset and count keep 0 unless the query supplies at least two and three arguments
            // respectively.
            string search = "";
            int offset = 0;
            int count = 0;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    // E.g. '?flags(Dolby,20,10)' gives search 'Dolby', offset 20 and count 10. A
                    // non-numeric offset or count makes Convert.ToInt32 throw FormatException out
                    // of this handler.
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                    }
                    if (numbers.Length == 2)
                    {
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                        offset = Convert.ToInt32(numbers[1]);
                    }
                    else if (numbers.Length == 3)
                    {
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                        offset = Convert.ToInt32(numbers[1]);
                        count = Convert.ToInt32(numbers[2]);
                    }
                    else if (numbers.Length == 4)
                    {
                        search = numbers[0].Replace("%20", " ").Replace("%26", "&");
                        offset = Convert.ToInt32(numbers[1]);
                        count = Convert.ToInt32(numbers[2]);
                        string sortorder = numbers[3].ToLower();
                    }
                }
            }
            // Theme folder resolution mirrors getMediaFlagCountFromCache: the user theme folder
            // replaces the default one whenever it exists.
            string perferredTheme = Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", Type);
            string userTheme = Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", Type);
            if (Directory.Exists(userTheme))
            {
                perferredTheme = userTheme;
            }
            // Unlike the count handler, the offset and count taken from the query reach
            // getFormatList here, and its list is serialized unchanged.
            var json = JsonConvert.SerializeObject(nfo_tools.getFormatList(perferredTheme, Type, search, offset, count));
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }
        /// <summary>
        /// Appends a new display group to the stored group list, saves the list, and replies with
        /// the new group as JSON.
        /// </summary>
        private ProcessingResult handleAddNewDisplayGroupJSON(RequestContext context)
        {
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        int displayid = Convert.ToInt32(numbers[0]);
                    }
                }
            }

            int groupid = 0;
            int maxgroupid = 0;
            List<displayGroupConfig> existingconfigs = nfo_tools.getDisplayGroupConfig(-1);
            foreach (var groupconfig in existingconfigs)
            {
                if (groupconfig.displaygroupid > maxgroupid)
                {
                    maxgroupid = groupconfig.displaygroupid;
                }
            }
            // The new ID is one past the highest existing ID, with 0 as the floor: IDs 1, 2 and 5
            // give 6, and an empty list gives 1. Gaps left by removed groups are not reused.
            groupid = maxgroupid + 1;
            displayGroupConfig newconfig = new displayGroupConfig();
            newconfig.displaygroupid = groupid;
            // The default name embeds the ID, e.g. 'DisplayGroup-6'.
            newconfig.friendlyname = "DisplayGroup-" + newconfig.displaygroupid;

            existingconfigs.Add(newconfig);
            nfo_tools.saveDisplayGroupConfig(existingconfigs);

            // Replying with the new record lets the client learn the ID that was assigned.
            var json = JsonConvert.SerializeObject(newconfig);
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }
        private ProcessingResult handleAddNewDisplayJSON(RequestContext context)
        {
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        int displayid = Convert.ToInt32(numbers[0]);
                    }
                }
            }

            // Numbering matches display groups: highest displayid plus one, so displays 1 and 3
            // give 4 and an empty list gives 1.
            int maxdisplayid = 0;
            int newdisplayid = 0;
            List<displayConfig> existingconfigs = nfo_tools.getDisplayConfig(-1);
            foreach (var displayconfig in existingconfigs)
            {
                if (displayconfig.displayid > maxdisplayid)
                {
                    maxdisplayid = displayconfig.displayid;
                }
            }

            newdisplayid = maxdisplayid + 1;
            displayConfig newdisplayconfig = new displayConfig();
            newdisplayconfig.displayid = newdisplayid;
            // A new display starts as a 400 wide by 720 high portrait window at the origin,
            // unrotated and maximized, with trailers on, audio device 0 and a default
            // visualOptions.
            newdisplayconfig.audiodevice = 0;
            newdisplayconfig.height = 720;
            newdisplayconfig.width = 400;
            newdisplayconfig.xpos = 0;
            newdisplayconfig.ypos = 0;
            newdisplayconfig.rotation = 0;
            newdisplayconfig.showtrailers = true;
            newdisplayconfig.startmaximized = true;
            newdisplayconfig.layout = displayLayout.portrait;
            // displaygroupid is text on displayConfig; the new display starts in group "0", which
            // handledisplaysingroupJSON converts back to 0 when filtering.
            newdisplayconfig.displaygroupid = ("0");
            newdisplayconfig.friendlyname = "DisplayID-" + newdisplayconfig.displayid;
            newdisplayconfig.visualoptions = new visualOptions();

            existingconfigs.Add(newdisplayconfig);
            // As with groups, the whole list including the new display is saved back in one call.
            nfo_tools.saveDisplayConfig(existingconfigs);

            var json = JsonConvert.SerializeObject(newdisplayconfig);
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// This function returns a JSON list of "playlists":
        /// 0 for posters not yet viewed
        /// 1 for viewed posters
        /// 2 for movies in cache, used for junk drawer selection.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ProcessingResult handlePlaylistJSON(RequestContext context)
        {
            // playlistId starts at -1, so a request with no '?' falls to the default case and
            // returns the not-viewed list.
            int playlistId = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        playlistId = Convert.ToInt32(numbers[0]);
                    }
                }
            }

            string json = "";
            // E.g. '?playlist(2)' serializes controller.cachedMovies; any ID other than 0, 1 or 2
            // also returns the not-viewed list.
            switch (playlistId)
            {
                case 0:
                    // ToArray turns whatever collection the controller holds into a plain array
                    // before serialization.
                    json = JsonConvert.SerializeObject(controller.NotViewedPosters.ToArray());
                    break;
                case 1:
                    json = JsonConvert.SerializeObject(controller.ViewedPosters.ToArray());
                    break;
                case 2:
                    json = JsonConvert.SerializeObject(controller.cachedMovies.ToArray());
                    break;
                default:
                    json = JsonConvert.SerializeObject(controller.NotViewedPosters.ToArray());
                    break;
            }

            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// This function serves up related local movies as a JSON array.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ProcessingResult handleLocalRelatedPostersJSON(RequestContext context)
        {
            // The movie ID is taken from the query as it stands, with no %20 or %26 decoding.
            string movieid = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        movieid = numbers[0];
                    }
                }
            }

            string json = "";
            // If fetching or serializing the related list throws, json stays empty and the reply
            // is an empty body with status OK.
            try
            {
                List<posterListObject> LocalRelated = nfo_tools.getRelatedMoviesXML(movieid);
                foreach (posterListObject listobj in LocalRelated)
                {
                    // Each lookup is guarded on its own, so an entry whose cached poster cannot be
                    // loaded keeps its previous thumbnail while the rest are still filled in.
                    try
                    {
                        // Only entries flagged as cached get a thumbnail from the local cache; the
                        // others keep whatever webThumbnail getRelatedMoviesXML gave them.
                        if (listobj.cached == true)
                        {
                            listobj.webThumbnail = nfo_tools.getPosterDisplayObjectFromCache(listobj.posterid, false, null).thumbnail;
                        }
                    }
                    catch
                    {

                    }

                }
                // Serialization happens after the loop, so the JSON carries the updated
                // thumbnails.
                json = JsonConvert.SerializeObject(LocalRelated);
            }
            catch
            {

            }
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// This function serves up related web movies as a JSON array.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ProcessingResult handleWebRelatedPostersJSON(RequestContext context)
        {
            string movieid = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        movieid = numbers[0];
                    }
                }
            }

            string json = "";
            // As in the local handler, a failure in the lookup or serialization leaves an empty
            // body sent with status OK.
            try
            {
                // The movie ID is passed with the configured language setting, 25 and true; the
                // returned list is serialized as it comes back.
                json = JsonConvert.SerializeObject(PosterUtilities.nfo_tools.getSimilarMovieIds(movieid, Properties.Settings.Default.language, 25, true));
            }
            catch
            {

            }
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// This module determines the movie dispaly plugin status and returns it in a json format
        /// </summary>
        /// <param name="context"></param>
        private ProcessingResult handlePluginStatusJSON(RequestContext context)
        {
            // Here the argument is a plugin key, used raw without the %20 and %26 decoding the
            // media-flag handlers apply.
            string search = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        search = numbers[0];
                    }
                }
            }

            List<connectionStatusEventArgs> result = new List<connectionStatusEventArgs>();

            // A blank or whitespace-only key returns every plugin status; otherwise only the entry
            // stored under that exact key. Either way the reply is a JSON array, e.g.
            // '?pluginstatus(player)' gives a one-element array.
            if (string.IsNullOrWhiteSpace(search))
            {
                result.AddRange(controller.pluginstatus.Values);
            }
            else
            {
                result.Add(controller.pluginstatus[search]);
            }

            var json = JsonConvert.SerializeObject(result);
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        private ProcessingResult handledisplaysingroupJSON(RequestContext context)
        {
            // -1 is kept when no group argument is given; it then matches only displays whose
            // stored group converts to -1.
            int displaygroupid = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        displaygroupid = Convert.ToInt32(numbers[0]);
                    }
                }
            }

            // All displays are loaded and filtered here rather than asking getDisplayConfig for a
            // group.
            List<displayConfig> alldisplays = nfo_tools.getDisplayConfig(-1);
            List<displayConfig> results = new List<displayConfig>();
            foreach (displayConfig displayconfig in alldisplays)
            {
                // The stored group is text, so each is converted: "3" matches group 3.
                // Convert.ToInt32 returns 0 for a null string, so a display with no group counts
                // as group 0, and non-numeric text throws FormatException.
                if (Convert.ToInt32(displayconfig.displaygroupid) == displaygroupid)
                {
                    results.Add(displayconfig);
                }
            }

            // The reply is always an array, empty when no display belongs to the group.
            var json = JsonConvert.SerializeObject(results.ToArray());
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        private ProcessingResult handledisplaysettingsJSON(RequestContext context)
        {
            // -1 is kept when no display argument is given and is passed to getDisplayConfig
            // unchanged.
            int displayid = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        displayid = Convert.ToInt32(numbers[0]);
                    }
                }
            }

            List<displayConfig> alldisplays = nfo_tools.getDisplayConfig(displayid);

            string json = "";
            // The reply shape depends on how many displays came back: exactly one is sent as a
            // bare object, any other number as an array, so zero gives '[]'. This also applies
            // with displayid -1, so a setup with a single display answers with an object, and
            // clients must accept both shapes.
            if (alldisplays.Count == 1)
            {
                 json = JsonConvert.SerializeObject(alldisplays[0]);
            }
            else
            {
                json = JsonConvert.SerializeObject(alldisplays.ToArray());
            }
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }
        private ProcessingResult handledisplaygroupsJSON(RequestContext context)
        {
            int displaygroupid = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex linkregex = new Regex(@"\?(.+)\((.+)\)");
                Match linkmatch = linkregex.Match(context.Request.Uri.OriginalString);
                if (linkmatch.Groups.Count == 3)
                {
                    StringBuilder link = new StringBuilder(linkmatch.Groups[1].Value);
                    string[] numbers = linkmatch.Groups[2].Value.Split(',');
                    if (numbers.Length == 1)
                    {
                        displaygroupid = Convert.ToInt32(numbers[0]);
                    }
                }
            }

            List<displayGroupConfig> alldisplaygroups = nfo_tools.getDisplayGroupConfig(displaygroupid);
            string json = "";
            // Unlike display settings, a bare object is sent only when a specific group was asked
            // for and exactly one came back; with -1 the reply is always an array, even if only
            // one group exists.
            if (displaygroupid != -1 && alldisplaygroups.Count == 1)
            {
                json = JsonConvert.SerializeObject(alldisplaygroups[0]);
            }
            else
            {
                json = JsonConvert.SerializeObject(alldisplaygroups.ToArray());
            }
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }
        private ProcessingResult handleUpdateDisplayGroupDetailsJSON(RequestContext context)
        {
            bool failed = false;
            // The body is read only when the connection stream is readable; otherwise nothing is
            // changed and failed stays false.
            if (context.HttpContext.Stream.CanRead)
            {
                // Request.Body is cast to MemoryStream and read completely as text; the reader and
                // then the stream are closed before parsing.
                MemoryStream jsonStream = (MemoryStream)context.HttpContext.Request.Body;
                StreamReader reader = new StreamReader(jsonStream);

                try
                {
                    string jsonContent = reader.ReadToEnd();
                    reader.Close();
                    try
                    {
                        jsonStream.Close();
                    }
                    catch
                    {

                    }

                    Console.WriteLine("recieved json: " + jsonContent);
                    JObject item = JObject.Parse(jsonContent);
                    // Values are read through string casts and then converted, so the body may
                    // carry JSON numbers or numeric strings, e.g.
                    // {"displaygroupid":"3","friendlyname":"Lobby"} or
                    // {"displaygroupid":3,"friendlyname":"Lobby"}. A missing displaygroupid yields
                    // null, which converts to 0.
                    int displaygroupid = Convert.ToInt32((string)item["displaygroupid"]);
                    string friendlyName = (string)item["friendlyname"];
                    displayGroupConfig dgroupconfig = new displayGroupConfig();
                    // Only the first stored match is changed: its friendlyname and displaygroupid
                    // are replaced from the body and every other field is kept before
                    // updateDisplayGroupConfig writes it back.
                    List<displayGroupConfig> displaygroups = nfo_tools.getDisplayGroupConfig( displaygroupid);
                    if (displaygroups.Count > 0)
                    {
                        dgroupconfig = displaygroups[0];
                        // A body without friendlyname sets the stored name to null.
                        dgroupconfig.friendlyname = (string)item["friendlyname"];
                        dgroupconfig.displaygroupid = Convert.ToInt32((string)item["displaygroupid"]);
                        Console.WriteLine("displaygroup config created from Json Update data.");
                        nfo_tools.updateDisplayGroupConfig(dgroupconfig);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error parsing update displaygroup json: " + ex.Message);
                    failed = true;
                }
            }

            // Success is reported unless parsing or the update failed, even if no group matched.
            // A failure is reported as "Error" with status BadRequest.
            var json = JsonConvert.SerializeObject(failed ? "Error" : "Success");
            context.Response.Status = failed ? HttpStatusCode.BadRequest : HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        private ProcessingResult handleUpdateDisplayDetailsJSON(RequestContext context)
        {
            bool failed = false;
            if (context.HttpContext.Stream.CanRead)
            {
                StreamReader reader = new StreamReader((MemoryStream)context.HttpContext.Request.Body);

                try
                {
                    string jsonContent = reader.ReadToEnd();
                    reader.Close();
                    Console.WriteLine("recieved json: " + jsonContent);
                    JObject item = JObject.Parse(jsonContent);
                    // The display is looked up by displayid; when none matches nothing is written
                    // and the reply still reports success.
                    int displayid = Convert.ToInt32((string)item["displayid"]);
                    string friendlyName = (string)item["friendlyname"];
                    displayConfig displayconfig = new displayConfig();
                    List<displayConfig> displays = nfo_tools.getDisplayConfig( displayid);
                    if (displays.Count > 0)
                    {
                        displayconfig = displays[0];
                        displayconfig.friendlyname = (string)item["friendlyname"];
                        // Every field below is overwritten from the body; fields not listed, such
                        // as width, height, position and audio device, keep their stored values.
                        displayconfig.displaygroupid = (string)item["displaygroupid"];
                        // layout and displayfunction arrive as the integer values of displayLayout
                        // and displayFunction, e.g. "layout":"0"; casting an integer to an enum
                        // does not check that it names a defined member.
                        displayconfig.layout = (displayLayout)Convert.ToInt32((string)item["layout"]);
                        displayconfig.function = (displayFunction)Convert.ToInt32((string)item["displayfunction"]);
                        // A missing rotation key yields null, which Convert.ToInt32 turns into 0.
                        displayconfig.rotation = Convert.ToInt32((string)item["rotation"]);
                        // Convert.ToBoolean accepts "true" or "false" in any letter case and
                        // throws on other text; a missing key gives null, which converts to false,
                        // so omitting a flag turns it off rather than leaving it as stored.
                        displayconfig.showshowtimes = Convert.ToBoolean((string)item["showshowtimes"]);
                        displayconfig.startmaximized = Convert.ToBoolean((string)item["startmaximized"]);
                        displayconfig.showtrailers = Convert.ToBoolean((string)item["showtrailers"]);
                        displayconfig.showtrivia = Convert.ToBoolean((string)item["showtrivia"]);
                        displayconfig.showmotionposters = Convert.ToBoolean((string)item["showmotionposters"]);
                        Console.WriteLine("display config created from Json Update data.");
                        // All fields are assigned before this single update call, so a conversion
                        // error on any field leaves the stored display untouched and the reply
                        // reports failure.
                        nfo_tools.updateDisplayConfig(displayconfig);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error parsing update display json: " + ex.Message);
                    failed = true;
                }
            }

            // As with display groups, the reply is "Success" with status OK unless the parse or
            // update failed, in which case it is "Error" with status BadRequest.
            var json = JsonConvert.SerializeObject(failed ? "Error" : "Success");
            context.Response.Status = failed ? HttpStatusCode.BadRequest : HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }
    }
}
