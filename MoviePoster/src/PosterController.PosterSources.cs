/*
 * Chooses what each poster view shows next and builds the movie and TV lists that feed the
 * rotation. showNext works through the display groups one at a time and uses per-kind counters to
 * pick a custom poster, a trivia slide, showtimes or a TMDB poster. The parameterless
 * updateDisplayFromPlugin polls the active media player plug-ins, builds a PosterDisplayObject for
 * a newly playing file, passes it to the overload that pushes it to every view, and then waits
 * until the views report they are done. The getNewPostersListFrom* methods raise
 * OnGettingNewPosters, collect entries from TMDB categories, a RedBox RSS feed, plug-in libraries,
 * Sonarr, Radarr or CouchPotato, and raise OnNewPostersReady. Along the way blacklisted titles are
 * skipped and, when asked, details are cached and trailers queued. Shared state includes the tmdb
 * client, blackListedMovies, DisplayGroups, displaygroupindex, currentlyplaying and the display
 * field.
 */
using MoviePoster.Properties;
using MoviePosterCommon;
using RadarrSharp.Models;
using RssReader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using WatTmdb.V3;

namespace MoviePoster
{
    public partial class PosterController
    {
        #region Nav Methods

        /// <summary>
        /// Shows one item for the group at displaygroupindex and then moves the index on. The
        /// checks run in a fixed order: custom poster, then trivia, then showtimes, then a TMDB
        /// poster, so only the first one whose counter is due wins. The chosen counter is set to -1
        /// and every counter is then incremented, so the chosen one ends at 0 and the others grow
        /// by one. Example: with CustomFrequency 5, the custom poster is shown and its counter goes
        /// -1 to 0; after five more calls it reaches 5 and the custom poster is due again.
        /// </summary>
        public void showNext()
        {
            // Falls back to "Primary" when DisplayGroups is empty or the index is out of range;
            // the exception from the indexer is swallowed.
            string group = "Primary";
            try
            {
                group = DisplayGroups[displaygroupindex].name;
            }
            catch { }
            try
            {
                ni.Visible = true;

                if (showTimeObjectList != null)
                {
                    try
                    {
                        // Clears the showtime list on every call, whichever kind of item is shown
                        // next.
                        showTimeObjectList.Clear();
                    }
                    catch { }
                }
                // Recounts views across all groups on each call. With zero views nothing is shown
                // and no counter changes, but the group index below still advances.
                viewcount = 0;
                foreach (var dg in DisplayGroups)
                {
                    viewcount += dg.views.Count;
                }
                if (viewcount > 0)
                {
                    LogWriter.WriteLine("Show Next");
                    if (Settings.Default.UseCustomFolder && postersSinceUserPoster >= Settings.Default.CustomFrequency)
                    {
                        showUserPoster();
                        // Set to -1 rather than 0 because the increments after this if/else chain
                        // run for every branch.
                        postersSinceUserPoster = -1;
                    }
                    else if (Settings.Default.ShowTriviaSlides && postersSinceTrivia >= Settings.Default.TriviaFrequency)
                    {
                        showTrivia(group);
                        postersSinceTrivia = -1;
                    }
                    else if (Settings.Default.useShowtimes && postersSinceShowtimes >= Settings.Default.showtimeFrequency && PosterUtilities.nfo_tools.getShowtimeCount() > 0)
                    {
                        displayShowtimes();
                        postersSinceShowtimes = -1;
                    }
                    else
                    {
                        // updateDisplayFromTMDB is retried as long as NotViewedPosters has
                        // entries. When it is empty, a refresh thread is started only if a new
                        // poster list has been downloaded, and the loop ends.
                        bool updateSuccessful = updateDisplayFromTMDB(group, true);

                        while (!updateSuccessful)
                        {
                            if (NotViewedPosters.Count > 0)
                            {
                                updateSuccessful = updateDisplayFromTMDB(group, true);
                            }
                            else
                            {
                                if (newPosterListDownloaded)
                                {
                                    startRefreshDisplayObjectThread();
                                }
                                break;
                            }
                        }
                    }
                    //Increment counters
                    postersSinceUserPoster++;
                    postersSinceTrivia++;
                    // The counters only change when at least one view exists, because they sit
                    // inside the viewcount check.
                    postersSinceShowtimes++;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error showing next poster.: " + e.Message);
            }
            // Runs after the try/catch, so a failure in one group still moves the rotation on.
            // Example: with 3 groups the index goes 0, 1, 2, 0.
            displaygroupindex++;
            if (displaygroupindex >= DisplayGroups.Count())
            {
                displaygroupindex = 0;
            }
        }

        /// <summary>
        /// Timer handler that refreshes the playback time; any exception is logged so it does not
        /// escape the timer callback.
        /// </summary>
        private void playerTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                updateTimeFromPlugin();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("PlayerTimer elapsed exception" + ex.Message);
            }
        }

        /// <summary>
        /// Pushes an already built now-playing object to every view in every group. It first
        /// records the trailer URL and sets posterStatus to NowPlaying, then tries to cache rating
        /// info. It optionally turns the display on and applies the default resolution, audio and
        /// aspect flags from settings. When cachePluginThumb is set and the movie is not cached, it
        /// caches the movie from TMDB and queues its trailer. Any exception is logged and stops the
        /// remaining steps.
        /// </summary>
        private void updateDisplayFromPlugin(PosterDisplayObject display)
        {
            try
            {
                try
                {
                    LogWriter.WriteLine("Now Playing: " + display.title);
                    previewUrl = display.trailerURL;
                    posterStatus = PosterDisplayHeader.NowPlaying;
                }
                catch
                {
                }
                ThreadStart ts;
                try
                {
                    // The cache folder is named "<imdbid>-<valid title>", for example "tt1234567-"
                    // plus the MakeValidFileName form of the title. The .nfo file inside it is
                    // named after the imdbid. Failures here are ignored so the views still get
                    // updated.
                    string cachePath = Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(display.title));

                    PosterUtilities.nfo_tools.cacheRatingInfo(display, Path.Combine(cachePath, display.imdbid + ".nfo"));
                }
                catch
                {
                }

                if (Settings.Default.TurnDisplayOnForNowPlaying)
                {
                    MPevents.TurnDisplayOn();
                }
                // Fills flags the plug-in left unset with the defaults in settings before any view
                // sees the object.
                display.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag);

                // Only update display in case the imdbid (most dataprovider use a list id) is valid OR the poster type is playing
                if (!string.IsNullOrWhiteSpace(display.imdbid) || display.header == PosterDisplayHeader.NowPlaying)
                {
                    foreach (displayGroup dg in DisplayGroups)
                    {
                        foreach (IMoviePosterView mpv in dg.views)
                        {
                            mpv.InvokeDisplayUpdate(display, "UpdateUI from plugin");
                        }
                    }
                }
                // The result of the TMDB cache call is only used to queue a trailer download; the
                // display already sent to the views is not replaced.
                if (!PosterUtilities.nfo_tools.isCached(display.imdbid) && Settings.Default.cachePluginThumb)
                {
                    PosterDisplayObject cachedDisplay = PosterUtilities.nfo_tools.cacheMovieFromTMDB(statusMessages, display.imdbid, Settings.Default.preferUHDposters, Settings.Default.language);
                    addToTrailerDownloads(cachedDisplay);
                }
                // The thread runs updateTimeFromPlugin through Dispatcher.CurrentDispatcher, which
                // is the dispatcher of whichever thread executes the lambda. The thread is stored
                // in updateTimeThread and is not started in this method.
                ts = new ThreadStart(() =>
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(updateTimeFromPlugin));
                });
                updateTimeThread = new Thread(ts);
            }
            catch(Exception e)
            {
                LogWriter.WriteLine("Error updateing plugin display NEW METHOD - " + e.Message);
            }
        }
        /// <summary>
        /// Polls every active plug-in and returns true if at least one reported a file that is
        /// playing and differs from currentlyplaying. The method has no await, so it runs to
        /// completion on the caller's thread. After each plug-in it blocks until every view reports
        /// isUpdateComplete. It does this even when that plug-in produced no update.
        /// </summary>
        private async Task<bool> updateDisplayFromPlugin()
        {
            bool updateSuccessful = false;
            try
            {
                // Stops any trailer auto-play before a new now-playing check. A null or already
                // finished thread makes this throw, and that is ignored.
                autoPlayTrailerThread.Abort();
            }
            catch{}
            // The shared display field is replaced on every call, so a plug-in that reports
            // nothing new leaves an empty object there.
            display = new PosterDisplayObject();
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface player in activePlugins)
            {
                try
                {
                    MediaPlayerInterface.playbackStatus ps = player.getPlaybackStatus(); //Status: 2 = NOT PLAYING
                    PosterDisplayObject playing = player.getNowPlaying();
                    // Repeated polls for the same file do nothing, because the filename must
                    // differ from the one last shown.
                    if (ps != MediaPlayerInterface.playbackStatus.NotPlaying && currentlyplaying != playing.filename)
                    {
                        MediaPlayerInterface.MediaArtwork art = player.getNowPlayingArtwork();
                        playing.poster = ImageGetter.GetBitmapFromImage(art.posterImage);
                        // Frozen WPF bitmaps can be read from other threads, such as the views' UI
                        // threads; images that cannot be frozen are used as they are.
                        if (playing.poster != null && playing.poster.CanFreeze)
                        {
                            playing.poster.Freeze();
                        }
                        playing.fanartImage = ImageGetter.GetBitmapFromImage(art.fanartImage);
                        if (playing.fanartImage != null && playing.fanartImage.CanFreeze)
                        {
                            playing.fanartImage.Freeze();
                        }

                        // Recorded before the lookup, so a file whose lookup fails is still not
                        // retried on the next poll.
                        currentlyplaying = playing.filename;
                        // A cached movie is loaded from the local cache, its Rotten Tomatoes info
                        // is refreshed and its art is updated, with no TMDB lookup.
                        if (!string.IsNullOrWhiteSpace(playing.imdbid) && PosterUtilities.nfo_tools.isCached(playing.imdbid))
                        {
                            display = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(playing.imdbid, true, null);
                            display.updateRottenTomatoesInfo();
                            updatePDOart(display, 0);
                        }
                        else
                        {
                            try
                            {
                                // An imdbid longer than 3 characters is looked up on TMDB.
                                // Otherwise the plug-in's images are saved under a name derived
                                // from the MD5 hash of the filename, so the same file always maps
                                // to the same pair of files. Example: hash H gives "H_poster.jpg"
                                // and "H_fanart.jpg", referenced as "temp/H_poster.jpg" and
                                // "temp/H_fanart.jpg".
                                if (playing.imdbid != null && playing.imdbid.Length > 3)
                                {
                                    display = getPosterDisplayObjectByIMDB(playing.imdbid);
                                }
                                else
                                {
                                    string thumbpath = PosterUtilities.nfo_tools.CalculateMD5Hash(playing.filename) + "_poster.jpg";
                                    try
                                    {
                                        if (playing.poster != null)
                                        {
                                            PosterUtilities.nfo_tools.saveWebPoster(playing.poster, thumbpath);
                                        }
                                    }
                                    catch { }

                                    string fanartpath = PosterUtilities.nfo_tools.CalculateMD5Hash(playing.filename) + "_fanart.jpg";
                                    try
                                    {
                                        if (playing.fanartImage != null)
                                        {
                                            PosterUtilities.nfo_tools.saveWebPoster(playing.fanartImage, fanartpath);
                                        }
                                    }
                                    catch { }
                                    display.background = "temp/" + fanartpath;
                                    display.thumbnail = "temp/" + thumbpath;
                                    display.fanartImage = playing.fanartImage;
                                    display.poster = playing.poster;
                                    display.studio = playing.studio;
                                    display.tagline = playing.tagline;
                                }
                                // Plug-in art only fills gaps left by the lookup. The title and
                                // technical fields always come from the plug-in.
                                if (display.fanartImage == null){ display.fanartImage = playing.fanartImage; }
                                display.title = playing.title;
                                if (display.poster == null){ display.poster = playing.poster; }
                                display.audioChanels = playing.audioChanels;
                                display.audioCodec = playing.audioCodec;
                                display.aspectRatio = playing.aspectRatio;
                                display.filename = playing.filename;
                                display.resolution = playing.resolution;
                                display.mpaaRating = playing.mpaaRating == null ? "" : playing.mpaaRating;
                                display.TmdbVoteAverage= playing.TmdbVoteAverage;
                                display.TmdbVoteCount= playing.TmdbVoteCount; 
                            }
                            catch (Exception ex)
                            {
                                // Fallback when the lookup throws: copies the plug-in's fields
                                // with null strings replaced by "", so the views get a usable
                                // object.
                                LogWriter.WriteLine("Error getting poster info from plugin: " + ex.Message);
                                display.studio = playing.studio == null ? "" : playing.studio;
                                display.tagline = playing.tagline == null ? "" : playing.tagline;
                                display.poster = playing.poster;
                                display.fanartImage = playing.fanartImage;
                                display.filename = playing.filename == null ? "" : playing.filename;
                                display.title = playing.title == null ? "" : playing.title;
                                display.genre = playing.genre == null ? "" : playing.genre;
                                display.imdbid = playing.imdbid == null ? "" : playing.imdbid;
                                display.mpaaRating = playing.mpaaRating == null ? "" : playing.mpaaRating;
                                display.audioChanels = playing.audioChanels;
                                display.audioCodec = playing.audioCodec == null ? "" : playing.audioCodec;
                                display.resolution = playing.resolution == null ? "" : playing.resolution;
                            }
                        }
                        try
                        {
                            // A zero-width image counts as missing. The fanart then falls back to
                            // the poster, so both images come from one source when the plug-in
                            // sent only a poster.
                            if (display.poster == null || display.poster.Width == 0)
                            {
                                display.poster = playing.poster;
                            }

                            if (display.fanartImage == null || display.fanartImage.Width == 0)
                            {
                                display.fanartImage = display.poster;
                            }

                            // The plug-in's technical details override anything the cache or TMDB
                            // supplied, because they describe the file actually playing.
                            display.resolution = playing.resolution;
                            display.aspectRatio = playing.aspectRatio;
                            display.audioChanels = playing.audioChanels;
                            display.audioCodec = playing.audioCodec;
                            display.header = PosterDisplayHeader.NowPlaying;
                            display.filename = currentlyplaying;
                        }
                        catch
                        {

                        }
                        // Set again outside the try, so the header is NowPlaying even if the block
                        // above threw partway through.
                        display.header = PosterDisplayHeader.NowPlaying;

                        updateDisplayFromPlugin(display);
                        updateSuccessful = true;
                    }
                    // Checks once before the loop, then polls every 100 ms until all views are
                    // complete. There is no timeout, so a view that never completes blocks this
                    // call.
                    bool updateComplete = true;
                    foreach (displayGroup dg in DisplayGroups)
                    {
                        foreach (IMoviePosterView mpv in dg.views)
                        {
                            updateComplete &= mpv.isUpdateComplete();
                        }
                    }

                    while (!updateComplete)
                    {
                        updateComplete = true;
                        foreach (displayGroup dg in DisplayGroups)
                        {
                            foreach (IMoviePosterView mpv in dg.views)
                            {
                                updateComplete &= mpv.isUpdateComplete();
                            }
                        }
                        System.Threading.Thread.Sleep(100);

                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error updating display from plugin: " + e.Message);
                }
            }
            return updateSuccessful;
        }
        #endregion

        #region TMDB
        #region Populate Poster List


        /// <summary>
        /// Adds production country to collection in settings
        /// </summary>
        /// <param name="ISOCode">ISO 3166-1 code for the production country</param> 
        public void addProductionCountry(string ISOCode)
        {
            // Adds the code to the saved filter list that fromValidCountry checks, and persists
            // settings right away.
            Settings.Default.tmdbProductionCountries.Add(ISOCode);
            Settings.Default.Save();
        }
        /// <summary>
        /// Removes production country from collection in settings
        /// </summary>
        /// <param name="ISOCode">ISO 3166-1 code for the production country</param> 
        public void removeProductionCountry(string ISOCode)
        {
            // Removes the code from the same filter list and persists the change.
            Settings.Default.tmdbProductionCountries.Remove(ISOCode);
            Settings.Default.Save();
        }
        /// <summary>
        /// Cache a single poster from imdbid
        /// </summary>
        /// <param name="imdbid">IMDB ID</param>
        public void cachePosterFromTMDB(string imdbid)
        {
            // Skips blacklisted and already cached movies. The returned object is discarded, so no
            // trailer is queued here.
            if (!blackListedMovies.contains(imdbid))
            {
                if (!PosterUtilities.nfo_tools.isCached(imdbid))
                {
                    PosterUtilities.nfo_tools.cacheMovieFromTMDB(statusMessages, imdbid, Settings.Default.preferUHDposters, Settings.Default.language);
                }
            }
        }


        /// <summary>
        /// Returns a list of movies with identification for source, next showing, nowplaying, or other lists
        /// </summary>
        /// <param name="cache">Should the information for the movie be cached</param> 
        /// <returns>List containing the posterlistobjects</returns>
        public List<posterListObject> getNewPostersListFromTMDB(bool cache)
        {
            // Merges the enabled TMDB categories in the order NowPlaying, Popular, Upcoming,
            // TopRated. Later categories only add entries that List.Contains, which relies on
            // posterListObject equality, does not already find. If any step throws, tmdb is set to
            // null, OnNewPostersReady is not raised and whatever was collected so far is returned.
            List<posterListObject> newMovieslist = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List");

                if (Settings.Default.tmdbNowPlaying)
                {
                    foreach (posterListObject plo in getTMDBMoviesList("NowPlaying", cache))
                    {
                        if (!newMovieslist.Contains(plo))
                        {
                            newMovieslist.Add(plo);
                        }
                    }
                }
                if (Settings.Default.tmdbPopular)
                {
                    foreach (posterListObject plo in getTMDBMoviesList("Popular", cache))
                    {
                        if (!newMovieslist.Contains(plo))
                        {
                            newMovieslist.Add(plo);
                        }
                    }
                }
                if (Settings.Default.tmdbUpcoming)
                {
                    foreach (posterListObject plo in getTMDBMoviesList("Upcoming", cache))
                    {
                        if (!newMovieslist.Contains(plo))
                        {
                            newMovieslist.Add(plo);
                        }
                    }
                }
                if (Settings.Default.tmdbTopRated)
                {
                    foreach (posterListObject plo in getTMDBMoviesList("TopRated", cache))
                    {
                        if (!newMovieslist.Contains(plo))
                        {
                            newMovieslist.Add(plo);
                        }
                    }
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List Ready");
            }
            catch (Exception)
            {
                // Clears the shared TMDB client; the other list builders below do the same on
                // failure.
                tmdb = null;
            }

            return newMovieslist;
        }

        /// <summary>
        /// Returns a list of movies from RedBox with identification for source, next showing, nowplaying, or other lists
        /// </summary>
        /// <param name="cache">Should the information for the movie be cached</param> 
        /// <returns>List containing the posterlistobjects</returns>
        public List<posterListObject> getNewPostersListFromRedBox(bool cache)
        {
            // Reads IMDB ids from the RedBox RSS feed, using the page count in settings, and looks
            // each one up on TMDB. A per-item failure adds a placeholder entry with the RSS id and
            // an empty title. A failure reading the feed is logged and still raises
            // OnNewPostersReady with an empty list. Null entries are removed before the list is
            // returned.
            List<posterListObject> newMovieslist = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From RedBox");

                try { 
                    List<string> idlist = redboxnewreleasesRssReader.getList(Settings.Default.redboxnewreleasespages);

                    foreach (string id in idlist)
                    {
                        try
                        {
                            // The new TmdbMovie is replaced at once by the lookup result.
                            TmdbMovie movie = new TmdbMovie();
                            movie = tmdb.GetMovieByIMDB(id);

                            if (!blackListedMovies.contains(movie.imdb_id))
                            {
                                PosterDisplayObject posdispobj = new PosterDisplayObject(movie);
                                bool posterfound = false;
                                foreach (posterListObject listobj in newMovieslist)
                                {
                                    // The duplicate check compares stored ids with the RSS id,
                                    // while the entry added below uses movie.imdb_id from TMDB.
                                    if (listobj.posterid == id)
                                    {
                                        posterfound = true;
                                    }
                                }
                                if (movie.imdb_id != null && !posterfound)
                                {
                                    newMovieslist.Add(new posterListObject(movie.imdb_id, movie.title, "redboxnewreleases", ""));
                                }

                                // Caching only happens when requested and the movie is not yet
                                // cached. The folder follows the "<imdbid>-<valid title>" scheme,
                                // and a trailer download is queued.
                                if (movie != null && movie.imdb_id != null && cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                                {
                                    string cachePath = Path.Combine(locations.movieCacheLocation, posdispobj.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(posdispobj.title));
                                    PosterUtilities.nfo_tools.cacheMovie(statusMessages, posdispobj, cachePath, Settings.Default.language);
                                    addToTrailerDownloads(posdispobj);
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            LogWriter.WriteLine("Error getting posterdetail from redbox: " + ee.Message);
                            // Keeps the RSS id in the list even when the details could not be
                            // fetched.
                            newMovieslist.Add(new posterListObject(id, "", "redboxnewreleases", ""));
                        }
                    }
                }
                catch(Exception rssErr)
                {
                    LogWriter.WriteLine("Error getting poster list from redbox: " + rssErr.Message);
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from RedBox ready");
            }
            catch (Exception)
            {
                tmdb = null;
            }
            // Steps i back after RemoveAt so the element shifted into slot i is checked too.
            // Example: [a, null, null, b] removes index 1, rechecks index 1, removes again and
            // ends as [a, b].
            for(int i = 0; i < newMovieslist.Count; i++)
            {
                try
                {
                    if (newMovieslist[i] == null)
                    {
                        newMovieslist.RemoveAt(i);
                        i--;
                    }
                }
                catch { }
            }
            return newMovieslist;
        }

        /// <summary>
        /// Returns a list of movies, based in the media player, with identification for source, next showing, nowplaying, or other lists
        /// </summary>
        /// <param name="cache">Not read: the active plug-ins' library lists are taken as they are</param> 
        /// <returns>List containing the posterlistobjects</returns>
        public List<posterListObject> getNewPostersListFromMediaPlayerPlugin(bool cache)
        {
            // Gathers library lists only from plug-ins whose getlistfromlibrary() returns true.
            // Entries equal to ones already collected are dropped.
            List<posterListObject> newMovieslist = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From Media Player Plugin");

                foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in activePlugins.Where(p => p.getlistfromlibrary()))
                foreach (posterListObject cptvobj in plugin.getPosterLibrary())
                {
                    if (!newMovieslist.Contains(cptvobj))
                    {
                        newMovieslist.Add(cptvobj);
                    }
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from Media Player Plugin");
            }
            catch (Exception)
            {
                tmdb = null;
            }

            return newMovieslist;
        }
        /// <summary>
        /// Returns a list of TV Series, based on Sonarr's series list, to display in the marquee
        /// </summary>
        /// <param name="cache">Should the information for the movie be cached</param> 
        /// <returns>List containing the posterlistobjects</returns>
        public async Task<List<posterListObject>> getNewPostersListFromSonarr(bool cache)
        {
            // Has no await, so it runs synchronously and wraps getSonarrTVList, dropping
            // duplicates; on an exception tmdb is set to null.
            List<posterListObject> newMovieslist = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From Sonarr");

                foreach (posterListObject sonarrser in getSonarrTVList(cache))
                {
                    if (!newMovieslist.Contains(sonarrser))
                    {
                        newMovieslist.Add(sonarrser);
                    }
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from Sonarr Ready");
            }
            catch (Exception)
            {
                tmdb = null;
            }

            return newMovieslist;
        }
        /// <summary>
        /// Returns a list of movies from radarr Wanted list, with identification for source, next showing, nowplaying, or other lists
        /// </summary>
        /// <param name="cache">Should the information for the movie be cached</param> 
        /// <returns>List containing the posterlistobjects</returns>
        public async Task<List<posterListObject>> getNewPostersListFromRadarr(bool cache)
        {
            // Has no await, so it runs synchronously and wraps getRadarrMovieList, dropping
            // duplicates; on an exception tmdb is set to null.
            List<posterListObject> newMovieslist = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From Radarr");

                foreach (posterListObject cptvobj in getRadarrMovieList(cache))
                {
                    if (!newMovieslist.Contains(cptvobj))
                    {
                        newMovieslist.Add(cptvobj);
                    }
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from Radarr Ready");
            }
            catch (Exception)
            {
                tmdb = null;
            }

            return newMovieslist;
        }
        /// <summary>
        /// Returns a list of movies from Couch Potato's Wanted list, with identification for source, next showing, nowplaying, or other lists
        /// </summary>
        /// <param name="cache">Should the information for the movie be cached</param> 
        /// <returns>List containing the posterlistobjects</returns>
        public List<posterListObject> getNewPostersListFromCouchPotato(bool cache)
        {
            // Wraps getCouchPotatoMoviesList and drops duplicates; on an exception tmdb is set to
            // null and the partial list is returned.
            List<posterListObject> newMovieslist = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From Couch Potato");

                   foreach (posterListObject cptvobj in getCouchPotatoMoviesList(cache))
                    {
                        if (!newMovieslist.Contains(cptvobj))
                        {
                            newMovieslist.Add(cptvobj);
                        }
                    }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from Couch Potato Ready");
            }
            catch (Exception)
            {
                tmdb = null;
            }

            return newMovieslist;
        }


        #endregion
        #region Other Helpers
        #region Filters
        /// <summary>
        /// Determines if the movie is from a valid country, filtered by tmdbProductionCountries in settings
        /// </summary>
        /// <param name="movie">TmdbMovie to determine if there are any valid countries</param>
        /// <returns>bool</returns>
        public bool fromValidCountry(TmdbMovie movie)
        {
            // Returns true if any production country code appears in the settings list. A movie
            // with no production countries returns false. The loop does not stop early, but the
            // flag check keeps the result true once set.
            bool validCountry = false;
            foreach (ProductionCountry production_country in movie.production_countries)
            {
                if (!validCountry && Settings.Default.tmdbProductionCountries.Contains(production_country.iso_3166_1))
                {
                    validCountry = true;
                }
            }
            if (!validCountry)
            {
                Console.WriteLine("Movie Not in Countries List");
            }
            return validCountry;
        }

        #endregion
        #endregion
        #region Radarr

        /// <summary>
        /// For each Sonarr series it searches TMDB TV by title (page 1, "en"), then fetches the
        /// external ids of every result to find the one whose IMDB id matches. If more than one
        /// matches, the last one wins. Entries use the TMDB TV id as their poster id with source
        /// "sonarr". Any exception ends the work silently and returns what was collected so far.
        /// </summary>
        public List<posterListObject> getSonarrTVList(bool cache)
        {
            LogWriter.WriteLine("getting Sonarr tv list");
            List<posterListObject> finallist = new List<posterListObject>();
            try
            {
                //connect to Sonarr
                List<string> series_list = new List<string>();
                SonarrSharp.SonarrClient sc = new SonarrSharp.SonarrClient(Settings.Default.sonarrServer, Settings.Default.sonarrPort, Settings.Default.sonarrApiKey,null,false);

                // Blocks on the task result, so this waits for Sonarr synchronously.
                List<SonarrSharp.Models.Series> serieslist = sc.Series.GetSeries(false).Result;



                foreach (SonarrSharp.Models.Series si in serieslist)
                {
                    // These ids are only counted for the log line below.
                    series_list.Add(si.ImdbId);
                }
                LogWriter.WriteLine("Sonarr series count: " + series_list.Count);

                foreach (SonarrSharp.Models.Series si in serieslist)
                {
                    // Creates a local client for each series with the language fixed to "en"; it
                    // hides the shared tmdb field inside this loop.
                    Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, "en");
                    TmdbTvSearch tmdbtvsearch = tmdb.SearchTV(si.Title, 1, "en");
                    // Stays 0 when no search result matches, and that series is then skipped.
                    int tvid = 0;
                    foreach (TvResult tvObj in tmdbtvsearch.results)
                    {
                        // One extra TMDB request per search result, so one series can cost many
                        // calls.
                        TmdbTvExternal extids = tmdb.GetTVExternal(Convert.ToInt32(tvObj.id));
                        string imdbid = extids.imdb_id;

                        if (imdbid == si.ImdbId)
                        {
                            Thread.Sleep(500);
                            tvid = Convert.ToInt32(tvObj.id);
                        }
                    }
                    TmdbTv movie = new TmdbTv();
                    if (tvid > 0)
                    {
                        movie = tmdb.GetTVInfo(tvid);
                        if (!blackListedMovies.contains(movie.id.ToString()))
                        {
                            PosterDisplayObject posdispobj = new PosterDisplayObject(movie);
                            Thread.Sleep(300);
                            finallist.Add(new posterListObject(movie.id.ToString(), movie.name, "sonarr", ""));
                            if (cache)
                            {
                                // The cache check uses the TMDB TV id, while the folder name is
                                // built from posdispobj.imdbid and title.
                                if (!PosterUtilities.nfo_tools.isCached(movie.id.ToString()))
                                {
                                    string cachePath = Path.Combine(locations.movieCacheLocation, posdispobj.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(posdispobj.title));
                                    PosterUtilities.nfo_tools.cacheMovie(statusMessages, posdispobj, cachePath, Settings.Default.language);
                                    addToTrailerDownloads(posdispobj);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            LogWriter.WriteLine("retrieved sonarr tv list: ");
            foreach (posterListObject plo in finallist)
            {
                LogWriter.WriteLine(plo.posterid + ": " + plo.title + " - " + plo.source);
            }
            return finallist;
        }
        /// <summary>
        /// returns a list of PosterList Objects from the Radarr wanted (missing) list
        /// </summary>
        /// <param name="cache">bool</param>
        /// <returns></returns>
        public List<posterListObject> getRadarrMovieList(bool cache) 
        {
            // Reads Radarr's missing list with a single GetMissing(1, 30) call; there is no paging
            // loop, so only records from that one call are used. Each record is resolved on TMDB
            // by its IMDB id with a new "en" client. A blacklist check follows, then optional
            // caching and trailer queueing. An exception is logged and the partial list is
            // returned.
            LogWriter.WriteLine("getting Radarr movie list");
            List<posterListObject> finallist = new List<posterListObject>();
            try
            {
                //connect to Radarr
                RadarrSharp.RadarrClient sc = new RadarrSharp.RadarrClient(Settings.Default.radarrServer, Settings.Default.radarrPort, Settings.Default.radarrApiKey, null, false);

                Wanted w = sc.Wanted.GetMissing(1, 30).Result;

                LogWriter.WriteLine("Radarr wanted count: " + w.Records.Count);

                foreach (RadarrSharp.Models.Movie m in w.Records)
                {
                    Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, "en");
                    TmdbMovie movie = new TmdbMovie();
                    movie = tmdb.GetMovieByIMDB(m.ImdbId);
                    if (!blackListedMovies.contains(movie.imdb_id))
                    {
                        PosterDisplayObject posdispobj = new PosterDisplayObject(movie);
                        // Pauses 300 ms for each added movie, which spaces out the TMDB requests.
                        Thread.Sleep(300);
                        finallist.Add(new posterListObject(movie.imdb_id, movie.title, "radarr", ""));
                        if (cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                        {
                            string cachePath = Path.Combine(locations.movieCacheLocation, posdispobj.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(posdispobj.title));
                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, posdispobj, cachePath, Settings.Default.language);
                            addToTrailerDownloads(posdispobj);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error getting Radarr list: " + e.Message);
            }

            LogWriter.WriteLine("retrieved radarr wanted list: ");
            foreach (posterListObject plo in finallist)
            {
                LogWriter.WriteLine(plo.posterid + ": " + plo.title + " - " + plo.source);
            }
            return finallist;
        }
        public List<posterListObject> getCouchPotatoMoviesList(bool cache)
        {
            // Gets an API key from CouchPotato using the lower-case MD5 hex of the username and
            // password, then reads the wanted list and resolves each entry by its TMDB id. Unlike
            // the Radarr and Sonarr methods it uses the shared tmdb field. If that field is null,
            // the call throws and the empty catch returns what was collected.
            LogWriter.WriteLine("getting couchpotato movie list");
            List<posterListObject> finallist = new List<posterListObject>();

            try
            {
                string cpServer = Settings.Default.CouchPotatoServer;
                int cpPort = Settings.Default.CouchPotatoPort;
                string password = Settings.Default.CouchPotatoPassword;
                string username = Settings.Default.CouchPotatoUsername;
                string API = CouchPotato.Client.getApiKey(cpServer, cpPort, PosterUtilities.nfo_tools.CalculateMD5Hash(username).ToLower(), PosterUtilities.nfo_tools.CalculateMD5Hash(password).ToLower());

                List<CouchPotato.MovieData> movieData = new CouchPotato.Client(cpServer, cpPort, API).getWantedMovieList();
                LogWriter.WriteLine("CouchPotato wanted count: " + movieData.Count);


                for (int i = 0; i < movieData.Count; i++)
                {
                    CouchPotato.MovieData data = movieData[i];
                    TmdbMovie movie = new TmdbMovie();
                    // The tmdb_id is converted with Convert.ToInt32, so a value that is not
                    // numeric throws and ends the loop through the catch below.
                    movie = tmdb.GetMovieInfo(Convert.ToInt32(data.tmdb_id));
                    if (!blackListedMovies.contains(movie.imdb_id))
                    {
                        PosterDisplayObject posdispobj = new PosterDisplayObject(movie);
                        finallist.Add(new posterListObject(movie.imdb_id, movie.title, "couchpotato", ""));
                        if (cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                        {
                            string cachePath = Path.Combine(locations.movieCacheLocation, posdispobj.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(posdispobj.title));
                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, posdispobj, cachePath, Settings.Default.language);
                            addToTrailerDownloads(posdispobj);
                        }
                    }
                }
            }
            catch (Exception) { }
            // Logs each collected entry as "id: title - source" whether or not the fetch above
            // failed.
            LogWriter.WriteLine("retrieved couchpotato movie list: ");
            foreach (posterListObject plo in finallist)
            {
                LogWriter.WriteLine(plo.posterid + ": " + plo.title + " - " + plo.source);
            }
            return finallist;
        }

        #endregion
        #endregion
    }
}
