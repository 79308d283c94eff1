/*
 * Turns media-library records into flat, string-heavy objects that expose web-relative asset
 * paths, and drives a scroll viewer from an animation. The PosterJSON constructor is the main
 * path. It copies fields from a PosterDisplayObject, finds the movie's cache folder, and rewrites
 * artwork, trailer and media paths under "movies/<folder>/" or "temp/". It also maps ratings,
 * codecs, resolution, studio and header choices to theme logo images, using "transparent.png" when
 * there is no match. The other classes are small property bags. ScrollBarAnimater exposes an
 * animatable offset that forwards each animated value to a ScrollViewer.
 */
using MoviePosterCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using File = System.IO.File;

namespace MoviePoster
{
    /// <summary>
    /// Holds a progress value, start and finish text, and a visibility flag, all set together by
    /// the one constructor.
    /// </summary>
    public class TimeJSON
    {
        public double Progress { get; set; }
        public string StartTime { get; set; }
        public string FinishTime { get; set; }
        public bool Show { get; set; }

        public TimeJSON(double progress, string startTime, string finishTime, bool show)
        {
            Progress = progress;
            StartTime = startTime;
            FinishTime = finishTime;
            Show = show;
        }
    }

    /// <summary>
    /// Property bag with a success flag, a numeric id and two strings. It has only the implicit
    /// parameterless constructor, so callers fill it by setting properties.
    /// </summary>
    public class removedisplayJSON
    {
        public bool success { get; set; }
        public int id { get; set; }
        public string friendlyname { get; set; }
        public string message { get; set; }
    }

    public class mediaFlagJSON
    {
        public string Name { get; set; }
    
        public string Value { get; set; }
        public string ImagePath { get; set; }
        public string Type { get; set; }
        public int Sort { get; set; }

        /// <summary>
        /// The parameter order (name, imagePath, value) differs from the property order, so Value
        /// is the third argument, not the second. Type defaults to "image" and Sort to 0.
        /// </summary>
        public mediaFlagJSON(string name, string imagePath, string value, string type = "image", int sort = 0)
        {
            Sort = sort;
            Value = value;
            Name = name;
            ImagePath = imagePath;
            Type = type;
        }
    }

    
    /// <summary>
    /// Most setters are internal, so code outside this assembly can change only header, userHeader,
    /// trailerURL, poster, the poster, disc, background and logo thumbnails, refreshIntervalSecs,
    /// cast, locked and isprotected. Every other value is fixed by the constructor.
    /// </summary>
    public class PosterJSON
    {
        public PosterDisplayHeader header { get; set; }
        /// <summary>
        /// Set by the constructor to a display label for the chosen header. It stays null if the
        /// chosen header matches none of the handled cases.
        /// </summary>
        public string userHeader { get; set; }
        public PosterDisplayMediaType type { get; internal set; }
        public List<string> posterPathList { get; internal set; }
        public List<string> fanartPathList { get; internal set; }
        public PosterDisplayTrailerType trailerType { get; internal set; }
        public string filename { get; internal set; }
        public string title { get; internal set; }
        public string tagline { get; internal set; }
        public string mpaaRating { get; internal set; }
        public string aspectRatio { get; internal set; }
        public string studio { get; internal set; }
        public string audioCodec { get; internal set; }
        public int audioChanels { get; internal set; }
        public string videoCodec { get; internal set; }
        public double totalTime { get; internal set; }
        public string runtime { get; internal set; }
        public string country { get; internal set; }
        public int year { get; internal set; }
        public string released { get; internal set; }
        public string dateAdded { get; internal set; }
        public string trailerURL { get;  set; }
        public string resolution { get; internal set; }
        public string imdbid { get; internal set; }
        public string posterThumbnail { get; set; }
        public string poster { get; set; }
        public string genre { get; internal set; }
        public string plot { get; internal set; }
        public string plotOutline { get; internal set; }
        public string motionPosterPath { get; internal set; }
        public string themeAudioPath { get; internal set; }
        public string discImage { get; internal set; }
        public string discImageThumbnail { get;  set; }
        public string background { get; internal set; }
        public string backgroundThumbnail { get;  set; }
        public string logo { get; internal set; }
        public string logoThumbnail { get;  set; }
        public string banner { get; internal set; }
        public string bannerThumbnail { get; internal set; }
        public string TmdbHomepage { get; internal set; }
        public bool hasLocalTrailer { get; internal set; }
        public bool hasLocalMotionPoster { get; internal set; }
        public bool ShowMotionPoster { get; internal set; }
        public string RTcriticRating { get; internal set; }
        public string RTaudienceRating { get; internal set; }
        public string RTcriticScore { get; internal set; }
        public string RTaudienceScore { get; internal set; }
        public double userRating { get; internal set; }

        public double TmdbVoteAverage { get; internal set; }
        public int TmdbVoteCount { get; internal set; }

        public string headerIMG { get; internal set; }
        public string resolutionIMG { get; internal set; }
        public string studioIMG { get; internal set; }
        public string audioIMG { get; internal set; }
        public string aspectIMG { get; internal set; }
        public string rtCriticIMG { get; internal set; }
        public string rtAudienceIMG { get; internal set; }
        public string mpaaIMG { get; internal set; }
        public int refreshIntervalSecs { get; set; }
        public Dictionary<string, string> cast { get; set; }
        public bool locked { get; set; }
        public bool isprotected { get; set; }

        /// <summary>
        /// Matches exact, case-sensitive rating words. Any unknown word leaves temp empty, which
        /// fails the length test and yields "transparent.png". For example, "Spilled" gives
        /// "theme/Logos/RottenTomatoes/RTaudience-Tipped.png".
        /// </summary>
        private static string getRottenTomatoesImagePath(string type)
        {
            string path = "";
            string temp = "";

            try
            {
                switch (type)
                {
                    case "Certified Fresh":
                        temp = "RTcritic-CertifiedFresh";
                        break;
                    case "Fresh":
                        temp = "RTcritic-Fresh";
                        break;
                    case "Rotten":
                        temp = "RTcritic-Rotten";
                        break;
                    case "Upright":
                        temp = "RTaudience-Upright";
                        break;
                    case "Spilled":
                        temp = "RTaudience-Tipped";
                        break;
                }


                if (temp.Length > 3)
                {
                    path = "theme/Logos/RottenTomatoes/" + temp + ".png";
                }
                else
                {
                    path = "transparent.png";
                }
            }
            catch (Exception)
            {
                PosterController.LogWriter.WriteLine("Error getting RottenTomatoes image - " + type);
            }

            return path;
        }

        /// <summary>
        /// The whole body runs inside one try block. If any step throws, the error is logged and
        /// every property not yet assigned keeps its default (null, 0 or false), so a partly filled
        /// object is still returned.
        /// </summary>
        public PosterJSON(PosterDisplayObject pdo, bool forDisplay = true)
        {
            try
            {

                header = pdo.header;
                type = pdo.type;
                // The refresh interval comes from application settings, not from the source
                // record, so every poster gets the same value.
                refreshIntervalSecs = MoviePoster.Properties.Settings.Default.upcomingPosterInterval;
                trailerType = pdo.trailerType;
                filename = pdo.filename != null ? pdo.filename : "";
                title = pdo.title != null ? pdo.title : "";
                tagline = pdo.tagline != null ? pdo.tagline : "";
                mpaaRating = pdo.mpaaRating != null ? pdo.mpaaRating.Trim() : "";
                aspectRatio = pdo.aspectRatio;
                studio = pdo.studio != null ? pdo.studio.Trim() : "";
                audioCodec = string.IsNullOrWhiteSpace(pdo.audioCodec) ? "" : pdo.audioCodec.Trim();
                audioChanels = pdo.audioChanels;
                videoCodec = pdo.videoCodec != null ? pdo.videoCodec.Trim() : "";
                totalTime = pdo.totalTime;
                runtime = pdo.runtime != null ? pdo.runtime : "";
                country = pdo.country != null ? pdo.country : "";
                year = pdo.year;
                released = pdo.released.ToShortDateString();
                posterPathList = pdo.posterPathList;
                fanartPathList = pdo.fanartPathList;
                TmdbHomepage = pdo.TmdbHomepage;
                TmdbVoteAverage = pdo.TmdbVoteAverage;
                TmdbVoteCount = pdo.TmdbVoteCount;
                locked = pdo.locked;
                isprotected = pdo.isprotected;

                resolution = pdo.resolution != null ? pdo.resolution : "";
                imdbid = pdo.imdbid;

                string folderName = "";

                if (Directory.Exists(Path.Combine(locations.movieCacheLocation, PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title))))
                {
                    folderName = PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title);
                }
                else
                {
                    var directories = Directory.GetDirectories(locations.movieCacheLocation, pdo.imdbid + "-*").ToList();
                    if (directories.Count > 0)
                    {
                        folderName = new DirectoryInfo(directories[0]).Name;
                    }
                }

                // If the path contains "custom/", "trivia/" or "temp/" anywhere, it is used as is
                // for both the poster and the thumbnail. Otherwise, "/poster.jpg" in folder
                // "tt123-Alien" becomes poster "movies/tt123-Alien/poster.jpg" and thumbnail
                // "temp/poster.jpg".
                if (pdo.thumbnail != null && (pdo.thumbnail.Contains("custom/") || pdo.thumbnail.Contains("trivia/") || pdo.thumbnail.Contains("temp/")))
                {
                    poster = pdo.thumbnail.TrimStart('/');
                    posterThumbnail = pdo.thumbnail.TrimStart('/');
                }
                else 
                {
                    poster = pdo.thumbnail == null ? "" : "movies/" + folderName + "/" + pdo.thumbnail.TrimStart('/');
                    posterThumbnail = pdo.thumbnail == null ? "" : "temp/" + pdo.thumbnail.TrimStart('/');
                }
               
                // Uses the same rule as the poster: marked paths pass through, and others are
                // split into a movies-folder full image and a temp thumbnail with the same
                // relative name.
                if (pdo.background != null && (pdo.background.Contains("custom/") || pdo.background.Contains("trivia/") || pdo.background.Contains("temp/")))
                {
                    background = pdo.background.TrimStart('/');
                    backgroundThumbnail = pdo.background.TrimStart('/');
                }
                else
                {
                    background = pdo.background == null ? "" : "movies/" + folderName + "/" + pdo.background.TrimStart('/');
                    backgroundThumbnail = pdo.background == null ? "" : "temp/" + pdo.background.TrimStart('/');
                }

                string myTrailerURL = "";
                // Only the trailer's file name is kept, placed in the movie's folder. Values of
                // five characters or fewer are ignored. If FileInfo rejects the path, the
                // exception is swallowed and the URL stays empty.
                if (pdo.trailerURL != null && pdo.trailerURL.Length > 5)
                {
                    try
                    {
                        myTrailerURL = "movies/" + folderName + "/" + new System.IO.FileInfo(pdo.trailerURL).Name;
                    }
                    catch
                    { }
                }

                // Spaces are encoded as %20. The second Replace removes the literal four-character
                // text backslash-r-backslash-n, not real line-break characters.
                trailerURL = myTrailerURL.Replace(" ", "%20").Replace("\\r\\n","");
                this.genre = pdo.genre != null ? pdo.genre : "";
                this.plot = pdo.plot != null ? pdo.plot : "";
                this.plotOutline = pdo.plotOutline != null ? pdo.plotOutline : "";

                 
                // Each of these two paths has its own try block, so a bad path leaves only that
                // property null instead of aborting the constructor. Only the file name is kept,
                // and unlike the trailer URL it is not percent-encoded.
                try { this.motionPosterPath = pdo.motionPosterPath == null ? "" : "movies/" + folderName + "/" + new System.IO.FileInfo(pdo.motionPosterPath).Name.TrimStart('/'); } catch { }
                try { this.themeAudioPath = pdo.themeAudioPath == null ? "" : "movies/" + folderName + "/" + new System.IO.FileInfo(pdo.themeAudioPath).Name.TrimStart('/'); } catch { }

                // Unlike the trailer and motion poster, these keep the whole relative path rather
                // than just the file name. Their thumbnails use the same relative path under
                // "temp/".
                this.discImage = pdo.discImage == null ? "" : "movies/" + folderName + "/" + pdo.discImage.TrimStart('/');
                this.logo = pdo.logo == null ? "" : "movies/" + folderName + "/" + pdo.logo.TrimStart('/');
                this.banner = pdo.banner == null ? "" : "movies/" + folderName + "/" + pdo.banner.TrimStart('/');

                discImageThumbnail = pdo.discImage == null ? "" : "temp/" + pdo.discImage.TrimStart('/');
                logoThumbnail = pdo.logo == null ? "" : "temp/" + pdo.logo.TrimStart('/');
                bannerThumbnail = pdo.banner == null ? "" : "temp/" + pdo.banner.TrimStart('/');

                ShowMotionPoster = pdo.ShowMotionPoster;

                // These lookups are keyed by imdbid. A null id gives false for both flags and an
                // empty dateAdded, and skips the lookups entirely.
                hasLocalTrailer = pdo.imdbid != null ? PosterUtilities.nfo_tools.hasLocalTrailer(pdo.imdbid) : false;
                hasLocalMotionPoster = pdo.imdbid != null ? PosterUtilities.nfo_tools.hasLocalMotionPoster(pdo.imdbid) : false;

                // The date is formatted with the fixed pattern year/month/day hour:minute.
                dateAdded = pdo.imdbid != null ? PosterUtilities.nfo_tools.getDateAdded(pdo.imdbid).ToString("yyyy/MM/dd HH:mm") : "";

                RTcriticRating = pdo.RTcriticRating == null ? "" : pdo.RTcriticRating;
                RTaudienceRating = pdo.RTaudienceRating == null ? "" : pdo.RTaudienceRating;
                RTcriticScore = pdo.RTcriticScore == null ? "" : pdo.RTcriticScore;
                RTaudienceScore = pdo.RTaudienceScore == null ? "" : pdo.RTaudienceScore;
                userRating = pdo.userRating;
                // These are web-relative base folders for the logo images; the code below appends
                // a file name to each.
                string audioPath = @"theme/Logos/Audio/";
                string studioPath = @"theme/Logos/Studio/";
                string mpaaPath = @"theme/Logos/MPAA/";

                // Matching uses the untrimmed source rating, upper-cased, so "usa:r" matches
                // "USA:R". The MPAA, ESRB and TV cases each select a fixed image in the MPAA logo
                // folder.
                switch ((pdo.mpaaRating != null ? pdo.mpaaRating : "").ToUpper())
                {
                    case "US:R":
                    case "USA:R":
                    case "RATED R":
                    case "R":
                        mpaaPath = mpaaPath + @"mpaa_r.png";
                        break;
                    case "PG-13":
                        mpaaPath = mpaaPath + @"mpaa_pg13.png";
                        break;
                    case "US:G":
                    case "USA:G":
                    case "RATED G":
                    case "G":
                        mpaaPath = mpaaPath + @"mpaa_g.png";
                        break;
                    case "PG":
                    case "RATED PG":
                        mpaaPath = mpaaPath + "mpaa_pg.png";
                        break;
                    case "NC-17":
                    case "US:NC-17":
                    case "USA:NC-17":
                    case "RATED NC-17":
                        mpaaPath = mpaaPath + @"mpaa_nc17.png";
                        break;
                    case "NR":
                    case "NOT YET RATED":
                    case "NOT RATED":
                        mpaaPath = mpaaPath + @"mpaa_nr.png";
                        break;

                    case "E - EVERYONE":
                    case "E":
                        mpaaPath = Path.Combine(mpaaPath, "esrb-everyone.png");
                        break;
                    case "E10+ - EVERYONE 10+":
                    case "E10+ - Everyone 10+":
                    case "E10+":
                        mpaaPath = Path.Combine(mpaaPath, "esrb-e10.png");
                        break;
                    case "EC - EARLY CHILDHOOD":
                    case "EC":
                        mpaaPath = Path.Combine(mpaaPath, "esrb-ec.png");
                        break;
                    case "T - TEEN":
                    case "T":
                        mpaaPath = Path.Combine(mpaaPath, "esrb-teen.png");
                        break;
                    case "M - MATURE":
                    case "M":
                        mpaaPath = Path.Combine(mpaaPath, "esrb-mature.png");
                        break;
                    case "TV-G":
                        mpaaPath = mpaaPath + "TV-G_Certificate_US.png";
                        break;
                    case "TV-MA":
                        mpaaPath = mpaaPath + "TV-MA_Certificate_US.png";
                        break;
                    case "TV-PG":
                        mpaaPath = mpaaPath + "TV-PG_Certificate_US.png";
                        break;
                    case "TV-Y":
                        mpaaPath = mpaaPath + "tv-y.png";
                        break;
                    case "TV-Y7":
                        mpaaPath = mpaaPath + "tv-y7.png";
                        break;
                    case "TV-14":
                        mpaaPath = mpaaPath + "TV-14_Certificate_US.png";
                        break;
                    // An unrecognized rating is treated as a theme image name. For example,
                    // "PG-15" becomes "PG-15.png" and is looked for on disk under the current
                    // theme's Logos/MPAA folder. If found, the web path uses the original spelling
                    // of the rating. If not, the logo is transparent. An empty rating checks for
                    // ".png".
                    default:
                        string userThemeLocation = Path.Combine(locations.themeLocation, MoviePoster.Properties.Settings.Default.Theme);
                        var mpaaSigleFrameImage = pdo.mpaaRating != null ? pdo.mpaaRating : "";
                        if (!mpaaSigleFrameImage.EndsWith(".png"))
                        {
                            mpaaSigleFrameImage = mpaaSigleFrameImage = mpaaSigleFrameImage + ".png";
                        }
                        
                        if(File.Exists(Path.Combine(userThemeLocation, "Logos", "MPAA", mpaaSigleFrameImage)))
                            mpaaPath = mpaaPath + mpaaSigleFrameImage;
                        else
                            mpaaPath = "transparent.png";
                        break;
                }

                // The channel count is appended to the codec name only when it is positive. Codec
                // "dts" with 6 channels gives "theme/Logos/Audio/dts6.png", and with 0 channels
                // gives "dts.png".
                string audio = "";
                if(pdo.audioChanels > 0)
                {
                    audio = pdo.audioChanels.ToString();
                }

                // A userHeader equal to the enum's zero value counts as unset and falls back to
                // pdo.header. Any other value overrides it.
                PosterDisplayHeader displayHeader = default(PosterDisplayHeader);
                switch (pdo.userHeader)
                {
                    case default(PosterDisplayHeader):
                        displayHeader = pdo.header;
                        break;
                    default:
                        displayHeader = pdo.userHeader;
                        break;
                }

                string headerImg = "";
                // Picks both the label and the banner image. A header value with no case here
                // leaves headerImg empty and userHeader null.
                switch (displayHeader)
                {
                    case PosterDisplayHeader.ComingSoon:
                        userHeader = "Coming Soon";
                        headerImg = @"theme/Banners/Coming%20Soon.png";
                        break;
                    case PosterDisplayHeader.NowPlaying:
                        userHeader = "Now Playing";
                        headerImg = @"theme/Banners/Now%20Playing.png";
                        break;
                    case PosterDisplayHeader.Featuring:
                        userHeader = "Featuring";
                        headerImg = @"theme/Banners/Featuring.png";
                        break;
                    case PosterDisplayHeader.Welcome:
                        userHeader = "Welcome";
                        headerImg = @"theme/Banners/Welcome.png";
                        // The custom welcome banner is used only if the setting is non-empty, at
                        // least five characters long, and names an existing file. Otherwise, the
                        // theme's Welcome banner stays in place.
                        if (string.IsNullOrEmpty(MoviePoster.Properties.Settings.Default.userBannerFile) || MoviePoster.Properties.Settings.Default.userBannerFile.Length < 5 || !File.Exists(MoviePoster.Properties.Settings.Default.userBannerFile))
                        {
                            headerImg = @"theme/Banners/Welcome.png";
                        }
                        else
                        {
                            // The copy is named by the MD5 hash of the setting value. The web path
                            // and the copy's disk path use the same name expression, so they
                            // always agree. An existing copy is reused and not overwritten.
                            string tempFileName = PosterUtilities.nfo_tools.CalculateMD5Hash(MoviePoster.Properties.Settings.Default.userBannerFile);
                            headerImg = @"/temp/" + tempFileName + @"." + Path.GetExtension(MoviePoster.Properties.Settings.Default.userBannerFile);
                            string tempPath = Path.Combine(locations.weblocation, tempFileName + @"." + Path.GetExtension(MoviePoster.Properties.Settings.Default.userBannerFile));
                            if (!File.Exists(tempPath))
                                File.Copy(MoviePoster.Properties.Settings.Default.userBannerFile, tempPath);
                        }
                        break;
                    case PosterDisplayHeader.None:
                        userHeader = "None";
                        headerImg = @"transparent.png";
                        break;
                }

                 
                // Each logo falls back to "transparent.png" when its source text is missing or too
                // short. For example, resolution "1080p" gives "theme/Logos/Resolution/1080p.png".
                // Only the studio name passes through MakeValidFileName; the aspect ratio and
                // codec are inserted as they are.
                mpaaIMG = mpaaPath;
                headerIMG = headerImg;
                resolutionIMG = (resolution != null && resolution.Length > 1) ? @"theme/Logos/Resolution/" + resolution + ".png" : "transparent.png";
                aspectIMG = (!string.IsNullOrEmpty(aspectRatio)) ? (@"theme/Logos/AspectRatio/" + (aspectRatio) + ".png") : "transparent.png";
                studioIMG = (studio != null && studio.Length > 1) ? studioPath + PosterUtilities.nfo_tools.MakeValidFileName(studio + ".png") : "transparent.png";
                audioIMG = (audioCodec != null && audioCodec.Length > 1) ? audioPath + audioCodec + audio + ".png" : "transparent.png";
                // The RT image checks use the raw source ratings, not the empty-string copies
                // above, and hand the word to getRottenTomatoesImagePath for mapping.
                rtCriticIMG = (pdo.RTcriticRating != null && pdo.RTcriticRating.Length > 1) ? getRottenTomatoesImagePath(pdo.RTcriticRating) : "transparent.png";
                rtAudienceIMG = (pdo.RTaudienceRating != null && pdo.RTaudienceRating.Length > 1) ? getRottenTomatoesImagePath(pdo.RTaudienceRating) : "transparent.png";
                
                // After a successful construction, cast is never null: a missing source dictionary
                // is replaced with an empty one.
                this.cast = pdo.cast != null ? pdo.cast : new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error creating PosterJSON: " + ex.Message);
            }

        }
    }

    /// <summary>
    /// A ScrollViewer's horizontal offset cannot be animated directly, because it can only be
    /// changed through method calls. This element exposes an animatable ScrollOffset instead and
    /// pushes each new value into the viewer.
    /// </summary>
    class ScrollBarAnimater : UIElement
    {
        /// <summary>
        /// The default is 0. The change callback registered here forwards every new value,
        /// including each animation tick, to the wrapped viewer.
        /// </summary>
        public static readonly DependencyProperty ScrollOffsetProperty = DependencyProperty.Register("ScrollOffset", typeof(double), typeof(ScrollBarAnimater), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(OnScrollOffsetChanged)));
        
        System.Windows.Controls.ScrollViewer sv;

        public double ScrollOffset
        {
            get { return (double)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }

        /// <summary>
        /// Runs on each value change. It ignores objects of other types and scrolls the stored
        /// viewer to the new offset.
        /// </summary>
        static void OnScrollOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ScrollBarAnimater sbAnim = obj as ScrollBarAnimater;
            if (sbAnim != null)
            {
                sbAnim.sv.ScrollToHorizontalOffset(sbAnim.ScrollOffset);
            }
        }

        /// <summary>
        /// sv must be assigned before BeginAnimation. Starting the animation can fire the change
        /// callback, and that callback dereferences sv.
        /// </summary>
        public ScrollBarAnimater(System.Windows.Controls.ScrollViewer scrollViewer, System.Windows.Media.Animation.DoubleAnimation doubleAnimation)
        {
            sv = scrollViewer;
            this.BeginAnimation(ScrollOffsetProperty, doubleAnimation);
        }
    }

   
}
