/*
 * Loads and prepares the images a poster display shows. Theme artwork covers rating, audio,
 * aspect, studio, source and Rotten Tomatoes logos, header banners, backgrounds and default
 * posters, and network art comes from TMDB, fanart.tv and plain URLs. Theme lookups start under
 * the default themes folder and switch to the user theme folder when a folder named after the
 * theme exists there. Most loaders read a System.Drawing image, pass it to GetBitmapFromImage to
 * get a frozen WPF BitmapImage, then dispose the GDI+ image. Header banners, the background and
 * the theater logo are cached in static fields keyed by the path they came from. Most failures are
 * logged through PosterController.LogWriter and become an empty image, null or an empty list
 * rather than an exception.
 */
using fanartTV;
using MoviePoster.Properties;
using MoviePosterCommon;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Windows.Media.Imaging;
using WatTmdb.V3;

namespace MoviePoster
{
    /// <summary>
    /// The methods are static and share the static caches below across the whole process, so every
    /// caller, on any thread, sees the same cached instances.
    /// </summary>
    public class ImageGetter
    {

        /// <summary>
        /// Each path field records the file its matching cached image was loaded from. A loader
        /// compares it with the path it would load now and reloads when they differ, for example
        /// after the theme changes.
        /// </summary>
        static string LogoPath = "";
        static string nowPlayingHeaderPath = "";
        static string welcomeHeaderPath = "";
        static string comingsoonHeaderPath = "";
        static string featuringHeaderPath = "";
        static string userHeaderPath = "";
        static string noneHeaderPath = "";

        private TmdbConfiguration tmdbconf;
        static string backgroundImagePath = "";
        
        /// <summary>
        /// Cached theater logo, header banners and background. They are handed out directly rather
        /// than copied, so every caller receives the same object.
        /// </summary>
        static Image Logo;
        static BitmapImage nowplaying;
        static BitmapImage welcome;
        static BitmapImage comingsoon;
        static BitmapImage featuring;
        static BitmapImage user;
        static BitmapImage none;
        static BitmapImage backgroundImage;



        /// <summary>
        /// Looks up &lt;resolution&gt;.png under the theme's Logos/Resolution folder; for example,
        /// resolution "1080" gives Logos/Resolution/1080.png. A missing file or a load error yields
        /// an empty BitmapImage, never null.
        /// </summary>
        public static BitmapImage getResolutionImage(string resolution, string themeName)
        {
            var source = new BitmapImage();
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Logos", "Resolution");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            // Only the theme folder itself is checked. Once a user folder named after the theme
            // exists, it wins even when it lacks the Logos/Resolution subfolder, and the default
            // theme is not tried again.
            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Logos", "Resolution");
            }
            string resolutionImage = String.Empty;
            try
            {
                resolutionImage = System.IO.Path.Combine(path, resolution + ".png");
                if (System.IO.File.Exists(resolutionImage))
                {
                    // Image.FromFile keeps the file open for as long as the GDI+ image lives, so
                    // it is disposed as soon as GetBitmapFromImage has copied it.
                    System.Drawing.Image image = System.Drawing.Image.FromFile(resolutionImage);
                    source = GetBitmapFromImage(image);
                    image.Dispose();
                }
                else
                {
                    source = new BitmapImage();
                }

            }
            catch (System.Exception)
            {
                PosterController.LogWriter.WriteLine("Error getting resolution image - " + resolution + ".  The file may not exist.");
            }
            return source;
        }

        /// <summary>
        /// Returns the theme's Theater/moviedefault.jpg resized to the fanart dimensions, or an
        /// empty BitmapImage when the file is absent or cannot be read.
        /// </summary>
        public static BitmapImage getDefaultMoviePoster(string themeName)
        {
            var source = new BitmapImage();
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Theater");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Theater");
            }
            string defaultMovieFilm = String.Empty;
            try
            {
                defaultMovieFilm = System.IO.Path.Combine(path, "moviedefault.jpg");
                if (System.IO.File.Exists(defaultMovieFilm))
                {

                    // FixedSize always returns a new bitmap of exactly fanartWidth x fanartHeight.
                    // The loaded file image is disposed once resized, and the result after conversion.
                    System.Drawing.Image defFilm;
                    using (System.Drawing.Image rawFilm = System.Drawing.Image.FromFile(defaultMovieFilm))
                        defFilm = FixedSize(rawFilm, PosterController.fanartWidth, PosterController.fanartHeight);

                    source = GetBitmapFromImage(defFilm);
                    defFilm.Dispose();
                }
                else
                {
                    source = new BitmapImage();
                }

            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting default movie image");
            }
            return source;
        }
        /// <summary>
        /// Same lookup and resize as getDefaultMoviePoster, but for Theater/audiodefault.jpg, so
        /// both default posters come out at PosterController.fanartWidth by fanartHeight.
        /// </summary>
        public static BitmapImage getDefaultAudioPoster(string themeName)
        {
            var source = new BitmapImage();
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Theater");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Theater");
            }
            string defaultMovieFilm = String.Empty;
            try
            {
                defaultMovieFilm = System.IO.Path.Combine(path, "audiodefault.jpg");
                if (System.IO.File.Exists(defaultMovieFilm))
                {

                    System.Drawing.Image defFilm;
                    // The using block releases the file-backed image as soon as FixedSize has
                    // drawn it into its own new bitmap; only the resized copy is converted and
                    // then disposed.
                    using (System.Drawing.Image rawFilm = System.Drawing.Image.FromFile(defaultMovieFilm))
                        defFilm = FixedSize(rawFilm, PosterController.fanartWidth, PosterController.fanartHeight);

                    source = GetBitmapFromImage(defFilm);
                    defFilm.Dispose();
                }
                else
                {
                    source = new BitmapImage();
                }

            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting default movie image");
            }
            return source;
        }

        /// <summary>
        /// Downloads the full-size ("original") TMDB image for poster_path and returns it frozen.
        /// Returns null for a null or empty path and for any failure, so callers must check for
        /// null.
        /// </summary>
        public static BitmapImage getThumbnailFromTMDB(string poster_path, string lang)
        {
            if (String.IsNullOrEmpty(poster_path))
                return null;
            var source = new BitmapImage();

            try
            {
                System.Net.WebRequest request = null;
                bool requestcompleted = false;
                int rcount = 0;
                

                // Building the request also fetches the TMDB configuration, so this step is
                // retried up to 50 times with a five-second pause after each failure, about 250
                // seconds of waiting at most. The loop ends as soon as a request object exists.
                while (request == null && requestcompleted == false && (rcount < 50))
                {
                    try
                    {
                        // A new client and a new configuration fetch are made on every attempt;
                        // nothing is reused between attempts or calls.
                        Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                         TmdbConfiguration conf = tmdb.GetConfiguration();
                        string base_url = "http://image.tmdb.org/t/p/";
                        // When the configuration has no images section, the fixed TMDB image host
                        // written above serves as the base URL.
                        if (conf.images != null)
                            base_url = conf.images.base_url;
                        
                        string size = "original";
                       
                  
                        //make sure the poster path starts with a slash
                        string poster = poster_path;
                        // Example: "abc.jpg" becomes "/abc.jpg", so the final address is base_url
                        // + "original" + "/abc.jpg". A path that already starts with '/' is kept
                        // as is.
                        if (poster_path[0] != '/')
                        {
                            poster = '/' + poster_path; 
                        }    
                        // Path.Combine with a single argument returns it unchanged, so the address
                        // is the plain concatenation, with no separators added.
                        string fullpath = System.IO.Path.Combine(base_url + size + poster);
                     
                        request = System.Net.WebRequest.Create(fullpath);
                        requestcompleted = true;
                       
                    }
                    catch (Exception requesterror)
                    {
                        rcount++;
                        System.Threading.Thread.Sleep(5000);
                        requestcompleted = false;
                        Console.WriteLine("Error creating webrequest: " + requesterror.Message);
                    }
                }
                if (rcount > 0)
                {
                    Console.WriteLine("Webrequest took " + rcount + " times to create");
                }
                Console.Write("Created request");
                // If all 50 attempts failed, request is still null at this point and the statement
                // throws; the outer catch then logs it and returns null. The timeout is in
                // milliseconds, so 100000 waits up to 100 seconds for the response.
                request.Timeout = 100000;
                System.Net.WebResponse response = request.GetResponse();
                Console.Write("got response");
                // The image is decoded straight from the network stream. GetBitmapFromImage then
                // copies it into memory, which is why the response can be closed afterwards.
                System.Drawing.Image myImage = System.Drawing.Image.FromStream(response.GetResponseStream());
                Console.Write("Created poster from stream");

                source = GetBitmapFromImage(myImage);
                // Errors during cleanup are ignored because the picture is already copied into
                // source.
                try
                {
                    myImage.Dispose();
                    myImage = null;
                    // Clean up the streams and the response.
                    response.Close();
                    response.Dispose();
                    response = null;
                }
                catch
                {

                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting poster from TMDB - " + poster_path + "   : " + ex.Message);
                return null;
            }
            try
            {
                // Freezing makes the result read-only and usable from any thread.
                // GetBitmapFromImage has normally frozen it already, and a failure here is
                // ignored.
                source.Freeze();
            }
            catch
            {
            }
            return source;
        }

        /// <summary>
        /// Downloads an image URL with WebClient and converts it. Unlike the TMDB loader, a failure
        /// returns an empty, unfrozen BitmapImage instead of null.
        /// </summary>
        public static BitmapImage getThumbnailFromGiantBomb(string poster_path)
        {
            var source = new BitmapImage();

            try
            {
               
                        var wc = new System.Net.WebClient();
                        wc.Headers[System.Net.HttpRequestHeader.UserAgent] = "Other";
                        // Plus signs in the URL are rewritten as %20, so "a+b.jpg" is requested as
                        // "a%20b.jpg". The whole body is read into memory before any decoding
                        // starts.
                        byte[] data = wc.DownloadData(poster_path.Replace("+", "%20"));

                        System.Drawing.Bitmap myImage = new System.Drawing.Bitmap(32, 32);

                        // The bitmap decodes from a MemoryStream over the downloaded bytes and is
                        // then copied by GetBitmapFromImage, so the stream needs no further
                        // handling.
                        myImage = new System.Drawing.Bitmap(new System.IO.MemoryStream(data));

                source = GetBitmapFromImage(myImage);
                try
                {
                    myImage.Dispose();
                    myImage = null;
                }
                catch
                {

                }
                source.Freeze();
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting poster from GiantBomb- " + poster_path + " - " + ex.Message);
            }
            return source;
        }




        /// <summary>
        /// Fetches the w185-size TMDB image for a stored poster or fanart name. Returns null, not
        /// an empty image, when anything fails, including a configuration without an images
        /// section.
        /// </summary>
        public static BitmapImage getPreviewThumbnailFromTMDB(string poster_path, string lang)
        {
            BitmapImage source = null;

            try
            {

                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                TmdbConfiguration conf = tmdb.GetConfiguration();
                string base_url = conf.images.base_url;
                string size = "w185";
                // TrimStart removes any leading characters that belong to each set, not the
                // literal prefix. It relies on the remainder starting with '/', which is in
                // neither set: "poster_/abc.jpg" and "fanart_/abc.jpg" both become "/abc.jpg".
                string poster = poster_path.TrimStart(@"poster_".ToCharArray()).TrimStart(@"fanart_".ToCharArray());
                // No slash is inserted here, unlike getThumbnailFromTMDB, so the trimmed poster
                // must already begin with one.
                string fullpath = base_url + size + poster;
                System.Net.WebRequest request = System.Net.WebRequest.Create(fullpath);
                System.Net.WebResponse response = request.GetResponse();
                System.Drawing.Image myImage = System.Drawing.Image.FromStream(response.GetResponseStream());
                source = GetBitmapFromImage(myImage);
                myImage.Dispose();
                response.Close();
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting preview poster - " + poster_path);
            }
            return source;
        }

        /// <summary>
        /// Builds the fixed header choices in this order: Coming Soon, Now Playing, Welcome,
        /// Featuring, Concessions, Movie Night, None, and a nameless Blank entry. Image paths are
        /// relative paths under theme/Banners, and None and Blank carry no image.
        /// </summary>
        public static List<PosterDisplayHeaderObject> getHeaderListJSON()
        {
            List<PosterDisplayHeaderObject> headerItems = new List<PosterDisplayHeaderObject>();

            PosterDisplayHeaderObject cs = new PosterDisplayHeaderObject();
            cs.id = PosterDisplayHeader.ComingSoon;
            cs.Name = "Coming Soon";
            cs.Imagepath = "theme/Banners/Coming%20Soon.png";
            headerItems.Add(cs);

            PosterDisplayHeaderObject np = new PosterDisplayHeaderObject();
            np.id = PosterDisplayHeader.NowPlaying;
            np.Name = "Now Playing";
            np.Imagepath = "theme/Banners/Now%20Playing.png";
            headerItems.Add(np);

            PosterDisplayHeaderObject wl = new PosterDisplayHeaderObject();
            wl.id = PosterDisplayHeader.Welcome;
            wl.Name = "Welcome";
            wl.Imagepath = "theme/Banners/Welcome.png";
            headerItems.Add(wl);



            PosterDisplayHeaderObject ft = new PosterDisplayHeaderObject();
            ft.id = PosterDisplayHeader.Featuring;
            ft.Name = "Featuring";
            ft.Imagepath = "theme/Banners/Featuring.png";
            headerItems.Add(ft);

            PosterDisplayHeaderObject co = new PosterDisplayHeaderObject();
            co.id = PosterDisplayHeader.Concessions;
            co.Name = "Concessions";
            co.Imagepath = "theme/Banners/Concessions.png";
            headerItems.Add(co);


            PosterDisplayHeaderObject mn = new PosterDisplayHeaderObject();
            mn.id = PosterDisplayHeader.MovieNight;
            mn.Name = "Movie Night";
            mn.Imagepath = "theme/Banners/Movie Night.png";
            headerItems.Add(mn);

            PosterDisplayHeaderObject no = new PosterDisplayHeaderObject();
            no.id = PosterDisplayHeader.None;
            no.Name = "None";
            no.Imagepath = "";
            headerItems.Add(no);

            // The Blank entry has an empty name and path. getHeaderImage has no case for Blank, so
            // asking it for this header yields an empty frozen image.
            PosterDisplayHeaderObject custom = new PosterDisplayHeaderObject();
            custom.id = PosterDisplayHeader.Blank;
            custom.Name = "";
            custom.Imagepath = "";
            headerItems.Add(custom);


            return headerItems;
        }

        /// <summary>
        /// Returns a list of alternate poster path to the asset
        /// TMDB = posterpath/imdb id/imdb slug
        /// http://image.tmdb.org/t/p/original//pbHaqwsfbf4zvRIVqsa97WMxOAk.jpg
        ///Tmdb         Url: http://api.themoviedb.org/3/movie/{id}/images
        /// Method:        GET
        /// </summary>
        /// <returns></returns>
        public static List<Poster> getAlternatePosters(string imdbID, string lang)
        {
            // Posters are returned in the order TMDB lists them. On any failure the list holds
            // whatever was added before the error, which is usually nothing.
            List<Poster> plist = new List<Poster>();

            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                string strippedImdbId;
                // A suffix after the first underscore is dropped before the lookup, so
                // "tt1234567_2" becomes "tt1234567". An ID without '_' is used unchanged.
                if (imdbID.Contains('_'))
                    strippedImdbId = imdbID.Substring(0, imdbID.IndexOf('_'));
                else
                    strippedImdbId = imdbID;

                // The lookup takes two calls: the IMDb ID resolves to a TMDB movie, and that
                // movie's numeric id then fetches its image sets. Both calls pass an empty
                // language string, so lang only reaches the Tmdb constructor.
                TmdbMovie meta = tmdb.GetMovieByIMDB(strippedImdbId, "");
                TmdbMovieImages IMGmeta = tmdb.GetMovieImages(meta.id, "");
                for (int i = 0; i < IMGmeta.posters.Count; i++)
                {
                    Poster temp = IMGmeta.posters[i];
                    // Each poster is logged with the movie title as it is added.
                    PosterController.LogWriter.WriteLine("Found alternate Poster: " + temp.file_path + " for " + meta.title);
                    plist.Add(temp);
                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting alternate posters: " + ex.Message);
            }

            return plist;
        }


        /// <summary>
        /// Uses the same two-step TMDB lookup and underscore stripping as getAlternatePosters, but
        /// returns the backdrop list. Any failure gives the backdrops collected so far.
        /// </summary>
        public static List<Backdrop> getAlternateBackdrops(string imdbID, string lang)
        {
            List<Backdrop> plist = new List<Backdrop>();

            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey);
                string strippedImdbId;

                if (imdbID.Contains('_'))
                    strippedImdbId = imdbID.Substring(0, imdbID.IndexOf('_'));
                else
                    strippedImdbId = imdbID;
                TmdbMovie meta = tmdb.GetMovieByIMDB(strippedImdbId, "");
                TmdbMovieImages IMGmeta = tmdb.GetMovieImages(meta.id, "");
                for (int i = 0; i < IMGmeta.backdrops.Count; i++)
                {
                    Backdrop temp = IMGmeta.backdrops[i];
                    PosterController.LogWriter.WriteLine("Found alternate Poster: " + temp.file_path + " for " + meta.title);
                    plist.Add(temp);
                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting alternate posters: " + ex.Message);
            }

            return plist;
        }

        /// <summary>
        /// Maps a rating string to the path of its image file without checking that the file
        /// exists. Null or empty input gives "".
        /// </summary>
        public static string getMpaaImageFile(string mpaa, string mpaaImageRoot, string themeName)
        {
            string mpaaImage = "";

            try
            {
                if (!String.IsNullOrEmpty(mpaa))
                {
                    // The upper-casing makes matching case-insensitive, so "rated pg" and "Rated
                    // PG" both reach the mpaa_pg.png case.
                    mpaa = mpaa.ToUpper();
                    // The user theme's Logos/MPAA folder replaces the mpaaImageRoot argument only
                    // when a theme location is configured and a folder for this theme exists
                    // there.
                    if (!String.IsNullOrEmpty(locations.themeLocation))
                    {
                        string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);
                        if (Directory.Exists(userpath))
                            mpaaImageRoot = System.IO.Path.Combine(userpath, "Logos", "MPAA");
                    }
                    // The "US:" and "USA:" country prefixes are accepted only for R, G and NC-17,
                    // so "US:PG-13" falls to the default branch.
                    switch (mpaa)
                    {
                        case ("US:R"):
                        case ("USA:R"):
                        case ("RATED R"):
                        case ("R"):
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, "mpaa_r.png");
                            break;
                        case ("PG-13"):
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg13.png");
                            break;
                        case ("US:G"):
                        case ("USA:G"):
                        case ("RATED G"):
                        case ("G"):
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, "mpaa_g.png");
                            break;
                        case ("PG"):
                        case ("RATED PG"):
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg.png");
                            break;
                        case ("NC-17"):
                        case ("US:NC-17"):
                        case ("USA:NC-17"):
                        case ("RATED NC-17"):
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nc17.png");
                            break;
                        case ("NR"):
                        case ("NOT YET RATED"):
                        case ("NOT RATED"):
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nr.png");
                            break;
                        default:
                            // An unknown rating becomes a path named after the upper-cased text
                            // itself, with no extension: "tv-14" gives mpaaImageRoot joined with
                            // "TV-14".
                            mpaaImage = System.IO.Path.Combine(mpaaImageRoot, mpaa);
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting rating image location: " + mpaa + " -" + ex.Message);
            }
            return mpaaImage;
        }





        /// <summary>
        /// Lists fanart.tv images of one kind for a movie as mediaFlagJSON entries with preview and
        /// full URLs. type is matched case-insensitively against background, poster, disc, banner
        /// and logo. Any other type, or an ID that does not start with "tt" or does start with
        /// "ttc", yields an empty list.
        /// </summary>
        public static List<mediaFlagJSON> getFanartTVMovieArt(string imdbid, string fanarttvapikey, string lang, string type)
        {
            List<mediaFlagJSON> extraArt = new List<mediaFlagJSON>();
            try
            {
                if (imdbid != null && imdbid.Length > 0 && imdbid.StartsWith("tt") && !imdbid.StartsWith("ttc"))
                {
                    string apikey = MoviePosterCommon.APIKeys.fanartTVkey;
                    // A non-empty fanarttvapikey overrides the built-in key. A null one throws
                    // here and ends in the catch with an empty list.
                    if (fanarttvapikey.Length > 0)
                        apikey = fanarttvapikey;
                    Client fanart = new Client(apikey);
                    string strippedImdbId;

                    if (imdbid.Contains('_'))
                        strippedImdbId = imdbid.Substring(0, imdbid.IndexOf('_'));
                    else
                        strippedImdbId = imdbid;
                    WebClient cl = new WebClient();
                    // Background and poster ask fanart.tv for all types and read one list from the
                    // result. Disc, banner and logo each request only their own type.
                    switch (type.ToLower())
                    {
                        case "background":
                            MovieData md = fanart.getMovieData(strippedImdbId, fanartTV.Type.all, fanartTV.Sort.mostPopular, lang, true);
                            Console.WriteLine("");

                            foreach (MovieBackground item in md.MovieBackground)
                            {
                                try
                                {
                                    // Each entry is tagged with "fanart.tv", the preview and full
                                    // URLs, "image" and 0. An item that fails to convert is
                                    // skipped and the rest are kept.
                                    mediaFlagJSON tempBackdrop = new mediaFlagJSON("fanart.tv", item.previewUrl, item.url, "image", 0);
                                    extraArt.Add(tempBackdrop);
                                }
                                catch
                                { }
                            }
                            break;
                        case "poster":
                            MovieData posters = fanart.getMovieData(strippedImdbId, fanartTV.Type.all, fanartTV.Sort.mostPopular, lang, true);
                            foreach (fanartTV.MoviePoster item2 in posters.MoviePoster)
                            {
                                try
                                {
                                    mediaFlagJSON tempBackdrop = new mediaFlagJSON("fanart.tv", item2.previewUrl, item2.url, "image", 0);
                                    extraArt.Add(tempBackdrop);
                                }
                                catch
                                { }
                            }
                            break;
                        case "disc":
                            MovieData discs = fanart.getMovieData(strippedImdbId, fanartTV.Type.moviedisc, fanartTV.Sort.mostPopular, lang, true);
                            foreach (MovieDisc item3 in discs.movieDiscs)
                            {
                                try
                                {
                                    mediaFlagJSON tempBackdrop = new mediaFlagJSON("fanart.tv", item3.previewUrl, item3.url, "image", 0);
                                    extraArt.Add(tempBackdrop);
                                }
                                catch
                                { }
                            }
                            break;
                        case "banner":
                            MovieData banners = fanart.getMovieData(strippedImdbId, fanartTV.Type.moviebanner, fanartTV.Sort.mostPopular, lang, true);
                            foreach (MovieBanner item4 in banners.MovieBanner)
                            {
                                try
                                {
                                    mediaFlagJSON tempBackdrop = new mediaFlagJSON("fanart.tv", item4.previewUrl, item4.url, "image", 0);
                                    extraArt.Add(tempBackdrop);
                                }
                                catch
                                { }
                            }
                            break;
                        case "logo":
                            MovieData logos = fanart.getMovieData(strippedImdbId, fanartTV.Type.movielogo, fanartTV.Sort.mostPopular, lang, true);
                            foreach (MovieLogo item5 in logos.movieLogos)
                            {
                                try
                                {
                                    mediaFlagJSON tempBackdrop = new mediaFlagJSON("fanart.tv", item5.previewUrl, item5.url, "image", 0);
                                    extraArt.Add(tempBackdrop);
                                }
                                catch
                                { }
                            }
                            //Also get HD movie logos
                            MovieData HDlogos = fanart.getMovieData(strippedImdbId, fanartTV.Type.hdmovielogo, fanartTV.Sort.mostPopular, lang, true);
                            // HD logos are appended after the regular ones, so the list holds all
                            // regular logos first. This case makes two requests to fanart.tv.
                            foreach (HDMovieLogo item6 in HDlogos.HDMovieLogos)
                            {
                                try
                                {
                                    mediaFlagJSON tempBackdrop = new mediaFlagJSON("fanart.tv", item6.previewUrl, item6.url, "image", 0);
                                    extraArt.Add(tempBackdrop);
                                }
                                catch
                                { }
                            }
                            break;

                    }

                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting ExtraArtJSON for " + imdbid + ". " + ex.Message);
            }
            return extraArt;
        }
        /// <summary>
        /// Returns the extra movie art available for a movie
        /// Extra "art" includes Backgrounds, Banners, Logos/HD Logos, and Discs
        /// Uses fanart.tv to pull art, with TMDB as the fallback for the background
        /// </summary>
        /// <param name="imdbid">IMDB ID of the movie to search</param>
        /// <param name="fanarttvapikey">fanart.tv API key to use instead of the default one</param>
        /// <param name="lang">Language used for the TMDB lookup</param>
        /// <returns>An ExtraArtObject holding the uris of the art in string format</returns>
        public static ExtraArtObject getExtraMovieArt(string imdbid, string fanarttvapikey, string lang)
        {
            // Fields of the result stay null when no art of that kind is found or when an error
            // stops the method early.
            ExtraArtObject extraArt = new ExtraArtObject();
            try
            {
                // This check needs "tt" only somewhere in the ID, which is looser than the prefix
                // test in getFanartTVMovieArt.
                if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("tt"))
                {
                    string apikey = MoviePosterCommon.APIKeys.fanartTVkey;
                    if (fanarttvapikey.Length > 0)
                        apikey = fanarttvapikey;//only overwrite if we have a value passed in
                    fanartTV.Client fanart = new Client(apikey);
                    string strippedImdbId;

                    if (imdbid.Contains('_'))
                        strippedImdbId = imdbid.Substring(0, imdbid.IndexOf('_'));
                    else
                        strippedImdbId = imdbid;


                    // fanart.tv is always queried in English, whatever lang is. lang is used only
                    // for the TMDB background fallback below.
                    MovieData meta = fanart.getMovieData(strippedImdbId, fanartTV.Type.all, fanartTV.Sort.mostPopular, "en", false);
                    // The stored ID keeps any underscore suffix the caller passed in, while the
                    // lookup itself used the stripped form.
                    meta.imdb_id = imdbid;
                    WebClient cl = new WebClient();

                    //Get Background Image
                    if (meta.MovieBackground.Count > 0)
                    {
                        // Only the first item of each list is used, and the lists were requested
                        // sorted by mostPopular.
                        string bgimage = meta.MovieBackground[0].url;
                        // The Uri is built only to check the address. A malformed one throws,
                        // which ends the method through the outer catch with only the fields
                        // filled so far.
                        var bgimageuri = new Uri(bgimage);
                        extraArt.backgroundImage = bgimage;
                    }
                    else
                    {
                        // When fanart.tv has no background, TMDB's backdrop at original size is
                        // used. A second call fetches the configuration to get the image base URL.
                        Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                        TmdbMovie IMGmeta = tmdb.GetMovieByIMDB(strippedImdbId, lang);
                        if (IMGmeta.backdrop_path.Length > 0)
                        {
                            try
                            {
                                string base_url = tmdb.GetConfiguration().images.base_url;
                                string size = "original";
                                string backdrop_path = base_url + size + IMGmeta.backdrop_path;
                                var bitmapImage = new Uri(backdrop_path);
                                // An error while building the TMDB address is swallowed, and
                                // backgroundImage then stays null.
                                extraArt.backgroundImage = backdrop_path;
                            }
                            catch (System.Exception ex)
                            {
                            }
                        }
                    }
                    //Get banner image
                    if (meta.MovieBanner.Count > 0)
                    {
                        string bannerimage = meta.MovieBanner[0].url;
                        var bannerimageuri = new Uri(bannerimage);
                        extraArt.bannerImage = bannerimage;
                    }
                    //Get logo image
                    if (meta.movieLogos.Count > 0)
                    {
                        string logo = meta.movieLogos[0].url;
                        var logouri = new Uri(logo);
                        extraArt.logo = logo;

                    }
                    //check for HD logo replacement
                    if (extraArt.logo == null || extraArt.logo.Length < 5)
                    {
                        if (meta.HDMovieLogos.Count > 0)
                        {
                            string hdlogo = meta.HDMovieLogos[0].url;
                            var hdlogouri = new Uri(hdlogo);
                            extraArt.logo = hdlogo;
                        }
                    }
                    //Get disc image
                    if (meta.movieDiscs.Count > 0)
                    {
                        string disc = meta.movieDiscs[0].url;
                        var discuri = new Uri(disc);
                        extraArt.discImage = disc;
                    }
                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting ExtraArt for " + imdbid + ". " + ex.Message);
            }

            return extraArt;
        }

        /// <summary>
        /// Loads the rating image itself and covers MPAA, ESRB and US TV ratings. Null or empty
        /// input, an unknown rating with no matching file, and any error all yield an empty
        /// BitmapImage.
        /// </summary>
        public static BitmapImage getMpaaImage(string mpaa, string mpaaImageRoot, string themeName)
        {
            BitmapImage image = new BitmapImage();

            try
            {
                if (!String.IsNullOrEmpty(mpaa))
                {
                    var mpaaPath = "";
                    // The user theme's Logos/MPAA folder replaces the mpaaImageRoot argument when
                    // a theme location is configured and a folder for this theme exists there.
                    if (!String.IsNullOrEmpty(locations.themeLocation))
                    {
                        string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);


                        if (Directory.Exists(userpath))
                            mpaaImageRoot = System.IO.Path.Combine(userpath, "Logos", "MPAA");



                    }
                    // Only the switch value is upper-cased. mpaa keeps its original case for the
                    // file lookup in the default branch.
                    switch (mpaa.ToUpper())
                    {
                        case ("US:R"):
                        case ("USA:R"):
                        case ("RATED R"):
                        case ("R"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "mpaa_r.png");
                            break;
                        case ("PG-13"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg13.png");
                            break;
                        case ("US:G"):
                        case ("USA:G"):
                        case ("RATED G"):
                        case ("G"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "mpaa_g.png");
                            break;
                        case ("PG"):
                        case ("RATED PG"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg.png");
                            break;
                        case ("NC-17"):
                        case ("US:NC-17"):
                        case ("USA:NC-17"):
                        case ("RATED NC-17"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nc17.png");
                            break;
                        case ("NR"):
                        case ("NOT YET RATED"):
                        case ("NOT RATED"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nr.png");
                            break;
                        case ("E - EVERYONE"):
                        case ("E"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "esrb-everyone.png");
                            break;
                        case ("E10+ - EVERYONE 10+"):
                        case ("E10+"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "esrb-e10.png");
                            break;
                        case ("EC - EARLY CHILDHOOD"):
                        case ("EC"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "esrb-ec.png");
                            break;
                        case ("T - TEEN"):
                        case ("T"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "esrb-teen.png");
                            break;
                        case ("M - MATURE"):
                        case ("M"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "esrb-mature.png");
                            break;
                        case ("TV-G"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "TV-G_Certificate_US.png");
                            break;
                        case ("TV-MA"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "TV-MA_Certificate_US.png");
                            break;
                        case ("TV-PG"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "TV-PG_Certificate_US.png");
                            break;
                        case ("TV-Y"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "tv-y.png");
                            break;
                        case ("TV-Y7"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "tv-y7.png");
                            break;
                        case ("TV-14"):
                            mpaaPath = System.IO.Path.Combine(mpaaImageRoot, "TV-14_Certificate_US.png");
                            break;

                        default:
                            // An unmatched rating is tried as a file name in the root. "Custom"
                            // looks for Custom.png, while "custom.png" is used as given. A missing
                            // file leaves the path empty.
                            if (!mpaa.EndsWith(".png"))
                                mpaa = mpaa + ".png";
                            if (System.IO.File.Exists(Path.Combine(mpaaImageRoot, mpaa)))
                            {
                                mpaaPath = System.IO.Path.Combine(mpaaImageRoot, mpaa);
                            }
                            else
                                mpaaPath = "";
                            break;
                    }

                    // File.Exists is false for the empty path, which gives an empty image.
                    if (System.IO.File.Exists(mpaaPath))
                    {
                        System.Drawing.Image retreievedImage = System.Drawing.Image.FromFile(mpaaPath);
                        image = GetBitmapFromImage(retreievedImage);
                        retreievedImage.Dispose();
                    }
                    else
                    {
                        image = new BitmapImage();
                    }

                }

            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting rating image: " + mpaa + " -" + ex.Message);
                image = new BitmapImage();
            }

            return image;
        }

        /// <summary>
        /// Builds the file name from the format and the channel count: "DTS" with 6 channels looks
        /// for DTS6.png, and with 0 channels for DTS.png. A missing file returns an empty
        /// BitmapImage.
        /// </summary>
        public static BitmapImage getAudioFormatImage(string audioFormat, int channels, string themeName)
        {
            var source = new BitmapImage();
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Logos", "Audio");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Logos", "Audio");
            }
            string audioFormatImage = String.Empty;
            try
            {
                string channelStr = "";
                if (channels != 0)
                    channelStr = channels.ToString();
                audioFormatImage = System.IO.Path.Combine(path, audioFormat + channelStr + ".png");
                if (System.IO.File.Exists(audioFormatImage))
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(audioFormatImage);
                    source = GetBitmapFromImage(image);
                    image.Dispose();
                }

            }
            catch (System.Exception)
            {
                PosterController.LogWriter.WriteLine("Error getting audio format image - " + audioFormat + " " + channels);
            }
            return source;
        }


        /// <summary>
        /// Maps a Rotten Tomatoes state to a logo under Logos/RottenTomatoes. Matching is
        /// case-sensitive, and "Spilled" maps to the RTaudience-Tipped file.
        /// </summary>
        public static BitmapImage getRottenTomatoesImage(string type, string themeName)
        {
            var source = new BitmapImage();
            try
            {
                string fileName = "";
                string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Logos", "RottenTomatoes");
                string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

                if (Directory.Exists(userpath))
                {
                    path = System.IO.Path.Combine(userpath, "Logos", "RottenTomatoes");
                }
                string rottenTomatoesImage = "";
                // Any other type leaves fileName empty, so the lookup is for a file named ".png".
                // If that file is absent, the result is an empty image.
                switch (type)
                {
                    case "Certified Fresh":
                        fileName = "RTcritic-CertifiedFresh";
                        break;
                    case "Fresh":
                        fileName = "RTcritic-Fresh";
                        break;
                    case "Rotten":
                        fileName = "RTcritic-Rotten";
                        break;
                    case "Upright":
                        fileName = "RTaudience-Upright";
                        break;
                    case "Spilled":
                        fileName = "RTaudience-Tipped";
                        break;
                }
                rottenTomatoesImage = System.IO.Path.Combine(path, fileName + ".png");
                if (System.IO.File.Exists(rottenTomatoesImage))
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(rottenTomatoesImage);
                    source = GetBitmapFromImage(image);
                    image.Dispose();
                }

            }
            catch (System.Exception)
            {
                PosterController.LogWriter.WriteLine("Error getting RottenTomatoes image - " + type);
            }
            return source;
        }


        /// <summary>
        /// Fits imgPhoto into a new Width x Height ARGB bitmap while keeping its aspect ratio, and
        /// fills the uncovered area with back, which is black by default. It then enlarges the
        /// image in the scale and optional stretch steps, so the image can overflow and be cropped
        /// at the canvas edges. The caller owns the returned bitmap, and imgPhoto is not disposed.
        /// </summary>
        public static Image FixedSize(Image imgPhoto, int Width, int Height, Color? back = null, string justify = "center", float scalemultiplier = 1f, float stretchmultiplier = 1f)
        {
            scalemultiplier = 1.14f;
            Color backcol = Color.Black;
            if (back.HasValue)
            {
                backcol = back.Value;

            }
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            // The smaller of the two ratios fits the whole image inside the canvas. Example: a
            // 1000x1500 poster placed into 1920x1080 gives nPercentW 1.92 and nPercentH 0.72, so
            // the height ratio wins and the poster is sized 720x1080.
            nPercentW = (float)Width / (float)sourceWidth;
            nPercentH = (float)Height / (float)sourceHeight;

            // A height-limited image gets side bars. In the example the centered destX is (1920 -
            // 720) / 2 = 600, or 0 when justify contains "left".
            if (nPercentH < nPercentW)
            {
                if (justify.Contains("left"))
                {
                    nPercent = nPercentH;
                    destX = 0;
                }
                else
                {
                    nPercent = nPercentH;
                    destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
                }

            }
            else
            {
                // A width-limited image gets top and bottom bars. A 1920x800 image placed into
                // 1920x1080 uses ratio 1 and destY (1080 - 800) / 2 = 140, or the full 280 when
                // justify contains "bottom".
                nPercent = nPercentW;
                if (justify.Contains("bottom"))
                    destY = System.Convert.ToInt16(Height - (sourceHeight * nPercent));
                else
                    destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);

            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            // The scale step enlarges the fitted size, capped by the smaller of Width/destWidth
            // and 3840/destHeight and floored at 1. In the poster example, with scalemultiplier
            // 1.14, the caps are 2.67 and 3.56, so 1.14 stays and the size becomes 820x1231. In
            // the 1920x800 example the first cap is 1, so the size does not change.
            if (scalemultiplier > 1)
            {
                float multiplier = 1.28f;
                float prAR = ((float)Width / (float)destWidth);
                float pfAR = ((float)3840 / (float)destHeight);

                System.Console.WriteLine(prAR + "  " + pfAR);
                multiplier = Math.Min(pfAR, prAR);

                System.Console.WriteLine(multiplier);

                //Poster won't fill background anymore at this point, stop.
                if (scalemultiplier > multiplier)
                    scalemultiplier = multiplier;

                if (scalemultiplier < 1)
                    scalemultiplier = 1;

                {
                    destWidth = (int)(destWidth * scalemultiplier);
                    destHeight = (int)(destHeight * scalemultiplier);

                    // Both offsets are recomputed to center the enlarged image, which replaces the
                    // left or bottom placement chosen above. The poster example lands at (550,
                    // -75), so about 75 pixels at the top and the bottom fall outside the canvas.
                    destX = 0 - ((destWidth - Width) / 2);
                    destY = 0 - ((destHeight - Height) / 2);

                }
            }


            //stretch multiplier
            if (stretchmultiplier > 1)
            {
                // The stretch step runs only for a stretchmultiplier above 1, and the default of 1
                // skips it. It grows the height alone, capped by the larger of the same two ratios
                // and floored at 1, then recenters both offsets.
                float multiplier = 1.28f;

                float prAR = ((float)Width / (float)destWidth);
                float pfAR = ((float)3840 / (float)destHeight);

                System.Console.WriteLine(prAR + "  " + pfAR);
                multiplier = Math.Max(pfAR, prAR);

                System.Console.WriteLine(multiplier);

                //Poster won't fill background anymore at this point, stop.
                if (stretchmultiplier > multiplier)
                    stretchmultiplier = multiplier;

                if (stretchmultiplier < 1)
                    stretchmultiplier = 1;

                {
                    destHeight = (int)(destHeight * stretchmultiplier);

                    destX = 0 - ((destWidth - Width) / 2);
                    destY = 0 - ((destHeight - Height) / 2);


                }
            }



            // The canvas is 32-bit ARGB and copies the source's horizontal and vertical DPI.
            Bitmap bmPhoto = new Bitmap(Width, Height,
                                        PixelFormat.Format32bppArgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                                     imgPhoto.VerticalResolution);


            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            // Clearing first gives the bars, and any area the drawn image leaves uncovered, the
            // background colour.
            grPhoto.Clear(backcol);
            grPhoto.SmoothingMode = SmoothingMode.HighQuality;
            grPhoto.CompositingQuality = CompositingQuality.HighQuality;
            grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
            System.Console.WriteLine("DRAWING POSTER AT:" + destWidth + " x " + destHeight);
            // Drawing the full source rectangle into the destination rectangle does the scaling.
            // Parts at negative offsets or beyond Width and Height are clipped by the canvas.
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);
            try
            {
                grPhoto.Dispose();
            }
            catch
            {

            }

            return bmPhoto;
        }

        /// <summary>
        /// Returns a new 24-bit RGB copy of imgPhoto at the same size and DPI, with imgOverlay
        /// drawn at its native size and its top-left corner at (xPos, yPos). Parts of the overlay
        /// outside the photo are clipped. The 24-bit target has no alpha channel, so transparency
        /// in the base photo is lost, while the overlay's alpha still blends over it. Neither input
        /// is disposed.
        /// </summary>
        public static Image addOverlay(Image imgPhoto, Image imgOverlay, int xPos, int yPos)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            Bitmap bmPhoto = new Bitmap(imgPhoto.Width, imgPhoto.Height,
                              PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                             imgPhoto.VerticalResolution);
            Bitmap bmOverlay = new Bitmap(imgOverlay.Width, imgOverlay.Height,
                            PixelFormat.Format24bppRgb);
            bmOverlay.SetResolution(imgOverlay.HorizontalResolution,
                             imgOverlay.VerticalResolution);


            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(0, 0, imgPhoto.Width, imgPhoto.Height),
                new Rectangle(0, 0, imgPhoto.Width, imgPhoto.Height),
                GraphicsUnit.Pixel);
            grPhoto.DrawImage(imgOverlay,
                new Rectangle(xPos, yPos, imgOverlay.Width, imgOverlay.Height),
                new Rectangle(0, 0, imgOverlay.Width, imgOverlay.Height),
                GraphicsUnit.Pixel);


            grPhoto.Dispose();

            return bmPhoto;
        }

        /// <summary>
        /// Returns the shared cached theater logo, not a copy, so callers must not dispose it. The
        /// user poster file from settings replaces the theme's Theater/Home.jpg when that setting
        /// is at least five characters long and the file exists.
        /// </summary>
        public static Image getTheaterLogo(string themeName)
        {
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Theater");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Theater");
            }
            // A reload happens when nothing is cached, when the stored path differs from this
            // theme's Home.jpg, or when the image is under 10 pixels tall. The 1x1 placeholder
            // meets the last test, so a missing file is looked for again on every call.
            if (Logo == null || LogoPath != System.IO.Path.Combine(path, "Home.jpg") || Logo.Height < 10)
            {
                // Stays a 1x1 placeholder when no file is found or loading fails. The image
                // before it is released, with the file it holds open.
                Logo?.Dispose();
                Logo = new System.Drawing.Bitmap(1, 1);

                try
                {
                    if (String.IsNullOrEmpty(MoviePoster.Properties.Settings.Default.userPosterFile) || MoviePoster.Properties.Settings.Default.userPosterFile.Length < 5 || !File.Exists(MoviePoster.Properties.Settings.Default.userPosterFile))
                        LogoPath = System.IO.Path.Combine(path, "Home.jpg");
                    else
                        LogoPath = MoviePoster.Properties.Settings.Default.userPosterFile;

                    if (File.Exists(LogoPath))
                    {
                        // FromFile keeps LogoPath open for as long as Logo lives, and the Dispose
                        // call at the next reload releases it.
                        Logo = System.Drawing.Image.FromFile(LogoPath);
                    }
                }
                catch (System.Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Error getting Theater Logo image: " + ex.Message);
                }

            }
            return Logo;
        }

        /// <summary>
        /// Looks up the studio logo as &lt;name&gt;.png under Logos/Studio, using the name after
        /// nfo_tools.MakeValidFileName has processed it. With no such file the result is an empty
        /// BitmapImage.
        /// </summary>
        public static BitmapImage getStudioImage(string studioName, string themeName)
        {
            var source = new BitmapImage();
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Logos", "Studio");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Logos", "Studio");
            }
            string studioImage = String.Empty;
            try
            {
                if (source != null)
                {
                    studioName = nfo_tools.MakeValidFileName(studioName);
                    studioImage = System.IO.Path.Combine(path, studioName + ".png");
                    if (System.IO.File.Exists(studioImage))
                    {
                        System.Drawing.Image image = System.Drawing.Image.FromFile(studioImage);
                        source = GetBitmapFromImage(image);
                        image.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
                PosterController.LogWriter.WriteLine("Error getting studio image - " + studioName);
            }
            return source;
        }

        /// <summary>
        /// Unlike the other logo loaders, returns a System.Drawing.Image straight from FromFile, or
        /// null when the file is missing or fails to load. The caller owns it and must dispose it,
        /// which also releases the file it keeps open.
        /// </summary>
        public static System.Drawing.Image getSourceTypeImage(string sourceType, string themeName)
        {

            Image logoImage = null;

            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Logos", "Source");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Logos", "Source");
            }
            string sourceImagePath = String.Empty;
            try
            {
                // For example, sourceType "BluRay" looks for BluRay.png under Logos/Source.
                sourceImagePath = System.IO.Path.Combine(path, sourceType + ".png");
                if (System.IO.File.Exists(sourceImagePath))
                {
                    logoImage = Image.FromFile(sourceImagePath);
                }
            }
            catch (System.Exception)
            {
                PosterController.LogWriter.WriteLine("Error getting source image - " + sourceType);
            }
            return logoImage;


        }



        /// <summary>
        /// Returns the banner for a header choice. NowPlaying, ComingSoon, Featuring, None and
        /// Welcome are cached in static fields. CustomImage is loaded from customImagePath,
        /// relative to the Banners folder, on every call. Headers with no case here, such as
        /// Concessions, MovieNight and Blank, get an empty image, and every result is frozen before
        /// it is returned.
        /// </summary>
        public static BitmapImage getHeaderImage(PosterDisplayHeader h, string themeName, string customImagePath = "")
        {
            BitmapImage source = new BitmapImage();
            try
            {

                string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Banners");
                string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

                if (Directory.Exists(userpath))
                {
                    path = System.IO.Path.Combine(userpath, "Banners");
                }

                switch (h)
                {
                    case PosterDisplayHeader.NowPlaying:
                        // Uses the same cache test as the theater logo: reload when nothing is
                        // cached, when the path changed, or when the image is under 10 pixels
                        // tall.
                        if (nowplaying == null || nowPlayingHeaderPath != System.IO.Path.Combine(path, "Now Playing.png") || nowplaying.Height < 10)
                        {
                            try
                            {
                                nowPlayingHeaderPath = System.IO.Path.Combine(path, "Now Playing.png");
                                System.Drawing.Image nowPlayingImage = System.Drawing.Image.FromFile(nowPlayingHeaderPath);
                                source = GetBitmapFromImage(nowPlayingImage);
                                nowplaying = source;
                                nowPlayingImage.Dispose();
                            }
                            catch (System.Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                // On a load failure, the default theme's Now Playing.png is loaded
                                // through a URI and cached instead. While the path still matches,
                                // that fallback is what later calls receive.
                                source = new BitmapImage(new Uri(System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Banners", "Now Playing.png"), UriKind.RelativeOrAbsolute));
                                nowplaying = source;
                            }

                        }
                        else {
                            source = nowplaying;
                        }
                        break;
                    case PosterDisplayHeader.ComingSoon:

                        // The UseAnimatedBanners setting chooses between the GIF in
                        // Banners/Animated and the PNG. The two paths differ, so switching the
                        // setting makes the cached entry fail the path test and reload.
                        if (Settings.Default.UseAnimatedBanners)
                        {
                            if (comingsoon == null || comingsoonHeaderPath != System.IO.Path.Combine(path, "Animated", "Top Banner - Coming Soon.gif") || comingsoon.Height < 10)
                            {
                                try
                                {
                                    comingsoonHeaderPath = System.IO.Path.Combine(path, "Animated", "Top Banner - Coming Soon.gif");
                                    System.Drawing.Image comingSoonImage = System.Drawing.Image.FromFile(comingsoonHeaderPath);
                                    source = GetBitmapFromImage(comingSoonImage);
                                    comingsoon = source;
                                    comingSoonImage.Dispose();

                                    // The decoded copy is then replaced by bi3, which is built
                                    // from the GIF's URI under the default themes folder with
                                    // CacheIfAvailable. bi3 is what gets cached and returned. The
                                    // earlier load from path must still succeed to reach this
                                    // point.
                                    BitmapImage bi3 = new BitmapImage();
                                    bi3.BeginInit();
                                    var comingsooneUri = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Banners", "Animated", "Top Banner - Coming Soon.gif");
                                    bi3.UriSource = new Uri(comingsooneUri);
                                    bi3.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);
                                    bi3.EndInit();
                                    comingsoon = bi3;
                                    source = comingsoon;
                                }
                                catch (System.Exception ex)
                                {
                                    PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                    // The fallbacks for ComingSoon, Featuring, None, CustomImage
                                    // and Welcome use relative URIs to the default banners, not
                                    // the theme path.
                                    source = new BitmapImage(new Uri(@"/Images/Themes/Default/Banners/Coming Soon.png", UriKind.Relative));
                                    comingsoon = source;
                                }
                            }
                            else
                            {
                                source = comingsoon;
                            }

                        }
                        else
                        {

                            if (comingsoon == null || comingsoonHeaderPath != System.IO.Path.Combine(path, "Coming Soon.png") || comingsoon.Height < 10)
                            {
                                try
                                {
                                    comingsoonHeaderPath = System.IO.Path.Combine(path, "Coming Soon.png");
                                    System.Drawing.Image comingSoonImage = System.Drawing.Image.FromFile(comingsoonHeaderPath);
                                    source = GetBitmapFromImage(comingSoonImage);
                                    comingsoon = source;
                                    comingSoonImage.Dispose();
                                }
                                catch (System.Exception ex)
                                {
                                    PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                    source = new BitmapImage(new Uri(@"/Images/Themes/Default/Banners/Coming Soon.png", UriKind.Relative));
                                    comingsoon = source;
                                }
                            }
                            else
                            {
                                source = comingsoon;
                            }
                        }

                        break;
                    case PosterDisplayHeader.Featuring:
                        if (featuring == null || featuringHeaderPath != System.IO.Path.Combine(path, "Featuring.png") || featuring.Height < 10)
                        {
                            try
                            {
                                featuringHeaderPath = System.IO.Path.Combine(path, "Featuring.png");
                                System.Drawing.Image featuringImage = System.Drawing.Image.FromFile(featuringHeaderPath);
                                source = GetBitmapFromImage(featuringImage);
                                featuring = source;
                                featuringImage.Dispose();
                            }
                            catch (System.Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting FeaturingImage, using default");
                                source = new BitmapImage(new Uri(@"/Images/Themes/Default/Banners/Featuring.png", UriKind.Relative));
                                featuring = source;
                            }
                        }
                        else
                        {
                            source = featuring;
                        }
                        break;
                    case PosterDisplayHeader.CustomImage:

                        try
                        {
                            // customImagePath is joined to the Banners folder. Path.Combine
                            // returns an absolute customImagePath unchanged, so a full path also
                            // works.
                            System.Drawing.Image customImage = System.Drawing.Image.FromFile(System.IO.Path.Combine(path, customImagePath));
                            {
                                source = GetBitmapFromImage(customImage);
                                customImage.Dispose();
                            }


                        }
                        catch (System.Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Error getting userHeaderImage, using default");

                            source = new BitmapImage(new Uri(@"/Images/Themes/Default/Banners/Welcome.png", UriKind.Relative));

                        }
                        break;
                    case PosterDisplayHeader.None:
                        // The None banner is reloaded only when its height is under 1, so even a
                        // very small banner stays cached, unlike the 10-pixel test used for the
                        // others.
                        if (none == null || noneHeaderPath != System.IO.Path.Combine(path, "None.png") || none.Height < 1)
                        {
                            try
                            {
                                noneHeaderPath = System.IO.Path.Combine(path, "None.png");
                                System.Drawing.Image noneImage = System.Drawing.Image.FromFile(noneHeaderPath);
                                source = GetBitmapFromImage(noneImage);
                                none = source;
                                noneImage.Dispose();
                            }
                            catch (System.Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting NoneImage, using default");
                                source = new BitmapImage(new Uri(@"/Images/Themes/Default/Banners/None.png", UriKind.Relative));
                                none = source;
                            }
                        }
                        else
                        {
                            source = none;
                        }
                        break;
                    case PosterDisplayHeader.Welcome:
                        if (welcome == null || welcomeHeaderPath != System.IO.Path.Combine(path, "Welcome.png") || welcome.Height < 10)
                        {
                            // A user banner file from settings replaces Welcome.png when the
                            // setting is at least five characters long and the file exists.
                            if (String.IsNullOrEmpty(MoviePoster.Properties.Settings.Default.userBannerFile) || MoviePoster.Properties.Settings.Default.userBannerFile.Length < 5 || !File.Exists(MoviePoster.Properties.Settings.Default.userBannerFile))
                                welcomeHeaderPath = System.IO.Path.Combine(path, "Welcome.png");
                            else
                                welcomeHeaderPath = MoviePoster.Properties.Settings.Default.userBannerFile;

                            try
                            {
                                // An unreadable user banner goes to the catch and the default
                                // Welcome banner, without trying the theme's Welcome.png first.
                                System.Drawing.Image welcomeDefImage = System.Drawing.Image.FromFile(welcomeHeaderPath);
                                source = GetBitmapFromImage(welcomeDefImage);
                                welcome = source;
                                welcomeDefImage.Dispose();
                            }
                            catch (System.Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                source = new BitmapImage(new Uri(@"/Images/Themes/Default/Banners/Welcome.png", UriKind.Relative));
                                welcome = source;
                            }

                        }
                        else
                        {
                            source = welcome;

                        }
                        break;
                }

            }
            catch
            {

            }
            // Every path ends here, including unmatched headers and errors swallowed above, so the
            // loaded or empty image is frozen before callers share it.
            source.Freeze();
            return source;
        }

        /// <summary>
        /// Looks up &lt;aspect&gt;.png under Logos/AspectRatio; for example, "2.35" gives 2.35.png.
        /// An empty aspect or a missing file gives an empty image. Only an exception while loading
        /// tries defaultaspect.png instead.
        /// </summary>
        public static BitmapImage getAspectImage(string aspect, string themeName)
        {
            var source = new BitmapImage();
            string path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Logos", "AspectRatio");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Logos", "AspectRatio");
            }
            string aspectImage = String.Empty;
            try
            {
                if (String.IsNullOrEmpty(aspect))
                {
                    source = new BitmapImage();
                }
                else
                {
                    aspectImage = System.IO.Path.Combine(path, aspect + ".png");
                    if (System.IO.File.Exists(aspectImage))
                    {
                        System.Drawing.Image image = System.Drawing.Image.FromFile(aspectImage);
                        source = GetBitmapFromImage(image);
                        image.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
                try
                {
                    // The fallback load has its own guard. If defaultaspect.png also fails, source
                    // remains the empty image it started as.
                    aspectImage = System.IO.Path.Combine(path, "defaultaspect.png");
                    System.Drawing.Image image = System.Drawing.Image.FromFile(aspectImage);
                    source = GetBitmapFromImage(image);
                    image.Dispose();
                }
                catch { }
                PosterController.LogWriter.WriteLine("Error getting aspect image - " + aspect);


            }
            return source;
        }

        /// <summary>
        /// Returns the cached theme background and reloads Background/background.png only when
        /// nothing is cached or the theme path changed. There is no height test, so an empty image
        /// cached after a failed load is kept until the path changes.
        /// </summary>
        public static BitmapImage getBackgroundImage(string themeName)
        {
            string path = "";
            path = System.IO.Path.Combine(MoviePoster.locations.defaultThemesPath, themeName, "Background");
            string userpath = Path.Combine(MoviePoster.locations.themeLocation, themeName);

            if (Directory.Exists(userpath))
            {
                path = System.IO.Path.Combine(userpath, "Background");
            }
            if (backgroundImage == null || backgroundImagePath != System.IO.Path.Combine(path, "background.png"))
            {
                try
                {
                    backgroundImagePath = System.IO.Path.Combine(path, "background.png");
                    System.Drawing.Image noneImage = System.Drawing.Image.FromFile(backgroundImagePath);
                    backgroundImage = GetBitmapFromImage(noneImage);
                    noneImage.Dispose();
                }
                catch (System.Exception ex)
                {
                    backgroundImage = new System.Windows.Media.Imaging.BitmapImage();
                    PosterController.LogWriter.WriteLine("Error getting background image");
                }


            }
            return backgroundImage;
        }

        /// <summary>
        /// Converts a GDI+ image to a frozen WPF BitmapImage by saving it as PNG into a
        /// MemoryStream. On error it logs and returns an empty BitmapImage, never null, and the
        /// input image is not disposed.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage GetBitmapFromImage(System.Drawing.Image retreievedImage)
        {
            BitmapImage source = new BitmapImage();
            try
            {
                using (var memory = new MemoryStream())
                {
                    retreievedImage.Save(memory, ImageFormat.Png);
                    // Rewinding is needed because Save leaves the position at the end, where the
                    // decoder would find nothing to read.
                    memory.Position = 0;
                    source.BeginInit();
                    source.StreamSource = memory;
                    // OnLoad makes EndInit decode the whole stream at once, which lets the stream
                    // be closed and the source image disposed afterwards. Freezing then makes the
                    // result read-only and usable from any thread.
                    source.CacheOption = BitmapCacheOption.OnLoad;
                    source.EndInit();
                    source.Freeze();
                    memory.Close();
                }
            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error in GetBipmapFromImage");
            }
            return source;
        }

        /// <summary>
        /// Downloads an image over HTTP into a standalone Bitmap and returns a 1x1 bitmap on error.
        /// The caller owns and should dispose the result.
        /// </summary>
        public static Image getBitmapFromUrl(string url)
        {
            Image img = new Bitmap(1, 1);
            try
            {

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                Stream s = response.GetResponseStream();

                // The decoded image is copied into a new bitmap, so the stream can be closed after.
                using (Image streamImg = Image.FromStream(s))
                    img = new Bitmap(streamImg);
                s.Close();

                return img;

            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting image from URL: " + url + " - " + ex.Message);
            }
            return img;
        }

        /// <summary>
        /// Decodes a URL's response stream directly into a WPF BitmapImage and returns an empty
        /// BitmapImage on error.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage getImageFromUrl(string url)
        {
            BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            try
            {

                var request =
                    WebRequest.Create(url) as HttpWebRequest;
                var response =
                    request.GetResponse() as HttpWebResponse;
                Stream s = response.GetResponseStream();

                image.BeginInit();
                image.StreamSource = s;
                // OnLoad makes EndInit read the whole stream, which is why the response can be
                // closed right after it.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                response.Close();
                // Checking CanFreeze first avoids the exception that Freeze throws on an image
                // that cannot be frozen.
                if (image.CanFreeze)
                    image.Freeze();

                return image;

            }
            catch (System.Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting image from URL: " + url + " - " + ex.Message);
            }
            return image;

        }

        /// <summary>
        /// Tries to point a BitmapImage at a one-byte stream and then freeze it, so the image stops
        /// referring to its previous stream. A null image is ignored, and any exception from the
        /// swap is swallowed, so the call never throws.
        /// </summary>
        public static void DisposeImage(BitmapImage image)
        {

            if (image != null)
            {
                try
                {
                    using (MemoryStream memory = new MemoryStream(new byte[1]))
                    {
                        image.StreamSource = memory;
                        memory.Close();
                        image.Freeze();
                        image = null;
                    }
                }
                catch (Exception)
                {


                }
            }
        }
    }
}
