/*
 * Manages a local cache of titles for a poster display. Each title lives in a folder named
 * "<id>-<title>" under the movie cache location, holding a "<id>.nfo" XML file, a poster, fanart
 * and extra art. Titles are fetched from themoviedb, fanart.tv or giantbomb and stored by
 * cacheMovie, which writes the .nfo with writeNFO and then adds fields through the cache* and
 * updateNFO helpers. ImportPosterDisplayObject reads the file back for listing, sorting,
 * filtering, random picks and purging. Other methods build web thumbnails and logo listings, and
 * read or write the display, group, IR, schedule and showtime XML files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using WatTmdb.V3;
using MoviePosterCommon;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PosterUtilities
{
    /// <summary>
    /// The class has no fields, so every method works from disk, application settings and the
    /// MoviePoster.locations paths on each call, and nothing is kept in memory between calls.
    /// Because the class is static and non-generic, it can hold the extension methods
    /// GetNextFilename, GetNextDirName and Shuffle. Nothing here locks a cache folder. A sequence
    /// such as locating a folder and then reading its .nfo therefore assumes the folder does not
    /// change in between.
    /// </summary>
    public static class nfo_tools
    {
        /// <summary>
        /// A null or empty path is reported as valid here, so callers also check File.Exists.
        /// </summary>
        public static bool FilePathHasInvalidChars(string path)
        {
            // Only path characters are checked, not file-name characters such as '?'.
            return (!string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) >= 0);
        }

        /// <summary>
        /// Stores a new user rating for one cached title by editing its .nfo in place, keeping
        /// every other element. The folder is the first match for "&lt;imdb&gt;-*". A copy made by
        /// copyPoster is named "&lt;id&gt;_1-...", so the plain id does not reach it, and a copy
        /// must be rated under its own id. There is no catch here. A malformed .nfo makes
        /// XmlDocument.Load throw to the caller, and a file whose root is not &lt;movie&gt; throws
        /// inside updateNfoField.
        /// </summary>
        public static void setRating(string imdb, double rating)
        {
            string nfoFile = "";
            string movieFolder = "";
            // When no folder matches, movieFolder stays empty and the file is looked for relative
            // to the working directory.
            List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdb + "-*").ToList();
            if (movielocation.Count > 0)
            {
                movieFolder = movielocation[0];
            }
            MoviePoster.PosterController.LogWriter.WriteLine("retrieving .nfo: " + Path.Combine(movieFolder, imdb + ".nfo"));
            PosterDisplayObject movie = new PosterDisplayObject();
            if (File.Exists(Path.Combine(movieFolder, imdb + ".nfo")))
            {
                nfoFile = Path.Combine(movieFolder, imdb + ".nfo");
            }

            // For an uncached title, nfoFile is still "". The invalid-character check accepts
            // that, and File.Exists("") returns false, so nothing is written and no error is
            // raised. The rating is silently dropped when the title is not in the cache.
            if (!FilePathHasInvalidChars(nfoFile) && File.Exists(nfoFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(nfoFile);
                XmlNode MovieNode = doc.SelectSingleNode("movie");

                // The one <userRating> is set in place, as updateNFO sets it.
                updateNfoField(doc, MovieNode, "userRating", rating.ToString());
                // Saving rewrites the whole file and so updates its last write time.
                // getMoviesToPurge orders titles by that time, so rating a title also makes it
                // count as recently written when the cache is purged.
                doc.Save(nfoFile);
            }
        }

        /// <summary>
        /// Matching is by posterid only, so the same title from different sources is listed once.
        /// </summary>
        public static bool containsSimilar(List<posterListObject> list, posterListObject l)
        {
            // Returns true as soon as any entry has the same posterid as l. The string comparison
            // is ordinal and case-sensitive, so "TT0078748" and "tt0078748" count as different
            // titles, while two null ids compare equal. Each call scans the whole list, so
            // building a list of n entries with this check costs up to n×(n-1)/2 comparisons,
            // which is 190 for 20 titles.
            bool retval = false;
            foreach (posterListObject o in list)
            {
                if (o.posterid == l.posterid)
                {
                    retval = true;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns up to numtoget titles related to imdbid, gathered in three stages: the rest of
        /// its themoviedb collection, then recommendations, then similar movies. The later stages
        /// run only while the list is still short. Each candidate costs one GetMovieInfo request
        /// followed by a 100 ms pause, so filling 20 slots takes at least 2 seconds plus network
        /// time. Duplicates by posterid and the source title itself are skipped. When gethumbs is
        /// false, cached titles get an empty thumbnail.
        /// </summary>
        public static List<MoviePosterCommon.posterListObject> getSimilarMovieIds(string imdbid, string lang, int numtoget, bool gethumbs = false)
        {
            List<MoviePosterCommon.posterListObject> similarIds = new List<MoviePosterCommon.posterListObject>();
            // We can now use the WatTmdb library
            WatTmdb.V3.Tmdb tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);

            // For all queries except "Get image configuration" and "Get the primary person profile image" we need to include the base url for the images
            // So we setup the full image path here once at the begining of our script, instead of in each query.
            string fullImagePath = "";
            try
            {
                string config_base_path = tmdb.GetConfiguration().images.base_url;
                // The size segment goes between the base URL and the poster path. For a
                // poster_path of "/abc.jpg" the URL becomes the base URL followed by
                // "w185/abc.jpg".
                string poster_size = "w185"; //w92, w154, w185, w342, w500, w780, or original;
                // If the configuration call fails, fullImagePath stays empty and uncached
                // thumbnails become bare poster paths.
                fullImagePath = config_base_path + poster_size;
            }
            catch
            {
            }

            try
            {
                // A null or empty id skips every lookup and returns the empty list. By then only
                // the configuration request above has been made.
                if (imdbid != null && imdbid.Length > 0)
                {
                    // A "_suffix" marks a second copy of a title (see GetNextDirName). The suffix
                    // is removed so the lookup uses the real id.
                    string movieid = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;

                    //basic movie lookup
                    WatTmdb.V3.TmdbMovie movie = tmdb.GetMovieByIMDB(movieid, "");

                    //search and return movies in the same collection
                    if (movie.belongs_to_collection != null)
                    {
                        // The collection is fetched with an empty language, while each part's
                        // details below are requested in lang, so part titles come back in the
                        // caller's language.
                        WatTmdb.V3.TmdbCollection collection = tmdb.GetCollectionInfo(movie.belongs_to_collection.id, "");
                        if (collection != null && collection.parts != null && collection.parts.Count > 0)
                        {
                            // A collection's parts include the source title itself, which the
                            // imdb_id comparison below leaves out. Every part is fetched, with its
                            // 100 ms pause, even after the list is full, because the count limit
                            // is tested only when adding an entry and not before the request.
                            foreach (WatTmdb.V3.CollectionPart part in collection.parts)
                            {
                                try
                                {
                                    TmdbMovie mov = tmdb.GetMovieInfo(part.id, lang);
                                    // The cached flag goes into the list entry, so the caller can
                                    // tell titles that already have a local folder and .nfo from
                                    // those that would still have to be cached.
                                    bool cached = isCached(mov.imdb_id);
                                    string thumb = "";
                                    // Cached titles use their local thumbnail only when gethumbs
                                    // is set; otherwise thumb stays empty. Uncached titles always
                                    // get the remote w185 URL.
                                    if (gethumbs & cached)
                                    {
                                        // The thumbnail read from the .nfo is the local poster
                                        // file name that cacheMovie stored, such as
                                        // "poster_abc.jpg", and not a remote URL.
                                        thumb = getPosterDisplayObjectFromCache(mov.imdb_id, false, null).thumbnail;
                                    }
                                    if (!cached)
                                    {
                                        // An uncached title gets an absolute URL such as base +
                                        // "w185" + "/abc.jpg". When poster_path is null, the
                                        // concatenation leaves just the base URL and the size.
                                        thumb = fullImagePath + mov.poster_path;
                                    }

                                    posterListObject l = new posterListObject(mov.imdb_id, mov.title, "Collection-themoviedb.org", thumb, "", cached);
                                    // The duplicate check comes before the count check, so a title
                                    // that is already listed never uses up one of the numtoget
                                    // slots.
                                    if(!containsSimilar(similarIds, l))
                                    {
                                        // The source title is skipped, and only this collection
                                        // stage checks the count limit while adding.
                                        if (mov.imdb_id != movie.imdb_id && similarIds.Count < numtoget)
                                        {
                                            similarIds.Add(l);
                                            Console.WriteLine("collection movie found for '" + movie.title + "' : " + mov.imdb_id + "-" + part.title);
                                        }
                                    }
                                    // A 100 ms pause between detail lookups spaces out the calls
                                    // to themoviedb.
                                    System.Threading.Thread.Sleep(100);
                                }
                                catch (Exception e)
                                {
                                    // A failure on one part, such as a detail lookup error, is
                                    // logged and skipped, and the remaining parts are still tried.
                                    // The failed part gets no 100 ms pause, because the Sleep sits
                                    // after the lookup inside the try.
                                    Console.WriteLine("Error in get collection movies: " + e.Message);
                                }
                            }
                        }
                    }

                    //search and return recommended movies
                    if (similarIds.Count < numtoget)
                    {
                        // Only page 1 of the recommendations is requested, so this stage can add
                        // at most one page of titles however large numtoget is. movie.id is
                        // themoviedb's numeric id, not the imdb id used to find the movie.
                        WatTmdb.V3.TmdbRecommendedMovies rmovie = tmdb.GetRecommendedMovies(movie.id, 1, lang);
                        if (rmovie != null && rmovie.results != null)
                        {
                            foreach (WatTmdb.V3.RecommendedMovie sim in rmovie.results)
                            {
                                // The limit is checked before each detail request, so once
                                // numtoget entries exist the remaining results cost only loop
                                // iterations and no network calls.
                                if (similarIds.Count < numtoget)
                                {
                                    try
                                    {
                                        TmdbMovie mov = tmdb.GetMovieInfo(sim.id, lang);
                                        bool cached = isCached(mov.imdb_id);
                                        string thumb = "";
                                        if (gethumbs & cached)
                                        {
                                            thumb = getPosterDisplayObjectFromCache(mov.imdb_id, false, null).thumbnail;
                                        }
                                        if (!cached)
                                        {
                                            thumb = fullImagePath + mov.poster_path;
                                        }
                                        posterListObject l = new posterListObject(mov.imdb_id, mov.title, "Recommended-themoviedb.org", thumb, "", cached);
                                        if (!containsSimilar(similarIds, l))
                                        {
                                            // Recommendations can include the source title, and
                                            // comparing imdb ids keeps it out. Only one entry is
                                            // added per iteration, so the count test at the top of
                                            // the iteration is enough to respect the limit.
                                            if (movie.imdb_id != mov.imdb_id)
                                            {
                                                similarIds.Add(l);
                                                Console.WriteLine("recommended movie found for '" + movie.title + "' : " + mov.imdb_id + "-" + sim.title);
                                            }
                                        }
                                        System.Threading.Thread.Sleep(100);
                                    }
                                    catch (Exception e)
                                    {
                                        // As in the collection stage, one failing candidate is
                                        // logged and the loop moves on to the next result.
                                        Console.WriteLine("Error in get recommended movies: " + e.Message);
                                    }
                                }
                            }
                        }
                    }
                   
                    //search and return similar movies
                    if (similarIds.Count < numtoget)
                    {
                        // The similar-movies stage mirrors the recommendations stage: page 1 only,
                        // the same limit check before each request, and the same duplicate and
                        // source-title exclusions.
                        WatTmdb.V3.TmdbSimilarMovies smovie = tmdb.GetSimilarMovies(movie.id, 1, lang);
                        if (smovie != null && smovie.results != null)
                        {
                            foreach (WatTmdb.V3.SimilarMovie sim in smovie.results)
                            {
                                if (similarIds.Count < numtoget)
                                {
                                    try
                                    {
                                        TmdbMovie mov = tmdb.GetMovieInfo(sim.id, lang);
                                        bool cached = isCached(mov.imdb_id);
                                        string thumb = "";
                                        if (gethumbs & cached)
                                        {
                                            thumb = getPosterDisplayObjectFromCache(mov.imdb_id, false, null).thumbnail;
                                        }
                                        if (!cached)
                                        {
                                            thumb = fullImagePath + mov.poster_path;
                                        }

                                        posterListObject l = new posterListObject(mov.imdb_id, mov.title, "Similar-themoviedb.org", thumb, "", cached);
                                        if(!containsSimilar(similarIds, l))
                                        {
                                            if (movie.imdb_id != mov.imdb_id)
                                            {
                                                similarIds.Add(l);
                                                Console.WriteLine("Similar movie found for '" + movie.title + "' : " + mov.imdb_id + "-" + sim.title);
                                            }
                                        }
                                        System.Threading.Thread.Sleep(100);
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine("Error in get similar movies: " + e.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in the base lookup, or in fetching a whole results page, ends
                // gathering here. The list built so far, possibly empty, is still returned, so
                // callers cannot tell a failure from a title with no related movies.
                Console.WriteLine("Error in get similar movies: " + e.Message);
            }

            return similarIds;
        }

        /// <summary>
        /// Records extra-art file names in one .nfo. cacheExtraMovieArt, cacheExtraTVArt and
        /// cacheExtraGameArt call it after their downloads. A null name is stored as an empty
        /// element, so the element is present either way. An invalid path or a missing file makes
        /// the call do nothing. There is no catch, so a malformed file throws to the caller, and in
        /// those three methods their own catch logs it.
        /// </summary>
        public static void updateNFO(ExtraArtObject movie, string filename)
        {
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                // MovieNode is the root element when the root is named movie. With any other root
                // it is null, and AppendChild below throws.
                XmlNode MovieNode = doc.SelectSingleNode("movie");

                // These lookups are run on the document root, not on <movie>, so they never find
                // the child element. Each call therefore appends another element, and the nfo
                // reader uses the last one it reads.
                if (doc.SelectSingleNode("logo") == null)
                {
                    XmlNode logo = doc.CreateNode(XmlNodeType.Element, "logo", null);
                    logo.InnerText = movie.logo == null ? "" : movie.logo;
                    MovieNode.AppendChild(logo);
                }
                else
                {
                    doc.SelectSingleNode("logo").InnerText = movie.logo == null ? "" : movie.logo;
                }

                if (doc.SelectSingleNode("discImage") == null)
                {
                    XmlNode discImage = doc.CreateNode(XmlNodeType.Element, "discImage", null);
                    discImage.InnerText = movie.discImage == null ? "" : movie.discImage;
                    MovieNode.AppendChild(discImage);
                }
                else
                {
                    doc.SelectSingleNode("discImage").InnerText = movie.discImage == null ? "" : movie.discImage;
                }

                if (doc.SelectSingleNode("bannerImage") == null)
                {
                    XmlNode banner = doc.CreateNode(XmlNodeType.Element, "bannerImage", null);
                    banner.InnerText = movie.bannerImage == null ? "" : movie.bannerImage;
                    MovieNode.AppendChild(banner);
                }
                else
                {
                    doc.SelectSingleNode("bannerImage").InnerText = movie.bannerImage == null ? "" : movie.bannerImage;
                }

                if (doc.SelectSingleNode("backgroundImage") == null)
                {
                    XmlNode background = doc.CreateNode(XmlNodeType.Element, "backgroundImage", null);
                    background.InnerText = movie.backgroundImage == null ? "" : movie.backgroundImage;
                    MovieNode.AppendChild(background);
                }
                else
                {
                    doc.SelectSingleNode("backgroundImage").InnerText = movie.backgroundImage == null ? "" : movie.backgroundImage;
                }
                // Save writes back to the same path, which updates the file's last write time.
                // getMoviesToPurge uses that time as the title's age.
                doc.Save(filename);
            }
        }

        /// <summary>
        /// Refreshes the movie's vote figures with updateRatingInfo and copies TmdbVoteAverage and
        /// TmdbVoteCount into its .nfo, adding each element when it is missing. Every error,
        /// including a network failure inside updateRatingInfo, is logged and swallowed, so
        /// cacheMovie goes on to its next step even when ratings could not be fetched.
        /// </summary>
        public static void cacheRatingInfo(PosterDisplayObject movie, string filename)
        {
            try
            {
                // The refresh happens before the file check, so the object is updated even when
                // filename does not exist and nothing gets written.
                movie.updateRatingInfo();
                if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                    doc.Load(filename);
                    // When the root is not <movie>, MovieNode is null. Each update then throws,
                    // the append in its catch throws as well, and the outer catch logs the error
                    // without saving anything.
                    XmlNode MovieNode = doc.SelectSingleNode("movie");

                    //add or update tmdbVoteAverage
                    try
                    {
                        // An absent element makes SelectSingleNode return null, and the resulting
                        // NullReferenceException is what routes execution into the append branch.
                        MovieNode.SelectSingleNode("tmdbVoteAverage").InnerText = movie.TmdbVoteAverage == null ? "" : movie.TmdbVoteAverage.ToString();
                    }
                    catch
                    {
                        XmlNode tmdbVoteAverage = doc.CreateNode(XmlNodeType.Element, "tmdbVoteAverage", null);
                        tmdbVoteAverage.InnerText = movie.TmdbVoteAverage == null ? "" : movie.TmdbVoteAverage.ToString();
                        MovieNode.AppendChild(tmdbVoteAverage);
                    }

                    //add or update tmdbVoteCount
                    try
                    {
                        MovieNode.SelectSingleNode("tmdbVoteCount").InnerText = movie.TmdbVoteCount == null ? "" : movie.TmdbVoteCount.ToString();
                    }
                    catch
                    {
                        XmlNode tmdbVoteCount = doc.CreateNode(XmlNodeType.Element, "tmdbVoteCount", null);
                        tmdbVoteCount.InnerText = movie.TmdbVoteCount == null ? "" : movie.TmdbVoteCount.ToString();
                        MovieNode.AppendChild(tmdbVoteCount);
                    }
                    doc.Save(filename);
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error caching rating Info: " + e.Message);
            }
        }

        /// <summary>
        /// Refreshes plot and cast on the object, then writes tmdbid, plot, webpage, outline and
        /// the cast list into the .nfo, using the same update-or-append pattern as cacheRatingInfo.
        /// Plot and outline already exist after writeNFO and are updated in place. In a freshly
        /// cached file, tmdbid, webpage and cast are appended after the rating and extra-art
        /// elements, because cacheMovie runs this step last. Any error is logged with a "plot"
        /// message, whichever field failed.
        /// </summary>
        public static void cacheExtraMovieInfo(PosterDisplayObject movie, string filename)
        {
            try
            {
                movie.updatePlotInfo();
                // Both refreshes run before the file check, so the object is updated even when
                // nothing is written.
                movie.updateCastInfo();
                if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                    doc.Load(filename);
                    XmlNode MovieNode = doc.SelectSingleNode("movie");

                    //add or update tmdbid
                    try
                    {
                        // tmdbid is tested against null, so it can be unset. An unset id is stored
                        // as an empty element, and ImportPosterDisplayObject leaves it unset when
                        // reading it back.
                        MovieNode.SelectSingleNode("tmdbid").InnerText = movie.tmdbid == null ? "" : movie.tmdbid.ToString();
                    }
                    catch
                    {
                        XmlNode tmdbid = doc.CreateNode(XmlNodeType.Element, "tmdbid", null);
                        tmdbid.InnerText = movie.tmdbid == null ? "" : movie.tmdbid.ToString();
                        MovieNode.AppendChild(tmdbid);
                    }

                    // add or update plot
                    try
                    {
                        // writeNFO always creates <plot>, so for a freshly written file this line
                        // updates the element in place rather than appending a second one.
                        MovieNode.SelectSingleNode("plot").InnerText = movie.plot == null ? "" : movie.plot;
                    }
                    catch
                    {
                        XmlNode plot = doc.CreateNode(XmlNodeType.Element, "plot", null);
                        plot.InnerText = movie.plot == null ? "" : movie.plot;
                        MovieNode.AppendChild(plot);
                    }

                    // add or update webpage
                    try
                    {
                        MovieNode.SelectSingleNode("webpage").InnerText = movie.TmdbHomepage == null ? "" : movie.TmdbHomepage;
                    }
                    catch
                    {
                        XmlNode webpageNode = doc.CreateNode(XmlNodeType.Element, "webpage", null);
                        webpageNode.InnerText = movie.TmdbHomepage == null ? "" : movie.TmdbHomepage;
                        MovieNode.AppendChild(webpageNode);
                    }

                    //outline
                    try
                    {
                        MovieNode.SelectSingleNode("outline").InnerText = movie.plotOutline == null ? "" : movie.plotOutline;
                    }
                    catch
                    {
                        XmlNode outline = doc.CreateNode(XmlNodeType.Element, "outline", null);
                        outline.InnerText = movie.plotOutline == null ? "" : movie.plotOutline;
                        MovieNode.AppendChild(outline);
                    }

                    //cast names and roles
                    try
                    {
                        // The cast step has its own catch. If the cast dictionary is null, the
                        // loop below throws after the element has already been cleared, so <cast>
                        // ends up empty while every other field is still saved.
                        if (MovieNode.SelectSingleNode("cast") == null)
                        {
                            XmlNode castnode = doc.CreateNode(XmlNodeType.Element, "cast", null);
                            MovieNode.AppendChild(castnode);
                        }
                        XmlNode cast = MovieNode.SelectSingleNode("cast");
                        // RemoveAll also clears attributes; the cast is rebuilt in full on each
                        // call.
                        cast.RemoveAll();
                        // Each entry becomes <castmember><actor/><character/></castmember>, with
                        // the dictionary key as the actor and the value as the character.
                        // ImportPosterDisplayObject rebuilds the dictionary the same way round.
                        // The order of the elements follows the dictionary's enumeration order.
                        foreach (var member in movie.cast)
                        {
                            XmlNode castmember = doc.CreateNode(XmlNodeType.Element, "castmember", null);
                            XmlNode actor = doc.CreateNode(XmlNodeType.Element, "actor", null);
                            actor.InnerText = member.Key;
                            castmember.AppendChild(actor);
                            XmlNode character = doc.CreateNode(XmlNodeType.Element, "character", null);
                            character.InnerText = member.Value;
                            castmember.AppendChild(character);

                            cast.AppendChild(castmember);
                        }
                    }
                    catch
                    {
                    }
                    // One save at the end writes all fields together and changes the file's last
                    // write time, which resets the title's age for purging.
                    doc.Save(filename);
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error caching plot Info: " + e.Message);
            }
        }

        /// <summary>
        /// Refreshes the four Rotten Tomatoes values through updateRottenTomatoesInfo and stores
        /// them in the .nfo, adding any element that is missing. Among the writers in this class,
        /// only this method stores these fields. writeNFO and updateNFO leave them out, so the
        /// values survive an updateNFO but are gone whenever writeNFO recreates the file. Errors
        /// are logged and swallowed.
        /// </summary>
        public static void cacheRottenTomatoesInfo(PosterDisplayObject movie, string filename)
        {
            try
            {
                // The four values are strings on the object and are stored exactly as received,
                // with null written as an empty element.
                movie.updateRottenTomatoesInfo();

                if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                    doc.Load(filename);
                    XmlNode MovieNode = doc.SelectSingleNode("movie");

                    //RottenTomatoes
                    try
                    {
                        MovieNode.SelectSingleNode("RTcriticRating").InnerText = movie.RTcriticRating == null ? "" : movie.RTcriticRating;
                    }
                    catch
                    {
                        XmlNode rottentomatoes = doc.CreateNode(XmlNodeType.Element, "RTcriticRating", null);
                        rottentomatoes.InnerText = movie.RTcriticRating == null ? "" : movie.RTcriticRating;
                        MovieNode.AppendChild(rottentomatoes);
                    }
                    try
                    {
                        MovieNode.SelectSingleNode("RTaudienceRating").InnerText = movie.RTaudienceRating == null ? "" : movie.RTaudienceRating;
                    }
                    catch
                    {
                        XmlNode rottentomatoes = doc.CreateNode(XmlNodeType.Element, "RTaudienceRating", null);
                        rottentomatoes.InnerText = movie.RTaudienceRating == null ? "" : movie.RTaudienceRating;
                        MovieNode.AppendChild(rottentomatoes);
                    }
                    try
                    {
                        MovieNode.SelectSingleNode("RTcriticScore").InnerText = movie.RTcriticScore == null ? "" : movie.RTcriticScore;
                    }
                    catch
                    {
                        XmlNode rottentomatoes = doc.CreateNode(XmlNodeType.Element, "RTcriticScore", null);
                        rottentomatoes.InnerText = movie.RTcriticScore == null ? "" : movie.RTcriticScore;
                        MovieNode.AppendChild(rottentomatoes);
                    }
                    try
                    {
                        MovieNode.SelectSingleNode("RTaudienceScore").InnerText = movie.RTaudienceScore == null ? "" : movie.RTaudienceScore;
                    }
                    catch
                    {
                        XmlNode rottentomatoes = doc.CreateNode(XmlNodeType.Element, "RTaudienceScore", null);
                        rottentomatoes.InnerText = movie.RTaudienceScore == null ? "" : movie.RTaudienceScore;
                        MovieNode.AppendChild(rottentomatoes);
                    }

                    doc.Save(filename);
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error caching RottenTomatoes Info: " + e.Message);
            }
        }

        /// <summary>
        /// Creates an id for a user-defined poster: "ttc" followed by the number of milliseconds
        /// since local midnight, checked against the existing cache folders. The "ttc" prefix is
        /// what ImportPosterDisplayObject uses to type such titles as USER_DEFINED when the file
        /// has no &lt;type&gt;.
        /// </summary>
        public static string getNewPosterID()
        {
            string imdbID = "";
            string prefix = "ttc";
            bool done = false;

            while (!done)
            {
                long ticks = 0;
                long convertedMiliSeconds = 0;
                string suffix = "";

                DateTime dtNow = DateTime.Now;
                // Only hours, minutes and seconds go into the TimeSpan. The milliseconds are added
                // as ticks below, so the total always stays under one day.
                TimeSpan tsTime = new TimeSpan(dtNow.Hour, dtNow.Minute, dtNow.Second);

                convertedMiliSeconds = dtNow.Millisecond;
                // Worked example: at 13:45:30.250 the time-of-day ticks are 495,300,000,000 and
                // the milliseconds add 2,500,000. Dividing the sum by 10,000 gives 49,530,250
                // milliseconds since midnight, so the id is "ttc49530250".
                ticks = ((tsTime.Ticks + convertedMiliSeconds * TimeSpan.TicksPerMillisecond) / 10000);

                suffix = ticks.ToString();
                // Milliseconds since midnight never exceed 86,399,999, which is 8 digits, so this
                // trim only matters if the arithmetic changes. Ids made the same millisecond on
                // another day collide, and the directory check below handles that.
                suffix = suffix.Substring(Math.Max(0, suffix.Length - 8));

                // No zero padding is applied, so before 02:46:40 the number has fewer than 8
                // digits. For example, 00:00:01.500 gives "ttc1500".
                imdbID = prefix + suffix; // ttc0000001;
                // The loop repeats until no cache folder starts with the candidate id. Two calls
                // within the same millisecond get the same value, so the loop spins until the
                // clock moves on.
                List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdbID + "-*").ToList();
                // Any existing "<id>-*" folder counts as taken, whatever its title part, so the id
                // is free only when no folder at all starts with it and a dash.
                if (movielocation.Count == 0)
                {
                    done = true;
                }
            }

            return imdbID;
        }

        /// <summary>
        /// Sets the text of MovieNode's first direct child named fieldname, or appends a new
        /// element at the end when there is none. The name match is exact and case-sensitive, so
        /// "userrating" would not find &lt;userRating&gt;. Because new elements go at the end, the
        /// element order in an .nfo depends on which fields already existed. The readers here match
        /// by name, and only the trailer search in ImportPosterDisplayObject depends on &lt;id&gt;
        /// coming before &lt;trailer&gt;.
        /// </summary>
        private static void updateNfoField(XmlDocument doc, XmlNode MovieNode, string fieldname, string fieldvalue)
        {
            if (MovieNode.SelectSingleNode(fieldname) == null)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, fieldname, null);
                node.InnerText = fieldvalue;
                MovieNode.AppendChild(node);
            }
            else
            {
                MovieNode.SelectSingleNode(fieldname).InnerText = fieldvalue;
            }
        }

        /// <summary>
        /// Saves every editable field of a display object into its cached .nfo. When needed, it
        /// first creates the cache folder and a base file through writeNFO. Existing elements are
        /// updated in place and missing ones appended, so fields written by other helpers, such as
        /// the Rotten Tomatoes values, are kept. The poster image itself is not written here.
        /// </summary>
        public static void updateNFO(PosterDisplayObject movie)
        {
            string nfoFile = "";
            try
            {
                string movieFolder = "";
                // The first "<id>-*" folder is used whatever its title part, so changing a title's
                // name keeps writing into the folder it was first cached under.
                List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, movie.imdbid + "-*").ToList();
                if (movielocation.Count > 0)
                {
                    movieFolder = movielocation[0];
                }
                else
                {
                    // A title with no cache folder gets one named "<id>-<safe title>" and a
                    // freshly written .nfo, which is then updated in place below.
                    movieFolder = Path.Combine(MoviePoster.locations.movieCacheLocation, movie.imdbid + "-" + MakeValidFileName(movie.title));
                    if (!Directory.Exists(movieFolder))
                    {
                        Directory.CreateDirectory(movieFolder);
                    }
                }

                MoviePoster.PosterController.LogWriter.WriteLine("retrieving .nfo: " + Path.Combine(movieFolder, movie.imdbid + ".nfo"));
                if (File.Exists(Path.Combine(movieFolder, movie.imdbid + ".nfo")))
                {
                    nfoFile = Path.Combine(movieFolder, movie.imdbid + ".nfo");
                }
                else
                {
                    string newfilename = Path.Combine(movieFolder, movie.imdbid + ".nfo");
                    // writeNFO writes the base fields. The updates below then add the rest, namely
                    // vote values, extra art, tmdbid, webpage, the two flags and the cast, to the
                    // same file.
                    writeNFO(movie, newfilename);
                    nfoFile = newfilename;
                    Console.WriteLine("Created new poster file: " + newfilename);
                }
            }
            catch { }

            // If locating or creating the file failed, nfoFile is still "" and the whole update is
            // skipped without any message.
            if (!FilePathHasInvalidChars(nfoFile) && File.Exists(nfoFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(nfoFile);
                XmlNode MovieNode = doc.SelectSingleNode("movie");

                //Header
                string headerstring = "";
                // Header values map to the texts that ImportPosterDisplayObject parses back.
                // Unlike writeNFO, this method writes NONE as "None", so NONE survives a round
                // trip. Unlisted values such as UNDEFINED or CACHE leave an empty string, which
                // reads back as UNDEFINED.
                switch (movie.userHeader)
                {
                    case PosterDisplayHeader.WELCOME: headerstring = "Welcome"; break;
                    case PosterDisplayHeader.NOW_PLAYING: headerstring = "Now Playing"; break;
                    case PosterDisplayHeader.COMING_SOON: headerstring = "Coming Soon"; break;
                    case PosterDisplayHeader.FEATURING: headerstring = "Featuring"; break;
                    case PosterDisplayHeader.BOX_OFFICE: headerstring = "Box Office"; break;
                    case PosterDisplayHeader.CONCESSIONS: headerstring = "Concessions"; break;
                    case PosterDisplayHeader.MOVIE_NIGHT: headerstring = "Movie Night"; break;
                    case PosterDisplayHeader.CUSTOM: headerstring = "Custom"; break;
                    case PosterDisplayHeader.NONE: headerstring = "None"; break;
                }

                updateNfoField(doc, MovieNode, "header", headerstring);
                updateNfoField(doc, MovieNode, "customheaderimage", movie.userHeaderImage == null ? "" : movie.userHeaderImage);
                updateNfoField(doc, MovieNode, "title", movie.title == null ? "" : movie.title);
                updateNfoField(doc, MovieNode, "year", movie.year.ToString());
                updateNfoField(doc, MovieNode, "tagline", movie.tagline == null ? "" : movie.tagline);
                updateNfoField(doc, MovieNode, "outline", movie.plotOutline == null ? "" : movie.plotOutline);
                updateNfoField(doc, MovieNode, "plot", movie.plot == null ? "" : movie.plot);
                updateNfoField(doc, MovieNode, "runtime", movie.runtime == null ? "" : movie.runtime);
                updateNfoField(doc, MovieNode, "thumb", movie.thumbnail == null ? "" : movie.thumbnail);
                updateNfoField(doc, MovieNode, "mpaa", movie.mpaaRating == null ? "" : movie.mpaaRating);
                updateNfoField(doc, MovieNode, "id", movie.imdbid == null ? "" : movie.imdbid);
                updateNfoField(doc, MovieNode, "trailer", movie.trailerURL == null ? "" : movie.trailerURL);
                updateNfoField(doc, MovieNode, "genre", movie.genre == null ? "" : movie.genre);
                updateNfoField(doc, MovieNode, "studio", movie.studio == null ? "" : movie.studio);
                updateNfoField(doc, MovieNode, "audiocodec", movie.audioCodec == null ? "" : movie.audioCodec);
                updateNfoField(doc, MovieNode, "audiochannels", movie.audioChanels.ToString());
                updateNfoField(doc, MovieNode, "aspect", movie.aspectRatio == null ? "" : movie.aspectRatio.ToString());
                updateNfoField(doc, MovieNode, "resolution", movie.resolution == null ? "" : movie.resolution);
                updateNfoField(doc, MovieNode, "userRating", movie.userRating.ToString());
                // Unlike cacheRatingInfo, nulls are not mapped to "" here. A null value converts
                // to an empty string through ToString on a nullable, so both produce an empty
                // element.
                updateNfoField(doc, MovieNode, "tmdbVoteAverage", movie.TmdbVoteAverage.ToString());
                updateNfoField(doc, MovieNode, "tmdbVoteCount", movie.TmdbVoteCount.ToString());

                //extraarts
                updateNfoField(doc, MovieNode, "logo", movie.logo == null ? "" : movie.logo);
                updateNfoField(doc, MovieNode, "discImage", movie.discImage == null ? "" : movie.discImage);
                // The object's banner and background properties fill the bannerImage and
                // backgroundImage elements, which are the names ImportPosterDisplayObject reads
                // back into those same properties.
                updateNfoField(doc, MovieNode, "bannerImage", movie.banner == null ? "" : movie.banner);
                updateNfoField(doc, MovieNode, "backgroundImage", movie.background == null ? "" : movie.background);

                // extramovieinfo
                updateNfoField(doc, MovieNode, "tmdbid", movie.tmdbid.ToString());
                updateNfoField(doc, MovieNode, "webpage", movie.TmdbHomepage == null ? "" : movie.TmdbHomepage);
                // isprotected and locked are stored as "True" or "False", which Convert.ToBoolean
                // parses in ImportPosterDisplayObject. These two flags are what deleteFromCache
                // and getMoviesToPurge check before removing a title.
                updateNfoField(doc, MovieNode, "isprotected", movie.isprotected.ToString());
                updateNfoField(doc, MovieNode, "locked", movie.locked.ToString());

                //cast names and roles
                try
                {
                    if (MovieNode.SelectSingleNode("cast") == null)
                    {
                        XmlNode castnode = doc.CreateNode(XmlNodeType.Element, "cast", null);
                        MovieNode.AppendChild(castnode);
                    }
                    // The cast is rebuilt from the object every time, so an actor removed from the
                    // dictionary also disappears from the file.
                    XmlNode cast = MovieNode.SelectSingleNode("cast");
                    cast.RemoveAll();
                    foreach (var member in movie.cast)
                    {
                        XmlNode castmember = doc.CreateNode(XmlNodeType.Element, "castmember", null);
                        XmlNode actor = doc.CreateNode(XmlNodeType.Element, "actor", null);
                        actor.InnerText = member.Key;
                        castmember.AppendChild(actor);
                        XmlNode character = doc.CreateNode(XmlNodeType.Element, "character", null);
                        character.InnerText = member.Value;
                        castmember.AppendChild(character);

                        cast.AppendChild(castmember);
                    }
                }
                catch
                {
                }

                doc.Save(nfoFile);
            }
        }

        /// <summary>
        /// Creates a fresh .nfo with the core fields in a fixed order, with id before trailer,
        /// replacing any existing file. Afterwards only the fields written here exist. Vote
        /// figures, extra art, tmdbid, webpage, cast and the locked and protected flags are added
        /// later by updateNFO or the cache* helpers. Nothing is written when the path has invalid
        /// characters.
        /// </summary>
        public static void writeNFO(MoviePosterCommon.PosterDisplayObject movie, string filename)
        {
            // An existing file is deleted first, so any fields added earlier by updateNFO or the
            // cache* helpers are lost until they are written again.
            if (!FilePathHasInvalidChars(filename))
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                // A null encoding makes XmlTextWriter write UTF-8 with no encoding attribute in
                // the declaration.
                XmlTextWriter textWritter = new XmlTextWriter(File.Create(filename), null);
                textWritter.Formatting = System.Xml.Formatting.Indented;

                //<movie>
                textWritter.WriteStartDocument();
                // The root is named movie. Every reader in this class depends on that name, either
                // through SelectSingleNode("movie") or through its element switch.
                textWritter.WriteStartElement("movie");

                //<header>Now Playing</header>
                textWritter.WriteStartElement("header");
                // The header texts here match those in updateNFO and in ImportPosterDisplayObject.
                // If one spelling changes on only one side, that header reads back as UNDEFINED.
                switch (movie.userHeader)
                {
                    case PosterDisplayHeader.WELCOME:
                        textWritter.WriteString("Welcome");
                        break;

                    case PosterDisplayHeader.NOW_PLAYING:
                        textWritter.WriteString("Now Playing");
                        break;

                    case PosterDisplayHeader.COMING_SOON:
                        textWritter.WriteString("Coming Soon");
                        break;

                    case PosterDisplayHeader.FEATURING:
                        textWritter.WriteString("Featuring");
                        break;

                    case PosterDisplayHeader.BOX_OFFICE:
                        textWritter.WriteString("Box Office");
                        break;

                    case PosterDisplayHeader.CONCESSIONS:
                        textWritter.WriteString("Concessions");
                        break;

                    case PosterDisplayHeader.MOVIE_NIGHT:
                        textWritter.WriteString("Movie Night");
                        break;

                    case PosterDisplayHeader.CUSTOM:
                        textWritter.WriteString("Custom");
                        break;

                    // NONE and any unlisted value write an empty <header>.
                    // ImportPosterDisplayObject reads an empty header as UNDEFINED.
                    case PosterDisplayHeader.UNDEFINED:
                        textWritter.WriteString("");
                        break;
                }
                textWritter.WriteEndElement();

                //<title>Movie 43</title>
                textWritter.WriteStartElement("title");
                // Null strings are written as empty elements rather than left out, so every core
                // element exists after writeNFO and later updates find it in place instead of
                // appending a new one.
                textWritter.WriteString(movie.title == null ? "" : movie.title);
                textWritter.WriteEndElement();

                //<year>2013</year>
                textWritter.WriteStartElement("year");
                textWritter.WriteString(movie.year.ToString());
                textWritter.WriteEndElement();

                //<tagline>Fun is just a note away.</tagline>
                textWritter.WriteStartElement("tagline");
                textWritter.WriteString(movie.tagline == null ? "" : movie.tagline);
                textWritter.WriteEndElement();

                //<outline>Fun is just a note away.</outline>
                textWritter.WriteStartElement("outline");
                textWritter.WriteString(movie.plotOutline == null ? "" : movie.plotOutline);
                textWritter.WriteEndElement();

                //<plot>Some troubled teenagers are about to join...</plot>
                textWritter.WriteStartElement("plot");
                textWritter.WriteString(movie.plot == null ? "" : movie.plot);
                textWritter.WriteEndElement();

                //<runtime>94</runtime>
                textWritter.WriteStartElement("runtime");
                textWritter.WriteString(movie.runtime == null ? "" : movie.runtime);
                textWritter.WriteEndElement();

                //<thumb>/OP6P6VlQVWwJDZ5GW0ehZ8k5vXW.jpg</thumb>
                textWritter.WriteStartElement("thumb");
                // thumb holds whatever poster name the caller set. cacheMovie passes the local
                // "poster_" file name, so the .nfo points at the image in the same folder.
                textWritter.WriteString(movie.thumbnail == null ? "" : movie.thumbnail);
                textWritter.WriteEndElement();

                //<customheaderimage>pic.jpg</customheaderimage>
                textWritter.WriteStartElement("customheaderimage");
                textWritter.WriteString(movie.userHeaderImage == null ? "" : movie.userHeaderImage);
                textWritter.WriteEndElement();

                //<mpaa>US:R</mpaa>
                textWritter.WriteStartElement("mpaa");
                textWritter.WriteString(movie.mpaaRating == null ? "" : movie.mpaaRating);
                textWritter.WriteEndElement();

                //<id>tt1455900</id>
                textWritter.WriteStartElement("id");
                textWritter.WriteString(movie.imdbid == null ? "" : movie.imdbid);
                textWritter.WriteEndElement();

                //<trailer>http://www.youtube.com/watch?v=uLH--FZ8uXs</trailer>
                textWritter.WriteStartElement("trailer");
                textWritter.WriteString(movie.trailerURL == null ? "" : movie.trailerURL);
                textWritter.WriteEndElement();

                //<genre>Comedy</genre>
                textWritter.WriteStartElement("genre");
                textWritter.WriteString(movie.genre == null ? "" : movie.genre);
                textWritter.WriteEndElement();

                //<studio>Gorko Media</studio>
                textWritter.WriteStartElement("studio");
                textWritter.WriteString(movie.studio == null ? "" : movie.studio);
                textWritter.WriteEndElement();

                //<audiocodec>ac3</audiocodec>
                textWritter.WriteStartElement("audiocodec");
                textWritter.WriteString(movie.audioCodec == null ? "" : movie.audioCodec);
                textWritter.WriteEndElement();

                //<audiochannels>5.1</audiochannels>
                textWritter.WriteStartElement("audiochannels");
                textWritter.WriteString(movie.audioChanels.ToString());
                textWritter.WriteEndElement();

                //<aspect>2.35:1</aspect>
                textWritter.WriteStartElement("aspect");
                textWritter.WriteString(movie.aspectRatio == null ? "" : movie.aspectRatio.ToString());
                textWritter.WriteEndElement();

                //<resolution>1920x1080 HDTV 1080p</resolution>
                textWritter.WriteStartElement("resolution");
                textWritter.WriteString(movie.resolution == null ? "" : movie.resolution);
                textWritter.WriteEndElement();

                //<userRating>5</userRating>
                textWritter.WriteStartElement("userRating");
                textWritter.WriteString(movie.userRating.ToString());
                textWritter.WriteEndElement();

                //</movie>
                textWritter.WriteEndElement();
                textWritter.WriteEndDocument();
                // Close also closes the FileStream from File.Create. That releases the file, so
                // the XmlDocument loads in the cache* helpers that run right after can open it.
                textWritter.Close();
            }
        }

        /// <summary>
        /// Returns the path of a motionposter.html page next to the motion poster file, creating
        /// the page on first use. The page shows a .gif as an &lt;img&gt; or embeds a .swf as a
        /// Flash plugin, both stretched to 102% on a dark background. Any failure while writing
        /// returns an empty string, and an existing page is returned unchanged.
        /// </summary>
        public static string getMotionPosterWeb(string mplocation)
        {
            string retval = "";

            // FileInfo does not need the file to exist. Only its directory is used, to place the
            // HTML page next to the motion poster.
            FileInfo movieFile = new FileInfo(mplocation);
            string fileFolder = movieFile.FullName;
            string htmlpath = Path.Combine(movieFile.Directory.FullName, "motionposter.html");

            // An existing motionposter.html is reused as is, so a different mplocation in the same
            // folder is ignored.
            if (!File.Exists(htmlpath))
            {
                try
                {
                    string fileContent = "";
                    string extension = Path.GetExtension(mplocation).ToLower();
                    FileStream fs = File.Create(htmlpath);
                    // Extensions other than .swf and .gif produce an empty HTML file, and its path
                    // is still returned.
                    switch (extension)
                    {
                        case ".swf":
                            // mplocation goes into the src attribute unchanged, so the page refers
                            // to the motion poster by its full local path.
                            fileContent = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><embed width=\"102%\" height=\"102%\" name=\"plugin\" src=\"" + mplocation + "\" type=\"application/x-shockwave-flash\"></div></body></html>";
                            break;

                        case ".gif":
                            fileContent = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><img width=\"102%\" height=\"102%\" src=\"" + mplocation + "\" ></div></body></html>";
                            break;
                    }

                    StreamWriter sw = new StreamWriter(fs);
                    sw.Write(fileContent);
                    // Closing the writer flushes the text before the stream itself is closed. The
                    // path is assigned as the result only after both calls succeed.
                    sw.Close(); fs.Close();
                    retval = htmlpath;
                }
                catch
                {
                }
            }
            else
            {
                retval = htmlpath;
            }

            return retval;
        }

        /// <summary>
        /// Creates or returns the same motionposter.html as getMotionPosterWeb, with the same
        /// content and return value. The two are interchangeable, and the mplocation of whichever
        /// runs first decides what the page shows.
        /// </summary>
        public static string getMotionPosterHTML(string mplocation)
        {
            string retval = "";

            FileInfo movieFile = new FileInfo(mplocation);
            string htmlpath = Path.Combine(movieFile.Directory.FullName, "motionposter.html");

            if (!File.Exists(htmlpath))
            {
                try
                {
                    string fileContent = "";
                    string extension = Path.GetExtension(mplocation).ToLower();
                    FileStream fs = File.Create(htmlpath);
                    switch (extension)
                    {
                        case ".swf":
                            fileContent = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><embed width=\"102%\" height=\"102%\" name=\"plugin\" src=\"" + mplocation + "\" type=\"application/x-shockwave-flash\"></div></body></html>";
                            break;

                        case ".gif":
                            fileContent = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><img width=\"102%\" height=\"102%\" src=\"" + mplocation + "\" ></div></body></html>";
                            break;
                    }

                    StreamWriter sw = new StreamWriter(fs);
                    sw.Write(fileContent);
                    sw.Close(); fs.Close();
                    retval = htmlpath;
                }
                catch
                {
                }
            }
            else
            {
                retval = htmlpath;
            }

            return retval;
        }

        /// <summary>
        /// Lists the logo images of one type folder as mediaFlagJSON entries, each with a display
        /// name, a web path under theme/Logos/&lt;type&gt;/, a sort name and a sort key. MPAA and
        /// ESRB files get fixed labels and order, audio files are translated through a lookup
        /// table, and anything else is listed by file name. Entries are filtered by search, ordered
        /// by sort key and optionally paged, with a "None / Use Default" entry always first.
        /// </summary>
        public static List<MoviePoster.mediaFlagJSON> getFormatList(string imagedirectory, string type, string search = "", int page = 0, int postersPerPage = 0)
        {
            // Keys are audio logo file names without extension and are compared exactly as they
            // appear on disk, so a file named "DTS.png" would not match the key "dts". Several
            // keys share one label; for example ac32, dd20, ac3-2 and dolby20 all show as Dolby
            // Digital 2.0. Dictionary.Add throws on a repeated key, so each key may appear only
            // once or the whole method fails before listing anything.
            Dictionary<string, string> audioFormats = new Dictionary<string, string>();
            audioFormats.Add("aac2", "aac 2.0");
            audioFormats.Add("aac6", "aac 5.1");
            audioFormats.Add("ac31", "Dolby 1.0");
            audioFormats.Add("ac32", "Dolby Digital 2.0");
            audioFormats.Add("dd20", "Dolby Digital 2.0");
            audioFormats.Add("ac3-2", "Dolby Digital 2.0");
            audioFormats.Add("dolby20", "Dolby Digital 2.0");
            audioFormats.Add("ac36", "Dolby Digital 5.1");
            audioFormats.Add("ac-36", "Dolby Digital 5.1");
            audioFormats.Add("dd51", "Dolby Digital 5.1");
            audioFormats.Add("ac37", "Dolby Digital 6.1");
            audioFormats.Add("dd61", "Dolby Digital 6.1");
            audioFormats.Add("ac38", "Dolby Digital 7.1");
            audioFormats.Add("dd71", "Dolby Digital 7.1");
            audioFormats.Add("dolbydigital", "Dolby Digital");
            audioFormats.Add("dolbypro", "Dolby Pro Logic");
            audioFormats.Add("dolbyprologic", "Dolby Surround Pro Logic");
            audioFormats.Add("dolbytruehd", "Dolby TrueHD");
            audioFormats.Add("cook", "Real Audio");
            audioFormats.Add("cook2", "Real Audio 2.0");
            audioFormats.Add("dca", "DTS");
            audioFormats.Add("dca2", "DTS 5.1");
            audioFormats.Add("dca6", "DTS 5.1");
            audioFormats.Add("dca7", "DTS 6.1");
            audioFormats.Add("dca8", "DTS 7.1");
            audioFormats.Add("defaultsound", "Unknown");
            audioFormats.Add("dts", "DTS");
            audioFormats.Add("dts2", "DTS 5.1");
            audioFormats.Add("dts6", "DTS 5.1");
            audioFormats.Add("dts7", "DTS 6.1");
            audioFormats.Add("dts8", "DTS 7.1");
            audioFormats.Add("dts20", "DTS 2.0");
            audioFormats.Add("dts51", "DTS 5.1");
            audioFormats.Add("dts61", "DTS 6.1");
            audioFormats.Add("dts71", "DTS 7.1");
            audioFormats.Add("dtshd_hra", "DTS-HD High Resolution Audio");
            audioFormats.Add("dtshd_ma", "DTS-HD Master Audio");
            audioFormats.Add("dtshd_ma6", "DTS-HD Master Audio 5.1");
            audioFormats.Add("dtshd_ma8", "DTS-HD Master Audio 7.1");
            audioFormats.Add("dtshdma", "DTS-HD Master Audio");
            audioFormats.Add("dtshdma6", "DTS-HD Master Audio 5.1");
            audioFormats.Add("dtshdma8", "DTS-HD Master Audio 7.1");
            audioFormats.Add("eac3", "Dolby Digital Plus");
            audioFormats.Add("flac2", "Flac 2.0");
            audioFormats.Add("flac6", "Flac 5.1");
            audioFormats.Add("flac7", "Flac 6.1");
            audioFormats.Add("flac8", "Flac 7.1");
            audioFormats.Add("truehd", "Dolby TrueHD");
            audioFormats.Add("truehd6", "Dolby TrueHD 5.1");
            audioFormats.Add("truehd8", "Dolby TrueHD 7.1");

            List<MoviePoster.mediaFlagJSON> list = new List<MoviePoster.mediaFlagJSON>();
            // Every top-level file is listed whatever its extension, and subfolders are ignored.
            // The web path below is built from type, not from imagedirectory, so imagedirectory
            // has to be the folder that matches type.
            foreach (string file in Directory.GetFiles(imagedirectory).ToList())
            {
                FileInfo f = new FileInfo(file);

                string displayName = Path.GetFileNameWithoutExtension(f.Name);
                bool include = false;

                // The characters ' & # are percent-encoded so the path can be embedded in a URL or
                // script string without breaking it.
                string relativepath = Path.Combine("theme/Logos/" + type + "/", f.Name).Replace("'", "%27").Replace("&", "%26").Replace("#", "%23");
                string friendlyname = "";
                string sortname = "";
                int sort = 0;
                // rscount is declared inside the loop, so it starts at 11 for every file. Each
                // unrecognised rating image therefore gets sort key 11, and because OrderBy is
                // stable they keep their directory order after the known ratings.
                int rscount = 11;
                try
                {
                    // type is compared after lowercasing, so "MPAA" and "mpaa" take this branch.
                    // The display name is lowercased too, so "MPAA_PG13.png" matches mpaa_pg13.
                    if (type.ToLower() == "mpaa")
                    {
                        switch (displayName.ToLower())
                        {
                            // Known US rating files get sort keys 0 to 5 in the order G, PG,
                            // PG-13, NC-17, R, NR, followed by the ESRB files at 6 to 10.
                            case "mpaa_g":
                                friendlyname = "G";
                                sortname = friendlyname;
                                sort = 0;
                                include = true;
                                break;

                            case "mpaa_pg":
                                friendlyname = "PG";
                                sortname = friendlyname;
                                sort = 1;
                                include = true;
                                break;

                            case "mpaa_pg13":
                                friendlyname = "PG-13";
                                sortname = friendlyname;
                                sort = 2;
                                include = true;
                                break;

                            case "mpaa_nc17g":
                                friendlyname = "NC-17";
                                sortname = friendlyname;
                                sort = 3;
                                include = true;
                                break;

                            case "mpaa_r":
                                friendlyname = "R";
                                sortname = friendlyname;
                                sort = 4;
                                include = true;
                                break;

                            case "mpaa_nr":
                                friendlyname = "NR";
                                sortname = friendlyname;
                                sort = 5;
                                include = true;
                                break;

                            case "esrb-e10":
                                friendlyname = "E10+ - Everyone 10+";
                                sortname = friendlyname;
                                sort = 6;
                                include = true;
                                break;

                            case "esrb-everyone":
                                friendlyname = "E - Everyone";
                                sortname = friendlyname;
                                sort = 7;
                                include = true;
                                break;

                            case "esrb-ec":
                                friendlyname = "EC - Early Childhood";
                                sortname = friendlyname;
                                sort = 8;
                                include = true;
                                break;

                            case "esrb-mature":
                                friendlyname = "M - Mature";
                                sortname = friendlyname;
                                sort = 9;
                                include = true;
                                break;

                            case "esrb-teen":
                                friendlyname = "T - Teen";
                                sortname = friendlyname;
                                sort = 10;
                                include = true;
                                break;

                            default:
                                friendlyname = displayName;
                                sortname = friendlyname;
                                // Unknown rating images are numbered from 11 upward in directory
                                // order, which places them after the known ESRB entries (sort 0 to
                                // 10) once ordered.
                                sort = rscount++;
                                include = true;
                                break;
                        }
                    }
                    else if (type.ToLower() == "audio")
                    {
                        // Audio entries keep sort key 0, so after ordering they stay in directory
                        // order. The table lookup uses the file name exactly as on disk, while the
                        // search below compares lowercased names.
                        sortname = displayName;
                        if (audioFormats.ContainsKey(sortname))
                        {
                            friendlyname = audioFormats[sortname];
                        }
                        else
                        {
                            friendlyname = sortname;
                        }
                        include = true;
                    }
                    else
                    {
                        // Any other type lists its files by name with sort key 0.
                        friendlyname = displayName;
                        sortname = friendlyname;
                        include = true;
                    }
                }
                catch
                {
                    // Only a null type can throw above, at ToLower. The entry then shows the full
                    // file name including its extension, with an empty sort name and sort key 0.
                    friendlyname = f.Name;
                    include = true;
                }

                // search is compared as given against lowercased names, so a search with uppercase
                // letters never matches.
                bool matchesSearch = string.IsNullOrWhiteSpace(search) || friendlyname.ToLower().Contains(search) || displayName.ToLower().Contains(search);
                if (include && matchesSearch)
                {
                    // The same relativepath is used whether or not the name was translated, so the
                    // client always loads the file under its real name on disk.
                    list.Add(new MoviePoster.mediaFlagJSON(friendlyname, relativepath, sortname, "image", sort));
                }
            }

            // OrderBy is stable, so entries with equal keys keep the order that Directory.GetFiles
            // returned, and that order is not guaranteed to be alphabetical.
            list = list.OrderBy(o => o.Sort).ToList();

            //handle paging at the dotnet server level
            int start = 0;
            // With postersPerPage at 0 the whole list is returned.
            int end = list.Count;
            // Paging is applied after search filtering and sorting, so page numbers count only the
            // entries that matched.
            if (postersPerPage > 0)
            {
                // Pages are zero-based. With page 2 and 10 per page the slice is indexes 20 to 29,
                // and indexes past the end are skipped by the check below.
                start = page * postersPerPage;
                end = (page + 1) * postersPerPage;
            }

            List<MoviePoster.mediaFlagJSON> imagelist = new List<MoviePoster.mediaFlagJSON>();
            // The "None / Use Default" entry is always first and is not counted in the page size,
            // so a page can hold postersPerPage + 1 items.
            imagelist.Add(new MoviePoster.mediaFlagJSON("None / Use Default", "", "", "image", 0));
            // For a page past the end the loop adds nothing, and only the default entry is
            // returned.
            for (int i = start; i < end; i++)
            {
                if (i < list.Count)
                {
                    imagelist.Add(list[i]);
                }
            }
            return imagelist;
        }

        /// <summary>
        /// Lists the top level of the media store as mediaFlagJSON entries, for files whose
        /// extension is in validextensions. .mp4 files are typed as video and every other accepted
        /// file as image. The sort key is always 0, and the order is the order Directory.GetFiles
        /// returns.
        /// </summary>
        public static List<MoviePoster.mediaFlagJSON> getMediaStore(List<string> validextensions)
        {
            List<MoviePoster.mediaFlagJSON> retval = new List<MoviePoster.mediaFlagJSON>();

            //images
            //***********

            //scan image directory for images.
            List<string> files = Directory.GetFiles(MoviePoster.locations.mediaStoreLocation).ToList();
            string relativepath = "mediastore/";

            foreach (string f in files)
            {
                // Only the top level of the media store is scanned.
                FileInfo fi = new FileInfo(f);
                // FileInfo.Extension keeps the leading dot, so validextensions must hold values
                // such as ".jpg", not "jpg".
                string fileExtension = fi.Extension;

                // The extension test is case-sensitive against validextensions, so ".JPG" is
                // skipped unless it is listed.
                if (validextensions.Contains(fileExtension))
                {
                    // Path.Combine adds no separator when the first part already ends in '/', so
                    // the URL stays "mediastore/<name>" with forward slashes before the characters
                    // are encoded.
                    string relativeURL = Path.Combine(relativepath, fi.Name).Replace("'", "%27").Replace("&", "%26").Replace("#", "%23");
                    string displayName = "";
                    string type = "image";
                    try
                    {
                        displayName = Path.GetFileNameWithoutExtension(fi.Name);
                    }
                    catch
                    {
                        displayName = fi.Name;
                    }

                    // Listed extensions not named here keep the "image" type.
                    switch (fileExtension)
                    {
                        case ".jpg":
                            type = "image";
                            break;

                        case ".png":
                            type = "image";
                            break;

                        case ".mp4":
                            type = "video";
                            break;

                        case ".gif":
                            type = "image";
                            break;
                    }
                    // The encoded URL is passed both as the link and as the sort name, and the
                    // sort key is 0, so anything that orders by sort name gets URL order.
                    retval.Add(new MoviePoster.mediaFlagJSON(displayName, relativeURL, relativeURL, type, 0));
                }
            }

            return retval;
        }

        /// <summary>
        /// Deletes the cache folders of the given ids and posts one JSON status message per
        /// outcome: deleteprotected, deletelocked or deleted. Protected and locked titles are kept.
        /// Any other title's whole folder, with poster, art, trailers and .nfo, is removed
        /// recursively. Each id is handled in its own try, so one failure is logged and the
        /// remaining ids are still processed.
        /// </summary>
        public static void deleteFromCache(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, string[] imdbids)
        {
            try
            {
                string delete = "";
                foreach (string id in imdbids)
                {
                    delete = "";
                    // Duplicates made by copyPoster use "<id>_n-" folder names, so the plain id
                    // matches only the original folder. A copy has to be deleted by its own id.
                    string[] s = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, id + "-*");
                    // A folder is chosen only when exactly one folder matches. Otherwise nothing
                    // is deleted for this id.
                    if (s.Length == 1)
                    {
                        delete = (string)s.GetValue(0);
                    }
                    try
                    {
                        // When no single folder matched, delete is "" and Directory.Exists("") is
                        // false, so the id is skipped and no status message is sent.
                        if (Directory.Exists(delete))
                        {
                            string title = "";

                            bool islocked = false;
                            bool isProtected = false;
                            try
                            {
                                // If the .nfo cannot be read, the title is treated as unlocked and
                                // unprotected, and the folder is deleted.
                                PosterDisplayObject p = getPosterDisplayObjectFromCache(id, true);
                                title = p.title;
                                islocked = p.locked;
                                isProtected = p.isprotected;
                            }
                            catch { }

                            // Protected titles are checked before locked titles. Neither is
                            // deleted; each only posts a status message.
                            if (isProtected)
                            {
                                // The title is inserted into the JSON by string concatenation
                                // without escaping, so a quote in the title breaks the message.
                                string t = "{\"action\": \"deleteprotected\", \"imdbid\": \"" + id + "\", \"title\": \"" + title + "\"}";
                                messageQueue.Enqueue(new MoviePoster.statusMessage(t));
                            }
                            else
                            {
                                if (islocked)
                                {
                                    string t = "{\"action\": \"deletelocked\", \"imdbid\": \"" + id + "\", \"title\": \"" + title + "\"}";
                                    messageQueue.Enqueue(new MoviePoster.statusMessage(t));
                                }
                                else
                                {

                                    MoviePoster.PosterController.LogWriter.WriteLine("Attempting to delete '" + delete + "' ");
                                    // Forcing a collection and waiting for finalizers releases
                                    // image files still held by undisposed objects, so the
                                    // recursive delete can remove them.
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                    // With recursive set, Directory.Delete removes the folder and
                                    // everything in it. A file still open elsewhere makes it
                                    // throw; the catch below logs that, possibly after some files
                                    // were already removed.
                                    Directory.Delete(delete, true);
                                    string t = "{\"action\": \"deleted\", \"imdbid\": \"" + id + "\", \"title\": \"" + title + "\"}";

                                    // The deleted message is queued only after Directory.Delete
                                    // has returned, so it is never sent for a folder that is still
                                    // on disk.
                                    messageQueue.Enqueue(new MoviePoster.statusMessage(t));
                                }
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Failed to delete '" + delete + "' " + ee.Message);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches themoviedb TV titles twice, once with searchString as given and once with "%20"
        /// turned into spaces, merges the ids in first-seen order, and fetches full details for
        /// each. Each id costs one more request, and one failing request ends the method with the
        /// results gathered so far. Only page 1 of each search is used.
        /// </summary>
        public static List<TmdbTv> tmdbTVSearch(string searchString, string lang)
        {
            List<TmdbTv> returnResults = new List<TmdbTv>();
            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);

                //first search for the exact string
                TmdbTvSearch exactResults = tmdb.SearchTV(searchString, 1, "");

                //then search for the exact string with htmlencoded ending replaced with space
                TmdbTvSearch spacedResults = tmdb.SearchTV(searchString.Replace("%20", " "), 1, "");

                // A list keeps the ids in first-seen order: exact matches first, then the extra
                // matches from the decoded search.
                List<String> foundids = new List<String>();

                //for all exact matches
                foreach (TvResult m in exactResults.results)
                {
                    foundids.Add(m.id);
                }

                foreach (TvResult m in spacedResults.results)
                {
                    if (!foundids.Contains(m.id))
                    {
                        foundids.Add(m.id);
                    }
                }

                foreach (string id in foundids)
                {
                    // The TV ids are strings and are parsed as Int32. A non-numeric id throws, the
                    // catch logs it, and only the results gathered so far are returned.
                    returnResults.Add(tmdb.GetTVInfo(System.Convert.ToInt32(id), lang));
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error Searching themoviedb.org for: " + searchString + Environment.NewLine + e.Message);
            }

            return returnResults;
        }

        /// <summary>
        /// Searches themoviedb movies three ways and returns full details for the union of the
        /// results. The three searches use the string as given, the string with "%20" decoded to
        /// spaces, and the decoded, lowercased string with number words replaced by digits. Only
        /// page 1 of each search is used. Any failure is logged, and the list built so far is
        /// returned.
        /// </summary>
        public static List<TmdbMovie> tmdbSearch(string searchString, string lang)
        {
            // Maps the words one to twenty to digits, so that a query such as "ocean's eleven" is
            // also searched as "ocean's 11".
            Dictionary<string, string> numberslookup = new Dictionary<string, string>();
            numberslookup.Add("one","1");
            numberslookup.Add("two","2");
            numberslookup.Add("three","3");
            numberslookup.Add("four","4");
            numberslookup.Add("five","5");
            numberslookup.Add("six","6");
            numberslookup.Add("seven","7");
            numberslookup.Add("eight","8");
            numberslookup.Add("nine","9");
            numberslookup.Add("ten","10");
            numberslookup.Add("eleven","11");
            numberslookup.Add("twelve","12");
            numberslookup.Add("thirteen","13");
            numberslookup.Add("fourteen","14");
            numberslookup.Add("fifteen","15");
            numberslookup.Add("sixteen","16");
            numberslookup.Add("seventeen","17");
            numberslookup.Add("eighteen","18");
            numberslookup.Add("nineteen","19");
            numberslookup.Add("twenty","20");

            List<TmdbMovie> returnResults = new List<TmdbMovie>();
            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);

                //first search for the exact string
                TmdbMovieSearch exactResults = tmdb.SearchMovie(searchString, 1, "", null, null);

                //then search for the exact string with htmlencoded ending replaced with space
                TmdbMovieSearch spacedResults = tmdb.SearchMovie(searchString.Replace("%20", " "), 1, "", null, null);

                // then search where numbers are written out.
                string searchStringModified = searchString.Replace("%20", " ").ToLower();
                // Number words are replaced as substrings in dictionary order, so "seventeen"
                // becomes "7teen" because "seven" is replaced first. "one" inside a word such as
                // "money" also changes.
                foreach (KeyValuePair<string, string> i in numberslookup)
                {
                    searchStringModified = searchStringModified.Replace(i.Key, i.Value);
                }
                // The third search runs even when the string contained no number words, in which
                // case it repeats the decoded search in lowercase.
                TmdbMovieSearch searchResults = tmdb.SearchMovie(searchStringModified, 1, "", null, null);

                // A list rather than a set keeps first-seen order. Each Contains is a linear scan
                // over at most three result pages of ids.
                List<int> foundids = new List<int>();

                //for all exact matches
                foreach (MovieResult m in exactResults.results)
                {
                    foundids.Add(m.id);
                }

                // for all spaced matches we haven't seen yet
                foreach (MovieResult m in spacedResults.results)
                {
                    if (!foundids.Contains(m.id))
                    {
                        foundids.Add(m.id);
                    }
                }

                // for all searchstring matches we haven't seen yet
                foreach (MovieResult m in searchResults.results)
                {
                    if (!foundids.Contains(m.id))
                    {
                        foundids.Add(m.id);
                    }
                }

                // Each found id costs one more request. Ids appear in order: exact matches, then
                // space-decoded matches, then digit-substituted matches.
                foreach (int id in foundids)
                {
                    // Details are requested with an empty language argument rather than lang, even
                    // though the Tmdb instance itself was created with lang.
                    returnResults.Add(tmdb.GetMovieInfo(id, ""));
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error Searching themoviedb.org for: " + searchString + Environment.NewLine + e.Message);
            }

            return returnResults;
        }

        /// <summary>
        /// Makes a 100-pixel-high thumbnail of the title's banner in the web folder, under the
        /// banner's own file name. It returns true only when a new file was written. An existing
        /// file, a missing banner or any error returns false, and errors are logged.
        /// </summary>
        public static bool saveExtraArtThumb(PosterDisplayObject pdo)
        {
            bool saved = false;
            try
            {
                //save banner image
                char[] charsToTrim = { '/' };
                // Leading slashes are trimmed because Path.Combine returns its second argument
                // unchanged when that argument is rooted, which would put the file outside the web
                // folder. A null banner throws here, and the error is logged.
                string bannerFile = pdo.banner.TrimStart(charsToTrim);
                string dir = Path.Combine(MoviePoster.locations.weblocation, bannerFile);
                if (!File.Exists(dir))
                {
                    // The source folder name is rebuilt from the id and the title through
                    // MakeValidFileName. It matches only when the title is the same as when the
                    // folder was created; otherwise FromFile throws and the error is logged.
                    System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(Path.Combine(MoviePoster.locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title)), bannerFile));

                    // With height fixed at 100, the width is width ÷ height × 100, rounded down.
                    int percentage = 100;
                    int newHeight = percentage;
                    // The thumbnail is scaled to a fixed height of 100 pixels with the aspect
                    // ratio kept. For example, a 1000x1500 source gives floor(1000 / (1500/100)) =
                    // 66 pixels wide.
                    int newWidth = Convert.ToInt32(Math.Floor((Convert.ToDouble(image.Width) / (Convert.ToDouble(image.Height) / Convert.ToDouble(percentage)))));

                    // Bitmap needs positive sizes. A source more than 100 times taller than it is
                    // wide gives width 0, and the constructor's exception is logged.
                    System.Drawing.Image thumb = new System.Drawing.Bitmap(newWidth, newHeight);
                    System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(thumb);
                    graphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                    // The file name is used as given, but the data is written in BMP format
                    // whatever the extension says.
                    thumb.Save(dir, System.Drawing.Imaging.ImageFormat.Bmp);
                    // Image.FromFile keeps the source file locked until the image is disposed, so
                    // disposing it here releases the cached banner for later moves or deletes.
                    graphic.Dispose();
                    image.Dispose();
                    thumb.Dispose();
                    saved = true;
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error saving extraArt thumbs to web folder: " + e.Message);
            }
            return saved;
        }

        /// <summary>
        /// Chooses which cached titles to delete. Ids on any custom list, titles rated at or above
        /// autoPurgeProtectRating, and locked or protected titles are exempt. The rest qualify when
        /// their .nfo was last written more than daysToKeepPosters days ago; they are taken oldest
        /// first, while more than minimumPosters titles are still counted. Any error returns the
        /// ids chosen up to that point.
        /// </summary>
        private static List<string> getMoviesToPurge(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue)
        {
            List<string> retval = new List<string>();
            try
            {
                List<string> protectedids = new List<string>();
                List<string> purgelist = new List<string>();
                // The starting count is one entry for every .nfo found anywhere in the cache,
                // including titles that later turn out to be protected.
                List<MoviePosterCommon.posterListObject> cacheobjects = getPosterDisplayListFromCache();
                foreach (posterListObject p in cacheobjects)
                {
                    purgelist.Add(p.posterid);
                }

                // get all the ids in all of my custom lists and add them to the protected list
                List<string> lists = MoviePoster.CustomLists.getCustomLists();
                // Every custom list is loaded through customList, and its items are resolved only
                // so their posterids can be collected.
                foreach (string l in lists)
                {
                    // Ids on any custom list are protected from purging.
                    MoviePoster.customList list = new MoviePoster.customList(Path.Combine(MoviePoster.locations.listLocation, l + ".txt"));
                    List<posterListObject> items = list.getPosterDisplayObjectsList(messageQueue);
                    foreach (posterListObject i in items)
                    {
                        try
                        {
                            protectedids.Add(i.posterid);
                        }
                        catch
                        {
                        }
                    }
                }

                foreach (string id in purgelist)
                {
                    // Each cached title's .nfo is fully parsed again here, once per title. An
                    // unreadable file gives an empty object whose locked and protected flags are
                    // false.
                    PosterDisplayObject p = getPosterDisplayObjectFromCache(id, false);
                    // A userRating at or above autoPurgeProtectRating keeps a title. Unrated
                    // titles read as 0, so a threshold of 0 protects everything.
                    if (p.userRating >= MoviePoster.Properties.Settings.Default.autoPurgeProtectRating)
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine(p.imdbid + " - " + p.title + " Has a user rating of " + p.userRating + " and will not be purged from the cache.");
                        protectedids.Add(id);
                    }
                    else if (p.locked)
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine(p.imdbid + " - " + p.title + " is LOCKED and will not be purged from the cache.");
                        protectedids.Add(id);
                    }
                    else if (p.isprotected)
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine(p.imdbid + " - " + p.title + " is PROTECTED and will not be purged from the cache.");
                        protectedids.Add(id);
                    }
                }

                // The list is ordered by .nfo last write time, not folder creation time. Any
                // updateNFO or cache* call that saves the file resets a title's age.
                List<FileInfo> l1 = new DirectoryInfo(MoviePoster.locations.movieCacheLocation).
                    GetFiles("*.nfo", SearchOption.AllDirectories).OrderBy(t => t.LastWriteTime).ToList<FileInfo>();

                // Ages are measured from one fixed moment, so every file is compared against the
                // same time even when the loop runs for a while.
                DateTime now = DateTime.Now;
                foreach (FileInfo file in l1)
                {
                    // Candidates are visited oldest write time first, and purging stops once the
                    // remaining count drops to minimumPosters. Protected titles stay in purgelist,
                    // so they still count toward that floor.
                    if (purgelist.Count > MoviePoster.Properties.Settings.Default.minimumPosters)
                    {
                        try { 
                            // TotalDays is fractional. With daysToKeepPosters at 30, a file
                            // written 30.5 days ago qualifies and one written 29.9 days ago does
                            // not.
                            if (now.Subtract(file.LastWriteTime).TotalDays > MoviePoster.Properties.Settings.Default.daysToKeepPosters)
                            {
                                // The .nfo file name without its extension is the poster id. This
                                // matches the "<id>.nfo" naming used by writeNFO and updateNFO.
                                string imdbid = Path.GetFileNameWithoutExtension(file.Name);
                                // An id protected by rating or by a flag was added under the same
                                // file-name id, so both kinds of protection are checked against
                                // the same key here.
                                if (!protectedids.Contains(imdbid))
                                {
                                    retval.Add(imdbid);
                                    // Removing the id lowers the count tested above. With 105
                                    // titles and minimumPosters at 100, at most 5 ids are chosen,
                                    // even when more are old enough.
                                    purgelist.Remove(imdbid);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
            return retval;
        }

        /// <summary>
        /// Logs the start, computes the purge list, logs each chosen id, and hands them all to
        /// deleteFromCache, which sends one status message per title. Errors are swallowed, so the
        /// completion line is logged whatever happened.
        /// </summary>
        public static void purgeCache(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue)
        {
            MoviePoster.PosterController.LogWriter.WriteLine("purging cache started");
            try
            {
                List<string> purgelist = getMoviesToPurge(messageQueue);
                foreach (string i in purgelist)
                {
                    MoviePoster.PosterController.LogWriter.WriteLine(i + " will be purged.");
                }
                // Deletion still honours the locked and protected flags, which were already
                // excluded above.
                deleteFromCache(messageQueue, purgelist.ToArray<string>());
            }
            catch
            {
            }
            MoviePoster.PosterController.LogWriter.WriteLine("purging cache completed");
        }

        /// <summary>
        /// Encodes im as JPEG into the web folder under filename, unless a file with that name
        /// already exists. It returns filename unchanged in every case. A null image writes
        /// nothing, and callers get the name back either way, so they cannot tell from the result
        /// whether the file exists.
        /// </summary>
        public static string saveWebPoster(BitmapImage im, string filename)
        {
            string filename2 = filename;
            string authPath = Path.Combine(MoviePoster.locations.weblocation, filename2);
            if (!File.Exists(authPath))
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                if (im != null)
                {
                    encoder.Frames.Add(BitmapFrame.Create(im));
                    // FileMode.Create would overwrite, but the File.Exists check above means this
                    // only ever writes new files.
                    using (var fileStream = new System.IO.FileStream(authPath, System.IO.FileMode.Create))
                    { encoder.Save(fileStream); }
                }
            }

            return filename2;
        }

        /// <summary>
        /// Makes a 100-pixel-high thumbnail of the cached poster in the web folder, named after the
        /// poster. It looks first in the "&lt;id&gt;-&lt;title&gt;" folder and falls back to the
        /// first "&lt;id&gt;-*" folder. Returns true only when a new file was written; errors are
        /// printed to the console and give false.
        /// </summary>
        public static bool saveLocalThumb(PosterDisplayObject pdo)
        {
            bool saved = false;
            try
            {
                //save thumb lowres
                char[] charsToTrim = { '/' };
                // GetFileName keeps only the last path part, so a URL-style "/abc.jpg" and a local
                // "poster_abc.jpg" both give a plain file name.
                string thumbfile = Path.GetFileName(pdo.thumbnail);
                thumbfile = thumbfile.TrimStart(charsToTrim);
                string dir = Path.Combine(MoviePoster.locations.weblocation, thumbfile);
                if (!File.Exists(dir))
                {
                    try
                    {
                        string folder = Path.Combine(MoviePoster.locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title));
                        // The fallback covers a cache folder whose title part no longer matches
                        // the current title once it has gone through MakeValidFileName.
                        if (!Directory.Exists(folder))
                        {
                            List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, pdo.imdbid + "-*").ToList();
                            if (movielocation.Count > 0)
                            {
                                folder = movielocation[0];
                            }
                        }
                        System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(folder, thumbfile));

                        int percentage = 100;
                        int newHeight = percentage;
                        // This uses the same 100-pixel-high scaling as saveExtraArtThumb. A
                        // 2000x3000 poster becomes 66x100.
                        int newWidth = Convert.ToInt32(Math.Floor((Convert.ToDouble(image.Width) / (Convert.ToDouble(image.Height) / Convert.ToDouble(percentage)))));

                        System.Drawing.Image thumb = new System.Drawing.Bitmap(newWidth, newHeight);
                        System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(thumb);
                        graphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                        thumb.Save(dir, System.Drawing.Imaging.ImageFormat.Bmp);
                        graphic.Dispose();
                        image.Dispose();
                        thumb.Dispose();
                        saved = true;
                    }
                    catch(Exception x)
                    {
                        Console.WriteLine(x.Message);
                    }
                }
            }
            catch{
            }
            return saved;
        }

        /// <summary>
        /// Writes the web-folder thumbnail for a title. It prefers a preview fetched through
        /// ImageGetter and saved as JPEG. When no preview comes back, or the fetch or encoding
        /// throws, the cached local poster is resized to 100 pixels high instead. Returns true when
        /// a file was written; an existing file returns false without any work.
        /// </summary>
        public static bool saveWebThumb(PosterDisplayObject pdo, string lang)
        {
            bool saved = false;

            //save thumb lowres
            char[] charsToTrim = { '/' };
            string thumbfile = Path.GetFileName(pdo.thumbnail);
            thumbfile = thumbfile.TrimStart(charsToTrim);
            string dir = Path.Combine(MoviePoster.locations.weblocation, thumbfile);
            if (!File.Exists(dir))
            {
                try
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    // In cacheMovie this runs after thumbnail has been set to the local "poster_"
                    // name. That name is what is passed here, and the fallbacks below read the
                    // poster that was just saved under it.
                    var thumbnail = MoviePoster.ImageGetter.getPreviewThumbnailFromTMDB(pdo.thumbnail, lang);
                    if (thumbnail != null)
                    {
                        encoder.Frames.Add(BitmapFrame.Create(thumbnail));

                        using (var fileStream = new System.IO.FileStream(dir, System.IO.FileMode.Create))
                        {
                            encoder.Save(fileStream);
                            saved = true;
                        }
                    }
                    else
                    {
                        // The fallback folder is rebuilt from the id and the title only, without
                        // the "<id>-*" search that saveLocalThumb uses.
                        System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(Path.Combine(MoviePoster.locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title)), thumbfile));

                        int percentage = 100;
                        int newHeight = percentage;
                        // This is the fallback used when no preview could be fetched from
                        // themoviedb. It rescales the locally cached poster to a height of 100
                        // pixels.
                        int newWidth = Convert.ToInt32(Math.Floor((Convert.ToDouble(image.Width) / (Convert.ToDouble(image.Height) / Convert.ToDouble(percentage)))));

                        System.Drawing.Image thumb = new System.Drawing.Bitmap(newWidth, newHeight);
                        System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(thumb);
                        graphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                        thumb.Save(dir, System.Drawing.Imaging.ImageFormat.Bmp);
                        graphic.Dispose();
                        image.Dispose();
                        thumb.Dispose();
                        saved = true;
                    }
                }
                catch (Exception x)
                {
                    Console.WriteLine(x.Message);
                    // If the download or encoding above throws, the local poster is rescaled
                    // instead. An exception here is not caught and propagates to the caller.
                    System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(Path.Combine(MoviePoster.locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title)), thumbfile));

                    int percentage = 100;
                    int newHeight = percentage;
                    int newWidth = Convert.ToInt32(Math.Floor((Convert.ToDouble(image.Width) / (Convert.ToDouble(image.Height) / Convert.ToDouble(percentage)))));

                    System.Drawing.Image thumb = new System.Drawing.Bitmap(newWidth, newHeight);
                    System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(thumb);
                    graphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                    thumb.Save(dir, System.Drawing.Imaging.ImageFormat.Bmp);
                    graphic.Dispose();
                    image.Dispose();
                    thumb.Dispose();
                    saved = true;
                }
            }
            return saved;
        }

        /// <summary>
        /// Writes a copy of any local image into the web folder as "&lt;hash&gt;.jpg", either
        /// scaled to 100 pixels high or at full size. There is no catch, so a missing or unreadable
        /// source, or a failed save, throws to the caller.
        /// </summary>
        public static void saveUserThumb(string source, string hash, bool fullsize)
        {
            // The cache key is the hash argument, so an existing "<hash>.jpg" is never
            // regenerated, even when fullsize differs.
            string dir = Path.Combine(MoviePoster.locations.weblocation, hash + ".jpg");

            if (!File.Exists(dir))
            {
                System.Drawing.Image image = System.Drawing.Image.FromFile(source);

                int percentage = 100;
                int newHeight = percentage;
                // The 100-pixel-high size is computed first and then overridden when fullsize is
                // set. For example, a 1920x1080 source gives 177x100, or 1920x1080 when fullsize
                // is true.
                int newWidth = Convert.ToInt32(Math.Floor((Convert.ToDouble(image.Width) / (Convert.ToDouble(image.Height) / Convert.ToDouble(percentage)))));

                if (fullsize)
                {
                    newHeight = image.Height;
                    newWidth = image.Width;
                }

                System.Drawing.Image thumb = new System.Drawing.Bitmap(newWidth, newHeight);
                System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(thumb);
                graphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                // Full-size copies are also redrawn onto a new bitmap, so even they are re-encoded
                // rather than copied byte for byte.
                thumb.Save(dir, System.Drawing.Imaging.ImageFormat.Bmp);
                graphic.Dispose();
                image.Dispose();
                thumb.Dispose();
            }
        }

        /// <summary>
        /// Returns filename when no file of that name exists. Otherwise it tries "name(1).ext",
        /// "name(2).ext" and so on until a name is free. For example, "a.jpg" with a.jpg and
        /// a(1).jpg present becomes "a(2).jpg". As an extension method, it is called on the path
        /// string itself.
        /// </summary>
        private static string GetNextFilename(this string filename)
        {
            var i = 1;
            var directoryName = Path.GetDirectoryName(filename);
            var fileNameTemplate = Path.GetFileNameWithoutExtension(filename) + "{0}";
            var extension = Path.GetExtension(filename);

            while (File.Exists(filename))
            {
                filename = Path.Combine(
                  directoryName,
                  string.Format(fileNameTemplate, "(" + (i++) + ")") + extension);
            }

            return filename;
        }

        /// <summary>
        /// Finds a free sibling folder name for a copy of an "&lt;id&gt;-&lt;title&gt;" cache
        /// folder by adding "_1", "_2" and so on to the id. A path that does not exist yet is
        /// returned unchanged, because the loop runs only while the candidate exists.
        /// </summary>
        private static string GetNextDirName(this string filename)
        {
            var i = 1;
            DirectoryInfo di = new DirectoryInfo(filename);
            var directoryName = Path.GetDirectoryName(filename);
            string dirName = di.Name;
            // The folder name must contain '-' (id-title form), otherwise Substring throws.
            // dirName2 keeps the dash and the title, for example "-Alien".
            string dirName1 = dirName.Substring(0,dirName.IndexOf('-'));
            string dirName2 = dirName.Substring(dirName.IndexOf('-'),dirName.Length - dirName.IndexOf('-'));
            // Any existing "_n" suffix is removed before renumbering. For "tt0078748_2-Alien" the
            // candidates become "tt0078748_1-Alien", "tt0078748_2-Alien" and so on, until one does
            // not exist.
            string id = dirName1.Contains('_') ? dirName1.Substring(0, dirName1.IndexOf('_')) : dirName1;
            var fileNameTemplate = id + "{0}";
            while (Directory.Exists(filename))
            {
                filename = Path.Combine(
                  directoryName,
                  string.Format(fileNameTemplate, "_" + (i++)) + dirName2);
            }

            return filename;
        }

        /// <summary>
        /// Duplicates a cached title into a new "&lt;id&gt;_n-&lt;title&gt;" folder. All subfolders
        /// and files are copied, file names containing the old id are rewritten to the new one, the
        /// copy's &lt;id&gt; element is set to the new id, and a "cached" status message is posted.
        /// Because the copy has its own id, it can be rated, locked or deleted separately from the
        /// original.
        /// </summary>
        public static void copyPoster(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, string id)
        {
            string path = "";
            List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, id + "-*").ToList();
            if (movielocation.Count > 0)
            {
                path = movielocation[0];
            }

            // When no folder matches the id, path stays empty and the steps below throw. This
            // method has no catch.
            string destination = GetNextDirName(path);

            DirectoryInfo newFolder = new DirectoryInfo(destination);
            string newid = newFolder.Name;
            // The new id is the folder name up to its first '-'; for example "tt0078748_1" from
            // "tt0078748_1-Alien".
            string newId1 = newid.Substring(0, newid.IndexOf('-'));

            //create dir heirarchy
            Directory.CreateDirectory(destination);
            foreach (string dirPath in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
            {
                // Every subfolder is recreated under the destination before any file is copied, so
                // File.Copy below always finds its target folder.
                Directory.CreateDirectory(dirPath.Replace(path, destination));
            }

            foreach (string newPath in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
            {
                //rename old id to new
                string dest = newPath.Replace(path, destination);
                // Files are renamed by replacing "<oldid>-" and "<oldid>." in the full destination
                // path, so the copied .nfo becomes "<newid>.nfo". The id inside the file is
                // updated separately below.
                File.Copy(newPath, dest.Replace(id + "-", newId1 + "-").Replace(id + ".", newId1 + "."));
            }

            //update nfo
            string nfoFile = "";
            // The copied .nfo was renamed by the rule above, so it is looked for under the new id.
            if (File.Exists(Path.Combine(destination, newId1 + ".nfo")))
            {
                nfoFile = Path.Combine(destination, newId1 + ".nfo");
            }

            if (!FilePathHasInvalidChars(nfoFile) && File.Exists(nfoFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(nfoFile);
                XmlNode MovieNode = doc.SelectSingleNode("movie");
                // The <id> element must exist. Without it the copy keeps the source id and the
                // lookups that go through the folder name would disagree with the file.
                MovieNode.SelectSingleNode("id").InnerText = newId1;
                doc.Save(nfoFile);

                // The title is read from the copy after saving, and it matches the original's
                // title.
                string title = MovieNode.SelectSingleNode("title").InnerText;

                string t = "{\"action\": \"cached\", \"imdbid\": \"" + newId1 + "\", \"title\": \"" + title + "\"}";
                messageQueue.Enqueue(new MoviePoster.statusMessage(t));
            }
        }

        /// <summary>
        /// Stores one title in MovieCacheFolder. The poster is saved as "poster_&lt;name&gt;" and
        /// the optional fanart as "fanart_&lt;name&gt;", and the object's thumbnail and background
        /// switch to those local names. Then the web thumbnail is made, writeNFO creates the .nfo,
        /// and ratings, extra art and extra info are added to it. A "cached" status message
        /// follows. Any error is logged and stops the remaining steps.
        /// </summary>
        public static void cacheMovie(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, PosterDisplayObject display, string MovieCacheFolder, string lang)
        {
            try
            {
                // Titles without an id are ignored, because every file and folder name below is
                // built from it.
                if (display.imdbid != null && display.imdbid.Length > 0)
                {
                    Console.WriteLine("Saving PosterObject " + display.imdbid + " to cache.");
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();

                    // Get filename for poster
                    string filename = Path.GetFileName(display.thumbnail);
                    // The cached poster is stored as "poster_<name>" and display.thumbnail is
                    // rewritten to that local name, so the .nfo written later points at the local
                    // file.
                    string path = Path.Combine(MovieCacheFolder, "poster_" + filename.TrimStart(new char[] { '/' }));

                    // Get poster image if we don't have one
                    if (display.poster == null)
                    {
                        // The poster may already be set, as cacheMovieFromTMDB and
                        // cacheTVSshowFromTMDB do before calling; otherwise it is downloaded here.
                        // A null result makes BitmapFrame.Create throw below, and the outer catch
                        // then logs the error and skips caching the title.
                        display.poster = MoviePoster.ImageGetter.getThumbnailFromTMDB(display.thumbnail, lang);
                    }

                    // Create JPG from poster image
                    encoder.Frames.Add(BitmapFrame.Create(display.poster));

                    // Save JPG to disk
                    if (!Directory.Exists(MovieCacheFolder))
                    {
                        Directory.CreateDirectory(MovieCacheFolder);
                    }

                    // FileMode.Create overwrites an existing poster file, so caching a title again
                    // replaces its poster.
                    using (var fileStream = new FileStream(path, FileMode.Create))
                    { encoder.Save(fileStream); }

                    // Update the cached display object's thumbnail to the local poster file
                    display.thumbnail = "poster_" + filename.TrimStart(new char[] { '/' });

                    // Repeat process for background image
                    if (!string.IsNullOrEmpty(display.background))
                    {
                        try
                        {
                            // filename is reused for the fanart name; the poster name has already
                            // been stored in thumbnail.
                            filename = Path.GetFileName(display.background);

                            // Create encoder to create JPG from fanart image
                            encoder = new JpegBitmapEncoder();

                            path = Path.Combine(MovieCacheFolder, "fanart_" + filename.TrimStart(new char[] { '/' }));

                            // Get background fanart image if we don't have one
                            if (display.fanartImage == null)
                            {
                                display.fanartImage = MoviePoster.ImageGetter.getThumbnailFromTMDB(display.background, lang);
                            }

                            // If the fanart cannot be fetched, background keeps its remote path
                            // and no file is written for it.
                            if (display.fanartImage != null)
                            {
                                encoder.Frames.Add(BitmapFrame.Create(display.fanartImage));

                                if (!Directory.Exists(MovieCacheFolder))
                                {
                                    Directory.CreateDirectory(MovieCacheFolder);
                                }

                                using (var fileStream = new FileStream(path, FileMode.Create)) { encoder.Save(fileStream); }

                                display.background = "fanart_" + filename.TrimStart(new char[] { '/' });
                            }
                        }
                        catch(Exception e)
                        {
                            // A fanart failure is only printed, and caching the poster and .nfo
                            // carries on.
                            Console.WriteLine("Error saving background : " + e.Message);
                            Console.WriteLine("path : " + display.background);
                        }
                    }

                    // The order matters: writeNFO recreates the .nfo from scratch, and the rating,
                    // extra art and extra info calls then add their fields to that fresh file.
                    saveWebThumb(display, lang);
                    display.updateRottenTomatoesInfo();
                    // The .nfo is always named after the full id, including any "_n" suffix, which
                    // matches how the other methods locate it.
                    writeNFO(display, Path.Combine(MovieCacheFolder, display.imdbid + ".nfo"));
                    cacheRatingInfo(display, Path.Combine(MovieCacheFolder, display.imdbid + ".nfo"));

                    // Save extra artwork from fanart tv
                    if (display.imdbid.StartsWith("gdb"))
                    {
                        // Ids starting with "gdb" are games. Their logo and background come from
                        // the display object itself instead of fanart.tv.
                        cacheExtraGameArt(display, MovieCacheFolder);
                    }
                    else
                    {
                        cacheExtraArt(display.imdbid, MovieCacheFolder, lang);
                    }

                    cacheExtraMovieInfo(display, Path.Combine(MovieCacheFolder, display.imdbid + ".nfo"));
                    Console.WriteLine(display.imdbid + " - " + display.title + " has been saved.");

                    // The title is concatenated into JSON without escaping. messageQueue may be
                    // null, as it is for calls that need no status message.
                    string t = "{\"action\": \"cached\", \"imdbid\": \"" + display.imdbid + "\", \"title\": \"" + display.title + "\"}";
                    if (messageQueue != null)
                    {
                        messageQueue.Enqueue(new MoviePoster.statusMessage(t));
                    }
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error saving " + display.imdbid + "-" + display.title + "to the cache. - " + e.Message);
            }
        }

        /// <summary>
        /// Replaces characters that Windows does not allow in file names, so a title can become
        /// part of a cache folder name. Every place that rebuilds a folder path from a title goes
        /// through this method, so the computed paths all agree.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            // Regex.Escape lets the forbidden characters sit inside a [...] character class. The
            // set comes from Path.GetInvalidFileNameChars: backslash, slash, colon, asterisk,
            // question mark, double quote, angle brackets, pipe and control characters.
            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            // The first alternative removes trailing dots, which Windows drops from folder names.
            // Keeping them would make the created folder differ from the computed path.
            string invalidReStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            // Runs of invalid file-name characters, and a run of dots ending the string, each
            // become a single "-". For example, "Who? What." becomes "Who- What-".
            return System.Text.RegularExpressions.Regex.Replace(name, invalidReStr, "-");
        }

        /// <summary>
        /// Downloads a YouTube trailer into the title's cache folder when DownloadTrailersToCache
        /// is on and trailerURL is longer than 7 characters. It blocks, polling every 500 ms, until
        /// the downloader reports completion, then checks for the expected file. If the file is
        /// missing and the format has a lower fallback, it calls itself with that format. A
        /// "trailersaved" message is posted on success, and all errors are swallowed.
        /// </summary>
        public static void downloadtrailer(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, PosterDisplayObject display, MoviePoster.YouTubeFmt format, string extParams)
        {
            try
            {
                if (MoviePoster.Properties.Settings.Default.DownloadTrailersToCache && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    MoviePoster.PosterController.LogWriter.WriteLine("Preparing to download trailer for " + display.title);

                    string trailerurl = display.trailerURL;
                    // A bare video id is turned into an embed-style URL. Any value already
                    // containing the full host is left alone.
                    if (!trailerurl.Contains("http://www.youtube.com/"))
                    {
                        trailerurl = "http://www.youtube.com/v/" + trailerurl;
                    }

                    MoviePoster.TrailerDownloader t = new MoviePoster.TrailerDownloader();

                    string movieFolder = Path.Combine(MoviePoster.locations.movieCacheLocation, display.imdbid + "-" + MakeValidFileName(display.title));
                    if (!Directory.Exists(movieFolder))
                    {
                        Directory.CreateDirectory(movieFolder);
                    }

                    // The %(id)s, %(resolution)s and %(ext)s placeholders are passed through to
                    // the downloader. MakeValidFileName leaves '%', '(', ')' and '[' ']' in place.
                    string savename = Path.Combine(movieFolder, MakeValidFileName(display.imdbid + "-" + display.title + "-%(id)s-[%(resolution)s]-trailer.%(ext)s"));
                    // The expected output name is computed before the download so the result can
                    // be checked afterwards; the downloader fills in the placeholders in savename.
                    string filename = t.getOutputFilename(trailerurl, savename, format, extParams);
                    t.SaveYouTubeStream(trailerurl, savename, format, extParams);

                    //wait for the file to finish downloading.
                    while (!t.isDownloadComplete)
                    {
                        // This blocks the calling thread for the whole download. The loop ends
                        // only when isDownloadComplete becomes true, and there is no timeout.
                        System.Threading.Thread.Sleep(500);
                    }

                    if (File.Exists(filename))
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Trailer for " + display.title + " has been saved to the cache.");
                        string message = "{\"action\": \"trailersaved\", \"imdbid\": \"" + display.imdbid + "\", \"title\": \"" + display.title + "\"}";
                        messageQueue.Enqueue(new MoviePoster.statusMessage(message));
                    }
                    else
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine(format + " Trailer for " + display.title + " was not saved.");

                        //try download low quality version
                        if (format.NextLowestFmt != 0)
                        {
                            MoviePoster.PosterController.LogWriter.WriteLine("Trying to download " + format.NextLowestFmt + " for " + display.title);
                            MoviePoster.YouTubeFmt fmt = MoviePoster.YouTubeFormats.getFormatFromCode(format.NextLowestFmt);
                            // Each retry reruns the whole method with the next lower format, so
                            // the recursion depth equals the length of the fallback chain. It
                            // stops when NextLowestFmt is 0.
                            downloadtrailer(messageQueue, display, fmt, extParams);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the full getLocalTailer search, including its log lines, only to test whether it
        /// finds a file.
        /// </summary>
        public static bool hasLocalTrailer(string imdbid)
        {
            return (getLocalTailer(imdbid) != null);
        }

        /// <summary>
        /// Returns the path of a downloaded trailer for a cached title, or null. When several
        /// "&lt;id&gt;*-trailer.*" files are in the title folder, partial downloads are skipped and
        /// an .mp4 is preferred; otherwise the first file found is kept.
        /// </summary>
        public static string getLocalTailer(string imdbid)
        {
            string retval = null;
            try
            {
                string movieFolder = "";
                // The first folder matching "<id>-*" is used. Duplicate copies use "<id>_n-*" and
                // do not match here.
                List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdbid + "-*").ToList();
                if (movielocation.Count > 0)
                {
                    movieFolder = movielocation[0];
                }
                // With no matching folder, movieFolder is "", GetFiles throws on the empty path,
                // and the catch turns that into a null result.
                string[] files = Directory.GetFiles(movieFolder, imdbid + "*-trailer.*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    // Names containing ".part" are skipped because they are downloads still in
                    // progress.
                    if (!file.ToLower().Contains(".part"))
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Found Local Trailer for " + imdbid + " | " + new FileInfo(file).Name);
                        if (string.IsNullOrEmpty(retval))
                        {
                            retval = file;
                            getResolutionFromTrailerFile(retval);
                        }
                        else if (!retval.ToLower().EndsWith(".mp4") && file.ToLower().EndsWith(".mp4"))
                        {
                            // A later .mp4 replaces an earlier non-.mp4 pick. Between two .mp4
                            // files, the first one found stays.
                            getResolutionFromTrailerFile(retval);
                            retval = file;
                        }
                    }
                }
            }
            catch
            {
            }

            return retval;
        }

        /// <summary>
        /// Reads a resolution tag such as "[720p]" from a trailer path, or returns "" when there is
        /// none.
        /// </summary>
        private static string getResolutionFromTrailerFile(string filename)
        {
            string resolution = "";
            // The resolution is the text inside the first [...] in the full path. For
            // "x-[720p]-trailer.mp4" this gives "720p".
            int start = filename.IndexOf("[") + 1;
            int end = filename.IndexOf("]");
            // IndexOf returns -1 when a bracket is missing, so start becomes 0 or end becomes -1
            // and the test fails. A ']' before the first '[' gives a negative length, Substring
            // throws, and the catch returns "".
            if (start > 0 && end > 0)
            {
                try
                {
                    // The path is lowercased before cutting, so "[720P]" gives "720p".
                    resolution = filename.ToLower().Substring(start, end - start);
                }
                catch { }
            }

            return resolution;
        }

        /// <summary>
        /// For a user image, finds a trailer next to it whose name begins with the image's base
        /// name. For example, "intro.jpg" matches "intro-trailer.mp4" and also
        /// "intro2-trailer.mp4". Partial downloads are skipped, the last match found is returned,
        /// and any error gives null.
        /// </summary>
        public static string getLocalCustomTailer(string imagelocation)
        {
            string retval = null;
            try
            {
                FileInfo imageFile = new FileInfo(imagelocation);
                string path = imageFile.DirectoryName;
                string imdbid = imageFile.Name;
                // Replacing the extension text anywhere in the name can also cut it from the
                // middle, for example "a.jpg.jpg".
                imdbid = imdbid.Replace(imageFile.Extension, "");

                string[] files = Directory.GetFiles(path, imdbid + "*-trailer.*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    if (!file.ToLower().Contains(".part"))
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Found Local Trailer for " + imagelocation);
                        retval = file;
                    }
                }
            }
            catch
            {
            }

            return retval;
        }

        /// <summary>
        /// Runs the full getLocalMotionPoster search, including its log lines, only to test whether
        /// it finds a file.
        /// </summary>
        public static bool hasLocalMotionPoster(string imdbid)
        {
            return (getLocalMotionPoster(imdbid) != null);
        }

        /// <summary>
        /// Uses the cache folder's creation time as the date the title was added. A duplicate made
        /// by copyPoster gets its own creation time, from when it was copied.
        /// </summary>
        public static DateTime getDateAdded(string imdbid)
        {
            DateTime retval = new DateTime();
            try
            {
                string movieFolder = "";
                List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdbid + "-*").ToList();
                if (movielocation.Count > 0)
                {
                    movieFolder = movielocation[0];
                }

                DirectoryInfo folderinfo = new DirectoryInfo(movieFolder);

                // A missing folder gives the creation time of an empty path or throws. Either way
                // the result falls back to DateTime's default value.
                retval = folderinfo.CreationTime;
            }
            catch
            { }

            return retval;
        }

        /// <summary>
        /// Returns the motion poster file in the title's cache folder, or null. Partial downloads
        /// are skipped. With no matching folder, GetFiles on "" throws and the catch returns null.
        /// </summary>
        public static string getLocalMotionPoster(string imdbid)
        {
            string retval = null;
            try
            {
                string movieFolder = "";
                List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdbid + "-*").ToList();
                if (movielocation.Count > 0)
                {
                    movieFolder = movielocation[0];
                }

                // Unlike the trailer lookup, any "*-motionposter.*" file in the folder matches.
                // The last file found is returned.
                string[] files = Directory.GetFiles(movieFolder, "*-motionposter.*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    if (!file.ToLower().Contains(".part"))
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Found Local motionposter for " + imdbid);
                        retval = file;
                    }
                }
            }
            catch
            {
            }

            return retval;
        }

        /// <summary>
        /// Finds a motion poster next to a user image whose name starts with the image's base name
        /// and contains "-motionposter."; for example "intro.jpg" matches "intro-motionposter.gif".
        /// The last non-partial match wins, and errors give null.
        /// </summary>
        public static string getLocalCustomMotionPoster(string imagelocation)
        {
            string retval = null;
            try
            {
                FileInfo imageFile = new FileInfo(imagelocation);
                string path = imageFile.DirectoryName;
                string imdbid = imageFile.Name;
                imdbid = imdbid.Replace(imageFile.Extension, "");

                string[] files = Directory.GetFiles(path, imdbid + "*-motionposter.*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    if (!file.ToLower().Contains(".part"))
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Found motionposter for " + imagelocation);
                        retval = file;
                    }
                }
            }
            catch
            {
            }

            return retval;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            // The list is shuffled in place. With 0 or 1 items the loop never runs and nothing
            // changes.
            int n = list.Count;
            // A new Random per call is seeded from the clock, so two calls in quick succession can
            // produce the same order.
            Random rnd = new Random();
            while (n > 1)
            {
                // The value is already below n, so the modulo does not change it. This is a
                // Fisher–Yates pass that swaps a random earlier-or-same slot into position n-1.
                int k = (rnd.Next(0, n) % n);
                n--;
                // The three-step swap exchanges the chosen slot with the last unshuffled one,
                // which then stays fixed as n shrinks.
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// A title counts as cached only when a "&lt;id&gt;-*" folder exists and holds
        /// "&lt;id&gt;.nfo". Any error, such as a missing cache location, gives false.
        /// </summary>
        public static bool isCached(string imdbID)
        {
            bool retval = false;
            try
            {
                string[] x = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdbID + "-*");
                if (x.Length == 0)
                {
                    retval = false;
                }
                else 
                {
                    // A folder without its .nfo does not count as cached. Only the first matching
                    // folder is checked.
                    retval = File.Exists(Path.Combine(x[0], imdbID + ".nfo")); 
                }
            }
            catch
            {
            }

            return retval;
        }

        /// <summary>
        /// Returns the MD5 of the ASCII bytes of input as an uppercase hex string. The same input
        /// always gives the same string, so it can serve as a file-name key.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Non-ASCII characters are encoded as '?' before hashing, so inputs that differ only
            // in those characters hash alike.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            // MD5 always yields 16 bytes, so the loop below appends 16 two-character pairs, 32
            // characters in all.
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" produces uppercase hex, so the result is always 32 characters, for example
                // "D41D8CD9…" style output.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collects the top-level .jpg, .png, .bmp and .jpeg files of folder, in that order. A
        /// missing folder gives an empty list rather than an error.
        /// </summary>
        public static List<string> getUserPosters(string folder)
        {
            List<string> files = new List<string>();

            if (Directory.Exists(folder))
            {
                files = Directory.GetFiles(folder, "*.jpg", System.IO.SearchOption.TopDirectoryOnly).ToList();
                // The four extensions are gathered in order: jpg, png, bmp, then jpeg.
                files.AddRange(Directory.GetFiles(folder, "*.png", System.IO.SearchOption.TopDirectoryOnly).ToList<string>());
                files.AddRange(Directory.GetFiles(folder, "*.bmp", System.IO.SearchOption.TopDirectoryOnly).ToList<string>());
                files.AddRange(Directory.GetFiles(folder, "*.jpeg", System.IO.SearchOption.TopDirectoryOnly).ToList<string>());
            }

            return files;
        }

        /// <summary>
        /// Returns the direct subfolders of folder, or an empty list when the folder does not
        /// exist.
        /// </summary>
        public static List<string> getSubFolders(string folder)
        {
            List<string> dirs = new List<string>();
            if (Directory.Exists(folder))
            {
                dirs = Directory.GetDirectories(folder).ToList<string>();
            }

            return dirs;
        }


        public static string getUserPosterLocation()
        {
            // The default path is built with backslashes and a trailing separator: the
            // executable's folder followed by "\Cache\Custom\".
            string defaultFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Cache\" + @"Custom\";
            string allcustomfolder = defaultFolder;
            // The CustomFolderLocation setting is used only when it exists. Otherwise the default
            // is Cache\Custom\ under the executable's folder.
            if (Directory.Exists(MoviePoster.Properties.Settings.Default.CustomFolderLocation))
            {
                allcustomfolder = MoviePoster.Properties.Settings.Default.CustomFolderLocation;
            }
            return allcustomfolder;
        }

        /// <summary>
        /// Lists .jpg and .png files in the custom poster folder and all of its subfolders. Unlike
        /// getUserPosters, .bmp and .jpeg files are not included. When neither the setting's folder
        /// nor the default exists, GetFiles throws to the caller.
        /// </summary>
        public static List<string> getAllUserPosters()
        {
            string allcustomfolder = getUserPosterLocation();
            List<string> lst = Directory.GetFiles(allcustomfolder, "*.jpg", System.IO.SearchOption.AllDirectories).ToList<string>();
            lst.AddRange(Directory.GetFiles(allcustomfolder, "*.png", System.IO.SearchOption.AllDirectories).ToList<string>());
            return lst;
        }

        /// <summary>
        /// Pulls only tmdbVoteAverage out of an .nfo with a forward-only reader, which is cheaper
        /// than a full import. The tmdb sort keys in getPosterDisplayObjectsFromCache call it once
        /// per file. Returns 0 when the element is missing or cannot be parsed, and the last value
        /// when it appears more than once.
        /// </summary>
        public static double getMovieTmdbRatingFromNFO(string filename)
        {
            XmlTextReader reader = new XmlTextReader(filename);

            double userRating = 0;
            try
            {
                while (reader.Read())
                {
                    try
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "tmdbVoteAverage":
                                        // Read moves from the element to its text node. An empty
                                        // element yields the end tag, whose Value is "", and the
                                        // conversion failure leaves the rating at 0.
                                        reader.Read();
                                        try
                                        {
                                            userRating = Convert.ToDouble(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;
                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // The file is only logged as re-cached here. The method itself does not re-cache
                // it.
                if (e is System.Xml.XmlException)
                {
                    reader.Close();
                    MoviePoster.PosterController.LogWriter.WriteLine(filename + " was corrupt and has been re-cached: " + e.Message);
                }
                MoviePoster.PosterController.LogWriter.WriteLine("Error loading userRating from cache: " + e.Message);
            }
            reader.Close();
            reader.Dispose();
            return userRating;
        }

        /// <summary>
        /// Uses the same streaming read as getMovieTmdbRatingFromNFO, but for userRating. The user
        /// rating sorts call it once per file.
        /// </summary>
        public static double getMovieUserRatingFromNFO(string filename)
        {
            XmlTextReader reader = new XmlTextReader(filename);

            double userRating = 0;
            try
            {
                while (reader.Read())
                {
                    try
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "userRating":
                                        reader.Read();
                                        try
                                        {
                                            userRating = Convert.ToDouble(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;
                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                if (e is System.Xml.XmlException)
                {
                    reader.Close();
                    MoviePoster.PosterController.LogWriter.WriteLine(filename + " was corrupt and has been re-cached: " + e.Message);
                }
                MoviePoster.PosterController.LogWriter.WriteLine("Error loading userRating from cache: " + e.Message);
            }
            reader.Close();
            reader.Dispose();
            return userRating;
        }

        /// <summary>
        /// Loads the related-titles list saved as relatedmovies.xml in the title's cache folder
        /// through customListXML, or returns an empty list when there is no such file.
        /// </summary>
        public static List<MoviePosterCommon.posterListObject> getRelatedMoviesXML(string imdbID)
        {
            string folder = "";
            // The leading '*' lets a folder whose id ends with imdbID match as well. Only the
            // first match is read.
            List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, "*" + imdbID + "-*").ToList();
            if (movielocation.Count > 0)
            {
                folder = movielocation[0];
            }

            List<MoviePosterCommon.posterListObject> retval = new List<MoviePosterCommon.posterListObject>();
            // hasLocalRelatedMoviesXML repeats the same folder search, so the cache directory is
            // scanned twice per call.
            if (hasLocalRelatedMoviesXML(imdbID))
            {
                string filename = Path.Combine(folder, "relatedmovies.xml");
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    MoviePoster.customListXML cl = new MoviePoster.customListXML(filename, true);
                    retval = cl.getCustomList();
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns true when the first "*&lt;id&gt;-*" folder contains relatedmovies.xml.
        /// </summary>
        public static bool hasLocalRelatedMoviesXML(string imdbID)
        {
            bool retval = false;
            string folder = "";
            List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, "*" + imdbID + "-*").ToList();
            if (movielocation.Count > 0)
            {
                folder = movielocation[0];
            }

            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                string filename = Path.Combine(folder, "relatedmovies.xml");
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads an .nfo with a forward-only XmlTextReader into a new PosterDisplayObject. At each
        /// known element it steps once to the text node and copies its value, most of them with
        /// CR-LF pairs removed. Each field has its own try, so a bad value leaves that property at
        /// its default and reading goes on. Unknown elements are ignored. After the loop, a missing
        /// &lt;type&gt; is inferred from the id prefix, and malformed XML triggers a re-fetch from
        /// themoviedb.
        /// </summary>
        public static PosterDisplayObject ImportPosterDisplayObject(string filename, bool searchForLocalTrailers, MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messagequeue = null)
        {
            // The file stays open until Close at the end, and a corrupt file is re-fetched in the
            // catch below.
            XmlTextReader reader = new XmlTextReader(filename);
            PosterDisplayObject movie = new PosterDisplayObject();
            // NONE is the default for files that have no <header> element at all.
            movie.userHeader = PosterDisplayHeader.NONE;

            try
            {
                // Read returns false at the end of the file. A malformed file throws from Read
                // itself, and only the outer catch handles that.
                while (reader.Read())
                {
                    try
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "title":
                                        reader.Read();
                                        try
                                        {
                                            movie.title = reader.Value.ToString();
                                            // A title containing "Northwind" only prints a console
                                            // marker; it has no other effect.
                                            if (movie.title.Contains("Northwind"))
                                            {
                                                Console.WriteLine("NWC");
                                            }
                                        }
                                        catch
                                        { }
                                        break;

                                    case "year":
                                        reader.Read();
                                        try
                                        {
                                            // A year that does not parse as an integer, including
                                            // an empty element, leaves the default year in place.
                                            movie.year = Convert.ToInt32(reader.Value.ToString());
                                        }
                                        catch
                                        { }
                                        break;

                                    case "tagline":
                                        reader.Read();
                                        try
                                        {
                                            movie.tagline = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "outline":
                                        reader.Read();
                                        try
                                        {
                                            movie.plotOutline = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "plot":
                                        reader.Read();
                                        try
                                        {
                                            movie.plot = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "runtime":
                                        reader.Read();
                                        try
                                        {
                                            movie.runtime = reader.Value.ToString();
                                        }
                                        catch
                                        { }
                                        break;

                                    case "thumb":
                                        reader.Read();
                                        try
                                        {
                                            movie.thumbnail = reader.Value.ToString();
                                        }
                                        catch
                                        { }
                                        break;

                                    case "customheaderimage":
                                        reader.Read();
                                        try
                                        {
                                            movie.userHeaderImage = reader.Value.ToString();
                                        }
                                        catch
                                        { }
                                        break;

                                    case "mpaa":
                                        reader.Read();
                                        try
                                        {
                                            movie.mpaaRating = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "studio":
                                        reader.Read();
                                        try
                                        {
                                            movie.studio = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "resolution":
                                        reader.Read();
                                        try
                                        {
                                            movie.resolution = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "audiocodec":
                                        reader.Read();
                                        try
                                        {
                                            movie.audioCodec = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "audiochannels":
                                        reader.Read();
                                        try
                                        {
                                            // audiochannels must be a whole number. A value such
                                            // as "5.1" fails Convert.ToInt32 and leaves the
                                            // default.
                                            movie.audioChanels = Convert.ToInt32(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;

                                    case "aspect":
                                        reader.Read();
                                        try
                                        {
                                            movie.aspectRatio = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "id":
                                        reader.Read();
                                        try
                                        {
                                            // imdbid must already be set when <trailer> is reached
                                            // for the local trailer search, and the type inference
                                            // after the loop also needs it.
                                            movie.imdbid = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "trailer":
                                        reader.Read();
                                        try
                                        {
                                            // The stored URL is kept unless a local trailer file
                                            // is found, in which case that file's path replaces
                                            // it.
                                            movie.trailerURL = reader.Value.ToString();
                                            if (searchForLocalTrailers)
                                            {
                                                // imdbid is used here, so the local trailer is found
                                                // only when <id> comes before <trailer> in the file.
                                                // writeNFO writes them in that order.
                                                string localTrailer = getLocalTailer(movie.imdbid);
                                                if (localTrailer != null)
                                                {
                                                    movie.trailerType = PosterDisplayTrailerType.LOCAL_FILE;
                                                    movie.trailerURL = localTrailer;
                                                }
                                            }
                                        }
                                        catch
                                        { }
                                        break;

                                    case "genre":
                                        reader.Read();
                                        try
                                        {
                                            movie.genre = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "backgroundImage":
                                        reader.Read();
                                        try
                                        {
                                            movie.background = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "discImage":
                                        reader.Read();
                                        try
                                        {
                                            movie.discImage = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "logo":
                                        reader.Read();
                                        try
                                        {
                                            movie.logo = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "bannerImage":
                                        reader.Read();
                                        try
                                        {
                                            movie.banner = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "userRating":
                                        reader.Read();
                                        try
                                        {
                                            // Parsed with the current culture, matching how
                                            // updateNFO and writeNFO format the value.
                                            movie.userRating = Convert.ToDouble(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;

                                    case "RTcriticRating":
                                        reader.Read();
                                        try
                                        {
                                            movie.RTcriticRating = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "RTaudienceRating":
                                        reader.Read();
                                        try
                                        {
                                            movie.RTaudienceRating = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "RTcriticScore":
                                        reader.Read();
                                        try
                                        {
                                            movie.RTcriticScore = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "RTaudienceScore":
                                        reader.Read();
                                        try
                                        {
                                            movie.RTaudienceScore = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "tmdbVoteAverage":
                                        reader.Read();
                                        try
                                        {
                                            movie.TmdbVoteAverage = Convert.ToDouble(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;

                                    case "tmdbVoteCount":
                                        reader.Read();
                                        try
                                        {
                                            movie.TmdbVoteCount = Convert.ToInt32(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;

                                    case "tmdbid":
                                        reader.Read();
                                        try
                                        {
                                            movie.tmdbid = Convert.ToInt32(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        { }
                                        break;

                                    case "webpage":
                                        reader.Read();
                                        try
                                        {
                                            movie.TmdbHomepage = reader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        { }
                                        break;

                                    case "locked":
                                        reader.Read();
                                        try
                                        {
                                            // The value is reset before parsing so a malformed
                                            // value reads as false rather than keeping an earlier
                                            // value.
                                            movie.locked = false;
                                            movie.locked = Convert.ToBoolean(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {
                                            movie.locked = false;
                                        }
                                        break;

                                    case "isprotected":
                                        reader.Read();
                                        try
                                        {
                                            movie.isprotected = false;
                                            movie.isprotected = Convert.ToBoolean(reader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {
                                            movie.isprotected = false;
                                        }
                                        break;

                                    case "cast":
                                        try
                                        {
                                            // A fresh dictionary replaces any earlier one, so only
                                            // the last <cast> block in the file counts.
                                            movie.cast = new Dictionary<string, string>();
                                            XmlDocument doc = new XmlDocument();
                                            // ReadOuterXml moves the reader past </cast>, so the
                                            // outer Read loop continues after the whole cast
                                            // block.
                                            string xmlInnerXml = reader.ReadOuterXml().Replace("\r\n", "");
                                            doc.LoadXml(xmlInnerXml);
                                            // Enumerating the document yields its top-level node,
                                            // the <cast> element. LoadXml drops whitespace between
                                            // elements by default, so every child and grandchild
                                            // can be cast to XmlElement.
                                            foreach (var cast in doc)
                                            {
                                                foreach (XmlElement member in ((XmlElement)cast).ChildNodes)
                                                {
                                                    // An actor or character element that is missing
                                                    // leaves that side as an empty string.
                                                    string actor = "";
                                                    string character = "";
                                                    foreach (XmlElement item in member.ChildNodes)
                                                    {
                                                        if (item.Name.ToLower() == "actor")
                                                        {
                                                            actor = item.InnerText;
                                                        }
                                                        if (item.Name.ToLower() == "character")
                                                        {
                                                            character = item.InnerText;
                                                        }
                                                    }
                                                    // Dictionary.Add throws on a repeated actor name,
                                                    // and the catch keeps only the entries read before
                                                    // that point.
                                                    movie.cast.Add(actor, character);
                                                }
                                            }
                                        }
                                        catch
                                        { }
                                        break;

                                    case "type":
                                        reader.Read();
                                        try
                                        {
                                            // The type text is lowercased before matching, so
                                            // "TVShow" and "tvshow" both map to TV. Unknown values
                                            // leave the type unchanged.
                                            string value = reader.Value.ToString().ToLower();
                                            switch (value)
                                            {
                                                case "movie":
                                                    movie.type = PosterDisplayMediaType.MOVIE;
                                                    break;

                                                case "movie3d":
                                                    movie.type = PosterDisplayMediaType.MOVIE3D;
                                                    break;

                                                case "tvshow":
                                                    movie.type = PosterDisplayMediaType.TV;
                                                    break;

                                                case "trivia":
                                                    movie.type = PosterDisplayMediaType.TRIVIA;
                                                    break;

                                                case "game":
                                                    movie.type = PosterDisplayMediaType.GAME;
                                                    break;

                                                case "userdefined":
                                                    movie.type = PosterDisplayMediaType.USER_DEFINED;
                                                    break;

                                                // This label is never reached, because the value was
                                                // lowercased first; "Movie" is already handled by
                                                // "movie".
                                                case "Movie":
                                                    movie.type = PosterDisplayMediaType.MOVIE;
                                                    break;
                                            }
                                        }
                                        catch
                                        { }
                                        break;

                                    case "header":
                                        reader.Read();
                                        try
                                        {
                                            // Header text is matched exactly and case-sensitively
                                            // against the strings that writeNFO and updateNFO
                                            // write. Anything unrecognised becomes UNDEFINED.
                                            string value = reader.Value.ToString();
                                            switch (value)
                                            {
                                                case "Now Playing":
                                                    movie.userHeader = PosterDisplayHeader.NOW_PLAYING;
                                                    break;

                                                case "Welcome":
                                                    movie.userHeader = PosterDisplayHeader.WELCOME;
                                                    break;

                                                case "Coming Soon":
                                                    movie.userHeader = PosterDisplayHeader.COMING_SOON;
                                                    break;

                                                case "Featuring":
                                                    movie.userHeader = PosterDisplayHeader.FEATURING;
                                                    break;

                                                case "Box Office":
                                                    movie.userHeader = PosterDisplayHeader.BOX_OFFICE;
                                                    break;

                                                case "Concessions":
                                                    movie.userHeader = PosterDisplayHeader.CONCESSIONS;
                                                    break;

                                                case "Movie Night":
                                                    movie.userHeader = PosterDisplayHeader.MOVIE_NIGHT;
                                                    break;

                                                case "Custom":
                                                    movie.userHeader = PosterDisplayHeader.CUSTOM;
                                                    break;

                                                // "User" is accepted as an older spelling that maps
                                                // to CUSTOM.
                                                case "User":
                                                    movie.userHeader = PosterDisplayHeader.CUSTOM;
                                                    break;

                                                case "Undefined":
                                                    movie.userHeader = PosterDisplayHeader.UNDEFINED;
                                                    break;

                                                case "Cache":
                                                    movie.userHeader = PosterDisplayHeader.CACHE;
                                                    break;

                                                case "None":
                                                    movie.userHeader = PosterDisplayHeader.NONE;
                                                    break;

                                                case "":
                                                    movie.userHeader = PosterDisplayHeader.UNDEFINED;
                                                    break;

                                                default:
                                                    movie.userHeader = PosterDisplayHeader.UNDEFINED;
                                                    break;
                                            }
                                        }
                                        catch
                                        { }
                                        break;
                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // The id prefix is consulted only when no <type> element was read, so an
                    // explicit type in the file always wins.
                    if (movie.type == PosterDisplayMediaType.UNDEFINED)
                    {
                        // Prefixes are compared after lowercasing, so "TT" ids are treated like
                        // "tt" ones.
                        string movieprefix = "tt";
                        string trivia_prefix = "ttc";
                        string gameprefix = "gdb";
                        string gameprefix2 = "gb";
                        // A file without <id> leaves imdbid null. ToLower then throws, and the
                        // empty catch leaves the type UNDEFINED and also skips the console line.
                        string id = movie.imdbid;
                        // The "ttc" test must stay ahead of the "tt" test, because every "ttc" id
                        // also starts with "tt" and would otherwise be typed as a movie.
                        if (id.ToLower().StartsWith(trivia_prefix))
                        {
                            movie.type = PosterDisplayMediaType.USER_DEFINED;
                        }
                        else if (id.ToLower().StartsWith(movieprefix))
                        {
                            movie.type = PosterDisplayMediaType.MOVIE;
                        }
                        else if (id.ToLower().StartsWith(gameprefix))
                        {
                            movie.type = PosterDisplayMediaType.GAME;
                        }
                        else if (id.ToLower().StartsWith(gameprefix2))
                        {
                            movie.type = PosterDisplayMediaType.GAME;
                        }
                        else
                        {
                            // An id made only of digits is taken as a TV id, because TV titles are
                            // cached under their numeric themoviedb id. Any other unmatched id
                            // leaves the type UNDEFINED.
                            int v;
                            if (Int32.TryParse(id, out v))
                            {
                                movie.type = PosterDisplayMediaType.TV;
                            }
                        }
                    }

                    Console.WriteLine(movie.title + " | id: " + movie.imdbid + " | poster Type: " + movie.type);
                    Console.WriteLine("");
                }
                catch { }
            }
            catch (Exception e)
            {
                if (e is System.Xml.XmlException)
                {
                    // The reader is closed before re-caching, so the corrupt .nfo can be rewritten
                    // by writeNFO.
                    reader.Close();
                    // The id is taken from the file name and the title is re-fetched as a movie,
                    // whatever its type. The re-fetched object is not returned; this call still
                    // returns the fields parsed before the error.
                    cacheMovieFromTMDB(messagequeue, Path.GetFileNameWithoutExtension(filename), MoviePoster.Properties.Settings.Default.preferUHDposters, MoviePoster.Properties.Settings.Default.language);
                    MoviePoster.PosterController.LogWriter.WriteLine(filename + " was corrupt and has been re-cached: " + e.Message);
                }
                MoviePoster.PosterController.LogWriter.WriteLine("Error loading from cache - import internal: " + e.Message);
            }
            reader.Close();
            reader.Dispose();
            return movie;
        }

        /// <summary>
        /// Decides whether a title's genres pass the genre filter. It returns true when any entry
        /// equals an allowed genre in settings, or when the list is empty.
        /// </summary>
        public static bool allowGenre(List<string> genrelist)
        {
            bool retval = false;
            // An empty genre list passes. Otherwise at least one genre must appear in the Genres
            // setting.
            if (genrelist.Count == 0)
            {
                retval = true;
            }

            // Genres is a collection of strings, so Contains compares whole entries exactly and
            // case-sensitively. A title's genre string passes only when it equals one allowed
            // entry as written.
            foreach (string s in genrelist)
            {
                if (MoviePoster.Properties.Settings.Default.Genres.Contains(s))
                {
                    retval = true;
                    break;
                }
            }
            // With "Unknown" allowed, a null or empty list also passes. A null list would already
            // have thrown at Count above.
            if (MoviePoster.Properties.Settings.Default.Genres.Contains("Unknown") || MoviePoster.Properties.Settings.Default.Genres.Contains("Unknown"))
            {
                if (genrelist == null || genrelist.Count == 0)
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Maps the stored MPAA text to the matching Rating_* setting. The listed spellings cover
        /// forms such as "US:R" or "RATED PG". A null rating falls to the default case and uses
        /// Rating_Unknown.
        /// </summary>
        public static bool allowRating(string mpaa)
        {
            bool retval = false;

            // Matching is exact and case-sensitive, and PG-13 accepts only the bare form. Anything
            // unlisted falls under Rating_Unknown.
            switch (mpaa)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    retval = MoviePoster.Properties.Settings.Default.Rating_R;
                    break;

                case "PG-13":
                    retval = MoviePoster.Properties.Settings.Default.Rating_PG13;
                    break;

                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    retval = MoviePoster.Properties.Settings.Default.Rating_G;
                    break;

                case "PG":
                case "RATED PG":
                    retval = MoviePoster.Properties.Settings.Default.Rating_PG;
                    break;

                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    retval = MoviePoster.Properties.Settings.Default.Rating_NC17;
                    break;

                case "NR":
                    retval = MoviePoster.Properties.Settings.Default.Rating_NR;
                    break;

                default:
                    retval = MoviePoster.Properties.Settings.Default.Rating_Unknown;
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Returns cached titles as full display objects. Every .nfo under the cache is found, kept
        /// when its folder name contains search (compared lowercased and trimmed), ordered by the
        /// sort key, then paged and imported one at a time. Unknown sort values use ascending title
        /// order.
        /// </summary>
        public static List<MoviePosterCommon.PosterDisplayObject> getPosterDisplayObjectsFromCache(bool searchForLocalTrailers, string search = "", int page = 0, int postersPerPage = 0, string sort = "")
        {
            List<PosterDisplayObject> posterlist = new List<PosterDisplayObject>();
            string[] sorted;

            switch (sort)
            {
                // Title order uses the folder name from its first '-' onward, so "tt1-alien" sorts
                // by "-alien" and the id part does not affect the order.
                case "title_asc":
                    //lookup all names stripping off the numeric ID that is affixed to the beginning of the cache folder name
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderBy(s => new FileInfo(s).Directory.Name.ToLower().Substring(new FileInfo(s).Directory.Name.ToLower().IndexOf("-"))).ToArray<string>();
                    break;
                case "title_dsc":
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderByDescending(s => new FileInfo(s).Directory.Name.ToLower().Substring(new FileInfo(s).Directory.Name.ToLower().IndexOf("-"))).ToArray<string>();
                    break;

                case "date_asc":
                    // The creation time is formatted as a fixed-width "yyyyMMddHHmmss" string, so
                    // ordering the strings gives chronological order.
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderBy(s => new FileInfo(s).Directory.CreationTime.ToString("yyyyMMddHHmmss")).ToArray<string>();
                    break;
                case "date_dsc":
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderByDescending(s => new FileInfo(s).Directory.CreationTime.ToString("yyyyMMddHHmmss")).ToArray<string>();
                    break;

                case "user_dsc":
                    // Rating sorts open and parse every .nfo in the key selector, so their cost
                    // grows with the cache size.
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderByDescending(s => getMovieUserRatingFromNFO(s)).ToArray<string>();
                    break;
                case "user_asc":
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderBy(s => getMovieUserRatingFromNFO(s)).ToArray<string>();
                    break;

                case "tmdb_asc":
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderBy(s => getMovieTmdbRatingFromNFO(s)).ToArray<string>();
                    break;
                case "tmdb_dsc":
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderByDescending(s => getMovieTmdbRatingFromNFO(s)).ToArray<string>();
                    break;

                default:
                    sorted = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).OrderBy(s => new FileInfo(s).Directory.Name.ToLower().Substring(new FileInfo(s).Directory.Name.ToLower().IndexOf("-"))).ToArray<string>();
                    break;
            }

            int start = 0;
            // With postersPerPage at 0 every match is loaded.
            int end = sorted.Length;
            if (postersPerPage > 0)
            {
                // Paging is applied after filtering and sorting, so page numbers refer to the
                // filtered list. Page 1 with 25 per page covers sorted indexes 25 to 49.
                start = page * postersPerPage;
                end = (page + 1) * postersPerPage;
            }

            for (int i = start; i < end; i++)
            {
                if (i < sorted.Length)
                {
                    try
                    {
                        // Local trailers are not searched here, so trailerURL stays as stored in
                        // the file. A corrupt file still returns a partly filled object rather
                        // than failing the whole list.
                        PosterDisplayObject movie = ImportPosterDisplayObject(sorted[i], false);
                        posterlist.Add(movie);
                    }
                    catch (Exception e)
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Error importing data from cache: " + e.Message);
                    }
                }
            }
            return posterlist;
        }

        /// <summary>
        /// Builds a light listing of every cached title without parsing any .nfo. The id is the
        /// .nfo file name and the name comes from the folder path; the source is "local_cache", the
        /// thumbnail is empty and the cached flag is null.
        /// </summary>
        public static List<posterListObject> getPosterDisplayListFromCache()
        {
            List<posterListObject> posterlist = new List<posterListObject>();
            foreach (string f in Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories))
            {
                string id = Path.GetFileNameWithoutExtension(f);
                string name = Path.GetDirectoryName(f);
                // The name taken is the full directory path after its first '-'. A dash earlier in
                // the cache path itself moves that cut point.
                try { name = name.Substring(name.IndexOf('-') + 1); }
                catch { }

                posterlist.Add(new posterListObject(id, name, "local_cache", "", "", null));
            }

            return posterlist;
        }

        /// <summary>
        /// Picks a random cached title whose id is not in b and that passes the rating and genre
        /// filter. A rejected pick is added to b for the next try, so each title is tried at most
        /// once per chain of calls. With no file left to choose from, a welcome placeholder is
        /// returned.
        /// </summary>
        public static PosterDisplayObject getPosterDisplayObjectFromCache(List<string> b)
        {
            PosterDisplayObject p = new PosterDisplayObject();
            try
            {
                Random r = new Random();
                // b is matched against .nfo file names without extension, which are the title ids.
                string[] a = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(f => !b.Contains(Path.GetFileNameWithoutExtension(f))).ToArray();
                // An empty cache gives Next(0) = 0. That is allowed here because a[i] is only read
                // when a.Length > 0.
                int i = r.Next(a.Length);

                List<string> allGenres = new List<string>();
                if (a.Length > 0)
                {
                    // The pick is imported with searchForLocalTrailers set, so a downloaded
                    // trailer replaces the stored trailer URL.
                    p = ImportPosterDisplayObject(a[i], true);
                    allGenres.Add(p.genre);
                    // Checking p.imdbid as well catches a file whose <id> differs from its file
                    // name but is already excluded. Each rejection adds one level of recursion, so
                    // the depth can reach the number of filtered-out titles.
                    if (!passesFilterCheck(p) || (b.Contains(p.imdbid)))
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("Retrieved PosterDisplayObject: '" + p.title + "' from cache with non allowed rating: " + p.mpaaRating + " or genre: " + p.genre);
                        // A rejected pick is retried by recursion with that title listed too, so
                        // once every cached title is filtered out or listed the placeholder below
                        // is returned.
                        p = getPosterDisplayObjectFromCache(b.Concat(new[] { Path.GetFileNameWithoutExtension(a[i]) }).ToList());
                    }
                }
                else
                {
                    // The exception is created but never thrown. The placeholder poster below is
                    // returned instead.
                    new FileNotFoundException("There are no movies in the Cache");
                    p = new PosterDisplayObject();
                    p.poster = MoviePoster.ImageGetter.GetBitmapFromImage(MoviePoster.ImageGetter.getTheaterLogo(MoviePoster.Properties.Settings.Default.Theme));
                    // Freeze makes the bitmap read-only, which lets WPF use it from threads other
                    // than the one that created it.
                    p.poster.Freeze();
                    p.header = PosterDisplayHeader.WELCOME;
                    p.tagline = "Please wait while posters are prepared......";
                    p.thumbnail = "Home.jpg";
                }
            }
            catch (Exception)
            {
                // Errors are logged and p is returned as it stands, which may be an empty object.
                MoviePoster.PosterController.LogWriter.WriteLine("Error loading random MoviePoster from cacheLocation");
            }
            return p;
        }

        /// <summary>
        /// Returns true when filtering is off, when the title's type has no active filter, or when
        /// both its genre and its rating are allowed. The console lines trace each decision.
        /// </summary>
        public static bool passesFilterCheck(PosterDisplayObject movie)
        {
            bool retval = true;
            if (MoviePoster.Properties.Settings.Default.EnableFiltering)
            {
                List<string> allGenres = new List<string>();
                retval = false;
                allGenres.Add(movie.genre);
                // A placeholder entry is always added, so allowGenre never sees an empty list and
                // its "no genres" branches do not apply to calls from here.
                allGenres.Add("/r/n");

                Console.WriteLine("filter movies: " + MoviePoster.Properties.Settings.Default.FilterMovies.ToString());
                Console.WriteLine("filter tv: " + MoviePoster.Properties.Settings.Default.FilterTV.ToString());
                Console.WriteLine("filter games: " + MoviePoster.Properties.Settings.Default.FilterGames.ToString());
                Console.WriteLine("filter userdefined: " + MoviePoster.Properties.Settings.Default.FilterUserDefined.ToString());

                bool applyfilter = false;

                // MOVIE and MOVIE3D share the movie filter switch.
                switch (movie.type)
                {
                    case PosterDisplayMediaType.MOVIE:
                        applyfilter = MoviePoster.Properties.Settings.Default.FilterMovies;
                        break;
                    case PosterDisplayMediaType.MOVIE3D:
                        applyfilter = MoviePoster.Properties.Settings.Default.FilterMovies;
                        break;
                    case PosterDisplayMediaType.TV:
                        applyfilter = MoviePoster.Properties.Settings.Default.FilterTV;
                        break;
                    case PosterDisplayMediaType.GAME:
                        applyfilter = MoviePoster.Properties.Settings.Default.FilterGames;
                        break;
                    case PosterDisplayMediaType.USER_DEFINED:
                        applyfilter = MoviePoster.Properties.Settings.Default.FilterUserDefined;
                        break;
                    // Types with no filter switch (for example TRIVIA or UNDEFINED) leave
                    // applyfilter false and always pass.
                    default:
                        break;

                }

                Console.WriteLine("");
                if (applyfilter)
                {
                    // allGenres holds the title's whole genre string plus the placeholder, so the
                    // genre test passes only when that string itself, or the placeholder, is an
                    // allowed entry.
                    bool passdgenre = allowGenre(allGenres);
                    bool passrating = allowRating(movie.mpaaRating);
                    if (passdgenre && passrating)
                    {
                        Console.WriteLine(" Passed Filter check: " + movie.title + " " + movie.imdbid);
                        retval = true;
                    }
                    else
                    {
                        if (!passdgenre)
                        {
                            string genres = "";
                            foreach (string g in MoviePoster.Properties.Settings.Default.Genres)
                            {
                                genres = genres + "| " + g;
                            }
                            Console.WriteLine(movie.genre + " not in genre list: " + genres);
                        }
                        Console.WriteLine(" FAILED Filter check: " + movie.title + " " + movie.imdbid + "genrepassed=" + passdgenre + "  ratingpassed=" + passrating);
                        retval = false;
                    }
                }
                else
                {
                    Console.WriteLine(" Filters will not be applied to: " + movie.title + " " + movie.imdbid + " because it is a " + movie.type);
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Loads one cached title by id, or returns an empty object when no folder or .nfo is
        /// found. That error is logged, not thrown.
        /// </summary>
        public static PosterDisplayObject getPosterDisplayObjectFromCache(string imdbID, bool searchForLocalTrailers, MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messagequeue = null)
        {
            PosterDisplayObject retval = new PosterDisplayObject();
            try
            {
                string folder = "";
                // The pattern has a leading '*', so ids that are the tail of another id also match
                // (for example "1234" matches "tt1234-…"). The first directory returned is used.
                List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, "*" + imdbID + "-*").ToList();
                if (movielocation.Count > 0)
                {
                    folder = movielocation[0];
                }

                // The .nfo must be named after the exact id passed in. A folder found only through
                // the tail match has no file under the shorter name, so the lookup still ends in
                // the not-found path.
                if (File.Exists(Path.Combine(folder, imdbID + ".nfo")))
                {
                    retval = ImportPosterDisplayObject(Path.Combine(folder, imdbID + ".nfo"), searchForLocalTrailers,messagequeue);
                }
                else
                {
                    // Thrown to reach the catch below, which logs it and returns an empty
                    // PosterDisplayObject.
                    throw (new FileNotFoundException("Movie not found in cache."));
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error loading PosterDisplayObject from cache: " + e.Message);
            }
            return retval;
        }

        /// <summary>
        /// Classifies a trailer reference: an existing file path or an "smb:" address is
        /// LOCAL_FILE, and anything else is YOUTUBE. Each call touches the file system through
        /// File.Exists.
        /// </summary>
        public static PosterDisplayTrailerType getTrailerType(string URI)
        {
            PosterDisplayTrailerType retval = PosterDisplayTrailerType.YOUTUBE;

            if (URI != null)
            {
                // A path that exists on disk or an "smb:" URI counts as local. Everything else,
                // including null and empty, is treated as YouTube.
                if (File.Exists(URI) || URI.Contains("smb:"))
                {
                    retval = PosterDisplayTrailerType.LOCAL_FILE;
                }
                else if (URI.Length > 0)
                {
                    retval = PosterDisplayTrailerType.YOUTUBE;
                }
                else
                {
                    retval = PosterDisplayTrailerType.YOUTUBE;
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the US certification text for a movie from its themoviedb release data, such as
        /// "PG-13", or "" when there is none or any request fails.
        /// </summary>
        public static string getMovieRating(TmdbMovie movie, string lang)
        {
            string retval = "";
            try
            {
                WatTmdb.V3.Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                TmdbMovieReleases rels = tmdb.GetMovieReleases(movie.id);

                if (rels != null)
                {
                    foreach (ReleaseCountry rel in rels.countries)
                    {
                        // If several US entries exist, the last one wins. No US entry gives "".
                        if (rel.iso_3166_1 == "US")
                        {
                            retval = rel.certification;
                        }
                    }
                }
            }
            catch
            { }

            return retval;
        }

        /// <summary>
        /// Moves titles from a flat cache, where the .nfo, poster and trailers sit in the cache
        /// root, into per-title "&lt;id&gt;-&lt;title&gt;" folders whose title part goes through
        /// MakeValidFileName.
        /// </summary>
        public static void convertCache()
        {
            // Only .nfo files directly in the cache root are visited, so titles already in folders
            // are left alone, and a second run finds nothing to move.
            foreach (string i in Directory.GetFiles(MoviePoster.locations.movieCacheLocation, "*.nfo", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    PosterDisplayObject p = ImportPosterDisplayObject(i, true);
                    string m = i;
                    // This migrates a flat cache layout into per-title folders. Any failure skips
                    // that title and leaves its files where they were.
                    string t = MoviePoster.locations.movieCacheLocation + p.thumbnail.TrimStart(new char[] { '/' });
                    List<string> tr = Directory.GetFiles(MoviePoster.locations.movieCacheLocation, p.imdbid + "*-trailer.*").ToList();
                    // The folder path ends with a backslash, so file names can be appended by
                    // plain concatenation in the moves below.
                    string folder = Path.Combine(MoviePoster.locations.movieCacheLocation, p.imdbid + "-" + MakeValidFileName(p.title) + @"\");
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder.TrimEnd(new char[] { '\\' }));
                    }

                    FileInfo f = new FileInfo(m);
                    // The .nfo moves first. If a later move fails, the title is left split between
                    // the root and the new folder.
                    File.Move(m, folder + f.Name);

                    // The poster path was built by appending the thumbnail directly to
                    // movieCacheLocation, so that setting must end with a path separator for this
                    // to name the file in the cache root.
                    f = new FileInfo(t);
                    File.Move(t, folder + f.Name);

                    foreach (string copy in tr)
                    {
                        f = new FileInfo(copy);
                        File.Move(copy, folder + f.Name);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Caches a TV show looked up by its numeric themoviedb id. The display object is cached
        /// only when the show has a poster, and it is returned either way. A lookup failure is
        /// logged and null is returned.
        /// </summary>
        public static PosterDisplayObject cacheTVSshowFromTMDB(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, string imdbid, string lang, string posterpath = null)
        {
            Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);

            PosterDisplayObject display = null;
            try
            {
                if (imdbid != null && imdbid.Length > 0)
                {
                    string movieid = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;
                    // TV ids must be purely numeric. movieid is computed, but the raw imdbid is
                    // what gets parsed, so an id with a "_n" suffix throws here.
                    int movie_id = Convert.ToInt32(imdbid);

                    //standard tv lookup
                    TmdbTv movie = tmdb.GetTVInfo(movie_id, null);

                    display = new PosterDisplayObject(movie);
                    // The id is stored as the numeric string, which is how
                    // ImportPosterDisplayObject recognises TV titles when the file has no <type>.
                    display.imdbid = imdbid;

                    if (posterpath != null)
                    {
                        // A poster path supplied by the caller replaces the one from themoviedb
                        // before the poster is fetched.
                        display.thumbnail = posterpath;
                    }

                    if (movie.poster_path != null)
                    {
                        // The poster is fetched here, so cacheMovie does not download it again.
                        display.poster = MoviePoster.ImageGetter.getThumbnailFromTMDB(display.thumbnail, lang);
                        string path = Path.Combine(MoviePoster.locations.movieCacheLocation, display.imdbid + "-" + MakeValidFileName(display.title));
                        cacheMovie(messageQueue, display, path, lang);
                    }
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error caching movie from tmdb " + e.Message);
            }

            return display;
        }

        /// <summary>
        /// Caches a movie looked up by imdb id, optionally choosing the tallest poster over 1500
        /// pixels. A "_n" suffix is dropped for the lookup but kept on the object, so copies are
        /// cached under their own id. The object is returned whether or not it was cached, and a
        /// failed lookup logs and returns null.
        /// </summary>
        public static PosterDisplayObject cacheMovieFromTMDB(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, string imdbid, bool preferHDPoster, string lang, string posterpath = null)
        {
            Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);

            PosterDisplayObject display = null;
            try
            {
                if (imdbid != null && imdbid.Length > 0)
                {
                    string movieid = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;

                    //standard movie lookup
                    TmdbMovie movie = tmdb.GetMovieByIMDB(movieid, lang);

                    // bestPoster is used only when a poster taller than 1500 pixels was found.
                    Poster bestPoster = new Poster();
                    bool HDPosterFound = false;

                    display = new PosterDisplayObject(movie,lang);
                    display.imdbid = imdbid;

                    if (posterpath != null)
                    {
                        display.thumbnail = posterpath;
                    }
                    else if (preferHDPoster)
                    {       
                        //find the biggest poster.
                        TmdbMovieImages images = tmdb.GetMovieImages(movie.id, lang);
                        // Only posters taller than 1500 pixels count as HD. When none exceed that,
                        // the default thumbnail is kept.
                        int biggestHeight = 1500;
                        // A poster replaces the current best only when it is strictly taller, so
                        // among equal heights the first one listed stays. With heights 1800, 2100
                        // and 2100, the first 2100 is chosen.
                        foreach (Poster p in images.posters)
                        {
                            if(p.height > biggestHeight)
                            {
                                biggestHeight = p.height;
                                bestPoster = p;
                                Console.WriteLine("Found HD Poster: " + p.file_path + " : " + p.width + "x" + p.height);
                                HDPosterFound = true;
                            }
                        }
                    }

                    if (preferHDPoster && HDPosterFound)
                    {
                        display.thumbnail = bestPoster.file_path;
                    }

                    // Only titles with a poster path are written to the cache. Otherwise the
                    // display object is returned without being cached.
                    if (!string.IsNullOrEmpty(display.thumbnail))
                    {
                        // The poster is fetched here so cacheMovie does not download it again. The
                        // folder is named from the id and the title after MakeValidFileName.
                        display.poster = MoviePoster.ImageGetter.getThumbnailFromTMDB(display.thumbnail, lang);
                        string path = Path.Combine(MoviePoster.locations.movieCacheLocation, display.imdbid + "-" + MakeValidFileName(display.title));
                        cacheMovie(messageQueue, display, path, lang);
                    }
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error caching movie from tmdb " + e.Message);
            }

            return display;
        }

        /// <summary>
        /// Caches a game from giantbomb by a "gdb&lt;number&gt;" id, always with English as the
        /// language. Ids of 2 characters or fewer are ignored. The object is returned whether or
        /// not it was cached; errors are logged, and the result is then null or the partly built
        /// object.
        /// </summary>
        public static PosterDisplayObject cacheGame(MoviePoster.FixedSizedQueue<MoviePoster.statusMessage> messageQueue, string gameid, string posterpath = null)
        {
            PosterDisplayObject display = null;
            try
            {
                if (gameid != null && gameid.Length > 2)
                {
                    // The "gdb" prefix is removed and the rest must parse as an integer, for
                    // example "gdb1234" becomes 1234.
                    xbox360MediaInterface.gameData mov = xbox360MediaInterface.giantBomb.getGamesDBByID(System.Convert.ToInt32(gameid.ToLower().Replace("gdb", "")));
                    // The folder name below uses display.imdbid as this constructor fills it in,
                    // since the id is not assigned anywhere else in this method.
                    display = new PosterDisplayObject(mov, true);

                    if (posterpath != null)
                    {
                        display.thumbnail = posterpath;
                    }

                    if (mov.coverURL != null)
                    {
                        string path = Path.Combine(MoviePoster.locations.movieCacheLocation, display.imdbid + "-" + MakeValidFileName(display.title));
                        // Games are always cached with "en" as the language.
                        cacheMovie(messageQueue, display, path, "en");
                    }
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error caching game from giantbomb " + e.Message);
            }

            return display;
        }

        /// <summary>
        /// Collects what a showtime card needs for one cached title: the MPAA image and its web
        /// path, and the logo and background as bitmaps with web paths under "movies/". Missing art
        /// is fetched once more. A title that is not in the cache throws FileNotFoundException.
        /// </summary>
        public static ShowtimeBox.ShowTimeObject getShowTimeArtFromCache(string imdbid, string lang)
        {
            ShowtimeBox.ShowTimeObject retval = new ShowtimeBox.ShowTimeObject();
            retval.ShowtimeText = "";
            string folder = "";
            // The pattern has no '-', so the id "tt12" also matches a "tt123-…" folder. The first
            // match wins.
            List<string> movielocation = Directory.GetDirectories(MoviePoster.locations.movieCacheLocation, imdbid + "*").ToList();
            if (movielocation.Count > 0)
            {
                folder = movielocation[0];
            }

            MoviePoster.PosterController.LogWriter.WriteLine("retrieving .nfo: " + Path.Combine(folder, imdbid + ".nfo"));

            PosterDisplayObject movie = new PosterDisplayObject();
            if (File.Exists(Path.Combine(folder, imdbid + ".nfo")))
            {
                string cachefile = Path.Combine(folder, imdbid + ".nfo");
                movie = ImportPosterDisplayObject(cachefile, false);
                // Missing logo or background art triggers one re-fetch of the extra art, and the
                // .nfo is read again to pick up the new file names.
                if (movie.logo == null || movie.logo.Length == 0 || movie.background == null || movie.background.Length == 0)
                {
                    MoviePoster.PosterController.LogWriter.WriteLine("Missing some extraArt needed for showtimedisplay, re-caching extraArt for: " + movie.imdbid);
                    cacheExtraArt(imdbid, folder, lang);
                    movie = ImportPosterDisplayObject(cachefile, false);
                }

                // The MPAA image comes from the current theme's Logos\MPAA folder. Its web path is
                // chosen separately by the switch below.
                retval.mpaaImage = MoviePoster.ImageGetter.getMpaaImage(movie.mpaaRating, Path.Combine(MoviePoster.locations.defaultThemesPath, MoviePoster.Properties.Settings.Default.Theme, "Logos", "MPAA"), MoviePoster.Properties.Settings.Default.Theme);

                string relativepath = @"theme/Logos/MPAA/";
                // Unlike allowRating, this also maps "NOT YET RATED" and "NOT RATED" to NR. Any
                // other value, including null, shows transparent.png.
                switch (movie.mpaaRating)
                {
                    case "US:R":
                    case "USA:R":
                    case "RATED R":
                    case "R":
                        relativepath = relativepath + "mpaa_r.png";
                        break;

                    case "PG-13":
                        relativepath = relativepath + "mpaa_pg13.png";
                        break;

                    case "US:G":
                    case "USA:G":
                    case "RATED G":
                    case "G":
                        relativepath = relativepath + "mpaa_g.png";
                        break;

                    case "PG":
                    case "RATED PG":
                        relativepath = relativepath + "mpaa_pg.png";
                        break;

                    case "NC-17":
                    case "US:NC-17":
                    case "USA:NC-17":
                    case "RATED NC-17":
                        relativepath = relativepath + "mpaa_nc17.png";
                        break;

                    case "NR":
                    case "NOT YET RATED":
                    case "NOT RATED":
                        relativepath = relativepath + "mpaa_nr.png";
                        break;

                    default:
                        relativepath = "transparent.png";
                        break;
                }
                retval.mpaaImageWebPath = relativepath;

                string logopath = "";
                try
                {
                    // Path.Combine throws on invalid path characters. The catch then leaves
                    // logopath empty, which File.Exists rejects.
                    logopath = Path.Combine(folder, movie.logo == null ? "" : movie.logo);
                }
                catch { }

                System.Drawing.Image image = null;
                if (File.Exists(logopath))
                {
                    // The web path is the file's location relative to the cache root under
                    // "movies/", with backslashes turned into forward slashes.
                    string relativeimagepath = "movies/" + logopath.Replace(MoviePoster.locations.movieCacheLocation, "").TrimStart(new char[] { '\\' }).Replace("\\", "/");
                    retval.logoWebPath = relativeimagepath;
                    image = System.Drawing.Image.FromFile(logopath);
                    // GetBitmapFromImage turns the GDI+ image into a WPF bitmap for the display.
                    retval.logo = MoviePoster.ImageGetter.GetBitmapFromImage(image);
                }

                logopath = "";
                try
                {
                    logopath = Path.Combine(folder, movie.background == null ? "" : movie.background);
                }
                catch { }
                if (File.Exists(logopath))
                {
                    string relativeimagepath = "movies/" + logopath.Replace(MoviePoster.locations.movieCacheLocation, "").TrimStart(new char[] { '\\' }).Replace("\\", "/");
                    retval.backgroundImageWebPath = relativeimagepath;
                    image = System.Drawing.Image.FromFile(logopath);
                    retval.backgroundImage = MoviePoster.ImageGetter.GetBitmapFromImage(image);
                }

                //fix for frozenimage - force dispose
                if (image != null)
                {
                    image.Dispose();
                }
            }
            else
            {
                // Unlike the other cache readers, this exception reaches the caller.
                throw (new FileNotFoundException("Movie not found in cache."));
            }

            return retval;
        }

        /// <summary>
        /// Encodes a WPF bitmap to Location as JPEG or PNG, chosen from the extension without
        /// regard to case. FileMode.Create overwrites an existing file.
        /// </summary>
        private static void saveImage(BitmapImage image, string Location)
        {
            // Extensions other than .jpg, .jpeg and .png write nothing.
            if (Location.ToLower().EndsWith(".jpg") || Location.ToLower().EndsWith(".jpeg"))
            {
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var fileStream = new FileStream(Location, FileMode.Create))
                { encoder.Save(fileStream); }
            }
            else if (Location.ToLower().EndsWith(".png"))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var fileStream = new FileStream(Location, FileMode.Create))
                { encoder.Save(fileStream); }
            }
        }

        /// <summary>
        /// Removes the showtime whose guid matches from Showtimes.xml and drops its id from the
        /// Showtimes custom list. A missing file does nothing.
        /// </summary>
        public static void removeShowtime(string showtimeguid)
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "Showtimes.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNode configNode = doc.SelectSingleNode("showtimes");
                // Each child of <showtimes> is a <movie> entry holding guid, imdbid and
                // showtimetext, as written by addShowtime.
                foreach (XmlNode n in configNode.ChildNodes)
                {
                    foreach (XmlNode node in n.ChildNodes)
                    {
                        if (node.Name == "guid" && node.InnerText == showtimeguid)
                        {
                            // Removing the node while iterating over the parent's ChildNodes
                            // changes the collection. Only the matching guid is removed, and its
                            // imdbid is also removed from the Showtimes list.
                            configNode.RemoveChild(n);

                            //remove the deleted show from the custom list
                            string imdbid = n["imdbid"].InnerText;
                            MoviePoster.CustomLists.removeFromCustomList("Showtimes", imdbid);
                        }
                    }
                }

                doc.Save(filename);
            }
        }

        /// <summary>
        /// Writes one display's settings into displayconfig.xml, matched by displayid. A display
        /// that is not in the file is not added here; saveDisplayConfig does that.
        /// </summary>
        public static void updateDisplayConfig(MoviePoster.displayConfig display)
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "displayconfig.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNode configNode = doc.SelectSingleNode("displays");
                foreach (XmlNode displayNode in configNode.ChildNodes)
                {
                    // Each display node must have a numeric <displayid>, or Convert throws and
                    // nothing is saved.
                    if (Convert.ToInt32(displayNode.SelectSingleNode("displayid").InnerText) == display.displayid)
                    {
                        // xpos through onlyshowonmonitor must already exist. The fields from
                        // "function" onward are created first when absent, then set below.
                        displayNode.SelectSingleNode("xpos").InnerText = Convert.ToInt32(display.xpos).ToString();
                        displayNode.SelectSingleNode("ypos").InnerText = Convert.ToInt32(display.ypos).ToString();
                        displayNode.SelectSingleNode("height").InnerText = Convert.ToInt32(display.height).ToString();
                        displayNode.SelectSingleNode("width").InnerText = Convert.ToInt32(display.width).ToString();
                        // layout and function are stored as the integer values of their enums, and
                        // getDisplayConfig casts them back.
                        displayNode.SelectSingleNode("layout").InnerText = ((int)display.layout).ToString();
                        displayNode.SelectSingleNode("rotation").InnerText = display.rotation.ToString();
                        displayNode.SelectSingleNode("startmaximized").InnerText = display.startmaximized.ToString();
                        displayNode.SelectSingleNode("showtrailers").InnerText = display.showtrailers.ToString();
                        displayNode.SelectSingleNode("audiodevice").InnerText = display.audiodevice.ToString();
                        // audiodevicename is optional, and null is stored as an empty element.
                        displayNode.SelectSingleNode("audiodevicename").InnerText = display.audiodevicename != null ? display.audiodevicename.ToString() : "";
                        displayNode.SelectSingleNode("monitorid").InnerText = display.monitorid.ToString();
                        displayNode.SelectSingleNode("onlyshowonmonitor").InnerText = display.onlyShowOnMonitor.ToString();

                        if (displayNode.SelectSingleNode("function") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "function", null);
                            d1.InnerText = ((int)display.function).ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showtrivia") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showtrivia", null);
                            d1.InnerText = display.showtrivia.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showshowtimes") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showshowtimes", null);
                            d1.InnerText = display.showshowtimes.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showmotionposters") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showmotionposters", null);
                            d1.InnerText = display.showmotionposters.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("friendlyname") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "friendlyname", null);
                            d1.InnerText = display.friendlyname != null ? display.friendlyname.ToString() : "";
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("displaygroupname") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "displaygroupname", null);
                            // displaygroupid is a string and is written under the element name
                            // "displaygroupname". "0" means no group.
                            d1.InnerText = display.displaygroupid != null ? display.displaygroupid.ToString() : "0";
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("casttarget") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "casttarget", null);
                            d1.InnerText = display.castdevicename != null ? display.castdevicename.ToString() : "";
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("autostartcast") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "autostartcast", null);
                            d1.InnerText = display.autostartcast.ToString();
                            displayNode.AppendChild(d1);
                        }

                        //visual options
                        if (displayNode.SelectSingleNode("showaspect") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showaspect", null);
                            d1.InnerText = display.visualoptions.showaspect.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showaudio") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showaudio", null);
                            d1.InnerText = display.visualoptions.showaudio.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showclock") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showclock", null);
                            d1.InnerText = display.visualoptions.showclock.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showheader") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showheader", null);
                            d1.InnerText = display.visualoptions.showheader.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showmpaa") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showmpaa", null);
                            d1.InnerText = display.visualoptions.showmpaa.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showplaybackprogress") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showplaybackprogress", null);
                            d1.InnerText = display.visualoptions.showplaybackprogress.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showpluginstatus") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showpluginstatus", null);
                            d1.InnerText = display.visualoptions.showpluginstatus.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showrating") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showrating", null);
                            d1.InnerText = display.visualoptions.showrating.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showresolution") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showresolution", null);
                            d1.InnerText = display.visualoptions.showresolution.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showstudio") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showstudio", null);
                            d1.InnerText = display.visualoptions.showstudio.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showtagline") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showtagline", null);
                            d1.InnerText = display.visualoptions.showtagline.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showtrailericon") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showtrailericon", null);
                            d1.InnerText = display.visualoptions.showtrailericon.ToString();
                            displayNode.AppendChild(d1);
                        }

                        if (displayNode.SelectSingleNode("showstartendtimes") == null)
                        {
                            XmlNode d1 = doc.CreateNode(XmlNodeType.Element, "showstartendtimes", null);
                            d1.InnerText = display.visualoptions.showstartendtimes.ToString();
                            displayNode.AppendChild(d1);
                        }
                        // These assignments repeat for the elements created just above, so every
                        // field ends with the current value whether it existed before or not.
                        displayNode.SelectSingleNode("function").InnerText = ((int)display.function).ToString();
                        displayNode.SelectSingleNode("showtrivia").InnerText = display.showtrivia.ToString();
                        displayNode.SelectSingleNode("showshowtimes").InnerText = display.showshowtimes.ToString();
                        displayNode.SelectSingleNode("showmotionposters").InnerText = display.showmotionposters.ToString();
                        displayNode.SelectSingleNode("friendlyname").InnerText = display.friendlyname != null ? display.friendlyname.ToString() : "";
                        displayNode.SelectSingleNode("displaygroupname").InnerText = display.displaygroupid != null ? display.displaygroupid.ToString() : "0";
                        displayNode.SelectSingleNode("casttarget").InnerText = display.castdevicename != null ? display.castdevicename.ToString() : "";
                        displayNode.SelectSingleNode("autostartcast").InnerText = display.autostartcast.ToString();
                        displayNode.SelectSingleNode("showaspect").InnerText = display.visualoptions.showaspect.ToString();
                        displayNode.SelectSingleNode("showaudio").InnerText = display.visualoptions.showaudio.ToString();
                        displayNode.SelectSingleNode("showclock").InnerText = display.visualoptions.showclock.ToString();
                        displayNode.SelectSingleNode("showheader").InnerText = display.visualoptions.showheader.ToString();
                        displayNode.SelectSingleNode("showmpaa").InnerText = display.visualoptions.showmpaa.ToString();
                        displayNode.SelectSingleNode("showplaybackprogress").InnerText = display.visualoptions.showplaybackprogress.ToString();
                        displayNode.SelectSingleNode("showpluginstatus").InnerText = display.visualoptions.showpluginstatus.ToString();
                        displayNode.SelectSingleNode("showrating").InnerText = display.visualoptions.showrating.ToString();
                        displayNode.SelectSingleNode("showresolution").InnerText = display.visualoptions.showresolution.ToString();
                        displayNode.SelectSingleNode("showstudio").InnerText = display.visualoptions.showstudio.ToString();
                        displayNode.SelectSingleNode("showtagline").InnerText = display.visualoptions.showtagline.ToString();
                        displayNode.SelectSingleNode("showtrailericon").InnerText = display.visualoptions.showtrailericon.ToString();
                        displayNode.SelectSingleNode("showstartendtimes").InnerText = display.visualoptions.showstartendtimes.ToString();
                    }
                }
                try
                {
                    // Only the save is guarded. A failed lookup above, such as a non-numeric
                    // displayid, throws to the caller.
                    doc.Save(filename);
                }
                catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error updating display config. " + e.Message); }
            }
        }

        /// <summary>
        /// Renames a display group in displaygroupconfig.xml, matched by displaygroupid; only
        /// friendlyname changes. Only the save is guarded, so a null friendlyname or a non-numeric
        /// id throws to the caller.
        /// </summary>
        public static void updateDisplayGroupConfig(MoviePoster.displayGroupConfig display)
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "displaygroupconfig.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNode configNode = doc.SelectSingleNode("displaygroups");
                foreach (XmlNode displayNode in configNode.ChildNodes)
                {
                    if (Convert.ToInt32(displayNode.SelectSingleNode("displaygroupid").InnerText) == display.displaygroupid)
                    {
                        displayNode.SelectSingleNode("friendlyname").InnerText = display.friendlyname.ToString();
                    }
                }
                try
                {
                    doc.Save(filename);
                }
                catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error updating displaygroup config. " + e.Message); }
            }
        }

        /// <summary>
        /// Saves a window's position and size for one display. Convert.ToInt32 on a double rounds
        /// to the nearest integer with ties to even, so 10.5 becomes 10 and 11.5 becomes 12.
        /// startmaximized changes only when maximized is given.
        /// </summary>
        public static void updateDisplaySizeAndPosition(int id, double xpos, double ypos, double width, double height, bool? maximized = null)
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "displayconfig.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    XmlNode configNode = doc.SelectSingleNode("displays");
                    foreach (XmlNode displayNode in configNode.ChildNodes)
                    {
                        if (Convert.ToInt32(displayNode.SelectSingleNode("displayid").InnerText) == id)
                        {
                            displayNode.SelectSingleNode("xpos").InnerText = Convert.ToInt32(xpos).ToString();
                            displayNode.SelectSingleNode("ypos").InnerText = Convert.ToInt32(ypos).ToString();
                            displayNode.SelectSingleNode("height").InnerText = Convert.ToInt32(height).ToString();
                            displayNode.SelectSingleNode("width").InnerText = Convert.ToInt32(width).ToString();

                            if (maximized != null)
                            {
                                displayNode.SelectSingleNode("startmaximized").InnerText = Convert.ToBoolean(maximized).ToString();
                            }
                        }
                    }
                    doc.Save(filename);
                }
                catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error display size and position. " + e.Message); }
            }
        }

        /// <summary>
        /// Removes the displays whose ids are listed from displayconfig.xml and saves the file once
        /// at the end.
        /// </summary>
        public static void removeDisplay(int[] id)
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "displayconfig.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNode configNode = doc.SelectSingleNode("displays");
                // Each requested id scans every display node, so removing k displays from a file
                // of n displays takes k×n comparisons.
                for (int j = 0; j < id.Length; j++)
                {
                    try
                    {
                        foreach (XmlNode displayNode in configNode.ChildNodes)
                        {
                            try
                            {
                                int displayid = Convert.ToInt32(displayNode.SelectSingleNode("displayid").InnerText);
                                if (id[j] == displayid)
                                {
                                    // Removing a node while enumerating ChildNodes can skip the
                                    // sibling that follows it. The per-node try keeps one bad
                                    // entry from stopping the rest.
                                    configNode.RemoveChild(displayNode);
                                }
                            }
                            catch (Exception e) { Console.WriteLine("error deleting display: " + e.Message); }
                        }
                    }
                    catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("error removing display for config file. " + e.Message); }
                }
                doc.Save(filename);
            }
        }

        /// <summary>
        /// Removes the listed display groups that have no display assigned and returns a JSON array
        /// with one result per group: success, id, friendly name and a message. Groups still in use
        /// are reported as failures and kept, and unknown ids get no entry. The remaining groups
        /// are written back through saveDisplayGroupConfig.
        /// </summary>
        public static string removeDisplayGroup(int[] id)
        {
            List<MoviePoster.removedisplayJSON> results = new List<MoviePoster.removedisplayJSON>();

            //get all displays
            List<MoviePoster.displayConfig> displays = getDisplayConfig();
            // The display and group lists are read once before the loop, so every decision
            // reflects the files as they were at the start.
            List<MoviePoster.displayGroupConfig> displaygroups = getDisplayGroupConfig();
            List<MoviePoster.displayGroupConfig> removeList = new List<MoviePoster.displayGroupConfig>();

            //get all displaygroups
            for (int j = 0; j < id.Length; j++)
            {
                try
                {
                    foreach (MoviePoster.displayGroupConfig group in displaygroups)
                    {
                        //if the group id is in the list of input id's
                        if (id[j] == group.displaygroupid)
                        {
                            try
                            {
                                //determine of there are any displays assigned to this group
                                bool displayFound = false;
                                foreach (MoviePoster.displayConfig displaychk in displays)
                                {
                                    // A display's group id is a string, so a non-numeric value
                                    // throws, is logged, and the group is left in place.
                                    if (Convert.ToInt32(displaychk.displaygroupid) == id[j])
                                    {
                                        displayFound = true;
                                    }
                                }

                                //if there are displays assigned to this group, it cannot be deleted.
                                if (!displayFound)
                                {
                                    removeList.Add(group);
                                }
                                else
                                {
                                    MoviePoster.removedisplayJSON t = new MoviePoster.removedisplayJSON();
                                    t.success = false;
                                    t.id = id[j];
                                    t.friendlyname = group.friendlyname;
                                    t.message = "contains active displays and cannot be removed";
                                    results.Add(t);
                                }
                            }
                            catch (Exception e)
                            {
                                MoviePoster.PosterController.LogWriter.WriteLine("Error removing displaygroup: " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error removing displaygroup: " + e.Message); }
            }

            //remove all displaygroups that have no displays assigned
            foreach (MoviePoster.displayGroupConfig group in removeList)
            {
                // Remove works by reference, which holds here because the objects in removeList
                // came from this same list.
                displaygroups.Remove(group);
                MoviePoster.removedisplayJSON t = new MoviePoster.removedisplayJSON();
                t.success = true;
                t.id = group.displaygroupid;
                t.friendlyname = group.friendlyname;
                t.message = "has been removed";
                results.Add(t);
            }

            //save the remaining displaygroups

            saveDisplayGroupConfig(displaygroups);

            // Newtonsoft serialises the array of result objects. The removed groups follow the
            // refused ones in the output.
            return Newtonsoft.Json.JsonConvert.SerializeObject(results.ToArray());
        }

        /// <summary>
        /// Updates the IR code of each command already present in irCodes.xml, matched by name, and
        /// saves the file once after all commands. Errors are logged, and nothing is saved in that
        /// case.
        /// </summary>
        public static void saveIrConfig(List<MoviePoster.irCommand> commands)
        {
            try
            {
                string filename = Path.Combine(MoviePoster.locations.systemLocation, "irCodes.xml");
                if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    XmlNode configNode = doc.SelectSingleNode("ircommands");

                    foreach (MoviePoster.irCommand c in commands)
                    {
                        foreach (XmlNode commandNode in configNode.ChildNodes)
                        {
                            // Every child of <ircommands> needs a <name>. A node without one
                            // throws, and the catch below stops before the save.
                            if (commandNode.SelectSingleNode("name").InnerText == c.name)
                            {
                                // Only commands already in the file are updated. New names are
                                // ignored.
                                commandNode.SelectSingleNode("ircode").InnerText = c.irCode;
                            }
                        }
                    }
                    doc.Save(filename);
                }
            }
            catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error saving ir command config: " + e.Message); }
        }

        /// <summary>
        /// Writes every given display to displayconfig.xml. Existing displayids are updated through
        /// updateDisplayConfig, and new ones are appended with all their fields and saved straight
        /// away.
        /// </summary>
        public static void saveDisplayConfig(List<MoviePoster.displayConfig> displays)
        {
            try
            {
                string filename = Path.Combine(MoviePoster.locations.systemLocation, "displayconfig.xml");
                if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    XmlNode configNode = doc.SelectSingleNode("displays");

                    // Displays are processed one at a time, so each update or append sees the file
                    // as the previous one left it.
                    foreach (MoviePoster.displayConfig d in displays)
                    {
                        bool found = false;
                        foreach (XmlNode displayNode in configNode.ChildNodes)
                        {
                            // A matching id is updated through updateDisplayConfig, which loads
                            // and saves the file on its own. This in-memory doc is saved only when
                            // a new display is appended.
                            if (Convert.ToInt32(displayNode.SelectSingleNode("displayid").InnerText) == d.displayid)
                            {
                                updateDisplayConfig(d);
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            // Reloaded first: the updates above were saved to the file, and this
                            // stale copy would overwrite them.
                            doc.Load(filename);
                            configNode = doc.SelectSingleNode("displays");
                            XmlNode displaynode = doc.CreateNode(XmlNodeType.Element, "display", null);

                            XmlNode displayIdNode = doc.CreateNode(XmlNodeType.Element, "displayid", null);
                            displayIdNode.InnerText = d.displayid.ToString();
                            displaynode.AppendChild(displayIdNode);

                            XmlNode friendlynameNode = doc.CreateNode(XmlNodeType.Element, "friendlyname", null);
                            // A new display needs a non-null friendlyname, or ToString throws and
                            // the outer catch stops the save.
                            friendlynameNode.InnerText = d.friendlyname.ToString();
                            displaynode.AppendChild(friendlynameNode);

                            XmlNode layoutNode = doc.CreateNode(XmlNodeType.Element, "layout", null);
                            layoutNode.InnerText = ((int)d.layout).ToString();
                            displaynode.AppendChild(layoutNode);

                            XmlNode xposNode = doc.CreateNode(XmlNodeType.Element, "xpos", null);
                            xposNode.InnerText = Convert.ToInt32(d.xpos).ToString();
                            displaynode.AppendChild(xposNode);

                            XmlNode yposNode = doc.CreateNode(XmlNodeType.Element, "ypos", null);
                            yposNode.InnerText = Convert.ToInt32(d.ypos).ToString();
                            displaynode.AppendChild(yposNode);

                            XmlNode heightNode = doc.CreateNode(XmlNodeType.Element, "height", null);
                            heightNode.InnerText = Convert.ToInt32(d.height).ToString();
                            displaynode.AppendChild(heightNode);

                            XmlNode widthNode = doc.CreateNode(XmlNodeType.Element, "width", null);
                            widthNode.InnerText = Convert.ToInt32(d.width).ToString();
                            displaynode.AppendChild(widthNode);

                            XmlNode rotationNode = doc.CreateNode(XmlNodeType.Element, "rotation", null);
                            rotationNode.InnerText = d.rotation.ToString();
                            displaynode.AppendChild(rotationNode);

                            XmlNode showtrailersNode = doc.CreateNode(XmlNodeType.Element, "showtrailers", null);
                            showtrailersNode.InnerText = d.showtrailers.ToString();
                            displaynode.AppendChild(showtrailersNode);

                            XmlNode startmaximizedNode = doc.CreateNode(XmlNodeType.Element, "startmaximized", null);
                            startmaximizedNode.InnerText = d.startmaximized.ToString();
                            displaynode.AppendChild(startmaximizedNode);

                            XmlNode audiodeviceNode = doc.CreateNode(XmlNodeType.Element, "audiodevice", null);
                            audiodeviceNode.InnerText = d.audiodevice.ToString();
                            displaynode.AppendChild(audiodeviceNode);

                            XmlNode audiodevicenameNode = doc.CreateNode(XmlNodeType.Element, "audiodevicename", null);
                            audiodevicenameNode.InnerText = d.audiodevicename;
                            displaynode.AppendChild(audiodevicenameNode);

                            XmlNode displaygroupNode = doc.CreateNode(XmlNodeType.Element, "displaygroupname", null);
                            // The display's group id is stored under the element name
                            // displaygroupname, and getDisplayConfig reads it back into
                            // displaygroupid.
                            displaygroupNode.InnerText = d.displaygroupid;
                            displaynode.AppendChild(displaygroupNode);

                            XmlNode monitoridNode = doc.CreateNode(XmlNodeType.Element, "monitorid", null);
                            monitoridNode.InnerText = d.monitorid.ToString();
                            displaynode.AppendChild(monitoridNode);

                            XmlNode onlyshowmonitorNode = doc.CreateNode(XmlNodeType.Element, "onlyshowonmonitor", null);
                            onlyshowmonitorNode.InnerText = d.onlyShowOnMonitor.ToString();
                            displaynode.AppendChild(onlyshowmonitorNode);

                            XmlNode functionNode = doc.CreateNode(XmlNodeType.Element, "function", null);
                            functionNode.InnerText = ((int)d.function).ToString();
                            displaynode.AppendChild(functionNode);

                            XmlNode showtriviaNode = doc.CreateNode(XmlNodeType.Element, "showtrivia", null);
                            showtriviaNode.InnerText = d.showtrivia.ToString();
                            displaynode.AppendChild(showtriviaNode);

                            XmlNode showshowtimesNode = doc.CreateNode(XmlNodeType.Element, "showshowtimes", null);
                            showshowtimesNode.InnerText = d.showshowtimes.ToString();
                            displaynode.AppendChild(showshowtimesNode);

                            XmlNode showmotionpostersNode = doc.CreateNode(XmlNodeType.Element, "showmotionposters", null);
                            showmotionpostersNode.InnerText = d.showmotionposters.ToString();
                            displaynode.AppendChild(showmotionpostersNode);

                            //visual options
                            //showaspect
                            XmlNode showaspectNode = doc.CreateNode(XmlNodeType.Element, "showaspect", null);
                            showaspectNode.InnerText = d.visualoptions.showaspect.ToString();
                            displaynode.AppendChild(showaspectNode);

                            //showaudio
                            XmlNode showaudioNode = doc.CreateNode(XmlNodeType.Element, "showaudio", null);
                            showaudioNode.InnerText = d.visualoptions.showaudio.ToString();
                            displaynode.AppendChild(showaudioNode);

                            //showclock
                            XmlNode showclockNode = doc.CreateNode(XmlNodeType.Element, "showclock", null);
                            showclockNode.InnerText = d.visualoptions.showclock.ToString();
                            displaynode.AppendChild(showclockNode);

                            //showheader
                            XmlNode showheaderNode = doc.CreateNode(XmlNodeType.Element, "showheader", null);
                            showheaderNode.InnerText = d.visualoptions.showheader.ToString();
                            displaynode.AppendChild(showheaderNode);

                            //showmpaa
                            XmlNode showmpaaNode = doc.CreateNode(XmlNodeType.Element, "showmpaa", null);
                            showmpaaNode.InnerText = d.visualoptions.showmpaa.ToString();
                            displaynode.AppendChild(showmpaaNode);

                            //showplaybackprogress
                            XmlNode showplaybackprogressNode = doc.CreateNode(XmlNodeType.Element, "showplaybackprogress", null);
                            showplaybackprogressNode.InnerText = d.visualoptions.showplaybackprogress.ToString();
                            displaynode.AppendChild(showplaybackprogressNode);

                            //showpluginstatus
                            XmlNode showpluginstatusNode = doc.CreateNode(XmlNodeType.Element, "showpluginstatus", null);
                            showpluginstatusNode.InnerText = d.visualoptions.showpluginstatus.ToString();
                            displaynode.AppendChild(showpluginstatusNode);

                            //showrating
                            XmlNode showratingNode = doc.CreateNode(XmlNodeType.Element, "showrating", null);
                            showratingNode.InnerText = d.visualoptions.showrating.ToString();
                            displaynode.AppendChild(showratingNode);

                            //showresolution
                            XmlNode showresolutionNode = doc.CreateNode(XmlNodeType.Element, "showresolution", null);
                            showresolutionNode.InnerText = d.visualoptions.showresolution.ToString();
                            displaynode.AppendChild(showresolutionNode);

                            //showstudio
                            XmlNode showstudioNode = doc.CreateNode(XmlNodeType.Element, "showstudio", null);
                            showstudioNode.InnerText = d.visualoptions.showstudio.ToString();
                            displaynode.AppendChild(showstudioNode);

                            //showtagline
                            XmlNode showtaglineNode = doc.CreateNode(XmlNodeType.Element, "showtagline", null);
                            showtaglineNode.InnerText = d.visualoptions.showtagline.ToString();
                            displaynode.AppendChild(showtaglineNode);

                            //showtrailericon
                            XmlNode showtrailericonNode = doc.CreateNode(XmlNodeType.Element, "showtrailericon", null);
                            showtrailericonNode.InnerText = d.visualoptions.showtrailericon.ToString();
                            displaynode.AppendChild(showtrailericonNode);

                            //showstartendtimes
                            XmlNode showstartendtimesNode = doc.CreateNode(XmlNodeType.Element, "showstartendtimes", null);
                            showstartendtimesNode.InnerText = d.visualoptions.showstartendtimes.ToString();
                            displaynode.AppendChild(showstartendtimesNode);

                            // casting options
                            XmlNode autostartcastNode = doc.CreateNode(XmlNodeType.Element, "autostartcast", null);
                            autostartcastNode.InnerText = d.autostartcast.ToString();
                            displaynode.AppendChild(autostartcastNode);

                            XmlNode casttargetNode = doc.CreateNode(XmlNodeType.Element, "casttarget", null);
                            casttargetNode.InnerText = d.castdevicename != null ? d.castdevicename.ToString() : "";
                            displaynode.AppendChild(casttargetNode);

                            configNode.AppendChild(displaynode);
                            // Saving after each new display means the next display's
                            // updateDisplayConfig call loads a file that already contains it.
                            doc.Save(filename);
                        }
                    }
                }
            }
            catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error saving display config: " + e.Message); }
        }

        /// <summary>
        /// Makes displaygroupconfig.xml match the given list. Groups missing from the list are
        /// removed and saved first, existing groups are renamed through updateDisplayGroupConfig,
        /// and new groups are appended with their id and friendly name. Errors are logged.
        /// </summary>
        public static void saveDisplayGroupConfig(List<MoviePoster.displayGroupConfig> displayGroups)
        {
            try
            {
                string filename = Path.Combine(MoviePoster.locations.systemLocation, "displaygroupconfig.xml");
                if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);

                    //remove any displaygroup that is no longer in the list of displaygroups
                    XmlNode configNode = doc.SelectSingleNode("displaygroups");
                    try
                    {

                        List<XmlNode> remove = new List<XmlNode>();
                        foreach (XmlNode displaygroupNode in configNode.ChildNodes)
                        {
                            bool keepnode = false;
                            foreach (MoviePoster.displayGroupConfig d in displayGroups)
                            {
                                // Each node's id is parsed once for every listed group. A
                                // non-numeric id throws, and the catch below skips all removals.
                                if (Convert.ToInt32(displaygroupNode.SelectSingleNode("displaygroupid").InnerText) == d.displaygroupid)
                                {
                                    // The flag is true when the node's id is still in the list, so
                                    // such a node is kept. Only nodes with no matching entry are
                                    // removed.
                                    keepnode = true;
                                }
                            }

                            if (!keepnode)
                            {
                                remove.Add(displaygroupNode);
                            }
                        }

                        foreach (XmlNode d in remove)
                        {
                            configNode.RemoveChild(d);
                        }

                        // The removals are saved before any update, because
                        // updateDisplayGroupConfig loads the file from disk.
                        doc.Save(filename);
                    }
                    catch (Exception e)
                    { MoviePoster.PosterController.LogWriter.WriteLine("Error removing display group form config file: " + e.Message); }

                    foreach (MoviePoster.displayGroupConfig d in displayGroups)
                    {
                        bool found = false;
                        // After a successful save above, configNode reflects the pruned file.
                        foreach (XmlNode displaygroupNode in configNode.ChildNodes)
                        {
                            if (Convert.ToInt32(displaygroupNode.SelectSingleNode("displaygroupid").InnerText) == d.displaygroupid)
                            {
                                // Existing groups are renamed through updateDisplayGroupConfig,
                                // which reloads the file saved just above.
                                updateDisplayGroupConfig(d);
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            // Reloaded first: the updates above were saved to the file, and this
                            // stale copy would overwrite them.
                            doc.Load(filename);
                            configNode = doc.SelectSingleNode("displaygroups");
                            XmlNode displaygroupnode = doc.CreateNode(XmlNodeType.Element, "group", null);

                            XmlNode displaygroupIdNode = doc.CreateNode(XmlNodeType.Element, "displaygroupid", null);
                            displaygroupIdNode.InnerText = d.displaygroupid.ToString();
                            displaygroupnode.AppendChild(displaygroupIdNode);

                            XmlNode friendlynameNode = doc.CreateNode(XmlNodeType.Element, "friendlyname", null);
                            friendlynameNode.InnerText = d.friendlyname;
                            displaygroupnode.AppendChild(friendlynameNode);

                            configNode.AppendChild(displaygroupnode);
                            doc.Save(filename);
                        }
                    }
                }
            }
            catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("Error saving displaygroup config: " + e.Message); }
        }

        /// <summary>
        /// Adds a showtime to Showtimes.xml as a &lt;movie&gt; entry with a new guid, the id and
        /// the display text, then adds the id to the Showtimes custom list. Nothing happens when
        /// the file does not exist.
        /// </summary>
        public static void addShowtime(string imdbid, string showtimeText)
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "Showtimes.xml");
            Guid showtimeguid = Guid.NewGuid();
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNode configNode = doc.SelectSingleNode("showtimes");

                XmlNode newnode = doc.CreateNode(XmlNodeType.Element, "movie", null);

                XmlNode guidnode = doc.CreateNode(XmlNodeType.Element, "guid", null);
                // The "N" format gives 32 hex digits with no dashes. removeShowtime compares guids
                // against that exact text.
                guidnode.InnerText = showtimeguid.ToString("N");
                newnode.AppendChild(guidnode);

                XmlNode id = doc.CreateNode(XmlNodeType.Element, "imdbid", null);
                id.InnerText = imdbid;
                newnode.AppendChild(id);

                XmlNode showtimetext = doc.CreateNode(XmlNodeType.Element, "showtimetext", null);
                showtimetext.InnerText = showtimeText;
                newnode.AppendChild(showtimetext);

                configNode.AppendChild(newnode);
                doc.Save(filename);

                // Also add it to the Showtimes custom list
                List<string> add = new List<string>();
                add.Add(imdbid);
                // addToCustomList takes a list of ids, so the single id is wrapped in one.
                MoviePoster.CustomLists.addToCustomList("Showtimes", add);
            }
        }

        /// <summary>
        /// Empties Showtimes.xml and deletes the Showtimes custom list. A missing file does
        /// nothing.
        /// </summary>
        public static void clearShowtimes()
        {
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "Showtimes.xml");
            Guid showtimeguid = Guid.NewGuid();
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                // RemoveAll also drops attributes on <showtimes>. The Showtimes custom list is
                // deleted to match.
                doc.SelectSingleNode("showtimes").RemoveAll();
                doc.Save(filename);

                MoviePoster.CustomLists.deleteList("Showtimes");
            }
        }

        /// <summary>
        /// Reads irCodes.xml into irCommand objects with name, code and sort order. A missing file
        /// gives an empty list, and an error returns the commands read before it.
        /// </summary>
        public static List<MoviePoster.irCommand> getIrConfig()
        {
            List<MoviePoster.irCommand> commands = new List<MoviePoster.irCommand>();

            string filename = Path.Combine(MoviePoster.locations.systemLocation, "irCodes.xml");
            if (File.Exists(filename))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);

                    XmlNode configNode = doc.SelectSingleNode("ircommands");
                    // Only <command> children are read; comments and other elements are skipped.
                    foreach (XmlNode commandNode in configNode)
                    {
                        if (commandNode.Name == "command")
                        {
                            MoviePoster.irCommand cmd = new MoviePoster.irCommand();
                            // Child names are compared after lowercasing, so <IrCode> and <ircode>
                            // both fill irCode.
                            foreach (XmlNode node in commandNode.ChildNodes)
                            {
                                switch (node.Name.ToLower())
                                {
                                    case "name":
                                        cmd.name = node.InnerText;
                                        break;

                                    case "ircode":
                                        cmd.irCode = node.InnerText;
                                        break;

                                    case "sort":
                                        // A non-numeric sort value throws, and the catch returns
                                        // only the commands read so far.
                                        cmd.sort = Convert.ToInt32(node.InnerText);
                                        break;
                                }
                            }
                            commands.Add(cmd);
                        }
                    }
                }
                catch
                {
                }
            }
            return commands;
        }

        /// <summary>
        /// Reads schedule.xml into scheduleConfig objects: id and name, theme and its override
        /// flag, the sources override flag, start and end times, repeat type and the source list. A
        /// non-numeric id or a bad override flag throws; reading stops with the schedules parsed so
        /// far, and the error is logged.
        /// </summary>
        public static List<MoviePoster.scheduleConfig> getScheduleConfig(int id = -1)
        {
            List<MoviePoster.scheduleConfig> scheduleconfig = new List<MoviePoster.scheduleConfig>();

            string filename = Path.Combine(MoviePoster.locations.systemLocation, "schedule.xml");
            // A file of 2 bytes or less is treated as empty and yields no schedules.
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename) && new FileInfo(filename).Length > 2)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);

                    XmlNode configNode = doc.SelectSingleNode("Schedules");
                    foreach (XmlNode scheduleNode in configNode)
                    {
                        if (scheduleNode.Name.ToLower() == "schedule")
                        {
                            MoviePoster.scheduleConfig schedule = new MoviePoster.scheduleConfig();

                            foreach (XmlNode node in scheduleNode.ChildNodes)
                            {
                                switch (node.Name.ToLower())
                                {
                                    case "scheduleid":
                                        schedule.scheduleid = Convert.ToInt32(node.InnerText);
                                        break;
                                    case "schedulename":
                                        schedule.schedulename = node.InnerText;
                                        break;
                                    case "theme":
                                        schedule.themepath = node.InnerText;
                                        break;
                                    case "overridetheme":
                                        // Convert.ToBoolean accepts "True" or "False" in any case,
                                        // and any other text throws.
                                        schedule.overridetheme = Convert.ToBoolean(node.InnerText);
                                        break;
                                    // The element name is spelled "overrridesources" with three
                                    // r's. Files must use that spelling or the flag is not read.
                                    case "overrridesources":
                                        schedule.overridesources = Convert.ToBoolean(node.InnerText);
                                        break;
                                    case "timespanstart":
                                        // A start time that does not parse becomes DateTime's
                                        // default value rather than failing the whole schedule.
                                        try { schedule.timespanstart = Convert.ToDateTime(node.InnerText); }
                                        catch { schedule.timespanstart = new DateTime(); }
                                        break;
                                    case "timespanend":
                                        try { schedule.timespanend = Convert.ToDateTime(node.InnerText); }
                                        catch { schedule.timespanend = new DateTime(); }
                                        break;
                                    case "repeat":
                                        try
                                        {
                                            node.InnerText.ToLower();
                                            // The lowercased text must match the enum member names
                                            // exactly. Anything else falls back to none.
                                            schedule.repeat = (MoviePoster.repeatType)Enum.Parse(typeof(MoviePoster.repeatType), node.InnerText.ToLower());
                                        }
                                        catch
                                        {
                                            schedule.repeat = MoviePoster.repeatType.none;
                                        }
                                        break;

                                    case "sources":
                                        //<source>
                                        try
                                        {
                                            // The list is replaced when <sources> is read, so a
                                            // schedule without that element keeps whatever
                                            // scheduleConfig sets by default.
                                            schedule.sources = new List<MoviePoster.scheduleSource>();
                                            foreach (XmlNode sourceNode in node.ChildNodes)
                                            {
                                                if (sourceNode.Name.ToLower() == "source")
                                                {
                                                    MoviePoster.scheduleSource source = new MoviePoster.scheduleSource();
                                                    foreach (XmlNode innerNode in sourceNode.ChildNodes)
                                                    {
                                                        try
                                                        {
                                                            switch (innerNode.Name.ToLower())
                                                            {
                                                                case "type":
                                                                    Console.WriteLine("SourceDataType: " + innerNode.InnerText.ToLower());
                                                                    // Each inner element is parsed on its own, so a bad
                                                                    // type is logged and the source is still added with
                                                                    // its default type.
                                                                    source.sourcetype = (MoviePoster.sourceType)Enum.Parse(typeof(MoviePoster.sourceType), innerNode.InnerText.ToLower());
                                                                    break;

                                                                case "name":
                                                                    source.sourceName = innerNode.InnerText;
                                                                    break;

                                                            }
                                                        }
                                                        catch (Exception e) { MoviePoster.PosterController.LogWriter.WriteLine("ERROR getting scheduled source. " + e.Message); }
                                                    }
                                                    schedule.sources.Add(source);
                                                }
                                            }
                                        }
                                        catch
                                        { }
                                        break;
                                        //</source>
                                }
                            }
                            scheduleconfig.Add(schedule);
                        }
                    }
                }
                catch (Exception e)
                {
                    MoviePoster.PosterController.LogWriter.WriteLine("ERROR getting schedule. " + e.Message);
                }
            }
            return scheduleconfig;
        }

        /// <summary>
        /// Reads displayconfig.xml into displayConfig objects: all of them for id -1, or only the
        /// matching one. A missing, nearly empty or unreadable file is replaced with the default
        /// from settings and read again.
        /// </summary>
        public static List<MoviePoster.displayConfig> getDisplayConfig(int id = -1)
        {
            List<MoviePoster.displayConfig> displays = new List<MoviePoster.displayConfig>();

            string filename = Path.Combine(MoviePoster.locations.systemLocation, "displayconfig.xml");
            if (!FilePathHasInvalidChars(filename))
            {
                if (File.Exists(filename) && new FileInfo(filename).Length > 2)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(filename);

                        XmlNode configNode = doc.SelectSingleNode("displays");
                        // Only <display> children are read.
                        foreach (XmlNode displayNode in configNode)
                        {
                            if (displayNode.Name == "display")
                            {
                                MoviePoster.displayConfig display = new MoviePoster.displayConfig();
                                //initialize bools
                                display.visualoptions = new MoviePoster.visualOptions();
                                // showmotionposters defaults to true, so older files without that
                                // element keep motion posters on.
                                display.showmotionposters = true;
                                foreach (XmlNode node in displayNode.ChildNodes)
                                {
                                    switch (node.Name.ToLower())
                                    {
                                        case "displayid":
                                            // A non-numeric displayid throws. The catch below then
                                            // deletes the file and falls back to the default.
                                            display.displayid = Convert.ToInt32(node.InnerText);
                                            break;

                                        case "layout":
                                            // The integer is cast to the layout enum without a
                                            // range check, so an unknown number becomes an enum
                                            // value with no name.
                                            display.layout = (MoviePoster.displayLayout)Convert.ToInt32(node.InnerText);
                                            break;

                                        case "xpos":
                                            try { display.xpos = Convert.ToInt32(node.InnerText); }
                                            catch { display.xpos = 0; }
                                            break;

                                        case "ypos":
                                            try { display.ypos = Convert.ToInt32(node.InnerText); }
                                            catch { display.ypos = 0; }
                                            break;

                                        case "height":
                                            try { display.height = Convert.ToInt32(node.InnerText); }
                                            catch { display.height = 500; }
                                            // A missing or bad height or width becomes 500, and
                                            // bad positions become 0. Other bad values throw, and
                                            // the whole file is replaced with the default.
                                            break; ;

                                        case "width":
                                            try { display.width = Convert.ToInt32(node.InnerText); }
                                            catch { display.width = 500; }
                                            break; ;

                                        case "rotation":
                                            display.rotation = Convert.ToInt32(node.InnerText);
                                            break;

                                        case "showtrailers":
                                            display.showtrailers = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "startmaximized":
                                            display.startmaximized = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "audiodevice":
                                            display.audiodevice = Convert.ToInt32(node.InnerText);
                                            break;

                                        case "audiodevicename":
                                            display.audiodevicename = node.InnerText;
                                            break;

                                        case "friendlyname":
                                            display.friendlyname = node.InnerText;
                                            break;

                                        case "displaygroupname":
                                            // The element name is displaygroupname, but it holds
                                            // the group id. Empty text becomes "0", meaning no
                                            // group.
                                            display.displaygroupid = node.InnerText;
                                            if (display.displaygroupid == null || display.displaygroupid.Length == 0)
                                            {
                                                display.displaygroupid = "0";
                                            }
                                            break;

                                        case "monitorid":
                                            display.monitorid = Convert.ToInt32(node.InnerText);
                                            break;

                                        case "onlyshowonmonitor":
                                            display.onlyShowOnMonitor = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showtrivia":
                                            display.showtrivia = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showshowtimes":
                                            display.showshowtimes = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showmotionposters":
                                            display.showmotionposters = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "function":
                                            display.function = (MoviePoster.displayFunction)Convert.ToInt32(node.InnerText);
                                            break;

                                        case "autostartcast":
                                            display.autostartcast = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "casttarget":
                                            display.castdevicename = node.InnerText;
                                            break;

                                        case "showaspect":
                                            display.visualoptions.showaspect = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showaudio":
                                            display.visualoptions.showaudio = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showclock":
                                            display.visualoptions.showclock = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showheader":
                                            display.visualoptions.showheader = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showmpaa":
                                            display.visualoptions.showmpaa = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showplaybackprogress":
                                            display.visualoptions.showplaybackprogress = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showpluginstatus":
                                            display.visualoptions.showpluginstatus = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showrating":
                                            display.visualoptions.showrating = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showresolution":
                                            display.visualoptions.showresolution = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showstudio":
                                            display.visualoptions.showstudio = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showtagline":
                                            display.visualoptions.showtagline = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showtrailericon":
                                            display.visualoptions.showtrailericon = Convert.ToBoolean(node.InnerText);
                                            break;

                                        case "showstartendtimes":
                                            display.visualoptions.showstartendtimes = Convert.ToBoolean(node.InnerText);
                                            break;
                                    }
                                }

                                // id -1 returns every display. Any other value returns only the
                                // matching one.
                                if (id == -1 || id == display.displayid)
                                {
                                    displays.Add(display);
                                }
                            }
                        }
                    }
                    catch
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("ERROR getting display info, using generic.");
                        // resetDisplayConfig writes the default only over a missing or empty file.
                        File.Delete(filename);
                        displays = resetDisplayConfig();
                    }
                }
                else
                {
                    // resetDisplayConfig reads the file again with the default id of -1, so after
                    // a reset every display is returned even when one id was asked for.
                    displays = resetDisplayConfig();
                }
            }
            else
            {
                displays = resetDisplayConfig();
            }
            return displays;
        }

        /// <summary>
        /// Reads displaygroupconfig.xml into displayGroupConfig objects: all of them for id -1, or
        /// only the match. A missing, nearly empty or unreadable file is reset to the default from
        /// settings.
        /// </summary>
        public static List<MoviePoster.displayGroupConfig> getDisplayGroupConfig(int id = -1)
        {
            List<MoviePoster.displayGroupConfig> displaygroups = new List<MoviePoster.displayGroupConfig>();

            string filename = Path.Combine(MoviePoster.locations.systemLocation, "displaygroupconfig.xml");
            if (!FilePathHasInvalidChars(filename))
            {
                if (File.Exists(filename) && new FileInfo(filename).Length > 2)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(filename);

                        XmlNode configNode = doc.SelectSingleNode("displaygroups");
                        foreach (XmlNode displaygroupNode in configNode)
                        {
                            if (displaygroupNode.Name == "group")
                            {
                                MoviePoster.displayGroupConfig displaygroup = new MoviePoster.displayGroupConfig();

                                foreach (XmlNode node in displaygroupNode.ChildNodes)
                                {
                                    switch (node.Name.ToLower())
                                    {
                                        case "displaygroupid":
                                            displaygroup.displaygroupid = Convert.ToInt32(node.InnerText);
                                            break;

                                        case "friendlyname":
                                            displaygroup.friendlyname = node.InnerText;
                                            break;
                                    }
                                }

                                if (id == -1 || displaygroup.displaygroupid == id)
                                {
                                    displaygroups.Add(displaygroup);
                                }
                            }
                        }
                    }
                    catch
                    {
                        MoviePoster.PosterController.LogWriter.WriteLine("ERROR getting displaygroup info, using generic.");
                        File.Delete(filename);
                        displaygroups = resetDisplayGroupConfig();
                    }
                }
                else
                {
                    // As with displays, the reset reads the file again with id -1, so the id
                    // filter is lost on this path.
                    displaygroups = resetDisplayGroupConfig();
                }
            }
            else
            {
                displaygroups = resetDisplayGroupConfig();
            }
            return displaygroups;
        }

        /// <summary>
        /// Writes the default display configuration only when the file is missing or empty, then
        /// reads it back with no id filter.
        /// </summary>
        private static List<MoviePoster.displayConfig> resetDisplayConfig()
        {
            setDefaultFileContent(Path.Combine(MoviePoster.locations.systemLocation, "displayconfig.xml"), MoviePoster.Properties.Settings.Default.defaultDisplayConfig);
            return getDisplayConfig();
        }

        private static List<MoviePoster.displayGroupConfig> resetDisplayGroupConfig()
        {
            setDefaultFileContent(Path.Combine(MoviePoster.locations.systemLocation, "displaygroupconfig.xml"), MoviePoster.Properties.Settings.Default.defaultDisplayGroupConfig);
            return getDisplayGroupConfig();
        }

        /// <summary>
        /// Saves the given XmlDocument to path only when no real file is there. Errors, such as a
        /// missing folder, are logged.
        /// </summary>
        public static void setDefaultFileContent(string path, XmlDocument Content)
        {
            try
            {
                // A file of 2 bytes or less counts as empty, so existing content is never
                // overwritten.
                if (!File.Exists(path) || new FileInfo(path).Length <= 2)
                {
                    Content.Save(path);
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Unable to create default file content: " + path + " : " + e.Message);
            }
        }

        /// <summary>
        /// Reads Showtimes.xml into showtime instances with guid, id and text, without loading any
        /// art. getShowtimeInstances is the variant that also loads art from the cache. A malformed
        /// file throws to the caller.
        /// </summary>
        public static List<ShowtimeBox.showtimeinstance> getShowtimeData()
        {
            List<ShowtimeBox.showtimeinstance> times = new List<ShowtimeBox.showtimeinstance>();

            string filename = Path.Combine(MoviePoster.locations.systemLocation, "Showtimes.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                XmlNode configNode = doc.SelectSingleNode("showtimes");
                foreach (XmlNode commandNode in configNode)
                {
                    if (commandNode.Name == "movie")
                    {
                        ShowtimeBox.showtimeinstance setup = new ShowtimeBox.showtimeinstance();
                        string showText = "";
                        foreach (XmlNode node in commandNode.ChildNodes)
                        {
                            switch (node.Name.ToLower())
                            {
                                case "guid":
                                    setup.showtimeguid = node.InnerText;
                                    break;

                                case "imdbid":
                                    setup.imdbid = node.InnerText;
                                    break;

                                case "showtimetext":
                                    showText = node.InnerText;
                                    break;
                            }
                        }

                        // Entries with an imdbid of 2 characters or fewer get no showtime data,
                        // but they are still returned.
                        if (setup.imdbid != null && setup.imdbid.Length > 2)
                        {
                            setup.showtimeData = new ShowtimeBox.ShowTimeObject();
                            setup.showtimeData.ShowtimeText = showText;
                        }

                        times.Add(setup);
                    }
                }
            }
            return times;
        }

        /// <summary>
        /// Counts the &lt;movie&gt; entries in Showtimes.xml. A missing file gives 0, and a
        /// malformed one throws.
        /// </summary>
        public static int getShowtimeCount()
        {
            int count = 0;
            string filename = Path.Combine(MoviePoster.locations.systemLocation, "Showtimes.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                XmlNode configNode = doc.SelectSingleNode("showtimes");
                foreach (XmlNode commandNode in configNode)
                {
                    if (commandNode.Name == "movie")
                    {
                        count = count + 1;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Works like getShowtimeData, but each entry also gets its MPAA image, logo and background
        /// from the cache through getShowTimeArtFromCache. Entries whose art lookup fails are left
        /// out, and a malformed file throws to the caller.
        /// </summary>
        public static List<ShowtimeBox.showtimeinstance> getShowtimeInstances()
        {
            List<ShowtimeBox.showtimeinstance> times = new List<ShowtimeBox.showtimeinstance>();

            string filename = Path.Combine(MoviePoster.locations.systemLocation, "Showtimes.xml");
            if (!FilePathHasInvalidChars(filename) && File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                XmlNode configNode = doc.SelectSingleNode("showtimes");
                foreach (XmlNode commandNode in configNode)
                {
                    if (commandNode.Name == "movie")
                    {
                        ShowtimeBox.showtimeinstance setup = new ShowtimeBox.showtimeinstance();
                        string showText = "";
                        foreach (XmlNode node in commandNode.ChildNodes)
                        {
                            switch (node.Name.ToLower())
                            {
                                case "guid":
                                    setup.showtimeguid = node.InnerText;
                                    break;

                                case "imdbid":
                                    setup.imdbid = node.InnerText;
                                    break;

                                case "showtimetext":
                                    showText = node.InnerText;
                                    break;
                            }
                        }

                        try
                        {
                            if (setup.imdbid != null && setup.imdbid.Length > 2)
                            {
                                // Art is always looked up with "en". A title missing from the
                                // cache throws, and that entry is logged and left out of the list.
                                setup.showtimeData = getShowTimeArtFromCache(setup.imdbid, "en");
                                setup.showtimeData.ShowtimeText = showText;
                            }

                            times.Add(setup);
                        }
                        catch(Exception e)
                        {
                            MoviePoster.PosterController.LogWriter.WriteLine("Error getting showtime data for " + setup.imdbid + ". " + e.Message);
                        }
                    }
                }
            }
            return times;
        }

        /// <summary>
        /// Routes extra-art caching by the id text. Any id containing "tt" takes the movie path,
        /// which includes user-defined "ttc" ids. Ids containing "gdb" get nothing here, and any
        /// other non-empty id is treated as a numeric TV id.
        /// </summary>
        public static void cacheExtraArt(string imdbid, string MovieCacheFolder, string lang)
        {
            //if this is a movie
            if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("tt"))
            {
                cacheExtraMovieArt(imdbid, MovieCacheFolder, lang);
            }

            //if this is a game
            else if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("gdb"))
            {
                //games get no extra art here
            }
            else if (imdbid != null && imdbid.Length > 0)
            {
                cacheExtraTVArt(imdbid, MovieCacheFolder, lang);
            }
        }

        /// <summary>
        /// Downloads into the title folder the first background, banner, logo (falling back to the
        /// HD logo) and disc image that fanart.tv lists. When fanart has no background,
        /// themoviedb's original backdrop is used. The file names are then recorded in the .nfo
        /// through updateNFO. Errors are logged and stop the downloads that remain.
        /// </summary>
        public static void cacheExtraMovieArt(string imdbid, string MovieCacheFolder, string lang)
        {
            try
            {
                if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("tt"))
                {
                    if (!Directory.Exists(MovieCacheFolder))
                    {
                        Directory.CreateDirectory(MovieCacheFolder);
                    }
                    MoviePoster.PosterController.LogWriter.WriteLine("Saving ExtraArt for " + imdbid + ".");
                    ExtraArtObject extra = new ExtraArtObject();
                    string filename = "";

                    fanartTV.Client c = new fanartTV.Client(MoviePosterCommon.APIKeys.fanartTVkey);

                    //strip off extra _Part# from
                    string movieid = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;

                    Console.WriteLine(movieid);
                    // fanart.tv is queried in English whatever lang is, with the most popular
                    // image first in each list.
                    fanartTV.MovieData m = c.getMovieData(movieid, fanartTV.Type.all, fanartTV.Sort.mostPopular, "en", false);
                    // The full id, including any "_n" suffix, is written back so the .nfo name
                    // below matches the cache folder's file.
                    m.imdb_id = imdbid; //set the imdbid to the original rather then the split pooriginal

                    // One WebClient handles all downloads, and DownloadFile overwrites a file with
                    // the same name.
                    System.Net.WebClient webget = new System.Net.WebClient();

                    // fanart.tv backgrounds are preferred. The original-size themoviedb backdrop
                    // is used only when fanart has none.
                    if (m.MovieBackground.Count > 0)
                    {
                        Uri u = new Uri(m.MovieBackground[0].url);
                        // The saved file takes the last segment of the URL path as its name, and
                        // the .nfo then records that name.
                        extra.backgroundImage = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.backgroundImage);
                        webget.DownloadFile(u, filename);
                    }
                    else
                    {
                        Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                        TmdbMovie movie = tmdb.GetMovieByIMDB(movieid, lang);
                        // A null backdrop_path throws here, outside the inner try, and the outer
                        // catch skips all remaining art for this title.
                        if (movie.backdrop_path.Length > 0)
                        {
                            try
                            {
                                string config_base_path = tmdb.GetConfiguration().images.base_url;
                                string poster_size = "original"; //w92, w154, w185, w342, w500, w780, or original;
                                Uri u = new Uri(config_base_path + poster_size + movie.backdrop_path);
                                extra.backgroundImage = System.IO.Path.GetFileName(u.LocalPath);
                                filename = Path.Combine(MovieCacheFolder, extra.backgroundImage);
                                webget.DownloadFile(u, filename);
                            }
                            catch (Exception)
                            {
                                MoviePoster.PosterController.LogWriter.WriteLine("Error getting backdrop from tmdb for " + imdbid);
                            }
                        }
                    }

                    if (m.MovieBanner.Count > 0)
                    {
                        Uri u = new Uri(m.MovieBanner[0].url);
                        extra.bannerImage = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.bannerImage);
                        webget.DownloadFile(u, filename);
                    }

                    if (m.movieLogos.Count > 0)
                    {
                        Uri u = new Uri(m.movieLogos[0].url);
                        extra.logo = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.logo);
                        webget.DownloadFile(u, filename);
                    }

                    // A logo name shorter than 5 characters counts as missing, and the HD logo
                    // list is tried instead.
                    if (extra.logo == null || extra.logo.Length < 5)
                    {
                        if (m.HDMovieLogos.Count > 0)
                        {
                            Uri u = new Uri(m.HDMovieLogos[0].url);
                            extra.logo = System.IO.Path.GetFileName(u.LocalPath);
                            filename = Path.Combine(MovieCacheFolder, extra.logo);
                            webget.DownloadFile(u, filename);
                        }
                    }

                    if (m.movieDiscs.Count > 0)
                    {
                        Uri u = new Uri(m.movieDiscs[0].url);
                        extra.discImage = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.discImage);
                        webget.DownloadFile(u, filename);
                    }

                    //update nfo
                    string nfoFile = Path.Combine(MovieCacheFolder, imdbid + ".nfo");
                    // Image names that were never downloaded stay null and are written as empty
                    // elements.
                    updateNFO(extra, nfoFile);
                    MoviePoster.PosterController.LogWriter.WriteLine("ExtraArt for " + imdbid + " has been saved.");
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error saving ExtraArt for " + imdbid + "to the cache. - " + e.Message);
            }
        }

        /// <summary>
        /// Downloads extra art for a TV show. The numeric themoviedb id is mapped to a thetvdb id,
        /// fanart.tv supplies background, banner and logo (with an HD logo fallback), and
        /// themoviedb's first backdrop fills in a missing background. No disc image is fetched.
        /// </summary>
        public static void cacheExtraTVArt(string imdbid, string MovieCacheFolder, string lang)
        {
            try
            {
                if (imdbid != null && imdbid.Length > 0)
                {
                    if (!Directory.Exists(MovieCacheFolder))
                    {
                        Directory.CreateDirectory(MovieCacheFolder);
                    }
                    MoviePoster.PosterController.LogWriter.WriteLine("Saving ExtraArt for " + imdbid + ".");
                    ExtraArtObject extra = new ExtraArtObject();
                    string filename = "";

                    fanartTV.Client c = new fanartTV.Client(MoviePosterCommon.APIKeys.fanartTVkey);

                    //strip off extra _Part# from
                    string movieid = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;

                    // need to look up tvdb_id from the themoviedb since the id we pass in is the originaluri 
                    Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                    // fanart.tv indexes TV by thetvdb id, so the numeric themoviedb id is first
                    // translated through its external ids.
                    string thetvdbid = tmdb.GetTVExternal(Convert.ToInt32(movieid), lang).tvdb_id;

                    // getTVData is called without a language argument, unlike the movie call.
                    fanartTV.TVData m = c.getTVData(thetvdbid, fanartTV.Type.all, fanartTV.Sort.mostPopular);
                    //set the id to the original uri type = theTVdb             
                    m.thetvdb_id = thetvdbid; 

                    System.Net.WebClient webget = new System.Net.WebClient();

                    if (m.ShowBackground.Count > 0)
                    {
                        Uri u = new Uri(m.ShowBackground[0].url);
                        extra.backgroundImage = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.backgroundImage);
                        webget.DownloadFile(u, filename);
                    }
                    else
                    {
                        // The first backdrop in themoviedb's list is taken at original size.
                        WatTmdb.V3.TmdbTvImages movie = tmdb.GetTVImages(Convert.ToInt32(movieid), lang);
                        if (movie.backdrops.Count > 0)
                        {
                            try
                            {
                                string config_base_path = tmdb.GetConfiguration().images.base_url;
                                string poster_size = "original"; //w92, w154, w185, w342, w500, w780, or original;
                                Uri u = new Uri(config_base_path + poster_size + movie.backdrops[0].file_path);
                                extra.backgroundImage = System.IO.Path.GetFileName(u.LocalPath);
                                filename = Path.Combine(MovieCacheFolder, extra.backgroundImage);
                                webget.DownloadFile(u, filename);
                            }
                            catch (Exception)
                            {
                                MoviePoster.PosterController.LogWriter.WriteLine("Error getting backdrop from tmdb for " + imdbid);
                            }
                        }
                    }

                    if (m.TVBanner.Count > 0)
                    {
                        Uri u = new Uri(m.TVBanner[0].url);
                        extra.bannerImage = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.bannerImage);
                        webget.DownloadFile(u, filename);
                    }

                    if (m.clearLogo.Count > 0)
                    {
                        Uri u = new Uri(m.clearLogo[0].url);
                        extra.logo = System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.logo);
                        webget.DownloadFile(u, filename);
                    }

                    if (extra.logo == null || extra.logo.Length < 5)
                    {
                        if (m.hdtvlogo.Count > 0)
                        {
                            Uri u = new Uri(m.hdtvlogo[0].url);
                            extra.logo = System.IO.Path.GetFileName(u.LocalPath);
                            filename = Path.Combine(MovieCacheFolder, extra.logo);
                            webget.DownloadFile(u, filename);
                        }
                    }

                    //update nfo
                    string nfoFile = Path.Combine(MovieCacheFolder, imdbid + ".nfo");
                    // discImage stays null for TV shows and is written as an empty element.
                    updateNFO(extra, nfoFile);
                    MoviePoster.PosterController.LogWriter.WriteLine("ExtraArt for " + imdbid + " has been saved.");
                }
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error saving ExtraArt for " + imdbid + "to the cache. - " + e.Message);
            }
        }

        /// <summary>
        /// Caches extra art for games. The background is stored as the display object gives it, and
        /// only the logo is downloaded, saved as "logo_&lt;name&gt;".
        /// </summary>
        public static void cacheExtraGameArt(PosterDisplayObject display, string MovieCacheFolder)
        {
            try
            {
                if (!Directory.Exists(MovieCacheFolder))
                {
                    Directory.CreateDirectory(MovieCacheFolder);
                }
                MoviePoster.PosterController.LogWriter.WriteLine("Saving ExtraArt for " + display.imdbid + ".");
                ExtraArtObject extra = new ExtraArtObject();
                string filename = "";

                // The background is not downloaded, so whatever display.background holds, a local
                // name or a URL, is written to the .nfo.
                extra.backgroundImage = display.background;
                extra.logo = (display.logo == null ? "" : display.logo);

                System.Net.WebClient webget = new System.Net.WebClient();

                if (!string.IsNullOrEmpty(extra.logo))
                {
                    try
                    {
                        Uri u = new Uri(extra.logo);
                        // A "logo_" prefix keeps the game logo from clashing with other files in
                        // the folder. If the logo is not an absolute URL, the catch keeps the
                        // original value unchanged.
                        extra.logo = "logo_" + System.IO.Path.GetFileName(u.LocalPath);
                        filename = Path.Combine(MovieCacheFolder, extra.logo);
                        webget.DownloadFile(u, filename);
                    }
                    catch
                    {
                    }
                }

                //update nfo
                string nfoFile = Path.Combine(MovieCacheFolder, display.imdbid + ".nfo");
                // The .nfo receives the background as stored and the logo's local name. When the
                // logo was not a URL, it is kept as given.
                updateNFO(extra, nfoFile);
                MoviePoster.PosterController.LogWriter.WriteLine("ExtraArt for " + display.imdbid + " has been saved.");
            }
            catch (Exception e)
            {
                MoviePoster.PosterController.LogWriter.WriteLine("Error saving ExtraArt for " + display.imdbid + "to the cache. - " + e.Message);
            }
        }
    }
}
