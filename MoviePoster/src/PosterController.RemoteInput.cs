/*
 * Turns remote commands into actions on the poster displays, the saved settings and a trailer
 * download queue; the commands come from HTTP input handlers and tray or context-menu events.
 * http_input splits "name=value" text into settings writes, which it saves straight away, while a
 * bare word calls a playback, display or toggle method directly. A trailer moves from
 * addToTrailerDownloads, which writes it to a saved queue file and to the in-memory downloadQueue,
 * to processDownloadQueue. That loop polls every ten seconds and starts one thread per item while
 * downloadsInProgress is below the configured maximum. downloadTrailer raises and lowers that
 * shared counter and removes the item from the saved queue file once its download returns. The
 * settings and registration dialogs turn off mouse hiding while they are open, and the settings
 * dialog also turns off IR processing.
 */
using MoviePoster;
using CouchPotato;
using EventGhost;
using fanartTV;
using Log;
using Microsoft.DirectX.DirectSound;
using Microsoft.Win32;
using MoviePosterCommon;
using MPlayer.DotNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosterUtilities;
using RadarrSharp;
using RadarrSharp.Models;
using Registration;
using RssReader;
using SonarrSharp;
using SonarrSharp.Models;
using xbox360MediaInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Path = System.IO.Path;
using Image = System.Windows.Controls.Image;
using DATA = System.Windows.DataFormats;
using Cursors = System.Windows.Forms.Cursors;
using Clipboard = System.Windows.Clipboard;
using Size = System.Windows.Size;
using Application = System.Windows.Application;


namespace MoviePoster
{
    public partial class PosterController 
    { 
        /// <summary>
        /// Every view-wide operation here (closing a view, saving positions, mouse hiding, dimming,
        /// clearing showtimes) walks each group and then each view inside it.
        /// </summary>
        public List<displayGroup> DisplayGroups = new List<displayGroup>();                       
        public bool tempPause = false;
        

        /// <summary>
        /// Calls removeView on every group, not just the one holding the view, so the view is
        /// dropped wherever it appears.
        /// </summary>
        public void closeView(IMoviePosterView v)
        {
            foreach(displayGroup d in DisplayGroups)
            {
                d.removeView(v);
            }
        }

        private void OnShowSettings(object sender, EventArgs e)
        {
            showSettings();
        }

        private void OnCentextQuit(object sender, EventArgs e)
        {
            quit();
        }        

        private void OnOpenWebRemote(object sender, EventArgs e)
        {
            showWebRemote();
        }

        private void OnCentextIdentify(object sender, EventArgs e)
        {
            IdentifyDisplays();
        }

        /// <summary>
        /// Saves each view's current position, size and maximized state under its display id. The
        /// try sits inside the inner loop, so one failing view is skipped and the rest are still
        /// saved.
        /// </summary>
        private void OnSaveDisplayPositions(object sender, EventArgs e)
        {
            foreach (displayGroup d in DisplayGroups)
            {
                foreach (IMoviePosterView v in d.views)
                {
                    try
                    { 
                        displayConfig c = v.getCurrentDisplayConfig();
                        nfo_tools.updateDisplaySizeAndPosition(c.displayid, c.xpos, c.ypos, c.width, c.height, c.isMaximized);
                    }
                    catch { }
                }
            }                
        }

        private void OnCentextShow(object sender, EventArgs e)
        {
            ShowDisplays();
        }

        /// <summary>
        /// Queues only when trailer caching is on, the imdbid is longer than 5 characters and the
        /// trailer URL is longer than 7. For example, "tt0133093" (9 characters) passes the id
        /// check. Any exception is logged here and not passed on to the caller.
        /// </summary>
        private void addToTrailerDownloads(PosterDisplayObject pdo)
        {
            try
            {
                if (Properties.Settings.Default.DownloadTrailersToCache && pdo.imdbid != null && pdo.imdbid.Length > 5 && pdo.trailerURL.Length > 7)
                {
                    // The entry goes into the saved queue file first; downloadTrailer removes it
                    // from that file after a download returns without error.
                    TrailerDownloader.addToSavedDownloadQueue(locations.downloadQueueLocation, pdo);
                    // The in-memory queue gets a fresh object with only title, imdbid, trailer
                    // type and URL copied, so later changes to pdo's own fields do not reach the
                    // queued entry.
                    PosterDisplayObject o = new PosterDisplayObject();
                    o.title = pdo.title;
                    o.imdbid = pdo.imdbid;
                    o.trailerType = pdo.trailerType;
                    o.trailerURL = pdo.trailerURL;
                    downloadQueue.Enqueue(o);
                }
            }
            catch(Exception e)
            {
                LogWriter.WriteLine("Error adding trailer to download queue: " + e.Message);
            }
        }

        private void http_cachePoster(object sender, EventArgs e)
        {
            // The id prefix picks the source, compared in lower case. "TT1234567" becomes
            // "tt1234567" and is cached as a TMDB movie. An id starting with "gb" or "gdb" is
            // cached as a game. Anything else is treated as a TMDB TV show id.
            string id = ((InputEventArgs)e).input;
            PosterDisplayObject p = null;
            if (id.ToLower().StartsWith("tt"))
            { 
                p = nfo_tools.cacheMovieFromTMDB(statusMessages, id,  Properties.Settings.Default.preferUHDposters, Properties.Settings.Default.language);
            }
            else if (id.ToLower().StartsWith("gb") || id.ToLower().StartsWith("gdb"))
            {
                p = nfo_tools.cacheGame(statusMessages, id);
            }
            else
            {
                p = nfo_tools.cacheTVSshowFromTMDB(statusMessages, id, Properties.Settings.Default.language);
            }
            // Only a successful cache result is offered to the trailer queue, where
            // addToTrailerDownloads applies its own id and URL checks.
            if (p != null)
            {
                addToTrailerDownloads(p);
            }
        }

        /// <summary>
        /// Long-running loop that stops only when DownloadTrailersToCache is found false, which is
        /// checked once per ten-second pass.
        /// </summary>
        private void processDownloadQueue()
        {
            // Removes leftover partial files from the movie cache before any new download starts;
            // a failure here does not stop the loop from running.
            try { TrailerDownloader.cleanPartFiles(locations.movieCacheLocation); } catch { }
            while(Properties.Settings.Default.DownloadTrailersToCache)
            {
                try
                {
                    // At most one item starts per pass, and the counter is raised only once
                    // downloadTrailer runs on the new thread. Example with three queued items and
                    // a limit of 2: A starts at 0 s and B at 10 s. At 20 s the counter is 2 if
                    // both are still running, so C waits for a later pass.
                    if (downloadQueue.Count > 0 && downloadsInProgress < Properties.Settings.Default.MaxConcurrentTrailerDownloads)
                    {
                        PosterDisplayObject p = downloadQueue.Dequeue();
                        // Dispatcher.CurrentDispatcher inside the new thread is that thread's own
                        // dispatcher, so Invoke runs downloadTrailer synchronously on the new
                        // thread rather than on the UI thread.
                        Thread g = new Thread(() => { Dispatcher.CurrentDispatcher.Invoke(new Action<PosterDisplayObject>(downloadTrailer), p); });
                        g.Name = "Download " + p.title + " Trailer Thread";
                        g.Start();                        
                    }                    
                }
                catch { }
                // Sets the polling interval; it also spaces out new downloads even when slots are
                // free.
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Starts an asynchronous download whose result is reported by Completed through the tray
        /// balloon. destinationFolder is passed as the target file name to DownloadFileAsync, so it
        /// must be a full file path.
        /// </summary>
        public void downloadFile(string sourceURL, string destinationFolder)
        {
            WebClient client = new WebClient();
            try 
            {
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
            client.DownloadFileAsync(new Uri(sourceURL), destinationFolder);
            }
            catch 
            {
                // This catch only sees errors raised while starting the transfer, such as a
                // malformed URI; errors during the transfer arrive in Completed instead.
                ni.BalloonTipText = "There was an error downloading, try again later.";
                ni.ShowBalloonTip(5000);
            }
        }

        /// <summary>
        /// Sets the processIR flag, which showSettings clears for the time the settings dialog is
        /// open.
        /// </summary>
        public void enableIrProcessing(bool process)
        {
            processIR = process;
        }

        public void enableMouseHide(bool allowhide)
        {
            // The try wraps both loops, so an exception from one view also skips every view after
            // it. OnSaveDisplayPositions handles this differently, skipping only the failing view.
            try
            {
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.enableHideMouse(allowhide);
                    }
                }
            }
            catch { }
        }

        private void showWebRemote()
        {           
            // Opens the remote page on the loopback address at the configured port, using the
            // shell's default handler for the URL.
            Process.Start("Http://" + "127.0.0.1" + ":" + Properties.Settings.Default.remotePort + "/remote.html");
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so mouse hiding and IR stay off for exactly
        /// that time. The app restarts only when the dialog returns true.
        /// </summary>
        private void showSettings()
        {
            try
            {
                enableMouseHide(false);
                enableIrProcessing(false);
                SettingsWindow sw = new SettingsWindow(this);
                sw.ShowDialog();
                enableIrProcessing(true);
                enableMouseHide(true);
                if (sw.DialogResult == true)
                {
                    restartApp();
                }
            }
            catch (Exception e)
            {
                // The null-conditional operator gives null when there is no inner exception, and
                // concatenation turns that into empty text.
                LogWriter.WriteLine("Error opening settings! : " + e.Message + " " + e.InnerException?.Message);
            }
        }

        private void showRegistration()
        {
            try
            {
                enableMouseHide(false);
                RegistrationWindow rw = new RegistrationWindow();
                rw.ShowDialog();
                enableMouseHide(true);
            }
            catch(Exception e)
            {
                LogWriter.WriteLine("Error showing registration Window: " + e.Message);
            }
        }

        /// <summary>
        /// Reports the outcome of downloadFile. The success text is replaced when the transfer was
        /// cancelled or failed.
        /// </summary>
        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            string alert = "The update file has been successfully downloaded. Please manually update." + Environment.NewLine + " View the included changelog or visit http://updates.example for information on the newest release.";
            if (e.Cancelled || e.Error != null)
            {
                alert = "There was an error downloading, try again later.";
            }
            ni.BalloonTipText = alert;
            ni.ShowBalloonTip(5000);
        }       

        /// <summary>
        /// The counter is raised first and lowered in finally, so a slot is freed even when caching
        /// or the download throws. A failed item stays in the saved queue file, because the removal
        /// is skipped.
        /// </summary>
        private void downloadTrailer(PosterDisplayObject p)
        {
            try
            {
                downloadsInProgress++;
                // Makes sure the title is in the local cache before its trailer is fetched.
                if (!nfo_tools.isCached(p.imdbid))
                {
                    cachePosterFromTMDB(p.imdbid);
                }
                // TrailerDownloadFmt is a numeric code turned into a format by YouTubeFormats;
                // YTDLExtraParams is passed through unchanged.
                nfo_tools.downloadtrailer(statusMessages, p, YouTubeFormats.getFormatFromCode(Properties.Settings.Default.TrailerDownloadFmt), Properties.Settings.Default.YTDLExtraParams);
                TrailerDownloader.removeFromSavedDownloadQueue(locations.downloadQueueLocation, p);
            }
            catch(Exception e)
            {
                LogWriter.WriteLine("Error saving trailer for " + p.title + " to cache: " + e.Message);
            }
            finally
            {
                downloadsInProgress--;
            }
        }

        private void http_selectCustomList(object sender, EventArgs e)
        {
            setCustomList(((InputEventArgs)e).input);
        }

        private void http_addToCustomList(object sender, EventArgs e)
        {
            addToCustomLists(((InputEventArgs)e).input);
        }

        private void http_removeCustomList(object sender, EventArgs e)
        {
            removeFromCustomLists(((InputEventArgs)e).input);
        }

        /// <summary>
        /// The input is a cached id. The poster is pushed onto the ViewedPosters history and drawn
        /// with an empty display-group name. Trailer autoplay then starts on a new thread stored in
        /// autoPlayTrailerThread. The lambda reads the display field when it runs, not a copy taken
        /// here.
        /// </summary>
        private void http_showPoster(object sender, EventArgs e)
        {
            display = nfo_tools.getPosterDisplayObjectFromCache(((InputEventArgs)e).input, true);
            ViewedPosters.Push(new posterListObject(display.imdbid, display.title));
            updateUIfromCache(display, "");
            ThreadStart threadDelegate = new ThreadStart(() => { autoPlayTrailer(display); });
            autoPlayTrailerThread = new Thread(threadDelegate);
            autoPlayTrailerThread.Start();
        }

        /// <summary>
        /// Works like http_showPoster, except the poster is drawn only for the named display group.
        /// </summary>
        public void showPosterOnDisplayGroup(string imdbid, string displaygroupname)
        {            
            display = nfo_tools.getPosterDisplayObjectFromCache(imdbid, true);
            ViewedPosters.Push(new posterListObject(display.imdbid, display.title));
            updateUIfromCache(display, displaygroupname);
            ThreadStart threadDelegate = new ThreadStart(() => { autoPlayTrailer(display); });
            autoPlayTrailerThread = new Thread(threadDelegate);
            autoPlayTrailerThread.Start();
        }

        public void testGetAlternatePosters()
        {
            // Asks for alternate posters of the poster currently shown, in the configured
            // language.
            ImageGetter.getAlternatePosters(currentPosterImdb, Properties.Settings.Default.language);
        }

        private void http_input(object sender, EventArgs e)
        {            
            string input = ((InputEventArgs)e).input;
            // Splits at the first '=' only, and the only decoding is "%20" to a space. For
            // example, "addGenre=Science%20Fiction" gives var "addGenre" and val "Science
            // Fiction". Other percent escapes stay as they are.
            if (input.Contains("="))
            {
                string var = input.Substring(0, input.IndexOf("="));
                string val = input.Substring(input.IndexOf("=") + 1);
                val = val.Replace("%20", " ");
                switch (var)
                {
                    case "removeMpaaRating":
                        // Each rating name clears its own filter setting. An unknown rating value
                        // changes nothing, but Save below still runs.
                        switch (val)
                        {
                            case "Rated_G":
                                Properties.Settings.Default.Rating_G = false;
                                break;
                            case "Rated_PG":
                                Properties.Settings.Default.Rating_PG = false;
                                break;
                            case "Rated_PG13":
                                Properties.Settings.Default.Rating_PG13 = false;
                                break;
                            case "Rated_NC17":
                                Properties.Settings.Default.Rating_NC17 = false;
                                break;
                            case "Rated_R":
                                Properties.Settings.Default.Rating_R = false;
                                break;
                            case "Rated_NR":
                                Properties.Settings.Default.Rating_NR = false;
                                break;
                            case "Rated_Unknown":
                                Properties.Settings.Default.Rating_Unknown = false;
                                break;
                        }
                        break;
                    case "addMpaaRating":
                        // Mirrors the removal switch, turning the matching rating filter back on.
                        switch (val)
                        {
                            case "Rated_G":
                                Properties.Settings.Default.Rating_G = true;
                                break;
                            case "Rated_PG":
                                Properties.Settings.Default.Rating_PG = true;
                                break;
                            case "Rated_PG13":
                                Properties.Settings.Default.Rating_PG13 = true;
                                break;
                            case "Rated_NC17":
                                Properties.Settings.Default.Rating_NC17 = true;
                                break;
                            case "Rated_R":
                                Properties.Settings.Default.Rating_R = true;
                                break;
                            case "Rated_NR":
                                Properties.Settings.Default.Rating_NR = true;
                                break;
                            case "Rated_Unknown":
                                Properties.Settings.Default.Rating_Unknown = true;
                                break;
                        }
                        break;
                    case "addGenre":
                        Properties.Settings.Default.Genres.Add(val);
                        break;
                    case "removeGenre":
                        Properties.Settings.Default.Genres.Remove(val);
                        break;
                    case "addTriviaSubFolder":
                        Properties.Settings.Default.triviaSubFolders.Add(val);
                        break;
                    case "removeTriviaSubFolder":
                        Properties.Settings.Default.triviaSubFolders.Remove(val);
                        break;
                    case "addCustomList":
                        Properties.Settings.Default.activeCustomLists.Add(val);
                        break;
                    case "removeCustomList":
                        Properties.Settings.Default.activeCustomLists.Remove(val);
                        break;
                    case "SetTrailerDownloadQuality":
                        // Each numeric setting goes through Convert.ToInt32, which throws on
                        // non-numeric text. Nothing here catches that, so the exception reaches
                        // the caller and Save is skipped.
                        int value = Convert.ToInt32(val);
                        Properties.Settings.Default.TrailerDownloadFmt = value;
                        break;
                    case "SetTrailerStreamQuality":
                        int yvalue = Convert.ToInt32(val);
                        Properties.Settings.Default.youtubefmt = yvalue;
                        break;
                    case "SetAutoPlayTrailerDelay":
                        int yavalue = Convert.ToInt32(val);
                        Properties.Settings.Default.AutoPlayDelay = yavalue;
                        break;
                    case "SetTrailerFrequency":
                        int evalue = Convert.ToInt32(val);
                        Properties.Settings.Default.TrailerFrequency = evalue;
                        break;
                    case "SetMaxTrailerDownloads":
                        int mvalue = Convert.ToInt32(val);
                        Properties.Settings.Default.MaxConcurrentTrailerDownloads = mvalue;
                        break;
                    case "SetMinPosters":
                        int minposValue = Convert.ToInt32(val);
                        Properties.Settings.Default.minimumPosters = minposValue;
                        break;
                    case "SetDaysToKeepPosters":
                        int daysValue = Convert.ToInt32(val);
                        Properties.Settings.Default.daysToKeepPosters = daysValue;
                        break;
                    case "addTransitionEffect":
                        Properties.Settings.Default.Transistions.Add(val);
                        break;
                    case "removeTransitionEffect":
                        Properties.Settings.Default.Transistions.Remove(val);
                        break;
                    case "SetPosterInterval":
                        int intValue = Convert.ToInt32(val);
                        Properties.Settings.Default.upcomingPosterInterval = intValue;
                        break;
                    case "SetDimFadeDuration":
                        int dimValue = Convert.ToInt32(val);
                        Properties.Settings.Default.fadeTimeSecs = dimValue;
                        break;
                    case "SetDimPercent":
                        int dimPercentValue = Convert.ToInt32(val);
                        // The percent is stored as a fraction; for example, "40" becomes 40 / 100m
                        // = 0.40.
                        Properties.Settings.Default.fadePercent = (decimal)dimPercentValue / 100m;
                        break;
                    case "DimDisplay":
                        // Dims every view right away, using the saved fade duration; the dim level
                        // itself is never written to settings. Each view's failure is ignored, so
                        // the other views still dim.
                        decimal dimVal = Convert.ToDecimal(val);
                        foreach(displayGroup d in DisplayGroups)
                        {
                            foreach(IMoviePosterView v in d.views)
                            {
                                try { v.setDisplayDim(dimVal, Properties.Settings.Default.fadeTimeSecs); } catch { }
                            }
                        }
                        break;
                    case "SetTmdbTopRatedPages":
                        int toprated = Convert.ToInt32(val);
                        Properties.Settings.Default.topRatedPageLimit = toprated;
                        break;
                    case "SetTmdbNowPlayingPages":
                        int nowplaying = Convert.ToInt32(val);
                        Properties.Settings.Default.nowPlayingPageLimit = nowplaying;
                        break;
                    case "SetTmdbUpcomingPages":
                        int upcoming = Convert.ToInt32(val);
                        Properties.Settings.Default.upcomingPageLimit = upcoming;
                        break;
                    case "SetTmdbPopularPages":
                        int popular = Convert.ToInt32(val);
                        Properties.Settings.Default.popularPageLimit = popular;
                        break;
                    case "SetTriviaFrequency":
                        int triviaval = Convert.ToInt32(val);
                        Properties.Settings.Default.TriviaFrequency = triviaval;
                        break;
                    case "SetShowtimeFrquency":
                        int showtimeval = Convert.ToInt32(val);
                        Properties.Settings.Default.showtimeFrequency = showtimeval;
                        break;
                    case "SetCustomPosterFrquency":
                        int customval = Convert.ToInt32(val);
                        Properties.Settings.Default.CustomFrequency = customval;
                        break;
                }
                // Runs for every "name=value" input, including names no case matches, so the
                // settings are persisted even when nothing changed.
                Properties.Settings.Default.Save();
            }
            else
            {
                // Bare commands must match exactly, case included, and unknown words are ignored.
                // No Save happens in this branch, so any persistence is left to the called method,
                // as setShowtimes and setCleanCache do.
                switch (((InputEventArgs)e).input)
                {
                    case "Next":
                        showNext();
                        break;
                    case "Previous":
                        showPrevious();
                        break;
                    case "PlayPause":
                        TogglePause();
                        break;
                    case "AutoplayTrailersOn":
                        AutoPlayTrailers(true);
                        break;
                    case "AutoplayTrailersOff":
                        AutoPlayTrailers(false);
                        break;
                    case "Pause":
                        pause();
                        break;
                    case "tempPause":
                        tPause();
                        break;
                    case "tempUnpause":
                        tUnpause();
                        break;
                    case "Play":
                        unpause();
                        break;
                    case "Trailer":
                        showTrailers();
                        break;                    
                    case "enableCustomList":
                        enableCustomList(true);
                        break;
                    case "disableCustomList":
                        enableCustomList(false);
                        break;
                    case "enableUHDPosters":
                        enableUHDPosters(true);
                        break;
                    case "disableUHDPosters":
                        enableUHDPosters(false);
                        break;
                    case "showNowPlaying":
                        showNowPlaying();
                        break;
                    case "cacheOnlinePosters":
                        startCacheOnlinePostersThread();
                        break;
                    case "decreaseVolume":
                        decreaseVolume();
                        break;
                    case "increaseVolume":
                        increaseVolume();
                        break;
                    case "muteOff":
                        setMute(false);
                        break;
                    case "muteOn":
                        setMute(true);
                        break;
                    case "quit":
                        quit();
                        break;
                    case "shutdown":
                        shutdown();
                        break;
                    case "reboot":
                        reboot();
                        break;
                    case "restart":
                        restartApp();
                        break;
                    case "minimize":
                        minimize();
                        break;
                    case "displayshowtimes":
                        displayShowtimes();
                        break;
                    case "hideshowtimes":
                        // Clears showtimes only from the views on screen; "clearshowtimes" below
                        // goes to nfo_tools instead.
                        foreach (displayGroup d in DisplayGroups)
                        {
                            foreach (IMoviePosterView v in d.views)
                            {
                                v.clearShowTimes();
                            }
                        }
                        break;
                    case "clearshowtimes":
                        nfo_tools.clearShowtimes();
                        break;
                    case "ShowtimesOn":
                        setShowtimes(true);
                        break;
                    case "ShowtimesOff":
                        setShowtimes(false);
                        break;
                    case "TriviaOn":                        
                        setTrivia(true);
                        break;
                    case "TriviaOff":
                        setTrivia(false);
                        break;
                    case "TriviaSubOn":
                        setTriviaSub(true);
                        break;
                    case "TriviaSubOff":
                        setTriviaSub(false);
                        break;
                    case "cleanCacheOn":
                        setCleanCache(true);
                        break;
                    case "cleanCacheOff":
                        setCleanCache(false);
                        break;
                    case "downloadTrailersOn":
                        setDownloadTrailers(true);
                        break;
                    case "downloadTrailersOff":
                        setDownloadTrailers(false);
                        break;
                    case "dimForNowPlayingOn":
                        setDimForNowPlaying(true);
                        break;
                    case "dimForNowPlayingOff":
                        setDimForNowPlaying(false);
                        break;
                    case "trailerIconOn":
                        setTrailerIconVisible(true);
                        break;
                    case "trailerIconOff":
                        setTrailerIconVisible(false);
                        break;
                    case "motionPosterOn":
                        setShowMotionPoster(true);
                        break;
                    case "motionPosterOff":
                        setShowMotionPoster(false);
                        break;
                    case "connectionStatusOn":
                        setShowConnectionStatus(true);
                        break;
                    case "connectionStatusOff":
                        setShowConnectionStatus(false);
                        break;
                    case "cycleHeaderOn":
                        setCycleHaders(true);
                        break;
                    case "cycleHeaderOff":
                        setCycleHaders(false);
                        break;
                    case "tmdbPopularOn":
                        setTmdbPopular(true);
                        break;
                    case "tmdbPopularOff":
                        setTmdbPopular(false);
                        break;
                    case "tmdbNowPlayingOn":
                        setTmdbNowPlaying(true);
                        break;
                    case "tmdbNowPlayingOff":
                        setTmdbNowPlaying(false);
                        break;
                    case "tmdbUpcomingOn":
                        setTmdbUpcoming(true);
                        break;
                    case "tmdbUpcomingOff":
                        setTmdbUpcoming(false);
                        break;
                    case "tmdbTopRatedOn":
                        setTmdbTopRated(true);
                        break;
                    case "tmdbTopRatedOff":
                        setTmdbTopRated(false);
                        break;
                    case "customPostersOn":
                        setShowCustomPosters(true);
                        break;
                    case "customPostersOff":
                        setShowCustomPosters(false);
                        break;
                    case "enableCache":
                        enableSourceCache(true);
                        break;
                    case "disableCache":
                        enableSourceCache(false);
                        break;
                    case "enableTMDB":
                        enableSourceTMDB(true);
                        break;
                    case "disableTMDB":
                        enableSourceTMDB(false);
                        break;
                    case "enablePluginLibrary":
                        enableSourcePluginLibrary(true);
                        break;
                    case "disablePluginLibrary":
                        enableSourcePluginLibrary(false);
                        break;
                    case "enableCouchPotato":
                        enableSourceCouchPotato(true);
                        break;
                    case "disableCouchPotato":
                        enableSourceCouchPotato(false);
                        break;
                    case "enableRedbox":
                        enableSourceRedbox(true);
                        break;
                    case "disableRedbox":
                        enableSourceRedbox(false);
                        break;
                    case "render4kOn":
                        render4k(true);
                        break;
                    case "render4kOff":
                        render4k(false);
                        break;
                    case "showHome":
                        showHomeScreen();
                        break;                        
                }                                                                        
            }            
        }
        
        /// <summary>
        /// Writes and saves the showtime setting at once, so the change survives a restart.
        /// </summary>
        public void setShowtimes(bool on)
        {
            Properties.Settings.Default.useShowtimes = on;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The "cleanCache" commands map onto the autoPurge setting, which is saved at once.
        /// </summary>
        public void setCleanCache(bool on)
        {
            Properties.Settings.Default.autoPurge = on;
            Properties.Settings.Default.Save();
        }

    }
}
