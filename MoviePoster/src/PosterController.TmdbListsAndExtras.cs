/*
 * Builds TMDB movie lists and pushes posters, trivia, user images, showtimes and game art to the
 * views of every display group. getTMDBMoviesList pages through a named TMDB category, or reads a
 * numeric list id, and looks up each movie's details. Movies that are blacklisted or fail
 * fromValidCountry are dropped, and when asked, uncached movies are cached and their trailers
 * queued. The show methods first stop autoPlayTrailerThread and then walk DisplayGroups and each
 * group's views. They share the trivia list and the notViewedUserPosters and viewedUserPosters
 * stacks across calls, and the game methods fetch cover art from giantBomb data over HTTP.
 */
using MoviePosterCommon;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using WatTmdb.V3;

namespace MoviePoster
{
    //DATA PROVIDER FOR MOVIE POSTER UI
    public partial class PosterController
    {
        /// <summary>
        /// Returns one posterListObject per accepted movie. listName is either one of the four
        /// category names or a numeric TMDB list id. The result can be empty but is never null,
        /// since failures are caught and only shorten the list. Each movie costs a detail request
        /// after its page request, with a pause before each request, so a full page of 20 results
        /// takes at least 10.5 seconds.
        /// </summary>
        public List<posterListObject> getTMDBMoviesList(string listName, bool cache)
        {
            // The pause between TMDB requests. A movie whose lookup throws gets an extra 2000 ms
            // pause, set in each catch below.
            int waitTimeMillseconds = 500;
            LogWriter.WriteLine("getting tmbd movie list");
            List<posterListObject> posterList = new List<posterListObject>();
            // Stays 0 for the four named categories, so the list-id block after the switch is
            // skipped for them.
            int listid = 0;
            switch (listName)
            {
                case "Upcoming":
                    try
                    {
                        TmdbUpcoming upcoming;
                        TmdbUpcoming oupcoming = new TmdbUpcoming();
                        oupcoming = tmdb.GetUpcomingMovies(1);
                        // Page 1 is fetched once just to learn total_pages, then fetched again
                        // inside the loop. The loop reads pages 1 to total_pages, up to the page
                        // limit, so with total_pages 5 and a limit of 10 it reads pages 1 to 5.
                        for (int pages = 1; pages <= oupcoming.total_pages && pages <= Properties.Settings.Default.upcomingPageLimit; pages++)
                        {
                            Thread.Sleep(waitTimeMillseconds);
                            upcoming = tmdb.GetUpcomingMovies(pages);
                            for (int results = 0; results < upcoming.results.Count; results++)
                            {
                                try
                                {
                                    UpcomingResult um = upcoming.results[results];
                                    TmdbMovie tmdbMovie = new TmdbMovie();
                                    Thread.Sleep(waitTimeMillseconds);
                                    tmdbMovie = tmdb.GetMovieInfo(um.id, "");
                                    // Keeps a movie only when its IMDb id is not blacklisted and
                                    // fromValidCountry accepts it. Otherwise only its title is
                                    // written to the console.
                                    if (!blackListedMovies.contains(tmdbMovie.imdb_id) && fromValidCountry(tmdbMovie))
                                    {
                                        // The third argument tags where the entry came from; each
                                        // branch uses its own tag.
                                        posterList.Add(new posterListObject(tmdbMovie.imdb_id, tmdbMovie.title, "tmdb_upcoming", "", "", null));
                                        if (cache)
                                        {
                                            // Only movies not already cached are written. The
                                            // cache folder name is the IMDb id, a hyphen and the
                                            // title made safe for file names. The trailer is
                                            // queued only after cacheMovie has run.
                                            if (!PosterUtilities.nfo_tools.isCached(tmdbMovie.imdb_id))
                                            {
                                                PosterDisplayObject showThis = new PosterDisplayObject(tmdbMovie);
                                                string cacheDestintion = System.IO.Path.Combine(locations.movieCacheLocation, (showThis.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(showThis.title)));
                                                PosterUtilities.nfo_tools.cacheMovie(statusMessages, showThis, cacheDestintion, Properties.Settings.Default.language);
                                                addToTrailerDownloads(showThis);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("tmdb movie will be skipped: " + tmdbMovie.title);
                                    }
                                }
                                catch
                                {
                                    // A failure on one movie leaves it out of the list; after a 2
                                    // second pause the next result is tried.
                                    Thread.Sleep(2000);
                                }
                            }
                        }
                        // The count covers only this category, because posterList starts empty and
                        // only one case runs per call.
                        LogWriter.WriteLine("Upcoming movie count: " + posterList.Count);
                    }
                    catch (Exception)
                    {
                    }
                    // An exception outside the per-movie try, such as a failed page request, ends
                    // this category silently and keeps the movies gathered so far.
                    break;
                // Same paging pattern as Upcoming, with nowPlayingPageLimit as the cap and an
                // empty second argument on each page request.
                case "NowPlaying":
                    try
                    {
                        TmdbNowPlaying nowplaying;
                        TmdbNowPlaying onowplaying = new TmdbNowPlaying();
                        onowplaying = tmdb.GetNowPlayingMovies(1, "");
                        for (int pages = 1; pages <= onowplaying.total_pages && pages <= Properties.Settings.Default.nowPlayingPageLimit; pages++)
                        {
                            Thread.Sleep(waitTimeMillseconds);
                            nowplaying = tmdb.GetNowPlayingMovies(pages, "");
                            for (int results = 0; results < nowplaying.results.Count; results++)
                            {
                                try
                                {
                                    NowPlaying um = nowplaying.results[results];
                                    TmdbMovie tmdbMovie = new TmdbMovie();
                                    Thread.Sleep(waitTimeMillseconds);
                                    tmdbMovie = tmdb.GetMovieInfo(um.id, "");
                                    if (!blackListedMovies.contains(tmdbMovie.imdb_id) && fromValidCountry(tmdbMovie))
                                    {
                                        posterList.Add(new posterListObject(tmdbMovie.imdb_id, tmdbMovie.title, "tmdb_nowplaying", "", "", null));
                                        if (cache)
                                        {
                                            if (!PosterUtilities.nfo_tools.isCached(tmdbMovie.imdb_id))
                                            {
                                                PosterDisplayObject showThis = new PosterDisplayObject(tmdbMovie);
                                                string cacheDestintion = System.IO.Path.Combine(locations.movieCacheLocation, (showThis.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(showThis.title)));
                                                PosterUtilities.nfo_tools.cacheMovie(statusMessages, showThis, cacheDestintion, Properties.Settings.Default.language);
                                                addToTrailerDownloads(showThis);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("tmdb movie will be skipped: " + tmdbMovie.title);
                                    }
                                }
                                catch
                                {
                                    Thread.Sleep(2000);
                                }
                            }
                        }
                        LogWriter.WriteLine("Now Playing movie count: " + posterList.Count);
                    }
                    catch (Exception ex)
                    {
                        // Unlike Upcoming and TopRated, a failure that ends the category here is
                        // logged with its message.
                        LogWriter.WriteLine("Error getting NowPlaying movies " + ex.Message);
                    }
                    break;
                // Same paging pattern, capped by topRatedPageLimit. An outer failure is swallowed
                // without a log line.
                case "TopRated":
                    try
                    {
                        TmdbTopRated toprated;
                        TmdbTopRated otoprated = new TmdbTopRated();
                        otoprated = tmdb.GetTopRatedMovies(1);
                        for (int pages = 1; pages <= otoprated.total_pages && pages <= Properties.Settings.Default.topRatedPageLimit; pages++)
                        {
                            Thread.Sleep(waitTimeMillseconds);
                            toprated = tmdb.GetTopRatedMovies(pages);
                            for (int results = 0; results < toprated.results.Count; results++)
                            {
                                try
                                {
                                    TopRated um = toprated.results[results];
                                    TmdbMovie tmdbMovie = new TmdbMovie();
                                    Thread.Sleep(waitTimeMillseconds);
                                    tmdbMovie = tmdb.GetMovieInfo(um.id, "");
                                    if (!blackListedMovies.contains(tmdbMovie.imdb_id) && fromValidCountry(tmdbMovie))
                                    {
                                        posterList.Add(new posterListObject(tmdbMovie.imdb_id, tmdbMovie.title, "tmdb_toprated", "", "", null));
                                        if (cache)
                                        {
                                            if (!PosterUtilities.nfo_tools.isCached(tmdbMovie.imdb_id))
                                            {
                                                PosterDisplayObject showThis = new PosterDisplayObject(tmdbMovie);
                                                string cacheDestintion = System.IO.Path.Combine(locations.movieCacheLocation, (showThis.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(showThis.title)));
                                                PosterUtilities.nfo_tools.cacheMovie(statusMessages, showThis, cacheDestintion, Properties.Settings.Default.language);
                                                addToTrailerDownloads(showThis);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("tmdb movie will be skipped: " + tmdbMovie.title);
                                    }
                                }
                                catch
                                {
                                    Thread.Sleep(2000);
                                }
                            }
                        }
                        LogWriter.WriteLine("Top Rated movie count: " + posterList.Count);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                // Same paging pattern, capped by popularPageLimit. Here the pause comes before the
                // result is read, which gives the same number of pauses per movie. An outer
                // failure is logged.
                case "Popular":
                    try
                    {
                        TmdbPopular popular;
                        TmdbPopular opopular = new TmdbPopular();
                        opopular = tmdb.GetPopularMovies(1);
                        for (int page = 1; page <= opopular.total_pages && page <= Properties.Settings.Default.popularPageLimit; page++)
                        {
                            Thread.Sleep(waitTimeMillseconds);
                            popular = tmdb.GetPopularMovies(page);
                            for (int results = 0; results < popular.results.Count; results++)
                            {
                                try
                                {
                                    Thread.Sleep(waitTimeMillseconds);
                                    PopularMovie um = popular.results[results];
                                    TmdbMovie tmdbMovie = new TmdbMovie();
                                    tmdbMovie = tmdb.GetMovieInfo(um.id, "");
                                    if (!blackListedMovies.contains(tmdbMovie.imdb_id) && fromValidCountry(tmdbMovie))
                                    {
                                        posterList.Add(new posterListObject(tmdbMovie.imdb_id, tmdbMovie.title, "tmdb_popular", "", "", null));
                                        if (cache)
                                        {
                                            if (!PosterUtilities.nfo_tools.isCached(tmdbMovie.imdb_id))
                                            {
                                                PosterDisplayObject showThis = new PosterDisplayObject(tmdbMovie);
                                                string cacheDestintion = System.IO.Path.Combine(locations.movieCacheLocation, (showThis.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(showThis.title)));
                                                PosterUtilities.nfo_tools.cacheMovie(statusMessages, showThis, cacheDestintion, Properties.Settings.Default.language);
                                                addToTrailerDownloads(showThis);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("tmdb movie will be skipped: " + tmdbMovie.title);
                                    }
                                }
                                catch
                                {
                                    Thread.Sleep(2000);
                                }
                            }
                        }
                        LogWriter.WriteLine("Popular movie count: " + posterList.Count);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("error getting popular movies: " + ex.Message);
                    }
                    break;
                default:
                    {
                        // Any other name is treated as a TMDB list id. "12345" gives listid 12345.
                        // A non-numeric name such as "Favorites" makes Convert throw, and the
                        // swallowed error leaves 0. Zero or a negative number also skips the list
                        // fetch, and the method returns an empty list.
                        listid = 0;
                        try
                        {
                            listid = Convert.ToInt32(listName);
                        }
                        catch
                        { }
                        break;
                    }
            }//end movie list switch
            if (listid > 0)
            {
                try
                {
                    // The list is requested with the original string, not the parsed number. It is
                    // read in one response with no paging, so every item it returns is processed.
                    TmdbListItem tmdblist = tmdb.GetList(listName);
                    string description = tmdblist.description;
                    Console.WriteLine(" getting list: " + description);
                    TmdbPopular popular = new TmdbPopular();
                    for (int results = 0; results < tmdblist.items.Count; results++)
                    {
                        try
                        {
                            Thread.Sleep(waitTimeMillseconds);
                            ListMovie um = tmdblist.items[results];
                            TmdbMovie tmdbMovie = new TmdbMovie();
                            tmdbMovie = tmdb.GetMovieInfo(um.id, "");
                            if (!blackListedMovies.contains(tmdbMovie.imdb_id) && fromValidCountry(tmdbMovie))
                            {
                                // Entries from a list are tagged with its id, for example
                                // "tmdb_list_12345".
                                posterList.Add(new posterListObject(tmdbMovie.imdb_id, tmdbMovie.title, "tmdb_list_" + listName, "", "", null));
                                if (cache)
                                {
                                    if (!PosterUtilities.nfo_tools.isCached(tmdbMovie.imdb_id))
                                    {
                                        PosterDisplayObject showThis = new PosterDisplayObject(tmdbMovie);
                                        string cacheDestintion = System.IO.Path.Combine(locations.movieCacheLocation, (showThis.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(showThis.title)));
                                        PosterUtilities.nfo_tools.cacheMovie(statusMessages, showThis, cacheDestintion, Properties.Settings.Default.language);
                                        addToTrailerDownloads(showThis);
                                    }
                                }
                            }
                            else
                            {
                                Console.WriteLine("tmdb movie will be skipped: " + tmdbMovie.title);
                            }
                        }
                        catch
                        {
                            Thread.Sleep(2000);
                        }
                    }
                    // The count reported is every accepted movie from this list, since the named
                    // categories added none.
                    LogWriter.WriteLine("Listid " + listid + " movie count: " + posterList.Count);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("error getting movies from listid " + listid + ": " + ex.Message);
                }
            }
            LogWriter.WriteLine("retrieved tmdb movie list: ");
            return posterList;
        }

        /// <summary>
        /// Shows a random trivia slide on the matching display groups; an empty displaygroupname
        /// matches every group. Primary views get the trivia card. Auxiliary views each get a
        /// cached poster of a movie related to the trivia, or their home screen when none is found.
        /// Info views are left as they are.
        /// </summary>
        void showTrivia(string displaygroupname)
        {
            try
            {
                // Any running trailer autoplay is stopped first. Any exception from Abort,
                // including one from a thread that is not set, is swallowed.
                autoPlayTrailerThread.Abort();
            }
            catch
            { }
            // The trivia list is rebuilt when missing or empty, so getRandom always has a fresh
            // list to draw from in those cases.
            if (trivia == null || trivia.Count == 0)
            {
                trivia = new TriviaList();
            }
            try
            {
                Trivia tr = trivia.getRandom();
                List<string> relatedMovies = tr.getRelatedMovies();
                PosterDisplayObject triviaObject = tr.getTriviaObject();
                // Both header fields are set to the trivia header, so either one read by a view
                // shows the trivia state.
                triviaObject.userHeader = PosterDisplayHeader.userPosterTrivia;
                triviaObject.header = PosterDisplayHeader.userPosterTrivia;
                foreach (displayGroup d in DisplayGroups)
                {
                    if (d.name == displaygroupname || displaygroupname == "")
                    {
                        foreach (IMoviePosterView v in d.views)
                        {
                            displayConfig config = v.getCurrentDisplayConfig();
                            switch (config.function)
                            {
                                case displayFunction.primary:
                                    v.InvokeDisplayUpdate(triviaObject, "UpdateUI TriviaObject");
                                    break;
                                case displayFunction.auxilary:
                                    // relatedMovies is shared by every auxiliary view in this
                                    // call. A pick is removed only while more candidates remain
                                    // than the group has views, which cuts repeats between views.
                                    // With 5 related movies and 2 views, the first pick drops the
                                    // list to 4. An uncached pick makes the loop draw again,
                                    // removing draws that are uncached or that leave more
                                    // candidates than views. The loop stops at a cached pick or an
                                    // empty list.
                                    int index = 0;
                                    if (relatedMovies.Count > 0)
                                    {
                                        index = new Random().Next(relatedMovies.Count);
                                        string imdb = relatedMovies.ElementAt(index);
                                        if (relatedMovies.Count > d.views.Count)
                                        {
                                            relatedMovies.RemoveAt(index);
                                        }
                                        while (!PosterUtilities.nfo_tools.isCached(imdb) && relatedMovies.Count > 0)
                                        {
                                            index = new Random().Next(relatedMovies.Count);
                                            imdb = relatedMovies.ElementAt(index);
                                            if (relatedMovies.Count > d.views.Count || !PosterUtilities.nfo_tools.isCached(imdb))
                                            {
                                                relatedMovies.RemoveAt(index);
                                            }
                                            var count = relatedMovies.Count;
                                        }
                                        // After the loop, imdb can still be uncached when the list
                                        // ran out. That view then falls back to its home screen
                                        // instead of a related poster.
                                        if (PosterUtilities.nfo_tools.isCached(imdb))
                                        {
                                            MoviePosterCommon.PosterDisplayObject nfoDisplay = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(imdb, true);
                                            preparePosterForDisplay(nfoDisplay);
                                            nfoDisplay.header = PosterDisplayHeader.userPoster;
                                            v.updateTimeDelegate(0, "", "", false);
                                            // A cached entry that comes back with a blank imdbid
                                            // leaves this view untouched; there is no home-screen
                                            // fallback in that case.
                                            if (!String.IsNullOrWhiteSpace(nfoDisplay.imdbid)) //make sure the object is getting passed back
                                            {
                                                v.InvokeDisplayUpdate(nfoDisplay, "UpdateUI cache imdbid");
                                                LogWriter.WriteLine("Showing similar poster '" + nfoDisplay.title + "' for trivia slide on displaygroup: " + d.name);
                                            }
                                        }
                                        else
                                        {
                                            // The config is read again only to get the display id
                                            // that showHomeScreen needs.
                                            config = v.getCurrentDisplayConfig();
                                            showHomeScreen(config.displayid);
                                        }
                                    }
                                    else
                                    {
                                        config = v.getCurrentDisplayConfig();
                                        showHomeScreen(config.displayid);
                                    }
                                    break;

                                case displayFunction.info:
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Shows one given image file on every view of every group. Metadata comes from a sidecar
        /// nfo when one exists; otherwise a blank PosterDisplayObject is used. The file is pushed
        /// onto viewedUserPosters before loading, so it is recorded even if loading then fails.
        /// </summary>
        void showUserPoster(string location)
        {
            try
            {
                autoPlayTrailerThread.Abort();
            }
            catch { }
            try
            {
                PosterDisplayObject nfoDisplay = new PosterDisplayObject();
                string file = location;
                nfoDisplay.tagline = "";
                viewedUserPosters.Push(file);
                System.IO.FileInfo f = new System.IO.FileInfo(file);
                string folderNfo = System.IO.Path.Combine(f.DirectoryName, "folder.nfo");
                // The nfo named after the image wins over folder.nfo, so "C:\art\poster.jpg" looks
                // for "C:\art\poster.nfo" first. A failed import leaves the blank object in place.
                string namedNfo = f.FullName.Substring(0, f.FullName.Length - f.Extension.Length) + ".nfo";
                if (File.Exists(namedNfo))
                {
                    try
                    {
                        nfoDisplay = PosterUtilities.nfo_tools.ImportPosterDisplayObject(namedNfo, false);
                    }
                    catch { }
                }
                else if (File.Exists(folderNfo))
                {
                    try
                    {
                        nfoDisplay = PosterUtilities.nfo_tools.ImportPosterDisplayObject(folderNfo, false);
                    }
                    catch { }
                }

                // If the image cannot be loaded, control jumps to the outer catch and no view is
                // updated.
                System.Drawing.Image img = System.Drawing.Image.FromFile(file);
                try
                {
                    // The poster and fanart are scaled from the same source image to two sizes.
                    // Freeze makes each WPF bitmap read-only so the views can use it from other
                    // threads. A failure on either one leaves that image unset and the other
                    // unaffected.
                    nfoDisplay.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(img, posterWidth, posterHeight, null));
                    nfoDisplay.poster.Freeze();
                }
                catch
                { }
                try
                {
                    nfoDisplay.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(img, fanartWidth, fanartHeight, null));
                    nfoDisplay.fanartImage.Freeze();
                }
                catch
                { }
                // The source image is disposed only after both scalings, because both read from
                // it.
                img.Dispose();
                nfoDisplay.thumbnail = location;
                // Turns the absolute path into a relative one. The custom cache folder is replaced
                // by "custom" and backslashes become slashes, so "<customCache>\a\b.jpg" becomes
                // "custom/a/b.jpg".
                nfoDisplay.thumbnail = nfoDisplay.thumbnail.Replace(locations.customCacheLocation, "custom").Replace(@"\", "/");
                if (nfoDisplay.fanartPathList == null)
                {
                    nfoDisplay.fanartPathList = new List<string>();
                }
                if (nfoDisplay.posterPathList == null)
                {
                    nfoDisplay.posterPathList = new List<string>();
                }
                // The same relative path serves as a fanart entry, a poster entry and the
                // background. It is appended after any paths that came from the nfo.
                nfoDisplay.fanartPathList.Add(nfoDisplay.thumbnail);
                nfoDisplay.posterPathList.Add(nfoDisplay.thumbnail);
                nfoDisplay.background = nfoDisplay.thumbnail;
                // The nfo's own header is kept unless it is the trivia or not-rated header; those
                // two fall back to the plain user-poster header.
                if (nfoDisplay.userHeader != PosterDisplayHeader.userPosterTrivia && nfoDisplay.userHeader != PosterDisplayHeader.notRated)
                {
                    nfoDisplay.header = nfoDisplay.userHeader;
                }
                else
                {
                    nfoDisplay.header = PosterDisplayHeader.userPoster;
                }
                // The trailer counts as a file trailer only when a path is returned and that file
                // exists; otherwise the trailer is left blank.
                nfoDisplay.trailerURL = PosterUtilities.nfo_tools.getLocalCustomTailer(file);
                if (nfoDisplay.trailerURL != null && File.Exists(nfoDisplay.trailerURL))
                {
                    nfoDisplay.trailerType = PosterDisplayTrailerType.file;
                }
                else
                {
                    nfoDisplay.trailerType = PosterDisplayTrailerType.blank;
                }
                nfoDisplay.motionPosterPath = PosterUtilities.nfo_tools.getLocalCustomMotionPoster(file);
                nfoDisplay.ShowMotionPoster = Properties.Settings.Default.UseMotionPosters;
                if (!string.IsNullOrWhiteSpace(nfoDisplay.thumbnail))
                {
                    foreach (displayGroup d in DisplayGroups)
                    {
                        foreach (IMoviePosterView v in d.views)
                        {
                            v.InvokeDisplayUpdate(nfoDisplay, "UpdateUI User Poster");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Showing User Poster: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the next user poster from a shuffled round on every view of every group. Each call
        /// pops one file. When the stack is missing or empty it is refilled from all user posters
        /// in a new random order, so each poster in a round is shown once before any repeat. With
        /// no user posters at all, Pop throws and only a log line results.
        /// </summary>
        void showUserPoster()
        {
            try
            {
                autoPlayTrailerThread.Abort();
            }
            catch { }

            if (notViewedUserPosters == null || notViewedUserPosters.Count == 0)
            {
                string customLocation = Properties.Settings.Default.CustomFolderLocation;
                List<string> items = PosterUtilities.nfo_tools.getAllUserPosters();
                PosterUtilities.nfo_tools.Shuffle(items);
                notViewedUserPosters = new Stack<string>(items);
            }
            try
            {
                PosterDisplayObject nfoDisplay = new PosterDisplayObject();
                // Pop runs before any loading, so a file that then fails to load is still used up
                // for this round and still recorded in viewedUserPosters.
                string file = notViewedUserPosters.Pop();
                viewedUserPosters.Push(file);
                System.IO.FileInfo f = new System.IO.FileInfo(file);
                string folderNfo = System.IO.Path.Combine(f.DirectoryName, "folder.nfo");
                // Same sidecar rule as the path overload: an nfo named after the image wins over
                // folder.nfo in its folder.
                string namedNfo = f.FullName.Substring(0, f.FullName.Length - f.Extension.Length) + ".nfo";
                if (File.Exists(namedNfo))
                {
                    try
                    {
                        nfoDisplay = PosterUtilities.nfo_tools.ImportPosterDisplayObject(namedNfo, false);
                    }
                    catch { }
                }
                else if (File.Exists(folderNfo))
                {
                    try
                    {
                        nfoDisplay = PosterUtilities.nfo_tools.ImportPosterDisplayObject(folderNfo, false);
                    }
                    catch { }
                }
                // Here the thumbnail is set before the image is decoded. Only fanartPathList gets
                // the relative path; posterPathList is not touched.
                nfoDisplay.thumbnail = file;
                nfoDisplay.thumbnail = nfoDisplay.thumbnail.Replace(locations.customCacheLocation, "custom").Replace(@"\", "/");
                System.Drawing.Image img = System.Drawing.Image.FromFile(file);
                try
                {
                    nfoDisplay.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(img, posterWidth, posterHeight, null));
                    nfoDisplay.poster.Freeze();
                }
                catch
                { }
                try
                {
                    nfoDisplay.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(img, fanartWidth, fanartHeight, null));
                    nfoDisplay.fanartImage.Freeze();
                }
                catch
                { }
                img.Dispose();
                if (nfoDisplay.fanartPathList == null)
                {
                    nfoDisplay.fanartPathList = new List<string>();
                }
                nfoDisplay.fanartPathList.Add(nfoDisplay.thumbnail);
                nfoDisplay.background = nfoDisplay.thumbnail;
                if (nfoDisplay.userHeader != PosterDisplayHeader.userPosterTrivia && nfoDisplay.userHeader != PosterDisplayHeader.notRated)
                {
                    nfoDisplay.header = nfoDisplay.userHeader;
                }
                else
                {
                    nfoDisplay.header = PosterDisplayHeader.userPoster;
                }
                nfoDisplay.trailerURL = PosterUtilities.nfo_tools.getLocalCustomTailer(file);
                if (nfoDisplay.trailerURL != null && File.Exists(nfoDisplay.trailerURL))
                {
                    nfoDisplay.trailerType = PosterDisplayTrailerType.file;
                }
                else
                {
                    nfoDisplay.trailerType = PosterDisplayTrailerType.blank;
                }
                nfoDisplay.motionPosterPath = PosterUtilities.nfo_tools.getLocalCustomMotionPoster(file);
                nfoDisplay.ShowMotionPoster = Properties.Settings.Default.UseMotionPosters;
                // There is no blank-thumbnail check here; every view in every group gets the
                // update.
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.InvokeDisplayUpdate(nfoDisplay, "UpdateUI User Poster");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error Showing Custom Image: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up the cached showtime art for the movie and language and sets its text. The same
        /// object is then handed to every view in every group. There is no try here, so an
        /// exception from the lookup or from a view reaches the caller.
        /// </summary>
        public void addShowtime(string imdbid, string showtimetext, string lang)
        {
            ShowtimeBox.ShowTimeObject sto = PosterUtilities.nfo_tools.getShowTimeArtFromCache(imdbid, lang);
            sto.ShowtimeText = showtimetext;
            foreach (displayGroup d in DisplayGroups)
            {
                foreach (IMoviePosterView v in d.views)
                {
                    v.addShowtime(sto);
                }
            }
        }

        /// <summary>
        /// Shows a game poster on every view in every group. previewUrl and posterStatus are
        /// recorded from the incoming object before any cache lookup. When the id is cached, the
        /// missing trailer and an empty tagline are filled from the cached copy. Default
        /// resolution, audio and aspect flags from settings are applied before the views are
        /// updated.
        /// </summary>
        public void updateGameDisplay(PosterDisplayObject display)
        {
            try
            {
                LogWriter.WriteLine("Showing Game Poster for: " + display.title);
                previewUrl = display.trailerURL;
                posterStatus = display.header;
                if (PosterUtilities.nfo_tools.isCached(display.imdbid))
                {
                    PosterDisplayObject cachedDisplayObject = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(display.imdbid, true);
                    // File.Exists is false for null, for web URLs and for absent files, so in each
                    // of those cases the cached trailer replaces the given one.
                    if (!File.Exists(display.trailerURL))
                    {
                        display.trailerURL = cachedDisplayObject.trailerURL;
                    }
                    // A null tagline throws here. The catch below then logs it, and no view is
                    // updated.
                    if (display.tagline.Length <= 0)
                    {
                        display.tagline = cachedDisplayObject.tagline;
                    }
                }
                bool useTurnDisplayOn = Properties.Settings.Default.TurnDisplayOnForNowPlaying;
                display.applyDefaultFlags(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.defaultAudioFlag, Properties.Settings.Default.defaultAspectFlag);
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.InvokeDisplayUpdate(display, "UpdateUI Game");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error updateing game display - " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches a game by id, builds its display object and downloads its cover. A plus sign in
        /// the cover URL is sent as "%20". The image is decoded, scaled to poster size and frozen.
        /// On failure the object is returned as far as it was built, which may be without a poster
        /// or still the default object.
        /// </summary>
        public static PosterDisplayObject getPosterDisplayObjectByGameID(int gameID)
        {
            PosterDisplayObject poster = new PosterDisplayObject();
            var game = xbox360MediaInterface.giantBomb.getGamesDBByID(gameID);
            try
            {
                poster = new PosterDisplayObject(game, false);
                byte[] img = new WebClient().DownloadData(game.coverURL.Replace("+", "%20"));
                Bitmap bmp = new Bitmap(32, 32);
                bmp = new Bitmap(new System.IO.MemoryStream(img));
                poster.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(bmp, posterWidth, posterHeight));
                poster.poster.Freeze();
            }
            catch
            {
                LogWriter.WriteLine("Error getting game art for " + game.title);
            }
            return poster;
        }

        /// <summary>
        /// Searches games by name and platform and builds a poster for the chosen one. With several
        /// results, the last one whose title matches the name, ignoring case, is used. If none
        /// matches, the empty gameData is kept. A single result is used whatever its title. For a
        /// search for "Foo" that returns "Foo" and "Foo 2", "Foo" is chosen.
        /// </summary>
        public static PosterDisplayObject getPosterDisplayObjectByGame(string gameName, string platform, DateTime? releasedate)
        {
            PosterDisplayObject poster = new PosterDisplayObject();
            xbox360MediaInterface.gameData game = new xbox360MediaInterface.gameData();
            var games = xbox360MediaInterface.giantBomb.getGamesDBByCriteria(gameName, platform);
            if (games.Count > 1)
            {
                foreach (var g in games)
                {
                    if (g.title.ToLower() == gameName.ToLower())
                    {
                        game = g;
                    }
                }
            }
            else if (games.Count == 1)
            {
                game = games.ElementAt(0);
            }
            try
            {
                // The fields are filled by hand instead of with the game constructor. The aspect
                // ratio is fixed at "1.85", the trailer is marked as cloud-hosted, and imdbid
                // carries the game database id as text.
                poster.title = game.title;
                poster.studio = game.developer;
                poster.tagline = game.title;
                poster.type = PosterDisplayMediaType.game;
                poster.header = PosterDisplayHeader.userPoster;
                poster.trailerURL = game.trailer;
                poster.trailerType = PosterDisplayTrailerType.cloud;
                poster.ShowMotionPoster = false;
                poster.resolution = game.resolution;
                poster.mpaaRating = game.esrb;
                poster.aspectRatio = "1.85";
                poster.filename = game.title;
                poster.released = game.releaseDate;
                poster.imdbid = game.thegamedbid.ToString();
                // A failure in the download or decode, or in any earlier step, is logged with the
                // search name. The object is still returned, with whatever fields were set before
                // the failure.
                byte[] img = new WebClient().DownloadData(game.coverURL.Replace("+", "%20"));
                Bitmap bmp = new Bitmap(32, 32);
                bmp = new Bitmap(new System.IO.MemoryStream(img));
                poster.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(bmp, posterWidth, posterHeight));
                poster.poster.Freeze();
            }
            catch
            {
                LogWriter.WriteLine("Error getting game art for " + gameName);
            }
            return poster;
        }
    }
}
