/*
 * Routes each request the embedded web server passes to this module by testing the request URI
 * text for page and endpoint names in a fixed if/else order, where the first match wins. A few
 * list pages (the cached movie list, the blacklist, the custom list index and a single custom
 * list) are built here by filling HTML templates read from the Webserver folder under the working
 * directory. The other pages and the JSON endpoints go to handler methods of the same partial
 * class. Most JSON endpoints return at once, while the HTML routes and URIs that match no route go
 * on to a second stage. That stage reads a command of the form ?name(arg1,arg2,...) from the URI
 * and acts on posters, displays, custom lists, the blacklist, controller settings and plugin
 * settings. The returned ProcessingResult is SendResponse when a body was written and Continue
 * otherwise.
 */
namespace MoviePoster {
    internal partial class processModule : HttpServer.Modules.IModule {
        /// <summary>
        /// Route tests are plain Contains checks on Request.Uri.OriginalString, and most are
        /// case-sensitive. Order matters wherever one name is part of another. Routes tested
        /// through ToLower match any letter case. Page branches run for any HTTP method, because
        /// only the command stage further down checks for GET or POST.
        /// </summary>
        public HttpServer.ProcessingResult Process(HttpServer.RequestContext context) {
            // Stays Continue unless a branch writes a body, so a request that matches nothing and
            // writes no response is passed back to the server as not handled.
            var result = HttpServer.ProcessingResult.Continue;
            // The movie list is built here only for a bare request. With a query string this
            // branch is skipped, no later route matches the name, and the query reaches only the
            // command stage.
            if (context.Request.Uri.OriginalString.Contains("movielist.html") && !context.Request.Uri.OriginalString.Contains("?")) {
                // The template is movielist2.html and is expected to hold {0} for the item markup
                // and {5} for the count. The path is joined with a hardcoded backslash.
                string html = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\movielist2.html");
                var resultList = PosterUtilities.nfo_tools.getPosterDisplayObjectsFromCache(false, "", 0, 0, "");
                // The count is taken before the blacklist filter below, so {5} shows every cached
                // poster. With 10 cached and 2 blacklisted, the page shows 10 while listing 8
                // items.
                string count = resultList.Count.ToString();
                // The blacklist is reloaded from its file on every request and kept in the shared
                // blackListedMovies field, so changes made through the command stage appear on the
                // next page load.
                blackListedMovies = new customList(locations.blacklistLocation);
                string resultHtml = "";
                foreach (MoviePosterCommon.PosterDisplayObject result2 in resultList) {
                    // Each movie is built inside its own try. A failure anywhere drops only that
                    // movie, because its markup is appended to resultHtml in a single
                    // concatenation at the end, and nothing is appended if an earlier step throws.
                    try {
                        // Read-only rateit star markup preset to the stored user rating on a 0 to
                        // 5 scale. Its element id is the imdbid with a rateit prefix, so it stays
                        // apart from the list item, whose id is the bare imdbid.
                        string rating = "<span class=\"rateit\" id=\"rateit" + result2.imdbid + "\"  data-rateit-value=\"" + result2.userRating
                         + "\"  data-rateit-min=\"0\" data-rateit-max=\"5\" data-rateit-ispreset=\"true\" data-rateit-readonly=\"true\"></span>";
                        // Blacklisted movies are skipped completely, including the saveWebThumb
                        // call, but they are still counted in {5}.
                        if (!blackListedMovies.contains(result2.imdbid)) {
                            PosterUtilities.nfo_tools.saveWebThumb(result2, MoviePoster.Properties.Settings.Default.language);
                            var trailerImg = "";
                            string userRating = "";
                            // A movie with a local trailer gets trailer.png as the lazily loaded
                            // source of its second image. Otherwise that data-original attribute
                            // is left empty.
                            if (PosterUtilities.nfo_tools.hasLocalTrailer(result2.imdbid)) {
                                trailerImg = "trailer.png";
                            }
                            // Convert.ToString formats with the current culture, so a rating of
                            // 3.5 can appear as 3,5 on systems that use a comma decimal separator.
                            userRating = System.Convert.ToString(result2.userRating);
                            // Only the title is HTML-encoded. The imdbid and thumbnail go into
                            // attributes as they are, and the thumbnail path is placed after
                            // /temp/. Each item ends with an Options link of class confirm_delete.
                            resultHtml += "<li class=\"movie\"  id=\"" + result2.imdbid + "\"  title=\"" + System.Net.WebUtility.HtmlEncode(result2.title) + "\">" +
                                "<a class=\"title\" href=\"#\"><img class=\"lazy\" data-original=\"/temp/" + result2.thumbnail + "\"" + " src=\"transparent.png\" height=\"100\" /> <h3>" + System.Net.WebUtility.HtmlEncode(result2.title) + " </h3>" +
                                                                                                          "<p><img class=\"lazy\" data-original=\"" + trailerImg + "\"" + " src=\"transparent.png\" height=\"30\" /> <h3>User Rating: "
                                                                                                          + userRating + " " + rating + " </h3></p></a>" +
                                "<a href='#' class='confirm_delete'>Options</a></li>";
                        }
                    }
                    catch {
                    }
                }
                // Placeholders are swapped with Replace rather than string.Format, so other braces
                // in the template, such as those in scripts or styles, are left untouched.
                html = html.Replace("{5}", count);
                html = html.Replace("{0}", resultHtml);
                // The page is written as UTF-8 with status OK. This branch does not return, so a
                // command in the URI would still be read by the stage below.
                context.Response.Status = System.Net.HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(html);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                result = HttpServer.ProcessingResult.SendResponse;
            }
            else if (context.Request.Uri.OriginalString.Contains("blacklist.html")) {
                // Same pattern for the blacklist page, whose template uses only the {0}
                // placeholder.
                string html = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\blacklist.html");
                string resultHtml = "";
                blackListedMovies = new customList(locations.blacklistLocation);
                // Walks the saved blacklist entries rather than the cache. Entries whose poster is
                // no longer cached still appear, shown by poster id or stored title.
                foreach (var movie in blackListedMovies.getCustomList()) {
                    try {
                        // The leading slash is trimmed from the cached thumbnail path, so that the
                        // remaining relative name can be joined to the web and cache folders.
                        char[] slash = new char[1];
                        slash[0] = '/';
                        string id = "";
                        string title = "";
                        string thumb = "";
                        // Cached posters supply id, title and thumbnail from the cache. Uncached
                        // ones fall to the else branch and keep an empty thumb.
                        if (PosterUtilities.nfo_tools.isCached(movie.posterid)) {
                            var cached = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(movie.posterid, false, null);
                            id = cached.imdbid;
                            title = cached.title;
                            var file = cached.thumbnail.TrimStart(slash);
                            // newLoc is built by plain concatenation, so weblocation must already
                            // end with a separator. A thumbnail value of /abc.jpg gives the file
                            // part abc.jpg.
                            var newLoc = locations.weblocation + file;
                            // The web-sized copy is generated only once. Later loads find the file
                            // and skip the image work.
                            if (!System.IO.File.Exists(newLoc)) {
                                try {
                                    // GetThumbnailImage takes an abort callback and a data
                                    // pointer, given here as a lambda returning false and
                                    // IntPtr.Zero. The copy is scaled to exactly 120 by 120 from
                                    // the image in movieCacheLocation and saved to newLoc.
                                    System.Drawing.Image.FromFile(System.IO.Path.Combine(locations.movieCacheLocation, file)).GetThumbnailImage(120, 120, () => {
                                        return false;
                                    }, System.IntPtr.Zero).Save(newLoc);
                                }
                                catch (System.Exception e) {
                                    // Thumbnail failures are written to the console, and the entry
                                    // is still listed with its thumbnail path.
                                    System.Console.WriteLine(e.Message);
                                }
                            }
                            // The markup uses the untrimmed thumbnail value after /temp/.
                            thumb = cached.thumbnail;
                        }
                        else {
                            id = movie.posterid;
                            // Without a cached poster, the stored title is used. The poster id
                            // stands in when that title is null, empty or whitespace.
                            title = string.IsNullOrWhiteSpace(movie.title) ? movie.posterid : movie.title;
                        }
                        // Encoded once here and then reused for both the title attribute and the
                        // heading. The id is inserted without encoding.
                        title = System.Net.WebUtility.HtmlEncode(title);
                        resultHtml += "<li class=\"movie\"  id=\"" + id + "\"  title=\"" + title + "\">" +
                            "<a class=\"title\" href=\"#\"><img data-original=\"/temp/" + thumb + "\"" + "  src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + title + " </h3></a>" +
                            "<a href='#' class='confirm_delete'>Delete</a></li>";
                    }
                    catch { }
                }

                html = html.Replace("{0}", resultHtml);
                context.Response.Status = System.Net.HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(html);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                result = HttpServer.ProcessingResult.SendResponse;
            }
            else if (context.Request.Uri.OriginalString.Contains("customlists.html")) {
                string html = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\customlists.html");
                string resultHtml = "";
                // The names of all custom lists, with Showtimes taken out, so that list is never
                // offered for deletion on this page.
                var results = CustomLists.getCustomLists();
                results.Remove("Showtimes");
                foreach (var listName in results) {
                    try {
                        string id = "";
                        string title = "";
                        id = listName;
                        title = listName;
                        // List names are placed in the id, title and heading as they are, without
                        // HTML encoding.
                        resultHtml += "<li class=\"list\"  id=\"" + id + "\"  title=\"" + title + "\">" +
                            "<a class=\"title\" href=\"#\"><h3>" + title + " </h3></a>" +
                            "<a href='#' class='confirm_delete'>Delete</a></li>";
                    }
                    catch { }
                }

                html = html.Replace("{0}", resultHtml);
                context.Response.Status = System.Net.HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(html);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                result = HttpServer.ProcessingResult.SendResponse;
            }
            else if (context.Request.Uri.OriginalString.Contains("addToCustomList.html")) {
                string html = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\addToCustomList.html");
                CustomLists.getCustomLists();
                string resultHtml = "";
                // The list name comes from a query of the form ?command(name). It is URL-decoded
                // and then HTML-encoded into {listName}, so ?x(My%20List) fills in My List. With
                // no query, {listName} becomes empty.
                if (context.Request.Uri.OriginalString.Contains("?")) {
                    System.Text.RegularExpressions.Regex linkregex = new System.Text.RegularExpressions.Regex(@"\?(.+)\((.+)\)");
                    System.Text.RegularExpressions.Match match = linkregex.Match(context.Request.Uri.OriginalString);
                    if (match.Groups.Count == 3) {
                        var command = match.Groups[1].Value;
                        var path = System.Net.WebUtility.UrlDecode(match.Groups[2].Value);
                        resultHtml = System.Net.WebUtility.HtmlEncode(path);
                    }
                }
                html = html.Replace("{listName}", resultHtml);
                context.Response.Status = System.Net.HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(html);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                result = HttpServer.ProcessingResult.SendResponse;
            }
            else if (context.Request.Uri.OriginalString.Contains("customlist.html")) {
                // Renders the posters saved in one custom list, with the list named in the query
                // the same way as on the add page.
                string html = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\customlist.html");
                string resultHtml = "";
                string list = "";
                if (context.Request.Uri.OriginalString.Contains("?")) {
                    System.Text.RegularExpressions.Regex linkregex = new System.Text.RegularExpressions.Regex(@"\?(.+)\((.+)\)");
                    System.Text.RegularExpressions.Match match = linkregex.Match(context.Request.Uri.OriginalString);
                    if (match.Groups.Count == 3) {
                        var command = match.Groups[1].Value;
                        var path = System.Net.WebUtility.UrlDecode(match.Groups[2].Value);
                        // Keeps the URL-decoded name for both the file lookup and the heading.
                        list = path;
                    }
                    // The list file is the name plus .txt inside listLocation. If the pattern does
                    // not match, list stays empty and the path becomes .txt in that folder.
                    var listFile = System.IO.Path.Combine(locations.listLocation, list + ".txt");
                    // Names that resolve outside the list folder, such as ../other, or rooted
                    // names, which Path.Combine lets replace the folder, are refused. The page is
                    // then sent with no items but still shows the name. Without braces, this check
                    // governs only the foreach.
                    if (isInListFolder(listFile))
                    foreach (var item in new customList(listFile).getCustomList()) {
                        try {
                            char[] slash = new char[1];
                            slash[0] = '/';
                            string id = "";
                            string title = "";
                            string thumb = "";
                            if (PosterUtilities.nfo_tools.isCached(item.posterid)) {
                                var res = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(item.posterid, false, null);
                                id = res.imdbid;
                                title = res.title;
                                var file = res.thumbnail.TrimStart(slash);
                                // Unlike the blacklist page, this joins the web path with
                                // Path.Combine, and it reads the source image from Cache\Movies
                                // under the working directory rather than from movieCacheLocation.
                                var newLoc = System.IO.Path.Combine(locations.weblocation, file);
                                if (!System.IO.File.Exists(newLoc)) {
                                    try {
                                        // Thumbnail failures here are ignored silently, and the
                                        // item is still listed.
                                        System.Drawing.Image.FromFile(System.Environment.CurrentDirectory + "\\Cache\\Movies\\" + file).GetThumbnailImage(120, 120, () => { return false; }, System.IntPtr.Zero).Save(newLoc);
                                    }
                                    catch { }
                                }
                                thumb = res.thumbnail;
                            }
                            else {
                                id = item.posterid;
                                title = string.IsNullOrWhiteSpace(item.title) ? item.posterid : item.title;
                            }
                            title = System.Net.WebUtility.HtmlEncode(title);
                            resultHtml += "<li class=\"movie\"  id=\"" + id + "\"  title=\"" + title + "\">" +
                                "<a class=\"title\" href=\"#\"><img data-original=\"/temp/" + thumb + "\"" + " src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + title + " </h3></a>" +
                                "<a href='#' class='confirm_delete'>Delete</a></li>";
                        }
                        catch
                        {
                        }
                    }
                }

                html = html.Replace("{0}", resultHtml);
                // {listName} gets the decoded list name, HTML-encoded. It is empty when the URI
                // had no query.
                html = html.Replace("{listName}", System.Net.WebUtility.HtmlEncode(list));
                context.Response.Status = System.Net.HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(html);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                result = HttpServer.ProcessingResult.SendResponse;
            }
            else if (context.Request.Uri.OriginalString.Contains("customListEdit.html")) {
                // From here most pages are passed to handler methods, and without an early return
                // their query strings still go through the command stage.
                result = handleCustomListEdit(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("blacklistEdit.html")) {
                result = handleBlacklistEdit(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("showtimesearchResult.html")) {
                // showtimesearchResult.html and tvsearchResult.html both contain
                // searchResult.html, so they have to be tested first. Moving the searchResult.html
                // test above them would send both to handleSearch.
                result = handleshowtimeSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("tvsearchResult.html")) {
                result = handleTVSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("searchResult.html")) {
                result = handleSearch(context);
            }

            // Json post search data
            else if (context.Request.Uri.OriginalString.Contains("movieSearchResult.json")) {
                // These JSON search routes do not return early, unlike the JSON routes further
                // down, so a command in their URI is still carried out after the handler runs.
                result = handleMovieSearchJSON(context);
            }

            else if (context.Request.Uri.OriginalString.Contains("tvSearchResult.json")) {
                result = handleTvSearchJSON(context);
            }

            else if (context.Request.Uri.OriginalString.Contains("gameSearchResult.json")) {
                result = handleGameSearchJSON(context);
            }

            else if (context.Request.Uri.OriginalString.Contains("gameSearchResult.html")) {
                // gameSearchResult.html does not match the earlier searchResult.html test only
                // because that test is case-sensitive and the S here is upper case.
                result = handleGameSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("remote.html")) {
                result = handleRemote(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("about.html")) {
                result = handleAbout(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("PosterOptions.html")) {
                result = handlePosterOptions(context);
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("webviewl.html")) {
                // Lower-cased test, so webviewL.html in any letter case reaches the landscape
                // handler.
                result = handleNowPlayingLandscape(context);
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("webview.html")) {
                result = handleNowPlaying(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("alternatePosters.html")) {
                result = handleAlternatePosters(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("userPosters.html")) {
                result = handleUserPosters(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("showtimes.html")) {
                result = handleShowtimes(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_displayoptions.html")) {
                result = handleSettingsDisplayOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_cachemanagement.html")) {
                result = handleSettingsCacheManagement(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_plugins.html")) {
                result = handleSettingsPlugins(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_pluginoptions.html")) {
                result = handleSettingsPluginOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_filters.html")) {
                result = handleSettingsFilters(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_tmdboptions.html")) {
                result = handleSettingsTmdbOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("events.evnt")) {
                // Three event URIs, one with a leading slash, share handleEvent.
                result = handleEvent(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("events.php")) {
                result = handleEvent(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("/events.json")) {
                result = handleEvent(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("/status.json")) {
                result = handleStatus(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_couchpotato.html")) {
                result = handleSettingsCouchPotato(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_traileroptions.html")) {
                result = handleSettingsTrailerOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("gamecast.html")) {
                result = handleGameCast(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_userposters.html")) {
                result = handleSettingsUserPosters(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_listsourceoptions.html")) {
                result = handleSettingsSources(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("display_settings.json")) {
                // From here the JSON routes return at once, so their query strings are never read
                // as commands by the stage below.
                result = handledisplaysettingsJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.Contains("displaysingroup.json")) {
                result = handledisplaysingroupJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.Contains("/displaygroups.json")) {
                result = handledisplaygroupsJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.Contains("/posterlist.json")) {
                result = handlePosterListJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/postercount.json")) {
                result = handlePosterCountJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/rawposterdetails.json")) {
                // Raw and processed poster details share one handler, told apart by the flag. The
                // leading slashes keep them apart, since /rawposterdetails.json does not contain
                // /posterdetails.json.
                result = handlePosterDetailsJSON(context, false);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/posterdetails.json")) {
                result = handlePosterDetailsJSON(context, true);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/plugin_status.json")) {
                result = handlePluginStatusJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/updatedetails.json")) {
                result = handleUpdatePosterDetailsJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/addnewdisplay.json")) {
                result = handleAddNewDisplayJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/playlist.json")) {
                result = handlePlaylistJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/relatedposters.json")) {
                result = handleLocalRelatedPostersJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/relatedpostersfromweb.json")) {
                result = handleWebRelatedPostersJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/addnewdisplaygroup.json")) {
                result = handleAddNewDisplayGroupJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/updatedisplaysettings.json")) {
                result = handleUpdateDisplayDetailsJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/updatedisplaygroupsettings.json")) {
                result = handleUpdateDisplayGroupDetailsJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/audioformatcount.json")) {
                // Each media flag has a count route and a list route. All of them share two
                // handlers and differ only in the category string: Audio, AspectRatio, Resolution,
                // MPAA or Studio.
                result = handleMediaFlagCountJSON(context, "Audio");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/audioformatlist.json")) {
                result = handlemediaFlagListJSON(context, "Audio");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/aspectratiocount.json")) {
                result = handleMediaFlagCountJSON(context, "AspectRatio");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/aspectratiolist.json")) {
                result = handlemediaFlagListJSON(context, "AspectRatio");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/resolutioncount.json")) {
                result = handleMediaFlagCountJSON(context, "Resolution");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/resolutionlist.json")) {
                result = handlemediaFlagListJSON(context, "Resolution");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/ratingscount.json")) {
                result = handleMediaFlagCountJSON(context, "MPAA");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/ratingslist.json")) {
                result = handlemediaFlagListJSON(context, "MPAA");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/studiocount.json")) {
                result = handleMediaFlagCountJSON(context, "Studio");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/studiolist.json")) {
                result = handlemediaFlagListJSON(context, "Studio");
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/genrelist.json")) {
                result = handleGenreListJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/headerlist.json")) {
                result = handleHeaderListJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/newposterid.json")) {
                result = handleGetNewPosterIdJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("customlists.json")) {
                result = handleCustomListsJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("mediacache.json")) {
                result = handleMediaStoreJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("alternateimages.json")) {
                result = handleAlternateImagesJSON(context);
                return result;
            }
            else if (context.Request.Uri.OriginalString.Contains("ping.html")) {
                // Ping answers a connection check from clients.
                result = HttpServer.ProcessingResult.Continue;
                context.Response.Status = System.Net.HttpStatusCode.OK;
                context.Response.Reason = "";
                // Keep-alive lets a client reuse the connection for repeated pings.
                context.Response.Connection.Type = HttpServer.Headers.ConnectionType.KeepAlive;
                var buffer = System.Text.Encoding.UTF8.GetBytes("Status:Connected");
                // Declared as application/json, although the body is the plain text
                // Status:Connected.
                context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
                // no-cache together with an Expires header set to a fixed past value stops clients
                // and proxies from reusing an old answer, so every ping reaches the server.
                HttpServer.Headers.StringHeader cacheControl = new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public");
                context.Response.Add(cacheControl);
                context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

                // With a query string the body stays empty but the response is still sent. The
                // query then passes through the command stage, so ping.html?command(args) can
                // carry a command.
                if (!context.Request.Uri.OriginalString.Contains("?")) {
                    context.Response.Body.Write(buffer, 0, buffer.Length);
                }
                result = HttpServer.ProcessingResult.SendResponse;
            }
            // Command stage. It runs for every GET or POST not answered by an early return above,
            // whether or not a page route matched, and its effects come on top of any page already
            // written.
            if ((context.Request.Method == "POST" || context.Request.Method == "GET")) {
                var reader = new System.IO.StreamReader(context.Request.Body, true);
                string str = reader.ReadToEnd();
                // Commands need a question mark in the URI. The arguments in the parentheses are
                // split on commas before any URL decoding, so a comma inside an argument has to be
                // sent as %2C to stay whole.
                if (context.Request.Uri.OriginalString.Contains("?")) {
                    // Both groups are greedy. Group 1 runs from after the question mark to the
                    // last opening parenthesis that still has a closing one after it, and group 2
                    // is what lies between. For example, ?setRating(tt001,4.5) gives setRating and
                    // tt001,4.5.
                    System.Text.RegularExpressions.Regex linkregex = new System.Text.RegularExpressions.Regex(@"\?(.+)\((.+)\)");
                    System.Text.RegularExpressions.Match res = linkregex.Match(context.Request.Uri.OriginalString);
                    if (res.Groups.Count == 3) {
                        var command = res.Groups[1].Value;
                        // Every argument lands in id. The first chain below accepts any count, and
                        // then exactly one, two or three arguments select one further chain.
                        var id = res.Groups[2].Value.Split(',');
                        // Several ids are removed in one call. A single id also reaches the
                        // one-argument chain below, so deleteFromCache runs twice for it.
                        if (command == "deletePoster") {
                            PosterUtilities.nfo_tools.deleteFromCache(controller.statusMessages, id);
                        }
                        else if (command == "disableAndDeletePoster") {
                            // The ids go onto the blacklist before their cache entries are
                            // deleted, so a later cache refresh can check the blacklist.
                            controller.addToBlackList(id);
                            PosterUtilities.nfo_tools.deleteFromCache(controller.statusMessages, id);
                        }
                        else if (command == "deleteDisplay") {
                            try {
                                int[] groupids = new int[id.Length];
                                for (int i = 0; i < id.Length; i++) {
                                    groupids[i] = System.Convert.ToInt32(id[i]);
                                }
                                PosterUtilities.nfo_tools.removeDisplay(groupids);
                            }
                            catch (System.Exception e) {
                                MoviePoster.PosterController.LogWriter.WriteLine("error deleting displays: " + e.Message);
                            }
                        }
                        else if (command == "deleteDisplayGroup") {
                            try {
                                int[] groupids = new int[id.Length];
                                for (int i = 0; i < id.Length; i++) {
                                    groupids[i] = System.Convert.ToInt32(id[i]);
                                }
                                var result2 = PosterUtilities.nfo_tools.removeDisplayGroup(groupids);
                                context.Response.Status = System.Net.HttpStatusCode.OK;
                                var buffer = System.Text.Encoding.UTF8.GetBytes(result2);
                                context.Response.Body.Write(buffer, 0, buffer.Length);
                                result = HttpServer.ProcessingResult.SendResponse;
                                return result;
                            }
                            catch (System.Exception e) {
                                MoviePoster.PosterController.LogWriter.WriteLine("error deleting displays: " + e.Message);
                            }
                        }
                        else if (command == "addToList") {
                            System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
                            for (int i = 1; i < id.Length; i++) {
                                ids.Add(id[i]);
                            }
                            CustomLists.addToCustomList(System.Net.WebUtility.UrlDecode(id[0]), ids);
                        }
                        else if (command == "refresh")
                        {
                            // refresh sends every argument to handleCachePoster, the same call
                            // addPoster makes for a single id.
                            handleCachePoster(new System.Collections.Generic.List<string>(id));
                        }
                        // One-argument commands. pid is the raw argument, URL-decoded only by the
                        // commands that decode it.
                        if (id.Length == 1) {
                            var pid = id[0];
                            if (command == "startNowPlaying") {
                                // Any exception from starting or stopping now-playing is swallowed
                                // so it does not leave Process.
                                try {
                                    controller.startNowPlaying(id[0]);
                                }
                                catch {
                                }
                            }
                            else if (command == "stopNowPlaying") {
                                try {
                                    controller.stopNowPlaying();
                                }
                                catch {
                                }
                            }
                            else if (command == "showWebpage") {
                                handleShowWebPage(pid);
                            }
                            else if (command == "SetCustomList") {
                                handleSetCustomList(pid);
                            }
                            else if (command == "Control") {
                                // Control passes its argument through unchanged, while the
                                // settings commands in the second chain below build command=value
                                // strings for the same handleControl.
                                handleControl(pid);
                            }
                            else if (command == "showPoster") {
                                handleShowMovie(pid);
                            }
                            else if (command == "showPosterByName") {
                                handleShowMovieByName(pid);
                            }
                            else if (command == "showTVPoster") {
                                handleShowTVPoster(pid);
                            }
                            else if (command == "showUserPoster") {
                                handleShowUserPoster(pid);
                            }
                            else if (command == "showGame") {
                                handleShowGame(pid);
                            }
                            else if (command == "addPoster") {
                                handleCachePoster(new System.Collections.Generic.List<string>(id));
                            }
                            else if (command == "copyPoster") {
                                handleCopyPoster(pid);
                            }
                            else if (command == "deletePoster") {
                                PosterUtilities.nfo_tools.deleteFromCache(controller.statusMessages, id);
                            }
                            else if (command == "deleteDisplay") {
                                try {
                                    int[] groupids = new int[id.Length];
                                    for (int i = 0; i < id.Length; i++) {
                                        groupids[i] = System.Convert.ToInt32(id[i]);
                                    }
                                    PosterUtilities.nfo_tools.removeDisplay(groupids);
                                }
                                catch (System.Exception e) {
                                    MoviePoster.PosterController.LogWriter.WriteLine("error deleting displays: " + e.Message);
                                }
                            }
                            else if (command == "deleteDisplayGroup") {
                                try {
                                    int[] groupids = new int[id.Length];
                                    for (int i = 0; i < id.Length; i++) {
                                        groupids[i] = System.Convert.ToInt32(id[i]);
                                    }
                                    var result2 = PosterUtilities.nfo_tools.removeDisplayGroup(groupids);
                                    context.Response.Status = System.Net.HttpStatusCode.OK;
                                    var buffer = System.Text.Encoding.UTF8.GetBytes(result2);
                                    context.Response.Body.Write(buffer, 0, buffer.Length);
                                    result = HttpServer.ProcessingResult.SendResponse;
                                    return result;
                                }
                                catch (System.Exception e) {
                                    MoviePoster.PosterController.LogWriter.WriteLine("error deleting displays: " + e.Message);
                                }
                            }
                            else if (command == "disablePoster") {
                                controller.addToBlackList(id);
                            }
                            else if (command == "disableAndDeletePoster") {
                                controller.addToBlackList(id);
                                PosterUtilities.nfo_tools.deleteFromCache(controller.statusMessages, id);
                            }
                            else if (command == "enablePoster") {
                                // Only the single given id is taken off the blacklist.
                                controller.removeFromBlackList(pid);
                            }
                            else if (command == "createList") {
                                // List names are URL-decoded before a list is created or deleted,
                                // so My%20List becomes My List.
                                CustomLists.createList(System.Net.WebUtility.UrlDecode(pid));
                            }
                            else if (command == "deleteList") {
                                CustomLists.deleteList(System.Net.WebUtility.UrlDecode(pid));
                            }
                            else if (command == "removeShowtime") {
                                PosterUtilities.nfo_tools.removeShowtime(pid);
                            }

                            // A separate if chain rather than a continuation of the one above, so
                            // it is checked for every one-argument command. Each name is forwarded
                            // to handleControl as command=argument, for example
                            // ?SetPosterInterval(30) becomes SetPosterInterval=30, with the value
                            // not decoded.
                            if (command == "removeMpaaRating") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "addMpaaRating") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "addGenre") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "removeGenre") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTrailerDownloadQuality") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTrailerStreamQuality") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetAutoPlayTrailerDelay") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTrailerFrequency") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetMaxTrailerDownloads") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetMinPosters") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetDaysToKeepPosters") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "addTransitionEffect") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "removeTransitionEffect") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetPosterInterval") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetDimFadeDuration") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetDimPercent") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTmdbTopRatedPages") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTmdbNowPlayingPages") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTmdbUpcomingPages") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTmdbPopularPages") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetTriviaFrequency") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetShowtimeFrquency") {
                                // Command names are compared case-sensitively and exactly as
                                // spelled, so clients have to send SetShowtimeFrquency and
                                // SetCustomPosterFrquency in that form.
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "SetCustomPosterFrquency") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "addTriviaSubFolder") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "removeTriviaSubFolder") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "addCustomList") {
                                handleControl(command + "=" + pid);
                            }
                            else if (command == "removeCustomList") {
                                handleControl(command + "=" + pid);
                            }
                        }
                        else if (id.Length == 2) {
                            if (command == "addToList") {
                            }
                            else if (command == "startNowPlaying") {
                                try {
                                    // The second argument is converted with Convert.ToInt32 and
                                    // passed with the poster id. A non-numeric value, or any
                                    // controller failure, is swallowed.
                                    controller.startNowPlaying(id[0], System.Convert.ToInt32(id[1]));
                                }
                                catch {
                                }
                            }
                            else if (command == "removeFromList") {
                                // Both the list name and the poster id are URL-decoded before
                                // removal.
                                CustomLists.removeFromCustomList(System.Net.WebUtility.UrlDecode(id[0]), System.Net.WebUtility.UrlDecode(id[1]));
                            }
                            else if (command == "setPoster") {
                                var pid = id[0];
                                // The prefix, tested in lower case, picks the source. tt ids are
                                // cached from TMDB using the image given as the second argument
                                // and the UHD preference setting, gb ids are cached as games, and
                                // any other prefix does nothing.
                                if (pid.ToLower().StartsWith("tt")) {
                                    PosterUtilities.nfo_tools.cacheMovieFromTMDB(controller.statusMessages, pid, MoviePoster.Properties.Settings.Default.preferUHDposters, id[1], null);
                                }
                                else if (pid.ToLower().StartsWith("gb")) {
                                    // The whole image URL is lower-cased before /scale_tiny/ is
                                    // swapped for /original/, so .../Scale_Tiny/abc.jpg becomes
                                    // .../original/abc.jpg.
                                    PosterUtilities.nfo_tools.cacheGame(controller.statusMessages, pid, id[1].ToLower().Replace("/scale_tiny/", "/original/"));
                                }
                            }

                            else if (command == "addShowtime") {
                                var id1 = id[0];
                                var title = id[1];
                                // Only %20 becomes a space. Any other escape stays in the showtime
                                // title as sent.
                                title = title.Replace("%20", " ");
                                PosterUtilities.nfo_tools.addShowtime(id1, title);
                            }
                            else if (command == "setRating") {
                                var id1 = id[0];
                                var rating = System.Convert.ToDouble(id[1]);
                                PosterUtilities.nfo_tools.setRating(id1, rating);
                            }
                            else if (command == "showOnDisplay") {
                                var pid = id[0];
                                var display = id[1];
                                // The display group is passed as the raw argument string.
                                controller.showPosterOnDisplayGroup(pid, display);
                            }
                        }
                        else if (id.Length == 3) {
                            // ?SetPluginTextSetting(plugin,setting,value) finds each loaded plugin
                            // whose settings name equals the first argument and sets every setting
                            // with the second name to the URL-decoded value. Plugin and setting
                            // names are compared exactly and are not decoded.
                            if (command == "SetPluginTextSetting") {
                                try {
                                    var plugin = id[0];
                                    var setting = id[1];
                                    var data = id[2];
                                    foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface P in controller.loadedPlugins) {
                                        MediaPlayerInterface.MediaPlayerSettings s = P.getSettings();
                                        if (s.pluginName == plugin) {
                                            foreach (MediaPlayerInterface.MediaPlayerSetting s1 in s.settingsList) {
                                                if (s1.settingName == setting) {
                                                    s1.settingData = System.Net.WebUtility.UrlDecode(data);
                                                }
                                            }
                                            // Saved once for each matching plugin, even when no
                                            // setting had the given name. If no plugin matches,
                                            // nothing is written.
                                            MediaPlayerInterface.MediaPlayerSettings.saveSettingsToFile(s.settingsList, s.fileLocation);
                                        }
                                    }
                                }
                                catch {
                                }
                            }
                            else if (command == "SetPluginToggleSetting") {
                                try {
                                    var plugin = id[0];
                                    var setting = id[1];
                                    var data = id[2];
                                    foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface P in controller.loadedPlugins) {
                                        MediaPlayerInterface.MediaPlayerSettings s = P.getSettings();
                                        if (s.pluginName == plugin) {
                                            foreach (MediaPlayerInterface.MediaPlayerSetting s1 in s.settingsList) {
                                                if (s1.settingName == setting) {
                                                    // on, true and yes become True, and no, false and
                                                    // off become False, in any letter case. Any other
                                                    // value leaves the setting as it was, though the
                                                    // file is still rewritten below.
                                                    if (data.ToLower() == "on" || data.ToLower() == "true" || data.ToLower() == "yes") {
                                                        s1.settingData = "True";
                                                    }
                                                    else if (data.ToLower() == "no" || data.ToLower() == "false" || data.ToLower() == "off") {
                                                        s1.settingData = "False";
                                                    }
                                                }
                                            }
                                            MediaPlayerInterface.MediaPlayerSettings.saveSettingsToFile(s.settingsList, s.fileLocation);
                                        }
                                    }
                                }
                                catch {
                                }
                            }
                        }
                    }
                }
            }
            else {
                // Other methods are only written to the console. A page branch above may already
                // have set SendResponse for them.
                System.Console.WriteLine(context.Request.Method);
            }
            return result;
        }

        /// <summary>
        /// Tells whether a path resolves to somewhere under the list folder. An empty or null
        /// listLocation stands for the working directory.
        /// </summary>
        private static bool isInListFolder(string path) {
            try {
                string baseDir = System.IO.Path.GetFullPath(string.IsNullOrEmpty(locations.listLocation) ? "." : locations.listLocation);
                // The trailing separator makes the prefix test match whole folder names. With
                // C:\Lists\ as the base, C:\Lists2\a.txt is refused even though its text starts
                // with C:\Lists.
                if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                    baseDir += System.IO.Path.DirectorySeparatorChar;
                }
                // GetFullPath resolves .. segments and relative parts before the comparison, and
                // letter case is ignored in the match.
                return System.IO.Path.GetFullPath(path).StartsWith(baseDir, System.StringComparison.OrdinalIgnoreCase);
            }
            catch {
                // Any exception from GetFullPath, such as for a path with invalid characters,
                // counts as outside the folder.
                return false;
            }
        }
    }
}
