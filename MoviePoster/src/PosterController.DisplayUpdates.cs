/*
 * Drives what the poster views show. It mirrors now-playing progress from media-player plugins,
 * steps forward or back through a history of posters, builds poster and fanart bitmaps from each
 * title's cache folder, and schedules automatic trailer playback. updateDisplayFromTMDB is the
 * central path: it fills the shared display object and records it in the ViewedPosters stack. It
 * then passes the title to preparePosterForDisplay (which calls updatePDOart) or to
 * updateUIfromCache, and starts a background thread that runs autoPlayTrailer. Fields such as
 * posterStatus, display, currentPlayerProgress, runTimer and the postersSince counters are shared
 * across these methods and threads. The settings methods write user choices to Properties.Settings
 * and to posterSources, and start a refresh thread when a stored value changes.
 */
using Log;
using MediaPlayerInterface;
using MoviePoster.Properties;
using MoviePosterCommon;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using WatTmdb.V3;
using Color = System.Drawing.Color;
namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// Pushes trailer playback progress to every view while posterStatus is Trailer, and clears
        /// the progress display in any other state. Progress is read by blocking on the plugin
        /// task's Result. Views are updated only when the new progress differs from
        /// currentPlayerProgress, which is then stored so the next call can compare against it.
        /// </summary>
        private async void updateTimeFromPlugin()
        {
            #region try/catch
            try
            {

                if (posterStatus == PosterDisplayHeader.Trailer)
                {
                    try
                    {
                        playerProgress Progress = null;

                        // If more than one plugin reports PLAYING, the one later in activePlugins
                        // overwrites the earlier one's progress.
                        foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface p in activePlugins)
                        {
                            if(p.getPlaybackStatus() == playbackStatus.PLAYING)
                            {
                                Progress = p.getPlayerProgress().Result;
                            }
                        }
                        

                        // When no plugin is playing, Progress stays null and neither the views nor
                        // currentPlayerProgress change.
                        if (Progress != null)
                        {

                            Console.WriteLine("Now Playing " + Progress.file + " progress: " + Progress.progress);
                            if (!Progress.equals(currentPlayerProgress))
                            {


                                // A blank file name means nothing is loaded. Views are cleared
                                // once, and the blank progress is stored so that later blank
                                // reports fail the equals check and are skipped.
                                if (string.IsNullOrWhiteSpace(Progress.file) || string.IsNullOrEmpty(Progress.file))
                                {
                                    playerProgress newProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                                    if (!currentPlayerProgress.equals(newProgress))
                                    {

                                        try
                                        {
                                            foreach (displayGroup d in DisplayGroups)
                                            {
                                                foreach (IMoviePosterView v in d.views)
                                                {
                                                    v.updateTimeDelegate(0,"","",false);
                                                }
                                            }
                                        }
                                        catch { }

                                        currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                                    }
                                    return;

                                }
                                // Pauses runTimer while a file is playing. updateDisplayFromTMDB
                                // stops and restarts the timer at its end.
                                runTimer.Stop();
                                // A file name longer than one character that differs from
                                // currentlyplaying triggers a display change for that file. If
                                // updateDisplayFromPlugin returns false, updateTimeThread is
                                // aborted and runTimer restarted, so rotation resumes.
                                if (Progress.file==null || (Progress.file.Length > 1 && currentlyplaying != Progress.file))
                                {
                                    runTimer.Stop();
                                    if (!await updateDisplayFromPlugin())
                                    {
                                        if (updateTimeThread != null) try { updateTimeThread.Abort(); } catch { }
                                        runTimer.Start();
                                    }

                                }

                                if (Properties.Settings.Default.TurnDisplayOnForNowPlaying)
                                {
                                    MPevents.TurnDisplayOn();
                                }
                                try
                                {
                                    foreach (displayGroup d in DisplayGroups)
                                    {
                                        foreach (IMoviePosterView v in d.views)
                                        {
                                            try
                                            {
                                                // Default DateTime values mark an unknown start or
                                                // finish, and empty strings are sent instead of
                                                // times. Known times use the current culture's short
                                                // time pattern, for example 9:05 PM under en-US.
                                                if (Progress.startTime != new DateTime() && Progress.finishTime != new DateTime())
                                                {
                                                    string timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

                                                    v.updateTimeDelegate(Progress.progress, Progress.startTime.ToString(timeFormat), Progress.finishTime.ToString(timeFormat), true);
                                                  

                                                }
                                                else
                                                {
                                                    v.updateTimeDelegate(Progress.progress, "", "", true);

                                                }
                                            }
                                            catch
                                            {
                                                // If formatting or the first view call throws, the
                                                // view gets the progress with no start or finish
                                                // text.
                                                v.updateTimeDelegate(Progress.progress, "", "", true);

                                            }
                                        }
                                    }
                                }
                                catch { }
                                // Stored so the next call can tell whether anything changed.
                                currentPlayerProgress = Progress;
                                // Pauses the current thread for one second after each applied
                                // change.
                                Thread.Sleep(1000);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("Something happened updating time from plugin: "+ex.Message);
                    }


                   

                }
                else
                {
                    try
                    {
                        // Outside trailer mode every view's time display is hidden and the stored
                        // progress is reset to blank.
                        foreach (displayGroup d in DisplayGroups)
                        {
                            foreach (IMoviePosterView v in d.views)
                            {
                                v.updateTimeDelegate(0,"","", false);
                            }
                        }
                    }
                    catch { }
                    currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error in getTime - "+ex.Message);
                // On any failure, views are cleared only if the stored progress is not already
                // blank, so repeated failures don't redraw them each time.
                playerProgress newProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                if (!currentPlayerProgress.equals(newProgress))
                {

                    try
                    {
                        foreach (displayGroup d in DisplayGroups)
                        {
                            foreach (IMoviePosterView v in d.views)
                            {
                                v.updateTimeDelegate(0,"","",false);
                            }
                        }
                    }
                    catch { }
                  
                    currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                }
            }
            #endregion
        }

        /// <summary>
        /// Freezes the WPF images held by a display object and then drops its references to them.
        /// Each image has its own try block, so a failure on the fanart does not stop the poster
        /// from being released.
        /// </summary>
        private void disposeDisplay(PosterDisplayObject p)
        {
            try
            {
                if (p.fanartImage != null)
                {
                    p.fanartImage.Freeze();
                    p.fanartImage = null;
                }
            }catch { }
            try
            {
                if (p.poster != null)
                {
                    p.poster.Freeze();
                    p.poster = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads the next poster (next = true) or the previous one into display and shows it on the
        /// group named displaygroupname. Returns true only when the chosen title is not blacklisted
        /// and has a thumbnail; showPrevious calls again until it gets true. The loading indicator
        /// is switched on for the named group only but switched off for every group at the end.
        /// runTimer is then restarted.
        /// </summary>
        private bool updateDisplayFromTMDB( string displaygroupname, bool next)
        {
            #region try/catch
            // Stops any pending autoplay from the previous poster before the display changes. A
            // null or finished thread throws here, and the exception is ignored.
            try { autoPlayTrailerThread.Abort(); } catch { }

            foreach(displayGroup d in DisplayGroups)
            {
                if(d.name == displaygroupname)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.updateLoadingStatus(true);
                    }
                }
            }


            bool result = false;
            disposeDisplay(display);
            display = new PosterDisplayObject();

            // An empty history always moves forward, even when next is false.
            if (next || ViewedPosters.Count == 0)
            {
                display = getMovieFromTMDB();

                //don't let the viewd movies stack get too tall
                if (ViewedPosters.Count > 5)
                {
                    try
                    {
                        // Keeps the five newest entries. ToArray lists the top first, Take(5)
                        // keeps the newest five, and Reverse makes the oldest be pushed first so
                        // the newest ends on top. With six entries A to F (F on top), the new
                        // stack is B to F with F on top, and the push below brings it back to six.
                        ViewedPosters = new Stack<posterListObject>(ViewedPosters.ToArray().Take(5).Reverse());
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("Eror in viewed list trim: "+ex.Message);
                    }
                }
                // Source is blank here, so stepping back to this entry never sets the Sonarr
                // header.
                ViewedPosters.Push(new posterListObject(display.imdbid, display.title,"","","",null));
            }
            else
            {
                //get the top of the stack, move to unwatched stack
                
                try
                {
                    // Moves the current poster to NotViewedPosters and re-shows the entry beneath
                    // it. With only one entry, Peek throws on the now empty stack, the catch
                    // swallows it, and display stays the fresh object created above. Because the
                    // history is then empty, the next call moves forward.
                    posterListObject poster = ViewedPosters.Pop();
                    NotViewedPosters.Push(poster);

                    poster = ViewedPosters.Peek();
                    //re-display the current top of the stack
                    display = getPosterDisplayObjectByIMDB(poster.posterid);
                    if(poster.source.ToLower() == "sonarr")
                    {
                        display.userHeader = PosterDisplayHeader.Sonarr;
                    }
                }
                catch
                {
                }

            }
            // Blacklisted or thumbnail-less titles return false without being shown, and the
            // caller decides whether to retry.
            if(blackListedMovies.contains(display.imdbid))
            {
                LogWriter.WriteLine(display.imdbid + " - " + display.title + " blacklisted, skipping.");

                result = false;
                
            }else if(display.thumbnail==null)
            {
                LogWriter.WriteLine(display.imdbid + " - " + display.title + " had no thumbnail, skipping.");
                result = false;
            }
            else
            {
                // A new download is made only when the title is not yet in the local cache. Cached
                // titles are composed by updateUIfromCache instead.
                if (tmdb != null && !PosterUtilities.nfo_tools.isCached(display.imdbid))
                {
                    LogWriter.WriteLine("Updating display From themoviedb.org");

                    // The poster is downloaded in the configured language before caching, so
                    // cacheMovie receives a display object that already holds the image.
                    display.poster = ImageGetter.getThumbnailFromTMDB(display.thumbnail, Settings.Default.language);

                    if (!PosterUtilities.nfo_tools.isCached(display.imdbid) && Settings.Default.saveToCache)
                    {
                        // The folder name is the IMDb id, a dash and a filesystem-safe title. This
                        // is the same shape that updatePDOart and preparePosterForDisplay look for
                        // with the imdbid-* pattern.
                        string movieCacheFolder = Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(display.title));

                        PosterUtilities.nfo_tools.cacheMovie(statusMessages, display, movieCacheFolder, Properties.Settings.Default.language);
                        addToTrailerDownloads(display);

                    }
                    // A frozen WPF image is read-only and can be used from threads other than the
                    // one that created it.
                    display.poster.Freeze();



                    // While a trailer plays, the download and caching above still happen, but
                    // nothing is shown and posterStatus stays Trailer.
                    if (posterStatus != PosterDisplayHeader.Trailer)
                    {
                        currentPosterImdb = display.imdbid;



                        LogWriter.WriteLine("Coming Soon: " + display.title);
                        try
                        {
                            string movieCacheFolder = Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(display.title));

                            // Rating info is written to imdbid.nfo in the title's cache folder.
                            // Failures are ignored so the poster is still shown.
                            PosterUtilities.nfo_tools.cacheRatingInfo(display, Path.Combine(movieCacheFolder, display.imdbid + ".nfo"));
                        }
                        catch { }

                        display.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag);
                        preparePosterForDisplay(display);

                        foreach (displayGroup d in DisplayGroups)
                        {
                            if(d.name== displaygroupname)
                            {
                                foreach (IMoviePosterView v in d.views)
                                {
                                    // Titles without an IMDb id are not sent to views. Each view's
                                    // progress bar is hidden before the new poster is drawn.
                                    if (!string.IsNullOrWhiteSpace(display.imdbid))
                                    {
                                        
                                        v.updateTimeDelegate(0, "", "", false);
                                        v.InvokeDisplayUpdate(display, "Update display from themoviedb.org");

                                        LogWriter.WriteLine("Showing poster for '" + display.title + "' on displaygroup: "+d.name);

                                    }
                                }
                            }
                        }
                        

                        posterStatus = PosterDisplayHeader.Coming_Soon;

                    }
                }
                else
                {
                    // Titles already cached, and any title when tmdb is null, are built from disk
                    // by updateUIfromCache.
                    updateUIfromCache(display, displaygroupname);
                    
                }
                result = true;
            }
            // An autoplay thread starts only outside trailer mode. It waits for the views to
            // finish drawing before deciding whether to play a trailer.
            if (posterStatus != PosterDisplayHeader.Trailer)
            {
                try { autoPlayTrailerThread.Abort(); } catch { }
                ThreadStart start = delegate ()
                {
                    autoPlayTrailer(display);

                };

                // Runs on its own thread because autoPlayTrailer sleeps while polling the views
                // and again for the autoplay delay.
                autoPlayTrailerThread = new System.Threading.Thread(start);
                autoPlayTrailerThread.Start();
                posterStatus = PosterDisplayHeader.Coming_Soon;
                display.header = posterStatus;
            }

            // Clears the loading indicator on every group, including groups that were not updated.
            foreach (displayGroup d in DisplayGroups)
            {
                foreach (IMoviePosterView v in d.views)
                {

                    v.updateLoadingStatus(false);
                    
                }
            }
            // Stop followed by Start on the System.Timers timer restarts its interval, so the next
            // automatic change is a full interval away.
            runTimer.Stop();
            runTimer.Start();
            return result;
            #endregion
        }

        /// <summary>
        /// Runs on autoPlayTrailerThread. It waits for the views to report their update complete,
        /// then decides whether this poster gets a trailer. postersSinceTrailer is reset to 0 only
        /// when a trailer starts. Otherwise it is incremented, or left unchanged when the frequency
        /// is reached but no playable trailer exists, so the next poster tries again. With
        /// TrailerFrequency 3 and the counter at 0, three posters raise it to 3 and the fourth
        /// plays its trailer if it has one.
        /// </summary>
        private void autoPlayTrailer(PosterDisplayObject title)
        {
            #region try/catch
            try
            {
                bool updateComplete = false;
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        updateComplete = v.isUpdateComplete();
                    }
                }

                // Polls the views every 100 ms until a pass over them leaves updateComplete true.
                while (!updateComplete)
                {
                    foreach (displayGroup d in DisplayGroups)
                    {
                        foreach (IMoviePosterView v in d.views)
                        {
                            updateComplete = v.isUpdateComplete();
                        }
                    }

                    Thread.Sleep(100);
                }

                if (postersSinceTrailer >= Properties.Settings.Default.TrailerFrequency)
                {
                    
                    // Trailer URLs of seven characters or fewer are treated as absent.
                    if (Properties.Settings.Default.AutoPlayTrailers && title.trailerURL != null && title.trailerURL.Length > 7)
                    {
                        // A local trailer must exist on disk, and files whose names end in .part
                        // are skipped.
                        if (title.trailerType == PosterDisplayTrailerType.Local && File.Exists(title.trailerURL) && !title.trailerURL.EndsWith(".part"))
                        {
                            postersSinceTrailer = 0;
                            LogWriter.WriteLine("Local Trailer will AutoPlay in " + Properties.Settings.Default.AutoPlayDelay + " seconds");
                            // AutoPlayDelay is in seconds, so a value of 10 gives a 10000 ms sleep
                            // before every view is told to play the URL.
                            Thread.Sleep(MoviePoster.Properties.Settings.Default.AutoPlayDelay * 1000);

                            LogWriter.WriteLine("Auto Play Local Trailer for " + title.title +" - "+title.filename);
                            foreach (displayGroup d in DisplayGroups)
                            {
                                foreach (IMoviePosterView v in d.views)
                                {
                                    v.showTrailer(title.trailerURL);
                                }
                            }
                        }
                        else if (title.trailerType == PosterDisplayTrailerType.Streaming)
                        {
                            // Streaming trailers are played without any file check.
                            postersSinceTrailer = 0;
                            LogWriter.WriteLine("Streaming Trailer will AutoPlay in " + Properties.Settings.Default.AutoPlayDelay + " seconds");
                            Thread.Sleep(MoviePoster.Properties.Settings.Default.AutoPlayDelay * 1000);
                            LogWriter.WriteLine("Auto Play Streaming Trailer for " + title.title + " - " + title.filename);
                            foreach (displayGroup d in DisplayGroups)
                            {
                                foreach (IMoviePosterView v in d.views)
                                {
                                    v.showTrailer(title.trailerURL);
                                }
                            }
                        }
                    }
                }
                else
                {
                    postersSinceTrailer++;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error in AutoPlayTrailer : " + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Builds the WPF poster and fanart bitmaps for a title from its cache folder and stores
        /// them on title.poster and title.fanartImage. The shared GDI+ fields fanart, poster, logo
        /// and gradient are disposed and cleared first. tries counts retries after
        /// OutOfMemoryException: calls with tries 0 to 3 retry after a compacting collection and a
        /// two-second pause, and a call with tries 4 restarts the app. That allows up to five
        /// attempts before a restart.
        /// </summary>
        private void updatePDOart(PosterDisplayObject title, int tries = 0)
        {
            try
            {
                #region try/catch
                try
                {
                    if (fanart != null) fanart.Dispose();
                    if (poster != null) poster.Dispose();
                    if (logo != null) logo.Dispose();
                    if (gradient != null) gradient.Dispose();
                }
                catch { }
                
                fanart = null;
                poster = null;
                gradient = null;
                logo = null;
                


                char[] sep = new char[] { '/' };
                string artLocation = "";
                // Finds the cache folder by the imdbid-* prefix and takes the first match. If
                // there is no match, artLocation stays empty and the art paths resolve relative to
                // the working directory.
                string[] dirs = Directory.GetDirectories(locations.movieCacheLocation, title.imdbid + "-*");
                
                if (dirs.Length > 0)
                {
                    artLocation = dirs[0];
                }
                // Leading slashes are trimmed because Path.Combine would otherwise treat the
                // second part as rooted and ignore artLocation.
                poster = Image.FromFile(Path.Combine(artLocation, title.thumbnail.TrimStart(sep)));
                #region poster



                // Poster height is the width times 1.5, or times 1.78 when full screen is allowed,
                // so a 1000 px wide poster becomes 1000x1500 or 1000x1780. With renderat4k,
                // posterWidth replaces the source width.
                double ratio = 1.5;
                if (Settings.Default.allowFullScreen) ratio = 1.78;

                int posterWidthCache = poster.Width;
                int posterHeightCache = (int)(posterWidthCache * ratio);

                if (Settings.Default.renderat4k)
                {
                    posterWidthCache = PosterController.posterWidth;
                    posterHeightCache = (int)(posterWidthCache * ratio);
                }
                poster = ImageGetter.FixedSize(poster, posterWidthCache, posterHeightCache, Color.Transparent, "center");
                #endregion

                #region fanart
                fanart = null;

                // A background path shorter than five characters counts as missing, and
                // cacheExtraArt is called for the title's cache folder.
                if (title.background==null || title.background.Length < 5)
                {
                    //get extra art
                    string movieFolder = Path.Combine(locations.movieCacheLocation, title.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(title.title));
                    PosterUtilities.nfo_tools.cacheExtraArt(title.imdbid, movieFolder, Properties.Settings.Default.language);
                }
                try
                {
                    string fanartPath = "";

                    if (title.background != null)
                    {
                        fanartPath = Path.Combine(artLocation, title.background.TrimStart(sep));
                    }
                    // An empty fanartPath fails File.Exists and leaves fanart null, so the poster
                    // is used as fanart further down.
                    if (File.Exists(fanartPath))
                    {
                        fanart = Image.FromFile(fanartPath);
                        #region fanart resize

                        // Fanart width is 16:9 of the source height, so a 1080 px tall image
                        // becomes 1920x1080. With renderat4k, fanartHeight replaces the source
                        // height.
                        ratio = 1.777777777777778;




                        int fanartHeightCache = fanart.Height;
                        int fanartWidthCache = (int)(fanart.Height * ratio);

                        if (Settings.Default.renderat4k)
                        {
                            fanartHeightCache = PosterController.fanartHeight;
                            fanartWidthCache = (int)(fanartHeightCache * ratio);
                        }
                        // Width first, then height, in the order FixedSize takes them.
                        fanart = ImageGetter.FixedSize(fanart, fanartWidthCache, fanartHeightCache, null, "center");



                        #endregion
                        #region add title
                        try
                        {

                            string logoposition = title.logo;

                            gradient = new Bitmap(fanart.Width, (int)(fanart.Height * 0.12));
                            Graphics gg = Graphics.FromImage(fanart);
                            // Darkens the bottom 15% of the fanart with a vertical gradient from
                            // transparent to black, giving the logo a dark backdrop.
                            int height = (int)(fanart.Height * 0.15);
                            Rectangle rs = new Rectangle(0, fanart.Height - height, fanart.Width, height);

                            LinearGradientBrush ls = new LinearGradientBrush(
                            rs,
                            Color.Transparent,
                            Color.Black,
                            LinearGradientMode.Vertical);

                            gg.FillRectangle(ls, 0, fanart.Height - height + 1, fanart.Width, height);
                            gg.Dispose();



                            // If title.logo is null, TrimStart throws, and the outer catch leaves
                            // the fanart with only its gradient.
                            string logoPath = Path.Combine(artLocation, logoposition.TrimStart(sep));

                            // The logo box is 20.8% of the fanart width by 18.5% of its height. It
                            // sits 10 px from the left, with its bottom 3.5% of the height above
                            // the lower edge. On 1920x1080 fanart the box is 399x199, and a 199 px
                            // tall logo lands at y = 1080 - 199 - 37 = 844.
                            int logowidth = (int)(fanart.Width * 0.208);
                            int logoheight = (int)(fanart.Height * .185);
                            string thumbPath = Path.Combine(artLocation, title.thumbnail.TrimStart(sep));
                            try
                            {
                                if (System.IO.File.Exists(logoPath))
                                {
                                    logo = ImageGetter.FixedSize(Image.FromFile(logoPath), logowidth, logoheight, Color.Transparent, "bottom-left");
                                    fanart = ImageGetter.addOverlay(fanart, logo, 10, fanart.Height - logo.Height - (int)(fanart.Height * .035));
                                    logo.Dispose();
                                }
                                else if (System.IO.File.Exists(thumbPath))
                                {
                                    // When there is no logo file, the poster thumbnail is placed
                                    // in the same spot.
                                    Image logob = ImageGetter.FixedSize(Image.FromFile(thumbPath), logowidth, logoheight, Color.Transparent, "bottom-left");
                                    fanart = ImageGetter.addOverlay(fanart, logob, 10, fanart.Height - logob.Height - (int)(fanart.Height * .035));
                                    logob.Dispose();
                                }

                            }
                            catch
                            {
                                //don't need to do anything, just ignore the faulty logo
                            }

                        }
                        catch
                        {
                            //don't need to do anything, just ignore the faulty logo
                        }
                        #endregion

                    }



                }
                catch
                {
                    //don't need to do anything, just ignore the faulty fanart
                }
                #endregion
                try
                {
                    // Converts the GDI+ poster to a WPF bitmap and freezes it. A failure leaves
                    // title.poster as it was.
                    title.poster = ImageGetter.GetBitmapFromImage(poster);
                    title.poster.Freeze();
                }
                catch { }
                if (fanart != null)
                {
                    try
                    {
                        title.fanartImage = ImageGetter.GetBitmapFromImage(fanart);
                    }catch(Exception ex)
                    {
                        LogWriter.WriteLine("Error updating fanartImage for '"+ title.title + "' : "+ex.Message);
                    }
                }
                else
                {
                    try
                    {

                        // Without fanart, title.background is set to the thumbnail path, and the
                        // poster scaled to fanartWidth by fanartHeight becomes the background
                        // image.
                        title.background = title.thumbnail;

                        title.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(poster, PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
                        title.fanartImage.Freeze();

                    }
                    catch { }
                }
                try
                {
                    // Releases the GDI+ working images once their WPF copies have been made.
                    fanart.Dispose();
                    poster.Dispose();
                }
                catch { }
                #endregion
            }
            catch(System.OutOfMemoryException ex)
            {
                if (tries > 3)
                {
                    LogWriter.WriteLine("Repeated Out of Memory Exceptiopn detected, restarting application.  : " + ex.Message);
                    restartApp();
                }
                else
                {
                    LogWriter.WriteLine("Out of Memory Exceptiopn detected, Attempting GC LOH Compact : " + ex.Message);
                    // CompactOnce makes the next full collection compact the large object heap
                    // once, then the setting reverts to its default.
                    System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();
                    LogWriter.WriteLine("Retrying Update PDO Art for " + title.title);
                    Thread.Sleep(2000);
                    updatePDOart(title, tries + 1);

                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error updating PosterDisplayObject Art " + ex.Message);
            }
            
        }

        /// <summary>
        /// Prepares a title before the views show it. It queues a trailer download when no local
        /// trailer exists, records the trailer URL in previewUrl, and looks for motion poster and
        /// theme audio files in the cache folder. It then builds the bitmaps through updatePDOart,
        /// marks the title Coming_Soon, writes rating info to imdbid.nfo and applies the default
        /// resolution, audio and aspect flags.
        /// </summary>
        private void preparePosterForDisplay(PosterDisplayObject title)
        {
            if (PosterUtilities.nfo_tools.hasLocalTrailer(title.imdbid) == false)
            {

                addToTrailerDownloads(title);
            }
            previewUrl = title.trailerURL;
            char[] sep = new char[] { '/' };
            string artLocation = "";
            string[] dirs = Directory.GetDirectories(locations.movieCacheLocation, title.imdbid + "-*");

            if (dirs.Length > 0)
            {
                artLocation = dirs[0];

            }
            //check if we need to load the motion poster
            if (artLocation.Length > 0 && (title.motionPosterPath == null || title.motionPosterPath.Length <= 3))//if its null or empty so we need to load it
            {
                // Paths of three characters or fewer count as unset. The first file whose name
                // contains -motionposter is used, and UseMotionPosters decides whether it is
                // shown.
                List<string> motionPosters = Directory.GetFiles(artLocation, "*-motionposter*").ToList();
                if (motionPosters.Count > 0)
                {
                    title.motionPosterPath = motionPosters[0];
                    title.ShowMotionPoster = Properties.Settings.Default.UseMotionPosters;
                }
            }
            if (artLocation.Length > 0 && (title.themeAudioPath == null || title.themeAudioPath.Length <= 3))//if its null or empty so we need to load it
            {
                // Theme audio follows the same rule, using the first file matching *theme.mp3*.
                List<string> themeAudios = Directory.GetFiles(artLocation, "*theme.mp3*").ToList();
                if (themeAudios.Count > 0)
                {
                    title.themeAudioPath = themeAudios[0];
                }
            }

            updatePDOart(title);

            title.header = PosterDisplayHeader.Coming_Soon;
            // Setting the shared posterStatus here means updateTimeFromPlugin treats the display
            // as out of trailer mode from this point on.
            posterStatus = title.header;


            try
            {

                string movieCacheFolder = Path.Combine(locations.movieCacheLocation, title.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(title.title));
                PosterUtilities.nfo_tools.cacheRatingInfo(title, Path.Combine(movieCacheFolder, title.imdbid + ".nfo"));
               
            }
            catch { }



            title.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag);
        }

        #region Settings changed

        /// <summary>
        /// Copies the stored source, page-limit, showtime, trivia and custom-poster settings into
        /// posterSources. Active custom list names are copied without duplicates.
        /// </summary>
        public void loadSourceSettings()
        {


            posterSources.useCustomList = Properties.Settings.Default.useCustomList;
            posterSources.enableSourceCache = Properties.Settings.Default.getPostersFromCache;
            posterSources.enableSourceRedbox = Properties.Settings.Default.getposterlistfromredbox;
            posterSources.enableSourceCouchPotato = Properties.Settings.Default.getPostersFromCouchPotato;
            posterSources.enableSourceTMDB = Properties.Settings.Default.getPostersFromTMDB;
            posterSources.enableSourcePluginLibrary = Properties.Settings.Default.getposterlistfrompluginlibrary;

            if (posterSources.activeCustomLists == null) posterSources.activeCustomLists = new List<string>();

            posterSources.activeCustomLists.Clear();
            foreach (string s in Properties.Settings.Default.activeCustomLists)
            {
                if (!posterSources.activeCustomLists.Contains(s)) posterSources.activeCustomLists.Add(s);
            }
            posterSources.tmdbNowPlayingPages = Properties.Settings.Default.nowPlayingPageLimit;
            posterSources.tmdbPopularPages = Properties.Settings.Default.popularPageLimit;
            posterSources.tmdbTopRatedPages = Properties.Settings.Default.topRatedPageLimit;
            posterSources.tmdbUpcomingPages = Properties.Settings.Default.upcomingPageLimit;

            posterSources.enableShowtimes = Properties.Settings.Default.useShowtimes;
            posterSources.enableTriviaSubfolders = Properties.Settings.Default.useTriviaSubfolders;
            posterSources.enableTrivia = Properties.Settings.Default.ShowTriviaSlides;
            posterSources.enableCustomPosters = Properties.Settings.Default.UseCustomFolder;

            posterSources.enableSourceTmdbTopRated = Properties.Settings.Default.tmdbTopRated;
            posterSources.enableSourceTmdbUpcoming = Properties.Settings.Default.tmdbUpcoming;
            posterSources.enableSourceTmdbNowPlaying = Properties.Settings.Default.tmdbNowPlaying;
            posterSources.enableSourceTmdbPopular = Properties.Settings.Default.tmdbPopular;
            posterSources.enableSonarr = Properties.Settings.Default.getPostersFromSonarr;
            posterSources.enableRadarr = Properties.Settings.Default.getPostersFromRadarr;

        }

        /// <summary>
        /// Saves the setting and starts a refresh only when the value actually changes.
        /// posterSources is updated either way, so repeating the current value costs nothing. The
        /// other source toggles below follow the same pattern.
        /// </summary>
        public void enableCustomList(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.useCustomList != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.useCustomList = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            posterSources.useCustomList = Properties.Settings.Default.useCustomList;
            #endregion
        }

        /// <summary>
        /// Unlike the source toggles, this one does not write to posterSources. Its only effects
        /// are the saved setting and the refresh thread.
        /// </summary>
        public void enableUHDPosters(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.preferUHDposters != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.preferUHDposters = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            #endregion
        }

        public void enableSourceCache(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.getPostersFromCache != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.getPostersFromCache = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            posterSources.enableSourceCache = Properties.Settings.Default.getPostersFromCache;
            #endregion
        }

        public void enableSourceRedbox(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.getposterlistfromredbox != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.getposterlistfromredbox = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            posterSources.enableSourceRedbox = Properties.Settings.Default.getposterlistfromredbox;
            #endregion
        }

        public void enableSourceCouchPotato(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.getPostersFromCouchPotato != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.getPostersFromCouchPotato = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            posterSources.enableSourceCouchPotato = Properties.Settings.Default.getPostersFromCouchPotato;
            #endregion
        }

        public void enableSourceTMDB(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.getPostersFromTMDB != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.getPostersFromTMDB = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            posterSources.enableSourceTMDB = Properties.Settings.Default.getPostersFromTMDB;
            #endregion
        }

        public void enableSourcePluginLibrary(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.getposterlistfrompluginlibrary != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.getposterlistfrompluginlibrary = isEnabled;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            posterSources.enableSourcePluginLibrary = Properties.Settings.Default.getposterlistfrompluginlibrary;
            #endregion
        }

        /// <summary>
        /// Saves the flag without starting a refresh. updatePDOart reads renderat4k the next time
        /// it builds art.
        /// </summary>
        public void render4k(bool isEnabled)
        {
            #region try/catch
            if (Properties.Settings.Default.renderat4k != isEnabled)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.renderat4k = isEnabled;
                Properties.Settings.Default.Save();
            }
            #endregion
        }

        /// <summary>
        /// Stores the list name and starts a refresh only on a real change. posterSources is not
        /// touched.
        /// </summary>
        public void setCustomList(string listName)
        {
            #region try/catch
            if (Properties.Settings.Default.customListName != listName)//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.customListName = listName;
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            #endregion
        }

        /// <summary>
        /// Replaces the active custom lists. The stored list is cleared first, so every distinct
        /// name counts as new, and Save and startRefreshDisplayObjectThread run once per distinct
        /// name. For example, three names give three saves and three refresh starts. An empty
        /// listNames clears both lists without saving or refreshing.
        /// </summary>
        public void setCustomLists(List<string> listNames)
        {
            Properties.Settings.Default.activeCustomLists.Clear();
            if (posterSources.activeCustomLists == null) posterSources.activeCustomLists = new List<string>();
            posterSources.activeCustomLists.Clear();
            foreach (string s in listNames)
            {
                if (!Properties.Settings.Default.activeCustomLists.Contains(s))//if it was a change, set the properties and start the refresh thread
                {
                    Properties.Settings.Default.activeCustomLists.Add(s);
                    Properties.Settings.Default.Save();
                    startRefreshDisplayObjectThread();
                }
            }
            foreach (string s in listNames)
            {
                if (!posterSources.activeCustomLists.Contains(s)) posterSources.activeCustomLists.Add(s);
            }
        }

        /// <summary>
        /// Adds one list, saving and refreshing only if it was not already stored. posterSources
        /// receives it without duplicates.
        /// </summary>
        public void addToCustomLists(string listName)
        {
            if (!Properties.Settings.Default.activeCustomLists.Contains(listName))//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.activeCustomLists.Add(listName);
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            if (!posterSources.activeCustomLists.Contains(listName)) posterSources.activeCustomLists.Add(listName);
        }

        /// <summary>
        /// Removes one list. The save and refresh run only if the name was stored.
        /// </summary>
        public void removeFromCustomLists(string listName)
        {
            if (Properties.Settings.Default.activeCustomLists.Contains(listName))//if it was a change, set the properties and start the refresh thread
            {
                Properties.Settings.Default.activeCustomLists.Remove(listName);
                Properties.Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
            if (posterSources.activeCustomLists.Contains(listName)) posterSources.activeCustomLists.Remove(listName);
        }
        #endregion

        #region manual shuffle options
        /// <summary>
        /// Steps back one poster on the current display group, unless a user poster, trivia slide
        /// or showtimes screen is due. These are checked in that order, and the first one due is
        /// shown instead and its counter reset. Afterwards all three counters drop by one, and
        /// displaygroupindex advances round-robin so the next call targets the next group.
        /// </summary>
        public void showPrevious()
        {
            // Fallback name used when displaygroupindex is out of range for DisplayGroups.
            string displaygroupname = "Primary Display Group";
            try
            {
                displaygroupname = DisplayGroups[displaygroupindex].name;
            }
            catch { }

            LogWriter.WriteLine("Show Previous");
            if (Properties.Settings.Default.UseCustomFolder && postersSinceUserPoster >= Properties.Settings.Default.CustomFrequency)
            {
                this.showUserPoster();
                postersSinceUserPoster = 0;
            }
            else if (Properties.Settings.Default.ShowTriviaSlides && postersSinceTrivia >= Properties.Settings.Default.TriviaFrequency)
            {
                showTrivia(displaygroupname);
                postersSinceTrivia = 0;
            }
            else if (Properties.Settings.Default.useShowtimes && postersSinceShowtimes >= Properties.Settings.Default.showtimeFrequency)
            {
                displayShowtimes();
                postersSinceShowtimes = 0;
            }
            else
            {
                // Repeats until a title is shown. Blacklisted or thumbnail-less entries are passed
                // over by calling again, and once the history is empty, updateDisplayFromTMDB
                // moves forward instead.
                bool resultrs = updateDisplayFromTMDB(displaygroupname, false);
                while (!resultrs)
                {
                    resultrs = updateDisplayFromTMDB(displaygroupname, false);
                }
            }
            
            // Each counter drops by one and stops at zero, so postersSinceTrivia 2 becomes 1 and 0
            // stays 0.
            if (postersSinceTrivia > 0) postersSinceTrivia--;
            if (postersSinceUserPoster > 0) postersSinceUserPoster--;
            if (postersSinceShowtimes > 0) postersSinceShowtimes--;

            displaygroupindex++;
            // With three groups, index 2 advances to 3 and wraps to 0.
            if(displaygroupindex >= DisplayGroups.Count())
            {
                displaygroupindex = 0;
            }
        }
        #endregion
    }
}
