/*
 * Renders three settings pages for the web interface. Each reads an HTML template from the
 * Webserver folder under the current directory, replaces {token} placeholders with values from
 * Settings.Default, plugin settings, trivia subfolders or custom lists, writes the result as UTF-8
 * with status 200, and returns SendResponse. A boolean setting becomes a pair of strings in which
 * exactly one holds selected='selected', which marks the On or Off option of a toggle. The plugin
 * options page answers only when the URI carries a query; otherwise it returns Continue so that
 * other handlers can respond.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.IO;
using HttpServer;
using HttpServer.Authentication;
using HttpServer.Modules;
using HttpServer.Helpers;
using MediaPlayerInterface;
using MPlayer.DotNet;
using Awesomium.Windows.Controls;
using Awesomium.Core;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using MoviePoster.Properties;
using System.Windows.Forms;
using System.Windows;
using HttpListener = HttpServer.HttpListener;
namespace MoviePoster {
    partial class processModule : HttpServer.Modules.IModule {
        /// <summary>
        /// Reads the plugin name from the query: a URI ending in ?name(Example) gives group 2 =
        /// "Example". Because the first group is greedy, ?a(b)(c) gives "c". Without a "?" the
        /// method writes nothing and returns Continue.
        /// </summary>
        private HttpServer.ProcessingResult handleSettingsPluginOptions(HttpServer.RequestContext context){
            HttpServer.ProcessingResult pr = ProcessingResult.Continue;

            // The template is read before the query check, so a missing file throws out of the
            // method even for requests that would otherwise return Continue.
            string template= File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_pluginoptions.html");
            string selectedplugin="";
            if (context.Request.Uri.OriginalString.Contains("?")) {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                // Groups.Count is 3 for this two-group pattern whether or not it matched. On no
                // match, Groups[2].Value is empty, so selectedplugin stays empty and only a plugin
                // reporting an empty name would be listed.
                if (m.Groups.Count == 3) {
                    selectedplugin = m.Groups[2].Value;
                }
                string pluginoptions = "";
                // Every loaded plugin is asked for its settings, and the name comparison is exact
                // and case-sensitive. If two plugins report the same name, rows for both are
                // appended.
                foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in controller.loadedPlugins){
                    MediaPlayerInterface.MediaPlayerSettings ps = plugin.getSettings();
                    if (ps.pluginName == selectedplugin) {
                        foreach (MediaPlayerInterface.MediaPlayerSetting s in ps.settingsList) {
                            // An exception while rendering one setting drops only that setting's
                            // row; the loop goes on with the next setting.
                            try {
                                // Values, descriptions and names are HTML-encoded before they go
                                // into text and attribute positions. The encoded name serves as
                                // both the input's name and its id.
                                string value = WebUtility.HtmlEncode(s.settingData);
                                string desc = WebUtility.HtmlEncode(s.settingDescription);
                                string readable = WebUtility.HtmlEncode(s.settingName);
                                string type = s.datatype;
                                // Only the datatypes string, maskedstring and bool produce a row.
                                // Any other datatype is skipped silently.
                                switch (type) {
                                    case "string":
                                        pluginoptions = pluginoptions + "<tr><td colspan=1 rowspan=1><table class=\"mobilegrid3\" cellpadding=0 cellspacing=0><tr>"
                                                        + " <td  colspan=1 rowspan=1>" + readable + "</td>"
                                                        + " <td  colspan=1 rowspan=1>" + desc + "</td>"
                                                        + " <td colspan=1 rowspan=1><input onchange=\"textPluginSetting(this)\" type=\"text\" class=\"txtinput\" name=\"" + readable + "\" id=\"" + readable + "\" value=\"" + value + "\"></td></tr></table></td></tr>";
                                        break;
                                    // Same row as for string, except that the input type is
                                    // password, so the browser masks the current value.
                                    case "maskedstring":
                                        pluginoptions = pluginoptions + "<tr><td colspan=1 rowspan=1><table class=\"mobilegrid3\" cellpadding=0 cellspacing=0><tr>"
                                                        + " <td  colspan=1 rowspan=1>" + readable + "</td>"
                                                        + " <td  colspan=1 rowspan=1>" + desc + "</td>"
                                                        + " <td colspan=1 rowspan=1><input onchange=\"textPluginSetting(this)\" type=\"password\" class=\"txtinput\" name=\"" + readable + "\" id=\"" + readable + "\" value=\"" + value + "\"></td></tr></table></td></tr>";
                                        break;
                                    case "bool":
                                        // "true" in any casing selects Yes, and every other value,
                                        // including "1" or an empty string, selects No. For
                                        // example, "True" gives isfalse 0, so checkoption carries
                                        // the selected attribute for the on option.
                                        int isfalse = 1;
                                        if (value.ToLower() == "true") {
                                            isfalse = 0;
                                        }
                                        else {
                                            isfalse = 1;
                                        }
                                        string checkoption = "";
                                        string checkoption2 = "";
                                        if (isfalse == 0) {
                                            checkoption = "selected='selected'";
                                        }
                                        else {
                                            checkoption2 = "selected='selected'";
                                        }
                                        // The slider's options have the values off and on, with
                                        // exactly one marked selected. A change calls
                                        // togglePluginSetting.
                                        pluginoptions = pluginoptions + " <tr><td colspan=1 rowspan=1><table class=\"mobilegrid3\" cellpadding=0 cellspacing=0><tr><td  colspan=1 rowspan=1>" + readable + "</td><td  colspan=1 rowspan=1>" + desc + "</td><td colspan=1 rowspan=1><div data-role=\"fieldcontain\" class=\"mobiletoggle1\" name=\"" + readable + "\"><select onchange=\"togglePluginSetting(this)\" data-role=\"slider\" class=\"mobiletogglePluginSetting\"  name=\"" + readable + "\" id=\"" + readable + "\"data-theme='a' data-track-theme='a' class=' mobiletoggle1 '><option value=\"off\" " + checkoption2 + ">No</option><option value=\"on\" " + checkoption + ">Yes</option></select></div></td></tr></table></td></tr>";
                                        break;
                                }
                            }
                            catch {
                            }
                        }
                    }
                }
                // Replace swaps every occurrence of each token. The plugin name is encoded here
                // because selectedplugin came raw from the URI.
                string output = template.Replace("{settinglist}", pluginoptions);
                output = output.Replace("{pluginName}", WebUtility.HtmlEncode(selectedplugin));
                context.Response.Status = System.Net.HttpStatusCode.OK;
                byte[] data = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(data, 0, data.Length);
                pr = ProcessingResult.SendResponse;
            }
            return pr;
        }
        /// <summary>
        /// Always renders the page and returns SendResponse, whatever the URI. Each of the four
        /// boolean settings becomes an On/Off pair. For example, UseCustomFolder true fills
        /// usingcustomposters and leaves notusingcustomposters empty.
        /// </summary>
        private HttpServer.ProcessingResult handleSettingsUserPosters(HttpServer.RequestContext context){
            string template = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_userposters.html");
            string usingcustomposters = "";
            string notusingcustomposters = "";
            string usingshowtimes = "";
            string notusingshowtimes = "";
            string usingtriviaslides = "";
            string notusingtriviaslides = "";
            string usingtriviasubfolders = "";
            string notusingtriviasubfolders = "";

            if (MoviePoster.Properties.Settings.Default.UseCustomFolder) {
                usingcustomposters = "selected='selected'";
                }
                else {
                notusingcustomposters = "selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.useShowtimes) {
                usingshowtimes = "selected='selected'";
                }
                else {
                notusingshowtimes = "selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.ShowTriviaSlides) {
                usingtriviaslides = "selected='selected'";
                }
                else {
                notusingtriviaslides = "selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.useTriviaSubfolders) {
                usingtriviasubfolders = "selected='selected'";
                }
                else {
                notusingtriviasubfolders = "selected='selected'";
            }


            string customposterpath = MoviePoster.Properties.Settings.Default.CustomFolderLocation;
            string triviaslidepath = MoviePoster.Properties.Settings.Default.TriviaSourceFolder;

            string trividfrequency = MoviePoster.Properties.Settings.Default.TriviaFrequency.ToString();
            string customfrequency = MoviePoster.Properties.Settings.Default.CustomFrequency.ToString();
            string showtimeFrequency = MoviePoster.Properties.Settings.Default.showtimeFrequency.ToString();

            string triviasubfolderslist = "";
            // Builds one checkbox per subfolder returned by locations.getTriviaSubFolders, checked
            // when triviaSubFolders contains that name. For example, folders A and B with only B
            // saved give A unchecked and B checked. The folder name serves as both the id and the
            // label text.
            foreach (string s in locations.getTriviaSubFolders()) {
                string checkme = "";
                if (MoviePoster.Properties.Settings.Default.triviaSubFolders.Contains(s)) {
                    checkme = "checked";
                }
                triviasubfolderslist = triviasubfolderslist + "<fieldset data-role='controlgroup'>\r\n";
                triviasubfolderslist = triviasubfolderslist + "<li><input type='checkbox' id='" + s + "' class='triviasubfolder' " + checkme + "/>\r\n";
                triviasubfolderslist = triviasubfolderslist + "<label for='" + s + "'> <h3>" + s + "</h3> </label>\r\n";
                triviasubfolderslist = triviasubfolderslist + "</li></fieldset>\r\n";
            }

            // If there are no subfolders, {triviasubfolders} is replaced by an empty string. The
            // frequencies go in as their ToString text.
            string output = template.Replace("{customPostersOff}", notusingcustomposters);
            output = output.Replace("{customPostersOn}", usingcustomposters);
            output = output.Replace("{showtimesOff}", notusingshowtimes);
            output = output.Replace("{showtimesOn}", usingshowtimes);
            output = output.Replace("{triviaOff}", notusingtriviaslides);
            output = output.Replace("{triviaOn}", usingtriviaslides);
            output = output.Replace("{triviaSubOff}", notusingtriviasubfolders);
            output = output.Replace("{triviaSubOn}", usingtriviasubfolders);
            output = output.Replace("{triviaPath}", triviaslidepath);
            output = output.Replace("{customPath}", customposterpath);
            output = output.Replace("{triviaFrequency}", trividfrequency);
            output = output.Replace("{customFrequency}", customfrequency);
            output = output.Replace("{showtimeFrequency}", showtimeFrequency);
            output = output.Replace("{triviasubfolders}", triviasubfolderslist);
            // The body is the filled template encoded as UTF-8, sent with status 200.
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(output);
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

        //Settings page for List Sources
          private HttpServer.ProcessingResult handleSettingsSources(HttpServer.RequestContext context) {
            
            string templatesettings= File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_listsourceoptions.html");
            string customListOn = "";
            string customListOff = "";
            string popularOn="";
            string popularOff="";
            string topRatedOn="";
            string topRatedOff="";
            string upcomingOn="";
            string upcomingOff="";
            string nowPlayingOn="";
            string nowPlayingOff="";
            string tmdb_val="";
            string tmdb_off="";
            string redbox_val="";
            string redbox_off="";
            string couchpotato_val="";
            string couchpotato_off="";
            string pluginlibrary_val="";
            string pluginlibrary_off="";
            string cache_on="";
            string cache_off="";
            string customLists="";
            
            if (MoviePoster.Properties.Settings.Default.useCustomList) {
                customListOn = "selected='selected'";
            }
            else {
                customListOff = "selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.tmdbPopular) {
                popularOn="selected='selected'";
            }
            else{
                popularOff="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.tmdbTopRated) {
                topRatedOn="selected='selected'";
            }
            else{
                topRatedOff="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.tmdbUpcoming) {
                upcomingOn="selected='selected'";
            }
            else{
                upcomingOff="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.tmdbNowPlaying) {
                nowPlayingOn="selected='selected'";
            }
            else{
                nowPlayingOff="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.getPostersFromTMDB) {
                tmdb_val="selected='selected'";
            }
            else{
                tmdb_off="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.getposterlistfromredbox) {
                redbox_val="selected='selected'";
            }
            else{
                redbox_off="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.getPostersFromCouchPotato) {
                couchpotato_val="selected='selected'";
            }
            else{
                couchpotato_off="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.getposterlistfrompluginlibrary) {
                pluginlibrary_val="selected='selected'";
            }
            else{
                pluginlibrary_off="selected='selected'";
            }
            if (MoviePoster.Properties.Settings.Default.getPostersFromCache) {
                cache_on="selected='selected'";
            }
            else{
                cache_off="selected='selected'";
            }
          
            string output = templatesettings.Replace("{customListOn}",customListOn);
            output = output.Replace("{customListOff}",customListOff);
            output = output.Replace("{popularOff}",popularOff);
            output = output.Replace("{popularOn}",popularOn);
            output = output.Replace("{topRatedOff}",topRatedOff);
            output = output.Replace("{topRatedOn}",topRatedOn);
            output = output.Replace("{upcomingOff}",upcomingOff);
            output = output.Replace("{upcomingOn}",upcomingOn);
            output = output.Replace("{nowPlayingOff}",nowPlayingOff);
            output = output.Replace("{nowPlayingOn}",nowPlayingOn);
            output = output.Replace("{tmdbOn}",tmdb_val);
            output = output.Replace("{tmdbOff}",tmdb_off);
            output = output.Replace("{redboxOn}",redbox_val);
            output = output.Replace("{redboxOff}",redbox_off);
            output = output.Replace("{couchpotatoOn}",couchpotato_val);
            output = output.Replace("{couchpotatoOff}",couchpotato_off);
            output = output.Replace("{pluginlibraryOn}",pluginlibrary_val);
            // The token replaced here is spelled {pluginlibaryOff}, so the template has to contain
            // that exact spelling for the Off option to be marked.
            output = output.Replace("{pluginlibaryOff}",pluginlibrary_off);
            output = output.Replace("{cacheOn}",cache_on);
            output = output.Replace("{cacheOff}",cache_off);
            // Page limits go in as ToString text; for example, a popularPageLimit of 3 becomes
            // "3".
            output = output.Replace("{popular_val}",MoviePoster.Properties.Settings.Default.popularPageLimit.ToString());
            output = output.Replace("{topRated_val}",MoviePoster.Properties.Settings.Default.topRatedPageLimit.ToString());
            output = output.Replace("{upcoming_val}",MoviePoster.Properties.Settings.Default.upcomingPageLimit.ToString());
            output = output.Replace("{nowPlaying_val}",MoviePoster.Properties.Settings.Default.nowPlayingPageLimit.ToString());
            customLists = "";

            // A list is checked when any entry of activeCustomLists equals its name exactly. The
            // inner loop keeps scanning after a hit, which has no further effect. Each name and
            // its check state are also written to the console.
            foreach (string c in CustomLists.getCustomLists()) {
                string checkme = "";
                foreach(string chk in MoviePoster.Properties.Settings.Default.activeCustomLists){
                    if (chk == c) {
                        checkme = "checked";
                    }
                }
                Console.WriteLine(c + " " + checkme);
                customLists = customLists + "<fieldset data-role='controlgroup'>\r\n";
                customLists = customLists + "<li><input type='checkbox' id='" + c + "' class='customlist' " + checkme + "/>\r\n";
                customLists = customLists + "<label for='" + c + "'> <h3>" + c + "</h3> </label>\r\n";
                customLists = customLists + "</li></fieldset>\r\n";

            }
            output = output.Replace("{customLists}",customLists);
			
            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] data = Encoding.UTF8.GetBytes(output);
            context.Response.Body.Write(data, 0, data.Length);
            return ProcessingResult.SendResponse;
        }

    }
}
