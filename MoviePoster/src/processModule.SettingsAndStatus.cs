/*
 * Serves the settings pages and the JSON data endpoints of the embedded HTTP server. Each settings
 * handler reads an HTML template from the Webserver folder under the current directory. It swaps
 * `{name}` placeholders for values taken from Properties.Settings.Default, writes the result as
 * UTF-8 and returns ProcessingResult.Abort. The JSON handlers read arguments from a
 * `?callback(args)` suffix on the raw request URI. They gather data from the controller's display
 * groups, the stored settings or helper classes, serialize it with Json.NET, and send it with
 * no-cache headers. handleSettingsFilters is the only handler here that changes and saves
 * settings, and the display lookups walk controller.DisplayGroups inside
 * Dispatcher.CurrentDispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using HttpServer;
using HttpServer.Modules;


using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

using HttpServer.Bodies;
using HttpServer.Headers;
using HttpServer.Messages;

using xbox360MediaInterface;

using WatTmdb.V3;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace MoviePoster
{
    partial class processModule : IModule
    {
        /// <summary>
        /// Handle settings_displayoptions.html
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ProcessingResult handleSettingsDisplayOptions(RequestContext context)
        {
            // The template path is built from the process's current directory, so the Webserver
            // folder must sit under whatever directory the program was started in; if the file is
            // missing, ReadAllText throws before any response is written.
            string htmlOut = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_displayoptions.html");

            // Each boolean setting drives an On/Off pair: exactly one of the two strings gets the
            // selected attribute and the other stays empty, so of the template's two options only
            // one comes out pre-selected.
            string dimOn = "";
            string dimOff = "";

            if (Properties.Settings.Default.dimForNowPlaying) dimOn = "selected='selected'";
            else dimOff = "selected='selected'";

            string trailerIconOn = "";
            string trailerIconOff = "";

            if (Properties.Settings.Default.ShowTrailerIcon) trailerIconOn = "selected='selected'";
            else trailerIconOff = "selected='selected'";

            string motionPosterOn = "";
            string motionPosterOff = "";

            if (Properties.Settings.Default.UseMotionPosters) motionPosterOn = "selected='selected'";
            else motionPosterOff = "selected='selected'";

            string connectionStatusOn = "";
            string connectionStatusOff = "";

            if (Properties.Settings.Default.ShowConnectionStatus) connectionStatusOn = "selected='selected'";
            else connectionStatusOff = "selected='selected'";

            string cycleHeaderOn = "";
            string cycleHeaderOff = "";

            if (Properties.Settings.Default.CycleBanner) cycleHeaderOn = "selected='selected'";
            else cycleHeaderOff = "selected='selected'";

            string render4kOn = "";
            string render4kOff = "";

            if (Properties.Settings.Default.renderat4k) render4kOn = "selected='selected'";
            else render4kOff = "selected='selected'";

            // String.Replace swaps every occurrence of a placeholder; a placeholder the template
            // does not contain is simply skipped, and one the code never replaces stays visible in
            // the page as literal text.
            string tempOut = htmlOut.Replace("{dimOff}", dimOff);
            tempOut = tempOut.Replace("{dimOn}", dimOn);
            tempOut = tempOut.Replace("{trailerIconOff}", trailerIconOff);
            tempOut = tempOut.Replace("{trailerIconOn}", trailerIconOn);
            tempOut = tempOut.Replace("{motionPosterOff}", motionPosterOff);
            tempOut = tempOut.Replace("{motionPosterOn}", motionPosterOn);
            tempOut = tempOut.Replace("{connectionStatusOff}", connectionStatusOff);
            tempOut = tempOut.Replace("{connectionStatusOn}", connectionStatusOn);
            tempOut = tempOut.Replace("{cycleHeaderOff}", cycleHeaderOff);
            tempOut = tempOut.Replace("{cycleHeaderOn}", cycleHeaderOn);
            tempOut = tempOut.Replace("{render4kOff}", render4kOff);
            tempOut = tempOut.Replace("{render4kOn}", render4kOn);
            // The interval and fade values are inserted as plain ToString text, so their format on
            // the page follows the setting's type and the current culture.
            tempOut = tempOut.Replace("{intervalsec}", Properties.Settings.Default.upcomingPosterInterval.ToString());
            tempOut = tempOut.Replace("{fadesec}", Properties.Settings.Default.fadeTimeSecs.ToString());
            // The dim level is stored as a fraction and shown as a whole percent: a stored 0.35
            // becomes 35 after multiplying by 100 and converting with Convert.ToInt32, which
            // rounds rather than truncates.
            tempOut = tempOut.Replace("{dimpercent}", Convert.ToInt32(Properties.Settings.Default.fadePercent * 100).ToString());


            // Built up as one HTML string with a checkbox block per entry in Transitions.list, in
            // list order, and then dropped into the `{transitions}` placeholder.
            string transitions = "";
            //iterate through the transition objects
            foreach (TransitionEffects.TransitionEffect t in Transitions.list)
            {
                // A transition without a Name gets one from its ToString text, keeping the part
                // after the last dot; for example "TransitionEffects.FadeEffect" becomes
                // "FadeEffect". The name is stored on the shared object, so later requests skip
                // this step, and text with no dot leaves Name null.
                if (t.Name == null)
                {
                    string str = t.ToString();
                    int n = str.LastIndexOf('.');
                    if (n != -1) t.Name = str.Substring(n + 1);
                }

                string checkstring = "";
                // A transition is pre-checked when its name appears in the Transistions setting,
                // so the stored entries must match the derived names exactly.
                if (Properties.Settings.Default.Transistions.Contains(t.Name)) checkstring = "checked";

                // The checkbox id and the label both use the transition name, and every box
                // carries the class 'transition'.
                transitions += "<fieldset data-role='controlgroup'>\r\n";
                transitions += "<li><input type='checkbox' id='" + t.Name + "' class='transition' " + checkstring + "/>\r\n";
                transitions += "<label for='" + t.Name + "'> <h3>" + t.Name + "</h3> </label>\r\n";
                transitions += "</li></fieldset>\r\n";
            }

            tempOut = tempOut.Replace("{transitions}", transitions);

            // The status is set before the body is written, and the page text is encoded as UTF-8
            // bytes so that non-ASCII text in the template survives.
            context.Response.Status = System.Net.HttpStatusCode.OK;

            byte[] buffer = Encoding.UTF8.GetBytes(tempOut);
            context.Response.Body.Write(buffer, 0, buffer.Length);

            // Every handler in this class returns Abort once its body is written.
            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Handle settings_cachemanagement.html
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ProcessingResult handleSettingsCacheManagement(RequestContext context)
        {
            // Same template scheme as the display options page, covering automatic purge, UHD
            // poster preference and the two numeric cache limits.
            string htmlOut = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_cachemanagement.html");

            string cleanCacheOn = "";
            string cleanCacheOff = "";

            if (Properties.Settings.Default.autoPurge) cleanCacheOn = "selected='selected'";
            else cleanCacheOff = "selected='selected'";

            string uhdOn = "";
            string uhdOff = "";

            if (Properties.Settings.Default.preferUHDposters) uhdOn = "selected='selected'";
            else uhdOff = "selected='selected'";

            // The minimum poster count and the days-to-keep value go in as their ToString text;
            // the two On/Off pairs follow the selected-attribute pattern used above.
            string tempOut = htmlOut.Replace("{cleanCacheOff}", cleanCacheOff);
            tempOut = tempOut.Replace("{cleanCacheOn}", cleanCacheOn);
            tempOut = tempOut.Replace("{uhdOff}", uhdOff);
            tempOut = tempOut.Replace("{uhdOn}", uhdOn);
            tempOut = tempOut.Replace("{minposters}", Properties.Settings.Default.minimumPosters.ToString());
            tempOut = tempOut.Replace("{daystokeep}", Properties.Settings.Default.daysToKeepPosters.ToString());

            context.Response.Status = System.Net.HttpStatusCode.OK;

            byte[] buffer = Encoding.UTF8.GetBytes(tempOut);
            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Handle settings_filters.html
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ProcessingResult handleSettingsFilters(RequestContext context)
        {
            // The genre checkboxes come from a stored list that this request may first refresh
            // from TMDB, while the rating checkboxes come from seven fixed boolean settings.
            string htmlOut = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_filters.html");

            // Stays empty if the outer try fails before the loop starts. If it fails partway
            // through, the blocks built so far are kept.
            string genres = "";
            
            // The outer catch covers the whole genre step, so a failure here still leaves the
            // ratings section and the rest of the page to be served.
            try
            {
                //if we have a valid connection get the complete genre list from TMDB and update the setting.
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);

                // The inner catch only covers the TMDB refresh. If the genre fetch fails, the loop
                // below still renders whatever GenreList already holds from earlier saves.
                try
                {
                    // The genre list is requested in the configured language, so the stored names
                    // are in whichever language was set when each one was first added.
                    TmdbGenre genrelist = tmdb.GetGenreList(Properties.Settings.Default.language);

                    //Make sure the list exists
                    if (Properties.Settings.Default.GenreList == null)
                        Properties.Settings.Default.GenreList = new System.Collections.Specialized.StringCollection();

                    //Add any genres we don't already have to the lsit
                    foreach (MovieGenre genre in genrelist.genres)
                    {
                        // Only names not already present are appended, and null entries are
                        // skipped. For example, a stored list [Action] and a fetched list [Action,
                        // Drama] end up as [Action, Drama]. Existing order is kept and nothing is
                        // ever removed.
                        if (genre != null && !Properties.Settings.Default.GenreList.Contains(genre.name))
                            Properties.Settings.Default.GenreList.Add(genre.name);
                    }

                    // An empty-string entry and an "Unknown" entry are added once each, so they
                    // can also be ticked as filters; the list is then saved to persist both these
                    // entries and any new genres.
                    if (!Properties.Settings.Default.GenreList.Contains(""))
                        Properties.Settings.Default.GenreList.Add("");

                    if (!Properties.Settings.Default.GenreList.Contains("Unknown"))
                        Properties.Settings.Default.GenreList.Add("Unknown");

                    //Save the list
                    Properties.Settings.Default.Save();
                }
                catch { }

                //Built the HTML to display the checkboxes for each genre
                foreach (string genre in Properties.Settings.Default.GenreList)
                {
                    string checkstring = "";

                    // A genre box is pre-checked when its exact name is in the Genres setting.
                    if (Properties.Settings.Default.Genres.Contains(genre)) checkstring = "checked";

                    // The name is HTML-encoded before it goes into the id, the label and the
                    // heading, so a name such as "Sci-Fi & Fantasy" is emitted as "Sci-Fi &amp;
                    // Fantasy".
                    string genreHtml = System.Net.WebUtility.HtmlEncode(genre);

                    genres += "<fieldset data-role='controlgroup'>\r\n";
                    genres += "<li><input type='checkbox' id='" + genreHtml + "' class='genre' " + checkstring + "/>\r\n";
                    genres += "<label for='" + genreHtml + "'> <h3>" + genreHtml + "</h3> </label>\r\n";
                    genres += "</li></fieldset>\r\n";
                }
            }
            catch { }

            string tempOut = htmlOut.Replace("{genres}", genres);

            // The seven rating checkboxes are fixed in the code, each tied to its own Rating_*
            // setting, with fixed ids and the shared class 'mpaarating'.
            string ratings = "";
            string checkstr = "";

            // checkstr is reset to empty before each rating, so a checked state never carries over
            // to the next box.
            if (Properties.Settings.Default.Rating_G) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_G' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_G'><h3>Rated G</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            if (Properties.Settings.Default.Rating_PG) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_PG' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_PG'><h3>Rated PG</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            if (Properties.Settings.Default.Rating_PG13) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_PG13' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_PG13'><h3>Rated PG-13</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            if (Properties.Settings.Default.Rating_NC17) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_NC17' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_NC17'><h3>Rated NC-17</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            if (Properties.Settings.Default.Rating_R) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_R' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_R'><h3>Rated R</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            if (Properties.Settings.Default.Rating_NR) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_NR' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_NR'><h3>Rated NR</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            if (Properties.Settings.Default.Rating_Unknown) checkstr = "checked";
            ratings += "<fieldset data-role='controlgroup'>\r\n";
            ratings += "<li><input type='checkbox' id='Rated_Unknown' class='mpaarating' " + checkstr + "/>\r\n";
            ratings += "<label for='Rated_Unknown'><h3>Unknown</h3> </label>\r\n";
            ratings += "</li></fieldset>\r\n";

            checkstr = "";
            tempOut = tempOut.Replace("{ratings}", ratings);

            context.Response.Status = System.Net.HttpStatusCode.OK;

            byte[] buffer = Encoding.UTF8.GetBytes(tempOut);
            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Handle settings_couchpotato.html
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ProcessingResult handleSettingsCouchPotato(RequestContext context)
        {
            // A single On/Off pair, taken from the getPostersFromCouchPotato setting.
            string htmlOut = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_couchpotato.html");

            string couchpotatoOn = "";
            string couchpotatoOff = "";

            if (Properties.Settings.Default.getPostersFromCouchPotato) couchpotatoOn = "selected='selected'";
            else couchpotatoOff = "selected='selected'";

            string tempOut = htmlOut.Replace("{couchpotatoOff}", couchpotatoOff);
            tempOut = tempOut.Replace("{couchpotatoOn}", couchpotatoOn);

            context.Response.Status = System.Net.HttpStatusCode.OK;

            byte[] buffer = Encoding.UTF8.GetBytes(tempOut);
            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Handle settings_powermanagement.html
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ProcessingResult handleSettingsPowerManagement(RequestContext context)
        {
            // Six On/Off pairs (custom list, pause, mute, auto-play trailers, showtimes, trivia
            // slides) plus a dropdown of custom list names.
            string htmlOut = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_powermanagement.html");

            string customListOn = "";
            string customListOff = "";
            if (Properties.Settings.Default.useCustomList) customListOn = "selected='selected'";
            else customListOff = "selected='selected'";

            string pauseOn = "";
            string pauseOff = "";
            if (Properties.Settings.Default.paused) pauseOn = "selected='selected'";
            else pauseOff = "selected='selected'";

            string muteOn = "";
            string muteOff = "";
            if (Properties.Settings.Default.MuteOn) muteOn = "selected='selected'";
            else muteOff = "selected='selected'";

            string autoplayOn = "";
            string autoplayOff = "";
            if (Properties.Settings.Default.AutoPlayTrailers) autoplayOn = "selected='selected'";
            else autoplayOff = "selected='selected'";

            string showtimesOn = "";
            string showtimesOff = "";
            if (Properties.Settings.Default.useShowtimes) showtimesOn = "selected='selected'";
            else showtimesOff = "selected='selected'";


            string triviaOn = "";
            string triviaOff = "";
            if (Properties.Settings.Default.ShowTriviaSlides) triviaOn = "selected='selected'";
            else triviaOff = "selected='selected'";

            string tempOut = htmlOut.Replace("{customListOff}", customListOff);
            tempOut = tempOut.Replace("{customListOn}", customListOn);
            tempOut = tempOut.Replace("{pauseOff}", pauseOff);
            tempOut = tempOut.Replace("{pauseOn}", pauseOn);
            tempOut = tempOut.Replace("{muteOff}", muteOff);
            tempOut = tempOut.Replace("{muteOn}", muteOn);
            tempOut = tempOut.Replace("{autoPlayOff}", autoplayOff);
            tempOut = tempOut.Replace("{autoPlayOn}", autoplayOn);
            tempOut = tempOut.Replace("{showtimesOff}", showtimesOff);
            tempOut = tempOut.Replace("{showtimesOn}", showtimesOn);
            tempOut = tempOut.Replace("{triviaOff}", triviaOff);
            tempOut = tempOut.Replace("{triviaOn}", triviaOn);


            // One option element is built per name returned by CustomLists.getCustomLists, in the
            // order returned.
            string selected = "selected='selected'";
            string customListJSON = "";
            foreach (string clistname in CustomLists.getCustomLists())
            {
                string sel = "";
                // Only the name exactly equal to the customListName setting gets the selected
                // attribute. If no name matches, no option is pre-selected and the browser shows
                // its default choice.
                if (Properties.Settings.Default.customListName == clistname) sel = selected;

                // The name is HTML-encoded once and used for both the option value and its visible
                // text.
                string clistnameHtml = System.Net.WebUtility.HtmlEncode(clistname);
                string listitem = "<option value='" + clistnameHtml + "' reRender='selectCustomList' " + sel + ">" + clistnameHtml + "</option>";
                customListJSON += listitem;
            }
            tempOut = tempOut.Replace("{customList}", customListJSON);

            context.Response.Status = System.Net.HttpStatusCode.OK;

            byte[] buffer = Encoding.UTF8.GetBytes(tempOut);
            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Returns the pending command list of one display as pipe-separated text. The display id
        /// comes from the argument inside the brackets of the query, and the matching view must
        /// implement IMoviePosterWebView.
        /// </summary>
        ProcessingResult handleEvent(RequestContext context)
        {
            // With no query string, the command stays "0", so display id 0 is the one looked up.
            string command = "0";

            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // The first group takes text up to the last opening bracket and the second takes
                // text up to the last closing bracket. For example, "/event?cb(3)" gives group 1 =
                // "cb" and group 2 = "3".
                Regex reg = new Regex(@"\?(.+)\((.+)\)");
                Match m = reg.Match(context.Request.Uri.OriginalString);

                if (m.Groups.Count == 3)
                {
                    string callback = m.Groups[1].Value;
                    command = m.Groups[2].Value;
                }
            }

            List<string> commands = new List<string>();
            // Convert.ToInt32 throws FormatException when the captured text is not a whole number,
            // such as "3a".
            int did = Convert.ToInt32(command);
            // Every view of every display group is checked; this runs inside Invoke on the
            // dispatcher for the current thread.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(delegate
            {
                foreach (displayGroup g in this.controller.DisplayGroups)
                {
                    foreach (IMoviePosterView m in g.views)
                    {
                        // A view matches when its current display config has this display id. If
                        // several views match, the command list of the last one wins.
                        if (m.getCurrentDisplayConfig().displayid == did)
                        {
                            // The cast throws InvalidCastException when the matching view does not
                            // implement IMoviePosterWebView.
                            commands = ((IMoviePosterWebView)m).getCurrentCommandList();
                        }
                    }
                }
            });

            // Each command is followed by a pipe, so ["next","pause"] becomes "next|pause|", and
            // an empty list, or no matching display, gives an empty body.
            string outlist = "";
            foreach (string c in commands)
            {
                outlist += c + "|";
            }

            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            // The connection is kept alive so the client can reuse it for repeated requests.
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(outlist);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            // Cache-Control no-cache, together with an Expires value already in the past, makes
            // clients fetch fresh data on every request.
            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            // The response headers are logged to the console before the body is written.
            Console.WriteLine(context.Response.Headers.ToString());

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Returns the controller's queued status messages as a JSON array.
        /// </summary>
        ProcessingResult handleStatus(RequestContext context)
        {
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex reg = new Regex(@"\?(.+)\((.+)\)");
                Match m = reg.Match(context.Request.Uri.OriginalString);

                if (m.Groups.Count == 3)
                {
                    string callback = m.Groups[1].Value;
                    string did = m.Groups[2].Value;
                }
            }

            // ToArray takes a snapshot of the queue, so the messages are serialized in queue order
            // and the queue itself is not drained.
            string json = JsonConvert.SerializeObject(controller.statusMessages.queue.ToArray());

            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Returns the custom list names as a JSON array of strings.
        /// </summary>
        ProcessingResult handleCustomListsJSON(RequestContext context)
        {
            string json = "";

            json = JsonConvert.SerializeObject(CustomLists.getCustomLists().ToArray());


            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Returns the stored genre list, including the empty and "Unknown" entries added by the
        /// filters page, as a JSON array.
        /// </summary>
        ProcessingResult handleGenreListJSON(RequestContext context)
        {
            string json = "";

            // The entries are copied from the settings collection into a List, keeping their
            // stored order, so a plain string array is serialized.
            List<string> genreList = new List<string>();
            foreach (string g in Properties.Settings.Default.GenreList)
                genreList.Add(g);

            json = JsonConvert.SerializeObject(genreList.ToArray());

            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        ProcessingResult handleHeaderListJSON(RequestContext context)
        {
            // The header list from ImageGetter is serialized exactly as returned.
            string json = JsonConvert.SerializeObject(ImageGetter.getHeaderListJSON());

            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        ProcessingResult handleGetNewPosterIdJSON(RequestContext context)
        {
            // Serializes the value of PosterUtilities.nfo_tools.getNewPosterID, so a string comes
            // out as a quoted JSON string.
            string json = JsonConvert.SerializeObject(PosterUtilities.nfo_tools.getNewPosterID());

            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// With a query, returns the display config of the one display whose id is in the brackets;
        /// without a query, returns the configs of all views.
        /// </summary>
        ProcessingResult handleDisplaySettingsJSON(RequestContext context)
        {
            // body stays empty when no view has the requested id, so that case sends an empty
            // response rather than JSON.
            string command = "";
            string body = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex reg = new Regex(@"\?(.+)\((.+)\)");
                Match m = reg.Match(context.Request.Uri.OriginalString);

                if (m.Groups.Count == 3)
                {
                    string callback = m.Groups[1].Value;
                    command = m.Groups[2].Value;

                }

                displayConfig toReturn = new displayConfig();

                // As in handleEvent, the bracketed text must be a whole number or Convert.ToInt32
                // throws.
                int did = Convert.ToInt32(command);
                Dispatcher.CurrentDispatcher.Invoke(delegate
                {
                    foreach (displayGroup g in controller.DisplayGroups)
                    {
                        foreach (IMoviePosterView view in g.views)
                        {
                            // getCurrentDisplayConfig is called again for a matching view, and if
                            // several views share the id, the last one's config is serialized.
                            if (view.getCurrentDisplayConfig().displayid == did)
                            {
                                toReturn = view.getCurrentDisplayConfig();
                                body = JsonConvert.SerializeObject(toReturn);
                            }
                        }
                    }
                });
            }
            else
            {
                // Configs are collected in group order and then view order, one per view, so a
                // display listed in two groups appears twice.
                List<displayConfig> dconfigs = new List<displayConfig>();

                Dispatcher.CurrentDispatcher.Invoke(delegate
                {
                    foreach (displayGroup dg in controller.DisplayGroups)
                    {
                        foreach (IMoviePosterView m in dg.views)
                        {
                            dconfigs.Add(m.getCurrentDisplayConfig());
                        }
                    }
                }
                );

                // Serializing the array gives a JSON array, which is empty when there are no
                // display groups.
                body = JsonConvert.SerializeObject(dconfigs.ToArray());
            }


            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(body);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Lists the media store entries for a set of file extensions, taken from the brackets of
        /// the query or from four defaults.
        /// </summary>
        ProcessingResult handleMediaStoreJSON(RequestContext context)
        {
            List<string> extensions = new List<string>();


            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex reg = new Regex(@"\?(.+)\((.+)\)");
                Match m = reg.Match(context.Request.Uri.OriginalString);

                if (m.Groups.Count == 3)
                {
                    string callback = m.Groups[1].Value;
                    // The bracketed text is split on commas, and each part gets a leading dot if
                    // it lacks one, so "jpg,.png" becomes ".jpg" and ".png". Parts are not
                    // trimmed, so " png" becomes ". png".
                    string[] exts = m.Groups[2].Value.Split(',');
                    foreach (string e in exts)
                    {
                        string oext = e;
                        if (!oext.StartsWith(".")) oext = "." + oext;
                        extensions.Add(oext);
                    }

                }
            }
            else
            {
                // Without a query, the default extensions are .jpg, .png, .mp4 and .gif.
                extensions.Add(".jpg");
                extensions.Add(".png");
                extensions.Add(".mp4");
                extensions.Add(".gif");
            }

            List<mediaFlagJSON> dconfigs = new List<mediaFlagJSON>();

            // The extension list is passed to getMediaStore and its result is serialized as
            // returned.
            string json = JsonConvert.SerializeObject(PosterUtilities.nfo_tools.getMediaStore(extensions));


            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);

            return ProcessingResult.Abort;
        }

        /// <summary>
        /// Returns a JSON list of alternate images for an id and an image type, where the id's
        /// prefix picks the source.
        /// </summary>
        ProcessingResult handleAlternateImagesJSON(RequestContext context)
        {
            // These defaults apply unless the bracketed text splits into exactly two parts. With
            // an empty id, none of the prefix branches below run, so the response is an empty JSON
            // array.
            string imdb = "";
            string type = "poster";

            //because this is a AJAX get, we have to check if the request was an array of data or a single value
            //when we send a get with id=1234&status=["updated"], it seems to send id[]=1234&status[]= which causes problems
            //so we figured we'd just send a comma separated value instead

            List<mediaFlagJSON> dlist = new List<mediaFlagJSON>();


            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex reg = new Regex(@"\?(.+)\((.+)\)");
                Match m = reg.Match(context.Request.Uri.OriginalString);

                if (m.Groups.Count == 3)
                {
                    string cbname = m.Groups[1].Value;
                    string[] parms = m.Groups[2].Value.Split(',');
                    // The bracketed text must be id and type separated by one comma, for example
                    // "tt0111161,poster"; any other number of parts leaves both defaults in place.
                    if (parms.Length == 2)
                    {
                        imdb = parms[0];
                        type = parms[1];
                    }
                }
            }

            string movieButtons = "";

            // Ids starting with "ttc" are excluded first, because they would otherwise also pass
            // the "tt" test; the prefix checks ignore case.
            if (!imdb.ToLower().StartsWith("ttc"))
            {
                if (imdb.ToLower().StartsWith("tt"))
                {
                    Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);

                    // The TMDB configuration supplies the image base URL, which is joined with a
                    // size segment and each image's file_path.
                    TmdbConfiguration config = tmdb.GetConfiguration();
                    string basePath = config.images.base_url;
                    string imageSize = "w185";

                    switch (type)
                    {
                        case "poster":
                            List<Poster> posters = ImageGetter.getAlternatePosters(imdb, Properties.Settings.Default.language);
                            foreach (Poster p in posters)
                            {
                                // The thumbnail uses the "w185" size and the full image uses
                                // "original", so a file_path "/abc.jpg" yields basePath +
                                // "w185/abc.jpg" and basePath + "original/abc.jpg".
                                string thumbpath = basePath + imageSize + p.file_path;
                                string fullpath = basePath + "original" + p.file_path;
                                // The label names the source and the pixel size, for example
                                // "themoviedb.org 1000 x 1500".
                                mediaFlagJSON jf = new mediaFlagJSON("themoviedb.org " + p.width + " x " + p.height, thumbpath, fullpath, "image", 0);
                                dlist.Add(jf);
                            }
                            // The ImageGetter.getFanartTVMovieArt results for the same id and type
                            // are appended after the TMDB entries.
                            dlist.AddRange(ImageGetter.getFanartTVMovieArt(imdb, "", "", type));
                            break;
                        case "background":
                            List<Backdrop> backdrops = ImageGetter.getAlternateBackdrops(imdb, Properties.Settings.Default.language);

                            foreach (Backdrop b in backdrops)
                            {
                                string thumbpath = basePath + imageSize + b.file_path;
                                string fullpath = basePath + "original" + b.file_path;
                                mediaFlagJSON jf = new mediaFlagJSON("themoviedb.org " + b.width + " x " + b.height, thumbpath, fullpath, "image", 0);
                                dlist.Add(jf);
                            }
                            dlist.AddRange(ImageGetter.getFanartTVMovieArt(imdb, "", "", type));
                            break;
                        // "logo" and any other unrecognised type get only the
                        // ImageGetter.getFanartTVMovieArt results, with no TMDB lookup.
                        case "logo":
                        default:
                            List<mediaFlagJSON> fanart = ImageGetter.getFanartTVMovieArt(imdb, "", "", type);
                            dlist.AddRange(fanart);
                            break;
                    }

                }
                else if (imdb.ToLower().StartsWith("gb"))
                {
                    // Every "gb" in the id is removed before conversion, so "gb1234" gives 1234;
                    // an id such as "GB1234" passes the case-insensitive prefix test but keeps its
                    // letters here, and Convert.ToInt32 then throws.
                    int gID= Convert.ToInt32(imdb.Replace("gb", ""));
                    List<string> giantbombimgs = giantBomb.getAlternatePosters(gID);

                    foreach (string ii in giantbombimgs)
                    {
                        movieButtons += "<li class=\"movie\"  id=\"" + imdb + "\"  title=\"" + ii + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + ii + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + " </h3></a></li>";
                        // Each returned image URL is used as the label, the thumbnail and the full
                        // path.
                        mediaFlagJSON jf = new mediaFlagJSON(ii, ii, ii, "image", 0);
                        dlist.Add(jf);
                    }
                }
            }

            // Serializing the list always gives a JSON array, empty when no branch added anything.
            string json = JsonConvert.SerializeObject(dlist);


            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;

            byte[] buffer = Encoding.UTF8.GetBytes(json);

            context.Response.ContentType = new ContentTypeHeader("application/json");

            StringHeader cacheheader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheheader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));

            context.Response.Body.Write(buffer, 0, buffer.Length);
            return ProcessingResult.Abort;
        }
    }
}
