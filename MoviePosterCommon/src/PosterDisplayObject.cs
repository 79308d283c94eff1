using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace MoviePosterCommon
{
    /// <summary>
    /// One poster as the host shows it: the texts and flags of a title plus its loaded images.
    /// Plug-ins fill it from their player, the host from TMDb, the cache and its own lists.
    /// </summary>
    public partial class PosterDisplayObject
    {
        public string title;
        public string tagline;
        public string imdbid;
        public int tmdbid;
        public object movie;
        public string filename;
        public PosterDisplayMediaType type;
        public PosterDisplayHeader header;
        public PosterDisplayHeader userHeader;
        public string userHeaderImage;
        public PosterDisplayTrailerType trailerType;
        public string trailerURL;
        public string motionPosterPath;
        public bool ShowMotionPoster;
        public string themeAudioPath;

        public string mpaaRating;
        public string studio;
        public string genre;
        public string country;
        public int year;
        public DateTime released;
        public string runtime;
        public double totalTime;
        public string plot;
        public string plotOutline;
        public Dictionary<string, string> cast;
        public string TmdbHomepage;
        public double TmdbVoteAverage;
        public int TmdbVoteCount;
        public double userRating;
        public string RTcriticRating;
        public string RTcriticScore;
        public string RTaudienceRating;
        public string RTaudienceScore;

        public string resolution;
        public string aspectRatio;
        public string audioCodec;
        public int audioChanels;
        public string videoCodec;

        public string thumbnail;
        public string background;
        public string banner;
        public string logo;
        public string discImage;
        public List<string> posterPathList;
        public List<string> fanartPathList;

        public BitmapImage poster;
        public BitmapImage fanartImage;
        public List<BitmapImage> posterList;
        public List<BitmapImage> fanartList;

        public bool locked;
        public bool isprotected;

        public PosterDisplayObject()
        {
            cast = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gives a poster with no resolution, audio or aspect information the flags configured
        /// as defaults, so its flag images still show.
        /// </summary>
        public void applyDefaultFlags(string resolutionFlag, string audioFlag, string aspectFlag)
        {
            if (string.IsNullOrWhiteSpace(resolution)) resolution = resolutionFlag;
            if (string.IsNullOrWhiteSpace(audioCodec)) audioCodec = audioFlag;
            if (string.IsNullOrWhiteSpace(aspectRatio)) aspectRatio = aspectFlag;
        }

        /// <summary>
        /// Leaves cast ready to read and add to.
        /// </summary>
        public void updateCastInfo()
        {
            if (cast == null) cast = new Dictionary<string, string>();
        }

        /// <summary>
        /// Fills whichever of plot and plotOutline is empty from the other.
        /// </summary>
        public void updatePlotInfo()
        {
            if (string.IsNullOrWhiteSpace(plot)) plot = plotOutline;
            if (string.IsNullOrWhiteSpace(plotOutline)) plotOutline = plot;
        }

        /// <summary>
        /// A rating given without a vote count (a player's own rating, an edit from the web page)
        /// counts as one vote, as the Plex builder counts it.
        /// </summary>
        public void updateRatingInfo()
        {
            if (TmdbVoteAverage > 0 && TmdbVoteCount <= 0) TmdbVoteCount = 1;
        }

        /// <summary>
        /// Sets the Rotten Tomatoes ratings the views draw ("Fresh"/"Rotten" for critics,
        /// "Upright"/"Spilled" for the audience, 60% and up being the good one) from the scores,
        /// where a score is known and no rating is set.
        /// </summary>
        public void updateRottenTomatoesInfo()
        {
            double score;
            if (string.IsNullOrWhiteSpace(RTcriticRating) && tryParseScore(RTcriticScore, out score))
                RTcriticRating = score >= 60 ? "Fresh" : "Rotten";
            if (string.IsNullOrWhiteSpace(RTaudienceRating) && tryParseScore(RTaudienceScore, out score))
                RTaudienceRating = score >= 60 ? "Upright" : "Spilled";
        }

        private static bool tryParseScore(string text, out double score)
        {
            score = 0;
            return text != null && double.TryParse(text.Trim().TrimEnd('%'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out score);
        }
    }
}
