/*
 * Handles the controller's user commands and its startup. Setters persist single Settings.Default
 * flags. Playback start and stop are forwarded to each active media-player plugin. Pause, volume,
 * mute, showtimes and status text are pushed to every IMoviePosterView in every displayGroup.
 * License state is resolved from the registry or a license file and shown on the views, and the
 * expected folder and file layout is created. start() builds the queues, lists, timers and worker
 * threads in a set order and is guarded by isrunning. Background work runs on threads that are
 * aborted, with errors ignored, before they are recreated.
 */
namespace MoviePoster {
    using MoviePoster.Properties;
    using MoviePosterCommon;
    using PosterUtilities;
    using Registration;
    using ShowtimeBox;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using WatTmdb.V3;
    using Timer = System.Timers.Timer;
    using static PosterUtilities.nfo_tools;
    using Path = System.IO.Path;

    public partial class PosterController {
        #region variables and stuff

        /// <summary>
        /// Each of these setters writes one flag and saves at once, so the choice survives a
        /// restart; none of them pushes the new value to the views, which only see it when they
        /// next read the setting.
        /// </summary>
        public void setDownloadTrailers(bool on) {
            Settings.Default.DownloadTrailersToCache = on;
            Settings.Default.Save();
        }

        public void setDimForNowPlaying(bool on) {
            Settings.Default.dimForNowPlaying = on;
            Settings.Default.Save();
        }

        public void setTrailerIconVisible(bool on) {
            Settings.Default.ShowTrailerIcon = on;
            Settings.Default.Save();
        }

        public void setShowMotionPoster(bool on) {
            Settings.Default.UseMotionPosters = on;
            Settings.Default.Save();
        }
        public void setShowConnectionStatus(bool on) {
            Settings.Default.ShowConnectionStatus = on;
            Settings.Default.Save();
        }

        public void setCycleHaders(bool on) {
            Settings.Default.CycleBanner = on;
            Settings.Default.Save();
        }

        public void setTmdbPopular(bool on) {
            Settings.Default.tmdbPopular = on;
            Settings.Default.Save();
        }
        public void setTmdbNowPlaying(bool on) {
            Settings.Default.tmdbNowPlaying = on;
            Settings.Default.Save();
        }
        public void setTmdbUpcoming(bool on) {
            Settings.Default.tmdbUpcoming = on;
            Settings.Default.Save();
        }
        public void setTmdbTopRated(bool on) {
            Settings.Default.tmdbTopRated = on;
            Settings.Default.Save();
        }

        public void setShowCustomPosters(bool on) {
            Settings.Default.UseCustomFolder = on;
            Settings.Default.Save();
        }

        public void setTrivia(bool on) {
            Settings.Default.ShowTriviaSlides = on;
            Settings.Default.Save();
        }

        public void setTriviaSub(bool on) {
            Settings.Default.useTriviaSubfolders = on;
            Settings.Default.Save();
        }


        /// <summary>
        /// Sends "start" to every active plugin with a two-item payload, the IMDB id and the
        /// minimum duration as text, for example { "tt0111161", "5400" }. A new array is built for
        /// each plugin, so one plugin changing it cannot affect the next.
        /// </summary>
        public void startNowPlaying(string imdbid, int minDuration) {
            Console.WriteLine("Start Dummy now playing session..... ");
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in activePlugins) {
                string[] data = { imdbid, minDuration.ToString() };
                plugin.executeCommand("start", data);
            }
        }

        /// <summary>
        /// Unlike the other overload, this one derives the duration from the poster's runtime. The
        /// id is expected to resolve to a poster object, because its runtime is read inside the
        /// loop for every plugin.
        /// </summary>
        public void startNowPlaying(string imdbid) {

            PosterDisplayObject mspdObj = this.getPosterDisplayObjectByIMDB(imdbid);
            Console.WriteLine("Start Dummy now playing session..... ");
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in activePlugins) {
                string[] data = { imdbid, "0" };
                // Runtime is read as whole minutes and turned into seconds: a runtime of 120
                // becomes 7200.
                string runtimestring = mspdObj.runtime.ToString();

                int runtimeint = 0;
                try {
                    // Convert.ToInt32 throws on non-numeric or too-large text; the empty catch
                    // leaves runtimeint at 0, which sends the code to the fallback below.
                    runtimeint = Convert.ToInt32(runtimestring) * 60;
                }
                catch {

                }
                data[0] = imdbid;
                // A zero or unreadable runtime falls back to 7200, the same value a runtime of 120
                // would produce, so plugins always receive a non-zero duration.
                if (runtimeint == 0) {
                    data[1] = "7200";
                }
                else {
                    data[1] = runtimeint.ToString();
                }

                plugin.executeCommand("start", data);
            }
        }

        /// <summary>
        /// "stop" carries an empty argument array rather than null, so plugins can read its length
        /// safely.
        /// </summary>
        public void stopNowPlaying() {
            Console.WriteLine("Stop Dummy now playing session..... ");
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in activePlugins) {
                string[] data = new string[0];
                plugin.executeCommand("stop", data);
            }
        }

        /// <summary>
        /// Each view plays the trailer for whatever poster it is showing now; nothing here chooses
        /// the movie.
        /// </summary>
        public void showTrailers() {
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.showTrailerForCurrent();
                }
            }
        }

        /// <summary>
        /// Aborts the trailer autoplay thread, loads showtime instances, keeps only their
        /// showtimeData, then shows them on every view whose current config enables showtimes.
        /// </summary>
        public void displayShowtimes() {

            try {
                // Abort throws if the thread was never created or started; the empty catch lets
                // showtimes appear anyway.
                autoPlayTrailerThread.Abort();
            }
            catch { }

            showTimeinstanceList = nfo_tools.getShowtimeInstances();

            showTimeObjectList = new List<ShowTimeObject>();
            foreach (showtimeinstance sti in showTimeinstanceList) {
                showTimeObjectList.Add(sti.showtimeData);
            }
            // The instance list is cleared once its data has been copied, so only
            // showTimeObjectList holds the showtimes afterwards.
            showTimeinstanceList.Clear();

            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    // The try is per view, so a view that fails is logged and the remaining views
                    // still get their showtimes.
                    try {
                        if (display.getCurrentDisplayConfig().showshowtimes == true) {
                            display.showTheaterInfo();
                            display.displayShowTimes(showTimeObjectList);
                        }
                    }
                    catch (Exception ex) {
                        LogWriter.WriteLine("error displaying showtimes: " + ex.Message);
                    }

                }
            }

        }

        /// <summary>
        /// Steps run in order: hide and dispose ni, stop the controller, shut down the WPF
        /// application. Any exception skips the remaining steps, but Environment.Exit(1) runs
        /// regardless and ends the process with exit code 1.
        /// </summary>
        public void quit() {
            try {
                ni.Visible = false;
                ni.Dispose();
                stop();
                System.Windows.Application.Current.Shutdown();
            }
            catch {
            }
            System.Environment.Exit(1);
        }

        public void minimize() {
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.minimize();
                }
            }
        }

        /// <summary>
        /// All three Abort calls share one try, so if the first throws (for example because that
        /// thread is null), the others are skipped. The OS shutdown command still runs: /s powers
        /// off after /t 5, a five-second delay.
        /// </summary>
        public void shutdown() {
            try {
                downloadThread.Abort();
                cacheOnlinePostersPostersThread.Abort();
                createMovieCacheThread.Abort();
            } catch { }
            System.Diagnostics.Process.Start("shutdown", "/s /t 5");
        }

        /// <summary>
        /// Same as shutdown except for /r, which restarts Windows after five seconds instead of
        /// powering off.
        /// </summary>
        public void reboot() {
            try {
                downloadThread.Abort();
                cacheOnlinePostersPostersThread.Abort();
                createMovieCacheThread.Abort();
            } catch { }
            System.Diagnostics.Process.Start("shutdown", "/r /t 5");
        }

        /// <summary>
        /// Views are muted first, then the choice is saved so the next run starts with the same
        /// mute state.
        /// </summary>
        public void setMute(bool on) {
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.setMute(on);
                }
            }
            Settings.Default.MuteOn = on;
            Settings.Default.Save();
        }

        /// <summary>
        /// Volume moves in steps of 5 and is clamped to 100: 97 becomes 102, then 100. Every view
        /// is updated even when the volume was already at 100.
        /// </summary>
        public void increaseVolume() {
            if (volume < 100) {
                volume = volume + 5;
                if (volume > 100) {
                    volume = 100;
                }
            }

            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.setVolume(volume);
                }
            }
        }

        /// <summary>
        /// Mirror of increaseVolume with a floor of 0: 3 becomes -2, then 0.
        /// </summary>
        public void decreaseVolume() {
            if (volume > 0) {
                volume = volume - 5;
                if (volume < 0) {
                    volume = 0;
                }
            }
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.setVolume(volume);
                }
            }
        }

        /// <summary>
        /// Any earlier caching run is aborted first, so at most one thread started here runs the
        /// parameterless cacheOnlinePosters at a time.
        /// </summary>
        public void startCacheOnlinePostersThread() {
            try {
                cacheOnlinePostersPostersThread.Abort();
            }
            catch { }

            cacheOnlinePostersPostersThread = new Thread(cacheOnlinePosters);
            cacheOnlinePostersPostersThread.Start();
        }

        /// <summary>
        /// Sets every view's download indicator on, pulls from each enabled online source (TMDB
        /// and/or CouchPotato), then turns the indicator off. The true argument is passed straight
        /// to the source-specific getters.
        /// </summary>
        void cacheOnlinePosters() {

            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.updateDownloadStatus(true);
                }
            }

            if (Settings.Default.getPostersFromTMDB) {
                getNewPostersListFromTMDB(true);
            }
            if (Settings.Default.getPostersFromCouchPotato) {
                getNewPostersListFromCouchPotato(true);
            }
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.updateDownloadStatus(false);
                }
            }
        }

        /// <summary>
        /// Caches only entries that have an IMDB id longer than five characters and are not already
        /// cached. "tt0111161" (9 characters) passes; "12345" is skipped. Each cached entry is also
        /// queued for a trailer download.
        /// </summary>
        void cacheOnlinePosters(List<PosterDisplayObject> downloadList) {
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.updateDownloadStatus(true);

                }
            }
            foreach (PosterDisplayObject download in downloadList) {
                if (download.imdbid != null) {
                    if (nfo_tools.isCached(download.imdbid) != true) {
                        if (download.imdbid.Length > 5) {
                            // The folder name is the id, a hyphen, and the title made
                            // filesystem-safe by MakeValidFileName, placed under
                            // movieCacheLocation.
                            string newfolder = Path.Combine(locations.movieCacheLocation, download.imdbid + "-" + nfo_tools.MakeValidFileName(download.title));
                            nfo_tools.cacheMovie(statusMessages, download, newfolder, Settings.Default.language);
                            addToTrailerDownloads(download);
                        }
                    }
                }
            }
            foreach (displayGroup group in DisplayGroups) {
                foreach (IMoviePosterView display in group.views) {
                    display.updateDownloadStatus(false);
                }
            }
        }

        /// <summary>
        /// Decides from the stored paused flag; pause and unpause change that flag without calling
        /// Save.
        /// </summary>
        public void TogglePause() {
            if (Settings.Default.paused) {
                unpause();
            }
            else {
                pause();
            }
        }

        public void AutoPlayTrailers(bool value) {
            Settings.Default.AutoPlayTrailers = value;
            Settings.Default.Save();
        }

        /// <summary>
        /// Unlike pause, this toggle is saved immediately.
        /// </summary>
        public void ToggleAutoplayTrailers() {
            if (Settings.Default.AutoPlayTrailers) {
                Settings.Default.AutoPlayTrailers = false;
            }
            else {
                Settings.Default.AutoPlayTrailers = true;
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// runTimer.Stop comes first inside the try: if runTimer is still null (before start), the
        /// exception is swallowed and the paused flag is left unchanged. Each view receives
        /// unPausePosters here and pausePosters in unpause; the two methods must be changed
        /// together.
        /// </summary>
        public void pause() {
            try {
                runTimer.Stop();
                Settings.Default.paused = true;
                foreach (displayGroup group in DisplayGroups) {
                    foreach (IMoviePosterView display in group.views) {
                        display.unPausePosters();
                    }
                }

                LogWriter.WriteLine("Pause On");
            }
            catch { }

        }

        /// <summary>
        /// Clears the flag before restarting runTimer. On failure the flag is already false, but
        /// the views are not updated.
        /// </summary>
        public void unpause() {
            try {
                Settings.Default.paused = false;
                runTimer.Start();
                foreach (displayGroup group in DisplayGroups) {
                    foreach (IMoviePosterView display in group.views) {
                        display.pausePosters();
                    }
                }

                LogWriter.WriteLine("Pause Off");
            }
            catch { }
        }

        /// <summary>
        /// Temporary pause: it stops the same timer and notifies views the same way, but it sets
        /// tempPause instead of Settings.Default.paused. A temporary pause therefore does not
        /// change what TogglePause reads.
        /// </summary>
        public void tPause() {
            try {
                runTimer.Stop();
                tempPause = true;
                foreach (displayGroup group in DisplayGroups) {
                    foreach (IMoviePosterView display in group.views) {
                        display.unPausePosters();
                    }
                }

                LogWriter.WriteLine("temp Pause On");
            }
            catch { }

        }

        /// <summary>
        /// Reverses tPause by clearing only tempPause; the stored paused flag is not touched.
        /// </summary>
        public void tUnpause() {
            try {
                tempPause = false;
                runTimer.Start();
                foreach (displayGroup group in DisplayGroups) {
                    foreach (IMoviePosterView display in group.views) {
                        display.pausePosters();
                    }
                }

                LogWriter.WriteLine("temp Pause Off");
            }
            catch { }
        }

        /// <summary>
        /// With no displayid, every view is reset; with an id, only the view whose config has that
        /// displayid. A reset view shows theater info, and updateTimeDelegate(0, "", "", false)
        /// clears its playback time.
        /// </summary>
        void showHomeScreen(int? displayid = null) {
            // start() calls this before runTimer is created, so the null check is needed there.
            // Otherwise the timer goes back to the 3000 ms interval that start uses.
            if (runTimer != null) {
                runTimer.Interval = 3000;
            }
            posterStatus = PosterDisplayHeader.MoviePosterDisplay;

            try {
                foreach (displayGroup group in DisplayGroups) {
                    for (int i = 0; i < group.views.Count; i++) {
                        try {
                            IMoviePosterView display = group.views[i];
                            if (!displayid.HasValue || displayid.Value == (display.getCurrentDisplayConfig().displayid)) {
                                display.showTheaterInfo();
                                display.updateTimeDelegate(0, "", "", false);

                            }
                        }
                        catch { }
                    }

                }
            }
            catch {
            }

            // The event fires even if every view failed, because all per-view errors are
            // swallowed.
            OnShowTheaterInfo(new EventArgs());
        }

        /// <summary>
        /// When playback stops, the time-update thread is aborted, the home screen is restored and
        /// poster rotation resumes through runTimer. Any failure is logged with the player context.
        /// </summary>
        void xbmcNetworking_xbmcPlaybackStopped(object sender, EventArgs e) {
            try {

                try {
                    updateTimeThread.Abort();
                }
                catch { }

                showHomeScreen();

                runTimer.Start();
            }
            catch (Exception exp) {
                LogWriter.WriteLine("Unable to update display from theater info - Player.OnStop" + exp.Message);
            }
        }

        /// <summary>
        /// Passes the running assembly's product version to
        /// ProductLicenseManager.isUpdateAvailable. Any error is printed and treated as "no
        /// update".
        /// </summary>
        public bool isUpdateAvailable() {
            bool returnvalue = false;
            try {
                returnvalue = ProductLicenseManager.isUpdateAvailable(FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion);

            }
            catch (Exception ex) {
                Console.WriteLine("ERROR CHECKING FOR UPDATES: " + ex.Message);
            }

            return returnvalue;
        }

        /// <summary>
        /// Asks ProductLicenseManager first and falls back to ProductUpdateManager only if that
        /// throws. If the fallback also throws, the exception reaches the caller.
        /// </summary>
        public UpdateInfo getUpdateInfo() {
            UpdateInfo output = new UpdateInfo();
            try {
                output = ProductLicenseManager.getUpdateDetails();
            }
            catch {
                output = ProductUpdateManager.getUpdateDetails();
            }


            return output;
        }

        /// <summary>
        /// start() runs this on its own thread when CheckForUpdates is set. Errors while showing
        /// the message on views are ignored; errors in checking or fetching are logged.
        /// </summary>
        void checkForUpdates() {
            try {
                if (isUpdateAvailable()) {
                    UpdateInfo info = getUpdateInfo();

                    try {
                        foreach (displayGroup group in DisplayGroups) {
                            foreach (IMoviePosterView display in group.views) {
                                display.showUpdateMessage(info);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex) {
                LogWriter.WriteLine("Error checking for updates: " + ex.Message);
            }
        }

        /// <summary>
        /// start() runs this on its own thread. It resolves the license through isRegistered, sets
        /// each view's registration banner from the status, then either shows the registration UI
        /// or sends a check-in.
        /// </summary>
        void registrationCheckIn() {
            try {
                license = isRegistered();
                foreach (displayGroup group in DisplayGroups) {
                    foreach (IMoviePosterView display in group.views) {
                        // Trial shows " Trial Version" with a leading space, Valid clears the
                        // banner, Expired has its own text, and Blacklisted, Corrupt and signature
                        // failure all read "Not Registered". Any other status leaves the banner as
                        // it was.
                        switch (license.Status) {
                            case LicenseStatus.Trial:
                                display.updateRegistrationStatus(" Trial Version");
                                break;
                            case LicenseStatus.Valid:
                                display.updateRegistrationStatus("");
                                break;
                            case LicenseStatus.Expired:
                                display.updateRegistrationStatus("Registration Has Expired");
                                break;
                            case LicenseStatus.Blacklisted:
                                display.updateRegistrationStatus("Not Registered");
                                break;
                            case LicenseStatus.Corrupt:
                                display.updateRegistrationStatus("Not Registered");
                                break;
                            case LicenseStatus.Signature_Verification_Failed:
                                display.updateRegistrationStatus("Not Registered");
                                break;
                        }

                    }
                }

                // Trial is already covered by != Valid, so the registration screen appears for
                // every status other than Valid.
                if (license == null || license.Status != LicenseStatus.Valid || license.Status == LicenseStatus.Trial) {
                    showRegistration();
                }
                else {
                    try {
                        foreach (displayGroup group in DisplayGroups) {
                            foreach (IMoviePosterView display in group.views) {
                                display.updateRegistrationStatus("");
                            }
                        }
                    }
                    catch { }
                    try {

                        string assemblyVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;

                        //Send Checkin request
                        ProductLicenseManager pManager = new ProductLicenseManager(Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml"));
                        // The check-in sends the registration code, machine hash, registrant name
                        // and email, the current local time and the product version. Any failure
                        // is swallowed, so registration state on screen does not depend on it.
                        pManager.CheckIn(license.LicenseInfo.RegistrationCode, license.LicenseInfo.machineHash, license.LicenseInfo.RegisteredToFirstName, license.LicenseInfo.RegisteredToLastName, license.LicenseInfo.RegisteredToEmail, DateTime.Now, assemblyVersion);
                    }
                    catch {

                    }
                }

            }
            catch (Exception ex) {
                LogWriter.WriteLine("Error checking registration: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the license from a file, retrying up to 20 times while the status is
        /// Signature_Verification_Failed. Each retry rebuilds the manager from the embedded public
        /// key and reloads after 100 ms, with a 500 ms sleep per attempt; the worst case is about
        /// 20 × 0.6 s = 12 s.
        /// </summary>
        void oldregistrationCheckIn() {
            try {

                //Create and license manager
                string xmlPublicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");

                ProductLicenseManager pManager = new ProductLicenseManager(xmlPublicKey);

                //Check file path: myproductname.lic in program start directory

                string pathToActiveDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                ProductLicense pLicense = pManager.LoadLicenseFromFile("MoviePoster.lic");


                // The retry loop runs only when the license file exists in the assembly's
                // directory. A status other than signature failure ends the loop on the first
                // pass.
                if (File.Exists(Path.Combine(pathToActiveDir, "MoviePoster.lic"))) {
                    int licattempts = 0;
                    int licattemptsmax = 20;
                    bool lichassucceded = false;
                    while (licattempts < licattemptsmax && !lichassucceded) {
                        licattempts++;
                        try {
                            if (pLicense.Status == LicenseStatus.Signature_Verification_Failed) {
                                lichassucceded = false;
                                LogWriter.WriteLine("Licence file is found, but not loaded. Retrying count:  " + licattempts);
                                LogWriter.WriteLine("reloading publicXMLkey");
                                xmlPublicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
                                LogWriter.WriteLine("publicXMLkey: " + xmlPublicKey);
                                LogWriter.WriteLine("reloading plm");
                                pManager = new ProductLicenseManager(xmlPublicKey);
                                LogWriter.WriteLine("reloading license");
                                System.Threading.Thread.Sleep(100);
                                pLicense = pManager.LoadLicenseFromFile("MoviePoster.lic");
                                if (pLicense != null) {
                                    try {
                                        LogWriter.WriteLine("license has been loaded.");
                                        LogWriter.WriteLine("Registration :  " + pLicense.LicenseInfo.RegistrationCode + " " + pLicense.Status);
                                    }
                                    catch { }
                                }
                                else {
                                    LogWriter.WriteLine("license load failed, license is null.");
                                }
                            }
                            else {
                                lichassucceded = true;
                            }
                        }
                        catch (Exception expo) {
                            // If an attempt throws, the license is reloaded by name through
                            // LoadLicense, and the loop continues until the limit or a usable
                            // status.
                            pLicense = pManager.LoadLicense("MoviePoster");
                            LogWriter.WriteLine("Error loading registration : " + expo.Message);
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                }
                // If no license object was obtained, this line throws; the outer catch logs the
                // error and nothing is shown on the views.
                LogWriter.WriteLine("Registration :  " + pLicense.LicenseInfo.RegistrationCode + " " + pLicense.Status + " " + pLicense.StatusReason);

                foreach (displayGroup group in DisplayGroups) {
                    foreach (IMoviePosterView display in group.views) {
                        switch (pLicense.Status) {
                            case LicenseStatus.Trial:
                                // This version shows the remaining trial days, such as "12 Trial
                                // Days Remaining."
                                display.updateRegistrationStatus(pLicense.TrialDaysLeft + " Trial Days Remaining.");
                                break;
                            case LicenseStatus.Valid:
                                display.updateRegistrationStatus("");
                                break;
                            case LicenseStatus.Expired:
                                display.updateRegistrationStatus("Registration Has Expired");
                                break;
                            case LicenseStatus.Blacklisted:
                                display.updateRegistrationStatus("Not Registered");
                                break;
                            case LicenseStatus.Corrupt:
                                display.updateRegistrationStatus("Not Registered");
                                break;
                        }

                    }
                }

                // As in registrationCheckIn, every status but Valid leads to the registration
                // screen; otherwise the banner is cleared and a check-in is sent, which here is
                // not wrapped in its own try.
                if (pLicense.Status != LicenseStatus.Valid || pLicense.Status == LicenseStatus.Trial) {
                    pManager = null;
                    showRegistration();
                }
                else {
                    try {
                        foreach (displayGroup group in DisplayGroups) {
                            foreach (IMoviePosterView display in group.views) {
                                display.updateRegistrationStatus("");
                            }
                        }
                    }
                    catch { }

                    string assemblyVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;

                    //Send Checkin request
                    pManager.CheckIn(pLicense.LicenseInfo.RegistrationCode, pLicense.LicenseInfo.machineHash, pLicense.LicenseInfo.RegisteredToFirstName, pLicense.LicenseInfo.RegisteredToLastName, pLicense.LicenseInfo.RegisteredToEmail, DateTime.Now, assemblyVersion);
                }

            }
            catch (Exception ex) {
                LogWriter.WriteLine("Error checking registration: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates an empty file only when none exists. Dispose releases the handle File.Create
        /// returns, so the file can be opened again at once. Errors are logged, not thrown.
        /// </summary>
        void createFile(string path) {
            try {
                if (!File.Exists(path)) {
                    File.Create(path).Dispose();
                }
            }
            catch (Exception ex) {
                LogWriter.WriteLine("Unable to create file: " + path + " : " + ex.Message);
            }

        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders. Failures are logged
        /// and do not stop later steps.
        /// </summary>
        void createFolder(string path) {
            try {
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }

            }
            catch (Exception ex) {
                LogWriter.WriteLine("Unable to create folder: " + path + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Lays out the system folder: the root, an empty blacklist.txt, the XML config files
        /// seeded from default strings in Settings through setDefaultFileContent, and an empty
        /// lists/Showtimes.txt.
        /// </summary>
        void createMyDocsSystem(string rootLocation) {
            string myDocs = rootLocation;
            // Path.Combine with one argument returns that path unchanged.
            createFolder(Path.Combine(myDocs));
            createFile(Path.Combine(myDocs, "blacklist.txt"));
            setDefaultFileContent(Path.Combine(myDocs, "displaygroupconfig.xml"), Settings.Default.defaultDisplayGroupConfig);
            setDefaultFileContent(Path.Combine(myDocs, "displayconfig.xml"), Settings.Default.defaultDisplayConfig);
            setDefaultFileContent(Path.Combine(myDocs, "Showtimes.xml"), Settings.Default.defaultShowtimes);
            setDefaultFileContent(Path.Combine(myDocs, "downloadQueue.xml"), Settings.Default.defaultDownloadQueue);
            setDefaultFileContent(Path.Combine(myDocs, "irCodes.xml"), Settings.Default.defaultIrCodes);


            createFolder(Path.Combine(myDocs, "lists"));
            createFile(Path.Combine(myDocs, "lists", "Showtimes.txt"));
        }

        void createMyDocsThemes(string rootLocation) {
            string myDocs = rootLocation;
            createFolder(myDocs);
        }

        /// <summary>
        /// Creates the cache root and one subfolder for each content kind. Existing folders are
        /// left as they are.
        /// </summary>
        void createMyDocsCache(string rootLocation) {
            string myDocs = rootLocation;

            createFolder(myDocs);
            createFolder(Path.Combine(myDocs, "Custom"));
            createFolder(Path.Combine(myDocs, "Games"));
            createFolder(Path.Combine(myDocs, "Movies"));
            createFolder(Path.Combine(myDocs, "TV"));
            createFolder(Path.Combine(myDocs, "Trivia"));
            createFolder(Path.Combine(myDocs, "Special"));
        }

        /// <summary>
        /// Resolution order: registry first, then the .lic file in systemLocation, else a
        /// placeholder license with status Signature_Verification_Failed and reason "Not Found". A
        /// registry license counts only if its signature verified.
        /// </summary>
        ProductLicense isRegistered() {
            //Get the public key we launch with from embeded resource
            string xmlPublicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");

            //Create license manager
            ProductLicenseManager pManager = null;

            string myCompanyRegistrySubKeyName = "BrabeVo";
            string myProductRegistrySubKeyName = "MoviePoster";

            ProductLicense pLicense = null;

            pManager = new ProductLicenseManager(xmlPublicKey);

            string pathToActiveDir = locations.systemLocation;

            // Software is opened writable; the product's Registration subkey is only probed here
            // to decide whether a registry load is worth trying.
            Microsoft.Win32.RegistryKey CurrentUserSoftware = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            // The registry path is the two subkey names joined with Registration, under
            // HKCU\Software.
            string registrypath = myCompanyRegistrySubKeyName + "\\" + myProductRegistrySubKeyName + "\\Registration";
            Microsoft.Win32.RegistryKey lookIfKey = CurrentUserSoftware.OpenSubKey(registrypath);

            bool registrychecker = false;
            if (lookIfKey != null) {
                try {
                    // If this load throws, the error is logged, pLicense stays null and the file
                    // path is tried next.
                    pLicense = pManager.LoadLicenseFromRegistry(myCompanyRegistrySubKeyName, myProductRegistrySubKeyName);
                    if (pLicense.Status != LicenseStatus.Signature_Verification_Failed) {
                        registrychecker = true;
                    }
                }
                catch (Exception ex) {
                    LogWriter.WriteLine("Error loading license status from Registry: " + ex.Message);
                }
            }
            if (!registrychecker) {
                if (File.Exists(Path.Combine(pathToActiveDir, "MoviePoster.lic"))) {
                    int licattempts = 0;
                    int licattemptsmax = 10;
                    // Up to 10 attempts, 500 ms apart, for about 5 s at most. Valid, Trial,
                    // Expired and Blacklisted are accepted and saved to the registry, so the next
                    // run takes the registry path. After 10 failures the last loaded license, such
                    // as a Corrupt one, is returned.
                    while (licattempts < licattemptsmax && !registrychecker) {
                        licattempts++;
                        pLicense = pManager.LoadLicenseFromFile(Path.Combine(pathToActiveDir, "MoviePoster.lic"));
                        if (pLicense.Status == LicenseStatus.Valid || pLicense.Status == LicenseStatus.Trial || pLicense.Status == LicenseStatus.Expired || pLicense.Status == LicenseStatus.Blacklisted) {

                            registrychecker = true;
                            pManager.SaveLicenseToRegistry(myCompanyRegistrySubKeyName, myProductRegistrySubKeyName, pLicense);

                        }
                        else {
                            registrychecker = false;
                        }
                        // The sleep also follows a successful attempt, adding half a second before
                        // return.
                        System.Threading.Thread.Sleep(500);
                    }
                }
                else {
                    pLicense = new ProductLicense(LicenseStatus.Signature_Verification_Failed, "Not Found");
                }
            }

            return pLicense;
        }

        #endregion

        /// <summary>
        /// Runs its setup only once while isrunning is false; a second call just logs. The order
        /// matters: settings migration, background checks, cache conversion, data structures, home
        /// screen, then timers and threads, and finally isrunning.
        /// </summary>
        public void start() {
            if (isrunning != true) {
                processIR = true;
                // Settings.Upgrade copies user settings from the previous version. Clearing and
                // saving UpgradeRequired makes this migration run once per new version.
                if (Settings.Default.UpgradeRequired) {
                    Settings.Default.Upgrade();
                    Settings.Default.UpgradeRequired = false;
                    Settings.Default.Save();
                }

                Thread registrationThread = new Thread(registrationCheckIn);
                // Apartment state must be set before Start; it cannot be changed once the thread
                // is running.
                registrationThread.SetApartmentState(ApartmentState.STA);
                registrationThread.Start();



                if (Settings.Default.CheckForUpdates) {
                    Thread updateThread = new Thread(checkForUpdates);
                    updateThread.Start();
                }


                // Loose .nfo files at the top level of the cache trigger convertCache. GetFiles
                // throws if movieCacheLocation does not exist, so that folder must be present
                // before start.
                if (Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.TopDirectoryOnly).Length > 0) {
                    convertCache();
                }
                if (Settings.Default.ShowTriviaSlides) {
                    trivia = new TriviaList();
                }
                downloadQueue = new Queue<PosterDisplayObject>();

                foreach (PosterDisplayObject pdo in TrailerDownloader.getSavedDownloadQueue(locations.downloadQueueLocation)) {
                    try {
                        // Saved queue entries have their image fields cleared before re-queueing,
                        // so restored entries hold no image data.
                        pdo.fanartImage = null;
                        pdo.poster = null;
                        downloadQueue.Enqueue(pdo);
                    }
                    catch { }
                }

                tmdb = new Tmdb(APIKeys.tmdbkey, Settings.Default.language);
#pragma warning disable CS0618 // Type or member is obsolete
                blackListedMovies = new customList(locations.blacklistLocation);
#pragma warning restore CS0618 // Type or member is obsolete



                cachedMovies = new Stack<posterListObject>();



                // 20 is only an initial capacity; Stack<T> grows past it.
                ViewedPosters = new Stack<posterListObject>(20);
                viewedUserPosters = new Stack<String>(20);

                NotViewedPosters = new Stack<posterListObject>();

                customs = new List<customList>();
                if (Settings.Default.useCustomList) {
                    foreach (String item in Settings.Default.activeCustomLists) {
                        // Each active custom list name maps to "<name>.txt" under listLocation;
                        // the lists are read only when useCustomList is set.
                        string filepath = Path.Combine(locations.listLocation, item + ".txt");
#pragma warning disable CS0618 // Type or member is obsolete
                        customs.Add(new customList(filepath));
#pragma warning restore CS0618 // Type or member is obsolete
                    }
                }

                // Called before runTimer exists; showHomeScreen skips the interval change in that
                // case.
                showHomeScreen();

                currentPlayerProgress = new playerProgress();

                runTimer = new Timer();

                // Player time is polled every 2 s and poster rotation ticks every 3 s. Both timers
                // repeat and are started later in this method.
                playerTimeTimer = new Timer();
                playerTimeTimer.AutoReset = true;
                playerTimeTimer.Interval = 2000;

                runTimer.AutoReset = true;
                runTimer.Interval = 3000;

                runTimer.Elapsed += runTimer_Elapsed;
                playerTimeTimer.Elapsed += playerTimeTimer_Elapsed;


                // usbrefresh, clocktimer and webserverwatchdog are configured here but not
                // constructed. The clock (5 s) and watchdog (10 s) start immediately; usbrefresh
                // (5 s) starts with the other timers below.
                usbrefresh.AutoReset = true;
                usbrefresh.Interval = 5000;
                usbrefresh.Elapsed += usbrefresh_Elapsed;

                clocktimer.AutoReset = true;
                clocktimer.Interval = 5000;
                clocktimer.Elapsed += clocktimer_Elapsed;
                clocktimer.Start();

                webserverwatchdog.AutoReset = true;
                webserverwatchdog.Interval = 10000;
                webserverwatchdog.Elapsed += webserverwatchdog_Elapsed;
                webserverwatchdog.Start();


                // The download queue is worked on its own thread; shutdown and reboot abort this
                // thread.
                ThreadStart DownloadQueueThreadStart = processDownloadQueue;
                downloadThread = new Thread(DownloadQueueThreadStart);
                downloadThread.Start();

                runTimer.Start();
                playerTimeTimer.Start();
                usbrefresh.Start();
                startRefreshDisplayObjectThread();



                // Set only after every timer and thread has started, so an exception earlier in
                // start leaves isrunning false.
                isrunning = true;

                if (Settings.Default.ShowSettingsOnStartup) {
                    showSettings();
                }

                try {
                    // When enabled, the downloader and ffmpeg updaters run on separate threads in
                    // parallel; a failure to start them is ignored.
                    if (Settings.Default.AutoUpdateYTDL) {
                        Thread ytdlUpdaterThread = new Thread(updateYTDL);
                        ytdlUpdaterThread.Start();
                        Thread ffmpegUpdaterThread = new Thread(updateFFMPEG);
                        ffmpegUpdaterThread.Start();
                    }
                }
                catch (Exception) {
                }
            }


            LogWriter.WriteLine("controller is running.");
        }

        /// <summary>
        /// Uses an index loop with a try per view, so one failing view does not stop the message
        /// reaching the others.
        /// </summary>
        void showStatusMessageOnAll(string message) {
            try {
                foreach (displayGroup group in DisplayGroups) {
                    for (int i = 0; i < group.views.Count; i++) {
                        try {
                            group.views[i].showStatusMessage(message);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// With active true, stores the schedule and applies its theme to every view when
        /// overridetheme is set. Its sources are only logged. With active false, clears the
        /// schedule and reapplies the theme from Settings.
        /// </summary>
        void setContent(scheduleConfig content, bool active) {
            try {
                useSchedule = active;
                if (active) {
                    LogWriter.WriteLine("SetContent by ScheduleName: " + content.schedulename);
                    scheduledContent = content;
                    Console.WriteLine("new content set");

                    if (content.overridetheme) {
                        Console.WriteLine("Over riding theme");
                        foreach (displayGroup group in DisplayGroups) {
                            foreach (IMoviePosterView view in group.views) {
                                try {
                                    view.setThemeName(content.themepath);

                                }
                                catch (Exception ex) {
                                    LogWriter.WriteLine("Error setting display theme: " + ex.Message);
                                }
                            }
                        }
                    }

                    if (content.overridesources) {
                        foreach (scheduleSource src in content.sources) {
                            LogWriter.WriteLine("SetContent by ScheduleSource: " + src.sourcetype + " : " + src.sourceName);
                        }
                    }
                }
                else {
                    scheduledContent = new scheduleConfig();
                    // A fresh scheduleConfig with scheduleid -1 stands for "no schedule active".
                    scheduledContent.scheduleid = -1;
                    useSchedule = false;
                    Console.WriteLine("revert to standard schedule");
                    // Theme errors during the revert are ignored per view, while errors during an
                    // override are logged.
                    foreach (displayGroup group in DisplayGroups) {
                        foreach (IMoviePosterView view in group.views) {
                            try {
                                view.setThemeName(Settings.Default.Theme);
                            }
                            catch { }
                        }
                    }
                }


            }
            catch (Exception ex) {
                LogWriter.WriteLine("Error setting ScheduledContent: " + ex.Message);
            }
        }
    }
}
