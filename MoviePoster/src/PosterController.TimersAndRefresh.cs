/*
 * Runs the controller's periodic work and builds the queue of posters to show. On each clock tick
 * the code checks the auto-reboot window, reloads and applies content schedules, and refreshes the
 * on-screen clock. The watchdog tick restarts the embedded web server thread when a ping fails,
 * and the USB tick reconnects the device. refreshDisplayObjectList merges posters from custom
 * lists, network sources, plugin libraries and the cache, then filters and shuffles them and
 * pushes them onto NotViewedPosters. getMovieFromTMDB pops from that stack and starts a new
 * refresh when it runs low. The flags refreshinprogress, newPosterListDownloaded and
 * cachedListDownloading are shared between these threads and the display path, and they decide
 * when a rebuild starts and which source is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Device.Location;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime;
using System.Xaml;
using MediaPlayerInterface;
using MoviePosterCommon;
using PosterUtilities;
using Awesomium;
using Awesomium.Core;
using System.Diagnostics;
using WatTmdb.V3;
using MoviePoster;
using MoviePoster.Properties;
using Log;
using System.Net;
using UsbHid;
using System.Windows.Interop;
using System.Windows.Forms;
using RssReader;
using System.Timers;
using Microsoft.DirectX.DirectSound;
using Microsoft.WindowsAPICodePack.Shell;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// Applies each schedule by calling setContent with true while now falls inside the
        /// schedule's window, and with false otherwise. Only schedules whose start is at or before
        /// now are considered, so a schedule that has not started yet is left untouched on this
        /// pass. Each schedule sits in its own try, so one bad entry is logged and the rest are
        /// still checked.
        /// </summary>
        private void checkContentSchedule(List<scheduleConfig> scheduleConfigs)
        {
            DateTime now = System.DateTime.Now;
            foreach (scheduleConfig config in scheduleConfigs)
            {
                try
                {
                    if (DateTime.Compare(config.timespanstart, now) <= 0)
                    {
                        switch (config.repeat)
                        {
                            case repeatType.hourly:
                                break;
                            case repeatType.daily:
                                break;
                            case repeatType.weekly:
                                break;
                            case repeatType.monthly:
                                break;
                            case repeatType.none:
                                // One-off schedule: the window is widened by five seconds on both
                                // sides. With a start at 10:00:00 and an end at 11:00:00, content
                                // is on from 09:59:55 through 11:00:05 and off at any other time.
                                if (config.timespanstart - new TimeSpan(0, 0, 5) <= now && config.timespanend + new TimeSpan(0, 0, 5) >= now)
                                {
                                    setContent(config, true);
                                }
                                else
                                {
                                    setContent(config, false);
                                }
                                break;
                            case repeatType.annually:
                                // Annual schedule: years counts the calendar years between the
                                // start and now, and the loop tests the original window shifted by
                                // 0, 1, ... years. If the start is three calendar years before
                                // now, years is 3 and four windows are tested, and any hit sets
                                // passed. AddYears shifts start and end by the same amount, so a
                                // window that crosses a year end stays intact and is caught by the
                                // shift one year short of years.
                                int years = now.Year - config.timespanstart.Year;
                                DateTime starttime = config.timespanstart;
                                DateTime endtime = config.timespanend;
                                bool passed = false;
                                for (int i = 0; i <= years; i++)
                                {
                                    endtime = config.timespanend.AddYears(i);
                                    starttime = config.timespanstart.AddYears(i);
                                    if (now >= starttime && now <= endtime)
                                    {
                                        if (!passed)
                                        {
                                            passed = true;
                                        }
                                    }
                                }
                                if (passed)
                                {
                                    setContent(config, true);
                                }
                                else
                                {
                                    setContent(config, false);
                                }
                                System.Console.WriteLine("--");
                                break;
                            default:
                                System.Console.WriteLine("repeat default for " + config.schedulename + " repeat " + config.repeat);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error checking content Schedule config. " + e.Message);
                }
                System.Console.WriteLine("------------------------------------------");
            }
        }

        /// <summary>
        /// Clock tick handler. It runs three independent steps, each in its own try, so a failure
        /// in one (for example reading the schedule store) still lets the later ones run.
        /// </summary>
        private void clocktimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (Settings.Default.autoReboot)
                {
                    System.DateTime time = System.DateTime.Now;
                    // Weekly mode matches the day name from DayOfWeek.ToString(), such as
                    // "Monday", against autoRebootDays.
                    if (Settings.Default.autoRebootType == "Weekly")
                    {
                        if (Settings.Default.autoRebootDays.Contains(time.DayOfWeek.ToString()))
                        {
                            // The reboot fires when the configured time of day lies within five
                            // seconds of now, after the current seconds are truncated. At
                            // 03:00:02.7 the current value is 10802 s, so any autoRebootTime from
                            // 10797 to 10807 s (02:59:57 through 03:00:07) qualifies.
                            if (Settings.Default.autoRebootTime <= System.TimeSpan.FromSeconds((int)time.TimeOfDay.TotalSeconds + 5))
                            {
                                if (Settings.Default.autoRebootTime >= System.TimeSpan.FromSeconds((int)time.TimeOfDay.TotalSeconds - 5))
                                {
                                    LogWriter.WriteLine("System Will Reboot per Auto-Reboot schedule");
                                    System.Threading.Thread.Sleep(1000);
                                    reboot();
                                }
                            }
                        }
                    }
                    // Monthly mode matches the day of the month as text, such as "7", against
                    // autoRebootDate, using the same five-second window as the weekly check.
                    if (Settings.Default.autoRebootType == "Monthly")
                    {
                        if (Settings.Default.autoRebootDate.Contains(time.Day.ToString()))
                        {
                            if (Settings.Default.autoRebootTime <= System.TimeSpan.FromSeconds((int)time.TimeOfDay.TotalSeconds + 5))
                            {
                                if (Settings.Default.autoRebootTime >= System.TimeSpan.FromSeconds((int)time.TimeOfDay.TotalSeconds - 5))
                                {
                                    LogWriter.WriteLine("System Will Reboot per Auto-Reboot schedule");
                                    System.Threading.Thread.Sleep(1000);
                                    reboot();

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("Error checking autoreboot schedule. " + exp.Message);
            }
            try
            {
                // Schedules are reloaded from nfo_tools (called with -1) on every tick and stored
                // in contentSchedules before being applied. Changes to the stored schedules
                // therefore take effect on the next tick without a restart.
                contentSchedules = nfo_tools.getScheduleConfig(-1);
                checkContentSchedule(contentSchedules);
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("Error checking content Schedule. " + exp.Message);
            }
            try
            {
                // When the clock is turned off, an empty message is pushed to every display, which
                // clears any time left from earlier ticks.
                if (Settings.Default.showClock)
                {
                    showStatusMessageOnAll(DateTime.Now.ToShortTimeString());
                }
                else
                {
                    showStatusMessageOnAll("");
                }
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("Error showing clock. " + exp.Message);
            }

        }

        /// <summary>
        /// Watchdog tick. It re-reads the interval setting in seconds and converts it to
        /// milliseconds (60 becomes 60000) each time, so a changed setting applies from the next
        /// tick.
        /// </summary>
        private void webserverwatchdog_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            webserverwatchdog.Interval = Settings.Default.WebRemoteWatchdogTimer * 1000;
            // With the watchdog setting off, no ping is made and webserverstarted keeps whatever
            // startWebServer last stored. In that case a restart happens only if the last start
            // attempt failed its own check.
            if (Settings.Default.UseWebRemoteWatchdog)
            {
                webserverstarted = verifyWebServer();
            }
            if (webserverstarted == false)
            {
                // An existing server thread is aborted before a replacement is created. Exceptions
                // from Abort are ignored so the restart still goes ahead.
                if (webserverThread != null)
                {
                    try
                    {
                        webserverThread.Abort();
                        webserverThread = null;
                    }
                    catch
                    {
                    }
                }
                webserv = new ThreadStart(startWebServer);
                webserverThread = new Thread(webserv);
                webserverThread.Start();
            }
        }

        /// <summary>
        /// Requests ping.html from the local web server on the configured port over loopback, and
        /// treats a response body longer than ten characters as healthy. A shorter body, a
        /// connection error or an HTTP error status (which WebClient raises as WebException) all
        /// give false, and the exceptions are logged.
        /// </summary>
        private bool verifyWebServer()
        {
            bool retVal = false;
            WebClient wc = new WebClient();
            try
            {
                if (wc.DownloadString("http://127.0.0.1:" + Settings.Default.remotePort + "/ping.html").Length > 10)
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            catch(Exception exp)
            {
                LogWriter.WriteLine("Unable to connect to webserver. " + exp.Message);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Runs on webserverThread. It replaces the parser with a new one bound to remotePort and
        /// starts it. It then overwrites the start result with a real ping from verifyWebServer, so
        /// webserverstarted reflects whether the page actually answers. Any exception is swallowed,
        /// which leaves webserverstarted at its last value for the watchdog to act on.
        /// </summary>
        private void startWebServer()
        {
            try
            {
                http = null;
                Thread.Sleep(100);
                http = new HttpParser(this, Settings.Default.remotePort);
                Thread.Sleep(100);
                webserverstarted = http.startWebserver();
                webserverstarted = verifyWebServer();
                // Request handlers are attached only when the ping succeeds. A new parser that
                // fails the check gets no handlers and stays in place until a later watchdog tick
                // replaces it.
                if (webserverstarted == true)
                {
                    http.input += http_input;
                    http.showWebPage += http_showWebPage;
                    http.showPoster += http_showPoster;
                    http.showUserPoster += http_showUserPoster;
                    http.showGame += http_showGame;
                    http.selectCustomList += http_selectCustomList;
                    http.addCustomList += http_addToCustomList;
                    http.removeCustomList += http_removeCustomList;
                    http.cachePoster += http_cachePoster;
                    http.copyPoster += http_copyPoster;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reconnects the USB device only while it is disconnected. Device.Connect's result becomes
        /// the new usbConnected, and after a successful connect the two commands below are sent,
        /// each with argument 0. Once the device is connected, later ticks do nothing.
        /// </summary>
        private void usbrefresh_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!usbConnected)
            {
                usbConnected = Device.Connect();
                if (usbConnected)
                {
                    sendUSBCommand(0xF9, 0);
                    sendUSBCommand(0xF8, 0);
                }
            }
        }

        /// <summary>
        /// Blacklists each id by disabling it in the cache and adding it to blackListedMovies.
        /// refreshDisplayObjectList and getMovieFromTMDB consult that list when building and
        /// serving posters. An empty array changes nothing.
        /// </summary>
        public void addToBlackList(string[] imdbids)
        {
            foreach (string id in imdbids)
            {
                CustomLists.disableFromCache(id);
                blackListedMovies.add(id, true);
            }
        }

        /// <summary>
        /// Reverses addToBlackList for a single id: it is re-enabled in the cache and removed from
        /// blackListedMovies.
        /// </summary>
        public void removeFromBlackList(string imdbid)
        {
            CustomLists.enableFromCache(imdbid);
            blackListedMovies.remove(imdbid, true);
        }

        /// <summary>
        /// Sends the requested page, carried in InputEventArgs.input, to every view in every
        /// display group, then calls updateTimeDelegate with zero, empty strings and false. Each
        /// view has its own try so one failing view does not stop the rest. The outer try also
        /// absorbs event args that are not InputEventArgs.
        /// </summary>
        private void http_showWebPage(object sender, EventArgs e)
        {
            try
            {
                foreach (displayGroup group in DisplayGroups)
                {
                    for (int i = 0; i < group.views.Count; i++)
                    {
                        try
                        {
                            IMoviePosterView theView = group.views[i];
                            theView.showWebPage(((InputEventArgs)e).input);
                            theView.updateTimeDelegate(0, "", "", false);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Passes the requested path and the shared statusMessages to nfo_tools.copyPoster, with no
        /// decoding of the path.
        /// </summary>
        private void http_copyPoster(object sender, EventArgs e)
        {
            string posterpath = ((InputEventArgs)e).input;
            nfo_tools.copyPoster(statusMessages, posterpath);
        }
        private void http_showGame(object sender, EventArgs e)
        {
            // The input carries a "gdb" prefix that is stripped before parsing, so "gdb1234"
            // becomes 1234. If the input is not numeric after stripping, Convert.ToInt32 throws,
            // and the exception is not caught here.
            int gameId = Convert.ToInt32(((InputEventArgs)e).input.Replace("gdb", ""));

            updateGameDisplay(getPosterDisplayObjectByGameID(gameId));
        }

        /// <summary>
        /// Only two escapes are decoded: %5C becomes a backslash and %20 becomes a space.
        /// "C:%5Cposters%5Cmy%20film.jpg" therefore becomes "C:\posters\my film.jpg", and any other
        /// percent escapes are passed on unchanged.
        /// </summary>
        private void http_showUserPoster(object sender, EventArgs e)
        {
            string posterpath = ((InputEventArgs)e).input;
            posterpath = posterpath.Replace("%5C", "\\");
            posterpath = posterpath.Replace("%20", " ");
            showUserPoster(posterpath);
        }

        /// <summary>
        /// Shuts down in this order: plugins stop listening, both timers stop, the list and
        /// download threads are aborted, the web server stops, isrunning is cleared, and ni is
        /// hidden and disposed. All steps share one try, so an exception at any step skips every
        /// step after it.
        /// </summary>
        public void stop()
        {
            try
            {
                foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in activePlugins)
                {
                    plugin.stopListening();
                }
                runTimer.Stop();
                playerTimeTimer.Stop();
                createMovieListThread.Abort();
                downloadThread.Abort();
                http.stopWebserver();
                isrunning = false;
                ni.Visible = false;
                ni.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Aborts any running cache-list thread, ignoring the exception thrown when the field is
        /// null. It then starts refreshDisplayObjectListFromCache on a fresh thread.
        /// </summary>
        public void startRefreshDisplayObjectFromCacheThread()
        {
            try
            {
                createMovieCacheThread.Abort();
            }
            catch { }
            createMovieCacheThread = new Thread(refreshDisplayObjectListFromCache);
            createMovieCacheThread.Start();
        }

        /// <summary>
        /// Builds cachedMovies, the fallback stack that getMovieFromTMDB pops when no fresh list is
        /// available. cachedListDownloading is true while the list loads, so getMovieFromTMDB does
        /// not start a second build. The list is shuffled before it is pushed, so pop order is
        /// random.
        /// </summary>
        private void refreshDisplayObjectListFromCache()
        {
            movieindex = 0;
            try
            {
                cachedListDownloading = true;
                List<posterListObject> posters = nfo_tools.getPosterDisplayListFromCache();
                nfo_tools.Shuffle(posters);
                cachedMovies = new Stack<posterListObject>(posters);
                cachedListDownloading = false;
                LogWriter.WriteLine("Cached Posters List Ready");
            }
            catch { }
        }


        /// <summary>
        /// Tries up to ten times, 100 ms apart, to abort a refresh thread that is still Running,
        /// which bounds the wait to about one second. It then starts refreshDisplayObjectList on a
        /// new thread whether or not the old one has ended.
        /// </summary>
        public void startRefreshDisplayObjectThread()
        {
            try
            {
                int c = 0;
                while (createMovieListThread != null && createMovieListThread.ThreadState == System.Threading.ThreadState.Running && c < 10)
                {
                    c++;
                    createMovieListThread.Abort();
                    Thread.Sleep(100);
                }
                createMovieListThread = null;
                createMovieListThread = new Thread(refreshDisplayObjectList);
                createMovieListThread.Start();
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds NotViewedPosters from every enabled source, and refreshinprogress makes a
        /// second call a no-op while one is running. The method is async void started on a plain
        /// Thread. Once it awaits a task that has not finished, that thread ends and the rest runs
        /// on a pool thread. ThreadState checks on createMovieListThread can then read Stopped
        /// while the rebuild is still going on.
        /// </summary>
        private async void refreshDisplayObjectList()
        {
            if (!refreshinprogress)
            {
                refreshinprogress = true;
                // The purge runs inside the refresh, before any lists are read. purgeinprogress
                // skips it if another purge is already underway.
                if (Settings.Default.autoPurge == true && purgeinprogress == false)
                {
                    purgeinprogress = true;
                    nfo_tools.purgeCache(statusMessages);
                    purgeinprogress = false;
                }
                movieindex = 0;
                try
                {
                    // The flag is cleared so getMovieFromTMDB stops reading NotViewedPosters until
                    // the new stack is assigned. Every view is then told that a download is in
                    // progress.
                    newPosterListDownloaded = false;
                    try
                    {
                        foreach (displayGroup group in DisplayGroups)
                        {
                            foreach (IMoviePosterView view in group.views)
                            {
                                view.updateDownloadStatus(true);
                            }
                        }
                    }
                    catch { }
                    if (Settings.Default.useCustomList)
                    {
                        // customs is rebuilt from the active list names, each read from its own
                        // file in listLocation; a list named Action is read from Action.txt.
                        // customs is also the source getMovieFromTMDB picks from at random when no
                        // fresh list is ready.
                        customs.Clear();
                        foreach (string listname in Settings.Default.activeCustomLists)
                        {
                            customList s = new customList(Path.Combine(MoviePoster.locations.listLocation, listname + ".txt"));
                            s.getCustomList();
                            customs.Add(s);
                        }
                    }
                    List<posterListObject> movieList = new List<posterListObject>();
                    movieList.Clear();
                    if (Settings.Default.useCustomList)
                    {
                        foreach (customList cl in customs)
                        {
                            // Empty custom lists are skipped. A list that throws is logged, and
                            // the other lists still contribute.
                            if (cl.count() > 0)
                            {
                                try
                                {
                                    movieList.AddRange(cl.getPosterDisplayObjectsList(statusMessages));
                                }
                                catch(Exception exp)
                                {
                                    LogWriter.WriteLine("Error getting posters from custom list: " + exp.Message);
                                }
                            }

                        }
                    }

                    // The TMDB client is created lazily with the configured language and reused
                    // across refreshes. The outer catch resets it to null when a refresh fails, so
                    // the next run builds a new one.
                    if (tmdb == null)
                    {
                        tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Settings.Default.language);
                    }
                    if (Settings.Default.getPostersFromTMDB && tmdb != null)
                    {
                        try
                        {
                            // Each network source follows the same pattern. A non-empty fetch is
                            // stored through NetworkSourceLists under a fixed list name. An empty
                            // fetch falls back to reading that name plus ".txt" from
                            // networkSourceListLocation, so an empty response still yields the
                            // earlier posters. A source that throws is logged and skipped.
                            List<posterListObject> poplist = getNewPostersListFromTMDB(Settings.Default.immediatelyCacheOnlinePosters);
                            string listname = "TheMovieDB";
                            if (poplist.Count > 0)
                            {
                                NetworkSourceLists.createList(listname);
                                NetworkSourceLists.addRangeToList(listname, poplist);
                            }
                            else
                            {
                                customList tmdblist = new customList(Path.Combine(MoviePoster.locations.networkSourceListLocation, listname + ".txt"));
                                poplist = tmdblist.getCustomList();
                            }
                            movieList.AddRange(poplist);
                        }
                        catch(Exception exp)
                        {
                            LogWriter.WriteLine("Error getting posters from tmdb: " + exp.Message);
                        }
                    }

                    if (Settings.Default.getPostersFromCouchPotato)
                    {

                        try
                        {
                            // Same store-or-fallback handling as the block above, under this
                            // source's own list name.
                            List<posterListObject> poplist = getNewPostersListFromCouchPotato(Settings.Default.immediatelyCacheOnlinePosters);
                            string listname = "CouchPotato";

                            if (poplist.Count > 0)
                            {
                                NetworkSourceLists.createList(listname);
                                NetworkSourceLists.addRangeToList(listname, poplist);
                            }
                            else
                            {
                                customList cplist = new customList(Path.Combine(MoviePoster.locations.networkSourceListLocation, listname + ".txt"));
                                poplist = cplist.getCustomList();
                            }
                            movieList.AddRange(poplist);
                        }
                        catch(Exception exp)
                        {
                            LogWriter.WriteLine("Error getting posters from couchpotato: " + exp.Message);
                        }
                    }
                    if (Settings.Default.getPostersFromSonarr)
                    {
                        try
                        {
                            // This source and the next one are awaited; see the note on threads at
                            // the top of this method.
                            List<posterListObject> poplist = await getNewPostersListFromSonarr(Settings.Default.immediatelyCacheOnlinePosters);
                            string listname = "Sonarr";

                            if (poplist.Count > 0)
                            {
                                NetworkSourceLists.createList(listname);
                                NetworkSourceLists.addRangeToList(listname, poplist);
                            }
                            else
                            {
                                customList splist = new customList(Path.Combine(MoviePoster.locations.networkSourceListLocation, listname + ".txt"));
                                poplist = splist.getCustomList();
                            }
                            movieList.AddRange(poplist);
                        }
                        catch(Exception exp)
                        {
                            LogWriter.WriteLine("Error getting posters from sonarr: " + exp.Message);
                        }
                    }
                    if (Settings.Default.getPostersFromRadarr)
                    {
                        try
                        {
                            List<posterListObject> poplist = await getNewPostersListFromRadarr(Settings.Default.immediatelyCacheOnlinePosters);
                            string listname = "Radarr";

                            if (poplist.Count > 0)
                            {
                                NetworkSourceLists.createList(listname);
                                NetworkSourceLists.addRangeToList(listname, poplist);
                            }
                            else
                            {
                                customList rplist = new customList(Path.Combine(MoviePoster.locations.networkSourceListLocation, listname + ".txt"));
                                poplist = rplist.getCustomList();
                            }
                            movieList.AddRange(poplist);
                        }
                        catch(Exception exp)
                        {
                            LogWriter.WriteLine("Error getting posters from radarr: " + exp.Message);
                        }
                    }

                    if (Settings.Default.getposterlistfrompluginlibrary)
                    {
                        // Each plugin whose getlistfromlibrary returns true contributes its
                        // library under "plugin_" plus its pluginName, so a plugin named X is
                        // stored as "plugin_X". When the library comes back empty, that list file
                        // is read instead. Failures are caught per plugin, so one bad plugin does
                        // not stop the others.
                        foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in activePlugins)
                        {
                            try
                            {
                                if (plugin.getlistfromlibrary())
                                {
                                    try
                                    {
                                        List<posterListObject> poplist = plugin.getPosterLibrary();
                                        string pname = plugin.getSettings().pluginName;
                                        string listname = "plugin_" + pname;

                                        if (poplist.Count > 0)
                                        {
                                            NetworkSourceLists.createList(listname);
                                            NetworkSourceLists.addRangeToList(listname, poplist);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                customList pluginlibrarylist = new customList(Path.Combine(MoviePoster.locations.networkSourceListLocation, listname + ".txt"));
                                                poplist = pluginlibrarylist.getCustomList();
                                            }
                                            catch { }
                                        }
                                        movieList.AddRange(poplist);
                                    }
                                    catch { }
                                }
                            }
                            catch(Exception exp)
                            {
                                LogWriter.WriteLine("Error getting library from plugin: " + exp.Message);
                            }
                        }
                    }
                    if (Settings.Default.getposterlistfromredbox)
                    {
                        try
                        {
                            List<posterListObject> poplist = getNewPostersListFromRedBox(Settings.Default.immediatelyCacheOnlinePosters);
                            string listname = "RedboxNewReleases";

                            if (poplist.Count > 0)
                            {
                                NetworkSourceLists.createList(listname);
                                NetworkSourceLists.addRangeToList(listname, poplist);
                            }
                            else
                            {
                                customList rblist = new customList(Path.Combine(MoviePoster.locations.networkSourceListLocation, listname + ".txt"));
                                poplist = rblist.getCustomList();
                            }
                            movieList.AddRange(poplist);
                        }
                        catch(Exception exp)
                        {
                            LogWriter.WriteLine("Error getting posters from redbox new releases: " + exp.Message);
                        }
                    }

                    // Every cached poster that is not blacklisted is added. This is the only
                    // source checked against the blacklist at collection time, but all entries are
                    // checked again below.
                    if (Settings.Default.getPostersFromCache)
                    {
                        try
                        {
                            List<posterListObject> temp = nfo_tools.getPosterDisplayListFromCache();
                            foreach (posterListObject obj in temp)
                            {
                                if (!blackListedMovies.contains(obj))
                                {
                                    movieList.Add(obj);
                                }
                            }
                            temp.Clear();
                            temp = null;
                        }
                        catch(Exception exp)
                        {
                            LogWriter.WriteLine("Error getting posters list from cache: " + exp.Message);
                        }
                    }
                    // Duplicates across sources are removed with Distinct, which compares items
                    // using posterListObject's default equality.
                    movieList = movieList.Distinct().ToList();
                    // Weighting runs after Distinct, so its extra copies survive. Each cached,
                    // non-blacklisted item gets ceil(userRating) more entries: a rating of 6.2
                    // adds 7 copies for 8 in total, while 0 or a negative rating adds none. An
                    // item whose cache read throws keeps its single entry. After the shuffle, an
                    // item with more copies is more likely to be popped early.
                    if (Settings.Default.useWeightedList)
                    {
                        List<posterListObject> temp = new List<posterListObject>();
                        foreach (posterListObject item in movieList)
                        {
                            if (nfo_tools.isCached(item.posterid))
                            {
                                if (!blackListedMovies.contains(item))
                                {
                                    int weight = 0;
                                    try
                                    {
                                        weight = Convert.ToInt32(Math.Ceiling(nfo_tools.getPosterDisplayObjectFromCache(item.posterid, false).userRating));
                                        for (int i = 0; i < weight; i++)
                                        {
                                            temp.Add(item);
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        movieList.AddRange(temp);
                        temp.Clear();
                        temp = null;
                    }

                    List<posterListObject> posters = new List<posterListObject>();
                    DateTime dt1 = DateTime.Now;
                    // Final pass. Blacklisted items are dropped. Cached items must pass
                    // passesFilterCheck on their cached details. Uncached items are kept without a
                    // check because their details are not available yet; getMovieFromTMDB filters
                    // them when they are popped. An item that throws is dropped.
                    foreach (posterListObject item in movieList)
                    {
                        try
                        {
                            if (!blackListedMovies.contains(item))
                            {
                                if (nfo_tools.isCached(item.posterid))
                                {
                                    if (nfo_tools.passesFilterCheck(nfo_tools.getPosterDisplayObjectFromCache(item.posterid, false)))
                                    {
                                        posters.Add(item);
                                    }
                                }
                                else
                                {
                                    posters.Add(item);
                                }
                            }
                        }
                        catch { }
                    }
                    DateTime dt2 = DateTime.Now;
                    TimeSpan span1 = new TimeSpan(dt2.Ticks - dt1.Ticks);
                    Console.WriteLine("It took " + span1.TotalSeconds + " seconds to check the list for blacklist and filtercheck");
                    Console.WriteLine("original list contained " + movieList.Count + " items.");
                    Console.WriteLine("filtered list contains " + posters.Count + " items.");
                    for (int i = 0; i < posters.Count; i++)
                    {
                        try
                        {
                            if (movieList[i] == null)
                            {
                                posters.RemoveAt(i);
                                i--;
                            }
                        }
                        catch { }
                    }
                    // The shuffled list becomes a stack, so getMovieFromTMDB pops in shuffled
                    // order. newPosterListDownloaded goes true only after the new stack is in
                    // place.
                    nfo_tools.Shuffle(posters);
                    NotViewedPosters = new Stack<posterListObject>(posters);
                    newPosterListDownloaded = true;
                    try
                    {
                        foreach (displayGroup group in DisplayGroups)
                        {
                            foreach (IMoviePosterView view in group.views)
                            {
                                view.updateDownloadStatus(false);
                            }
                        }
                    }
                    catch { }

                    LogWriter.WriteLine("New Posters List Ready");
                }
                catch (Exception E)
                {
                    // On failure, tmdb is dropped so the next refresh creates a new client. A
                    // ThreadAbortException is rethrown automatically at the end of a catch block,
                    // so the final reset below would be skipped. refreshinprogress is therefore
                    // cleared here for that case; otherwise an aborted refresh would make every
                    // later call a no-op.
                    tmdb = null;
                    if (E is ThreadAbortException) refreshinprogress = false;
                }

                try
                {
                    Console.WriteLine("Starting LOH Garbage Collection");
                    DateTime dt1 = DateTime.Now;
                    // Requests a one-time compaction of the large object heap. The setting applies
                    // to the next blocking full collection, which GC.Collect forces, and then
                    // reverts to its default.
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();
                    DateTime dt2 = DateTime.Now;
                    TimeSpan span1 = new TimeSpan(dt2.Ticks - dt1.Ticks);
                    Console.WriteLine("Finished LOH Garbage Collection in: " + span1.ToString());
                }
                catch (Exception E)
                {
                    LogWriter.WriteLine("Error in LOH GargabeCollection");
                    // Same abort handling as the catch above.
                    if (E is ThreadAbortException) refreshinprogress = false;
                }
                // Normal exit clears the guard so the next startRefreshDisplayObjectThread can
                // rebuild.
                refreshinprogress = false;
            }
        }

        /// <summary>
        /// Stops playerTimeTimer; enableruntimer below starts it again.
        /// </summary>
        private void disableruntimer()
        {
            playerTimeTimer.Stop();
        }

        private void enableruntimer()
        {
            playerTimeTimer.Start();
        }

        private async void runTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Reloads the interval from upcomingPosterInterval seconds on each tick (20 becomes
            // 20000 ms) before showing the now-playing view, so a changed setting applies from the
            // following tick.
            runTimer.Interval = Settings.Default.upcomingPosterInterval * 1000;
            showNowPlaying();
        }

        /// <summary>
        /// Resolves an id to display details, trying the cache first. Uncached ids starting with
        /// "tt" in any case are fetched into the cache from TMDB and read back. All-digit ids are
        /// looked up as TV shows by number and returned with a poster built from the thumbnail,
        /// without being cached. Any other id returns an empty PosterDisplayObject. previewUrl ends
        /// up as the result's trailerURL.
        /// </summary>
        private PosterDisplayObject getPosterDisplayObjectByIMDB(string imdbid)
        {
            LogWriter.WriteLine("Getting posterDisplayObject by IMDB: " + imdbid);
            PosterDisplayObject movieDetails = new PosterDisplayObject();
            if (nfo_tools.isCached(imdbid))
            {
                LogWriter.WriteLine(imdbid + " is in the cache, loading from cache.");
                // previewUrl is cleared before the read, so a load that throws does not leave the
                // previous poster's trailer URL in place.
                previewUrl = null;
                movieDetails = nfo_tools.getPosterDisplayObjectFromCache(imdbid, true, statusMessages);
                previewUrl = movieDetails.trailerURL;
            }
            else
            {
                if (imdbid.ToLower().StartsWith("tt"))
                {
                    LogWriter.WriteLine(imdbid + " is NOT in the cache, loading from themoviedb.org.");
                    try
                    {
                        cachePosterFromTMDB(imdbid);
                        previewUrl = null;
                        movieDetails = nfo_tools.getPosterDisplayObjectFromCache(imdbid, true, statusMessages);
                        previewUrl = movieDetails.trailerURL;
                    }
                    catch (Exception e)
                    {
                        // On a fetch or read failure the error is logged, and the empty object
                        // created above is returned.
                        LogWriter.WriteLine("Error getting " + imdbid + " from themoviedb.org. " + e.Message);
                    }
                }
                else if (!imdbid.ToLower().StartsWith("gb") && imdbid.All(char.IsDigit))
                {
                    if (tmdb == null)
                    {
                        // This path creates the client without a language, unlike the refresh, and
                        // keeps it in tmdb for later calls. The language is instead passed to
                        // GetTVInfo.
                        tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey);
                    }
                    LogWriter.WriteLine(imdbid + " is NOT in the cache, loading from themoviedb.org.");
                    movieDetails = new PosterDisplayObject(tmdb.GetTVInfo(Convert.ToInt32(imdbid), Settings.Default.language));
                    movieDetails.poster = ImageGetter.getThumbnailFromTMDB(movieDetails.thumbnail, Settings.Default.language);
                }
                previewUrl = movieDetails.trailerURL;
            }
            LogWriter.WriteLine("Loaded PosterDisplayObject for " + movieDetails.imdbid + " - " + movieDetails.title);
            return movieDetails;
        }

        /// <summary>
        /// Picks the next poster to show, with loading indicators on every view around the work.
        /// Sources are tried in this order: the NotViewedPosters stack when newPosterListDownloaded
        /// is set and the stack has entries, then a random custom-list entry, then the cachedMovies
        /// stack. If none apply, an empty PosterDisplayObject is returned. The first path also
        /// starts background rebuilds when the stack runs low.
        /// </summary>
        private PosterDisplayObject getMovieFromTMDB()
        {
            try
            {
                foreach (displayGroup group in DisplayGroups)
                {
                    foreach (IMoviePosterView view in group.views)
                    {
                        view.updateLoadingStatus(true);
                    }
                }
            }
            catch { }
            previewUrl = null;
            PosterDisplayObject movieDetails = new PosterDisplayObject();
            if (newPosterListDownloaded && NotViewedPosters.Count > 0)
            {
                posterListObject po = NotViewedPosters.Pop();
                movieDetails = getPosterDisplayObjectByIMDB(po.posterid);
                // Entries whose details come back without a usable id (null or shorter than three
                // characters) are skipped by popping the next one. The loop stops when the stack
                // is empty or a refresh clears newPosterListDownloaded, and the last result is
                // kept as it is.
                while (((movieDetails.imdbid == null || movieDetails.imdbid.Length < 3)) && newPosterListDownloaded == true)
                {
                    if (NotViewedPosters.Count > 0)
                    {
                        LogWriter.WriteLine("Retrieved movie from list with incomplete data: ");
                        posterListObject po1 = NotViewedPosters.Pop();
                        movieDetails = getPosterDisplayObjectByIMDB(po1.posterid);
                        continue;
                    }
                    break;
                }
                // Items that fail the rating or genre filter are skipped, which catches uncached
                // entries the refresh could not filter. After each skip, a rebuild is started if
                // the stack has dropped to minMovieCount or fewer and the refresh thread has
                // stopped.
                while (!nfo_tools.passesFilterCheck(movieDetails) && (newPosterListDownloaded && NotViewedPosters.Count > 0))
                {
                    LogWriter.WriteLine("Retrieved movie with non allowed rating: " + movieDetails.mpaaRating + " or genre: " + movieDetails.genre);
                    posterListObject po1 = NotViewedPosters.Pop();
                    movieDetails = getPosterDisplayObjectByIMDB(po1.posterid);
                    if (NotViewedPosters.Count <= minMovieCount && createMovieListThread.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        startRefreshDisplayObjectThread();
                    }
                }
                // If the flag is still set, a rebuild starts when the stack is low. If it was
                // cleared, a refresh began while popping, and another is started only once the
                // refresh thread has stopped.
                if (newPosterListDownloaded)
                {
                    if (NotViewedPosters.Count <= minMovieCount && createMovieListThread.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        startRefreshDisplayObjectThread();
                    }
                }
                else
                {
                    if (createMovieListThread.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        startRefreshDisplayObjectThread();
                    }
                }
            }
            else if (Settings.Default.useCustomList)
            {
                List<posterListObject> objs = new List<posterListObject>();
                foreach (customList c in customs)
                {
                    objs.AddRange(c.getCustomList());
                }

                Random rnd3 = new Random();
                // Random.Next(n) returns 0 to n-1, so five entries give an index from 0 to 4. With
                // no entries it returns 0, but the count check skips the lookup and the empty
                // object is kept.
                int selection1 = rnd3.Next(objs.Count);
                if (objs.Count > 0)
                {
                    movieDetails = nfo_tools.getPosterDisplayObjectFromCache(objs.ElementAt(selection1).posterid, true, null);
                }
            }
            else if (Settings.Default.getPostersFromCache)
            {
                // Pops from the cache stack. When the stack is empty, a new one is built unless
                // cachedListDownloading shows one is already loading. Meanwhile a single poster is
                // taken directly from the cache, with the blacklisted poster ids passed to the
                // lookup.
                if (cachedMovies != null && cachedMovies.Count > 0)
                {
                    posterListObject po = cachedMovies.Pop();
                    movieDetails = getPosterDisplayObjectByIMDB(po.posterid);
                }
                else
                {
                    if (!cachedListDownloading)
                    {
                        startRefreshDisplayObjectFromCacheThread();
                    }
                    List<string> posters = new List<string>();
                    foreach (posterListObject item in blackListedMovies.getCustomList())
                    {
                        posters.Add(item.posterid);
                    }
                    movieDetails = nfo_tools.getPosterDisplayObjectFromCache(posters);
                }
                // This line is logged on the cache path whether the poster came from the stack or
                // from the direct lookup.
                LogWriter.WriteLine("themoviedb.org is unavailable or new poster not yet downloaded, loading random from cache.");
            }
            try
            {
                foreach (displayGroup group in DisplayGroups)
                {
                    foreach (IMoviePosterView view in group.views)
                    {
                        view.updateLoadingStatus(false);
                    }
                }
            }
            catch { }
            return movieDetails;
        }
    }
}
