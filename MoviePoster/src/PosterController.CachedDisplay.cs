/*
 * Chooses what the poster screens show and pushes cached titles to every display group.
 * showNowPlaying polls the active media-player plugins and either hands control to the
 * playback-started handler or, unless paused, calls showNext. updateUIfromCache takes one cached
 * title and works through every display group. When a group has an auxiliary view, it first
 * gathers related titles from a local relatedmovies.xml, from a cache folder keyed by IMDb id, or
 * from TMDb. It then dispatches on each view's function: primary views get the title, auxiliary
 * views get a cached related poster, and info views get an image rendered from a zipped layout
 * template. Both methods share controller state such as currentlyplaying, currentPosterImdb,
 * previewUrl and the trailer thread.
 */
using MediaPlayerInterface;
using MoviePosterCommon;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WatTmdb;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// expose the availible data sources to the user.
        /// </summary>
        public partial struct Sources
        {
            /// <summary>
            /// Flags that switch three optional data sources on or off; this part of the partial
            /// struct only declares the flags.
            /// </summary>
            public bool enableShowtimes { get; set; }
            public bool enableSonarr { get; set; }

            public bool enableRadarr { get; set; }
        }

       

        /// <summary>
        /// Decides between showing live playback and cycling cached posters. The outer catch only
        /// logs, so a failure here never reaches the caller; the inner catch falls back to showNext
        /// unless paused.
        /// </summary>
        public async void showNowPlaying()
        {
            try
            {
                // Cleared before the plugin scan so no earlier playback title survives when
                // nothing is found playing.
                currentlyplaying = "";

                try
                {
                    //check that there's something playing on our plugins
                    bool playing = false;
                    // Only plugins that are active and report more than one host property are
                    // checked; one player that is not stopped is enough to take the plugin path.
                    foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface mp in activePlugins)
                    {
                        // Null entries in activePlugins are skipped rather than failing the whole
                        // scan.
                        if (mp != null)
                        {
                            if (mp.isActive())
                            {
                                // Result waits synchronously for the host-property task; a plugin
                                // reporting one or zero entries is not treated as connected.
                                if (mp.getConnectedHostProperties().Result.Length > 1)
                                {
                                    playbackStatus status = mp.getPlaybackStatus();
                                    // Any status other than Stopped counts as playing, so a paused
                                    // player still takes the plugin path.
                                    if (status != playbackStatus.Stopped)
                                    {
                                        playing = true;
                                    }
                                }
                            }
                        }
                    }


                    if (playing)
                    {
                        try
                        {
                            // The playback handler is called directly with a null event argument
                            // to redraw from the playing plugin.
                            pluginclass_PlaybackStarted(this, null);
                        }
                        catch (Exception ex)
                        {
                            // When the plugin display fails, the home screen is shown, the
                            // time-update thread is aborted and runTimer is restarted so cached
                            // cycling resumes.
                            LogWriter.WriteLine("Unable to update display from plugin in ShowNowPlaying - " + ex.Message);
                            showHomeScreen();
                            updateTimeThread.Abort();
                            runTimer.Start();

                        }
                    }
                    else
                    {
                        // Either the saved paused setting or the in-memory tempPause stops the
                        // display from advancing.
                        if (!Properties.Settings.Default.paused && !tempPause)
                        {
                            showNext();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while polling plugins land here and still advance the display, so a
                    // broken plugin cannot freeze the rotation.
                    LogWriter.WriteLine("Error in showNowPlaying: " + ex.Message);
                    if (!Properties.Settings.Default.paused && !tempPause)
                    {
                        showNext();
                    }
                }
            }
            catch (Exception ex)
            {

                LogWriter.WriteLine("Unable to update display from tmdb in ShowNowPlaying" + ex.Message);
            }
         
        }
        

        /// <summary>
        /// Pushes one cached title to every display group. A null or empty displaygroupname gathers
        /// related movies for all groups; a name limits that gathering to the matching group, but
        /// every group's views are still updated. Errors for one view are logged and the loop
        /// continues.
        /// </summary>
        private async void updateUIfromCache(PosterDisplayObject title, string displaygroupname = null)
        {
            try
            {

                //try to stop the auto trailer player if it's running...
                try
                {
                    // Any exception from aborting the trailer thread is swallowed so the display
                    // update always proceeds.
                    autoPlayTrailerThread.Abort();
                }
                catch { }

                //our current poster will show we're not playing a plugin, so set it here.
                currentPosterImdb = title.imdbid;
                // Cleared because a cached poster has no plugin preview to show.
                previewUrl = null;

                LogWriter.WriteLine("Nothing Is Playing.....Updating From Cache");
                // The main title is prepared once, before any group is processed.
                preparePosterForDisplay(title);
                foreach (displayGroup grp in DisplayGroups)
                {
                    // Candidate related titles for this group only; it is rebuilt for each group
                    // and consumed as the auxiliary views pick from it.
                    List<posterListObject> tmdblist = new List<posterListObject>();
                    bool hasRelatedAuxViews = false;

                    foreach (IMoviePosterView view in grp.views)
                    {

                        try
                        {
                            // A view whose config cannot be read is treated as not auxiliary; one
                            // auxiliary view is enough to trigger the related-movie lookup.
                            if (view.getCurrentDisplayConfig().function == displayFunction.auxilary)
                            {
                                hasRelatedAuxViews = true;
                                break;
                            }
                        }
                        catch { }
                    }

                    if (hasRelatedAuxViews)
                    {
                        //see if there's a relatedmovies.xml,
                        if ((displaygroupname == null || grp.name == displaygroupname || displaygroupname == "")) // only get related movies from one group or all groups, based on the displaygroupname
                        {
                            // A relatedmovies.xml already kept for this id is preferred over any
                            // lookup.
                            if (nfo_tools.hasLocalRelatedMoviesXML(display.imdbid))
                            {
                                List<posterListObject> localmovielist = nfo_tools.getRelatedMoviesXML(display.imdbid);
                                tmdblist.AddRange(localmovielist);

                            }
                            else
                            {
                                //see if there's a relatedmovies.xml in a different folder
                                string cacheFolderByImdbid = "";
                                // Cache folders are named "<imdbid>-<title>", as built for
                                // cachepath in the info case, so "tt123-*" finds the folder for id
                                // tt123 and the first match is used.
                                var subdirs = Directory.GetDirectories(locations.movieCacheLocation, display.imdbid + "-*").ToList();

                                if (subdirs.Count > 0)
                                {
                                    cacheFolderByImdbid = subdirs[0];
                                }
                                // With no match the path stays empty, Directory.Exists returns
                                // false, and nothing is fetched here.
                                if (Directory.Exists(cacheFolderByImdbid))
                                {
                                    // Similar titles are fetched and written to a
                                    // relatedmovies.xml in that folder so later calls can load
                                    // them locally; tmdblist is empty at this point, so only the
                                    // fetched entries are saved.
                                    customListXML clxml = new customListXML(Path.Combine(cacheFolderByImdbid, "relatedmovies.xml"), false);
                                    tmdblist.AddRange(nfo_tools.getSimilarMovieIds(display.imdbid, Properties.Settings.Default.language, 20, true));
                                    clxml.addRange(tmdblist, true, true);

                                }
                            }

                            //if we dont have at least one view per displaygroup after trying to get related movies, get them from tmdb....
                            if (tmdblist.Count < grp.views.Count && title.type == PosterDisplayMediaType.movie)  // it wont find similar movies for a show, although it will return SOMETHING...
                            {
                                tmdblist.AddRange(nfo_tools.getSimilarMovieIds(display.imdbid, Properties.Settings.Default.language, 20, false));
                            }

                            // Optionally fetches TMDb details for related titles that are not yet
                            // cached and queues each one through addToTrailerDownloads.
                            if (Properties.Settings.Default.getRelatedPosters && title.type == PosterDisplayMediaType.movie)  // it wont find similar movies for a show, although it will return SOMETHING...
                            {

                                //get up to the max number to get from the settings
                                int m = 0;
                                foreach (posterListObject t in tmdblist)
                                {
                                    // Only uncached entries count toward numReatedPostersToGet.
                                    // For example, with a limit of 3 and ten entries of which two
                                    // are cached, the first three uncached entries are fetched and
                                    // the rest are ignored.
                                    if (m < Properties.Settings.Default.numReatedPostersToGet && !nfo_tools.isCached(t.posterid)) //in case we grabbed from related movies xml or the override
                                    {
                                        PosterDisplayObject thisMovie = new PosterDisplayObject(tmdb.GetMovieByIMDB(t.posterid, ""));
                                        addToTrailerDownloads(thisMovie);
                                        m++;
                                    }

                                }
                            }
                        }
                    }


                    // Second pass over the same views: each is filled according to the function in
                    // its current display config.
                    foreach (IMoviePosterView view in grp.views)
                    {
                        try
                        {
                            displayConfig config = view.getCurrentDisplayConfig();
                            switch (config.function)
                            {
                                case displayFunction.primary:
                                    // The time display is reset to zero with empty text before a
                                    // cached poster replaces whatever was shown.
                                    view.updateTimeDelegate(0, "", "", false);
                                    // A title without an id is silently not shown on primary
                                    // views.
                                    if (!String.IsNullOrWhiteSpace(title.imdbid))
                                    {
                                        view.InvokeDisplayUpdate(title, "UpdateUI cache imdbid");
                                        LogWriter.WriteLine("Showing poster for '" + title.title +"' on displaygroup: " + grp.name);
                                    }
                                    break;
                                case displayFunction.auxilary:
                                    // thisindex stays -1 unless some entry asks for this display;
                                    // preferredfound later lets that entry through without the
                                    // filter check.
                                    int thisindex = -1;
                                    bool preferredfound = false;
                                    foreach (posterListObject t in tmdblist)
                                    {
                                        try
                                        {
                                            // preferreddisplayid is a string. An entry with "2"
                                            // matches display 2, and a later match overrides an
                                            // earlier one. Values that fail to parse are ignored
                                            // by the empty catch.
                                            if (!String.IsNullOrEmpty(t.preferreddisplayid) && config.displayid == Convert.ToInt32(t.preferreddisplayid))
                                            {
                                                preferredfound = true;
                                                thisindex = tmdblist.IndexOf(t);
                                            }
                                        }
                                        catch { }
                                    }


                                    //pick a poster at ranodm from tmbblist to display...

                                    string thisPosterImdbid = title.imdbid;
                                    // Without a preferred entry, a random position in the list is
                                    // chosen; an empty list leaves thisindex at -1.
                                    if (tmdblist.Count > 0 && thisindex == -1) { thisindex = new Random().Next(tmdblist.Count); }
                                    bool found = false;
                                    // Each pass takes the entry at thisindex, removes it from the
                                    // list and picks a new random index. The loop ends when a
                                    // poster is accepted, or through the break below once the list
                                    // is exhausted.
                                    while (!found && tmdblist.Count >= 0)
                                    {

                                        if (tmdblist.Count > 0)
                                        {
                                            // A title whose id contains "tt0000" keeps its own id
                                            // instead of the related one.
                                            thisPosterImdbid = tmdblist.ElementAt(thisindex).posterid; if (tmdblist.Count == 0 || title.imdbid.Contains("tt0000")) { thisPosterImdbid = title.imdbid; }
                                            if (thisindex < tmdblist.Count)
                                            {
                                                // Removing the used entry means the next pass, and
                                                // the next auxiliary view in this group, cannot pick
                                                // it again.
                                                tmdblist.RemoveAt(thisindex);
                                            }
                                        }

                                        // Once the list is empty, the title's own id becomes the
                                        // candidate. Because that id is always accepted when
                                        // cached, the last pass can still show something.
                                        if (!found && tmdblist.Count == 0)
                                        {
                                            thisPosterImdbid = title.imdbid;
                                        }
                                        if (tmdblist.Count > 0)
                                        {
                                            thisindex = new Random().Next(tmdblist.Count);
                                        }


                                        // Only cached posters are shown; uncached candidates are
                                        // logged and the loop moves on to the next entry.
                                        if (nfo_tools.isCached(thisPosterImdbid))
                                        {

                                            PosterDisplayObject thispost = nfo_tools.getPosterDisplayObjectFromCache(thisPosterImdbid, true);
                                            // A cached candidate is accepted if it passes the
                                            // user's filters, if a preferred entry was found for
                                            // this display, or if it is the title itself.
                                            if (nfo_tools.passesFilterCheck(thispost) || preferredfound || thisPosterImdbid == title.imdbid)
                                            {
                                                found = true;
                                                preparePosterForDisplay(thispost);
                                                // The header is set after preparePosterForDisplay,
                                                // so the "similar" header is what the view receives.
                                                thispost.header = PosterDisplayHeader.similar;
                                                view.updateTimeDelegate(0, "", "", false);
                                                if (!String.IsNullOrWhiteSpace(thispost.imdbid))
                                                {
                                                    view.InvokeDisplayUpdate(thispost, "UpdateUI cache imdbid");
                                                    LogWriter.WriteLine("Showing similar poster '" + thispost.title + "' for '" + title.title + "' on displaygroup: " + grp.name );
                                                }
                                                
                                            }
                                        }
                                        else
                                        {


                                           LogWriter.WriteLine("similar poster '" + thisPosterImdbid + "' for '" + title.title + "' is not cached and will not be shown");
                                        }

                                        // The loop exits here when candidates run out without
                                        // success; the fallback below then handles the view.
                                        if (!found && tmdblist.Count == 0)
                                        {
                                            break;
                                        }
                                    }
                                    // Fallback: the title's own cached poster is shown on the
                                    // auxiliary view.
                                    if (!found) //no similar posters are cached, then we will simply display a the poster whose ID has been passed in for the requested user auxilary view.
                                    {
                                        PosterDisplayObject thisp = nfo_tools.getPosterDisplayObjectFromCache(title.imdbid, true);
                                        preparePosterForDisplay(thisp);
                                        title.header = PosterDisplayHeader.similar;
                                        view.updateTimeDelegate(0, "", "", false);
                                        view.InvokeDisplayUpdate(thisp, "UpdateUI cache imdbid");
                                    }
                                    break;
                                case displayFunction.info:
                                    try
                                    {


                                        view.updateTimeDelegate(0, "", "", false);

                                        // A fresh object is built from selected fields of the
                                        // title, so the rendered ticket image can replace poster,
                                        // background and logo without altering the cached title.
                                        PosterDisplayObject newticketobject = new PosterDisplayObject();
                                        newticketobject.imdbid = title.imdbid;
                                        newticketobject.movie = title.movie;
                                        newticketobject.cast = title.cast;
                                        newticketobject.plotOutline = title.plotOutline;
                                        // Plot and cast fields are copied first so the derived
                                        // plot and cast info is computed from them.
                                        newticketobject.updatePlotInfo();
                                        newticketobject.updateCastInfo();

                                        string cachepath = Path.Combine(locations.movieCacheLocation, title.imdbid + "-" + nfo_tools.MakeValidFileName(title.title));

                                        newticketobject.tagline = title.tagline;
                                        newticketobject.mpaaRating = title.mpaaRating;
                                        newticketobject.runtime = title.runtime;
                                        newticketobject.studio = title.studio;
                                        newticketobject.header = title.header;
                                        newticketobject.userHeader = title.userHeader;
                                        // Background and logo names are rooted in the title's
                                        // cache folder, e.g. "<cache>/tt123-Title/<background>"; a
                                        // null name yields the folder path itself.
                                        newticketobject.background = Path.Combine(cachepath, title.background == null ? "" : title.background);
                                        newticketobject.logo = Path.Combine(cachepath, title.logo == null ? "" : title.logo);
                                        newticketobject.poster = title.poster;
                                        newticketobject.aspectRatio = title.aspectRatio;
                                        newticketobject.audioChanels = title.audioChanels;
                                        newticketobject.audioCodec = title.audioCodec;
                                        newticketobject.resolution = title.resolution;
                                        newticketobject.userRating = title.userRating;
                                        newticketobject.RTaudienceRating = title.RTaudienceRating;
                                        newticketobject.RTaudienceScore = title.RTaudienceScore;
                                        newticketobject.RTcriticRating = title.RTcriticRating;
                                        newticketobject.RTcriticScore = title.RTcriticScore;
                                        newticketobject.TmdbVoteAverage = title.TmdbVoteAverage;
                                        newticketobject.TmdbVoteCount = title.TmdbVoteCount;
                                        newticketobject.trailerURL = title.trailerURL;
                                        newticketobject.trailerType = title.trailerType;

                                        string templatetouse = "";


                                        displayConfig d = view.getCurrentDisplayConfig();

                                        string filetoreturn = "";
                                        string webfilename = "";

                                        // Both landscape layouts use the landscape template and an
                                        // "_l_info.jpg" name; every other layout uses the portrait
                                        // template and "_p_info.jpg". For id tt123 that gives
                                        // "tt123_l_info.jpg" or "tt123_p_info.jpg" in the web
                                        // folder.
                                        if (d.layout == displayLayout.landscape || d.layout == displayLayout.weblandscape)
                                        {
                                            templatetouse = locations.defaultInfoLandscapeLayoutPath;
                                            webfilename = title.imdbid + "_l_info.jpg";
                                            filetoreturn = Path.Combine(locations.weblocation, webfilename);

                                        }
                                        else
                                        {
                                            templatetouse = locations.defaultInfoPortraitLayoutPath;
                                            webfilename = title.imdbid + "_p_info.jpg";
                                            filetoreturn = Path.Combine(locations.weblocation, webfilename);
                                        }

                                        // Without a template file no image is rendered, and the
                                        // copied title data is shown with the title's own poster.
                                        if (File.Exists(templatetouse))
                                        {
                                            //unzip 
                                            FileInfo m = new FileInfo(templatetouse);
                                            string tempunzipfolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster"), "Temp");
                                            if (!Directory.Exists(tempunzipfolder)) { Directory.CreateDirectory(tempunzipfolder); }
                                            // Each extraction goes to a new folder named from the
                                            // template name plus a GUID, so concurrent or repeated
                                            // renders do not collide in the shared temp folder.
                                            string fd = Path.Combine(tempunzipfolder, m.Name.Remove(m.Name.Length - m.Extension.Length) + "_" + System.Guid.NewGuid().ToString());
                                            DirectoryInfo folderpath = new DirectoryInfo(fd);
                                            // The template is a zip archive; layout.xml inside it
                                            // drives the ticket renderer.
                                            System.IO.Compression.ZipFile.ExtractToDirectory(templatetouse, fd);

                                            folderpath.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

                                            string file = Path.Combine(fd, "layout.xml");
                                            string bindingsfile = Path.Combine(fd, "custombindings.csv");
                                            var t = TicketPrinter.TicketGenerator.importExsistingLayout(file);
                                            // Layout fields are filled from newticketobject with a
                                            // default date, default settings and empty lists, then
                                            // rendered as a single image.
                                            var bindedlayout = TicketPrinter.TicketGenerator.bindFields(t, newticketobject, default(DateTime), new TicketPrinter.Settings(), new List<string>());
                                            var image = TicketPrinter.TicketGenerator.createTicket(bindedlayout, 1, new List<int>());
                                            BitmapImage bit = ImageGetter.GetBitmapFromImage(image);
                                            // The same rendered bitmap serves as both poster and
                                            // fanart, so the view shows the generated card
                                            // whatever it draws.
                                            newticketobject.poster = bit;
                                            newticketobject.fanartImage = bit;

                                            //the web portrait settings, save the file as a jpg, then make the thumbnail point at it.
                                            if (d.layout == displayLayout.webportrait)
                                            {

                                                try
                                                {
                                                    //delete any old file generated from the browser source.
                                                    if (File.Exists(filetoreturn))
                                                    {
                                                        // Any earlier file with the same name is deleted
                                                        // first, so the browser gets the freshly rendered
                                                        // image. A failure to delete or save is swallowed
                                                        // and leaves the thumbnail unchanged.
                                                        File.Delete(filetoreturn);
                                                    }

                                                    //and save the file
                                                    image.Save(filetoreturn, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                    newticketobject.thumbnail = "temp/" + webfilename;
                                                    newticketobject.logo = "transparent.png";
                                                }
                                                catch { }
                                            }

                                            //a landscape layout typically has poster/fanart assets therefore get swapped to background and we save the filetoreturn as the background and change the location
                                            if (d.layout == displayLayout.weblandscape)
                                            {

                                                try
                                                {
                                                    //delete any old file generated from the browser source.
                                                    if (File.Exists(filetoreturn))
                                                    {
                                                        File.Delete(filetoreturn);
                                                    }

                                                    //and save the file
                                                    image.Save(filetoreturn, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                    newticketobject.background = "temp/" + webfilename;
                                                    newticketobject.logo = "transparent.png";//anything else will default to the default transparency which will obscure our bg.
                                                }
                                                catch { }
                                            }


                                            // The shared temp folder is handed to clearTempFiles
                                            // after rendering; any error from it is ignored.
                                            try { TicketPrinter.TicketGenerator.clearTempFiles(tempunzipfolder); } catch { }

                                        }
                                        // As on primary views, an object without an id is not sent
                                        // to the view.
                                        if (!String.IsNullOrWhiteSpace(newticketobject.imdbid))
                                        {
                                            view.InvokeDisplayUpdate(newticketobject, "UpdateUI cache imdbid");
                                            LogWriter.WriteLine("Showing poster for '" + title.title + "' on displaygroup: " + grp.name);
                                        }

                                    }
                                    catch (Exception m)
                                    {
                                        // Info-view failures go to the console rather than
                                        // LogWriter and skip only this view.
                                        Console.WriteLine("Error in info display " + m.Message);
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reading the config again here can itself throw; that exception
                            // leaves the loops and is caught at the end of the method, so the
                            // remaining views and groups are skipped.
                            displayConfig c = view.getCurrentDisplayConfig();
                            LogWriter.WriteLine("Error loading poster on displayid: " + c.displayid  + " : " + c.friendlyname + " - " + ex.Message);
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // Last-resort handler: a failure outside the per-view catch is logged, and the
                // rest of the update is abandoned.
                LogWriter.WriteLine("Error updating display from cache. - " + ex.Message);
            }
        }
    }
}
